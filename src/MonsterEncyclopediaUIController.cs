/*
 * Shows the monster encyclopedia. Every archetype with a positive number is listed whether owned
 * or not, and ones missing from the profile's encyclopedia are drawn as unknown cards. Show first
 * requests library monsters and materials and copies them into the profile, then builds and
 * reveals the list. Start reads the chosen sort order from the profile and OnDestroy writes it
 * back, so it persists between visits. Cards respond only to long presses and horizontal swipes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class MonsterEncyclopediaUIController : MonsterNewBoxUIController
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
	/// Counts the listed archetypes found in the profile's encyclopedia; it is reset and recounted
	/// on each CreateSortedMonsterData call.
	/// </summary>
	private int numAcquiredMonster;

	private void Start()
	{
		Profile profile = ProfileManager.GetInstance().currentProfile;
		// If no entry matches the saved order, currentMonsterSortOrderIndex keeps whatever value
		// it already had.
		for(int i = 0; i < monsterSortOrders.Length; i++)
		{
			if(monsterSortOrders[i] == profile.encyclopediaMonsterSortOrder)
			{
				currentMonsterSortOrderIndex = i;
				break;
			}
		}
	}

	private void Update() { }

	private void OnDestroy()
	{
		Profile profile = ProfileManager.GetInstance().currentProfile;
		profile.encyclopediaMonsterSortOrder = monsterSortOrders[currentMonsterSortOrderIndex];
	}

	public override void Show(bool animated, Action didFinishDelegate = null)
	{
		QUABERENActionDelay.Action(0.0f).Play(() =>
		{
			navigationUI.SetTitle("モンスター図鑑");
			navigationUI.ShowTitle(animated);
			viewerUI.SetScrollRegion(this.scrollTopLeft, this.scrollBottomRight);
			viewerUI.SetScrollInset(this.scrollTopInset, this.scrollBottomInset);
			viewerUI.SetSortFilterUI(this.sortFilterUI);
			viewerUI.EnableTypeButton(false);

			// Called without didFinishDelegate; that delegate is invoked only after the library
			// request ends, on either the success or the failure path below.
			base.Show(animated);
			
			MonsterManager.GetInstance().ShowListMonsterLibraryRequest((libraryMonsters, libraryMaterials) =>
			{
				Profile profile = ProfileManager.GetInstance().currentProfile;
				PLLuaManager.GetInstance().RaiseEvent("OnEnterEncyclopediaView", new object[0]);

				// Profile entries are refreshed before SetUp, because CreateSortedMonsterData and
				// DidCreateMonsterCard read IsMonsterInEncyclopedia from them.
				foreach(var libraryMonster in libraryMonsters)
				{
					profile.UpdateMonsterEncyclopedia(libraryMonster.master_id, libraryMonster);
				}
				foreach(var libraryMaterial in libraryMaterials)
				{
					profile.UpdateMaterialEncyclopedia(libraryMaterial.master_id, libraryMaterial);
				}

				this.SetUp(MonsterBoxType.Monster);
				viewerUI.ShowContents(animated, () =>
				{
					// 15 is the combined status mask 1 | 2 | 4 | 8.
					ShowCardStatus(15, -1);
					if(didFinishDelegate != null)
					{
						didFinishDelegate();
					}
				});
			},
			() =>
			{
				// On the failure path no contents are built, but the caller's delegate still
				// fires.
				if(didFinishDelegate != null)
				{
					didFinishDelegate();
				}
			}, true);
		});
	}

	public override void Hide(bool animated, Action didFinishDelegate = null)
	{
		viewerUI.HideContents(animated, () =>
		{
			viewerUI.ClearContents();
			if(didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		});
		base.Hide(animated, didFinishDelegate);
	}

	public override void HideToOppositeSide(bool animated, Action didFinishDelegate = null)
	{
		// Hiding to the opposite side behaves exactly like Hide here.
		this.Hide(animated, didFinishDelegate);
	}

	protected override void CreateSortedMonsterData(MonsterSortOrder monsterSortOrder)
	{
		Profile profile = ProfileManager.GetInstance().currentProfile;
		numAcquiredMonster = 0;
		List<MonsterData> unsortedMonsterData = new List<MonsterData>();
		foreach(MonsterArchetype archetype in MonsterManager.GetInstance().mMonsterArchetypes.Values)
		{
			// Archetypes numbered zero or below are left out of the encyclopedia and out of
			// numAcquiredMonster.
			if(archetype.number <= 0) continue;

			MonsterData monsterData = new MonsterData(archetype.mID);
			if(profile.IsMonsterInEncyclopedia(archetype.mID))
			{
				string iso8601 = profile.monsterEncyclopedia[archetype.mID].created_at;
				// An empty created_at falls back to DateTime.Now instead of being parsed; unowned
				// entries keep the default mTimeReceived.
				monsterData.mTimeReceived = string.IsNullOrEmpty(iso8601) ? DateTime.Now : ApplicationManager.GetInstance().GetLocalDateTime(iso8601);
				numAcquiredMonster++;
			}

			unsortedMonsterData.Add(monsterData);	
		}

		Comparison<MonsterData> comparisonMethod = MonsterManager.ComparisonMethodFromMonsterSortOrder(monsterSortOrder);
		this.sortedMonsterData = new List<MonsterData>(unsortedMonsterData);
		this.sortedMonsterData.Sort(comparisonMethod);

		Debug.Log("countMonster=" + numAcquiredMonster);

		// Filtering uses the monster mask, while the filter button state below uses the mask that
		// matches mbShowingMonsters.
		FilterDialogUIContoller.MonsterFiltering(this.sortedMonsterData, this.monsterFilterBitMask);

		uint filterBitMask = this.mbShowingMonsters == MonsterBoxType.Monster ? this.monsterFilterBitMask : this.materialFilterBitMask;
		this.viewerUI.SetOnFilterButton(FilterDialogUIContoller.IsFiltering(this.mbShowingMonsters, filterBitMask));
	}

	protected override void DidCreateMonsterCard(MonsterCard card)
	{
		// Unknown cards still get highlighting and the press handlers; only the long press does
		// anything on this screen.
		if(card != null)
		{
			if(!ProfileManager.GetInstance().currentProfile.IsMonsterInEncyclopedia(card.GetMonsterID()))
			{
				card.SetIsUnknown();
			}
			card.SetHighlightable();
			card.didPressDelegate = MonsterCardDidPress;
			card.didPressLongDelegate = MonsterCardDidPressLong;
			var swipeDetector = card.GetComponent<GameUISwipeDetector>();
			if(swipeDetector != null)
			{
				swipeDetector.didDetectDelegate = (Vector2 delta) =>
				{
					// Cancels the card's pending interactions before paging.
					card.CancelInteractions();
					DidDetectSwipe(delta);
				};
			}
		}
	}

	public override void DidShowContents()
	{
		
	}

	/// <summary>
	/// No card is ever disabled in the encyclopedia.
	/// </summary>
	protected override CanEnableCardReason CanEnableCard(MonsterCard card, int cost = -1)
	{
		return CanEnableCardReason.AvailableToSet;
	}
	
	protected override void MonsterCardDidPress(MonsterCard sender) { }
	
	protected override void MonsterCardDidPressLong(MonsterCard sender)
	{
		if(AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f);
		}
		LobbyUIController.GetInstance().ShowMonsterCardInfo(sender, false, true, true, false, true);
	}

	private void DidDetectSwipe(Vector2 delta)
	{
		// Only swipes that are mostly horizontal change page. For example, delta (-40, 10) sends
		// DidPressNextPageButton, (40, 10) sends the previous-page message, and (5, 30) does
		// nothing.
		if(Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
		{
			if(delta.x < 0.0f)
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
