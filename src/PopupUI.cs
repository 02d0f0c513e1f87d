/*
 * Data for one popup request: text, optional icon, timing, window placement, forcing and auto-hide
 * flags, and a close callback.
 */
using UnityEngine;

public class PopupUI
{
	public float delay;

	public System.Action didCloseDelegate;

	public object iconData;

	public PopupUIIconPosition iconPosition;

	public bool forcesToShow;

	public bool autoHide;

	public string title = string.Empty;

	public string message = string.Empty;

	public bool animated = true;

	public float showingDuration = -1;

	public PopupUIWindowPosition windowPosition = PopupUIWindowPosition.Center;
}
