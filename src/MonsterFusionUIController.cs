/*
 * Drives the monster box screen where cards are picked for enhancement fusion or evolution fusion,
 * using the fusion deck owned by the MonsterNewTabUIController navigation UI. Call SetFusionType
 * before Show, because the title, the list filtering and the card checks all read the stored
 * fusionType. Show clears the deck and sets up the viewer. CreateSortedMonsterData builds the
 * list, and the DidCreate hooks and DidShowContents mark cards that are already placed. Selecting
 * a card puts it in the first suitable free slot, where slot 0 is the fusion base and later slots
 * are fusees; deselecting removes it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MonsterFusionUIController : MonsterNewBoxUIController
{
	/// <summary>
	/// スクロールエリア左上右下.
	/// </summary>
	[SerializeField]
	protected GameObject scrollTopLeft;
	[SerializeField]
	protected GameObject scrollBottomRight;
	
	/// <summary>
	/// スクロールエリアのInset左上右下.
	/// </summary>
	[SerializeField]
	protected GameObject scrollTopInset;
	[SerializeField]
	protected GameObject scrollBottomInset;


	/// <summary>
	/// ソートとフィルターUI.
	/// </summary>
	[SerializeField]
	protected GameObject sortFilterUI;



	/// <summary>
	/// Defaults to the enum's zero value until SetFusionType is called, and is read again on every
	/// Show, sort and selection.
	/// </summary>
	private FusionType fusionType;
	
	//-----------------------------------------------------------------------------
	// Unity methods.
	//-----------------------------------------------------------------------------
	
	void Start()
	{
	}
	
	void Update()
	{
	}

	
	//-----------------------------------------------------------------------------
	// Public methods.
	//-----------------------------------------------------------------------------
	public override void Show(bool animated, System.Action didFinishDelegate = null)
	{
		// The whole setup runs inside the callback given to QUABERENActionDelay.Action(0f).Play,
		// so base.Show is only reached through that callback.
		QUABERENActionDelay.Action(0f).Play(
		() => {

		// Any value other than Fusion, including Evolution, takes the evolution title and raises
		// the OnEnterEvolution script event.
		if (this.fusionType == FusionType.Fusion)
		{
			this.navigationUI.SetTitle("強化合成");
			PLLuaManager.GetInstance().RaiseEvent("OnEnterFusion");
		}
		else
		{
			this.navigationUI.SetTitle("進化合成");
			PLLuaManager.GetInstance().RaiseEvent("OnEnterEvolution");
		}
		this.navigationUI.ShowTitle(animated);
		FusionDeck fusionDeck = this.GetCurrentDeck() as FusionDeck;
		// Clearing here means each Show starts with an empty base slot and empty fusee slots.
		// Selection numbers from an earlier visit therefore do not carry over.
		fusionDeck.Clear();
		
		// スクロールエリアが合成用のキャラの後ろに来すぎないように下がっている.
		this.viewerUI.SetScrollRegion(this.scrollTopLeft, this.scrollBottomRight);
		this.viewerUI.SetScrollInset(this.scrollTopInset, this.scrollBottomInset);
		this.viewerUI.SetSortFilterUI(this.sortFilterUI);
		// The viewer is reconfigured before base.Show so the box opens with the fusion scroll
		// region, insets and sort/filter UI already in place.
		this.viewerUI.EnableTypeButton(false);
		
		base.Show(animated, didFinishDelegate);

		});
	}

	public override void Hide(bool animated, System.Action didFinishDelegate = null)
	{
		// Assumes navigationUI is a MonsterNewTabUIController; otherwise the cast yields null and
		// the next call throws.
		var tabUI = this.navigationUI as MonsterNewTabUIController;
		tabUI.GetInventoryHighlightUI().Hide();
		tabUI.HideFuseButton(animated);
		
		FusionDeck fusionDeck = this.GetCurrentDeck() as FusionDeck;
		fusionDeck.Hide(animated);
		
		// The highlight, fuse button and deck are hidden before the base class hides the box
		// itself.
		base.Hide(animated, didFinishDelegate);
	}

	public override void SetUp(MonsterBoxType type)
	{
		var fusionDeck = this.GetCurrentDeck() as FusionDeck;
		// Passing false to both Hide calls brings back the fusee slots and the base monster status
		// before the base class sets up the box.
		fusionDeck.HideFuseeSlots(false);
		fusionDeck.HideBaseMonsterStatus(false);

		var tabUI = this.navigationUI as MonsterNewTabUIController;
		tabUI.UpdateFusionBase();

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

	public void ShowMonstersAsFusee()
	{
		// Switching to monsters and rebuilding the contents makes the fusion base shown in the tab
		// UI get refreshed afterwards.
		this.mbShowingMonsters = MonsterBoxType.Monster;
		this.UpdateContents(true, false, true);

		var tabUI = this.navigationUI as MonsterNewTabUIController;
		tabUI.UpdateFusionBase();
	}

	public void ShowMaterialsAsFusee()
	{
		this.mbShowingMonsters = MonsterBoxType.Material;
		this.UpdateContents(true, false, true);

		var tabUI = this.navigationUI as MonsterNewTabUIController;
		tabUI.UpdateFusionBase();
	}

	//-----------------------------------------------------------------------------
	// Protected methods.
	//-----------------------------------------------------------------------------
	protected override void CreateSortedMonsterData(MonsterSortOrder monsterSortOrder)
	{
		var comparison = MonsterManager.ComparisonMethodFromMonsterSortOrder(monsterSortOrder);
		// Starts from a copy of the profile's monster box. In Evolution mode it keeps only
		// monsters whose archetype has a non-empty mNextEvolutionID; Fusion mode keeps all of
		// them.
		this.sortedMonsterData = new List<MonsterData>(ProfileManager.GetInstance().currentProfile.monsterBox).FindAll
		(monsterData =>
		{
			MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterData.mID);
			if (this.fusionType == FusionType.Evolution
				&& string.IsNullOrEmpty(archetype.mNextEvolutionID))
			{
				// 進化ないなら除外.
				return false;
			}
			else
			{
				return true;
			}
		});


		this.sortedMonsterData.Sort(comparison);
		
		var profile = ProfileManager.GetInstance().currentProfile;
		// Moves every monster that is in any deck to the front while keeping their order. Each
		// move raises indexEnd so the front block is not scanned again, and index++ cancels the
		// loop's decrement so the element that shifted into this position is checked. For example,
		// [A,B,C] with A and C in decks becomes [C,A,B] and then [A,C,B].
		for(int index = this.sortedMonsterData.Count - 1, indexEnd = 0; index >= indexEnd; index--)
		{
			var monsterData = this.sortedMonsterData[index];
			if(profile.IsMonsterInAnyDeck(monsterData.mUID))
			{
				this.sortedMonsterData.RemoveAt(index);
				this.sortedMonsterData.Insert(0, monsterData);
				index++;
				indexEnd++;
			}
		}
		
		// フィルタリング.
		FilterDialogUIContoller.MonsterFiltering(this.sortedMonsterData, this.monsterFilterBitMask);
		// The list itself is always filtered with the monster mask. The mask for the filter button
		// state depends on which box type is showing.
		var currentFilter = ((this.mbShowingMonsters == MonsterBoxType.Monster) ? this.monsterFilterBitMask : this.materialFilterBitMask);
		this.viewerUI.SetOnFilterButton(FilterDialogUIContoller.IsFiltering(this.mbShowingMonsters, currentFilter));
	}

	protected override void DidCreateMonsterCard(MonsterCard card)
	{
		base.DidCreateMonsterCard(card);

		if (card != null)
		{
			var fusionDeck = this.GetCurrentDeck();
			var fusionCard = fusionDeck.GetCard(card.GetUID());
			// Slot index 0 is the fusion base, so that card is selected but shows no number. Fusee
			// slots show their slot index as the number.
			if (fusionCard != null)
			{
				card.Select(true);
				if (fusionCard.GetSlot().GetIndex() == 0)
				{
					card.HideSelectedNumber();
				}
				else
				{
					card.ShowSelectedNumber(fusionCard.GetSlot().GetIndex());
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
		
		if (card != null)
		{
			var fusionDeck = this.GetCurrentDeck();
			var fusionCard = fusionDeck.GetCard(card.GetUID());
			// Material cards are only marked when they sit in a fusee slot (index 1 or higher); a
			// material found in slot 0 is shown deselected.
			if (fusionCard != null && fusionCard.GetSlot().GetIndex() >= 1)
			{
				card.Select(true);
				card.ShowSelectedNumber(fusionCard.GetSlot().GetIndex());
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
		// モンスターボックスが表示されたら
		// ステータス表示も順次表示を行いたい.
		var cardList = this.viewerUI.GetComponentsInChildren<MonsterCard>(true);
		foreach (var card in cardList)
		{
			// Cards are found with includeInactive true, so hidden cards are also made selectable.
			card.SetSelectable();
		}
		
		// The loop counts right shifts until 1 << 4 reaches zero, so deckStatusIndex ends at 4 (16, 8, 4,
		// 2, 1, 0 gives five shifts starting from -1). That value is passed as the start index for
		// the staggered status display.
		var deckStatusIndex = -1;
		var bit = 1 << 4;
		while(bit != 0)
		{
			bit >>= 1;
			deckStatusIndex++;
		}
		// The start index 4 equals the bit position of the 1 << 4 flag that ShowCardStatus adds
		// for cards in a deck.
		this.ShowCardStatus(1, deckStatusIndex);
		this.viewerUI.SetOnFilterButton(FilterDialogUIContoller.IsFiltering(this.mbShowingMonsters, this.monsterFilterBitMask));
	}

	public override void ShowCardStatus(int keys = 15, int startIndex = -1)
	{
		var profile = ProfileManager.GetInstance().currentProfile;
		// The keys argument is overwritten. It starts as 1, the Level bit, and in monster mode it
		// becomes the bit for the current sort order; other sort orders and the material box keep
		// 1.
		keys = 1;
		if (this.mbShowingMonsters == MonsterBoxType.Monster)
		{
			var sortOrder = this.monsterSortOrders[this.currentMonsterSortOrderIndex];
			switch (sortOrder)
			{
				case MonsterSortOrder.Level: keys = 1 << 0; break;
				case MonsterSortOrder.Health: keys = 1 << 1; break;
				case MonsterSortOrder.Attack: keys = 1 << 2; break;
				case MonsterSortOrder.Cost: keys = 1 << 3; break;
				default: break;
			}
		}
		else
		{
			var sortOrder = this.materialSortOrders[this.currentMaterialSortOrderIndex];
		}
		
		var cardList = this.viewerUI.GetComponentsInChildren<MonsterCard>(true);
		foreach (var card in cardList)
		{
			if (profile.IsMonsterInAnyDeck(card.GetMonsterUID()))
			{
				card.SetStatusText("セット中");
				// Cards in any deck get the "セット中" label and bit 4 on top of the sort bit. For
				// example, Attack sort gives 4 | 16 = 20.
				card.ShowStatus(keys | (1 << 4), startIndex);
			}
			else
			{
				card.SetStatusText(string.Empty);
				card.ShowStatus(keys, startIndex);
			}
		}

		var fusionDeck = this.GetCurrentDeck();
		if (fusionDeck != null)
		{
			// The fusion deck's own cards use the same keys and start index as the box cards.
			fusionDeck.ShowCardStatus(keys, startIndex);
		}
	}

	protected override MonsterDeck GetCurrentDeck()
	{
		return (this.navigationUI as MonsterNewTabUIController).GetFusionDeck();
	}

	// カードをセット可能か検査.
	protected override CanEnableCardReason CanEnableCard(MonsterCard card, int cost = -1)
	{
		// Checks run in order and the first match wins: the card already in this deck, then a mix
		// of monster and material cards, then the base-dependent rules. Anything else falls
		// through to AvailableToSet.
		var profile = ProfileManager.GetInstance().currentProfile;
		var fusionDeck = this.GetCurrentDeck() as FusionDeck;
		if (card.IsMonster())
		{
			if(fusionDeck.IsMonsterCardSet(card.GetMonsterUID()))
			{
				if(fusionDeck.IsBaseCardSet(card.GetMonsterUID()))
				{
					return CanEnableCardReason.AlreadySetAsFusionBase;
				}
				else
				{
					return CanEnableCardReason.AlreadySetAsFusee;
				}
			}
			else if(fusionDeck.IsMaterialCardSet())
			{
				// Monsters and materials cannot share one fusion deck, and the same rule is
				// applied the other way for material cards below.
				return CanEnableCardReason.UnavailableToSetMonsterCard;
			}
			else if(fusionDeck.GetCardAtIndex(0) != null)
			{
				// Once slot 0 holds a base, a monster that is in any deck or marked favorite
				// cannot be added as a fusee.
				if(profile.IsMonsterInAnyDeck(card.GetMonsterUID()))
				{
					return CanEnableCardReason.UnavailableToSet;
				}
				else if(profile.IsFavoriteMonster(card.GetMonsterUID()))
				{
					return CanEnableCardReason.Favorite;
				}
			}
			else
			{
				// 親が設定されていない時は要求LVに足りるか検査.
				var data = card.GetMonsterData();
				var arc = MonsterManager.GetInstance().GetMonsterArchetypeFromID (data.mID);
				// With no base yet, the card is a base candidate. In Evolution it needs mLevel of
				// at least its archetype's mMaxLevel, e.g. level 49 against a max of 50 is
				// refused.
				if(this.fusionType == FusionType.Evolution
					&& data.mLevel < arc.mMaxLevel)
				{
					return CanEnableCardReason.NotEnoughLevel;
				}
			}
		}
		else
		{
			if(fusionDeck.IsMaterialCardSet(card.GetMaterialUID()))
			{
				return CanEnableCardReason.AlreadySetAsFusee;
			}
			else if(fusionDeck.IsMonsterCardSet())
			{
				return CanEnableCardReason.UnavailableToSetMaterialCard;
			}
		}
		return CanEnableCardReason.AvailableToSet;
	}

	protected override void MonsterCardDidSelect(MonsterCard sender)
	{
		MonsterCard targetCard = sender;
		FusionDeck fusionDeck = this.GetCurrentDeck() as FusionDeck;
		
		MonsterSlot newSlot = null;
		// Scans the slots in order and takes the first empty one. Slot 0 is always accepted, but
		// later slots are skipped for a monster that is in any deck.
		for (int index = 0; index < fusionDeck.GetSlotCount(); index++)
		{
			MonsterSlot slot = fusionDeck.GetSlotAtIndex(index);
			if (slot.GetCard() == null)
			{
				if(index == 0 || !ProfileManager.GetInstance().currentProfile.IsMonsterInAnyDeck(targetCard.GetMonsterUID()))
				{
					newSlot = slot;
					break;
				}
			}
		}
		
		// If no slot qualifies, the selection is undone by deselecting the card.
		if (newSlot != null)
		{
			// The actual placement is deferred into this delegate so it can run immediately or
			// only after the max-level confirmation.
			System.Action didSelectDelegate = () => {
				(this.navigationUI as MonsterNewTabUIController).SetCardForFusionDeck(targetCard, newSlot);
				EnableCard(targetCard.GetUID(), true);
				// Only fusee slots show a number, matching DidCreateMonsterCard, where the base
				// card shows none.
				if (newSlot.GetIndex() >= 1)
				{
					targetCard.ShowSelectedNumber(newSlot.GetIndex());
				}
				// Tap
				if (AudioManager.GetInstance() != null)
				{
					AudioManager.GetInstance().PlaySE("CardDragEnd");
				}
			};

			// 強化合成で親を選択する場合はLVチェック.
			MonsterData data = targetCard.GetMonsterData();
			MonsterArchetype arc = MonsterManager.GetInstance().GetMonsterArchetypeFromID (data.mID);
			// In Fusion mode, choosing a monster already at mMaxLevel as the base asks for
			// confirmation, since fusing it cannot raise its level further.
			if(this.fusionType == FusionType.Fusion
				&& newSlot.GetIndex() == 0 && data.mLevel >= arc.mMaxLevel)
			{
				QUABERENAlertView.Show(string.Empty,
				                  "このモンスターのLVはMAXです。\nよろしいですか？",
				                  "いいえ",
				                  () => {
					// Cancel
					if (AudioManager.GetInstance () != null)
					{
						AudioManager.GetInstance ().PlaySE("MenuCancel");
					}
					// Choosing "いいえ" deselects the card without placing it, so the deck stays
					// unchanged.
					targetCard.Deselect (true);
				},
				                  "はい",
				                  () => {
					// Confirm
					if (AudioManager.GetInstance () != null)
					{
						AudioManager.GetInstance ().PlaySE("MenuConfirm");
					}
					didSelectDelegate (); },
				                  true,
				                  0);
			}
			else
			{
				didSelectDelegate();
			}
		}
		else
		{
			targetCard.Deselect(true);
		}
	}

	protected override void MonsterCardDidDeselect(MonsterCard sender)
	{
		MonsterCard targetCard = sender;
		FusionDeck fusionDeck = this.GetCurrentDeck() as FusionDeck;
		targetCard.HideSelectedNumber();
		(this.navigationUI as MonsterNewTabUIController).RemoveCardFromFusionDeck(fusionDeck.GetCard(targetCard.GetUID()));
		// Cancel
		if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuCancel");
		}
	}
}
