/*
 * Modal popup showing a locked reward chest, the key item that opens it and how many keys the
 * current profile holds. Enabling the object turns gameplay input off and disabling it turns input
 * back on, so input stays blocked while the popup is active. isHidden guards Show and Hide so a
 * repeated call does nothing, and Start hides the popup at once. Button presses disable both
 * buttons and forward to delegates. The caller then uses OpenChest to play the opening and Finish
 * to hide the popup and report success through a one-shot delegate.
 */
using UnityEngine;
using System;

public class LockedTreasureChestUIController : MonoBehaviour
{
	/// <summary>
	/// Set by the detailed Show, which overwrites both press delegates on every call, including
	/// with null.
	/// </summary>
	public Action didPressOpenWithKeyButtonDelegate = null;
	public Action didPressForceOpenButtonDelegate = null;
	/// <summary>
	/// Fired once by OpenChest and then cleared.
	/// </summary>
	public Action didOpenDelegate = null;
	/// <summary>
	/// Receives the success flag passed to Finish; cleared after it fires.
	/// </summary>
	public Action<bool> didFinishOpenDelegate = null;
	
	[SerializeField]
	GameObject overlay;
	[SerializeField]
	GameObject content;
	[SerializeField]
	UISysFontLabel titleLabel;
	[SerializeField]
	UISysFontLabel messageLabel;
	[SerializeField]
	RewardChest chest;
	[SerializeField]
	CommonIcon keyIcon;
	[SerializeField]
	UISysFontLabel keyCountLabel;
	[SerializeField]
	GameObject forceOpenButton;
	[SerializeField]
	GameObject openWithKeyButton;
	
	private QUABERENAction showingAnimation;
	/// <summary>
	/// Starts false so that Start's Hide(false) runs fully and deactivates the object.
	/// </summary>
	private bool isHidden = false;
	
	// Use this for initialization
	void Start ()
	{
		Hide (false);
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}

	private void OnEnable()
	{
		if (GameplayUIController.GetInstance() != null) {
			GameplayUIController.GetInstance().EnableInput(false);
		}
	}

	private void OnDisable()
	{
		if (GameplayUIController.GetInstance() != null) {
			GameplayUIController.GetInstance().EnableInput(true);
		}
	}

	public void Show(bool animated, string title, string message, string keyInventoryID, Action didPressOpenWithKeyButtonDelegate = null, Action didPressForceOpenButtonDelegate = null)
	{
		titleLabel.Text = title;
		messageLabel.Text = message;
		// Icon fallback order: the master's icon, else the master ID plus ".png", else the raw
		// keyInventoryID when no master entry exists.
		string icon = keyInventoryID;
		InventoryMasterJSON invMaster = InventoryManager.GetInstance ().GetInventoryMasterWithID (keyInventoryID);
		if (invMaster != null) {
			icon = !string.IsNullOrEmpty (invMaster.icon) ? invMaster.icon : invMaster.id + ".png";
		}
		int count = 0;
		// Takes the count from the first inventory entry whose master_id matches; stays 0 when the
		// key is not owned.
		foreach (InventoryJSON inv in ProfileManager.GetInstance().currentProfile.inventories) {
			if (inv.master_id == keyInventoryID) {
				count = inv.count;
				break;
			}
		}
		keyIcon.SetIcon(icon, 0, "{0:#,0}");
		keyCountLabel.Text = string.Format ("*{0}* 個所持", count);
		this.didPressOpenWithKeyButtonDelegate = didPressOpenWithKeyButtonDelegate;
		this.didPressForceOpenButtonDelegate = didPressForceOpenButtonDelegate;
		// Returns early if the popup is already visible, but the labels set above and the buttons
		// re-enabled below still take effect.
		Show(animated, null);
		// Re-enables the colliders that an earlier button press switched off.
		EnableButtons (true);
	}
	
	public void Show(bool animated, Action didFinishDelegate = null)
		{
		if (!isHidden) {
			return;
		}
		isHidden = false;

		if (showingAnimation != null) {
			showingAnimation.Stop();
		}
		
		this.gameObject.SetActive(true);

		// 報酬箱を施錠状態にしておく
		ContentJSON chestContent = new ContentJSON();
		// Done on every Show, so a chest opened earlier by OpenChest appears closed again.
		chestContent.chest = "locked";
		chest.SetUp(chestContent, RewardChest.Status.Unopened, true);
		
		if (animated) {
			GameUIUtility.SetAlphaRecursively(overlay, 0.001f);
			GameUIUtility.SetAlphaRecursively(content, 0.001f);
			content.transform.localScale = Vector3.one * 0.5f;
			float overlayAnimationDelay = 0.1f;
			float contentAnimationDuration = 0.3f;
			
			// Timeline: the overlay fades in over 0.3 s. After 0.1 s the content fades in and
			// scales from 0.5 to 1 over the remaining 0.2 s, so both finish together at 0.3 s.
			showingAnimation = QUABERENActionSet.Action(
				QUABERENActionNGUITweenColorAlpha.Action(overlay, contentAnimationDuration, 0f, 1f),
				QUABERENActionSequential.Action(
					QUABERENActionDelay.Action(overlayAnimationDelay),
					QUABERENActionSet.Action(
						QUABERENActionNGUITweenColorAlphaRecursive.Action(content, contentAnimationDuration - overlayAnimationDelay, 0.001f, 1f),
						QUABERENActioniTween.Action(content, "ScaleTo",
							"time", contentAnimationDuration - overlayAnimationDelay,
							"scale", Vector3.one,
							"islocal", true,
							"easetype", iTween.EaseType.easeOutQuint))));
			showingAnimation.Play(() => {
				if (didFinishDelegate != null) {
					didFinishDelegate();
				}
			});
		} else {
			GameUIUtility.SetAlphaRecursively(overlay, 1f);
			GameUIUtility.SetAlphaRecursively(content, 1f);
			content.transform.localScale = Vector3.one;
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		}
	}
	
	public void Hide(bool animated, Action didFinishDelegate = null)
	{
		if (isHidden) {
			return;
		}
		isHidden = true;

		if (showingAnimation != null) {
			showingAnimation.Stop();
		}
		
		if (animated) {
			float animationDuration = 0.3f;
			// The overlay and content fade to 0.001 while the content shrinks to half size, all
			// over 0.3 s, before DidHide deactivates the object.
			showingAnimation = QUABERENActionSet.Action(
				QUABERENActionNGUITweenColorAlpha.ActionTo(overlay, animationDuration, 0.001f),
				QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(content, animationDuration, 0.001f),
				QUABERENActioniTween.Action(content, "ScaleTo",
					"time", animationDuration,
					"scale", Vector3.one * 0.5f,
					"islocal", true,
					"easetype", iTween.EaseType.easeInQuint));
			showingAnimation.Play(() => {
				DidHide();
				if (didFinishDelegate != null) {
					didFinishDelegate();
				}
			});
		} else {
			DidHide();
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		}
	}
	
	private void DidHide()
	{
		this.gameObject.SetActive(false);
	}

	public void OpenChest(bool animated, float delay = 0.0f, Action didFinishDelegate = null)
	{
		chest.Open(animated, delay, () => {
			if (didOpenDelegate != null) {
				didOpenDelegate();
				didOpenDelegate = null;
			}
			
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		});
	}
	
	public void Finish(bool success)
	{
		Hide(true, () => {
			if (didFinishOpenDelegate != null) {
				didFinishOpenDelegate(success);
				didFinishOpenDelegate = null;
			}
		});
	}

	private void EnableButtons (bool isEnabled)
	{
		// Only the first BoxCollider under each button is toggled, and a button with no collider
		// is skipped.
		var bc = openWithKeyButton.GetComponentInChildren<BoxCollider>();
		if(bc != null)
			bc.enabled = isEnabled;
		
		bc = forceOpenButton.GetComponentInChildren<BoxCollider>();
		if(bc != null)
			bc.enabled = isEnabled;
	}
	
	private void DidPressOpenWithKeyButton()
	{
		// Both buttons are disabled before the delegate runs, so a second press on either is
		// ignored until the next detailed Show.
		EnableButtons (false);
		if (didPressOpenWithKeyButtonDelegate != null) {
			didPressOpenWithKeyButtonDelegate();
		}
	}
	
	private void DidPressForceOpenButton()
	{
		EnableButtons (false);
		if (didPressForceOpenButtonDelegate != null) {
			didPressForceOpenButtonDelegate();
		}
	}
}
