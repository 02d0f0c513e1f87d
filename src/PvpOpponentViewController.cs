/*
 * Builds and shows the PvP opponent list as a scrolling column of list items, with two tabs
 * (player opponents and NPCs) whose selection is stored in the current profile. Show fetches both
 * lists one after the other, restores the saved tab and sets the NPC badge count. It then runs
 * SetUp on the active tab's list before animating in. SetUp empties the grid, sorts and creates
 * the items, and calls Layout, which sizes the frame, background and scroll collider from the
 * grid's child count. A pressed item is looked up in foundOppList by its index and stored on the
 * lobby as the selected opponent.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PvpOpponentViewController : GameUIScrollViewController
{
	[SerializeField]
	private GameUINavigationController navigationUI;

	/// <summary>
	/// Invoked after a list item is pressed, once the selected opponent has been stored (when the
	/// item's index is valid).
	/// </summary>
	public Action didPressOpponentButtonDelegate;

	[SerializeField]
	private GameUIController content;

	/// <summary>
	/// Thickness of the frame border; Layout adds it twice to the collider height and subtracts it
	/// twice from the frame height to get the background height.
	/// </summary>
	[SerializeField]
	private float frameBorderWidth = 36f;

	[SerializeField]
	private GameObject frame;

	[SerializeField]
	private GameObject background;

	[SerializeField]
	private float backgroundTopMargin;

	[SerializeField]
	private float backgroundBottomMargin;

	[SerializeField]
	private UIGrid contentsGrid;

	[SerializeField]
	private GameObject listItemPrefab;

	[SerializeField]
	private GameObject npcListItemPrefab;

	[SerializeField]
	private GameObject rankingBattleButtonContainer;

	[SerializeField]
	private GameObject rivalBattleButtonContainer;

	/// <summary>
	/// Applied to the button of the tab that is not current; the current tab's button stays at
	/// Vector3.one.
	/// </summary>
	[SerializeField]
	private Vector3 inactiveButtonScale = new Vector3(0.85f, 0.85f, 1f);

	[SerializeField]
	private BadgeUIController npcCountBadge;

	/// <summary>
	/// Opponents in the order their items were created, so the index each item gets from SetData
	/// maps straight back to its entry here.
	/// </summary>
	private List<PvpOpponentJSON> foundOppList = new List<PvpOpponentJSON>();
	/// <summary>
	/// Set by Hide and cleared by HideToOppositeSide; Show passes its inverse as the second
	/// argument of both GetOpponentList calls.
	/// </summary>
	private bool clearsCache = true;

	/// <summary>
	/// The tab choice lives in profile preferences: tab index 1 means the NPC tab, and any other
	/// stored value reads as the player tab.
	/// </summary>
	private bool isNpc
	{
		get
		{
			return ProfileManager.GetInstance().currentProfile.preferences.pvpActiveOpponentTabIndex == 1;
		}
		set
		{
			ProfileManager.GetInstance().currentProfile.preferences.pvpActiveOpponentTabIndex = (value ? 1 : 0);
		}
	}

	private void Start()
	{
	}

	private void Update()
	{
	}

	public void Init()
	{
		InitializeClipArea();

		Layout();
	}

	protected override void Layout()
	{
		// コンテンツが収まる高さ
		float contentsMaxHeight = Mathf.Abs(contentsGrid.cellHeight) * contentsGrid.transform.childCount;
		// Example: cellHeight -120 and five items need 600 for the contents. With collider and
		// background margins at 0 and the default 36 border, colliderHeight is 36 + 600 + 36 =
		// 672, which gives a frame of 672 and a background of 600.
		float colliderHeight = colliderTopMargin + frameBorderWidth + backgroundTopMargin + contentsMaxHeight + backgroundBottomMargin + frameBorderWidth + colliderBottomMargin;
		// 初利用時のキャンバスサイズの問題回避
		colliderHeight = Mathf.Max(colliderHeight, scrollView.clipRange.w);

		// コライダー・フレームの高さ
		float frameHeight = colliderHeight - colliderTopMargin - colliderBottomMargin;

		// 背景の高さ
		float backgroundHeight = frameHeight - (frameBorderWidth * 2f);

		frame.transform.localScale = new Vector3(frame.transform.localScale.x, frameHeight, frame.transform.localScale.z);
		background.transform.localScale = new Vector3(background.transform.localScale.x, backgroundHeight, background.transform.localScale.z);


		// コライダーレイアウト
		scrollCollider.center = new Vector2(0f, -colliderHeight / 2f);
		// With the center at minus half the height, this keeps the collider's top edge at local y
		// 0 and extends it downward over the whole list.
		scrollCollider.size = new Vector2(scrollCollider.size.x, colliderHeight);

		base.Layout();
	}

	public void SetUp(PvpOpponentJSON[] opponentList, Action didFinishDelegate = null)
	{
		// Everything is torn down first, so SetUp with null leaves an empty list but still runs
		// Layout and the completion callback.
		foundOppList.Clear();
		ClearContents();
		ResetScroll();

		if (opponentList != null)
		{
			// Sorts the caller's array in place by rank_tmp, lowest first. Opponents without a
			// daily ranking get int.MaxValue and so come after ranked ones.
			Array.Sort(opponentList, (PvpOpponentJSON _1, PvpOpponentJSON _2) => {
				int lhsRank = _1.pvp.dailyranking != null ? _1.pvp.dailyranking.rank_tmp : int.MaxValue;
				int rhsRank = _2.pvp.dailyranking != null ? _2.pvp.dailyranking.rank_tmp : int.MaxValue;
				return lhsRank - rhsRank;
			});

			// The prefab is chosen once per call from the stored tab, so every item in one list
			// uses the same prefab.
			GameObject prefab = isNpc ? npcListItemPrefab : listItemPrefab;

			for (int i = 0; i < opponentList.Length; i++)
			{
				var listItemObject = Instantiate(prefab) as GameObject;
				// foundOppList.Count + 1 equals i + 1 here, so the names run BotButton_1,
				// BotButton_2 and so on.
				listItemObject.name = string.Format("BotButton_{0}", foundOppList.Count + 1);
				listItemObject.transform.parent = contentsGrid.transform;
				listItemObject.transform.localScale = Vector3.one;
				listItemObject.transform.localPosition = Vector3.zero;

				UIPanel listItemPanel = listItemObject.GetComponent<UIPanel>();
				if (listItemPanel != null)
				{
					UnityEngine.Object.Destroy(listItemPanel);
				}

				OpponentListItem opponentListItem = listItemObject.GetComponent<OpponentListItem>();
				if (opponentListItem != null)
				{
					// Index i is the position this opponent takes in foundOppList below, which
					// DidPressListItem depends on.
					opponentListItem.SetData(i, opponentList[i], true);
					opponentListItem.didPressDelegate = delegate(OpponentListItem sender)
					{
						DidPressListItem(sender);
					};
				}

				foundOppList.Add(opponentList[i]);
			}
		}

		// Asks the grid to rearrange its new children; Layout then sizes everything from the
		// grid's current child count.
		contentsGrid.repositionNow = true;
		Layout();

		// The completion is handed to ABGActionDelay with zero delay instead of being invoked
		// inline.
		ABGActionDelay.Action(0f).Play(didFinishDelegate);
	}

	public void ClearContents()
	{
		// Children are collected first because the grid's transform is enumerated here and then
		// changed.
		var clearingTargetList = new List<GameObject>();
		foreach (Transform child in contentsGrid.transform)
		{
			clearingTargetList.Add(child.gameObject);
		}

		// Detaching empties the grid at once, so the child count that Layout reads drops to zero.
		contentsGrid.transform.DetachChildren();

		foreach (var target in clearingTargetList )
		{
			UnityEngine.Object.DestroyImmediate(target);
		}
	}

	public override void Show(bool animated, Action didFinishDelegate = null)
	{
        base.gameObject.SetActive(true);
        
        navigationUI.SetTitle("対戦相手選択");
		navigationUI.ShowTitle(animated);

		// Player opponents are fetched first, then NPCs inside that callback. If either request
		// fails, only didFinishDelegate runs and the list is not set up.
		PvpManager.GetInstance().GetOpponentList(false, !clearsCache, delegate(PvpOpponentJSON[] opponents) {
			PvpManager.GetInstance().GetOpponentList(true, !clearsCache, delegate(PvpOpponentJSON[] npcs) {
				// Re-applies the saved tab to the header and tab buttons without triggering a
				// reload.
				SetIsNpc(isNpc, false);
				npcCountBadge.SetValue(npcs != null ? npcs.Length : 0);

				PvpOpponentJSON[] activeOpponents = isNpc ? npcs : opponents;
				
				// 各種ドキュメント用Luaイベント
				PLLuaManager.GetInstance().RaiseEvent("OnEnterViewPvPRivalList");
				
				
				// An empty or missing list shows an alert but does not stop setup; the view still
				// opens with no items.
				if ( activeOpponents == null || activeOpponents.Length < 1 ) {
					ABGAlertView.Show(string.Empty, "選択可能な対戦相手がいません。", "OK", () => {
						if (AudioManager.GetInstance())
						{
							AudioManager.GetInstance().PlaySE("MenuConfirm");
						}
					});
				}
				
				// Once the items exist, content is shown without animation, then the base show
				// animation runs, and finally the caller's callback.
				SetUp(activeOpponents, delegate {
					content.Show(false);
					
					base.Show(animated, delegate
					{
						if (didFinishDelegate != null)
						{
							didFinishDelegate();
						}
					});
				});
			}, () =>
			{
				if (didFinishDelegate != null)
				{
					didFinishDelegate();
				}
			});
		}, () =>
		{
			if (didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		});
	}

	public void Reflesh(bool animated = true)
	{
		// Reloads only the current tab: content is hidden, the list is fetched with false as the
		// second argument, and content is shown again. If the fetch fails, content reappears with
		// the old items.
		content.Hide(animated, delegate {
			PvpManager.GetInstance().GetOpponentList(isNpc, false, delegate(PvpOpponentJSON[] opponents) {
				SetUp(opponents, delegate {
					content.Show(true);
				});
			}, () => {
				content.Show(true);
			});
		});
	}

	public override void Hide(bool animated, Action didFinishDelegate = null)
	{
		// A normal hide marks the cache for clearing, so the next Show passes false as
		// GetOpponentList's second argument.
		clearsCache = true;
		base.Hide(animated, delegate
		{
			base.gameObject.SetActive(false);
			
			if (didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		});
	}

	public override void HideToOppositeSide(bool animated, Action didFinishDelegate = null)
	{
		// Hiding to the opposite side sets clearsCache to false, so the next Show passes true
		// instead.
		clearsCache = false;
		base.HideToOppositeSide(animated, delegate
		{
			base.gameObject.SetActive(false);

			if (didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		});
	}

	private void DidPressListItem(OpponentListItem sender)
	{
		// The index is checked against foundOppList's bounds. The press delegate still fires when
		// the index is out of range, and the previous selection is left unchanged.
		if (sender.Index >= 0 && sender.Index <= foundOppList.Count-1)
		{
			LobbyUIController.GetInstance().mLabyrinthTabGroup.selectedPvpOpponent = foundOppList[sender.Index];
		}

		if (didPressOpponentButtonDelegate != null)
		{
			didPressOpponentButtonDelegate();
		}
	}
	
	void DidPressRefleshButton()
	{
		if (AudioManager.GetInstance())
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		
		Reflesh();
	}
	
	private void SetIsNpc(bool isNpc, bool refreshes = false)
	{
		// Writes the preference and saves the profile right away, before the header and buttons
		// are updated.
		this.isNpc = isNpc;
		ProfileManager.GetInstance().Save();

		((PvpViewController)(object)navigationUI).UpdateHeaderBG(isNpc);

		// The current tab's button stays full size with its collider off. The other tab's button
		// shrinks to inactiveButtonScale and is the only one that can be pressed; with isNpc true,
		// the ranking button is shrunk and clickable.
		rankingBattleButtonContainer.transform.localScale = isNpc ? inactiveButtonScale : Vector3.one;
		rankingBattleButtonContainer.GetComponentInChildren<GameUIButton>().collider.enabled = isNpc;

		rivalBattleButtonContainer.transform.localScale = isNpc == false ? inactiveButtonScale : Vector3.one;
		rivalBattleButtonContainer.GetComponentInChildren<GameUIButton>().collider.enabled = isNpc == false;

		// Show passes false here because it builds the list itself; the tab buttons pass true to
		// load the new tab through Reflesh.
		if (refreshes)
		{
			Reflesh();
		}
	}

	private void DidPressRankingBattleButton() 
	{
		if (AudioManager.GetInstance())
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		
		SetIsNpc(false, true);
	}

	private void DidPressRivalBattleButton() 
	{
		if (AudioManager.GetInstance())
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		
		SetIsNpc(true, true);
	}
}
