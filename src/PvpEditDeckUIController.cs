/*
 * Edits the PvP deck stored in the current profile's pvp.deck on top of the shared monster tab
 * controller. Show loads that deck into the slots, padding it with empties. Slot taps do one of
 * three things: place the card chosen in the library, swap two slot cards, or select a card to
 * offer a remove button. Every edit calls SaveMonsterDeckChanges, which rebuilds pvp.deck from the
 * slots and marks the deck changed. Hide and PopToRoot check for a leader and for duplicate
 * species, then upload through PvpManager.UpdateDeck before finishing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class PvpEditDeckUIController : MonsterNewTabUIController
{
	void Start()
	{}
	

	void Update()
	{
		CheckIfBackButtonIsPressed();
	}
	
	public override void Init()
	{
		InitializeLayout();

		// Each slot gets a status indicator that starts disabled; Init ends by hiding the view
		// without animation.
		for (int i = 0; i < monsterDeck.GetSlotCount(); i++)
		{
			MonsterSlot slot = monsterDeck.GetSlotAtIndex(i);
			slot.CreateStatusIndicator();
			slot.EnableStatusIndicator(false);
		}
		
		monsterLibUI.Init();
		Hide(false);
	}

	private void OnOpenEditMonsters()
	{
		if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		
		// Library contents are shown only after the push completes and the edit UI is set up for
		// the monster box.
		PushUI(deckEditUI, true, () => {
			deckEditUI.SetUp(MonsterBoxType.Monster);
			monsterLibUI.ShowContents(true, () => {
				deckEditUI.DidShowContents();
			});
		});
	}

	public override bool CheckIsLeaderMonsterSet()
	{
		// The leader check applies only to a changed deck; it shows an alert and fails.
		if (IsUpdatedMonsterDeck() && string.IsNullOrEmpty(monsterDeck.GetLeaderMonsterUID())) {

			//req leader notice.
			
			ABGAlertView.Show(
				string.Empty, "リーダーモンスターがセットされていません。", "OK", () => {
					if (AudioManager.GetInstance() != null)
					{
						AudioManager.GetInstance().PlaySE("MenuConfirm");
					}
				},
				true
			);
			return false;
		}
		
		//check for duplicate monster.
		List<string> list = new List<string>();
		
		// Duplicates are checked by monster ID, not UID, so slots with IDs A, B, A fail at the
		// third slot even when the UIDs differ; empty slots and blank IDs are skipped.
		for (int i = 0; i < monsterDeck.GetSlotCount(); i++)
		{
			MonsterCard card = monsterDeck.GetCardAtIndex(i);
			if (card != null) {
				string monID = card.GetMonsterID();
				
				if (string.IsNullOrEmpty(monID)) {
					continue;
				}

				if (list.Contains(monID))
				{
					ABGAlertView.Show(
						string.Empty, "同種のモンスターは\n1体しかセットできません。", "OK", () => {
							if (AudioManager.GetInstance() != null)
							{
								AudioManager.GetInstance().PlaySE("MenuConfirm");
							}
						},
						true
						);
					return false;
				}
				
				list.Add(monID);
			}
		}
		
		return true;
	}

	protected override IEnumerator UpdateMonsterTeam(Action didFinishDelegate = null)
	{
		// Waits one frame before starting the upload.
		yield return 0;
		
		// On success, preferences are saved and then the delegate runs; on failure,
		// RetryUpdateMonsterTeam receives the same delegate.
		PvpManager.GetInstance().UpdateDeck (
			() => {
				PreferencesManager.GetInstance().SavePreferences(null);

				if (didFinishDelegate != null) {
					didFinishDelegate();
				}
			},
			() => {
				RetryUpdateMonsterTeam(didFinishDelegate);
			}
		);
	}
	
	public override void Show(bool animated, Action didFinishDelegate = null)
	{
		gameObject.SetActive(true);

		// Sub-views are hidden without animation before the deck reloads, so showing starts from a
		// known state.
		deckEditUI.Hide(false);
		monsterDeck.Hide(false);

		HideInventoryHighlightUI();
		
		// update monster deck
		UpdateMonsterDeck();
		
		// Cleared after the reload; in this class only SaveMonsterDeckChanges sets it again, so
		// only later edits mark the deck changed.
		isMonsterDeckUpdated = false;
		
		if (showingAnimation != null)
		{
			showingAnimation.Stop();
			showingAnimation = null;
		}
		
		SocialBarUIController.GetInstance().SetTitle("モンスター");
		monsterDeck.Show(animated);
		
		// Library contents load after the edit UI finishes showing; didFinishDelegate runs once
		// ShowContents is started, without waiting for its callback.
		deckEditUI.Show(animated,
		                () => {
			deckEditUI.SetUp(MonsterBoxType.Monster);
			monsterLibUI.ShowContents(true, () => {
				deckEditUI.DidShowContents();
			});

			if (didFinishDelegate != null)
			{
				didFinishDelegate();
			}

		}
		);
		
	}
	
	public override void Hide(bool animated, Action didFinishDelegate = null)
	{
		// A changed but invalid deck cancels the lobby transition and leaves this view open.
		if (IsUpdatedMonsterDeck() && !CheckIsLeaderMonsterSet())
		{
			LobbyUIController.GetInstance().CancelTransition();
			return;
		}
		
		if (showingAnimation != null)
		{
			showingAnimation.Stop();
			showingAnimation = null;
		}
		
		monsterDeck.Hide(animated);
		HideInventoryHighlightUI();
		
		// Shared closing sequence. When the deck changed, deactivation and didFinishDelegate wait
		// for the server upload.
		Action didHideDelegate = () => {
			deckEditUI.Hide(false);
			monsterLibUI.Hide(false, null);
			monsterLibUI.ClearContents();

			if (IsUpdatedMonsterDeck())
			{
				ApplyChangesInMonsterDeck();
				StartCoroutine(UpdateMonsterTeam(() => {
					gameObject.SetActive(false);
					if (didFinishDelegate != null)
					{
						didFinishDelegate();
					}
				}));
			}
			else
			{
				gameObject.SetActive(false);
				if (didFinishDelegate != null)
				{
					didFinishDelegate();
				}
			}
		};
		
		// Library contents are hidden first, animated, only when visible.
		if (! monsterLibUI.IsHidden())
		{
			monsterLibUI.HideContents(animated, () => {
				didHideDelegate();
			});
		}
		else
		{
			didHideDelegate();
		}
	}
	
	public override void PopToRoot(bool animated, Action didFinishDelegate = null)
	{
		// An invalid changed deck returns without popping. A valid one is applied and uploaded,
		// and the method then calls itself with the same arguments.
		if (IsUpdatedMonsterDeck())
		{
			if (!CheckIsLeaderMonsterSet())
			{
				return;
			}
			
			ApplyChangesInMonsterDeck();
			StartCoroutine(UpdateMonsterTeam(() => {
				PopToRoot(animated, didFinishDelegate);
			}));
		}
		else
		{
			base.PopToRoot(animated, didFinishDelegate);
		}
	}
	
	public override bool IsHidden()
	{
		return (! gameObject.activeSelf);
	}
	
	public override void SetTitle(string text)
	{
		SocialBarUIController.GetInstance().SetSubTitle(text);
	}
	
	public override void ShowTitle(bool animated)
	{
		SocialBarUIController.GetInstance().ShowSubTitle(animated);
	}

	public override void HideTitle(bool animated)
	{
		SocialBarUIController.GetInstance().HideSubTitle(animated);
	}

	public override void UpdateCurrentContents()
	{
		if (! deckEditUI.IsHidden())
		{
			deckEditUI.UpdateContents(true, true, true);
		}
	}
	
	protected override void SaveMonsterDeckChanges()
	{

		Profile profile = ProfileManager.GetInstance().currentProfile;
		// Rebuilt in slot order with null for empty slots, so slots [u1, empty, u3] give [json1,
		// null, json3] and positions stay aligned.
		profile.pvp.deck.monsters = new List<MonsterJSON>();
		
		foreach (string uid in monsterDeck.GetMonsterUIDs())
		{
			MonsterJSON monsterJSON = null;
			
			if (!string.IsNullOrEmpty(uid))
			{
				MonsterData monsterData = profile.GetMonsterDataForUID(uid);
					monsterJSON = monsterData.ToMonsterJSON();
			}
			
			profile.pvp.deck.monsters.Add(monsterJSON);
		}
		
		isMonsterDeckUpdated = true;
	}

	public override void UpdateMonsterDeck(List<string> monsterUIDs = null)
	{
		Profile profile = ProfileManager.GetInstance().currentProfile;
		
		if (monsterUIDs == null)
		{

			monsterUIDs = new List<string>();
			foreach (MonsterJSON monster in profile.pvp.deck.monsters)
			{
				// Null deck entries become null UIDs; a 3-entry deck with 5 slots gets 2 nulls
				// appended below.
				monsterUIDs.Add( monster != null ? monster.id : null);
			}
		}
		
		if (monsterUIDs.Count < monsterDeck.GetSlotCount())
		{
			for (int i = monsterUIDs.Count; i < monsterDeck.GetSlotCount(); i++)
			{
				monsterUIDs.Add(null);
			}
		}
		
		monsterDeck.UpdateMonsterCards(monsterUIDs, (MonsterCard card) => {
			MonsterDeckDidCreateCard(card);
		}, true);
	}
	
	protected override void MonsterDeckDidCreateCard(MonsterCard card)
	{
		Profile profile = ProfileManager.GetInstance().currentProfile;
		
		// Empty and bot cards get no status, highlight, long press or favorite mark, but every
		// card is made selectable.
		if (!card.IsEmpty() && !card.IsBot())
		{
			card.CreateStatusIndicator();
			card.SetStatus(card.GetMonsterData());
			card.SetHighlightable();
			card.didPressLongDelegate = MonsterCardDidPressLong;
			card.SetIsFavorite(profile.IsFavoriteMonster(card.GetMonsterUID()));
		}
		
		card.SetSelectable();
		card.didSelectDelegate = MonsterCardDidSelect;
		card.didDeselectDelegate = MonsterCardDidDeselect;
	}
	
	public override void SetCardForMonsterDeck(MonsterCard newCard, MonsterSlot newSlot)
	{
		Profile profile = ProfileManager.GetInstance().currentProfile;
		
		string monsterUID = newCard.GetMonsterUID();
		int monsterSlotIndex = newSlot.GetIndex();
		
		MonsterCard currentCardInNewSlot = newSlot.GetCard();
		// The current occupant is cleared and its library card re-enabled before the new card is
		// created.
		if (currentCardInNewSlot != null)
		{
			string currentMonsterUIDInNewSlot = currentCardInNewSlot.GetMonsterUID();
			
			newSlot.Clear();
			
			deckEditUI.EnableCard(currentMonsterUIDInNewSlot, true);
		}

		MonsterData monsterData = profile.GetMonsterDataForUID(monsterUID);
		MonsterCard newCardInMonsterDeck = monsterDeck.CreateMonsterCardAtIndex(monsterData, monsterSlotIndex);
		MonsterDeckDidCreateCard(newCardInMonsterDeck);
		
		monsterDeck.UpdateStatus(profile);
		newSlot.UpdateStatus();
		
		// The new card's content starts at the library card's world position plus the moving
		// offset, then animates back into the slot.
		newCardInMonsterDeck.GetContent().transform.position = newCard.GetContent().transform.position;
		newCardInMonsterDeck.GetContent().transform.localPosition = newCardInMonsterDeck.GetContent().transform.localPosition + newCardInMonsterDeck.GetMovingOffset();
		newCardInMonsterDeck.ResetContentPosition(true);

		SaveMonsterDeckChanges();
		
		deckEditUI.EnableCard(monsterUID, false);
		deckEditUI.ShowCardStatus(1, newCard.GetCurrentShowingStatusIndex());

		// Disables every library monster sharing this ID, which enforces one of each species in
		// the picker.
		List<MonsterData> listMonsterData = profile.monsterBox.FindAll(a => a.mID == newCard.GetMonsterID());
		
		foreach(MonsterData s in listMonsterData)
		{
			deckEditUI.EnableCard(s.mUID, false);
		}
	}
	
	protected override void MonsterCardDidSelect(MonsterCard sender)
	{
		// Taps are ignored while the edit UI is hidden.
		if (deckEditUI.IsHidden())
		{
			sender.Deselect(false);
			return;
		}
		
		MonsterCard targetCard = sender;
		MonsterCard selectedCard = deckEditUI.GetSelectedMonsterCard();
		
		// A library card is placed only if the target is not a bot and CanSetCardToSlot allows it;
		// the library selection is cleared either way.
		if (selectedCard != null && !targetCard.IsBot()) {
			deckEditUI.DeselectMonsterCard();
			
			if (monsterDeck.CanSetCardToSlot(selectedCard, targetCard.GetSlot()))
			{
				SetCardForMonsterDeck(selectedCard, targetCard.GetSlot());
				
				if (AudioManager.GetInstance() != null)
				{
					AudioManager.GetInstance().PlaySE("CardDragEnd");
				}
			}
		}
		else if (selectedMonsterCard != null)
		{
			MonsterCard firstCard = selectedMonsterCard;
			DeselectMonsterCard();
			targetCard.Deselect(false);
			
			MonsterSlot slotA = firstCard.GetSlot();
			MonsterSlot slotB = targetCard.GetSlot();
			
			// For the swap, each card is attached to the other slot but starts from its old
			// position plus offset and animates into place. The first card moves by its transform,
			// the target card by its content.
			Vector3 slotPosA = firstCard.transform.position;
			slotB.AttachCard(firstCard);
			firstCard.transform.position = slotPosA;
			firstCard.transform.localPosition += firstCard.GetMovingOffset();
			firstCard.ResetPosition(true);
			
			Vector3 slotPosB = targetCard.transform.position;
			slotA.AttachCard(targetCard);
			targetCard.GetContent().transform.position = slotPosB;
			targetCard.GetContent().transform.localPosition += targetCard.GetMovingOffset();
			targetCard.ResetContentPosition(true);
			
			slotB.UpdateStatus();
			slotA.UpdateStatus();
			
			SaveMonsterDeckChanges();
			
			DeselectMonsterCard();

			if (AudioManager.GetInstance() != null)
			{
				AudioManager.GetInstance().PlaySE("CardDragEnd");
			}
		}
		else
		{
			deckEditUI.DeselectMonsterCard();
			
			DeselectMonsterCard();
			selectedMonsterCard = targetCard;
			
			// The remove action captures this target card; removing also saves the deck.
			inventoryHighlightUI.didPressRemoveButtonDelegate = () => {
				HideInventoryHighlightUI();
				DeselectMonsterCard();
				RemoveCardFromMonsterDeck(targetCard);
				SaveMonsterDeckChanges();
				
				if (AudioManager.GetInstance() != null)
				{
					AudioManager.GetInstance().PlaySE("CardDragEnd");
				}
			};
			
			inventoryHighlightUI.transform.parent = deckEditUI.gameObject.transform;
			inventoryHighlightUI.ShowOnObject (targetCard.gameObject, !targetCard.IsEmpty() && !targetCard.IsBot(), false);
			
			// Library cards are enabled according to the cost available for the selected slot.
			deckEditUI.EnableCards(true, GetAvailableCostForSelectedMonsterSlot());
			
			if (AudioManager.GetInstance() != null)
			{
				AudioManager.GetInstance().PlaySE("MenuConfirm");
			}
		}
	}


	public override void RemoveCardFromMonsterDeck(MonsterCard targetCard)
	{
		Profile profile = ProfileManager.GetInstance().currentProfile;
		MonsterSlot targetSlot = targetCard.GetSlot();
		int targetSlotIndex = targetSlot.GetIndex();
		string removedUID = targetCard.GetMonsterUID();
		
		// Removal puts an empty card in the slot instead of dropping it, so the slot count stays
		// fixed.
		MonsterCard emptyCardInMonsterDeck = monsterDeck.CreateEmptyCardAtIndex(targetSlotIndex);
		MonsterDeckDidCreateCard(emptyCardInMonsterDeck);
		
		monsterDeck.UpdateStatus(profile);
		targetSlot.UpdateStatus();
		

		deckEditUI.EnableCard(removedUID, true);
		
		// Re-enables every library monster with the removed card's ID, undoing the species block
		// set when it was placed.
		List<MonsterData> listMonsterData = profile.monsterBox.FindAll(a => a.mID == targetCard.GetMonsterID());
		
		foreach(MonsterData s in listMonsterData)
		{
			deckEditUI.EnableCard(s.mUID, true);
		}	
	}
}
