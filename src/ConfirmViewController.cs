/*
 * Implements a modal confirmation dialog with an overlay, a content panel, two action buttons and
 * a cancel action. Show and Hide fade the overlay and scale the content with ABGAction animations.
 * All GameUIButtons stay blocked while an animation runs, and the caller's finish delegate is
 * called once it ends. Both methods stop any animation still running, so a Hide can cut off a Show
 * and the reverse. Each button handler plays a sound, hides the dialog animated, and calls its
 * public delegate only after the hide completes.
 */
using System;
using UnityEngine;


public class ConfirmViewController : GameUIController {
	[SerializeField]
	private GameObject overlay = null;
	[SerializeField]
	private GameObject content = null;
	[SerializeField]
	private UISysFontLabel titleLabel = null;
	[SerializeField]
	private UISysFontLabel messageLabel = null;
	[SerializeField]
	private GameUIButton firstButton = null;
	[SerializeField]
	private GameUIButton secondButton = null;

	public Action didPressFirstButtonDelegate = null;
	public Action didPressSecondButtonDelegate = null;
	public Action didPressCancelButtonDelegate = null;

	public string title { set { titleLabel.Text = value; } }
	public string message { set { messageLabel.Text = value; } }
	public bool firstButtonEnabled { set { firstButton.SetIsEnabled(value); } }
	public bool secondButtonEnabled { set { secondButton.SetIsEnabled(value); } }

	/// <summary>
	/// Holds the latest Show or Hide animation so the next call can stop it before starting its
	/// own.
	/// </summary>
	ABGAction showingAnimation = null;


	// ----------------------------------------
	// Unity method
	// ----------------------------------------

	private void Start()
	{

	}

	private void Update()
	{

	}

	// ----------------------------------------
	// Interface
	// ----------------------------------------

	public override void Show(bool animated = true, Action didFinishDelegate = null)
	{
		if (showingAnimation != null) {
			showingAnimation.Stop();
		}

		gameObject.SetActive(true);

		base.Show(animated);

		if (animated == true) {
			GameUIButton.BlockAllButtons();

			// The content starts at half scale and grows to full after a 0.1s delay over 0.2s,
			// about 0.3s in all. Over the first 0.2s the overlay fades to alpha 1.
			content.transform.localScale = Vector3.one * 0.5f;

			float delay = 0.1f;
			float time = 0.2f;
			showingAnimation = ABGActionSet.Action(
				ABGActionNGUITweenColorAlpha.ActionTo(overlay, time, 1f),
				ABGActionSequential.Action(
					ABGActionDelay.Action(delay),
					ABGActionSet.Action(
						ABGActioniTween.Action(content, "ScaleTo", "time", time, "scale", Vector3.one, "islocal", true, "easetype", iTween.EaseType.easeOutQuint)
					)
				)
			).Play(() => {
				// Buttons are unblocked, and didFinishDelegate runs, only when the whole animation
				// set completes.
				GameUIButton.UnblockAllButtons();

				if (didFinishDelegate != null) {
					didFinishDelegate();
				}
			});
		}
		else {
			GameUIUtility.SetAlphaRecursively(overlay, 1f);

			content.transform.localScale = Vector3.one;

			// Unblocks here as well, since an earlier animated Show or Hide may have called
			// BlockAllButtons.
			GameUIButton.UnblockAllButtons();

			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		}
	}

	public override void Hide(bool animated, Action didFinishDelegate = null)
	{
		if (showingAnimation != null) {
			showingAnimation.Stop();
		}

		base.Hide(animated);

		if (animated == true) {
			GameUIButton.BlockAllButtons();

			float time = 0.2f;
			showingAnimation = ABGActionSet.Action(
				ABGActionNGUITweenColorAlpha.ActionTo(overlay, time, 0.001f),
				ABGActioniTween.Action(content, "ScaleTo", "time", time, "scale", Vector3.one * 0.5f, "islocal", true, "easetype", iTween.EaseType.easeInQuint)
			).Play(() => {
				// The dialog is deactivated only after the animation, so it stays visible while
				// shrinking.
				gameObject.SetActive(false);

				GameUIButton.UnblockAllButtons();

				if (didFinishDelegate != null) {
					didFinishDelegate();
				}
			});
		}
		else {
			GameUIUtility.SetAlphaRecursively(overlay, 0.001f);

			gameObject.SetActive(false);

			GameUIButton.UnblockAllButtons();

			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		}
	}


	// ----------------------------------------
	// Callback
	// ----------------------------------------

	private void DidPressFirstButton()
	{
		// The sound is skipped when no AudioManager instance exists.
		if (AudioManager.GetInstance()) {
			AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
		}

		// The delegate runs from Hide's completion, so the dialog is already inactive when it is
		// called.
		Hide(true, () => {
			if (didPressFirstButtonDelegate != null) {
				didPressFirstButtonDelegate();
			}
		});
	}

	private void DidPressSecondButton()
	{
		if (AudioManager.GetInstance()) {
			AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
		}

		Hide(true, () => {
			if (didPressSecondButtonDelegate != null) {
				didPressSecondButtonDelegate();
			}
		});
	}

	private void DidPressCancelButton()
	{
		if (AudioManager.GetInstance()) {
			// Cancel plays MenuCancel, unlike the two buttons that play MenuConfirm.
			AudioManager.GetInstance().PlaySE("MenuCancel", 1f, 1f, 0f, 0f);
		}

		Hide(true, () => {
			if (didPressCancelButtonDelegate != null) {
				didPressCancelButtonDelegate();
			}
		});
	}
}
