/*
 * Drives the friend menu screen. Show sets the title and runs SetUp, which enables or disables the
 * buttons under ContentsGrid, then shows through the base class and raises a Lua event when that
 * finishes. SetUp compares the app version with the invitation-available version one part at a
 * time to decide whether the invite buttons are usable, and when they are, it also gates them on
 * tutorial flags. Each button callback plays a confirm sound and forwards to the navigation
 * controller, cast to OthersTabUIController. The invite-code callback instead requests a code and
 * opens the returned URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FriendNewMenuUIController : GameUIController
{
	#region Property

	[SerializeField]
	private GameUINavigationController	navigationUI = null;

	[SerializeField]
	private GameObject					menuButtonPrefab = null;

	[SerializeField]
	private string[]					menuButtonLabels = null;

	[SerializeField]
	private string[]					menuButtonCallbacks = null;

	#endregion

	#region MonoBehaviour Function

	/// <summary>
	/// Layout is initialized once, on Start, rather than on every Show.
	/// </summary>
	private void Start()
	{
		this.InitializeLayout();
	}
	
	// Update is called once per frame
	private void Update()
	{
	}

	#endregion

	#region GameUIController Function

	public override void Show(bool animated, Action didFinishDelegate = null)
	{
		this.navigationUI.SetTitle("フレンド");
		this.navigationUI.ShowTitle(animated);
		
		this.SetUp();
		
		gameObject.SetActive(true);

		base.Show(animated, () => 
		          {
			PLLuaManager.GetInstance().RaiseEvent("OnEnterFriendMenu");
			if(didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		});
	}

	/// <summary>
	/// On both paths ClearContents and didFinishDelegate run only after the base hide; on the
	/// animated path that is after the animation ends.
	/// </summary>
	public override void Hide(bool animated, Action didFinishDelegate = null)
	{
		if(animated)
		{
			base.Hide(true, () =>
				{
					gameObject.SetActive(false);
					this.ClearContents();
					
					if(didFinishDelegate != null)
					{
						didFinishDelegate();
					}
				});
		}
		else
		{
			base.Hide(false, null);
			
			gameObject.SetActive(false);
			this.ClearContents();
			
			if(didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		}
	}

	/// <summary>
	/// Unlike Hide, this path only deactivates the object and does not call ClearContents.
	/// </summary>
	public override void HideToOppositeSide(bool animated, Action didFinishDelegate = null)
	{
		base.HideToOppositeSide(animated, () =>
		{			
			gameObject.SetActive(false);

			if(didFinishDelegate != null)
			{
				didFinishDelegate();
			}

		});
	}

	public override bool IsHidden()
	{
		return !gameObject.activeSelf;
	}

	#endregion
	
	#region Function
	
	public void SetUp()
	{
	//　招待のバージョンから
		List<string> verList = new List<string> (AppInfo.version.Split (new char[] { '.' }, 4));
		List<string> availVerList = new List<string> (ApplicationManager.GetInstance ().GetInivtationAvailableVersion ().Split (new char[] { '.' }, 4));

		// The first part that differs decides the result: a higher app part gives false, a lower
		// one gives true, and all equal parts leave true. Example: "1.2.3" against "1.3.0" gives
		// true at part 1, and "1.4" against "1.3.9" gives false.
		bool canEnterCode = true;
		for (int i = 0; i < verList.Count; i++) 
		{
			if (i > availVerList.Count - 1) 
			{
				canEnterCode = false;
				break;
			}

			// older version
			if (float.Parse (verList [i]) > float.Parse (availVerList [i])) 
			{
				canEnterCode = false;
				break;
			}

			//this version is lated
			if (float.Parse (verList [i]) < float.Parse (availVerList [i])) 
			{
				canEnterCode = true;
				break;
			}
		}

		bool isPresentStoneForGachaTutorialEnded = PLLuaManager.GetInstance().GetBoolValue("Flag.isPresentStoneForGachaTutorialEnded");

		// The invite buttons become usable once either tutorial flag is set.
		isPresentStoneForGachaTutorialEnded = isPresentStoneForGachaTutorialEnded || PLLuaManager.GetInstance().GetBoolValue("Flag.isGachaTutorialEnded");

		var grid = GetContentsGrid();
		// Buttons are matched by child name; children with other names are left as they are.
		foreach(Transform contentTransform in grid.transform)
		{
			GameUIButton itemButton = contentTransform.gameObject.GetComponent<GameUIButton>();
			
			// ボタンごとに処理を変える
			if(contentTransform.gameObject.name == "FriendMenuButton_Request")
			{
				UpdateFriendRequests(itemButton);
			}
			else if(contentTransform.gameObject.name == "FriendMenuButton_Invite" || 
			        contentTransform.gameObject.name == "FriendMenuButton_EnterCode")
			{		
				// 招待コード入力不可
				if(!canEnterCode)
				{
					// Besides disabling the button, this turns off every child widget, inactive
					// ones included, so the button's visuals disappear as well.
					itemButton.SetIsEnabled(false);
					UIWidget[] widgets = itemButton.GetComponentsInChildren<UIWidget>(true);
					foreach(var widget in widgets)
					{
						widget.enabled = false;
					}
				}
				else
				{
					itemButton.SetIsEnabled(isPresentStoneForGachaTutorialEnded);
				}

			}
		}
	}
	
	private UIGrid GetContentsGrid()
	{
		return this.gameObject.transform.FindChild("ContentsGrid").gameObject.GetComponent<UIGrid>();
	}

	public void AddContents(List<GameObject> items)
	{
	}
	
	public void ClearContents()
	{
	}

	/// <summary>
	/// Asynchronous: the badge shows the pending count on success and 0 on failure, and
	/// LobbyUIController is told which case happened.
	/// </summary>
	public void UpdateFriendRequests(GameUIButton button)
	{
		FriendManager friendManager = FriendManager.GetInstance();
		friendManager.UpdatePendingIdsRequest(
			() =>
			{
				button.SetBadgeValue(friendManager.GetPendingCount());
				LobbyUIController.GetInstance().UpdateFriendRequests(true);
			}, () =>
			{
				button.SetBadgeValue(0);
				LobbyUIController.GetInstance().UpdateFriendRequests(false);
			});
	}

	#endregion

	#region Callback Function
	
	/// <summary>
	/// Each callback casts navigationUI through object; if the serialized controller is not an
	/// OthersTabUIController, the cast throws InvalidCastException.
	/// </summary>
	private void OnPressFriendsListButton()
	{
		if (AudioManager.GetInstance() != null) 
		{
			AudioManager.GetInstance ().PlaySE ("MenuConfirm", 1.0f, 1.0f, 0.0f, 0);
		}

		((OthersTabUIController)(object)this.navigationUI).ShowFriendListView (true, null);
	}

	private void OnPressRequestViewButton()
	{
		if (AudioManager.GetInstance() != null) 
		{
			AudioManager.GetInstance ().PlaySE ("MenuConfirm", 1.0f, 1.0f, 0.0f, 0);
		}

		((OthersTabUIController)(object)this.navigationUI).ShowFriendRequestListView (true, null);
	}

	private void OnPressIDSearchButton()
	{
		if (AudioManager.GetInstance() != null) 
		{
			AudioManager.GetInstance ().PlaySE ("MenuConfirm", 1.0f, 1.0f, 0.0f, 0);
		}

		((OthersTabUIController)(object)this.navigationUI).ShowSearchUserView(true, null);
	}

	private void DidPressInviteButton()
	{
		if (AudioManager.GetInstance() != null) 
		{
			AudioManager.GetInstance ().PlaySE ("MenuConfirm", 1.0f, 1.0f, 0.0f, 0);
		}

		((OthersTabUIController)(object)this.navigationUI).ShowInviteFriendView(true, null);
	}

	private void DidPressEnterInvitationCodeButton()
	{
		if (AudioManager.GetInstance() != null) 
		{
			AudioManager.GetInstance ().PlaySE ("MenuConfirm", 1.0f, 1.0f, 0.0f, 0);
		}

		// The response body is parsed as JSON. Without an "invite_url" key it returns silently,
		// and the error handler does nothing, so a failure shows no feedback.
		var request = PLNetworkManager.Instance.CampaignCreateInviteCode(ApplicationManager.GetInstance().GetInviteCampaignID());
		
		request.Send((response) =>
		             {
			         	var result = LitJson.JsonMapper.ToObject(response.result);
						if(!result.Keys.Contains("invite_url"))
					 	{
						  	return;
					 	}
			
					 	Application.OpenURL((string)result["invite_url"]);
						PLLuaManager.GetInstance().RaiseEvent("OnEnterInvitationCode");
			             },
			response =>
			{},
			null
		 );
	
	}
	
	#endregion
}
