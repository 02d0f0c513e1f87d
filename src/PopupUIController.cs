/*
 * Shows one popup at a time and queues the rest. Each request becomes a PopupUI record. When a
 * popup is already showing, the new one is queued and the current one hidden so DidClose can
 * dequeue the next; forced requests clear the queue and show at once. Non-forced requests are
 * dropped while Labyrinth reports floor initialization or victory. Text and icon changes only set
 * needsToLayout, and LateUpdate runs Layout once to size the background and keep the window on
 * screen.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopupUIController : MonoBehaviour
{
	// scene params =================================================

	[SerializeField]
	private GameObject topPositionPivot;

	[SerializeField]
	private GameObject centerPositionPivot;

	[SerializeField]
	private GameObject bottomPositionPivot;

	[SerializeField]
	private GameObject window;

	[SerializeField]
	private GameObject background;

	[SerializeField]
	private float minContentWidth = 400;

	[SerializeField]
	private float maxContentWidth = 560;

	[SerializeField]
	private float showingDuration = 2f;

	[SerializeField]
	private UISysFontLabel titleLabel;

	[SerializeField]
	private UISysFontLabel messageLabel;

	[SerializeField]
	private float maxMessageWidth;

	[SerializeField]
	private float verticalMargin;

	[SerializeField]
	private float horizontalMargin;

	[SerializeField]
	private float titleMargin;

	[SerializeField]
	private float screenTopMargin; // NOTE: Minimum distance from window edge to screen edge.

	[SerializeField]
	private float screenBottomMargin; // NOTE: Minimum distance from window edge to screen edge.

	[SerializeField]
	private GameObject iconPivot;

	[SerializeField]
	private Vector3 iconSize = new Vector3(100, 100, 1);

	[SerializeField]
	private GameObject iconPrefab;

	[SerializeField]
	private float iconMargin = 8;

	// scene params =================================================

	private List<PopupUI> popupUIQueue = new List<PopupUI>();

	/// <summary>
	/// The icon object currently parented under iconPivot; RemoveIcon destroys it before each new
	/// popup.
	/// </summary>
	private GameObject icon;

	/// <summary>
	/// Side the icon sits on, read by Layout to mirror the contents.
	/// </summary>
	private PopupUIIconPosition iconPosition;

	// ==============================================================

	[SerializeField]
	private PopupUIWindowPosition windowPosition = PopupUIWindowPosition.Center;

	private QUABERENAction showingAnimation;

	private bool needsToLayout;

	/// <summary>
	/// Close callback of the popup on screen, run by DidClose or by an overlay tap.
	/// </summary>
	private System.Action didCloseDelegate;

	private PopupUI currentPopupUI;

	// ==============================================================

	private void Start()
	{
	}
	
	private void Update()
	{
	}

	private void LateUpdate()
	{
		// Deferring to LateUpdate lets several title, message and icon changes in one frame share
		// a single Layout.
		if (needsToLayout)
		{
			needsToLayout = false;
			Layout();
		}
	}

	// ==============================================================
	// show flags
	// ==============================================================

	public void Show(string title, string message, bool animated = true, float delay = 0, float showingDuration = -1, System.Action didCloseDelegate = null, bool forcesToShow = false, bool autoHide = true)
	{
		ShowAt(PopupUIWindowPosition.Center, title, message, animated, delay, showingDuration, didCloseDelegate, forcesToShow, autoHide);
	}

	public bool ContainsPopupWithMessage(string inMessage)
	{
		for(int i = 0; i < popupUIQueue.Count; ++i)
		{
			// Checks only popups still waiting in the queue, not the one on screen, and needs an
			// exact string match.
			if(popupUIQueue[i].message.Equals(inMessage))
			{
				return true;
			}
		}
		return false;
	}

	public void ShowAt(PopupUIWindowPosition windowPosition, string title, string message, bool animated = true, float delay = 0, float showingDuration = -1, System.Action didCloseDelegate = null, bool forcesToShow = false, bool autoHide = true)
	{
		if (! forcesToShow)
		{
			// Non-forced popups are dropped, not queued, while the floor is initializing or
			// victory is set.
			if (Labyrinth.GetInstance().mbInitializingFloor || Labyrinth.GetInstance().mbVictory)
			{
				return;
			}
		}
		
		var queueFlag = new PopupUI();
		queueFlag.title = title;
		queueFlag.message = message;
		queueFlag.animated = animated;
		queueFlag.delay = delay;
		queueFlag.showingDuration = showingDuration;
		queueFlag.didCloseDelegate = didCloseDelegate;
		queueFlag.windowPosition = windowPosition;
		queueFlag.forcesToShow = forcesToShow;
		queueFlag.autoHide = autoHide;

		if (currentPopupUI != null)
		{
			if (forcesToShow)
			{
				// A forced popup discards every waiting popup and replaces the current one without
				// waiting for a hide.
				popupUIQueue.Clear();
                Show(queueFlag);
			}
			else
			{
				popupUIQueue.Add(queueFlag);
				// Hide leads to DidClose, which pulls the next queued popup, so this request shows
				// after the current one closes.
				Hide(animated);
			}
		}
		else
		{
            Show(queueFlag);
		}
	}

	public void ShowWithIcon(object iconData, PopupUIIconPosition iconPosition, string title, string message, bool animated = true, float delay = 0, float showingDuration = -1, bool forcesToShow = false, bool autoHide = true)
	{
		ShowWithIconAt(iconData, iconPosition, PopupUIWindowPosition.Center, title, message, animated, delay, showingDuration, null, forcesToShow, autoHide);
	}

	public void ShowWithIconAt(object iconData, PopupUIIconPosition iconPosition, PopupUIWindowPosition windowPosition, string title, string message, bool animated = true, float delay = 0, float showingDuration = -1, System.Action didCloseDelegate = null, bool forcesToShow = false, bool autoHide = true)
	{
		if (! forcesToShow)
		{
			if (Labyrinth.GetInstance().mbInitializingFloor || Labyrinth.GetInstance().mbVictory)
			{
				return;
			}
		}
		
		var queueFlag = new PopupUI();
		queueFlag.iconData = iconData;
		queueFlag.iconPosition = iconPosition;
		queueFlag.title = title;
		queueFlag.message = message;
		queueFlag.animated = animated;
		queueFlag.delay = delay;
		queueFlag.showingDuration = showingDuration;
		queueFlag.didCloseDelegate = didCloseDelegate;
		queueFlag.windowPosition = windowPosition;
		queueFlag.forcesToShow = forcesToShow;
		queueFlag.autoHide = autoHide;

		if (currentPopupUI != null)
		{
			if (forcesToShow)
			{
				popupUIQueue.Clear();
				Show(queueFlag);
			}
			else
			{
				popupUIQueue.Add(queueFlag);
				Hide(animated);
			}
		}
		else
		{
			Show(queueFlag);
		}
	}

	public void Show(PopupUI inPopupUI, bool forcesToShow = false)
	{
		// The check repeats here because DidClose also calls this for queued popups, which can
		// become blocked while waiting.
		if (! inPopupUI.forcesToShow)
		{
			if (Labyrinth.GetInstance().mbInitializingFloor || Labyrinth.GetInstance().mbVictory)
			{
				return;
			}
		}

		currentPopupUI = inPopupUI;
		RemoveIcon();

		if (inPopupUI.windowPosition == PopupUIWindowPosition.PlayerRelative)
		{
			windowPosition = PopupUIWindowPosition.Top;
			// Places the popup at the top unless the player group is at local Y 232 or higher,
			// then at the bottom.
			if(Player.GetInstance().mPlayerGroup.gameObject.transform.localPosition.y >= 232)
			{
				windowPosition = PopupUIWindowPosition.Bottom;
			}
		}
		else
		{
			windowPosition = inPopupUI.windowPosition;
		}

		if (showingAnimation != null)
		{
			showingAnimation.Stop();
		}

		gameObject.SetActive(true);

		SetTitle(inPopupUI.title);
		SetMessage(inPopupUI.message);

		if (inPopupUI.iconData != null)
		{
			// Monster and material data need an exact type match. A GameObject is adopted
			// directly, and any other type adds no icon.
			if (inPopupUI.iconData.GetType() == typeof(MonsterData))
			{
				AddMonsterIcon((MonsterData)inPopupUI.iconData, PopupUIIconPosition.Left);
			}
			else if (inPopupUI.iconData.GetType() == typeof(MaterialData))
			{
				AddMaterialIcon((MaterialData)inPopupUI.iconData, PopupUIIconPosition.Left);
			}
			else if (inPopupUI.iconData is GameObject)
			{
				AddIcon(inPopupUI.iconData as GameObject);
			}

			iconPosition = inPopupUI.iconPosition;
		}

		didCloseDelegate = inPopupUI.didCloseDelegate;

		if (inPopupUI.animated)
		{
			float duration = 0.15f;
			// Waits the popup's delay, makes the window opaque, scales it to full size over 0.15
			// seconds, then holds. The hold uses the popup's own showingDuration when positive and
			// otherwise the component default.
			showingAnimation = QUABERENActionSequential.Action
			(
				QUABERENActionDelay.Action(inPopupUI.delay),
				QUABERENActionMethod.Action(() =>
				{
					GameUIUtility.SetAlphaRecursively(window, 1);
				}),
				QUABERENActionSet.Action
				(
					QUABERENActioniTween.Action(window, "ScaleTo", "time", duration, "scale", Vector3.one, "islocal", true, "easetype", iTween.EaseType.easeOutQuint)
				),
				QUABERENActionDelay.Action(inPopupUI.showingDuration > 0 ? inPopupUI.showingDuration : showingDuration)
			)
			.Play(() =>
			{
				if (inPopupUI.autoHide)
				{
					Hide(true, didCloseDelegate);
				}
			});
		}
		else
		{
			// Without animation the popup appears at once, ignoring delay, and never auto-hides.
			GameUIUtility.SetAlphaRecursively(window, 1);
			window.transform.localScale = Vector3.one;
		}
	}

	public void Hide(bool animated = true, System.Action didCloseDelegate = null)
	{
		if (showingAnimation != null)
		{
			showingAnimation.Stop();
		}

		if (animated)
		{
			float duration = 0.15f;
			// Shrinks the window to half scale, the same scale Show grows it from, before DidClose
			// resets it.
			showingAnimation = QUABERENActionSet.Action
			(
				QUABERENActioniTween.Action(window, "ScaleTo", "time", duration, "scale", Vector3.one * 0.5f, "islocal", true, "easetype", iTween.EaseType.easeInQuint)
			)
			.Play(() =>
			{
				DidClose();
			});
		}
		else
		{
			DidClose();
		}
	}

	private void DidClose()
	{
		RemoveIcon();
		GameUIUtility.SetAlphaRecursively(window, 0.001f);
		window.transform.localScale = Vector3.one * 0.5f;

		// The callback runs before the next popup is dequeued, because Show overwrites the
		// didCloseDelegate field.
		if (didCloseDelegate != null) 
		{
			didCloseDelegate ();			
		}

		currentPopupUI   = null;
		// Loops because Show returns without setting currentPopupUI when the labyrinth state
		// blocks a queued popup; that entry is dropped and the next one tried.
		while (currentPopupUI == null && popupUIQueue.Count > 0)
		{
			PopupUI nextPopup = popupUIQueue[0];
			popupUIQueue.RemoveAt(0);
			popupUIQueue.TrimExcess();
			Show(nextPopup);
		}
		if (currentPopupUI == null)
		{
			// Stays active only when a queued popup was actually shown.
			gameObject.SetActive(false);
		}
	}

	// ==============================================================
	// set events
	// ==============================================================

	public void SetTitle(string text)
	{
		titleLabel.Text = text;
		needsToLayout = true;
	}

	public void SetMessage(string text)
	{
		messageLabel.Text = text;
		needsToLayout = true;
	}
	
	public void AddIcon(GameObject obj)
	{
		icon = obj;
		obj.transform.parent = iconPivot.transform;
		obj.transform.localScale = iconPrefab.transform.localScale;
		obj.transform.localPosition = Vector3.zero;
		
		// Narrows the text so it wraps beside the icon; a maxMessageWidth of 500 with a 100 icon
		// and margin 8 leaves 392.
		messageLabel.MaxWidthPixels = (int)(maxMessageWidth - (iconSize.x + iconMargin));
		titleLabel.MaxWidthPixels = messageLabel.MaxWidthPixels;
		needsToLayout = true;
	}
	
	public void AddMonsterIcon(MonsterData monsterData, PopupUIIconPosition iconPosition = PopupUIIconPosition.Left)
	{
		GameObject iconObject = Instantiate(iconPrefab) as GameObject;
		CommonIcon commonIcon = iconObject.GetComponent<CommonIcon>();
		commonIcon.SetMonsterCard(monsterData);
		AddIcon(iconObject);
	}

	public void AddMaterialIcon(MaterialData materialData, PopupUIIconPosition iconPosition = PopupUIIconPosition.Left)
	{
		GameObject iconObject = Instantiate(iconPrefab) as GameObject;
		CommonIcon commonIcon = iconObject.GetComponent<CommonIcon>();
		commonIcon.SetMaterialCard(materialData);
		AddIcon(iconObject);
	}
	
	public void RemoveIcon()
	{
		if (icon != null)
		{
			// A destroyed object compares equal to null in Unity, so Layout's icon checks treat it
			// as gone afterwards.
			DestroyImmediate(icon.gameObject);
		}
		
		messageLabel.MaxWidthPixels = (int)(maxMessageWidth);
		titleLabel.MaxWidthPixels = messageLabel.MaxWidthPixels;
		needsToLayout = true;
	}

	private void Layout()
	{
		// Get icon param.
		float iconWidth              = 0;
		float iconHeight             = 0;
		float titleLabelWidth        = 0;
		float titleLabelHeight       = 0;
		float messageLabelWidth      = 0;
		float messageLabelHeight     = 0;
		
		if (!string.IsNullOrEmpty(titleLabel.Text))
		{
			// Layout treats each label's local scale as its size, and an empty label as size zero.
			titleLabelWidth          = titleLabel.transform.localScale.x;
			titleLabelHeight         = titleLabel.transform.localScale.y;
		}
		
		if (!string.IsNullOrEmpty(messageLabel.Text))
		{
			messageLabelWidth        = messageLabel.transform.localScale.x;
			messageLabelHeight       = messageLabel.transform.localScale.y;
		}
		
		if (icon != null)
		{
			iconWidth                = iconSize.x;
			iconHeight               = iconSize.y;
		}
		
		// Re-layout popup ui contents.
		float maxContentsWidth       = 0;
		float maxContentsHeight      = 0;
		
		// Title margin is added whenever there is any text; the icon's height can then set the
		// height alone.
		maxContentsHeight            = titleLabelHeight + messageLabelHeight;
		if (maxContentsHeight > 0)
		{
			maxContentsHeight        += titleMargin;
		}
		
		// Adjust icon position
		maxContentsHeight           = Mathf.Max(maxContentsHeight, iconHeight);
		
		// For example, a 300x30 title, 400x60 message, margin 10, 100x100 icon and icon margin 8
		// give a 508-wide, 100-high content area.
		maxContentsWidth            = Mathf.Max(titleLabelWidth, messageLabelWidth);
		if (maxContentsWidth > 0 && iconWidth > 0)
		{
			maxContentsWidth         += iconMargin;
		}
		maxContentsWidth            += iconWidth;
		
		if (!string.IsNullOrEmpty(titleLabel.Text))
		{
			// With those numbers the labels shift (254 - 200) = 54 toward the side away from the
			// icon; a right-side icon flips the sign.
			float positionX            = (maxContentsWidth / 2 - Mathf.Max(titleLabelWidth, messageLabelWidth) / 2) * (iconPosition == PopupUIIconPosition.Left ? 1 : -1);
			// The title's position Y is half the text block height, (30 + 60 + 10) / 2 = 50 in the
			// example.
			float positionY            = (titleLabelHeight + messageLabelHeight + (titleLabelHeight > 0 && messageLabelHeight > 0 ? titleMargin : 0)) / 2;
			titleLabel.transform.localPosition = new Vector3(positionX, positionY, titleLabel.transform.localPosition.z);
		}
		
		if (!string.IsNullOrEmpty(messageLabel.Text))
		{
			float positionX            = (maxContentsWidth / 2 - Mathf.Max(titleLabelWidth, messageLabelWidth) / 2) * (iconPosition == PopupUIIconPosition.Left ? 1 : -1);
			float positionY            = (titleLabelHeight + messageLabelHeight + (titleLabelHeight > 0 && messageLabelHeight > 0 ? titleMargin : 0)) / 2;
			// The message is placed at minus that half height plus its own height, -50 + 60 = 10
			// in the example.
			messageLabel.transform.localPosition = new Vector3(positionX, -(positionY) + messageLabelHeight, messageLabel.transform.localPosition.z);
		}
		
		if (icon != null)
		{
			// The icon sits at the far edge of the content area, -254 + 50 = -204 for a left icon
			// in the example.
			float positionX            = (-maxContentsWidth / 2 + iconWidth / 2) * (iconPosition == PopupUIIconPosition.Left ? 1 : -1);
			float positionY            = 0;
			iconPivot.transform.localPosition = new Vector3(positionX, positionY, iconPivot.transform.localPosition.z);
		}
		
		// Content width is clamped between minContentWidth and maxContentWidth before the margins
		// are added; height is not clamped.
		background.transform.localScale = new Vector3(Mathf.Min(Mathf.Max(maxContentsWidth, minContentWidth), maxContentWidth) + horizontalMargin * 2, maxContentsHeight + verticalMargin * 2, 0);
		
		switch (windowPosition)
		{
		case PopupUIWindowPosition.Top:
			window.transform.localPosition = topPositionPivot.transform.localPosition;

			break;
		case PopupUIWindowPosition.Center:
			window.transform.localPosition = centerPositionPivot.transform.localPosition;
			break;
		case PopupUIWindowPosition.Bottom:
			window.transform.localPosition = bottomPositionPivot.transform.localPosition;
			break;
		}
		
		// Check if popup window is off screen.
		if (window.transform.localPosition.y + background.transform.localScale.y / 2 > ScreenUtility.ReferenceHeight() / 2 - screenTopMargin)
		{
			window.transform.localPosition = new Vector3(window.transform.localPosition.x, ScreenUtility.ReferenceHeight() / 2 - screenTopMargin - background.transform.localScale.y / 2, window.transform.localPosition.z);
		}
		// The same clamp applies at the bottom edge. It runs second, so it wins when the window is
		// taller than the space allowed.
		if (window.transform.localPosition.y - background.transform.localScale.y / 2 < -ScreenUtility.ReferenceHeight() / 2 + screenBottomMargin)
		{
			window.transform.localPosition = new Vector3(window.transform.localPosition.x, -ScreenUtility.ReferenceHeight() / 2 + screenBottomMargin + background.transform.localScale.y / 2, window.transform.localPosition.z);
		}
	}

	// ==============================================================
	// events
	// ==============================================================

	private void DidPressOverlay()
	{
		if (didCloseDelegate != null)
		{
			// The callback is run here and cleared before Hide, so DidClose does not run it a
			// second time.
			didCloseDelegate();
		}

		didCloseDelegate = null;
		Hide();
	}
}
