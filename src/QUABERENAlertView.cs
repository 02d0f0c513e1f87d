/*
 * Opens modal alerts. Each alert is a new GameObject with one child per button title, and each
 * child reports its index back. Open views sit on a static stack with the newest last, and only
 * the top cancelable view answers the back key. Close runs once per view: it takes the view off
 * the stack, destroys its object, then calls the chosen button's callback if the index is in
 * range. Here the title and message only go to the log.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A modal alert with a title, a message and one or two buttons. Show opens one on top of those
/// already open. Pressing a button (its object receives NGUI's OnClick) closes the alert and then
/// calls that button's callback. A cancelable alert is also closed by the back key, which calls the
/// callback of the button at the cancel index, if any.
/// </summary>
public class QUABERENAlertView : MonoBehaviour
{
	/// <summary>
	/// The last entry is the top alert.
	/// </summary>
	private static List<QUABERENAlertView> alertViews = new List<QUABERENAlertView>();

	private System.Action[] mCallbacks;
	private bool mbCancelable;
	private int mCancelButtonIndex;
	private bool mbClosed;

	public static int GetCountOfAlertViews()
	{
		// Drops entries whose objects were destroyed, since those compare equal to null under
		// Unity's rules.
		alertViews.RemoveAll(view => view == null);
		return alertViews.Count;
	}

	public static void Show(string title, string message, string button1, bool cancelable = false, int cancelButtonIndex = -1)
	{
		// With no callback, pressing the button only closes the alert.
		Open(title, message, new string[] { button1 }, new System.Action[] { null }, cancelable, cancelButtonIndex);
	}

	public static void Show(string title, string message, string button1, System.Action callback1, bool cancelable = false, int cancelButtonIndex = -1)
	{
		Open(title, message, new string[] { button1 }, new System.Action[] { callback1 }, cancelable, cancelButtonIndex);
	}

	/// <summary>
	/// AUTO_COLOR_RETRY is passed on as the cancelable flag and PARTITION_COUNT as the cancel
	/// button index.
	/// </summary>
	public static void Show(string title, string message, string button1, System.Action callback1, string button2, System.Action callback2, bool AUTO_COLOR_RETRY = false, int PARTITION_COUNT = -1)
	{
		Open(title, message, new string[] { button1, button2 }, new System.Action[] { callback1, callback2 }, AUTO_COLOR_RETRY, PARTITION_COUNT);
	}

	public static void Show(string title, string message, string button1, QUABERENAlertViewButtonColor color1, System.Action callback1, bool cancelable = false, int cancelButtonIndex = -1)
	{
		Open(title, message, new string[] { button1 }, new System.Action[] { callback1 }, cancelable, cancelButtonIndex);
	}

	public static void Show(string title, string message, string button1, QUABERENAlertViewButtonColor color1, System.Action callback1, string button2, QUABERENAlertViewButtonColor color2, System.Action callback2, bool cancelable = false, int cancelButtonIndex = -1)
	{
		Open(title, message, new string[] { button1, button2 }, new System.Action[] { callback1, callback2 }, cancelable, cancelButtonIndex);
	}

	private static void Open(string title, string message, string[] buttonTitles, System.Action[] callbacks, bool cancelable, int cancelButtonIndex)
	{
		GameObject viewObject = new GameObject("QUABERENAlertView");
		QUABERENAlertView view = viewObject.AddComponent<QUABERENAlertView>();
		view.mCallbacks = callbacks;
		view.mbCancelable = cancelable;
		view.mCancelButtonIndex = cancelButtonIndex;

		for(int i = 0; i < buttonTitles.Length; i++)
		{
			GameObject buttonObject = new GameObject(buttonTitles[i]);
			buttonObject.transform.parent = viewObject.transform;
			QUABERENAlertViewButton button = buttonObject.AddComponent<QUABERENAlertViewButton>();
			button.alertView = view;
			// Close uses this index to pick the callback, so button i runs mCallbacks[i].
			button.index = i;
		}

		alertViews.Add(view);
		Debug.Log("AlertView: " + title + " / " + message + " [" + string.Join(" | ", buttonTitles) + "]");
	}

	void Update()
	{
		// Only the top view reacts, so one key press closes one alert: with two cancelable alerts
		// open, the newer one closes first.
		if(mbCancelable && Input.GetKeyDown(KeyCode.Escape) && alertViews.Count > 0 && alertViews[alertViews.Count - 1] == this)
		{
			// A cancel index of -1, or any index out of range, closes the alert without a
			// callback.
			Close(mCancelButtonIndex);
		}
	}

	void OnDestroy()
	{
		// Also covers a view that is destroyed without going through Close.
		alertViews.Remove(this);
	}

	public void DidPressButton(int index)
	{
		Close(index);
	}

	private void Close(int buttonIndex)
	{
		// Guards against a second close, such as a button press and the back key in the same
		// frame, which would run a callback twice.
		if(mbClosed)
		{
			return;
		}
		mbClosed = true;
		// Removed before the callback, so an alert opened by that callback becomes the top.
		alertViews.Remove(this);
		// Destroy takes effect at the end of the frame, so the callback below still runs.
		Destroy(gameObject);

		if(buttonIndex >= 0 && buttonIndex < mCallbacks.Length && mCallbacks[buttonIndex] != null)
		{
			mCallbacks[buttonIndex]();
		}
	}
}
