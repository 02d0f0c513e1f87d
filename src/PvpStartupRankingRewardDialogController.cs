/*
 * Shows and hides a ranking-reward dialog that reports a player's PvP ranking result and the
 * reward they received. SetUp fills the labels and icon from the first reward entry. It builds a
 * message from that entry's rank, the matching ranking class and the class one position above it.
 * Show and Hide fade the overlay and content, tween the content's scale, and block all buttons
 * while they animate. Pressing the close button hides the dialog and passes didCloseDelegate as
 * the finish callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class PvpStartupRankingRewardDialogController : GameUIController {
	// 各パーツ.
	[SerializeField] private GameObject overlay;
	[SerializeField] private GameObject content;
	[SerializeField] private UISysFontLabel rankingClassLabel; // 1位(5000Pt)入賞用のラベル
	[SerializeField] private UILabel rankingLabel; // 順位表示用のラベル
	[SerializeField] private UISysFontLabel rewardLabel;   // 配布されたアイテム名のラベル
	[SerializeField] private RewardContainer rewardIcon;   // 配布されたアイテムのアイコン
	[SerializeField] private UISysFontLabel messageLabel;  // 獲得位置と一つ上の順位に関するメッセージを表示するラベル
	
	// アニメーション関連.
	private QUABERENAction showingAnimation;
	
	/// <summary>
	/// Gets or sets the animation duration.  seconds.
	/// </summary>
	/// <value>The duration.</value>
	[SerializeField] private float animationDuration = 0.2f;
	
	/// <summary>
	/// Passed to Hide by DidPressCloseButton, so it runs after the hide finishes and the dialog is
	/// deactivated.
	/// </summary>
	public System.Action didCloseDelegate = null;
	
	private void Start ()
	{
	}
	
	private void Update ()
	{
	}
	
	/// <summary>
	/// A running show or hide animation is stopped first, so only one tween drives the dialog at a
	/// time.
	/// </summary>
	public override void Show (bool animated = true, System.Action didFinishDelegate = null)
	{
		if (showingAnimation != null)
		{
			showingAnimation.Stop ();
		}
		gameObject.SetActive (true);
		if (animated)
		{
			GameUIButton.BlockAllButtons ();
			// The content starts 0.1 seconds after the overlay and finishes with it; with the
			// default duration of 0.2, the content fades and scales for 0.1 seconds.
			float contentDelay = 0.1f;
			float duration = animationDuration;
			showingAnimation = QUABERENActionSet.Action (new QUABERENAction[] {
				QUABERENActionNGUITweenColorAlpha.ActionTo (overlay, duration, 1f),
				QUABERENActionSequential.Action (new QUABERENAction[] {
					QUABERENActionDelay.Action (contentDelay),
					QUABERENActionSet.Action (new QUABERENAction[] {
						QUABERENActionNGUITweenColorAlphaRecursive.ActionTo (content, duration - contentDelay, 1f),
						QUABERENActioniTween.Action (content, "ScaleTo", new object[] { "time", duration - contentDelay, "scale", Vector3.one, "islocal", true, "easetype", iTween.EaseType.easeOutQuint }),
					}),
				}),
			}).Play (delegate
			{
				GameUIButton.UnblockAllButtons ();
				if (didFinishDelegate != null)
				{
					didFinishDelegate ();
				}
			});
			if (AudioManager.GetInstance () != null)
			{
				AudioManager.GetInstance ().PlaySE ("GetItem");
			}
		}
		else
		{
			// Without animation, the end state is set directly and the finish callback runs
			// synchronously.
			GameUIUtility.SetAlphaRecursively (overlay, 1f);
			GameUIUtility.SetAlphaRecursively (content, 1f);
			content.transform.localScale = Vector3.one;
			GameUIButton.UnblockAllButtons ();
			if (didFinishDelegate != null)
			{
				didFinishDelegate ();
			}
		}
	}
	
	/// <summary>
	/// Fades to 0.001 alpha and shrinks the content to half scale, the same end state the
	/// non-animated branch sets, then deactivates the object.
	/// </summary>
	public override void Hide (bool animated, System.Action didFinishDelegate = null)
	{
		if (showingAnimation != null)
		{
			showingAnimation.Stop ();
		}
		if (animated)
		{
			GameUIButton.BlockAllButtons ();
			float duration = animationDuration;
			showingAnimation = QUABERENActionSet.Action (new QUABERENAction[] {
				QUABERENActionNGUITweenColorAlpha.ActionTo (overlay, duration, 0.001f),
				QUABERENActionNGUITweenColorAlphaRecursive.ActionTo (content, duration, 0.001f),
				QUABERENActioniTween.Action (content, "ScaleTo", new object[] { "time", duration, "scale", Vector3.one * 0.5f, "islocal", true, "easetype", iTween.EaseType.easeInQuint }),
			}).Play (delegate
			{
				gameObject.SetActive (false);
				GameUIButton.UnblockAllButtons ();
				if (didFinishDelegate != null)
				{
					didFinishDelegate ();
				}
			});
		}
		else
		{
			GameUIUtility.SetAlphaRecursively (overlay, 0.001f);
			GameUIUtility.SetAlphaRecursively (content, 0.001f);
			content.transform.localScale = Vector3.one * 0.5f;
			gameObject.SetActive (false);
			GameUIButton.UnblockAllButtons ();
			if (didFinishDelegate != null)
			{
				didFinishDelegate ();
			}
		}
	}
	
	/// <summary>
	/// Sets up the dialog.
	/// </summary>
	public void SetUp ( List<PvpDailyRankingRewardJSON> rewards )
	{
		// A null or empty list leaves every label as it was.
		if ( rewards == null || 1 > rewards.Count ){
			return;
		}

		// サーバーに登録された順位報酬は 1件である.
		PvpDailyRankingRewardJSON rewardInfo = rewards[0];

        DateTime totaledTime =  ApplicationManager.GetInstance().GetLocalDateTime(rewardInfo.totaled_at);
        // The time is converted to local time and shown as month/day, weekday, then hour:minute
        // without zero padding.
        string timeStamp = String.Format("{0}{1} {2}", totaledTime.ToString("M/d"), Utility.StringFromDayOfWeek(totaledTime.DayOfWeek), totaledTime.ToString("H:m"));
		
		string rankName = rewardInfo.rank_name;
		string conditionString = string.Empty;
		string upRankName      = string.Empty;
		string upConditionName = string.Empty;
		string rewardName      = string.Empty;  // 配布された報酬名. rewardLabelにも表示する.
		
		// サーバーから配布された順位報酬名から, 定義したクラスの名称に一致するものを検索する.
		PvpDailyRankingClassJSON rankInfo = PvpManager.GetInstance().FindRankingClassForName(rankName);
		if ( rankInfo != null )
		{
			conditionString = rankInfo.GetConditionString();
			// The class whose sortorder is one lower is treated as the next rank up; if the
			// current class or that class isn't found, the up-rank name and condition stay empty.
			PvpDailyRankingClassJSON upRankInfo = PvpManager.GetInstance().GetRankingClass( rankInfo.sortorder - 1 );
			if( upRankInfo != null ){
				upRankName      = upRankInfo.name;
				upConditionName = upRankInfo.GetConditionString();
			}
		}
		
		// 報酬ラベルとアイコンへのセット.
		rewardName = Content.GetContentName(rewardInfo.content);
		rankingClassLabel.Text = string.Format("{0}入賞", rankName);
		rankingLabel.text      = rewardInfo.rank.ToString();
		rewardLabel.Text       = rewardName;
		rewardIcon.SetUp( rewardInfo.content, false, false );

		// 入賞順位に関してのメッセージを文字列として結合する.
		// サーバから与えられたルール名から, 報酬を配布された時点でのデイリールール名と条件を使用する.
		string message_1 = string.Format( "{0}の時点で{1}({2})に入賞した報酬、{3}を獲得しました！" ,timeStamp, rankName, conditionString, rewardName );
		string message_2 = string.Empty;
		// First place gets a congratulation instead of the next-rank target, since there is no
		// rank above it.
		if( rewardInfo.rank == 1 )
		{
			message_2 = "おめでとうございます！";
		}
		else
		{
			message_2 = string.Format("次は{0}({1})を目指しましょう！", upRankName, upConditionName );
		}
		messageLabel.Text = message_1 + message_2;
	}
	
	
	/// <summary>
	/// Plays the confirm sound and starts an animated hide.
	/// </summary>
	private void DidPressCloseButton()
	{
		if (AudioManager.GetInstance () != null) 
		{
			AudioManager.GetInstance ().PlaySE ("MenuConfirm");
		}
		Hide (true, didCloseDelegate);
	}
}
