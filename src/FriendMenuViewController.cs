/*
 * Builds the friend menu, a grid of buttons in the shared book UI whose labels and handler names
 * come from serialized arrays. Show activates the view and the book, then SetUp clears the book,
 * turns paging off and creates one button per label. The second entry gets a pending-request
 * badge, and the fourth and fifth are gated by a version comparison and by tutorial flags. Most
 * handlers play a confirm sound and ask the navigation controller, cast to OthersTabUIController,
 * to open the matching view; the invitation handler instead requests an invite URL and opens it.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class FriendMenuViewController : GameUIController
{
	[SerializeField] private GameUINavigationController navigationUI;
	[SerializeField] private BookUIController bookUI;
	[SerializeField] private GameObject menuButtonPrefab;
	[SerializeField] private string[] menuButtonLabels;
	[SerializeField] private string[] menuButtonCallbacks;
	
	[SerializeField] private Vector3 contentsOffset = Vector3.zero;
	[SerializeField] private float itemWidth = 256.0f;
	[SerializeField] private float itemHeight = 120.0f;
	[SerializeField] private int horizontalItemCount = 2;
	[SerializeField] private int verticalItemCount = 3;
	[SerializeField] private float maxHorizontalMargin = 16.0f;
	[SerializeField] private float maxVerticalMargin = 16.0f;
	[SerializeField] private float minHorizontalMargin = -1.0f;
	[SerializeField] private float minVerticalMargin = 8.0f;
	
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
		navigationUI.SetTitle("フレンド");
		navigationUI.ShowTitle(animated);

		gameObject.SetActive(true);
		bookUI.gameObject.SetActive(true);
		
		// Shared by both branches below, so the menu is set up only after the book has either
		// appeared or turned back a page.
		Action showContentsDelegate = () => {
			SetUp();
			
			bookUI.ShowContents(animated, () => {
				PLLuaManager.GetInstance().RaiseEvent("OnEnterFriendMenu");

				if (didFinishDelegate != null) {
					didFinishDelegate();
				}
			});
			
			// Buttons disabled during SetUp get a recursive alpha tween over their whole
			// hierarchy.
			GameUIButton[] buttons = bookUI.GetContentsGrid().GetComponentsInChildren<GameUIButton>(true);
			foreach (GameUIButton button in buttons) {
				if (!button.IsEnabled()) {
					ABGActionNGUITweenColorAlphaRecursive.ActionTo(button.gameObject, 0.15f, 0.5f).Play();
				}
			}
		};
		
		// A hidden book is shown first; a book that is already visible turns back a page instead.
		if (bookUI.IsHidden()) {
			bookUI.Show(animated, showContentsDelegate);
		} else {
			bookUI.TurnToPrevPage(1, 0.1f, showContentsDelegate);
		}
	}
	
	public override void Hide(bool animated, Action didFinishDelegate = null)
	{
		gameObject.SetActive(false);
		
		// Hide also deactivates the book, while HideToOppositeSide below only hides its contents
		// and leaves the book active.
		bookUI.HideWithContents(animated, () => {
			bookUI.gameObject.SetActive(false);
			
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		});
	}
	
	public override void HideToOppositeSide(bool animated, Action didFinishDelegate = null)
	{
		gameObject.SetActive(false);
		
		bookUI.HideContents(animated, () => {
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		});
	}
	
	public override bool IsHidden()
	{
		return !gameObject.activeSelf;
	}
	
	/**
	 * FriendMenuViewController methods
	 */
	public void SetUp()
	{
		bookUI.ClearContents();
		
		bookUI.SetContentsGridOffset(contentsOffset);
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
		bookUI.EnablePageLabel(false);
		
		// Zero pages, and every page delegate is cleared, so handlers left by an earlier setup of
		// this book no longer run.
		bookUI.SetCountOfPages(0, 0, 0);
		bookUI.willTurnPageDelegate = null;
		bookUI.didTurnPageDelegate = null;
		bookUI.didFinishTurnPageDelegate = null;
		bookUI.didPressBookmarkDelegate = null;
		
		List<GameObject> buttons = new List<GameObject>();
		
		// Splits AppInfo.version and the invitation-available version into at most four
		// dot-separated parts and compares them part by part as numbers; the first part that
		// differs decides. The flag ends false only when that AppInfo.version part is lower: 1.2.0
		// against 1.3 gives false, and 1.4 against 1.3.5 gives true. Equal leading parts leave it
		// true.
		var currentInivtationAvailableVersionStr = new List<string>(AppInfo.version.Split(new char[] {'.'}, 4));
		var currentGameVersionStr = new List<string>(ApplicationManager.GetInstance().GetInivtationAvailableVersion().Split(new char[] {'.'}, 4));
		var currentconditionIsAvaiable = true;
		for (int i = 0; i < currentInivtationAvailableVersionStr.Count; i++)
		{
			if (i > currentGameVersionStr.Count - 1)
			{
				currentconditionIsAvaiable = true;
				break;
			}
			if (float.Parse(currentInivtationAvailableVersionStr[i]) > float.Parse(currentGameVersionStr[i]))
			{
				currentconditionIsAvaiable = true;
				break;
			}
			if (float.Parse(currentInivtationAvailableVersionStr[i]) < float.Parse(currentGameVersionStr[i]))
			{
				currentconditionIsAvaiable = false;
				break;
			}
		}
		
		// Either tutorial-completion flag is enough to enable the gated buttons.
		bool gachaTutorialFlag = PLLuaManager.GetInstance().GetBoolValue("Flag.isPresentStoneForGachaTutorialEnded", false);
		gachaTutorialFlag = gachaTutorialFlag || PLLuaManager.GetInstance().GetBoolValue("Flag.isGachaTutorialEnded", false);
		
		for (int i = 0; i < menuButtonLabels.Length; i++) {
			GameObject instance = Instantiate(menuButtonPrefab) as GameObject;
			GameUIButton button = instance.GetComponent<GameUIButton>();
			if (button != null) {
				// Maps grid slot i to an array entry column by column: with 2 columns and 3 rows,
				// slots 0 to 5 take entries 0, 3, 1, 4, 2, 5, so the arrays list the left column
				// first.
				int j = (i / horizontalItemCount) + (i % horizontalItemCount) * verticalItemCount;

				button.SetTextLabel(menuButtonLabels[j]);
				// The handler is given as a method name from menuButtonCallbacks, with this
				// GameObject as the target.
				button.SetCallback(gameObject, menuButtonCallbacks[j]);
				
				if (j == 1) {
					this.UpdateFriendRequests(button);
				} else if (j == 3 || j == 4) {
					// When the version check fails, the button is disabled and all of its widgets
					// are switched off; otherwise the tutorial flags decide whether it is enabled.
					if (!currentconditionIsAvaiable) {
						button.SetIsEnabled(false);
						foreach (var CurrentComponent in button.GetComponentsInChildren<UIWidget>(true))
						{
							CurrentComponent.enabled = false;
						}
					} else {
						button.SetIsEnabled(gachaTutorialFlag);
					}
				}
			}
			
			buttons.Add(instance);
		}
	
		
		bookUI.AddContents(buttons);
	}
	
	public void UpdateFriendRequests(GameUIButton button)
	{
		FriendManager friendManager = FriendManager.GetInstance();
		// The badge is filled in asynchronously after the button is built: the pending count on
		// success or 0 on failure, and the lobby is told which outcome occurred.
		friendManager.UpdatePendingIdsRequest(
			() => {
				button.SetBadgeValue(friendManager.GetPendingCount ());
				LobbyUIController.GetInstance().UpdateFriendRequests(true);
			},
			() => {
				button.SetBadgeValue(0);
				LobbyUIController.GetInstance().UpdateFriendRequests(false);
			}
		);
	}
	
	private void OnPressFriendsListButton()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

		// The explicit cast throws if navigationUI is not an OthersTabUIController; the handlers
		// below rely on the same cast.
		OthersTabUIController othersTabUI = (OthersTabUIController)(this.navigationUI);
		othersTabUI.ShowFriendListView();
	}
	
	private void OnPressRequestViewButton()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		
		OthersTabUIController othersTabUI = (OthersTabUIController)(this.navigationUI);
		othersTabUI.ShowFriendRequestListView();
	}
	
	private void OnPressIDSearchButton()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

		OthersTabUIController othersTabUI = (OthersTabUIController)(this.navigationUI);
		othersTabUI.ShowSearchUserView();
	}
	
	private void DidPressInviteButton()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		
		OthersTabUIController othersTabUI = (OthersTabUIController)(this.navigationUI);
		othersTabUI.ShowInviteFriendView();
	}
	
	private void DidPressEnterInvitationCodeButton()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		
		// Requests an invite code for the configured campaign. A response without invite_url does
		// nothing; otherwise the URL is opened with Application.OpenURL and the Lua event is
		// raised. The failure callback does nothing.
		NetworkRequest request = PLNetworkManager.Instance.CampaignCreateInviteCode(ApplicationManager.GetInstance().GetInviteCampaignID());
		request.Send(
			(response)
			=>
			{
				// 発行が成功したら
				var result = LitJson.JsonMapper.ToObject(response.result);
				if (result.Keys.Contains("invite_url") == false)
				{
					return;
				}
				Application.OpenURL((string)result["invite_url"]);
				
				PLLuaManager.GetInstance().RaiseEvent("OnEnterInvitationCode");
			},	
			(response)
			=>
			{
			},
			null);
	}
}
