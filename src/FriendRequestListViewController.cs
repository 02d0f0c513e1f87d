/*
 * Shows the pending friend-request list in the paged book UI inherited from the friend list view.
 * Show sets the title and fetches requests through GetFriendList, then turns a page. If there are
 * requests, it activates the view, calls SetUp, turns another page and reveals the contents before
 * raising a Lua event. GetFriendList wraps the pending array as a List<object>, and on failure
 * hands the caller's fail delegate to an alert. UpdateContents refetches and rebuilds the list
 * after a user detail view closes, and pops this view if the refetch fails.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FriendRequestListViewController : FriendListViewController
{
	public FriendRequestListViewController()
	{
	}

	void Start()
	{
	}
	
	void Update()
	{
	}
	
	public override void Show(
		bool animated,
		Action didFinishDelegate = null)
	{
		this.navigationUI.SetTitle("リクエスト一覧");
		this.navigationUI.ShowTitle(animated);
		
		this.GetFriendList(delegate (List<object> friendList) {
			this.bookUI.TurnToNextPage(1, 0.1f, delegate {
				// A null or empty list only shows the alert and finishes. This view is never activated and
				// SetUp is never called.
				if (friendList == null || friendList.Count == 0) {
					QUABERENAlertView.Show(
						string.Empty, 
						"フレンドリクエストがありません。", 
						"OK", 
						delegate {
							if (AudioManager.GetInstance() != null) {
								AudioManager.GetInstance().PlaySE("MenuConfirm");
							}
							if (didFinishDelegate != null) {
								didFinishDelegate();
							}
						});
					return;
				}
				this.gameObject.SetActive(true);
				
				this.SetUp(friendList);
				this.bookUI.TurnToNextPage(1, 0.1f, delegate {
					this.bookUI.ShowContents(
						true, 
						delegate {
							this.DidShowContents();
							PLLuaManager.GetInstance().RaiseEvent("OnEnterFriendRequest");
							if (didFinishDelegate != null) {
								didFinishDelegate();
							}
						});
				});
			});
		}, delegate {
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		});
	}
	
	public override void GetFriendList(
		Action<List<object>> didSucceedDelegate = null,
		Action didFailDelegate = null)
	{
		FriendManager friendManager = FriendManager.GetInstance();
		friendManager.ShowPendingListRequest(delegate(Pending[] pendings) {
			if (didSucceedDelegate != null) {
				// The array is wrapped in a fresh List<object> so the shared base-class list code
				// can treat pending requests like friend entries.
				didSucceedDelegate(new List<object>(pendings));
			}
		}, delegate() {
			// The fail delegate is the alert's callback, so the caller's failure handling waits
			// until the user presses OK.
			QUABERENAlertView.Show(
				string.Empty, 
				"Failed to get friend request list.",
				"OK", 
				didFailDelegate);
		});
	}
	
	public override void ShowUserDetailView(
		object userData)
	{
		LobbyUIController.GetInstance().ShowUserDetailView(
			UserDetailViewType.FriendRequest,
			userData,
			delegate {
				// Refetching after the detail view closes keeps the pages in step with any change
				// made there.
				this.UpdateContents();
			},
			null);
	}
	
	protected override void SetUpContents(
		bool initialize,
		bool keepPage = false)
	{
		if (initialize) {
			int countOfItems = this.friendList.Count;
			// Rounds up, so a partial page counts: 7 items at 5 per page gives ceil(1.4) = 2
			// pages, and 0 items gives 0 pages.
			int countOfPages = Mathf.CeilToInt((float)countOfItems / (float)this.itemCountPerPage);
			string pageLabelFormat = "{CurrentPage}/{MaxPage}ページ";
			this.bookUI.SetPageLabelFormat(pageLabelFormat);
			this.bookUI.SetCountOfPages(countOfPages, this.itemCountPerPage, countOfItems);
			if (keepPage) {
				// Clamps the kept page to the new last page: index 2 with 2 pages becomes min(2,
				// 1) = 1, and with 0 pages max(-1, 0) keeps it at 0.
				this.bookUI.SetCurrentPageIndex(Mathf.Min(this.bookUI.GetCurrentPageIndex(), Mathf.Max(countOfPages - 1, 0)));
			} else {
				this.bookUI.SetCurrentPageIndex(0);
			}
		}
		// Cells are refreshed whether or not the page settings were rebuilt.
		this.StartCoroutine(this.RefreshCells());
	}
	
	protected override void UpdateContents()
	{
		this.GetFriendList(delegate (List<object> friendRrequestList) {
			this.bookUI.HideContents(
				true, 
				delegate {
					this.SetUp(friendRrequestList);
					this.bookUI.ShowContents(true);
				});
		}, delegate {
			// When a refresh fails, the view leaves the navigation stack after the alert is
			// dismissed.
			this.navigationUI.PopUI(true, null, true);
		});
	}
}
