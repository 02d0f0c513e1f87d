/*
 * Shows the player's friends as a paged grid of FriendListItem cells inside a shared book UI. Show
 * fetches the list through GetFriendList and shows an alert when it is empty. Otherwise it calls
 * SetUp, which copies the records into friendList, sizes the grid from the book's content height
 * and registers page-turn and swipe callbacks. SetUpContents sets the page label and the current
 * page, and the RefreshCells coroutine builds the cells for that page. Pressing a cell opens a
 * user detail view whose callback, UpdateContents, fetches and rebuilds the list again.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class FriendListViewController : GameUIController
{
	[SerializeField] protected GameUINavigationController navigationUI;
	[SerializeField] protected BookUIController bookUI;
	[SerializeField] private GameObject listItemPrefab;
	
	[SerializeField] private Vector3 contentsOffset = Vector3.zero;
	[SerializeField] private float itemWidth = 240.0f;
	[SerializeField] private float itemHeight = 128.0f;
	[SerializeField] private int horizontalItemCount = 2;
	[SerializeField] private int verticalItemCount = 3;
	[SerializeField] private float maxHorizontalMargin = 16.0f;
	[SerializeField] private float maxVerticalMargin = 16.0f;
	[SerializeField] private float minHorizontalMargin = -1.0f;
	[SerializeField] private float minVerticalMargin = 8.0f;
	/// <summary>
	/// Cells per row used to derive the page size; the grid geometry and the cell ordering use
	/// horizontalItemCount instead.
	/// </summary>
	[SerializeField] private int itemCountPerLine = 2;
	
	/// <summary>
	/// Set in SetUp; every page and index computation below multiplies or divides by it.
	/// </summary>
	protected int itemCountPerPage;
	protected List<System.Object> friendList = new List<object>();
	
	/**
	 * MonoBehaviour methods
	 */
	protected void Start()
	{
	}
	
	protected void Update()
	{
	}
	
	/**
	 * GameUIController methods
	 */
	public override void Show(bool animated, Action didFinishDelegate = null)
	{
		navigationUI.SetTitle("フレンド一覧");
		navigationUI.ShowTitle(animated);

		// On fetch success the book turns a page first. An empty or null list then shows an alert
		// and finishes without activating this view; otherwise the grid is built, and a second
		// page turn comes before the contents are shown. A failed fetch only calls
		// didFinishDelegate.
		GetFriendList((List<System.Object> friendList) => {
			bookUI.TurnToNextPage(1, 0.1f, () => {
				if (friendList == null || friendList.Count == 0) {
					string alertTitle = string.Empty;
					string alertMessage = "フレンドがいません。";
					ABGAlertView.Show(alertTitle, alertMessage, "OK", () => {
						if (AudioManager.GetInstance() != null) {
							AudioManager.GetInstance().PlaySE("MenuConfirm");
						}
						
						if (didFinishDelegate != null) {
							didFinishDelegate();
						}
					});
				} else {
					gameObject.SetActive(true);
					
					this.SetUp(friendList);
					bookUI.TurnToNextPage(1, 0.1f, () => {
						bookUI.ShowContents(true, () => {	
							DidShowContents();
							PLLuaManager.GetInstance().RaiseEvent("OnEnterFriendList");

							if (didFinishDelegate != null) {
								didFinishDelegate();
							}
						});
					});
				}
			});
		}, () => {
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		});
	}
	
	public override void Hide(bool animated, Action didFinishDelegate = null)
	{
		// Deactivates at once; the book is animated back and cleared only when it is active, and
		// otherwise the delegate runs immediately.
		gameObject.SetActive(false);
		
		if (bookUI.gameObject.activeSelf) {
			bookUI.HideContents(animated, () => {
				bookUI.TurnToPrevPage(1, 0.1f, () => {
					bookUI.ClearContents();

					if (didFinishDelegate != null) {
						didFinishDelegate();
					}
				});
			});
		} else {
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		}
	}
	
	public override void HideToOppositeSide(bool animated, Action didFinishDelegate = null)
	{
		this.Hide(animated, didFinishDelegate);
	}
	
	public override bool IsHidden()
	{
		return !gameObject.activeSelf;
	}
	
	/**
	 * FriendListViewController methods
	 */
	public virtual void GetFriendList(Action<List<System.Object>> didSucceedDelegate = null, Action didFailDelegate = null)
	{
		FriendManager friendManager = FriendManager.GetInstance();
		friendManager.ShowFriendListRequest(
			(Friendship[] friends) => {
				if (didSucceedDelegate != null) {
					// Wraps the array as List<object>, the shape that SetUp and
					// FriendListItem.SetFriendData take for all of their record types.
					didSucceedDelegate(new List<System.Object>(friends));
				}
			},
			() => {
				if (didFailDelegate != null) {
					didFailDelegate();
				}
			}
		);
	}
	
	public void SetUp(List<System.Object> friendList)
	{
		// Copies the caller's list rather than keeping it; a null list leaves friendList empty.
		this.friendList.Clear();
		if (friendList != null) {
			this.friendList.AddRange(friendList);
		}
		
		bookUI.ClearContents();
		
		bookUI.SetContentsGridOffset(contentsOffset);
		// Rows that fit the book height, times cells per row: a content height of 400 with
		// itemHeight 128 gives floor(3.125) = 3 rows, so with itemCountPerLine 2 a page holds 6
		// and verticalItemCount becomes 3, overriding the serialized value.
		itemCountPerPage = itemCountPerLine * Mathf.FloorToInt(bookUI.GetContentsHeight() / itemHeight);
		verticalItemCount = itemCountPerPage / itemCountPerLine;
		bookUI.SetContentsGridGeometry(
			itemWidth,
			itemHeight,
			horizontalItemCount,
			verticalItemCount,
			maxHorizontalMargin,
			maxVerticalMargin,
			minHorizontalMargin,
			minVerticalMargin);
		
		bookUI.EnableSortButton(false);
		bookUI.EnablePageLabel(true);
		// A page turn rebuilds only the cells of the new page and keeps the page count and label
		// as they are.
		bookUI.willTurnPageDelegate = () => {
			SetUpContents(false);
		};
		bookUI.didTurnPageDelegate = null;
		bookUI.didFinishTurnPageDelegate = () => {
			DidShowContents();
		};
		bookUI.didPressBookmarkDelegate = null;
		GameUISwipeDetector swipeDetector = bookUI.GetComponentInChildren<GameUISwipeDetector>();
		if (swipeDetector != null) {
			swipeDetector.didDetectDelegate = DidDetectSwipe;
		}
		
		SetUpContents(true);
	}
	
	protected virtual void SetUpContents(bool initialize, bool keepPage = false)
	{
		if (initialize) {
			int totalCount = friendList.Count;
			// Rounds up: 13 friends at 6 per page give 3 pages.
			int countOfPages = Mathf.CeilToInt((float)totalCount / (float)itemCountPerPage);
			int friendCapacity = ProfileManager.GetInstance().currentProfile.friendCapacity;
			string pageFormat = "{CurrentPage}/{MaxPage}ページ";
			// Double braces keep {TotalCount} literal while the capacity is filled in, giving for
			// example {CurrentPage}/{MaxPage}ページ - {TotalCount}/50, with the count part wrapped in
			// ** when the friend count exceeds the capacity.
			string totalCountFormat = string.Format("{{TotalCount}}/{0}", friendCapacity);
			if (totalCount > friendCapacity) {
				totalCountFormat = "**" + totalCountFormat + "**";
			}
			bookUI.SetPageLabelFormat(string.Format("{0} - {1}", pageFormat, totalCountFormat));
			bookUI.SetCountOfPages(countOfPages, this.itemCountPerPage, totalCount);
			if (keepPage) {
				// Clamps the current page to the new last page: index 3 with 2 pages becomes 1,
				// and zero pages gives 0.
				this.bookUI.SetCurrentPageIndex(Mathf.Min(this.bookUI.GetCurrentPageIndex(), Mathf.Max(countOfPages - 1, 0)));
			} else {
				bookUI.SetCurrentPageIndex(0);
			}
		}
		
		StartCoroutine(RefreshCells());
	}
	
	public IEnumerator RefreshCells()
	{
		bookUI.ClearContents();
		
		int currentPageIndex = bookUI.GetCurrentPageIndex();
		for (int i = 0; i < itemCountPerPage; i++) {
			// Fills cells column by column: with 2 columns and 3 rows, slots 0 to 5 on page 0 show
			// records 0, 3, 1, 4, 2, 5, so the left column holds 0 to 2 and the right holds 3 to
			// 5. An index past the end leaves that slot empty.
			int index = currentPageIndex * itemCountPerPage + i / horizontalItemCount + i % horizontalItemCount * verticalItemCount;
			if (index < friendList.Count) {
				GameObject instance = Instantiate(listItemPrefab) as GameObject;
				bookUI.AddContent(instance);
				
				FriendListItem listItem = instance.GetComponent<FriendListItem>();
				if (listItem != null) {
					listItem.SetFriendData(index, friendList[index]);
					listItem.didPressDelegate = (FriendListItem sender) => {
						this.DidPressListItem(sender);
					};
					
					GameUISwipeDetector swipeDetector = listItem.GetComponent<GameUISwipeDetector>();
					if (swipeDetector != null) {
						swipeDetector.didDetectDelegate = (Vector2 delta) => {
							this.DidDetectSwipe(delta);
						};
					}
				}
			}
			
			// Yielding a plain value makes Unity resume the coroutine on the next frame, so cells
			// are built one per frame.
			yield return i;
		}
	}
	
	public void DidShowContents()
	{
	}
	
	private void DidPressListItem(FriendListItem sender)
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		
		// Ignores an index that no longer falls inside friendList.
		if ((sender.Index >= 0) && (sender.Index <= friendList.Count - 1)) {
			ShowUserDetailView(friendList[sender.Index]);
		}
	}
	
	public virtual void ShowUserDetailView(System.Object userData)
	{
		// UpdateContents is passed as the callback, so the list is fetched and rebuilt after the
		// detail view calls back.
		LobbyUIController.GetInstance().ShowUserDetailView(UserDetailViewType.Friend, userData, this.UpdateContents);
	}
	
	protected virtual void UpdateContents()
	{
		// On success the old page is hidden before SetUp rebuilds it, then shown again; if this
		// fetch fails, this view is popped from navigation.
		this.GetFriendList((List<System.Object> friendList) => {
			bookUI.HideContents(true, () => {
				this.SetUp(friendList);
				bookUI.ShowContents(true);
			});
		}, () => {
			navigationUI.PopUI(true);
		});
	}

	private void DidDetectSwipe(Vector2 delta)
	{
		// Only swipes that are mostly horizontal turn pages: (-80, 20) goes to the next page and
		// (80, 20) to the previous one, while equal or mostly vertical deltas are ignored. The
		// book's button handlers are reached by name through SendMessage.
		if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) {
			if (delta.x < 0.0f) {
				bookUI.gameObject.SendMessage("DidPressNextPageButton");
			} else {
				bookUI.gameObject.SendMessage("DidPressPrevPageButton");
			}
		}
	}
}
