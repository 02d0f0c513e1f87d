/*
 * Drives the sale view of the monster box. Each show empties the sale deck held by the navigation
 * controller and points the shared viewer at this view's scroll region, insets and sort/filter
 * position. Selecting a card puts it into the first usable sale slot and labels it with that
 * slot's 1-based number. Deselecting takes it out again, and CanEnableCard decides which cards may
 * be offered. Every deck access goes through GetCurrentDeck, which casts navigationUI to
 * MonsterNewTabUIController.
 */
using UnityEngine;

public class MonsterSaleUIController : MonsterNewBoxUIController
{
    [SerializeField]
    protected GameObject scrollTopLeft;
    
    [SerializeField]
    protected GameObject scrollBottomRight;

    [SerializeField]
    protected GameObject scrollTopInset;

    [SerializeField]
    protected GameObject scrollBottomInset;

    [SerializeField]
    protected GameObject sortFilterUI;

    public override void Show(bool animated, System.Action didFinishDelegate = null)
    {
		// Setup and base.Show both run inside the zero-delay action's callback rather than
		// directly in this call.
		ABGActionDelay.Action(0f).Play(delegate
        {
			this.navigationUI.SetTitle("売却");
			this.navigationUI.ShowTitle(animated);
			PLLuaManager.GetInstance().RaiseEvent("OnEnterViewMonsters", new object[0]);
			SaleDeck saleDeck = (SaleDeck)this.GetCurrentDeck();
			// The sale deck is emptied on every show, before base.Show runs, so no earlier sale
			// selection carries over into this visit.
			saleDeck.Clear();
			this.viewerUI.SetScrollRegion(this.scrollTopLeft, this.scrollBottomRight);
			this.viewerUI.SetScrollInset(this.scrollTopInset, this.scrollBottomInset);
			this.viewerUI.SetSortFilterUI(this.sortFilterUI);
			this.viewerUI.EnableTypeButton(true);
			base.Show(animated, didFinishDelegate);
		});
	}

	public override void Hide(bool animated, System.Action didFinishDelegate = null)
	{
		((MonsterNewTabUIController)this.navigationUI).GetInventoryHighlightUI().Hide();
		((MonsterNewTabUIController)this.navigationUI).HideSellButton(animated);
		SaleDeck saleDeck = (SaleDeck)this.GetCurrentDeck();
		saleDeck.Hide(animated, null);
		base.Hide(animated, didFinishDelegate);
	}

	public override void SetUp(MonsterBoxType type)
	{
		((MonsterNewTabUIController)this.navigationUI).UpdateSaleResult(true);
		base.SetUp(type);
	}

	protected override void DidCreateMonsterCard(MonsterCard card)
	{
		base.DidCreateMonsterCard(card);
		if (card != null)
		{
			// A card already in the sale deck is found by its UID and gets its selected look back.
			// Slot indices start at 0, so a card in slot 0 is numbered 1. Cards that are not found
			// are set to deselected with no number.
			MonsterCard saleDeckCard = this.GetCurrentDeck().GetCard(card.GetUID());
			if (saleDeckCard != null)
			{
				card.Select(true);
				card.ShowSelectedNumber(saleDeckCard.GetSlot().GetIndex() + 1);
			}
			else
			{
				card.Deselect(true);
				card.HideSelectedNumber();
			}
		}
	}

	protected override void DidCreateMaterialCard(MonsterCard card)
	{
		// Uses the same sale-deck lookup and numbering as DidCreateMonsterCard, applied to
		// material cards.
		base.DidCreateMaterialCard(card);
		if (card != null)
		{
			MonsterCard saleDeckCard = this.GetCurrentDeck().GetCard(card.GetUID());
			if (saleDeckCard != null)
			{
				card.Select(true);
				card.ShowSelectedNumber(saleDeckCard.GetSlot().GetIndex() + 1);
			}
			else
			{
				card.Deselect(true);
				card.HideSelectedNumber();
			}
		}
	}

	public override void DidShowContents()
	{
		foreach (MonsterCard card in this.viewerUI.GetComponentsInChildren<MonsterCard>(true))
		{
			card.SetSelectable();
		}
		// Counts the right shifts until 16 reaches zero: 16, 8, 4, 2, 1 gives five steps, so deckStatusIndex
		// ends at 4, the bit index of the 16 flag that ShowCardStatus adds for cards in a deck.
		int deckStatusIndex = -1;
		for (int bit = 16; bit != 0; bit >>= 1)
		{
			deckStatusIndex++;
		}
		this.ShowCardStatus(1, deckStatusIndex);
		// Any box type other than Monster uses the material filter mask when deciding whether the
		// filter button shows as on.
		uint filterBitMask = (this.mbShowingMonsters != MonsterBoxType.Monster) ? this.materialFilterBitMask : this.monsterFilterBitMask;
		this.viewerUI.SetOnFilterButton(FilterDialogUIContoller.IsFiltering(this.mbShowingMonsters, filterBitMask));
	}

	public override void ShowCardStatus(int keys = 15, int startIndex = -1)
	{
		Profile currentProfile = ProfileManager.GetInstance().currentProfile;
		keys = 1;
		if (this.mbShowingMonsters == MonsterBoxType.Monster)
		{
			switch (this.monsterSortOrders[this.currentMonsterSortOrderIndex])
			{
			case MonsterSortOrder.Level:
				keys = 1;
				break;
			case MonsterSortOrder.Health:
				keys = 2;
				break;
			case MonsterSortOrder.Attack:
				keys = 4;
				break;
			case MonsterSortOrder.Cost:
				keys = 8;
				break;
			}
		}
		else
		{
			MaterialSortOrder materialSortOrder = this.materialSortOrders[this.currentMaterialSortOrderIndex];
		}
		foreach (MonsterCard current in this.viewerUI.GetComponentsInChildren<MonsterCard>(true))
		{
			// Cards already placed in any deck get the status text and bit 16 added, so the Attack
			// sort gives 4 | 16 = 20. Other cards get empty text and only the sort bit.
			if (currentProfile.IsMonsterInAnyDeck(current.GetMonsterUID()))
			{
				current.SetStatusText("セット中");
				current.ShowStatus(keys | 16, startIndex);
			}
			else
			{
				current.SetStatusText(string.Empty);
				current.ShowStatus(keys, startIndex);
			}
		}
		MonsterDeck currentDeck = this.GetCurrentDeck();
		if (currentDeck != null)
		{
			// The sale deck receives the sort bit only, without the 16 flag.
			currentDeck.ShowCardStatus(keys, startIndex);
		}
	}

    protected override MonsterDeck GetCurrentDeck()
    {
		return ((MonsterNewTabUIController)this.navigationUI).GetSaleDeck();
	}
	
	protected override CanEnableCardReason CanEnableCard(MonsterCard card, int cost = -1)
	{
		Profile currentProfile = ProfileManager.GetInstance().currentProfile;
		if (currentProfile.IsMonsterInAnyDeck(card.GetMonsterUID()))
		{
			return CanEnableCardReason.AlreadySetInMonsterDeck;
		}
		if (currentProfile.IsFavoriteMonster(card.GetMonsterUID()))
		{
			return CanEnableCardReason.Favorite;
		}
		SaleDeck saleDeck = (SaleDeck)this.GetCurrentDeck();
		// Monsters and materials are checked against the sale deck by different UIDs.
		if (card.IsMonster() && saleDeck.IsMonsterCardSet(card.GetMonsterUID()))
		{
			return CanEnableCardReason.AlreadySetForSale;
		}
		if (card.IsMaterial() && saleDeck.IsMaterialCardSet(card.GetMaterialUID()))
		{
			return CanEnableCardReason.AlreadySetForSale;
		}
		return CanEnableCardReason.AvailableToSet;
	}
	
	protected override void MonsterCardDidSelect(MonsterCard sender)
	{
		MonsterCard monsterCard = sender;
		SaleDeck saleDeck = (SaleDeck)this.GetCurrentDeck();
		MonsterSlot monsterSlot = null;
		// Takes the first empty slot. Slot 0 accepts any card, while later slots refuse a card
		// that is in any deck. For example, with slot 0 filled, a card from a deck finds no slot
		// and is deselected below.
		for (int i = 0; i < saleDeck.GetSlotCount(); i++)
		{
			MonsterSlot slotAtIndex = saleDeck.GetSlotAtIndex(i);
			if (slotAtIndex.GetCard() == null && (i == 0 || !ProfileManager.GetInstance().currentProfile.IsMonsterInAnyDeck(monsterCard.GetMonsterUID())))
			{
				monsterSlot = slotAtIndex;
				break;
			}
		}
		if (monsterSlot != null)
		{
			((MonsterNewTabUIController)this.navigationUI).SetCardForSaleDeck(monsterCard, monsterSlot);
			this.EnableCard(monsterCard.GetUID(), true, -1);
			// Slot indices start at 0, so the number shown is the index plus one.
			monsterCard.ShowSelectedNumber(monsterSlot.GetIndex() + 1);
			if (AudioManager.GetInstance() != null)
			{
				AudioManager.GetInstance().PlaySE("CardDragEnd", 1f, 1f, 0f, 0f);
			}
		}
		else
		{
			monsterCard.Deselect(true);
		}
	}
	
	protected override void MonsterCardDidDeselect(MonsterCard sender)
	{
		MonsterCard monsterCard = sender;
		SaleDeck saleDeck = (SaleDeck)this.GetCurrentDeck();
		monsterCard.HideSelectedNumber();
		((MonsterNewTabUIController)this.navigationUI).RemoveCardFromSaleDeck(saleDeck.GetCard(monsterCard.GetUID()));
		if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuCancel", 1f, 1f, 0f, 0f);
		}
	}
}
