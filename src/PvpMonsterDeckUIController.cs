/*
 * Controls the inventory list of the PvP deck editor. Each method acts only when the runtime type
 * of navigationUI is exactly PvpEditDeckUIController; a subclass fails the typeof comparison, and
 * GetCurrentDeck then returns null. Tapping an inventory card does one of two things. It drops the
 * card into the deck slot whose card is already selected, or it makes the card the selection,
 * moves the shared inventory highlight onto it and enables the slots it may fill. CanEnableCard
 * grays out cards whose monster is already in the deck, whose monster ID repeats in another slot,
 * or whose cost is too high.
 */
using UnityEngine;

public class PvpMonsterDeckUIController : MonsterDeckUIController
{
    public override void Show(bool animated, System.Action didFinishDelegate = null)
    {
        base.Show(animated, didFinishDelegate);
    }

    public override void Hide(bool animated, System.Action didFinishDelegate = null)
    {
        // Selecting an inventory card reparents the highlight under that card. Moving it back
        // under this object on hide keeps it from staying attached to the card.
        if ((navigationUI != null) && (navigationUI.GetType() == typeof(PvpEditDeckUIController)))
        {
            InventoryHighlightUIController inventoryHighlightUI = ((MonsterNewTabUIController)navigationUI).GetInventoryHighlightUI();
            inventoryHighlightUI.Hide();
            inventoryHighlightUI.transform.parent = gameObject.transform;
        }
        base.Hide(animated, didFinishDelegate);
    }
    
    protected override void DidCreateMonsterCard(MonsterCard card)
    {
        Profile profile = ProfileManager.GetInstance().currentProfile;
        if (card != null)
        {
            card.CreateStatusIndicator();
            card.SetStatus(card.GetMonsterData());
            card.ShowStatus(this.GetCurrentStatusIndicatorKeys(15), -1);
            card.didSelectDelegate = new System.Action<MonsterCard>(MonsterCardDidSelect);
            card.didDeselectDelegate = new System.Action<MonsterCard>(MonsterCardDidDeselect);
            card.SetHighlightable();
            card.didPressDelegate = new System.Action<MonsterCard>(MonsterCardDidPress);
            card.didPressLongDelegate = new System.Action<MonsterCard>(MonsterCardDidPressLong);

            if ((navigationUI != null) && (navigationUI.GetType() == typeof(PvpEditDeckUIController)))
            {
                // Availability is tested against the cost left for the currently selected deck
                // slot, so cards above that budget report CostExceeds.
                card.Enable(CanEnableCard(card, ((PvpEditDeckUIController)navigationUI).GetAvailableCostForSelectedMonsterSlot()), false);
            }
            card.SetIsFavorite(profile.IsFavoriteMonster(card.GetMonsterUID()));
            card.SetIsNew(profile.IsMonsterNew(card.GetMonsterUID()));
        }
    }

    protected override MonsterDeck GetCurrentDeck()
    {
        if ((navigationUI != null) && (navigationUI.GetType() == typeof(PvpEditDeckUIController)))
        {
            return ((PvpEditDeckUIController)navigationUI).GetMonsterDeck();
        }
        return null;
    }

    protected override CanEnableCardReason CanEnableCard(MonsterCard card, int cost = -1)
    {
        if ((navigationUI != null) && (navigationUI.GetType() == typeof(PvpEditDeckUIController)))
        {
            MonsterDeck deck = GetCurrentDeck();
            if (deck.IsMonsterCardSet(card.GetMonsterUID()))
            {
                return CanEnableCardReason.AlreadySetInMonsterDeck;
            }

            MonsterCard selectedCard = ((PvpEditDeckUIController)navigationUI).GetSelectedMonsterCard();
            // A card is blocked when another slot holds the same monster ID. The selected slot's
            // card is skipped, because it is the one being replaced. For example, if the slots
            // hold IDs 5 and 7 with 7 selected, a candidate with ID 7 passes and one with ID 5
            // returns SameMonsterSet.
            for (int i = 0; i < deck.GetSlotCount(); ++i)
            {
                MonsterCard cardAtIndex = deck.GetCardAtIndex(i);
                if ((cardAtIndex == null) || (cardAtIndex == selectedCard))
                {
                    continue;
                }
                
                if (cardAtIndex.GetMonsterID() == card.GetMonsterID())
                {
                    return CanEnableCardReason.SameMonsterSet;
                }
            }
        }

        // This check also applies outside the PvP editor. A negative cost, which is the default,
        // skips it.
        if ((cost >= 0) && (card.GetCost() > cost))
        {
            return CanEnableCardReason.CostExceeds;
        }
        
        return CanEnableCardReason.AvailableToSet;
    }

    protected override void MonsterCardDidSelect(MonsterCard sender)
    {
        if ((navigationUI != null) && (navigationUI.GetType() == typeof(PvpEditDeckUIController)))
        {
            MonsterDeck deck = GetCurrentDeck();
            MonsterCard monsterCard = sender;
            MonsterCard selectedMonsterCard = ((PvpEditDeckUIController)navigationUI).GetSelectedMonsterCard();
            // A selected non-bot deck card means a slot is waiting to be filled. Both selections
            // are cleared, and the tapped card is placed there only if the deck accepts it in that
            // slot.
            if (selectedMonsterCard != null && !selectedMonsterCard.IsBot())
            {
                ((PvpEditDeckUIController)navigationUI).DeselectMonsterCard();
                monsterCard.Deselect(false);
                if (deck.CanSetCardToSlot(monsterCard, selectedMonsterCard.GetSlot()))
                {
                    ((PvpEditDeckUIController)navigationUI).SetCardForMonsterDeck(monsterCard, selectedMonsterCard.GetSlot());

                    if (AudioManager.GetInstance() != null)
                    {
                        AudioManager.GetInstance().PlaySE("CardDragEnd", 1f, 1f, 0f, 0f);
                    }
                }
            }
            else
            {
                ((PvpEditDeckUIController)navigationUI).DeselectMonsterCard();
                // Otherwise the tapped card becomes this controller's selection once both old
                // selections are cleared. The highlight is parented to the card so it moves with
                // it.
                DeselectMonsterCard();
                this.selectedMonsterCard = monsterCard;
                ((PvpEditDeckUIController)navigationUI).GetInventoryHighlightUI().transform.parent = monsterCard.gameObject.transform;
                ((PvpEditDeckUIController)navigationUI).GetInventoryHighlightUI().ShowOnObject(monsterCard.gameObject, false, false);
                deck.EnableSlotsAvailableToSetCard(monsterCard);
                
                if (AudioManager.GetInstance() != null)
                {
                    AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
                }
            }
        }
    }
    
    protected override void MonsterCardDidDeselect(MonsterCard sender)
    {
        if ((navigationUI != null) && (navigationUI.GetType() == typeof(PvpEditDeckUIController)))
        {

            this.selectedMonsterCard = null;
            ((PvpEditDeckUIController)navigationUI).GetInventoryHighlightUI().Hide();
            GetCurrentDeck().EnableSlotsAvailableToSetCard(null);
        }
    }
}
