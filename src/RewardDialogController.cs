/*
 * Shows a single reward dialog, created on first use from a resource prefab and kept in a static
 * instance. The static Show methods fill the currently selected reward container, title and
 * message, then ShowDialog fades in the overlay and pops up the balloon. Once that finishes, any
 * chest in the container is opened, and only after that is input accepted. A press on the overlay
 * hides the dialog with a fade and then invokes the close delegate saved by ShowDialog. SetType
 * chooses which balloon, labels and container are used, so it takes effect on the next Show call.
 */
using UnityEngine;

/// <summary>
/// 報酬ダイアログ
/// </summary>
public class RewardDialogController : MonoBehaviour
{
    /// <summary>
    /// ダイアログのデザイン dialog.cell で管理
    /// </summary>
	public enum Type
	{
		/// <summary>
		/// 0
		/// </summary>
        Normal = 0,
        /// <summary>
        /// 1
        /// </summary>
        Clear,
        /// <summary>
        /// 2
        /// </summary>
        RankUp,
        /// <summary>
        /// 3
        /// </summary>
        SupportBonus,
        /// <summary>
        /// 4
        /// </summary>
        SkillLevelUp,
        /// <summary>
        /// 5
        /// </summary>
        Awakened,
	}
	
	/// <summary>
	/// The resource name passed to FileUtility.LoadResource. The loaded prefab is cached in the
	/// static field below and reused if the instance is destroyed.
	/// </summary>
	private static string prefabName = "RewardDialogUIRoot";
	private static GameObject prefab;
	private static RewardDialogController instance;

	//
	// object
	//
	[SerializeField] private GameObject anchorObject;
	[SerializeField] private GameObject	overlay;
	
	/// <summary>
	/// These arrays are indexed by the Type value. SetType copies the matching entries into the
	/// single fields below, which are the ones the show methods use.
	/// </summary>
	[SerializeField] private GameObject[] balloons;
	[SerializeField] private UISysFontLabel[] titleLabels;
	[SerializeField] private UISysFontLabel[] messageLabels;
	[SerializeField] private RewardContainer[] rewardContainers;
	
	/// <summary>
	/// The parts of the active design; they keep their serialized values until SetType is called.
	/// </summary>
	[SerializeField] private GameObject	balloon;
	[SerializeField] private UISysFontLabel	titleLabel;
	[SerializeField] private UISysFontLabel	messageLabel;
	[SerializeField] private RewardContainer	rewardContainer;
	
	//
	// serialize
	//
	[SerializeField] private float animationDuration = 0.3f;
	/// <summary>
	/// Passed to RewardChest.Open as its delay once the show animation has ended.
	/// </summary>
	[SerializeField] private float openChestDelay = 0f;
	
	// -- 背景
	[SerializeField] private float titleMargin = 0;
	[SerializeField] private float iconMargin = 0;
	
	//
	// variables
	//
	private ABGAction	showingAnimation = null;
	
	// -- 背景
	private bool needsToLayout = false;
	
	// -- 開く時はタッチできない
	private bool isInputEnabled = false;
	
	// -- 報酬ダイアログ終了時に呼ばれるデリゲート
	private System.Action didCloseDelegate;
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update()
	{
		// The flag is cleared before Layout runs, so Layout runs once each time ShowDialog's delay
		// elapses.
		if (needsToLayout)
		{
			needsToLayout = false;
			Layout();
		}
	}
	
	//
	// static public method
	//
	/// <summary>
	/// get instance
	/// </summary>
	public static RewardDialogController GetInstance()
	{
		if (instance == null)
		{
			if (prefab == null)
			{
				// Loaded only once; later instances reuse the cached prefab.
				prefab = FileUtility.LoadResource(prefabName) as GameObject;
			}
			GameObject obj = GameObject.Instantiate(prefab) as GameObject;
			instance = obj.GetComponent<RewardDialogController>();
			
			// Hidden right away without animation, so the first ShowDialog finds the object
			// inactive and does not return early.
			instance.HideDialog(false);
		}
		return instance;
	}
	
	//
	// method
	//
	protected virtual void OnDestroy()
	{
		// Only the current instance clears the static reference, so destroying another copy leaves
		// the live one registered.
		if (instance == this)
		{
			instance = null;
		}
	}

	/// <summary>
	/// 報酬ダイアログを表示
	/// </summary>
    public static void Show(string title = null, string message = null, bool animated = true, float delay = 0, System.Action didFinishDelegate = null, System.Action didCloseDelegate = null)
	{
		// Show only clears the container, so this dialog has no reward icons.
		GetInstance().ClearIcons();
		GetInstance().SetTitle(title);
		GetInstance().SetMessage(message);
		GetInstance().ShowDialog(animated, delay, didFinishDelegate, didCloseDelegate);
	}
	
	public static void ShowWithIcon(string iconName, string title = null, string message = null, bool animated = true, float delay = 0, System.Action didFinishDelegate = null, System.Action didCloseDelegate = null)
	{
		GetInstance().SetUpIcon(iconName);
		GetInstance().SetTitle(title);
		GetInstance().SetMessage(message);
		GetInstance().ShowDialog(animated, delay, didFinishDelegate, didCloseDelegate);
	}
	
	public static void ShowWithMonster(string monsterID, string title = null, string message = null, bool animated = true, float delay = 0, System.Action didFinishDelegate = null, System.Action didCloseDelegate = null)
	{
		GetInstance().SetUpIcon(monsterID, RewardContainer.IconType.Monster);
		GetInstance().SetTitle(title);
		GetInstance().SetMessage(message);
		GetInstance().ShowDialog(animated, delay, didFinishDelegate, didCloseDelegate);
	}
	
	public static void ShowWithMaterial(string materialID, string title = null, string message = null, bool animated = true, float delay = 0, System.Action didFinishDelegate = null, System.Action didCloseDelegate = null)
	{
		GetInstance().SetUpIcon(materialID, RewardContainer.IconType.Material);
		GetInstance().SetTitle(title);
		GetInstance().SetMessage(message);
		GetInstance().ShowDialog(animated, delay, didFinishDelegate, didCloseDelegate);
	}
	
	public static void ShowWithContent(ContentJSON content, bool withChest = false, string title = null, string message = null, bool animated = true, float delay = 0, System.Action didFinishDelegate = null, System.Action didCloseDelegate = null)
	{
		if (message == null)
		{
			// Only a null message is replaced; an empty string gives an empty label. The default
			// message names every item in the content, joined by "、".
			message = string.Format("{0} を獲得！", Content.GetContentName(content, null, "、"));
		}
		
		// withChest defaults to false here, so the container lists icons unless the caller asks
		// for a chest.
		GetInstance().SetUpIcon(content, withChest);
		GetInstance().SetTitle(title);
		GetInstance().SetMessage(message);
		GetInstance().ShowDialog(animated, delay, didFinishDelegate, didCloseDelegate);
	}
	
	/// <summary>
	/// 報酬ダイアログを閉じる
	/// </summary>
	public static void Hide(bool animated = true)
	{
		GetInstance().HideDialog(animated);
	}

	/// <summary>
	/// 背景タイプを変更する
	/// </summary>
	public void SetType(Type type)
	{
		// Index i matches the enum value: Clear (1) activates balloons[1] and deactivates all the
		// others. A value past the end of the array deactivates every balloon and keeps the
		// previous balloon field.
		for(int i = 0; i < balloons.Length; i++)
		{
			if (i == (int)type)
			{
				balloons[i].SetActive(true);
				balloon = balloons[i];
			}
			else
			{
				balloons[i].SetActive(false);
			}
		}
		
		// The labels and the container are replaced only when their array has an entry for this
		// type; otherwise the previous ones stay in use.
		if ((int)type <= titleLabels.Length - 1) titleLabel = titleLabels[(int)type];
		if ((int)type <= messageLabels.Length - 1) messageLabel = messageLabels[(int)type];
		if ((int)type <= rewardContainers.Length - 1) rewardContainer = rewardContainers[(int)type];
	}
	
	/// <summary>
	/// 報酬を更新する
	/// </summary>
	private void SetUpIcon(string iconName, RewardContainer.IconType iconType = RewardContainer.IconType.Normal)
	{
		// Without a container the reward part is skipped, and the dialog shows only the title and
		// message.
		if (rewardContainer != null)
		{
			rewardContainer.SetUp(iconName, iconType);
		}
	}

	/// <summary>
	/// 報酬を更新する
	/// </summary>
	private void SetUpIcon(ContentJSON content, bool withChest = true)
	{
		if (rewardContainer != null)
		{
			rewardContainer.SetUp(content, withChest);
		}
	}
	
	private void ShowDialog(bool animated = true, float delay = 0, System.Action didFinishDelegate = null, System.Action didCloseDelegate = null)
	{
		if (showingAnimation != null)
		{
			showingAnimation.Stop();
			showingAnimation = null;
			gameObject.SetActive(false);
		}
		
		// An already visible dialog is left as it is, and the new delegates are ignored. A show or
		// hide animation stopped above deactivates the object, so the dialog is shown again from the start.
		if (gameObject.activeSelf)
		{
			return;
		}
		
		// Saved only when the dialog is actually shown; HideDialog reads it after an animated
		// close.
		this.didCloseDelegate = didCloseDelegate;
		
		if (animated)
		{
			gameObject.SetActive(true);
			GameUIUtility.SetAlpha(overlay, 0.001f);		// 0は不可
			GameUIUtility.SetAlphaRecursively(balloon, 0.001f);	// 0は不可
			// Starts at half size; the tween below scales it back to 1.
			balloon.transform.localScale = Vector3.one * 0.5f;

			// With a chest in the container, the GetItem sound waits until DidShow has opened the
			// chest; without one, it plays as the fade starts.
			RewardChest chest = (rewardContainer != null) ? rewardContainer.GetComponentInChildren<RewardChest>() : null;
			if (chest == null  &&  AudioManager.GetInstance() != null)
			{
				AudioManager.GetInstance().PlaySE("GetItem");
			}

			// The overlay and balloon tweens each run for t / 2, which is 0.15 s with the default
			// duration of 0.3.
			float t = animationDuration;
			showingAnimation = ABGActionSequential.Action(
				ABGActionDelay.Action(0.0f),
				ABGActionSet.Action(ABGActionDelay.Action(delay), ABGActionNGUITweenColorAlpha.Action(overlay, t / 2, 0.001f, 1)),											// カバーは暗く
				ABGActionSet.Action(ABGActionNGUITweenColorAlphaRecursive.Action(balloon, t / 2, 0.001f, 1), ABGActioniTween.Action(balloon, "ScaleTo", "time", t / 2, "scale", Vector3.one, "islocal", true, "easetype", iTween.EaseType.easeOutQuint)));	// 吹き出しはポップに表示
			// The completion callback clears showingAnimation before calling DidShow, so a later
			// Show or Hide does not stop an action that has already finished.
			showingAnimation.Play(() => {
				showingAnimation = null;
				DidShow(animated);
				if (didFinishDelegate != null) didFinishDelegate();
			} );
		}
		else
		{
			// A non-animated show sets full alpha and scale at once and finishes within this call,
			// but the delay still applies to the layout flag below.
			gameObject.SetActive(true);
			GameUIUtility.SetAlpha(overlay, 1);
			GameUIUtility.SetAlphaRecursively(balloon, 1);
			balloon.transform.localScale = Vector3.one;
			DidShow(animated);
			if (didFinishDelegate != null) didFinishDelegate();
		}
		
		// Runs on both paths, bound to this game object, and only raises the flag that Update
		// turns into a Layout call.
		ABGActionDelay.Action(delay).Play(gameObject, () => { needsToLayout = true; } );
	}
	
	private void DidShow(bool animated)
	{
		RewardChest chest = (rewardContainer != null) ? rewardContainer.GetComponentInChildren<RewardChest>() : null;
		// Input stays disabled until the chest has finished opening; with no chest it is enabled
		// at once.
		if (chest != null)
		{
			chest.Open(animated, openChestDelay, () => {
				if (AudioManager.GetInstance() != null)
				{
					AudioManager.GetInstance().PlaySE("GetItem");
				}
				isInputEnabled = true;
			});
		}
		else
		{
			isInputEnabled = true;
		}
	}
	
	/// <summary>
	/// 報酬ダイアログを閉じる
	/// </summary>
	public void HideDialog(bool animated)
	{
		// A running show animation is stopped first so its completion callback cannot call DidShow
		// after the dialog is hidden.
		if (showingAnimation != null)
		{
			showingAnimation.Stop();
			showingAnimation = null;
		}
		
		// An already hidden dialog is left as it is, and no close delegate is called.
		if (!gameObject.activeSelf)
		{
			return;
		}
		
		if (animated)
		{
			float t = animationDuration;
			showingAnimation = ABGActionSet.Action(
				ABGActionNGUITweenColorAlpha.ActionTo(overlay, t, 0.001f),
				ABGActionNGUITweenColorAlphaRecursive.ActionTo(balloon, t, 0.001f));
			// The close delegate is invoked only at the end of this animated path; a non-animated
			// hide deactivates the object without calling it.
			showingAnimation.Play(() => { showingAnimation = null; gameObject.SetActive(false); if (didCloseDelegate != null) didCloseDelegate(); });
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// タイトルを更新する
	/// </summary>
	private void SetTitle(string title)
	{
        if (titleLabel != null)
        {
            // Null and empty both give an empty label.
            titleLabel.Text = !string.IsNullOrEmpty(title) ? title : string.Empty;
        }
	}
	
	/// <summary>
	/// メッセージを更新する
	/// </summary>
	private void SetMessage(string message)
	{
        if (messageLabel != null)
        {
            messageLabel.Text = !string.IsNullOrEmpty(message) ? message : string.Empty;
        }
	}

	/// <summary>
	/// 報酬を消す
	/// </summary>
	private void ClearIcons()
	{
		if (rewardContainer != null)
		{
			rewardContainer.ClearContents();
		}
	}

	private void Layout()
	{
	}
	
	public GameObject GetAnchorObject() { return anchorObject; }
	
	private void DidPressOverlay()
	{
		// Presses are ignored until DidShow has enabled input. Input is disabled again at once, so
		// repeated presses during the fade do not restart the hide or replay the sound.
		if (isInputEnabled == false)
		{
			return;
		}
		
		isInputEnabled = false;

		if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuCancel");
		}
		HideDialog(true);
	}
}
