/*
 * Shop overlay that hosts a premium currency view and an item view on the navigation stack it
 * inherits from GameUINavigationController. Callers run Init, then open the shop through one of
 * the ShowWith methods. Show fades the overlay and title in, and its callback pushes the chosen
 * view. The back button appears after the first push, and popping the last view hides the whole
 * shop and fires didCloseDelegate. Show and Hide block all buttons while their animations run.
 */
using UnityEngine;
using System;

public class InGameShopUIController : GameUINavigationController
{
	/// <summary>
	/// Invoked when the shop closes because its last view was popped.
	/// </summary>
	public Action didCloseDelegate = null;

	[SerializeField]
	GameObject overlay;
	[SerializeField]
	PremiumCurrencyShopViewController premiumCurrencyShopView;
	[SerializeField]
	ItemShopViewController itemShopView;

	private QUABERENAction showingAnimation;

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	private void OnDestroy()
	{
		if (showingAnimation != null) {
			showingAnimation.Stop();
		}
	}

	public void Init()
	{
		// layoutが崩れることがあるので忘れずに
		InitializeLayout();
		
		premiumCurrencyShopView.Init();
		itemShopView.Init();
		
		// Leaves the overlay and title at alpha 0.001 and the object inactive, the state that Show
		// fades up from.
		Hide(false);
	}

	public void ShowWithPremiumCurrencyShopView(bool animated, Action didFinishDelegate = null)
	{
		Show(animated, () => {
			ShowPremiumCurrencyShopView(animated, didFinishDelegate);
		});
	}

	public void ShowWithItemShopView(bool animated, Action didFinishDelegate = null)
	{
		Show(animated, () => {
			ShowItemShopView(animated, didFinishDelegate);
		});
	}

	public override void Show(bool animated, Action didFinishDelegate = null)
		{
		if (showingAnimation != null) {
			showingAnimation.Stop();
		}
		
		this.gameObject.SetActive(true);
		
		if (animated) {
			GameUIButton.BlockAllButtons();
			float contentAnimationDelay = 0.1f;
			float contentAnimationDuration = 0.3f;

			// The three actions run together. The overlay and title fade over 0.3 s, while the
			// buttons are unblocked and the delegate fires after only 0.1 s, so a view can be
			// pushed while the fade is still running.
			showingAnimation = QUABERENActionSet.Action(
				QUABERENActionNGUITweenColorAlphaRecursive.Action(overlay, contentAnimationDuration, 0.001f, 1f),
				QUABERENActionNGUITweenColorAlphaRecursive.Action(title, contentAnimationDuration, 0.001f, 1f),
				QUABERENActionSequential.Action(
					QUABERENActionDelay.Action(contentAnimationDelay),
					QUABERENActionMethod.Action(() => {
					GameUIButton.UnblockAllButtons();
					if (didFinishDelegate != null) {
						didFinishDelegate();
					}
				}))).Play();
		} else {
			GameUIUtility.SetAlphaRecursively(overlay, 1f);
			GameUIUtility.SetAlphaRecursively(title, 1f);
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
		
		// The back button and both views are hidden before the shop itself fades out.
		HideBackButton(animated);
		
		premiumCurrencyShopView.Hide(animated);
		itemShopView.Hide(animated);

		if (animated) {
			GameUIButton.BlockAllButtons();
			float animationDuration = 0.3f;
			showingAnimation = QUABERENActionSet.Action(
					QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(overlay, animationDuration, 0.001f),
					QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(title, animationDuration, 0.001f)).Play(() => {
				this.gameObject.SetActive(false);
				GameUIButton.UnblockAllButtons();
				if (didFinishDelegate != null) {
					didFinishDelegate();
				}
			});
		} else {
			// The non-animated path also unblocks buttons, matching the end of the animated path.
			GameUIUtility.SetAlphaRecursively(overlay, 0.001f);
			GameUIUtility.SetAlphaRecursively(title, 0.001f);
			this.gameObject.SetActive(false);
			GameUIButton.UnblockAllButtons();
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		}
	}

	public override void PushUI(GameUIController ui, bool animated, Action didFinishDelegate = null)
	{
		// With a view already on the stack the back button is already showing; only the first push
		// adds it, after the push completes.
		if (contentUIs.Count >= 1) {
			base.PushUI(ui, animated, didFinishDelegate);
		} else {
			base.PushUI(ui, animated, () => {
				ShowBackButton(animated);
				if (didFinishDelegate != null) {
					didFinishDelegate();
				}
			});
		}
	}

	public override GameUIController PopUI(bool animated, Action didFinishDelegate = null, bool hidesBackButtonIfNecessary = true)
	{
		// With two or more views this is an ordinary pop. Otherwise the last view is popped and
		// then the whole shop hides, passing didCloseDelegate, and null is returned instead of the
		// popped controller.
		if (contentUIs.Count >= 2) {
			return base.PopUI(animated, didFinishDelegate, hidesBackButtonIfNecessary);
		} else {
			base.PopUI(animated, () => {
				Hide(animated, didCloseDelegate);
			}, hidesBackButtonIfNecessary);
			return null;
		}
	}

	private void ShowPremiumCurrencyShopView(bool animated, Action didFinishDelegate = null)
	{
		PushUI(premiumCurrencyShopView, animated, () => {
			// If the view has hidden itself by the time the push finishes, the whole shop closes
			// and the caller's delegate runs after the hide.
			if (premiumCurrencyShopView.IsHidden()) {
				Hide(animated, didFinishDelegate);
			} else if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		});
	}
	
	public void ShowItemShopView(bool animated, Action didFinishDelegate = null)
	{
		PushUI(itemShopView, animated, () => {
			if (itemShopView.IsHidden()) {
				// An item view that hid itself is popped rather than the shop being hidden; with
				// only that view on the stack, PopUI then hides the whole shop.
				PopUI(animated, didFinishDelegate, true);
			} else if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		});
	}

	private void DidPressBackButton()
	{
		// The cancel sound is skipped when no AudioManager exists, but the animated pop still
		// happens.
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuCancel", 1.0f, 1.0f, 0.0f, 0.0f);
		}
		PopUI(true);
	}


}
