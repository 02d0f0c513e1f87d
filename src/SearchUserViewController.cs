/*
 * Screen for searching players by user ID. Show resets the input field and the result list. Search
 * trims the ID, asks BotManager, and uses isSearching to block repeat requests until the success
 * or failure callback arrives. SetUp rebuilds the list from the result and gives each item its
 * index into foundUsers; the item's press handler uses that index to open the user detail view.
 * Hide clears the list once the hide has finished.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Finds players by user ID. Each player found is listed; a tap opens the user detail view, from
/// which a friend request can be sent.
/// </summary>
public class SearchUserViewController : GameUIController
{
	[SerializeField] private GameUINavigationController navigationUI;
	[SerializeField] private UISysFontLabelInput userIDField;
	[SerializeField] private UIGrid resultsGrid;
	[SerializeField] private GameObject listItemPrefab;
	[SerializeField] private GameObject notFoundLabel;

	/// <summary>
	/// Entry i matches the list item built for it in SetUp.
	/// </summary>
	private List<Bot> foundUsers = new List<Bot>();
	/// <summary>
	/// True while a request is in flight.
	/// </summary>
	private bool isSearching;

	void Start()
	{
	}

	void Update()
	{
	}

	public void Init()
	{
		InitializeLayout();
		ClearResults();
		notFoundLabel.SetActive(false);
	}

	public override void Show(bool animated, Action didFinishDelegate = null)
	{
		navigationUI.SetTitle("ID検索");
		navigationUI.ShowTitle(animated);

		gameObject.SetActive(true);
		userIDField.text = string.Empty;
		ClearResults();
		notFoundLabel.SetActive(false);
		base.Show(animated, didFinishDelegate);
	}

	public override void Hide(bool animated, Action didFinishDelegate = null)
	{
		// Already hidden: the delegate still runs at once, so callers waiting on it continue.
		if (!gameObject.activeSelf) {
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
			return;
		}
		// Deactivation and clearing wait until the base hide has finished.
		base.Hide(animated, () => {
			gameObject.SetActive(false);
			ClearResults();
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		});
	}

	public override void HideToOppositeSide(bool animated, Action didFinishDelegate = null)
	{
		// Hides the same way whichever side is asked for.
		Hide(animated, didFinishDelegate);
	}

	public override bool IsHidden()
	{
		// Hidden means only that the object is inactive.
		return !gameObject.activeSelf;
	}

	private void Search()
	{
		string userID = userIDField.text.Trim();
		// Input made only of whitespace counts as empty after Trim.
		if (string.IsNullOrEmpty(userID)) {
			QUABERENAlertView.Show(string.Empty, "ユーザーIDを入力してください。", "OK", () => {
				if (AudioManager.GetInstance() != null) {
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
			});
			return;
		}
		// A second press while a request is pending is ignored.
		if (isSearching) {
			return;
		}
		isSearching = true;

		BotManager.GetInstance().SearchBotRequest(userID, (Bot[] bots) => {
			isSearching = false;
			SetUp(bots);
		}, () => {
			isSearching = false;
		});
	}

	private void SetUp(Bot[] bots)
	{
		ClearResults();
		// An empty result leaves the list empty and shows the not-found label.
		foundUsers.AddRange(bots);

		for (int i = 0; i < foundUsers.Count; i++) {
			GameObject instance = Instantiate(listItemPrefab) as GameObject;
			instance.transform.parent = resultsGrid.transform;
			// Setting the parent keeps the world scale, so the prefab's local scale is restored
			// under the grid.
			instance.transform.localScale = listItemPrefab.transform.localScale;
			instance.transform.localPosition = Vector3.zero;
			SearchUserListItem listItem = instance.GetComponent<SearchUserListItem>();
			listItem.SetFriendData(i, foundUsers[i]);
			listItem.didPressDelegate = DidPressListItem;
		}
		resultsGrid.Reposition();
		// The label shows only when nothing was found.
		notFoundLabel.SetActive(foundUsers.Count < 1);
	}

	private void ClearResults()
	{
		foundUsers.Clear();
		// Children are copied to a list first, because the transform's children change as they are
		// detached.
		List<GameObject> children = new List<GameObject>();
		foreach (Transform child in resultsGrid.transform) {
			children.Add(child.gameObject);
		}
		// Detached first because Destroy only takes effect at the end of the frame; otherwise the
		// old items would still be grid children when SetUp repositions the grid.
		resultsGrid.transform.DetachChildren();
		foreach (GameObject child in children) {
			Destroy(child);
		}
	}

	private void DidPressListItem(FriendListItem sender)
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		// Ignores an index outside the current results.
		if (sender.Index >= 0 && sender.Index < foundUsers.Count) {
			// A friend request sent from the detail view is shown on a new search.
			LobbyUIController.GetInstance().ShowUserDetailView(UserDetailViewType.SearchResult, foundUsers[sender.Index], Search);
		}
	}

	private void DidPressSearchButton()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		// The empty-ID alert and the pending-request check happen inside Search.
		Search();
	}
}
