/*
 * Presents a monster encyclopedia inside a book UI. Show fetches library data from the monster
 * manager, then opens the book, merges the fetched monster and material entries into the current
 * profile, builds the cards and shows the contents, each step nested in the previous one's
 * callback. Because SetUp runs only after the profile updates, unknown cards are marked from the
 * fresh data. Start restores the saved sort order from the profile and OnDestroy writes it back.
 * Horizontal swipes on the book or on any card turn pages, and long presses open card info.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EncyclopediaViewController : MonsterBoxUIController
{
	// Use this for initialization
	void Start ()
	{
		bookUI.Initialize ();
		GameUISwipeDetector swipeDetector = bookUI.GetComponentInChildren<GameUISwipeDetector> ();
		if (swipeDetector != null) {
			swipeDetector.didDetectDelegate = (delta) => {
				this.DidDetectSwipe (delta);
			};
		}

		Profile profile = ProfileManager.GetInstance ().currentProfile;
		// Looks up the profile's saved order; if none matches, currentMonsterSortOrderIndex keeps
		// whatever value it already had.
		for (int index = 0; index < monsterSortOrders.Length; index++) {
			if (monsterSortOrders [index] == profile.encyclopediaMonsterSortOrder) {
				currentMonsterSortOrderIndex = index;
				break;
			}
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	void OnDestroy ()
	{
		Profile profile = ProfileManager.GetInstance ().currentProfile;
		// Saves the current sort order so the next Start can restore it.
		profile.encyclopediaMonsterSortOrder = monsterSortOrders [currentMonsterSortOrderIndex];
	}

	public override void Show (bool animated, System.Action didFinishDelegate = null)
	{
		this.navigationUI.SetTitle ("モンスター図鑑");
		this.navigationUI.ShowTitle (animated);

		MonsterManager.GetInstance ().ShowListMonsterLibraryRequest ((libraryMonsters, libraryMaterials) => {
			Profile profile = ProfileManager.GetInstance ().currentProfile;

			this.gameObject.SetActive (true);
			this.bookUI.gameObject.SetActive (true);
			this.bookUI.SetPageLabelType (BookUIPageLabelType.ContentNumber);
			// The profile updates and SetUp wait until the book has finished showing.
			this.bookUI.Show (animated, () => {
				foreach (LibraryMonsterJSONContainer container in libraryMonsters) {
					profile.UpdateMonsterEncyclopedia (container.master_id, container);
				}
				foreach (LibraryMaterialJSONContainer container in libraryMaterials) {
					profile.UpdateMaterialEncyclopedia (container.master_id, container);
				}
				this.SetUp (MonsterBoxType.Monster);
				this.bookUI.ShowContents (animated, () => {
					this.ShowCardStatus (15, -1);

					PLLuaManager.GetInstance ().RaiseEvent ("OnEnterEncyclopediaView");

					if (didFinishDelegate != null) {
						didFinishDelegate ();
					}
				});
			});
		}, () => {
			if (didFinishDelegate != null) {
				didFinishDelegate ();
			}
		});
	}

	public override void Hide (bool animated, System.Action didFinishDelegate = null)
	{
		// Deactivating first makes IsHidden return true at once, before the book's hide animation
		// ends.
		this.gameObject.SetActive (false);
		this.bookUI.HideWithContents (animated, () => {
			this.bookUI.gameObject.SetActive (false);
			if (didFinishDelegate != null) {
				didFinishDelegate ();
			}
		});
	}

	public override void HideToOppositeSide (bool animated, System.Action didFinishDelegate = null)
	{
		this.Hide (animated, didFinishDelegate);
	}

	public override bool IsHidden ()
	{
		return !this.gameObject.activeSelf;
	}

	protected override void CreateSortedMonsterData (MonsterSortOrder monsterSortOrder)
	{
		Profile profile = ProfileManager.GetInstance ().currentProfile;

		var monsterDataList = new List<MonsterData> ();
		foreach (MonsterArchetype monsterArchetype in MonsterManager.GetInstance ().mMonsterArchetypes.Values) {
			// Archetypes with a number of zero or less are left out of the encyclopedia.
			if (monsterArchetype.number <= 0) {
				continue;
			}

			MonsterData monsterData = new MonsterData (monsterArchetype.mID);
			if (profile.IsMonsterInEncyclopedia (monsterArchetype.mID)) {
				string createdAt = profile.monsterEncyclopedia [monsterArchetype.mID].created_at;
				// A recorded entry with an empty created_at gets the current time, so it still has
				// a received time to sort by.
				monsterData.mTimeReceived = !string.IsNullOrEmpty (createdAt) ? ApplicationManager.GetInstance ().GetLocalDateTime (createdAt) : DateTime.Now;
			}

			monsterDataList.Add (monsterData);
		}

		Comparison<MonsterData> comparisonMethod = MonsterManager.ComparisonMethodFromMonsterSortOrder (monsterSortOrder);
		this.sortedMonsterData = new List<MonsterData> (monsterDataList);
		this.sortedMonsterData.Sort (comparisonMethod);
	}

	protected override void DidCreateMonsterCard (MonsterCard card)
	{
		if (card != null) {
			// Cards for monsters not recorded in the profile are shown as unknown.
			if (!ProfileManager.GetInstance ().currentProfile.IsMonsterInEncyclopedia (card.GetMonsterID ())) {
				card.SetIsUnknown ();
			}
			card.SetHighlightable ();
			card.didPressDelegate = this.MonsterCardDidPress;
			card.didPressLongDelegate = this.MonsterCardDidPressLong;

			GameUISwipeDetector swipeDetector = card.GetComponent<GameUISwipeDetector> ();
			if (swipeDetector != null) {
				swipeDetector.didDetectDelegate = (delta) => {
					// The card's interactions are cancelled before paging.
					card.CancelInteractions ();
					this.DidDetectSwipe (delta);
				};
			}
		}
	}

	public override void DidShowContents ()
	{
	}

	protected override CanEnableCardReason CanEnableCard (MonsterCard card, int cost = -1)
	{
		// Every card is enabled here, whatever the cost.
		return CanEnableCardReason.AvailableToSet;
	}

	protected override void MonsterCardDidPress (MonsterCard sender)
	{
	}

	protected override void MonsterCardDidPressLong (MonsterCard sender)
	{
		if (AudioManager.GetInstance () != null) {
			AudioManager.GetInstance ().PlaySE ("MenuConfirm");
		}

		LobbyUIController.GetInstance ().ShowMonsterCardInfo (sender);
	}
		
	private void DidDetectSwipe (Vector2 delta)
	{
		// Only mostly horizontal swipes turn pages. For example, delta (-30, 10) goes to the next
		// page, (30, 10) goes to the previous page, and (5, 40) does nothing.
		if (Mathf.Abs (delta.x) > Mathf.Abs (delta.y)) {
			if (delta.x < 0.0f) {
				this.bookUI.gameObject.SendMessage ("DidPressNextPageButton");
			} else {
				this.bookUI.gameObject.SendMessage ("DidPressPrevPageButton");
			}
		}
	}
}
