/*
 * Runs the sale screen of the monster box, where the player picks monster or material cards to put
 * into a sale deck. The sale deck is owned by the navigation controller, which is cast to
 * MonsterManagementUIController wherever it is used. Show empties that deck, and SetUp builds two
 * bookmarks that switch between monsters and materials. The card-creation hooks and the select and
 * deselect handlers keep each card's highlight and its number in step with the deck slot that
 * holds it.
 */
using UnityEngine;
using System;

public class SaleUIController : MonsterBoxUIController
{
	public override void Show(bool animated, Action didFinishDelegate = null)
	{
		navigationUI.SetTitle("売却");
		navigationUI.ShowTitle(animated);
		
		gameObject.SetActive(true);
		
		// The sale deck is emptied on every Show, so choices never carry over from an earlier
		// visit.
		SaleDeck deck = (SaleDeck)GetCurrentDeck();
		deck.Clear();
		
		PLLuaManager.GetInstance().RaiseEvent("OnEnterViewMonsters", new object[0]);
		
		// The callback runs at once because nothing in Show animates.
		if (didFinishDelegate != null) {
			didFinishDelegate();
		}
	}
	
	public override void Hide(bool animated, Action didFinishDelegate = null)
	{
		gameObject.SetActive(false);
		
		((MonsterManagementUIController)navigationUI).GetInventoryHighlightUI().Hide();
		((MonsterManagementUIController)navigationUI).HideSellButton(animated);
		
		SaleDeck deck = (SaleDeck)GetCurrentDeck();
		// The deck gets no callback; the caller's didFinishDelegate is passed only to HideContents
		// below.
		deck.Hide(animated, null);
		
		bookUI.HideBookmarks(true);
		bookUI.HideContents(animated, didFinishDelegate);
	}
	
	public override void SetUp(MonsterBoxType type)
	{
		bookUI.ClearBookmarks();
		bookUI.AddBookmark("モンスター");
		bookUI.AddBookmark("進化素材");
		// Bookmark 0 shows monsters, and any other index shows materials.
		bookUI.didPressBookmarkDelegate = delegate(int index) {
			mbShowingMonsters = ((index == 0) ? true : false);
			UpdateContents(true, false, true);
		};
		
		((MonsterManagementUIController)navigationUI).UpdateSaleResult(true);
		// The bookmarks and their delegate are set before the base class sets up the box for the
		// given type.
		base.SetUp(type);
	}
	
	protected override void DidCreateMonsterCard(MonsterCard card)
	{
		base.DidCreateMonsterCard(card);
		
		if (card != null) {
			SaleDeck deck = (SaleDeck)GetCurrentDeck();
			MonsterCard deckCard = deck.GetCard(card.GetUID());
			// A card already in the deck is shown selected with its one-based slot number, so slot
			// index 0 shows 1.
			if (deckCard != null) {
				card.Select(true);
				card.ShowSelectedNumber(deckCard.GetSlot().GetIndex() + 1);
			} else {
				card.Deselect(true);
				card.HideSelectedNumber();
			}
		}
	}
	
	protected override void DidCreateMaterialCard(MonsterCard card)
	{
		base.DidCreateMaterialCard(card);
		
		if (card != null) {
			SaleDeck deck = (SaleDeck)GetCurrentDeck();
			MonsterCard deckCard = deck.GetCard(card.GetUID());
			if (deckCard != null) {
				card.Select(true);
				card.ShowSelectedNumber(deckCard.GetSlot().GetIndex() + 1);
			} else {
				card.Deselect(true);
				card.HideSelectedNumber();
			}
		}
	}
	
	public override void DidShowContents()
	{
		foreach (MonsterCard card in bookUI.GetComponentsInChildren<MonsterCard>(true))
		{
			card.SetSelectable();
		}
		
		int startIndex = -1;
		// Counts the right shifts needed to empty StatusText, minus one, which gives its bit
		// position; if StatusText were 16, the loop would run five times and end at 4.
		for (int keys = (int)MonsterCard.StatusKey.StatusText; keys != 0; keys >>= 1, ++startIndex);
		ShowCardStatus((int)MonsterCard.StatusKey.Level, startIndex);
	}
	
	public override void ShowCardStatus(int keys = (int)(MonsterCard.StatusKey.Level | MonsterCard.StatusKey.Health | MonsterCard.StatusKey.Attack | MonsterCard.StatusKey.Cost), int startIndex = -1)
	{
		Profile profile = ProfileManager.GetInstance().currentProfile;
		
		// The keys argument is replaced here, so only the current sort order decides which stat is
		// shown.
		keys = (int)MonsterCard.StatusKey.Level;
		
		if (mbShowingMonsters) {
			switch (monsterSortOrders[currentMonsterSortOrderIndex])
			{
			case MonsterSortOrder.Level: 
				keys = (int)MonsterCard.StatusKey.Level; 
				break;
			case MonsterSortOrder.Health: 
				keys = (int)MonsterCard.StatusKey.Health; 
				break;
			case MonsterSortOrder.Attack: 
				keys = (int)MonsterCard.StatusKey.Attack; 
				break;
			case MonsterSortOrder.Cost: 
				keys = (int)MonsterCard.StatusKey.Cost; 
				break;
			}
		} else {
			switch (materialSortOrders[currentMaterialSortOrderIndex])
			{
			// The material sort orders leave keys at Level.
			case MaterialSortOrder.GetDate: break;
			}
		}
		
		foreach (MonsterCard card in bookUI.GetComponentsInChildren<MonsterCard>(true)) {
			if (profile.IsMonsterInAnyDeck(card.GetMonsterUID())) {
				card.SetStatusText("セット中");
				// Cards already used in any deck also show the status text flag.
				card.ShowStatus(keys | (int)MonsterCard.StatusKey.StatusText, startIndex);
			} else {
				card.SetStatusText(string.Empty);
				card.ShowStatus(keys, startIndex);
			}
		}
		
		MonsterDeck deck = GetCurrentDeck();
		if (deck != null) {
			deck.ShowCardStatus(keys, startIndex);
		}
	}
	
	protected override MonsterDeck GetCurrentDeck()
	{
		MonsterDeck monsterDeck = ((MonsterManagementUIController)navigationUI).GetSaleDeck();
		return monsterDeck;
	}

	protected override CanEnableCardReason CanEnableCard(MonsterCard card, int cost = -1)
	{
		Profile profile = ProfileManager.GetInstance().currentProfile;
		string monsterUID = card.GetMonsterUID();
		// The checks run in order: any other deck first, then favourite, then the sale deck, and
		// the first match gives the reason.
		if (profile.IsMonsterInAnyDeck(monsterUID)) {
			return CanEnableCardReason.AlreadySetInMonsterDeck;
		}
		if (profile.IsFavoriteMonster(monsterUID)) {
			return CanEnableCardReason.Favorite;
		}
		
		SaleDeck deck = (SaleDeck)GetCurrentDeck();
		if (card.IsMonster() && deck.IsMonsterCardSet(monsterUID)) {
			return CanEnableCardReason.AlreadySetForSale;
		}
		if (card.IsMaterial() && deck.IsMaterialCardSet(card.GetMaterialUID())) {
			return CanEnableCardReason.AlreadySetForSale;
		}
		
		return CanEnableCardReason.AvailableToSet;
	}
	
	protected override void MonsterCardDidSelect(MonsterCard sender)
	{
		MonsterCard card = sender;
		
		SaleDeck deck = (SaleDeck)GetCurrentDeck();
		MonsterSlot targetSlot = null;
		for (int i = 0; i < deck.GetSlotCount(); ++i)
		{
			MonsterSlot slot = deck.GetSlotAtIndex(i);
			if (slot.GetCard() == null) {
				// A card used in another deck may only take the empty slot at index 0, so other
				// empty slots are skipped for it.
				if (i != 0 && ProfileManager.GetInstance().currentProfile.IsMonsterInAnyDeck(card.GetMonsterUID())) {
					continue;
				}
				
				targetSlot = slot;
				break;
			}
		}
		
		if(targetSlot != null)
		{
			((MonsterManagementUIController)navigationUI).SetCardForSaleDeck(card, targetSlot);
			EnableCard(card.GetUID(), true);
			
			card.ShowSelectedNumber(targetSlot.GetIndex() + 1);
	
			if(AudioManager.GetInstance() != null)
			{
				AudioManager.GetInstance().PlaySE("CardDragEnd", 1f, 1f, 0f, 0f);
			}
		}
		else
		{
			// If no empty slot fits, the selection is undone.
			card.Deselect(true);
		}
	}
	
	protected override void MonsterCardDidDeselect(MonsterCard sender)
	{
		MonsterCard card = sender;
		
		SaleDeck deck = (SaleDeck)GetCurrentDeck();
		
		card.HideSelectedNumber();
		
		((MonsterManagementUIController)navigationUI).RemoveCardFromSaleDeck(deck.GetCard(card.GetUID()));
		
		if(AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuCancel", 1f, 1f, 0f, 0f);
		}
	}
}
