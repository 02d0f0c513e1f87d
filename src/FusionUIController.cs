/*
 * Drives the enhancement and evolution fusion screen on top of the shared monster box.
 * SetFusionType picks the mode, and Show and SetUp prepare the fusion deck owned by the navigation
 * UI; the box then lists monsters or materials as candidates. Lists are filtered and ordered for
 * the mode, and each created card mirrors its place in the deck, where slot 0 holds the base and
 * higher slots hold fusees. Selecting a card puts it in the first acceptable free slot, asking
 * first when a max-level base is chosen for enhancement; deselecting removes it from the deck.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 強化合成・進化合成画面を司るコントローラ
/// </summary>
public class FusionUIController : MonsterBoxUIController
{
	/// <summary>
	/// Read by Show for the title and Lua event, by CreateSortedMonsterData for filtering, and by
	/// the level checks in CanEnableCard and MonsterCardDidSelect, so SetFusionType has to run
	/// before Show.
	/// </summary>
	private FusionType fusionType;

	///
	/// @brief コンストラクタ
	///
	public FusionUIController ()
	{
	}

	///
	/// @brief 起動初回処理
	///
	private void Start ()
	{
	}

	///
	/// @brief 更新処理
	///
	private void Update ()
	{
	}
	
	///
	/// @brief	FusionUI を表示開始する
	/// @param	animated	アニメーションさせるか否か
	/// @param	didFinishDelegate	演出終了時処理
	///
	public override void Show (bool animated, Action didFinishDelegate = null)
	{
		// Any value other than Fusion is treated as evolution here.
		if (fusionType == FusionType.Fusion) {
			navigationUI.SetTitle ("強化合成");
			PLLuaManager.GetInstance ().RaiseEvent ("OnEnterFusion");
		} else {
			navigationUI.SetTitle ("進化合成");
			PLLuaManager.GetInstance ().RaiseEvent ("OnEnterEvolution");
		}
		
		gameObject.SetActive (true);
		
		// 念のため↓
		FusionDeck deck = (FusionDeck)GetCurrentDeck ();
		// The deck is emptied on every show, so a visit never starts with cards left from an
		// earlier one.
		deck.Clear ();
		
		// The callback runs at once, before returning; no animation is awaited.
		if (didFinishDelegate != null) {
			didFinishDelegate ();
		}
	}

	///
	/// @brief	FusionUI を非表示開始する
	/// @param	animated	アニメーションさせるか否か
	/// @param	didFinishDelegate	演出終了時処理
	///
	public override void Hide (bool animated, Action didFinishDelegate = null)
	{
		gameObject.SetActive (false);
		
		((MonsterManagementUIController)navigationUI).GetInventoryHighlightUI ().Hide ();
		((MonsterManagementUIController)navigationUI).HideFuseButton (animated);
		
		FusionDeck deck = (FusionDeck)GetCurrentDeck ();
		deck.Hide (animated, null);
		// The finish callback goes to the book UI, so it fires when the book's contents are
		// hidden, not when this method returns.
		bookUI.HideContents (animated, didFinishDelegate);
	}
	
	public override void SetUp (MonsterBoxType type)
	{
		// 念のため
		FusionDeck deck = (FusionDeck)GetCurrentDeck ();
		// The deck display and fusion base are prepared before base.SetUp builds the list.
		deck.HideFuseeSlots (false);
		deck.HideBaseMonsterStatus (false);
		((MonsterManagementUIController)navigationUI).UpdateFusionBase ();
		
		base.SetUp (type);
	}
	
	public void SetFusionType (FusionType fusionType)
	{
		this.fusionType = fusionType;
		// Bookmarks are cleared because evolution mode lists a different set of monsters.
		bookUI.ClearBookmarks ();
	}
	
	public FusionType GetFusionType ()
	{
		return fusionType;
	}
	
	///
	/// @brief	強化合成／進化合成の場合、モンスターを素材として表示する
	///
	public void ShowMonstersAsFusee ()
	{
		// The flag picks monsters or materials as the listed kind and is also read by
		// ShowCardStatus; the contents are then rebuilt and the base panel refreshed.
		mbShowingMonsters = true;
		UpdateContents (true, false, true);
		((MonsterManagementUIController)navigationUI).UpdateFusionBase ();
	}
	
	///
	/// @brief	強化合成／進化合成の場合、素材を素材として表示する
	///
	public void ShowMaterialsAsFusee ()
	{
		mbShowingMonsters = false;
		UpdateContents (true, false, true);
		((MonsterManagementUIController)navigationUI).UpdateFusionBase ();
	}
	
	///
	/// @brief	モンスター情報アイテムソート
	/// @param	monsterSortOrder	ソート順の指定
	///
	protected override void CreateSortedMonsterData (MonsterSortOrder monsterSortOrder)
	{
		Comparison<MonsterData> comparison = MonsterManager.ComparisonMethodFromMonsterSortOrder (monsterSortOrder);
		// The box is copied into a new list, so the profile's own box is not reordered. In
		// evolution mode only monsters whose archetype names a next evolution are kept; in fusion
		// mode every monster is kept.
		sortedMonsterData = new List<MonsterData> (ProfileManager.GetInstance ().currentProfile.monsterBox).FindAll (delegate (MonsterData monsterData) {
			MonsterArchetype archetype = MonsterManager.GetInstance ().GetMonsterArchetypeFromID (monsterData.mID);
			return fusionType != FusionType.Evolution || ! string.IsNullOrEmpty (archetype.mNextEvolutionID);
		});
		sortedMonsterData.Sort (comparison);
		Profile profile = ProfileManager.GetInstance ().currentProfile;
		// Moves monsters that are in any deck to the front while keeping their sorted order. Each
		// hit is moved to index 0; j++ cancels the loop's j-- so the element that slid into index
		// j is checked next, and i++ stops the walk before the moved block. Example: A,B,C,D with
		// C and D in decks gives D,A,B,C, then C,D,A,B, and then j drops below i.
		for (int i = 0, j = sortedMonsterData.Count - 1; j >= i; j--) {
			MonsterData monsterData = sortedMonsterData [j];
			if (profile.IsMonsterInAnyDeck (monsterData.mUID)) {
				sortedMonsterData.RemoveAt (j);
				sortedMonsterData.Insert (0, monsterData);
				j ++;
				i ++;
			}
		}
	}
	
	///
	/// @brief	モンスター情報アイテム初期化処理
	/// @param	card	初期化するアイテム
	///
	protected override void DidCreateMonsterCard (MonsterCard card)
	{
		// Cards already in the fusion deck start selected. The base in slot 0 shows no number, and
		// a fusee shows its slot index.
		base.DidCreateMonsterCard (card);
		if (card != null) {
			MonsterCard deckCard = GetCurrentDeck ().GetCard (card.GetUID ());
			if (deckCard != null) {
				card.Select (true);
				if (deckCard.GetSlot ().GetIndex () == 0) {
					card.HideSelectedNumber ();
				} else {
					card.ShowSelectedNumber (deckCard.GetSlot ().GetIndex ());
				}
			} else {
				card.Deselect (true);
				card.HideSelectedNumber ();
			}
		}
	}
	
	///
	/// @brief	モンスター情報アイテム初期化処理 (強化合成／進化合成の素材用)
	/// @param	card	初期化するアイテム
	///
	protected override void DidCreateMaterialCard (MonsterCard card)
	{
		base.DidCreateMaterialCard (card);
		if (card != null) {
			MonsterCard deckCard = GetCurrentDeck ().GetCard (card.GetUID ());
			// A material is only shown as selected when it sits in a fusee slot (index 1 or more).
			if (deckCard != null && deckCard.GetSlot ().GetIndex () >= 1) {
				card.Select (true);
				card.ShowSelectedNumber (deckCard.GetSlot ().GetIndex ());
			} else {
				card.Deselect (true);
				card.HideSelectedNumber ();
			}
		}
	}
	
	public override void DidShowContents ()
	{
		// セット可能台座表示
		MonsterCard[] monsterCards = bookUI.GetComponentsInChildren<MonsterCard> (true);
		foreach (MonsterCard card in monsterCards) {
			card.SetSelectable ();
		}
		
		// 強化合成・進化合成ベースのステータスを表示
		int index = -1;
		// Counts the right shifts needed to empty STATE, which gives the index of its highest set
		// bit. If STATE were 8, i would go 8, 4, 2, 1 and index would end at 3.
		for (int i = STATE; i != 0; i >>= 1) {
			index++;
		}
		ShowCardStatus (LEVEL, index);
	}
	
	public override void ShowCardStatus (int keys = LEVEL | HEALTH | ATTACK | COST, int startIndex = -1)
	{
		Profile profile = ProfileManager.GetInstance ().currentProfile;
		// The keys argument is overwritten. In monster mode the shown stat follows the current
		// sort order, falling back to LEVEL for other orders; in material mode it stays LEVEL.
		keys = LEVEL;
		if (mbShowingMonsters) {
			switch (monsterSortOrders [currentMonsterSortOrderIndex]) {
			case MonsterSortOrder.Level:
				keys = LEVEL;
				break;
			case MonsterSortOrder.Health:
				keys = HEALTH;
				break;
			case MonsterSortOrder.Attack:
				keys = ATTACK;
				break;
			case MonsterSortOrder.Cost:
				keys = COST;
				break;
			default:
				break;
			}
		} else {
			MaterialSortOrder materialSortOrder = materialSortOrders [currentMaterialSortOrderIndex];
		}
		MonsterCard[] monsterCards = bookUI.GetComponentsInChildren<MonsterCard> (true);
		foreach (MonsterCard monsterCard in monsterCards) {
			// set state keys
			if (profile.IsMonsterInAnyDeck (monsterCard.GetMonsterUID ())) {
				monsterCard.SetStatusText ("セット中");
				monsterCard.ShowStatus (keys | STATE, startIndex);
			} else {
				monsterCard.SetStatusText (string.Empty);
				monsterCard.ShowStatus (keys, startIndex);
			}
		}
		
		MonsterDeck currentDeck = GetCurrentDeck ();
		if (currentDeck != null) {
			currentDeck.ShowCardStatus (keys, startIndex);
		}
	}
	
	///
	/// @brief	現在のデッキ情報取得
	/// @return	現在選択されているデッキ情報
	///
	protected override MonsterDeck GetCurrentDeck ()
	{
		// Every cast of navigationUI in this class assumes it is a MonsterManagementUIController;
		// any other type throws InvalidCastException.
		return ((MonsterManagementUIController)navigationUI).GetFusionDeck ();
	}
	
	///
	/// @brief	指定されたモンスター情報アイテムが現状デッキに設定可能かを返す
	/// @param	card	対象アイテム
	/// @param	cost	合成ベースのコスト合計
	/// @return	設定可能かどうかを返す
	///
	protected override CanEnableCardReason CanEnableCard (MonsterCard card, int cost = -1)
	{
		Profile profile = ProfileManager.GetInstance ().currentProfile;
		FusionDeck deck = (FusionDeck)GetCurrentDeck ();
		// Checks run in order and the first match wins. Monsters and materials never mix in the
		// deck: a monster is refused once any material is set, and a material is refused once any
		// monster is set.
		if (card.IsMonster ()) {
			if (deck.IsMonsterCardSet (card.GetMonsterUID ())) {
				if (deck.IsBaseCardSet (card.GetMonsterUID ())) {
					return CanEnableCardReason.AlreadySetAsFusionBase;
				}
				return CanEnableCardReason.AlreadySetAsFusee;
			}
			if (deck.IsMaterialCardSet ()) {
				return CanEnableCardReason.UnavailableToSetMonsterCard;
			}
			
			// With a base in slot 0, a new card would be a fusee and must not be in any deck or
			// marked as a favourite. Without a base, the card would become the base, and in
			// evolution mode it must be at its archetype's max level.
			if (deck.GetCardAtIndex (0) != null) {
				// ベース設定済み
				if (profile.IsMonsterInAnyDeck (card.GetMonsterUID ())) {
					return CanEnableCardReason.UnavailableToSet;
				}
				if (profile.IsFavoriteMonster (card.GetMonsterUID ())) {
					return CanEnableCardReason.Favorite;
				}
			} else {
				// ベース未設定
				MonsterData monsterData = card.GetMonsterData ();
				MonsterArchetype monsterArchetype = MonsterManager.GetInstance ().GetMonsterArchetypeFromID (monsterData.mID);
				if (fusionType == FusionType.Evolution && monsterData.mLevel < monsterArchetype.mMaxLevel) {
					return CanEnableCardReason.NotEnoughLevel;
				}
			}
		} else {
			if (deck.IsMaterialCardSet (card.GetMaterialUID ())) {
				return CanEnableCardReason.AlreadySetAsFusee;
			}
			if (deck.IsMonsterCardSet ()) {
				return CanEnableCardReason.UnavailableToSetMaterialCard;
			}
		}
		return CanEnableCardReason.AvailableToSet;
	}
	
	///
	/// @brief	モンスター情報アイテムが選択されたときの処理
	/// @param	sender	選択されたアイテム
	///
	protected override void MonsterCardDidSelect (MonsterCard sender)
	{
		MonsterCard targetCard = sender;
		FusionDeck deck = (FusionDeck)GetCurrentDeck ();
		MonsterSlot newSlot = null;
		// Takes the first empty slot in index order. Slot 0 accepts any monster, but later slots
		// skip a monster already in any deck, so such a monster gets a slot only while the base is
		// free.
		for (int i = 0; i < deck.GetSlotCount (); i ++) {
			MonsterSlot slot = deck.GetSlotAtIndex (i);
			if (slot.GetCard () == null) {
				if (i == 0 || ! ProfileManager.GetInstance ().currentProfile.IsMonsterInAnyDeck (targetCard.GetMonsterUID ())) {
					newSlot = slot;
					break;
				}
			}
		}
		if (newSlot != null) {
			// Deferred so it can run directly or from the dialog's "はい" button. It places the card
			// through the navigation UI, enables it, and shows a number only for fusee slots.
			Action didSelectDelegate = delegate () {
				((MonsterManagementUIController)navigationUI).SetCardForFusionDeck (targetCard, newSlot);
				EnableCard (targetCard.GetUID (), true);
				if (newSlot.GetIndex () >= 1) {
					targetCard.ShowSelectedNumber (newSlot.GetIndex ());
				}
				if (AudioManager.GetInstance () != null) {
					AudioManager.GetInstance ().PlaySE ("CardDragEnd");
				}
			};
			MonsterData monsterData = targetCard.GetMonsterData ();
			MonsterArchetype monsterArchetype = MonsterManager.GetInstance ().GetMonsterArchetypeFromID (monsterData.mID);
			// Only an enhancement base already at max level needs confirmation; "いいえ" deselects
			// the card and places nothing.
			if (fusionType == FusionType.Fusion && newSlot.GetIndex () == 0 && monsterData.mLevel >= monsterArchetype.mMaxLevel) {
				ABGAlertView.Show (string.Empty, "このモンスターのLVはMAXです。\nよろしいですか？", "いいえ", delegate () {
					if (AudioManager.GetInstance () != null) {
						AudioManager.GetInstance ().PlaySE ("MenuCancel");
					}
					targetCard.Deselect (true);
				}, "はい", delegate () {
					if (AudioManager.GetInstance () != null) {
						AudioManager.GetInstance ().PlaySE ("MenuConfirm");
					}
					didSelectDelegate ();
				});
			} else {
				didSelectDelegate ();
			}
		} else {
			// No acceptable slot was found, so the selection is undone.
			targetCard.Deselect (true);
		}
	}
	
	///
	/// @brief	モンスター情報アイテムがデッセレクトされたときの処理
	/// @param	sender	デッセレクトされたアイテム
	///
	protected override void MonsterCardDidDeselect (MonsterCard sender)
	{
		MonsterCard targetCard = sender;
		FusionDeck deck = (FusionDeck)GetCurrentDeck ();
		targetCard.HideSelectedNumber ();
		((MonsterManagementUIController)navigationUI).RemoveCardFromFusionDeck (deck.GetCard (targetCard.GetUID ()));
		if (AudioManager.GetInstance () != null) {
			AudioManager.GetInstance ().PlaySE ("MenuCancel");
		}
	}
}
