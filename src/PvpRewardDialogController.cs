/*
 * Shows the rewards from a PvP match and then walks through them one by one. Show reads the parent
 * result controller's pvpRewards and npcReward into the labels and icons, plays a sound and opens
 * the panel. DidRewardDialog steps rewardCntr through four slots, opening a reward dialog for each
 * non-empty slot. It re-enters itself from that dialog's close callback. After the last slot,
 * HideDialog closes the panel and tells the parent to finish its result sequence.
 */
using UnityEngine;
using System;

public class PvpRewardDialogController : GameUIController
{
	[SerializeField] GameObject window;
	[SerializeField] GameObject overlay;
	[SerializeField] UISysFontLabel rewardRankUpLabel;
	[SerializeField] UISysFontLabel rewardWinLabel;
	[SerializeField] UISysFontLabel rewardSanka1Label;
	[SerializeField] UISysFontLabel rewardSanka2Label;
	[SerializeField] GameObject rewardRankUpIcon;
	[SerializeField] GameObject rewardWinIcon;
	[SerializeField] GameObject rewardSanka1Icon;
	[SerializeField] GameObject rewardSanka2Icon;
	[SerializeField] GameObject dailyRewardContainer;

	ContentJSON rewardSanka1;
	ContentJSON rewardSanka2;
	ContentJSON rewardWin;
	ContentJSON rewardRankUp;
	ContentJSON npcReward;

	Action didCloseDelegate;

	PvpResultUIController parentUI;
	ABGAction showingAnimation;

	/// <summary>
	/// Index of the next reward slot, in the order rank-up, win, participation, second
	/// participation; any value above 3 means all slots have been walked.
	/// </summary>
	int rewardCntr;

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	void Init()
	{

	}

	void RewardSet()
	{
		// parentUI must already be set, which Show does before calling this.
		PvpRewardsJSON Rewards = parentUI.pvpRewards;
		npcReward = parentUI.npcReward;

		// This branch also runs when only npcReward is set, so the fields of Rewards are read
		// only when Rewards is non-null.
		if (Rewards != null || npcReward != null) {
			rewardRankUp = Rewards != null ? Rewards.rankup : null;
			rewardWin = Rewards != null ? Rewards.won : null;
			rewardSanka1 = Rewards != null ? Rewards.appearance : null;

			if (rewardRankUp != null) {
				rewardRankUpLabel.Text = Content.GetContentName (rewardRankUp);

				RewardContainer Reward = rewardRankUpIcon.GetComponent<RewardContainer> ();
				Reward.SetUp (rewardRankUp, false, false);
			} else {
				// Without a rank-up reward the label shows progress instead. With a next-rank
				// threshold of 500 and 320 points held, it reports 180 points left. If there is no
				// next rank, it names the rank reached.
				string strLabel = string.Empty;
				PvpJSON pvp = ProfileManager.GetInstance ().currentProfile.pvp;
				if (pvp != null) {
					PvpRankTableJSON rankTableJSON = PvpManager.GetInstance ().GetRankTable (pvp.rank + 1);
					if (rankTableJSON != null) {
						strLabel = string.Format ("昇格まであと{0}ポイント！", rankTableJSON.rankpoint - pvp.rankpoint);
					} else {
						PvpRankTableJSON _rankTableJSON = PvpManager.GetInstance ().GetRankTable (pvp.rank);
						if (_rankTableJSON != null) {
							strLabel = string.Format ("{0}に到達！", _rankTableJSON.name);
						}
					}
				}
				rewardRankUpLabel.Text = strLabel;
			}

			if (rewardWin != null) {
				rewardWinLabel.Text = Content.GetContentName (rewardWin);

				RewardContainer Reward = rewardWinIcon.GetComponent<RewardContainer> ();
				Reward.SetUp (rewardWin, false, false);
			} else {
				rewardWinLabel.Text = string.Empty;
			}

			if (rewardSanka1 != null) {
				rewardSanka1Label.Text = Content.GetContentName (rewardSanka1);

				RewardContainer Reward = rewardSanka1Icon.GetComponent<RewardContainer> ();
				Reward.SetUp (rewardSanka1, false, false);
			} else {
				rewardSanka1Label.Text = string.Empty;
			}

			// With no second participation reward, the whole daily container is hidden, not just
			// its label.
			if (rewardSanka2 != null) {

				dailyRewardContainer.SetActive (true);

				rewardSanka2Label.Text = Content.GetContentName (rewardSanka2);

				RewardContainer Reward = rewardSanka2Icon.GetComponent<RewardContainer> ();
				Reward.SetUp (rewardSanka2, false, false);
			} else {
				dailyRewardContainer.SetActive (false);
				rewardSanka2Label.Text = string.Empty;
			}
		} else {
			return;
		}
	}

	public void Show(PvpResultUIController parent, bool animated = true, float delay = 0f, Action didFinishDelegate = null, Action closeDelegate = null)
	{
		parentUI = parent;
		didCloseDelegate = closeDelegate;

		RewardSet ();

		if (AudioManager.GetInstance () != null) {
			AudioManager.GetInstance ().PlaySE ("GetItem");
		}

		base.Show(true);
	}

	public void HideDialog(bool animated)
	{
		// A fade still running is stopped first so two animations do not drive the window at the
		// same time.
		if (this.showingAnimation != null){
			this.showingAnimation.Stop();
		}
		if (animated){
			float duration = 0.15f;
			// Fades the window's alpha to nearly zero over 0.15 seconds, then waits 0.2 seconds
			// before the panel is deactivated.
			this.showingAnimation = ABGActionSet
				.Action(
				ABGActionNGUITweenColorAlphaRecursive.ActionTo(window, duration, 0.001f),
				ABGActionDelay.Action(0.2f)
			);
			this.showingAnimation.Play(() => {
				this.gameObject.SetActive(false);
				if (this.didCloseDelegate != null){
					this.didCloseDelegate();
				}

				// Unity's object truth test also treats a destroyed parent as absent, so no finish
				// call goes to it.
				if(parentUI){
					parentUI.PvpResultFinish ();
				}
			});
		}else{
			this.gameObject.SetActive(false);
			if (this.didCloseDelegate != null){
				this.didCloseDelegate();
			}
			if(parentUI){
				parentUI.PvpResultFinish ();
			}
		}
	}

	#region event

	void DidPressOverlay()
	{
		// Overlay taps close the panel only once every reward slot has been walked.
		if (rewardCntr > 3) {
			this.HideDialog (false);
		}
	}

	void DidRewardDialog()
	{
		if (rewardCntr < 4) {
			string strTitle = string.Empty;
			ContentJSON Reward;

			// For example, rewardCntr 2 picks the participation reward. The counter is advanced
			// before the dialog opens, so the re-entry from its close callback moves on to the
			// next slot.
			if (rewardCntr == 0) {
				Reward = rewardRankUp;
				strTitle = "昇格報酬";
			} else if (rewardCntr == 1) {
				Reward = rewardWin;
				strTitle = "勝利報酬";
			} else if (rewardCntr == 2) {
				Reward = rewardSanka1;
				strTitle = "参加報酬";
			} else {
				Reward = rewardSanka2;
				strTitle = "参加報酬";
			}

			rewardCntr++;

			if (Reward != null) {
				RewardDialogController.GetInstance().SetType(RewardDialogController.Type.Clear);
				RewardDialogController.ShowWithContent(Reward, false, strTitle, null, true, 0f, null, DidRewardDialog);
			} else {
				// Empty slots are skipped by recursing at once, so with all four slots empty the
				// fifth call reaches the hide branch.
				DidRewardDialog ();
			}
		} else {
			this.HideDialog (true);
		}
	}

	void DidPressPvpRewardButton()
	{
		if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

		if (this.didCloseDelegate != null){
			this.didCloseDelegate();
		}
	}

	#endregion
}
