/*
 * Reuses the friend list screen for pending friend requests. GetFriendList is overridden to fetch
 * Pending records, the count label is kept blank, and the detail view opens with the FriendRequest
 * type. Unlike the base Show, a failed fetch here still shows the (empty) view before finishing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FriendNewRequestUIController : FriendNewListUIController
{
	#region MonoBehaviour Function
	
	// Use this for initialization
	void Start()
	{
	}
	
	// Update is called once per frame
	void Update()
	{
	}
	
	#endregion

	#region GameUIController Function

	public override void Show(bool animated, Action didFinishDelegate = null)
	{
		navigationUI.SetTitle("リクエスト一覧");
		navigationUI.ShowTitle(animated);
		
		gameObject.SetActive(true);

		GetFriendList(
			(List<object> friendList) => 
			{
				if(friendList == null)
				{
					return;
				}

				GameObject summary = this.gameObject.transform.FindChild("ViewerRegion").transform.gameObject;
				viewUI.ScrollController().SetScrollRegion(summary);
				viewUI.ShowContents(true, null);
				
				SetUp(friendList);

				PLLuaManager.GetInstance().RaiseEvent("OnEnterFriendRequest");
				
				if(didFinishDelegate != null)
				{
					didFinishDelegate();
				}
			},
			() =>
			{
				// The view is shown even on failure, so the screen does not stay blank.
				viewUI.ShowContents(true, null);
				
				if(didFinishDelegate != null)
				{
					didFinishDelegate();
				}
			}
		);
	}

	#endregion

	#region Function

	public override void GetFriendList(Action<List<object>> didSucceedDelegate = null, Action didFailDelegate = null)
	{
		FriendManager instance = FriendManager.GetInstance();
		instance.ShowPendingListRequest(
			(Pending[] pendings) =>
			{
				if(didSucceedDelegate != null)
				{
					didSucceedDelegate(new List<object>(pendings));
				}},
			() =>
			{
				// On failure the error text goes to an alert, and didFailDelegate is handed to the
				// alert instead of being called directly here.
				QUABERENAlertView.Show(string.Empty, "Failed to get friend request list.", "OK", didFailDelegate, true);
			}
		);
	}

	public override void ShowUserDetailView(object userData)
	{
		LobbyUIController.GetInstance().ShowUserDetailView(UserDetailViewType.FriendRequest, userData, UpdateContents);
	}

	protected override void SetUpContents(bool initialize, bool keepPage = false)
	{
		// Clearing this before RefreshCells makes that method blank the count label.
		isShowCount = false;
		
		if(initialize)
		{
		}
		
		StartCoroutine(RefreshCells());
	}


	/// <summary>
	/// Same sequence as the base method: hide, rebuild from the new list, show again. On failure it
	/// pops this screen.
	/// </summary>
	protected override void UpdateContents()
	{
		GetFriendList((List<object> friendRrequestList) =>
			{
				viewUI.HideContents(true, () =>
				{
					SetUp(friendRrequestList);
					viewUI.ShowContents(true, null);
				});
			},
			() =>
			{
				navigationUI.PopUI(true, null, true);
			}
		);
	}
	#endregion

}
