/*
 * Builds the message list in two requests through MessageManager: it first refreshes the message
 * IDs, then fetches every message in one range and creates one list item for each message not in
 * the trash. The base Show animation runs only after the items exist. If either request fails, the
 * view is deactivated again and didFinishDelegate is called without showing. RefreshMessageList
 * later updates the existing items from their own Message objects without a new request. Layout
 * sizes the frame, background and scroll collider from the item count.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The lobby's message box. It lists the messages in server order; a tap opens the detail view,
/// which reads or deletes the message and then asks this list to refresh.
/// </summary>
public class MessageListViewController : GameUIScrollViewController
{
	[SerializeField] private UIGrid contentsGrid;
	[SerializeField] private GameObject listItemPrefab;
	[SerializeField] private MessageDetailViewController messageDetailView;
	[SerializeField] private GameObject emptyLabel;
	[SerializeField] private GameObject frame;
	[SerializeField] private GameObject background;
	[SerializeField] private float frameBorderWidth = 36.0f;
	[SerializeField] private float backgroundTopMargin;
	[SerializeField] private float backgroundBottomMargin;

	/// <summary>
	/// Makes InitializeClipArea run once, on the first Show.
	/// </summary>
	private bool isClipAreaInitialized;

	void Start()
	{
		// Gives the detail view its link back to this list; DidPressListItem sets it again before
		// each open.
		messageDetailView.messageListView = this;
	}

	void Update()
	{
	}

	public override void Show(bool animated, Action didFinishDelegate = null)
	{
		gameObject.SetActive(true);
		if (!isClipAreaInitialized) {
			isClipAreaInitialized = true;
			InitializeClipArea();
		}

		MessageManager messageManager = MessageManager.GetInstance();
		// Deferred so the base show animation starts only once the items have been built.
		Action showDelegate = () => {
			base.Show(animated, didFinishDelegate);
		};
		// An empty box shows the empty label; a failed request closes the view again.
		messageManager.UpdateMessageIdsRequest(() => {
			// With no messages the list request is skipped, and an empty SetUp shows the empty
			// label.
			if (messageManager.GetMessageCount() < 1) {
				SetUp(new Message[0]);
				showDelegate();
				return;
			}
			// Fetches the whole range in one request, from index 0 up to the count that
			// UpdateMessageIdsRequest just stored.
			messageManager.ShowMessageListRequest(0, messageManager.GetMessageCount(), (Message[] messages) => {
				SetUp(messages);
				showDelegate();
			}, () => {
				gameObject.SetActive(false);
				if (didFinishDelegate != null) {
					didFinishDelegate();
				}
			});
		}, () => {
			gameObject.SetActive(false);
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		});
	}

	public override void Hide(bool animated, Action didFinishDelegate = null)
	{
		// An already hidden view skips the animation but still calls didFinishDelegate, so callers
		// can chain on it either way.
		if (!gameObject.activeSelf) {
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
			return;
		}
		// Items are destroyed only after the hide animation ends, so they stay visible while it
		// plays.
		base.Hide(animated, () => {
			gameObject.SetActive(false);
			ClearContents();
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		});
	}

	public override bool IsHidden()
	{
		return !gameObject.activeSelf;
	}

	/// <summary>
	/// Marks read messages and drops deleted ones without asking the server again.
	/// </summary>
	public void RefreshMessageList()
	{
		List<GameObject> removedItems = new List<GameObject>();
		foreach (MessageListItem item in contentsGrid.GetComponentsInChildren<MessageListItem>(true)) {
			Message message = item.GetMessageData();
			if (message.container == MessageContainer.TRASH) {
				removedItems.Add(item.gameObject);
			} else {
				item.SetIsRead(message.is_read);
			}
		}
		foreach (GameObject removedItem in removedItems) {
			// Destroy runs at the end of the frame, so unparenting first keeps these items out of
			// the childCount check below.
			removedItem.transform.parent = null;
			Destroy(removedItem);
		}
		emptyLabel.SetActive(contentsGrid.transform.childCount < 1);
		contentsGrid.Reposition();
		Layout();
	}

	private void SetUp(Message[] messages)
	{
		ClearContents();

		foreach (Message message in messages) {
			if (message.container == MessageContainer.TRASH) {
				continue;
			}
			GameObject listItemObject = Instantiate(listItemPrefab) as GameObject;
			listItemObject.transform.parent = contentsGrid.transform;
			// Assigning a parent keeps the world scale, so the prefab's local scale is restored
			// here.
			listItemObject.transform.localScale = listItemPrefab.transform.localScale;
			listItemObject.transform.localPosition = Vector3.zero;
			MessageListItem listItem = listItemObject.GetComponent<MessageListItem>();
			listItem.SetMessageData(message);
			listItem.didPressDelegate = DidPressListItem;
		}

		emptyLabel.SetActive(contentsGrid.transform.childCount < 1);
		contentsGrid.Reposition();
		Layout();
		ResetScroll();
	}

	private void ClearContents()
	{
		List<GameObject> children = new List<GameObject>();
		foreach (Transform child in contentsGrid.transform) {
			children.Add(child.gameObject);
		}
		// Detaching first leaves the grid empty before its children are destroyed.
		contentsGrid.transform.DetachChildren();
		foreach (GameObject child in children) {
			DestroyImmediate(child);
		}
	}

	protected override void Layout()
	{
		// Abs allows a negative cellHeight. For example, 3 items at 100, collider margins 0, frame
		// border 36 and background margins 10 give 36+10+300+10+36 = 392, which is raised to a
		// clip height of 500; the frame is then 500 and the background 428.
		float contentsHeight = Mathf.Abs(contentsGrid.cellHeight) * contentsGrid.transform.childCount;
		// The view is never shorter than the clip area.
		float viewHeight = colliderTopMargin + frameBorderWidth + backgroundTopMargin + contentsHeight + backgroundBottomMargin + frameBorderWidth + colliderBottomMargin;
		viewHeight = Mathf.Max(viewHeight, scrollView.clipRange.w);
		float frameHeight = viewHeight - colliderTopMargin - colliderBottomMargin;
		float backgroundHeight = frameHeight - frameBorderWidth * 2;
		frame.transform.localScale = new Vector3(frame.transform.localScale.x, frameHeight, frame.transform.localScale.z);
		background.transform.localScale = new Vector3(background.transform.localScale.x, backgroundHeight, background.transform.localScale.z);
		// The collider is centred half the height below the top, so it reaches down over all the
		// content.
		scrollCollider.center = new Vector2(0.0f, -viewHeight / 2);
		scrollCollider.size = new Vector2(scrollCollider.size.x, viewHeight);
		base.Layout();
	}

	private void DidPressListItem(MessageListItem sender)
	{
		messageDetailView.messageListView = this;
		// Clears any close handler left by an earlier opener, so it does not run when this message
		// is closed.
		messageDetailView.didCloseDelegate = null;
		messageDetailView.SetMessageData(sender.GetMessageData());
		messageDetailView.Show(true);
	}

	private void DidPressCloseButton()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuCancel");
		}
		Hide(true);
	}
}
