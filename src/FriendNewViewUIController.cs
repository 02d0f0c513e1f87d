/*
 * Wraps a scroll controller together with a message label and a count label. Start initializes the
 * layout, then hides the view, which also clears its items. ShowContents blanks both labels before
 * showing, so callers must set them afterwards, as RefreshCells does.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FriendNewViewUIController : GameUIController
{
	#region Property

	[SerializeField]
	private ScrollUIBaseController scrollController = null;

	[SerializeField]
	private GameObject messageObject = null;

	[SerializeField]
	private GameObject countObject = null;

	#endregion

	#region Variable
	public ScrollUIBaseController ScrollController()
	{
		return this.scrollController;
	}
	#endregion

	#region MonoBehaviour Function
	// Use this for initialization
	void Start()
	{
		this.InitializeLayout();

		this.HideContents(true, null);
	}
	
	// Update is called once per frame
	void Update()
	{
	}
	#endregion

	#region Function
	
	public void ShowContents(bool animated = true, Action didFinishDelegate = null)
	{
		this.SetMessageString(string.Empty);
		this.SetCountString(string.Empty);
		
		this.Show(animated, didFinishDelegate);
	}
	
	/// <summary>
	/// All scroll items are removed only after the hide has finished, just before didFinishDelegate
	/// is called.
	/// </summary>
	public void HideContents(bool animated = true, Action didFinishDelegate = null)
	{
		this.Hide(animated, () =>
		          {
			this.scrollController.ClearItemAll();

			if(didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		});
	}

	public void SetMessageString(string message)
	{
		var messageLabel = this.messageObject.transform.FindChild("MessageLabel").gameObject.GetComponent<UISysFontLabel>();
		messageLabel.Text = message;
		
		// The label's parent object stays active only while the text is not empty; passing
		// string.Empty hides it.
		this.messageObject.SetActive(message != string.Empty);
	}

	public void SetCountString(string count)
	{
		var countLabel = this.countObject.transform.FindChild("CountLabel").gameObject.GetComponent<UILabel>();
		countLabel.text = count;
		
		this.countObject.SetActive(count != string.Empty);
	}

	/// <summary>
	/// Redraws once after adding all items, whereas AddContent adds a single item without
	/// redrawing.
	/// </summary>
	public void AddContents(List<GameObject> items)
	{
		foreach(var item in items)
		{
			scrollController.AddItem(item);
		}

		scrollController.RedrawContents ();
	}

	public void RedrawContents()
	{
		scrollController.RedrawContents ();
	}

	public void AddContent(GameObject item)
	{
		scrollController.AddItem(item);
	}
	
	/// <summary>
	/// Unlike HideContents, this also resets the scroll controller after removing the items.
	/// </summary>
	public void ClearContents()
	{
		scrollController.ClearItemAll();
		scrollController.Reset();
	}

	#endregion
}
