/*
 * Shows the player's owned monster cards as a browse-only list. Show sets the navigation title and
 * the viewer's scroll region, insets and sort/filter UI, then hands off to the base box
 * controller. CreateSortedMonsterData copies, sorts and filters the profile's monster box.
 * DidCreateMonsterCard then adds status, favorite and new flags to each card and wires its press,
 * long-press and swipe handlers. A tap does nothing, a long press opens card info, and a
 * horizontal swipe pages the viewer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MonsterCardListUIController : MonsterNewBoxUIController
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

	private void Start()
	{
	}

	private void Update()
	{
	}

	/// <summary>
	/// Raises the Lua enter event and configures the shared viewer each time the list is shown,
	/// then defers to base.Show with the caller's delegate.
	/// </summary>
	public override void Show(bool animated, Action didFinishDelegate = null)
	{
		navigationUI.SetTitle("所持カード");
		navigationUI.ShowTitle(animated);
		PLLuaManager.GetInstance().RaiseEvent("OnEnterCardListView");
		viewerUI.SetScrollRegion(scrollTopLeft, scrollBottomRight);
		viewerUI.SetScrollInset(scrollTopInset, scrollBottomInset);
		viewerUI.SetSortFilterUI(sortFilterUI);
		viewerUI.EnableTypeButton(true);
		base.Show(animated, didFinishDelegate);
	}

	public override void Hide(bool animated, Action didFinishDelegate = null)
	{
		base.Hide(animated, didFinishDelegate);
	}

	public override void HideToOppositeSide(bool animated, Action didFinishDelegate = null)
	{
		Hide(animated, didFinishDelegate);
	}

	/// <summary>
	/// Hidden means only that this GameObject is not active itself; parent activity is not checked.
	/// </summary>
	public override bool IsHidden()
	{
		return !base.gameObject.activeSelf;
	}

	public override void SetUp(MonsterBoxType type)
	{
		base.SetUp(type);
	}

	protected override void CreateSortedMonsterData(MonsterSortOrder monsterSortOrder)
	{
		Comparison<MonsterData> comparison = MonsterManager.ComparisonMethodFromMonsterSortOrder(monsterSortOrder);
		// Sorting works on a new list, so the profile's own monsterBox order is left as it is.
		base.sortedMonsterData = new List<MonsterData>(ProfileManager.GetInstance().currentProfile.monsterBox);
		base.sortedMonsterData.Sort(comparison);
		FilterDialogUIContoller.MonsterFiltering(base.sortedMonsterData, base.monsterFilterBitMask);
		// A nonzero mbShowingMonsters selects the material mask, and zero selects the monster
		// mask; the choice only decides how the filter button is shown.
		uint filter_flag = ((base.mbShowingMonsters != 0) ? base.materialFilterBitMask : base.monsterFilterBitMask);
		viewerUI.SetOnFilterButton(FilterDialogUIContoller.IsFiltering(base.mbShowingMonsters, filter_flag));
	}

	protected override void DidCreateMonsterCard(MonsterCard card)
	{
		Profile currentProfile = ProfileManager.GetInstance().currentProfile;
		if (!(card == null))
		{
			card.CreateStatusIndicator();
			card.SetStatus(card.GetMonsterData());
			card.ShowStatus(GetCurrentStatusIndicatorKeys(15));
			card.SetHighlightable();
			card.didPressDelegate = MonsterCardDidPress;
			card.didPressLongDelegate = MonsterCardDidPressLong;
			card.SetIsFavorite(currentProfile.IsFavoriteMonster(card.GetMonsterUID()));
			card.SetIsNew(currentProfile.IsMonsterNew(card.GetMonsterUID()));
			GameUISwipeDetector component = card.GetComponent<GameUISwipeDetector>();
			if (component != null)
			{
				// The card's interactions are cancelled before paging, so a swipe does not also
				// act on the card.
				component.didDetectDelegate = delegate(Vector2 delta)
				{
					card.CancelInteractions();
					DidDetectSwipe(delta);
				};
			}
		}
	}

	public override void DidShowContents()
	{
		ShowCardStatus(15);
	}

	/// <summary>
	/// Every card is reported as settable, whatever the cost.
	/// </summary>
	protected override CanEnableCardReason CanEnableCard(MonsterCard card, int cost = -1)
	{
		return CanEnableCardReason.AvailableToSet;
	}

	protected override void MonsterCardDidPress(MonsterCard sender)
	{
	}

	protected override void MonsterCardDidPressLong(MonsterCard sender)
	{
		if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		// The favorite callback reaches the navigation UI only when its runtime type is exactly
		// MonsterNewTabUIController, so a subclass fails this check.
		LobbyUIController.GetInstance().ShowMonsterCardInfo(sender, true, true, true, true, true, delegate
		{
		}, delegate(bool isFavorite)
		{
			if (navigationUI != null && navigationUI.GetType() == typeof(MonsterNewTabUIController))
			{
				((MonsterNewTabUIController)navigationUI).UpdateMonsterFavorites(sender.GetMonsterUID(), isFavorite);
			}
		});
	}

	private void DidDetectSwipe(Vector2 delta)
	{
		// Only mostly horizontal swipes page: (-40, 10) goes to the next page, (30, 5) to the
		// previous, and (10, 40) or an equal tie does nothing.
		if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
		{
			if (delta.x < 0f)
			{
				viewerUI.gameObject.SendMessage("DidPressNextPageButton");
			}
			else
			{
				viewerUI.gameObject.SendMessage("DidPressPrevPageButton");
			}
		}
	}
}
