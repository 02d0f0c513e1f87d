/*
 * Runs the fusion and evolution screen. The box viewer lists the player's monsters or materials,
 * and selecting a card places it into the first free slot of the EvolveDeck held by the navigation
 * tab. Slot 0 holds the base and higher slots hold fusees. fusionType, set through SetFusionType,
 * picks the title, the Lua event, which monsters are listed and which checks apply. CanEnableCard
 * decides what may be picked, select and deselect route slot changes through the navigation tab,
 * and the card-creation hooks copy the deck's slots back onto newly built cards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class MonsterEvolveUIController : MonsterNewBoxUIController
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

	/// <summary>
	/// Show treats any value other than Fusion as evolution, while listing and checks test for
	/// Evolution explicitly.
	/// </summary>
	private FusionType fusionType;
	
	private void Start() { }
	private void Update() { }
	
	public override void Show(bool animated, Action didFinishDelegate = null)
	{
		QUABERENActionDelay.Action(0.0f).Play(() =>
		{
			if(this.fusionType == FusionType.Fusion)
			{
				navigationUI.SetTitle("強化合成");
				PLLuaManager.GetInstance().RaiseEvent("OnEnterFusion", new object[0]);
			}
			else
			{
				navigationUI.SetTitle("進化合成");
				PLLuaManager.GetInstance().RaiseEvent("OnEnterEvolution", new object[0]);
			}
			navigationUI.ShowTitle(animated);

			EvolveDeck evolveDeck = (EvolveDeck)GetCurrentDeck();
			// The evolve deck is cleared on each Show, so slot assignments from a previous visit
			// are dropped.
			evolveDeck.Clear();
			viewerUI.SetScrollRegion(this.scrollTopLeft, this.scrollBottomRight);
			viewerUI.SetScrollInset(this.scrollTopInset, this.scrollBottomInset);
			viewerUI.SetSortFilterUI(this.sortFilterUI);
			viewerUI.EnableTypeButton(false);
			base.Show(animated, didFinishDelegate);
		});
	}
	
	public override void Hide(bool animated, Action didFinishDelegate = null)
	{
		((MonsterNewTabUIController)navigationUI).GetInventoryHighlightUI().Hide();
		((MonsterNewTabUIController)navigationUI).HideFuseButton(animated);
		EvolveDeck evolveDeck = (EvolveDeck)GetCurrentDeck();
		evolveDeck.Hide(animated);
		base.Hide(animated, didFinishDelegate);
	}

	public override void SetUp(MonsterBoxType type)
	{
		EvolveDeck evolveDeck = (EvolveDeck)GetCurrentDeck();
		// The fusee slots and base status are re-shown and the tab's base display is refreshed
		// before the base SetUp rebuilds the list.
		evolveDeck.HideFuseeSlots(false);
		evolveDeck.HideBaseMonsterStatus(false);
		((MonsterNewTabUIController)navigationUI).UpdateEvolveBase();
		base.SetUp(type);
	}

	public void SetFusionType(FusionType fusionType)
	{
		this.fusionType = fusionType;
	}

	public FusionType GetFusionType()
	{
		return this.fusionType;
	}

	/// <summary>
	/// Switches the listing to monsters and rebuilds the contents, then refreshes the tab's base
	/// display; ShowMaterialsAsFusee does the same for materials.
	/// </summary>
	public void ShowMonstersAsFusee()
	{
		this.mbShowingMonsters = MonsterBoxType.Monster;
		this.UpdateContents(true, false, true);
		((MonsterNewTabUIController)navigationUI).UpdateEvolveBase();
	}
	
	public void ShowMaterialsAsFusee()
	{
		this.mbShowingMonsters = MonsterBoxType.Material;
		this.UpdateContents(true, false, true);
		((MonsterNewTabUIController)navigationUI).UpdateEvolveBase();
	}
	
	protected override void CreateSortedMonsterData(MonsterSortOrder monsterSortOrder)
	{
		Comparison<MonsterData> comparisonMethod = MonsterManager.ComparisonMethodFromMonsterSortOrder(monsterSortOrder);
		// Copies the profile's box. In Evolution mode it keeps only monsters whose archetype has a
		// non-empty next evolution ID; in Fusion mode it keeps them all.
		this.sortedMonsterData = new List<MonsterData>(ProfileManager.GetInstance().currentProfile.monsterBox).FindAll(monsterData =>
		{
			MonsterArchetype arc = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterData.mID);
			return this.fusionType != FusionType.Evolution || !string.IsNullOrEmpty(arc.mNextEvolutionID);
		});
		this.sortedMonsterData.Sort(comparisonMethod);

		Profile profile = ProfileManager.GetInstance().currentProfile;
		// Moves monsters that sit in any deck to the front while keeping their relative order.
		// Scanning runs from the end, each deck monster goes to index 0, and i counts the moved
		// block so the scan stops before reaching it. For example, [A, B*, C, D*] with * marking
		// deck monsters becomes [D, A, B, C] and then [B, D, A, C].
		for (int i = 0, size = sortedMonsterData.Count - 1; size >= i; size--)
		{
			MonsterData monsterData = sortedMonsterData[size];
			if (!profile.IsMonsterInAnyDeck(monsterData.mUID)) continue;
			sortedMonsterData.RemoveAt(size);
			sortedMonsterData.Insert(0, monsterData);
			// size++ cancels the loop's size--, because the removal shifted the previous element
			// into this index and that element must be checked next.
			size++;
			i++;
		}

		FilterDialogUIContoller.MonsterFiltering(this.sortedMonsterData, this.monsterFilterBitMask);

		uint filterBitMask = this.mbShowingMonsters == MonsterBoxType.Monster ? this.monsterFilterBitMask : this.materialFilterBitMask;
		this.viewerUI.SetOnFilterButton(FilterDialogUIContoller.IsFiltering(this.mbShowingMonsters, filterBitMask));
	}

	protected override void DidCreateMonsterCard(MonsterCard card)
	{
		base.DidCreateMonsterCard(card);
		if(card != null)
		{
			var evolveDeck = (EvolveDeck)GetCurrentDeck();
			MonsterCard evolveCard = evolveDeck.GetCard(card.GetUID());
			if(evolveCard != null)
			{
				card.Select(true);
				// Slot 0 is the base, so its card shows as selected with no number; fusee slots
				// show their slot index.
				if(evolveCard.GetSlot().GetIndex() == 0)
				{
					card.HideSelectedNumber();
				}
				else
				{
					card.ShowSelectedNumber(evolveCard.GetSlot().GetIndex());
				}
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
		base.DidCreateMaterialCard(card);
		if(card != null)
		{
			var evolveDeck = (EvolveDeck)GetCurrentDeck();
			MonsterCard evolveCard = evolveDeck.GetCard(card.GetUID());
			// A material is marked only when it sits in a fusee slot, index 1 or higher.
			if(evolveCard != null && evolveCard.GetSlot().GetIndex() >= 1)
			{
				card.Select(true);
				card.ShowSelectedNumber(evolveCard.GetSlot().GetIndex());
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
		MonsterCard[] cards = viewerUI.GetComponentsInChildren<MonsterCard>(true);
		foreach(var card in cards)
		{
			card.SetSelectable();
		}
		int index = -1;
		// Counts right shifts of 16 until zero: 16, 8, 4, 2 and 1 give five passes, so index ends
		// at 4.
		for(int count = 16; count != 0; count >>= 1)
		{
			index++;
		}
		// ShowCardStatus overwrites its keys argument, so only the start index of 4 takes effect
		// here.
		this.ShowCardStatus((1 << 0), index);
	}

	public override void ShowCardStatus(int keys = 15, int startIndex = -1)
	{
		Profile profile = ProfileManager.GetInstance().currentProfile;
		// The incoming keys value is discarded and the status follows the current monster sort
		// order; other orders and the material listing get 1.
		keys = 1;
		if(this.mbShowingMonsters == MonsterBoxType.Monster)
		{
			switch(this.monsterSortOrders[this.currentMonsterSortOrderIndex])
			{
			case MonsterSortOrder.Level:  keys = 1; break;
			case MonsterSortOrder.Health: keys = 2; break;
			case MonsterSortOrder.Attack: keys = 4; break;
			case MonsterSortOrder.Cost:   keys = 8; break;
			default: break;
			}
		}
		else
		{
			MaterialSortOrder sortOrder = this.materialSortOrders[this.currentMaterialSortOrderIndex];
		}
		MonsterCard[] cards = viewerUI.GetComponentsInChildren<MonsterCard>(true);
		foreach(var card in cards)
		{
			if(profile.IsMonsterInAnyDeck(card.GetMonsterUID()))
			{
				card.SetStatusText("セット中");
				// Cards in any deck also get bit 16 and the set-status text. For example, an
				// Attack sort gives 4 | 16 = 20.
				card.ShowStatus(keys | 16, startIndex);
			}
			else
			{
				card.SetStatusText(string.Empty);
				card.ShowStatus(keys, startIndex);
			}
		}
		MonsterDeck deck = GetCurrentDeck();
		if(deck != null)
		{
			// The deck's own cards get the same keys, without the in-deck bit.
			deck.ShowCardStatus(keys, startIndex);
		}
	}

	protected override MonsterDeck GetCurrentDeck()
	{
		return ((MonsterNewTabUIController)navigationUI).GetEvolveDeck();
	}
	
	protected override CanEnableCardReason CanEnableCard(MonsterCard card, int cost = -1)
	{
		Profile profile = ProfileManager.GetInstance().currentProfile;
		EvolveDeck evolveDeck = (EvolveDeck)GetCurrentDeck();

		// The checks run in order and the first match wins. Monsters and materials cannot be
		// mixed, since a set material blocks monsters and a set monster blocks materials.
		if(card.IsMonster())
		{
			if(evolveDeck.IsMonsterCardSet(card.GetMonsterUID()))
			{
				if(evolveDeck.IsBaseCardSet(card.GetMonsterUID()))
				{
					return CanEnableCardReason.AlreadySetAsFusionBase;
				}
				return CanEnableCardReason.AlreadySetAsFusee;
			}
			else if(evolveDeck.IsMaterialCardSet())
			{
				return CanEnableCardReason.UnavailableToSetMonsterCard;
			}
			else if(evolveDeck.GetCardAtIndex(0) != null)
			{
				// ベースモンスターを選択している時の条件

				if(profile.IsMonsterInAnyDeck(card.GetMonsterUID()))
				{
					// With a base already in slot 0, a candidate fusee must be in no deck and must
					// not be a favourite.
					return CanEnableCardReason.UnavailableToSet;
				}
				else if(profile.IsFavoriteMonster(card.GetMonsterUID()))
				{
					return CanEnableCardReason.Favorite;
				}
			}
			else
			{
				// ベースモンスターを選択していない時の条件、進化の場合はLvMaxであること

				MonsterData monsterData = card.GetMonsterData();
				MonsterArchetype mosterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterData.mID);
				// Without a base, evolution requires max level. For example, level 49 with
				// mMaxLevel 50 returns NotEnoughLevel; fusion accepts any level.
				if(this.fusionType == FusionType.Evolution && monsterData.mLevel < mosterArchetype.mMaxLevel)
				{
					return CanEnableCardReason.NotEnoughLevel;
				}
			}
		}
		else
		{
			if(evolveDeck.IsMaterialCardSet(card.GetMaterialUID()))
			{
				return CanEnableCardReason.AlreadySetAsFusee;
			}
			else if(evolveDeck.IsMonsterCardSet())
			{
				return CanEnableCardReason.UnavailableToSetMaterialCard;
			}
		}
		return CanEnableCardReason.AvailableToSet;
	}

	protected override void MonsterCardDidSelect(MonsterCard sender)
	{
		MonsterCard targetCard = sender;
		EvolveDeck evolveDeck = (EvolveDeck)GetCurrentDeck();
		MonsterSlot newSlot = null;
		
		// Takes the first empty slot. Slot 0 accepts any card and higher slots only cards in no
		// deck, so a deck monster can only become the base.
		for(int i = 0; i < evolveDeck.GetSlotCount(); i++)
		{
			MonsterSlot slot = evolveDeck.GetSlotAtIndex(i);
			if(slot.GetCard() == null)
			{
				if(i == 0 || !ProfileManager.GetInstance().currentProfile.IsMonsterInAnyDeck(targetCard.GetMonsterUID()))
				{
					newSlot = slot;
					break;
				}
			}
		}

		if(newSlot != null)
		{
			// Wrapped in a delegate so it can run either at once or after the confirmation dialog.
			Action didSelectDelegate = () =>
			{
				((MonsterNewTabUIController)navigationUI).SetCardForEvolveDeck(targetCard, newSlot);
				this.EnableCard(targetCard.GetUID(), true);
				if(newSlot.GetIndex() >= 1)
				{
					targetCard.ShowSelectedNumber(newSlot.GetIndex());
				}
	
				if(AudioManager.GetInstance() != null)
				{
					AudioManager.GetInstance().PlaySE("CardDragEnd", 1.0f, 1.0f);
				}
			};
			
			MonsterData monsterData = targetCard.GetMonsterData();
			MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterData.mID);
			// A Fusion onto a base already at max level asks for confirmation; answering no
			// deselects the card and leaves the deck unchanged.
			if(this.fusionType == FusionType.Fusion && newSlot.GetIndex() == 0 && monsterData.mLevel >= monsterArchetype.mMaxLevel)
			{
				QUABERENAlertView.Show(string.Empty, "このモンスターのLVはMAXです。\nよろしいですか？",
					"いいえ", () =>
				{
					if(AudioManager.GetInstance() != null)
					{
						AudioManager.GetInstance().PlaySE("MenuCancel", 1.0f, 1.0f);
					}
					targetCard.Deselect(true);
				},
					"はい", () =>
				{
					if(AudioManager.GetInstance() != null)
					{
						AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f);
					}
					didSelectDelegate();
				});
			}
			else
			{
				didSelectDelegate();
			}
		}
		else
		{
			// With no eligible slot, the selection is undone.
			targetCard.Deselect(true);
		}
	}

	protected override void MonsterCardDidDeselect(MonsterCard sender)
	{
		MonsterCard targetCard = sender;
		EvolveDeck evolveDeck = (EvolveDeck)GetCurrentDeck();
		// Removal goes through the navigation tab, mirroring SetCardForEvolveDeck in
		// MonsterCardDidSelect, and passes whichever deck card carries this UID.
		targetCard.HideSelectedNumber();
		((MonsterNewTabUIController)navigationUI).RemoveCardFromEvolveDeck(evolveDeck.GetCard(targetCard.GetUID()));

		if(AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuCancel", 1.0f, 1.0f);
		}
	}
}
