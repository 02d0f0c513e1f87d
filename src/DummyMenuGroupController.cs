/*
 * Builds a menu window over a full-screen overlay and shows it on Start. It also creates one
 * bingo-result dialog inside the window, which the bingo button toggles. Show and Hide share one
 * running animation handle: each call stops any animation still in progress before acting.
 * Gameplay input is turned off in Show and back on only when hiding finishes in DidHide. The
 * retire and close buttons share one flag, so only the first press after a Show takes effect.
 */
using UnityEngine;

public class DummyMenuGroupController : MonoBehaviour {

	[SerializeField]
	private GameObject overlay;

	[SerializeField]
	private GameObject window;

	[SerializeField]
	private GameObject prefabBingoResult;
	/// <summary>
	/// Created once in Start as a child of the window; its controller is fetched from it right
	/// after.
	/// </summary>
	private GameObject objBingoResult;
	private MissionResultDialogController csBingoResult;

	private QUABERENAction showingAnimation;
	/// <summary>
	/// Cleared in Show and set by the retire and close handlers; it blocks repeat presses while an
	/// exit request or closing fade is under way.
	/// </summary>
	private bool mbPressedButton = false;

	// Use this for initialization
	void Start ()
	{
		if(objBingoResult == null) {
			objBingoResult = Instantiate(prefabBingoResult) as GameObject;
			// Setting transform.parent keeps the world transform, so the next two lines copy the
			// prefab's local scale and position to place it relative to the window.
			objBingoResult.transform.parent = window.transform;
			objBingoResult.transform.localScale = prefabBingoResult.transform.localScale;
			objBingoResult.transform.localPosition = prefabBingoResult.transform.localPosition;
		}

		if(csBingoResult == null) {
			csBingoResult = objBingoResult.GetComponent<MissionResultDialogController>();
		}

		Show(true);
	}

	// Update is called once per frame
	void Update () {
	}

	public void Show(bool animated) {
		mbPressedButton = false;

		if(GameplayUIController.GetInstance() != null) {
			GameplayUIController.GetInstance().EnableInput(false);
		}

		// アニメーションしてたら強制的に終了
		if(showingAnimation != null)
		{
			showingAnimation.Stop();
			showingAnimation = null;
			// Deactivating here makes the open check below fail, so an interrupted opening
			// restarts from its initial state instead of being ignored.
			this.gameObject.SetActive(false);
		}

		// 開いてたら無視
		if(this.gameObject.activeSelf) {
			return;
		}

		if(animated) {
			this.gameObject.SetActive(true);

			// Starts almost transparent at half size. The sequence then fades the overlay in after
			// fDelayOverlay (0 s) and fades the window to alpha 1 while scaling it to 1 with
			// easeOutQuint, each over 0.3 s.
			GameUIUtility.SetAlpha(overlay, 0.001f);
			GameUIUtility.SetAlphaRecursively(window, 0.001f);
			window.transform.localScale = Vector3.one * 0.5f;

			float fDelayOverlay = 0.0f;
			float fDuration = 0.3f;
			showingAnimation = QUABERENActionSequential.Action(
				QUABERENActionDelay.Action(0.0f),
				// オーバーレイ
				QUABERENActionSet.Action(
					QUABERENActionDelay.Action(fDelayOverlay),
					QUABERENActionNGUITweenColorAlpha.Action(overlay, fDuration, 0.0f, 1.0f)
				),
				// ウィンドウ & 中身
				QUABERENActionSet.Action(
					QUABERENActionNGUITweenColorAlphaRecursive.Action(window, fDuration, 0.0f, 1.0f),
					QUABERENActioniTween.Action(window, "ScaleTo", "time", fDuration, "scale", Vector3.one, "islocal", true, "easetype", iTween.EaseType.easeOutQuint)
				)
			).Play(()=>{
				// Dropping the handle on completion keeps a later Show or Hide from stopping a
				// finished action.
				showingAnimation = null;
			});
		} else {
			this.gameObject.SetActive(true);

			GameUIUtility.SetAlpha(overlay, 1.0f);
			GameUIUtility.SetAlphaRecursively(window, 1.0f);
			window.transform.localScale = Vector3.one;
		}
	}

	public void Hide(bool animated) {
		// アニメーションしてたら強制的に終了
		if(showingAnimation != null) {
			// Unlike Show, the object stays active here, so the fade-out below starts from the
			// current alpha.
			showingAnimation.Stop();
			showingAnimation = null;
		}

		// 閉じてたら無視
		if(!this.gameObject.activeSelf) {
			return;
		}

		if(animated) {
			float fDuration = 0.3f;
			// Fades overlay and window to 0.001 over 0.3 s; DidHide runs only after the fade
			// completes.
			showingAnimation = QUABERENActionSet.Action(
					QUABERENActionNGUITweenColorAlpha.ActionTo(overlay, fDuration, 0.001f),
					QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(window, fDuration, 0.001f)
			).Play(()=>{
				showingAnimation = null;
				DidHide();
			});
		} else {
			DidHide();
		}
	}

	/// <summary>
	/// Single point where the window deactivates and gameplay input is re-enabled.
	/// </summary>
	private void DidHide() {
		this.gameObject.SetActive(false);

		if(GameplayUIController.GetInstance() != null){
			GameplayUIController.GetInstance().EnableInput(true);
		}
	}

	private void DidPressRetireButton() {
		if(mbPressedButton) {
			return;
		}

		mbPressedButton = true;

		if(AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

		// 死にかけの演出を即座に切る
		Labyrinth.GetInstance().mDyingEffect.SetActive(false);

		// Solo play sends an exit request and raid play a raid exit request; both pass reason
		// Retired and return to the lobby in their callback.
		if(Labyrinth.GetInstance().IsRaid() == false) {
			// ソロ

			Labyrinth.GetInstance().ExitLabyrinthRequest((LabyrinthResult result)=>{
				InGameUIController.GetInstance().ReturnToLobby();
			}, false, ExitLabyrinthReason.Retired);
		} else {
			// レイド

			Labyrinth.GetInstance().ExitRaidRequest((LabyrinthResult result)=>{
				InGameUIController.GetInstance().ReturnToLobby();
			}, false, ExitLabyrinthReason.Retired);
		}
	}
		
	private void DidPressCloseButton() {
		if(mbPressedButton) {
			return;
		}

		mbPressedButton = true;

		if(AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuCancel");
		}

		// 閉じるだけ
		this.Hide(true);
	}

	/// <summary>
	/// Toggles only the bingo dialog and ignores mbPressedButton, so it works at any time while the
	/// menu is open.
	/// </summary>
	private void DidPressBingoButton() {
		bool bVisible = true;
		if(objBingoResult.activeSelf) {
			bVisible = false;
		}
		objBingoResult.SetActive(bVisible);
	}
}
