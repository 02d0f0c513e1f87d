/*
 * Shows a raid result panel: the boss card, one reward item tallied across killed, attend and MVP
 * rewards with counters that count up in sequence, an optional clear reward, and a paged attendee
 * list ranked by total damage. SetUp must run before Show, since it fills every label, rebuilds
 * the icons and list, and seeds the counters that Show's finish callback starts animating.
 * StartRewardCountIncreasing chains itself through the indicators' finish callbacks,
 * SkipRewardCountIncreasingIfNecessary breaks that chain, and LateUpdate keeps the total in step
 * meanwhile. Pressing accept skips the count-up, optionally shows the clear reward dialog, then
 * hides the panel and calls didCloseDelegate.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using FiveRocksUnity;

public class RaidResultUIController : GameUIScrollViewController
{
	[SerializeField]
	private GameObject overlay;
	[SerializeField]
	private GameUIController content;
	[SerializeField]
	private MonsterCard monsterCardPrefab;
	[SerializeField]
	private UISysFontLabel bossNameLabel;
	[SerializeField]
	private UISysFontLabel bossLevelLabel;
	[SerializeField]
	private GameObject bossIconPivot;
	[SerializeField]
	private UISysFontLabel rewardNameLabel;
	[SerializeField]
	private GameUIDigitIndicatorController totalRewardCountIndicator;
	[SerializeField]
	private RewardContainer rewardIconPrefab;
	[SerializeField]
	private GameObject rewardIconPivot;
	[SerializeField]
	private UISysFontLabel rewardIconNameLabel;
	[SerializeField]
	private GameUIDigitIndicatorController killedRewardCountIndicator;
	[SerializeField]
	private GameUIDigitIndicatorController attendRewardCountIndicator;
	[SerializeField]
	private GameUIDigitIndicatorController mvpRewardCountIndicator;
	/// <summary>
	/// Number of attendee rows per page; ShowPageAtIndex uses it to split listItems into pages.
	/// </summary>
	[SerializeField]
	private int countPerPage = 5;
	[SerializeField]
	private UIGrid contentsGrid;
	[SerializeField]
	private RaidAttendeeListItem listItemPrefab;
	[SerializeField]
	private GameUIButton prevPageButton;
	[SerializeField]
	private GameUIButton nextPageButton;
	/// <summary>
	/// Seconds each counter takes to count up, passed to StartProgress.
	/// </summary>
	[SerializeField]
	private float increaseDuration = 1f;
	/// <summary>
	/// Name of the looping sound played while a counter runs; the same name is used to stop it.
	/// </summary>
	[SerializeField]
	private string increaseSoundEffect = "UICountUp";
	[SerializeField]
	private GameObject clearRewardContainer;
	[SerializeField]
	private UISysFontLabel defeatedCountLabel;
	[SerializeField]
	private UISysFontLabel clearRewardNameLabel;
	[SerializeField]
	private GameObject clearRewardIconPivot;
	[SerializeField]
	private GameUIButton acceptButton;
	[SerializeField]
	private UISysFontLabel acceptButtonLabel;
	/// <summary>
	/// Positions for the accept button: index 0 is used when a clear reward exists and index 1
	/// otherwise, so at least two entries are needed.
	/// </summary>
	[SerializeField]
	private GameObject[] acceptButtonPivots;

	/// <summary>
	/// Passed to Hide when the accept button is pressed, so it runs once the panel has hidden.
	/// </summary>
	public Action didCloseDelegate;

	/// <summary>
	/// Current overlay fade; Show and Hide stop it before starting another so two fades never run
	/// on the overlay at once.
	/// </summary>
	private ABGAction showingAnimation;

	/// <summary>
	/// Target counts for the three counters, set by SetUp from the shared inventory ID.
	/// </summary>
	private int killedRewardCount;
	private int attendRewardCount;
	private int mvpRewardCount;

	/// <summary>
	/// Kept from SetUp so the accept handler can build the clear reward dialog text.
	/// </summary>
	private ReceivedRaidResultJSON receivedRaidResult;
	private ContentJSON clearRewardContent;

	/// <summary>
	/// Pending delayed start of the next counter; stopped before a new one is scheduled and when
	/// the count-up is skipped.
	/// </summary>
	private ABGAction startingRewardCountIncreasingAnimation;
	private int currentPageIndex;
	/// <summary>
	/// Attendee rows in damage order; paging toggles their active state instead of rebuilding them.
	/// </summary>
	private List<RaidAttendeeListItem> listItems = new List<RaidAttendeeListItem>();

	private void Start()
	{
	}

	private void Update()
	{
	}

	private void LateUpdate()
	{
		// The total is the sum of the three counters' current values, so it is recomputed every
		// frame while any of them runs.
		if (killedRewardCountIndicator.IsInProgress() || attendRewardCountIndicator.IsInProgress() || mvpRewardCountIndicator.IsInProgress()) {
			// インジケータの更新を完了できていないことがあるため、常に更新をするようにする。
			UpdateTotalRewardCountIndicator();
		}
	}

	public void Init()
	{
		// The true argument also reaches inactive children, so layouts under hidden parts are
		// initialized too.
		foreach (GameUILayout layout in GetComponentsInChildren<GameUILayout>(true)) {
			layout.Initialize();
		}

		// Starts hidden without animation: overlay nearly transparent and the object deactivated.
		Hide(false, null);
	}

	/// <summary>
	/// Sizes the scroll collider to the active rows only, because GetComponentsInChildren with
	/// false skips rows that ShowPageAtIndex deactivated. Example: cell height 80, five visible
	/// rows and margins of 10 and 10 give 420, raised to the clip height if that is larger.
	/// </summary>
	protected override void Layout()
	{
		// リストの総高さ
		float contentHeight = Mathf.Abs(contentsGrid.cellHeight) * contentsGrid.transform.GetComponentsInChildren<RaidAttendeeListItem>(false).Length;
		// コライダの高さ。上下にマージンをつける
		float colliderHeight = Mathf.Max(contentHeight + colliderTopMargin + colliderBottomMargin, scrollView.clipRange.w);
		// The collider stays centered on the grid origin rather than extending downward.
		scrollCollider.center = new Vector2(0f, 0f);
		scrollCollider.size = new Vector2(scrollCollider.size.x, colliderHeight);

		base.Layout();
	}

	/// <summary>
	/// Children are collected first because destroying them while iterating the transform would
	/// change what is being iterated; detaching and destroying immediately means a Layout in the
	/// same frame no longer counts them.
	/// </summary>
	public void ClearContents()
	{
		List<GameObject> objectsToDestroy = new List<GameObject>();
		foreach (Transform item in contentsGrid.transform) {
			objectsToDestroy.Add(item.gameObject);
		}

		contentsGrid.transform.DetachChildren();
		foreach (GameObject itemToDestroy in objectsToDestroy) {
			GameObject.DestroyImmediate(itemToDestroy);
		}

		listItems.Clear();
	}

	/// <summary>
	/// Returns the first non-empty master_id, checking attend, clear, killed and mvp in that order
	/// and skipping null contents or inventory arrays; null when none has one. That ID picks the
	/// single item shown and counted.
	/// </summary>
	private string FindInventoryIDInReceivedRaidResultRewards(ReceivedRaidResultRewardsJSON receivedRaidResultRewards)
	{
		ContentJSON[] contents = {
			receivedRaidResultRewards.attend,
			receivedRaidResultRewards.clear,
			receivedRaidResultRewards.killed,
			receivedRaidResultRewards.mvp
		};
		foreach (ContentJSON content in contents) {
			if (content == null || content.inventories == null) {
				continue;
			}
			foreach (InventoryJSON inventory in content.inventories) {
				if (!string.IsNullOrEmpty(inventory.master_id)) {
					return inventory.master_id;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Sums count over entries whose master_id equals inventoryID; null content or inventories give
	/// 0. Example: killed with (A,3), (B,2), (A,1) yields 4 for A. With a null ID only entries
	/// whose master_id is null match.
	/// </summary>
	private int CountInventoriesInContent(string inventoryID, ContentJSON content)
	{
		int result = 0;
		if (content != null && content.inventories != null) {
			foreach (InventoryJSON inventory in content.inventories) {
				if (inventory.master_id == inventoryID) {
					result += inventory.count;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Fills the whole panel for one result; receivedRaidResult.rewards is dereferenced, so it must
	/// not be null, and the boss archetype must exist for the name label.
	/// </summary>
	public void SetUp(ReceivedRaidResultJSON receivedRaidResult)
	{
		this.receivedRaidResult = receivedRaidResult;

		Raid raid = new Raid(receivedRaidResult.raid);

		MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(raid.boss.master_id);
		// Destroy is deferred to the end of the frame, so the old card lingers briefly beside the
		// new one.
		foreach (Transform item in bossIconPivot.transform) {
			Destroy(item.gameObject);
		}
		// The new card keeps the prefab's scale and sits at the pivot's origin.
		MonsterCard monsterCard = Instantiate(monsterCardPrefab) as MonsterCard;
		monsterCard.transform.parent = bossIconPivot.transform;
		monsterCard.transform.localScale = monsterCardPrefab.transform.localScale;
		monsterCard.transform.localPosition = Vector3.zero;

		MonsterData monsterData = new MonsterData(raid.boss.master_id);
		monsterCard.SetMonsterData(monsterData, null);
		monsterCard.EnableRarityIcon(false);

		bossNameLabel.Text = archetype.mName;
		bossLevelLabel.Text = string.Format("{0}", raid.boss.level);

		string inventoryID = FindInventoryIDInReceivedRaidResultRewards(receivedRaidResult.rewards);
		// No ID or no master entry leaves both reward name labels empty and the icon without
		// setup.
		InventoryMasterJSON inventory = inventoryID != null ? InventoryManager.GetInstance().GetInventoryMasterWithID(inventoryID) : null;
		if (inventory != null) {
			rewardNameLabel.Text = string.Format("【{0}】", inventory.name);
			rewardIconNameLabel.Text = inventory.name;
		} else {
			rewardNameLabel.Text = string.Empty;
			rewardIconNameLabel.Text = string.Empty;
		}

		foreach (Transform item in rewardIconPivot.transform) {
			Destroy(item.gameObject);
		}
		RewardContainer rewardIcon = Instantiate(rewardIconPrefab) as RewardContainer;
		rewardIcon.transform.parent = rewardIconPivot.transform;
		rewardIcon.transform.localScale = rewardIconPrefab.transform.localScale;
		rewardIcon.transform.localPosition = rewardIconPrefab.transform.localPosition;
		if (inventory != null) {
			rewardIcon.SetUp(inventory.icon, RewardContainer.IconType.Normal);
		}

		// Each counter is seeded with 0 and its count; the count-up started by Show then raises
		// it.
		killedRewardCount = CountInventoriesInContent(inventoryID, receivedRaidResult.rewards.killed);
		killedRewardCountIndicator.SetValue(0f, (float)killedRewardCount);

		attendRewardCount = CountInventoriesInContent(inventoryID, receivedRaidResult.rewards.attend);
		attendRewardCountIndicator.SetValue(0f, (float)attendRewardCount);

		mvpRewardCount = CountInventoriesInContent(inventoryID, receivedRaidResult.rewards.mvp);
		mvpRewardCountIndicator.SetValue(0f, (float)mvpRewardCount);

		// The total starts at 0 and follows the counters through UpdateTotalRewardCountIndicator.
		totalRewardCountIndicator.SetValue(0f);

		// A clear reward shows its block and puts the accept button at pivot 0 with the receive
		// label; without one the block is hidden and the button sits at pivot 1 labeled OK.
		// clearRewardContent is also what DidPressAcceptButton checks.
		if (receivedRaidResult.rewards.clear != null) {
			clearRewardContent = receivedRaidResult.rewards.clear;
			clearRewardContainer.SetActive(true);
			
			defeatedCountLabel.Text = string.Format("{0}体討伐報酬獲得！", receivedRaidResult.raid_level);

			clearRewardNameLabel.Text = Content.GetContentName(clearRewardContent);

			foreach (Transform item in clearRewardIconPivot.transform) {
				Destroy(item.gameObject);
			}
			RewardContainer clearRewardIcon = Instantiate(rewardIconPrefab) as RewardContainer;
			clearRewardIcon.transform.parent = clearRewardIconPivot.transform;
			clearRewardIcon.transform.localScale = rewardIconPrefab.transform.localScale;
			clearRewardIcon.transform.localPosition = rewardIconPrefab.transform.localPosition;
			clearRewardIcon.SetUp(clearRewardContent, false, false);

			acceptButton.transform.localPosition = acceptButtonPivots[0].transform.localPosition;
			acceptButtonLabel.Text = "受け取る";
		} else {
			clearRewardContent = null;
			clearRewardContainer.SetActive(false);

			acceptButton.transform.localPosition = acceptButtonPivots[1].transform.localPosition;
			acceptButtonLabel.Text = "OK";
		}

		// Old rows are removed before the new list is built, and the scroll is reset.
		ClearContents();

		ResetScroll();

		// Histories are grouped by user id: damage is summed and the first nickname seen is kept.
		// Entries missing the player, user or inner user are skipped. Example: (p1,100), (p2,50),
		// (p1,30) gives p1 130 and p2 50.
		Dictionary<string, string> attendeeNameForID = new Dictionary<string, string>();
		Dictionary<string, int> damageForAttendeeID = new Dictionary<string, int>();
		if (raid != null && raid.histories != null) {
			foreach (RaidHistory history in raid.histories) {
				if (history.player == null || history.player.user == null || history.player.user.user == null) {
					continue;
				}
				string playerID = history.player.user.user.id;
				if (damageForAttendeeID.ContainsKey(playerID)) {
					damageForAttendeeID[playerID] += history.damage;
				} else {
					attendeeNameForID.Add(playerID, history.player.user.user.nickname);
					damageForAttendeeID.Add(playerID, history.damage);  
				}
			}
		}

		List<KeyValuePair<string, int>> damageForAttendeeIDList = new List<KeyValuePair<string, int>>(damageForAttendeeID);
		// Sorts by damage, highest first; List.Sort is not stable, so equal damage may come out in
		// any order.
		damageForAttendeeIDList.Sort ((item1, item2) => {
			return item2.Value - item1.Value;
		});
		foreach (KeyValuePair<string, int> pair in damageForAttendeeIDList) {
			string playerID = pair.Key;
			if (!attendeeNameForID.ContainsKey(playerID) || !damageForAttendeeID.ContainsKey(playerID)) {
				continue;
			}

			// Each row takes the prefab's scale and position under the grid, which repositions the
			// rows later.
			RaidAttendeeListItem listItem = Instantiate(listItemPrefab) as RaidAttendeeListItem;
			listItem.transform.parent = contentsGrid.transform;
			listItem.transform.localScale = listItemPrefab.transform.localScale;
			listItem.transform.localPosition = listItemPrefab.transform.localPosition;
			ABGActionDelay.Action(0f).Play(() => {
				});

			listItem.SetUp(attendeeNameForID[playerID], damageForAttendeeID[playerID]);
			listItems.Add(listItem);
		}

		// Opens on the first page, which also sets row visibility, page buttons and layout.
		ShowPageAtIndex(0);
		contentsGrid.repositionNow = true;
		Layout();
	}

	/// <summary>
	/// The object is activated before any animation, since an inactive object runs none. Animated,
	/// the overlay fades to full alpha over 0.3 s and the count-up starts 0.1 s after the content
	/// finishes showing; instant, no count-up is started and any running one is skipped.
	/// </summary>
	public override void Show(bool animated = true, Action didFinishDelegate = null)
	{
		if (showingAnimation != null) {
			showingAnimation.Stop();
		}

		gameObject.SetActive(true);

		if (animated) {
			float duration = 0.3f;
			showingAnimation = ABGActionNGUITweenColorAlpha.ActionTo(overlay, duration, 1f).Play();
			content.Show(true, delegate {
				StartRewardCountIncreasing(0.1f);
				if (didFinishDelegate != null) {
					didFinishDelegate();
				}
			});
		} else {
			GameUIUtility.SetAlpha(overlay, 1f);
			content.Show(false, delegate {
				SkipRewardCountIncreasingIfNecessary();
				if (didFinishDelegate != null) {
					didFinishDelegate();
				}
			});
		}
	}

	public override void Hide(bool animated, Action didFinishDelegate = null)
	{
		if (showingAnimation != null) {
			showingAnimation.Stop();
		}

		if (animated) {
			float duration = 0.3f;
			// The overlay fades to 0.001 rather than 0; the object is deactivated only after the
			// content hide completes.
			showingAnimation = ABGActionNGUITweenColorAlpha.ActionTo(overlay, duration, 0.001f).Play();
			content.Hide(true, delegate {
				gameObject.SetActive(false);
				if (didFinishDelegate != null) {
					didFinishDelegate();
				}
			});
		} else {
			GameUIUtility.SetAlpha(overlay, 0.001f);
			content.Hide(false, didFinishDelegate);
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Visibility follows the content controller, not the overlay or the active state.
	/// </summary>
	public override bool IsHidden()
	{
		return content.IsHidden();
	}

	/// <summary>
	/// Runs the counters one at a time in the order killed, attend, mvp. It picks the first with a
	/// positive target, a current value below it and no run in progress, waits delay, then starts
	/// it with the loop sound. Its finish callback stops the sound, pins the final value, updates
	/// the total and calls this again for the next. Example: killed 3, attend 0, mvp 2 animates
	/// killed, passes over attend, animates mvp, then ends in the last branch.
	/// </summary>
	private void StartRewardCountIncreasing(float delay = 0f)
	{
		// Only one delayed start may be pending; a new call cancels the previous one.
		if (startingRewardCountIncreasingAnimation != null) {
			startingRewardCountIncreasingAnimation.Stop();
		}

		if (killedRewardCount > 0 && killedRewardCountIndicator.GetCurrentValue() < killedRewardCount && !killedRewardCountIndicator.IsInProgress()) {
			startingRewardCountIncreasingAnimation = ABGActionDelay.Action(delay).Play(delegate {
				killedRewardCountIndicator.didFinishDelegate = delegate {
					StopIncreaseSoundEffect();
					killedRewardCountIndicator.SetValue((float)killedRewardCount);
					UpdateTotalRewardCountIndicator();
					StartRewardCountIncreasing(delay);
				};
				killedRewardCountIndicator.StartProgress(increaseDuration);
				PlayIncreaseSoundEffect();
			});
		} else if (attendRewardCount > 0 && attendRewardCountIndicator.GetCurrentValue() < attendRewardCount && !attendRewardCountIndicator.IsInProgress()) {
			startingRewardCountIncreasingAnimation = ABGActionDelay.Action(delay).Play(delegate {
				attendRewardCountIndicator.didFinishDelegate = delegate {
					StopIncreaseSoundEffect();
					attendRewardCountIndicator.SetValue((float)attendRewardCount);
					UpdateTotalRewardCountIndicator();
					StartRewardCountIncreasing(delay);
				};
				attendRewardCountIndicator.StartProgress(increaseDuration);
				PlayIncreaseSoundEffect();
			});
		} else if (mvpRewardCount > 0 && mvpRewardCountIndicator.GetCurrentValue() < mvpRewardCount && !mvpRewardCountIndicator.IsInProgress()) {
			startingRewardCountIncreasingAnimation = ABGActionDelay.Action(delay).Play(delegate {
				mvpRewardCountIndicator.didFinishDelegate = delegate {
					StopIncreaseSoundEffect();
					mvpRewardCountIndicator.SetValue((float)mvpRewardCount);
					UpdateTotalRewardCountIndicator();
					StartRewardCountIncreasing(delay);
				};
				mvpRewardCountIndicator.StartProgress(increaseDuration);
				PlayIncreaseSoundEffect();
			});
		} else {
			// Nothing is left to count, so the loop sound is stopped.
			StopIncreaseSoundEffect();
		}
	}

	private void UpdateTotalRewardCountIndicator()
	{
		totalRewardCountIndicator.SetValue(killedRewardCountIndicator.GetCurrentValue() + attendRewardCountIndicator.GetCurrentValue() + mvpRewardCountIndicator.GetCurrentValue());
	}

	/// <summary>
	/// Stops the loop sound and any pending delayed start. If a counter is running, it clears all
	/// three finish callbacks so the chain does not continue, skips their progress, refreshes the
	/// total and returns true; otherwise it returns false.
	/// </summary>
	private bool SkipRewardCountIncreasingIfNecessary()
	{
		StopIncreaseSoundEffect();

		if (startingRewardCountIncreasingAnimation != null) {
			startingRewardCountIncreasingAnimation.Stop();
		}

		if (killedRewardCountIndicator.IsInProgress() || attendRewardCountIndicator.IsInProgress() || mvpRewardCountIndicator.IsInProgress()) {
			killedRewardCountIndicator.didFinishDelegate = null;
			killedRewardCountIndicator.SkipProgress();
			attendRewardCountIndicator.didFinishDelegate = null;
			attendRewardCountIndicator.SkipProgress();
			mvpRewardCountIndicator.didFinishDelegate = null;
			mvpRewardCountIndicator.SkipProgress();

			UpdateTotalRewardCountIndicator();

			return true;
		}
		return false;
	}

	private void PlayIncreaseSoundEffect()
	{
		// AudioManager may be absent, so sound is optional.
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlayLoop(increaseSoundEffect);
		}
	}

	private void StopIncreaseSoundEffect()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().StopLoop(increaseSoundEffect);
		}
	}

	/// <summary>
	/// Clamps index to the valid page range and activates only the rows inside it. Example: 12 rows
	/// at 5 per page: the last page is ceil(2.4)-1 = 2, and page 2 shows rows 10 and 11. With no
	/// rows the last page is -1, so index becomes -1 and both page buttons are hidden.
	/// </summary>
	public void ShowPageAtIndex(int index)
	{
		int lastPageIndex = Mathf.CeilToInt(listItems.Count / (float)countPerPage) - 1;
		if (index < 0) {
			index = 0;
		}
		if (index > lastPageIndex) {
			index = lastPageIndex;
		}
		currentPageIndex = index;
		for (int i = 0; i < listItems.Count; i++) {
			listItems[i].gameObject.SetActive(i >= (currentPageIndex * countPerPage) && i < ((currentPageIndex + 1) * countPerPage));
		}

		// Rows changed their active state, so the grid is repositioned and the collider resized to
		// the visible rows.
		contentsGrid.repositionNow = true;
		Layout();

		// Page buttons are optional; each shows only if a page exists in its direction.
		if (prevPageButton != null) {
			prevPageButton.gameObject.SetActive(index > 0);
		}
		if (nextPageButton != null) {
			nextPageButton.gameObject.SetActive(index < lastPageIndex);
		}
	}

	private void DidPressPrevPageButton()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f);
		}
		// Out-of-range indexes are clamped by ShowPageAtIndex.
		ShowPageAtIndex(currentPageIndex - 1);
	}

	private void DidPressNextPageButton()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f);
		}
		ShowPageAtIndex(currentPageIndex + 1);
	}

	/// <summary>
	/// Tapping the overlay fast-forwards the count-up.
	/// </summary>
	private void DidPressOvelay()
	{
		SkipRewardCountIncreasingIfNecessary();
	}

	/// <summary>
	/// Finishes the count-up first. With a clear reward, shows the reward dialog titled with
	/// raid_level and hides the panel once the dialog's callback runs; otherwise it hides right
	/// away. Both paths pass didCloseDelegate to Hide.
	/// </summary>
	private void DidPressAcceptButton()
	{
		SkipRewardCountIncreasingIfNecessary();

		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f);
		}

		if (receivedRaidResult != null && clearRewardContent != null) {
			string title = string.Format("{0}体討伐報酬", receivedRaidResult.raid_level);
			string description = string.Format("*{0}* を獲得！", Content.GetContentName(clearRewardContent));
			RewardDialogController.GetInstance().SetType(RewardDialogController.Type.Clear);
			RewardDialogController.ShowWithContent(clearRewardContent, true, title, description, true, 0f, null, delegate {
				Hide(true, didCloseDelegate);
			});
		} else {
			Hide(true, didCloseDelegate);
		}
	}
}
