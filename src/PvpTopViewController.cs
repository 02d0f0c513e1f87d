/*
 * Runs the PvP top screen, listing the rank-up, win, participation and daily rewards for the
 * player's rank, the entry-ticket count, and a row of lottery tabs. Show marks PvP as active and
 * fetches the lottery list. Only after that request answers does it fill the reward panel and tabs
 * and animate in; on failure it fills the rewards alone. Hide clears the PvP flag. The chosen tab
 * index is stored in the profile preferences so it carries over between visits. The play and
 * ranking buttons call the public delegates.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class PvpTopViewController : GameUIController {

	public Action didPressPvpPlayButtonDelegate;
	public Action didPressRankingButtonDelegate;

	[SerializeField] GameUINavigationController navigationUI;
	[SerializeField] UISysFontLabel ticketNameLabel;
	[SerializeField] UISysFontLabel ticketLabel;
	[SerializeField] UISysFontLabel rewardRankUpLabel;
	[SerializeField] UISysFontLabel rewardWinLabel;
	[SerializeField] UISysFontLabel rewardSanka1Label;
	[SerializeField] UISysFontLabel rewardSanka2Label;
	[SerializeField] GameObject rewardRankUpIcon;
	[SerializeField] GameObject rewardWinIcon;
	[SerializeField] GameObject rewardSanka1Icon;
	[SerializeField] GameObject rewardSanka2Icon;
	[SerializeField] GameObject dailyRewardContainer;
	[SerializeField] GameObject[] gachaTabs;
	[SerializeField] UISysFontLabel[] gachaTabTitleLabels;
	[SerializeField] PvpGachaTabContent[] gachaTabContents;

	/// <summary>
	/// -1 means no tab has been chosen, in which case SetUpLottery falls back to the tab whose
	/// lottery has the most tickets.
	/// </summary>
	int activeGachaTabIndex = -1;

	// Use this for initialization
	void Start ()
	{
	}

	// Update is called once per frame
	void Update ()
	{
	}

	public void Init()
	{
		// Hide also clears the PvP flag, so the screen starts inactive and out of PvP mode.
		this.InitializeLayout();
		this.Hide(false);

		foreach (PvpGachaTabContent content in gachaTabContents) {
			content.Init ();
		}
	}

	void SetUp()
	{
		PvpJSON pvp = ProfileManager.GetInstance().currentProfile.pvp;
		// A profile without PvP data is treated as rank 0.
		int rank = (pvp != null)? pvp.rank: 0;

		int nextRank = rank + 1;
		PvpRankTableJSON rankTableJSON = PvpManager.GetInstance ().GetRankTable (rank);
		PvpRankTableJSON nextRankTableJSON = PvpManager.GetInstance ().GetRankTable (nextRank);

		// The rank-up reward comes from the next rank's table, while the win, participation and
		// daily rewards come from the current rank's table.
		if (nextRankTableJSON != null && nextRankTableJSON.rankup != null) {
			rewardRankUpLabel.Text = Content.GetContentName (nextRankTableJSON.rankup);

			RewardContainer Reward = rewardRankUpIcon.GetComponent<RewardContainer>();
			Reward.SetUp(nextRankTableJSON.rankup, false, false);
		} else {
			rewardRankUpLabel.Text =  string.Format("{0}に到達！",rankTableJSON.name);
		}

		if (rankTableJSON.won != null) {
			rewardWinLabel.Text = Content.GetContentName (rankTableJSON.won);

			RewardContainer Reward = rewardWinIcon.GetComponent<RewardContainer>();
			Reward.SetUp(rankTableJSON.won, false, false);
		} else {
			rewardWinLabel.Text = string.Empty;
		}

		if (rankTableJSON.appearance != null) {
			rewardSanka1Label.Text = Content.GetContentName (rankTableJSON.appearance);

			RewardContainer Reward = rewardSanka1Icon.GetComponent<RewardContainer>();
			Reward.SetUp(rankTableJSON.appearance, false, false);
		} else  {
			rewardSanka1Label.Text = string.Empty;
		}

		// The daily reward is listed only while the preferences hold no record of a received daily
		// reward.
		if (rankTableJSON.daily != null && ProfileManager.GetInstance().currentProfile.preferences.lastReceivedPvpDailyReward == null)  {

			dailyRewardContainer.SetActive(true);

			rewardSanka2Label.Text = Content.GetContentName (rankTableJSON.daily);

			RewardContainer Reward = rewardSanka2Icon.GetComponent<RewardContainer>();
			Reward.SetUp(rankTableJSON.daily, false, false);
		} else  {
			dailyRewardContainer.SetActive(false);
			rewardSanka2Label.Text = string.Empty;
		}

		UpdateEntryTicketCount();
	}

	public void UpdateEntryTicketCount()
	{
		ticketNameLabel.Text = ApplicationManager.GetInstance ().GetPvpEntryTicketInventoryName ();
		ticketLabel.Text = PvpManager.GetInstance().GetEntryTicketCount().ToString();
	}

	public void UpdateGachaTicketCount()
	{
		foreach (PvpGachaTabContent content in gachaTabContents) {
			content.UpdateGachaTicketCount ();
		}
	}

	void ActivateGachaTabAtIndex(int index)
	{
		activeGachaTabIndex = index;

		for (int i = 0; i < gachaTabContents.Length; i++)
		{
			// The active tab's button object is hidden and its content shown, while every other
			// tab shows its button and hides its content. The loop runs over the content array's
			// length.
			gachaTabs[i].SetActive(!(i == activeGachaTabIndex));
			gachaTabContents[i].gameObject.SetActive(i == activeGachaTabIndex);
		}

		ProfileManager.GetInstance().currentProfile.preferences.pvpActiveGachaTabIndex = activeGachaTabIndex;
	}

	void SetUpLottery(List<PvpLotteryListJSON> lotteryLists)
	{
		activeGachaTabIndex = ProfileManager.GetInstance().currentProfile.preferences.pvpActiveGachaTabIndex;
		
		int maxCount = 0;
		int maxIndex = 0;
		foreach (PvpLotteryListJSON lottery in lotteryLists)
		{
			// Lottery level 1 maps to tab 0 and level 2 to tab 1, and levels outside the tab range
			// are not set up here.
			int gachaTabIndex = lottery.level - 1;

			if (gachaTabIndex >= 0 && gachaTabIndex <= gachaTabContents.Length - 1) {
				gachaTabContents [gachaTabIndex].SetUpLottery (lottery);
			}

			int count = ProfileManager.GetInstance().currentProfile.GetInventoryCount(lottery.inv_id);
			// The strict comparison keeps the first lottery on ties: counts 2, 5, 5 for levels 1
			// to 3 pick tab 1, and if every count is 0 the pick stays at tab 0.
			if (count > maxCount)
			{
				maxIndex = gachaTabIndex;
				maxCount = count;
			}
		}

		// A saved index is kept as it is; only a negative one is replaced by the best-stocked tab.
		if (activeGachaTabIndex < 0)
		{
			activeGachaTabIndex = maxIndex;
		}
		this.ActivateGachaTabAtIndex(activeGachaTabIndex);
	}

	public override void Show(bool animated, Action didFinishDelegate = null)
	{
			this.gameObject.SetActive(true);

			SocialBarUIController.GetInstance().SetTitle("闘技場");
			navigationUI.HideTitle(animated);

			PvpDataMngr.GetInstance().SetPvp(true);

			// The panel is filled inside the callbacks, so nothing is built until the lottery
			// request has answered.
			PvpManager.GetInstance().GetLotteryList(null, false, (List<PvpLotteryListJSON> lotteryLists) => {
				this.SetUp();
				this.SetUpLottery(lotteryLists);

				if (((PvpViewController)navigationUI).CanShowNewsListView()) {
					LobbyUIController.GetInstance ().mLabyrinthTabGroup.ShowNewsListView (animated, null);
				} else {
					LobbyUIController.GetInstance ().mLabyrinthTabGroup.HideNewsListView (animated, null);
				}

				base.Show(animated, () => {
					if (didFinishDelegate != null) {
						didFinishDelegate ();
					}
				});
			}, () => {
				this.SetUp();
				base.Show(animated, () => {
					if (didFinishDelegate != null) {
						didFinishDelegate ();
					}
				});
			});
	}

	public override void Hide(bool animated, Action didFinishDelegate = null)
	{
		// The flag is cleared before the hide animation starts, not when it ends.
		PvpDataMngr.GetInstance().SetPvp(false);

		base.Hide(animated, () => {
				this.gameObject.SetActive(false);

				if (didFinishDelegate != null){
					didFinishDelegate();
				}
		});
	}

	public override void HideToOppositeSide(bool animated, Action didFinishDelegate = null)
	{

		if (!LobbyUIController.GetInstance ().mLabyrinthTabGroup.IsNewsListViewHidden ()) {
			LobbyUIController.GetInstance ().mLabyrinthTabGroup.HideNewsListView (animated, null);
		}
		
		base.HideToOppositeSide(animated, () => {
				this.gameObject.SetActive(false);
				
				if (didFinishDelegate != null){
					didFinishDelegate();
				}
		});
	}

	#region event

	void DidPressPvpPlayButton()
	{
		if (this.didPressPvpPlayButtonDelegate != null){
			this.didPressPvpPlayButtonDelegate();
		}
	}

	public void DidPressGachaTab(GameObject sender)
	{
		// A sender whose name ends in 2 selects index 1; a name without trailing digits is ignored
		// and plays no sound.
		Match match = Regex.Match(sender.name, @"(\d+)$");
		if (match.Success)
		{
			if (AudioManager.GetInstance())
			{
				AudioManager.GetInstance().PlaySE("MenuConfirm");
			}

			int index = 0;
			int.TryParse(match.Groups[1].Value, out index);

			this.ActivateGachaTabAtIndex(index - 1);
		}
	}

	public void DidPressRankingButton ()
	{
		didPressRankingButtonDelegate ();
	}

	public void DidPressRuleButton()
	{
		if (AudioManager.GetInstance()) {
			AudioManager.GetInstance ().PlaySE ("MenuConfirm");
		}

		string url = "http://img.gamesite.example/pokelaby/prod/pl/pvprule/index.html";
		// 更新する
		url = url + "?" + System.DateTime.Now.ToString("yyyyMMddHHmm");
		LobbyUIController.GetInstance ().ShowWebViewWithURL (url, () => {});
		
	}

	#endregion
}
