/*
 * Modal dialog offering two ways to restore plus a cancel choice. Show and Hide fade the overlay
 * and content and scale the content, all through the single showingAnimation field, which each
 * call stops first so a new transition replaces any running one. Animated transitions block every
 * game button until their finish callback unblocks them. Each press handler plays a menu sound,
 * starts an animated Hide and then invokes its matching public delegate at once, without waiting
 * for the hide to finish.
 */
using UnityEngine;
using System;

public class ChooseRestorationViewController : GameUIController
{
	[SerializeField]
	private GameObject overlay;
	[SerializeField]
	private GameObject content;
	[SerializeField]
	private UISysFontLabel titleLabel;
	[SerializeField]
	private UISysFontLabel messageLabel;

	/// <summary>
	/// Hides the base member with new; it is setter-only and writes straight into the title label.
	/// </summary>
	public new string title
	{
		set
		{
			this.titleLabel.Text = value;
		}
	}

	/// <summary>
	/// Setter-only like title, writing into the message label.
	/// </summary>
	public new string message
	{
		set
		{
			this.messageLabel.Text = value;
		}
	}

	public System.Action didPressRestoreByUsingInventoriesButtonDelegate;
	public System.Action didPressRestoreByUsingPhilosophersStonesButtonDelegate;
	public System.Action didPressCancelButtonDelegate;

	/// <summary>
	/// The running show or hide animation, kept so the next Show or Hide can stop it before
	/// starting its own.
	/// </summary>
	private QUABERENAction showingAnimation;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}


	/// <summary>
	/// The object is activated before any animation so the tweens act on visible objects.
	/// </summary>
	public override void Show(bool animated , System.Action didFinishDelegate = null)
	{
		if(showingAnimation != null){
			showingAnimation.Stop();
		}
		
		gameObject.SetActive(true);
		
		if(animated){
			GameUIButton.BlockAllButtons();
			// Both parts start nearly transparent and the content starts at half scale, giving the
			// tweens their start values.
			GameUIUtility.SetAlphaRecursively(this.overlay, 0.001f);
			GameUIUtility.SetAlphaRecursively(this.content, 0.001f);
			this.content.transform.localScale = Vector3.one*0.5f;
			
			// The overlay fades over 0.3s while the content waits 0.1s, then fades and scales over
			// 0.2s, so both finish together at 0.3s.
			float delay_time = 0.1f;
			float action_time = 0.3f;
			
			showingAnimation = QUABERENActionSet.Action(
				QUABERENActionNGUITweenColorAlpha.Action(this.overlay, action_time, 0f, 1f),
				QUABERENActionSequential.Action(
					QUABERENActionDelay.Action(delay_time),
					QUABERENActionSet.Action(
						QUABERENActionNGUITweenColorAlphaRecursive.Action(this.content, action_time - delay_time, 0.001f, 1f),
						QUABERENActioniTween.Action(this.content, "ScaleTo", "time", action_time - delay_time, "scale", Vector3.one, "islocal", true, "easetype", iTween.EaseType.easeOutBack)
				))
			
			).Play(()=>{
				GameUIButton.UnblockAllButtons();
				if(didFinishDelegate != null)	didFinishDelegate();
			});
		}else{
			// Without animation the final alpha and scale are set directly, matching where the
			// animated path ends.
			GameUIUtility.SetAlphaRecursively(this.overlay, 1f);
			GameUIUtility.SetAlphaRecursively(this.content, 1f);
			this.content.transform.localScale = Vector3.one;
			if(didFinishDelegate != null)	didFinishDelegate();
		}
		
		// In the non-animated path didFinishDelegate is called at once.
		base.Show(animated);
	}
	
	public override void Hide(bool animated , System.Action didFinishDelegate = null)
	{
		if(showingAnimation != null){
			showingAnimation.Stop();
		}
		
		if(animated){
			GameUIButton.BlockAllButtons();
			float action_time = 0.3f;
			
			showingAnimation = QUABERENActionSet.Action(
				QUABERENActionNGUITweenColorAlpha.ActionTo(this.overlay, action_time, 0.001f),
				QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(this.content, action_time, 0.001f),
				QUABERENActioniTween.Action(this.content, "ScaleTo", "time", action_time, "scale", Vector3.one*0.5f, "islocal", true, "easetype", iTween.EaseType.easeInBack)
				
			).Play(()=>{
				// The object is deactivated only after the fade-out completes, so the animation
				// stays visible.
				gameObject.SetActive(false);
				GameUIButton.UnblockAllButtons();
				if(didFinishDelegate != null)	didFinishDelegate();
			});
		}else{
			gameObject.SetActive(false);
			// Unblocks even though this path blocks nothing, which releases buttons left blocked
			// by an earlier animated call.
			GameUIButton.UnblockAllButtons();
			if(didFinishDelegate != null)	didFinishDelegate();
		}
		
		base.Hide(animated);
	}

	private void DidPressRestoreByUsingInventoriesButton()
	{
		if( AudioManager.GetInstance())AudioManager.GetInstance().PlaySE("MenuConfirm");
		Hide(true);
		// The delegate runs while the hide animation is still playing.
		if(this.didPressRestoreByUsingInventoriesButtonDelegate != null)	this.didPressRestoreByUsingInventoriesButtonDelegate();
	}

	private void DidPressRestoreByUsingPhilosophersStonesButton()
	{
		if( AudioManager.GetInstance())AudioManager.GetInstance().PlaySE("MenuConfirm");
		Hide(true);
		if(this.didPressRestoreByUsingPhilosophersStonesButtonDelegate != null)	this.didPressRestoreByUsingPhilosophersStonesButtonDelegate();
	}

	private void DidPressCancelButton()
	{
		if( AudioManager.GetInstance())AudioManager.GetInstance().PlaySE("MenuCancel");
		Hide(true);
		if(this.didPressCancelButtonDelegate != null)	this.didPressCancelButtonDelegate();
	}
}
