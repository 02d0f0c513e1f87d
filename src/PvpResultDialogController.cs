/*
 * Drives the PvP battle result dialog. Show fades in the overlay and the win or lose window.
 * ShowResult then reads rank and reward data from the profile and the parent
 * PvpResultUIController, lays out labels and gauges, and plays the win or lose reveal sequence.
 * Each overlay tap goes through DidPressOverlay, which moves through fixed stages: skip a running
 * reveal, slide the ranking away and animate the rank-point gauge, finish the gauge, show the
 * rank-up panel, then open the reward dialog and close. Show must come before ShowResult, and
 * SetUp must run before WinSetUp or loseSetUp, because they share the rank range and point fields.
 */
using UnityEngine;
using System;

public class PvpResultDialogController : MonoBehaviour
{
	/// <summary>
	/// Full gauge width as an x scale; every bar width below is a 0 to 1 fraction of rank progress
	/// multiplied by this.
	/// </summary>
	private const float barBaseX = 251;
	/// <summary>
	/// Fixed y scale given to the gauge bars whenever their scale is set.
	/// </summary>
	private const float barBaseY = 16;
	
	[SerializeField] PvpResultDialogAnimationParams animationParams;
	[SerializeField] GameObject winContainer;
	[SerializeField] GameObject winBackground;
	[SerializeField] GameUIController winContents;
	[SerializeField] GameObject winParticle;
	[SerializeField] GameUIController winRankingContainer;
	[SerializeField] GameObject winRanking;
	[SerializeField] GameObject winRankingUpReward;
	[SerializeField] GameObject winTapToNext;
	[SerializeField] GameUIController winPointContainer;
	[SerializeField] PvpRewardDialogController rewardDialog;
	[SerializeField] UISysFontLabel rankingClassLabel;
	[SerializeField] UILabel rankingLabel;
	[SerializeField] GameObject rankingDifferenceContainer;
	[SerializeField] UISysFontLabel rankingDifferenceLabel;
	[SerializeField] UISprite rankingDifferenceArrow;
	[SerializeField] RewardContainer rankingUpRewardIcon;
	[SerializeField] UISysFontLabel rankingUpRewardLabel;
	[SerializeField] UISysFontLabel noRankingUpRewardLabel;
	[SerializeField] UISysFontLabel rankingUpRewardTypeLabel;
	[SerializeField] UISysFontLabel rankingUpRewardDescriptionLabel;
	[SerializeField] GameObject loseContainer;
	[SerializeField] GameObject loseBackground;
	[SerializeField] GameObject loseParticle;
    [SerializeField] GameObject loseReward;
	[SerializeField] RewardContainer loseParticipationRewardIcon;
	[SerializeField] UISysFontLabel loseParticipationRewardLabel;
	[SerializeField] GameObject loseDailyRewardContainer;
	[SerializeField] RewardContainer loseDailyRewardIcon;
	[SerializeField] UISysFontLabel loseDailyRewardLabel;

	[SerializeField] GameObject winDialog;
	[SerializeField] GameObject loseDialog;
	[SerializeField] GameObject winNode;
	[SerializeField] GameObject loseNode;
	[SerializeField] GameObject rankupNode;
	
	[SerializeField] GameObject winBarObj;
	[SerializeField] GameObject loseBarObj;
	[SerializeField] GameObject overlay;
    [SerializeField] UISysFontLabel winPointLabel;
    [SerializeField] UISysFontLabel losePointLabel;
    [SerializeField] UISysFontLabel shougouLabel;
    [SerializeField] GameUIDigitIndicatorController winRemainLabel;
    [SerializeField] GameUIDigitIndicatorController loseRemainLabel;
	[SerializeField] GameObject winSprite;
	[SerializeField] GameObject pvpRewardPrefab;
	[SerializeField] GameObject winEffect;
	[SerializeField] GameObject loseEffect;
	[SerializeField] GameObject rankupEffect; //ランクアップ時のエフェクト
    [SerializeField] CommonIcon shougouIcon;			          /**< @brief 称号アイコン */
    [SerializeField] UITextureWithURL monsterTexture;			  /**< @brief モンスターテクスチャ */

	/// <summary>
	/// Chooses which dialog, gauge bar and remaining-points view the shared methods work on; set by
	/// Show.
	/// </summary>
	bool isWin = true;
	
	/// <summary>
	/// The dialog chosen by Show; only the non-animated path of Show reads it.
	/// </summary>
	GameObject window;
	/// <summary>
	/// Invoked after HideDialog deactivates this object, on both the animated and the immediate
	/// path.
	/// </summary>
	Action didCloseDelegate;
	/// <summary>
	/// Intro or hide animation; Show and HideDialog stop it before replacing it, so an old tween
	/// does not keep running against the new state.
	/// </summary>
	ABGAction showingAnimation;
	PvpResultUIController parentUI;

    //ゲージ用
	ABGAction barAnim;
	/// <summary>
	/// True from the start of each gauge step until the chain ends without overflow or a tap skips
	/// it; DidPressOverlay uses it to decide whether a tap finishes the gauge.
	/// </summary>
	bool barAnimPlaying = false;
	/// <summary>
	/// Fraction of the current rank that the running gauge step fills to; it is 1 when points
	/// overflow into the next rank.
	/// </summary>
	float barRate;
	float barX;

    //PVPのランク、必要ポイント用
	int nowRank = 0;
	/// <summary>
	/// Rank before this battle: one below nowRank when the reward reports a rank-up, otherwise
	/// nowRank.
	/// </summary>
	int preRank = 0;
	/// <summary>
	/// prePoint is nowPoint minus the points gained, floored at 0; the gauge animates from it to
	/// nowPoint.
	/// </summary>
	int prePoint = 0;
	int nowPoint = 0;
	int addPoint = 0;
	
	int nextPoint = 0;//次のランクまでに必要なポイント
	/// <summary>
	/// Point thresholds of preRank and preRank+1, the range the gauge starts in.
	/// </summary>
	int rangeMin = 0;
	int rangeMax = 0;
	
	/// <summary>
	/// finalScl and finalRemain are the gauge width and remaining points after the last rank step;
	/// Prepare computes them and they are used when a tap skips the gauge.
	/// </summary>
	float finalScl = 0;//最終値バーのスケール
	int finalRemain = 0;//最終値残ポイント


	/// <summary>
	/// Set once the rank-up panel has been shown so later taps move on; nothing in this class
	/// clears it.
	/// </summary>
	bool isRankUpFinish = false;
	bool isRankup = false;

	/// <summary>
	/// Win and lose reveal sequences. Each is set to null when it completes or is skipped, which
	/// DidPressOverlay reads as the reveal being over.
	/// </summary>
	private ABGActionSequential showingWinAnimation;
	private ABGActionSequential showingLoseAnimation;
	
	void Start()
	{
	}
	
	void Update()
	{
	}

	/// <summary>
	/// Returns the point threshold of a rank. In PvP it reads rankpoint from the rank table and
	/// returns 0 when the rank has no entry, which callers treat as the top of the table. Otherwise
	/// it is rank*30, so rank 3 gives 90.
	/// </summary>
	int GetRankPoint(int rank)
	{
		if(PvpDataMngr.GetInstance().IsPvp())
		{
			PvpRankTableJSON rankTable =PvpManager.GetInstance().GetRankTable(rank);
			
			if(rankTable != null)
			{
				return rankTable.rankpoint;
			}
			return 0;
		}
		else
		{
			return rank*30;
		}

	}

	/**
	 * ゲージの処理で使う現在と前回のデータをセット
	 */
	
	void Prepare()
	{
		//結局表示処理は必要
		//最終的に計算されるPvpのRank,または今回加算されたRankを利用し
		//次のRankまでに必要なPointを求める。
		//Rankの最大値も求めておく。
		
		int iRangeMax = rangeMax;
		// Works on copies so the range fields keep the values SetUp gave them for WinSetUp and
		// loseSetUp.
		int iRangeMin = rangeMin;
		int iNowPoint = nowPoint;
		int PRerank = preRank;
		int rankPoint = 0;
		
		
		// Climbs ranks while nowPoint is past the upper threshold. Example with rank*30
		// thresholds: preRank 2 gives range 60..90; nowPoint 100 moves to rank 3, range 90..120,
		// and stops there.
		while(iNowPoint > iRangeMax)
		{
			// A threshold of 0 or less means there is no further rank, so the climb stops instead
			// of looping.
			if(iRangeMax <= 0)
			{
				break;
			}
			PRerank++;
			iRangeMin = iRangeMax;
			iRangeMax = GetRankPoint(PRerank);
		
			// When the next rank has no threshold, the upper bound becomes 0 and the result below
			// is a full bar with 0 remaining.
			if(iRangeMax == 0)
			{
				break;
			}
		}
		
		// Continuing the example: 120 minus 100 leaves 20 remaining, and the bar fraction is
		// 10/30, so finalScl is about 83.7.
		rankPoint = Mathf.Max(iRangeMax-iNowPoint,0);
		finalRemain = rankPoint;
		float ps = 0f;
		
		if(iRangeMax > iRangeMin)
		{
			ps = Mathf.Max((float)(iNowPoint-iRangeMin)/(float)(iRangeMax-iRangeMin),0);
		}
		else
		{
			// An empty or inverted range draws a full bar.
			ps = 1;
		}
		
		finalScl = ps * barBaseX;
	}
		
	/// <summary>
	/// Fills the rank and point fields from the profile and the parent's pvpRewards and computes
	/// the gauge end state through Prepare. It also fills the rank-up title, the monster image and
	/// the ranking labels. ShowResult calls it before the win or lose setup.
	/// </summary>
	void SetUp()
	{
		PvpRewardsJSON reward = null;
		// Without a parent or rewards, the gauge shows the current rank with no gain.
		if (parentUI != null)
		{
			reward = parentUI.pvpRewards;
		}
        if (reward != null)
        {
            PvpJSON p = ProfileManager.GetInstance().currentProfile.pvp;
            nowRank = p != null ? p.rank : 0;

            // A rank-up is taken as exactly one rank, so the gauge starts in the rank below.
            if (reward.is_rankup == true)
                preRank = nowRank - 1;
            else
                preRank = nowRank;
			rangeMax = GetRankPoint(preRank+1);
			rangeMin = GetRankPoint(preRank);
			addPoint = reward.rankpoint;
			nowPoint = p != null ? p.rankpoint : 0;
			// Floored at 0 so a gain larger than the total points does not start the gauge below
			// zero.
			prePoint = Mathf.Max(nowPoint - addPoint, 0);
            isRankup = reward.is_rankup;
          	
          	Prepare();
        }
        else
        {
            PvpJSON p = ProfileManager.GetInstance().currentProfile.pvp;
            nowRank = p != null ? p.rank : 0;
            preRank = nowRank;
			rangeMax = GetRankPoint(preRank+1);
			rangeMin = GetRankPoint(preRank);
			addPoint = 0;	
			nowPoint = p != null ? p.rankpoint : 0;
			prePoint = Mathf.Max(nowPoint - addPoint, 0);
            isRankup = false;
          
          	Prepare();
        }
		
		if (isRankup == true)
		{
			// Title icon file name built from the rank padded to four digits; rank 7 gives
			// PR0007.png.
			string jobFileName = "PR" + string.Format("{0:D4}", nowRank) + ".png";

			shougouIcon.SetIcon(jobFileName, 0, "{0:#,0}");
			
			Profile currentProfile = ProfileManager.GetInstance().currentProfile;

            // 勝ったときのリーダーモンスター
            string winLeaderId = currentProfile.monsterDeck.leaderMonster;
            // Starts from the deck leader, but takes the first non-null monster of the PvP deck
            // when there is one.
            foreach (MonsterJSON deckMonster in currentProfile.pvp.deck.monsters)
            {
                if (deckMonster != null)
                {
                    winLeaderId = deckMonster.id;
                    break;
                }
            }

            MonsterData mon = currentProfile.GetMonsterDataForUID(winLeaderId);
			string monsterPath = FileUtility.MonsterTextureURL(mon.mID);

            // Loads at once when the texture is active. Otherwise it stores the URL to load on
            // awake and fades the image in from near-zero alpha once it arrives.
            if (monsterTexture.gameObject.activeInHierarchy == true)
            {
                monsterTexture.beginLoadingOnAwake = false;
                monsterTexture.BeginLoadingImage(monsterPath);
            }
            else
            {
                monsterTexture.beginLoadingOnAwake = true;
                monsterTexture.imageURL = monsterPath;
                monsterTexture.didFinishLoadingImageDelegate = () =>
                {
                    ABGActionNGUITweenColorAlpha.Action(monsterTexture.gameObject, 0.2f, 0.001f, 1f).Play();
                };
            }
            
            // The per-monster scale is applied to the texture's parent transform.
            float scale = MonsterTextureScale.GetScaleForMonsterID(mon.mID);
            monsterTexture.transform.parent.localScale = new Vector3(scale, scale, 1f);
		}
		
		
		if (parentUI != null && parentUI.rankingResult != null)
		{
			var r = parentUI.rankingResult;
			// Positive when rank_tmp grew, negative when it shrank.
			var difference = r.after.rank_tmp - r.before.rank_tmp;
			
			rankingClassLabel.Text = r.after.rank_tmp_name;
			rankingLabel.text = r.after.rank_tmp.ToString();
			rankingDifferenceLabel.Text = Mathf.Abs(difference).ToString();
			// Arrow angle from the sign of the change: a drop in rank_tmp gives 0 degrees, no
			// change gives -90, a rise gives -180. For example, 10 to 7 gives difference -3,
			// clamped to 1, so the angle is 0.
			rankingDifferenceArrow.transform.localEulerAngles = new Vector3(0, 0, (Mathf.Clamp(-difference, -1, 1) - 1) * 90);
			if (r.reward != null)
			{
				rankingUpRewardIcon.SetUp(r.reward);
				rankingUpRewardLabel.Text = Content.GetContentName(r.reward);
			}
		}
		else
		{
			//ランキングのデータをここからセットする。
			PvpJSON p = ProfileManager.GetInstance().currentProfile.pvp;
			
			// Without a ranking result, shows the profile's daily ranking (blank when absent) and
			// hides the change indicator.
			rankingClassLabel.Text = p.dailyranking!=null?p.dailyranking.rank_name:string.Empty;
			rankingLabel.text = p.dailyranking!=null?p.dailyranking.rank.ToString():string.Empty;
			rankingDifferenceContainer.SetActive(false);
		}
		
		// An NPC win reward replaces the reward icon and label set from the ranking result, and
		// uses a fixed type caption with an empty description.
		if(parentUI != null && parentUI.npcReward != null)
		{
			ContentJSON npcReward = parentUI.npcReward;
			rankingUpRewardIcon.SetUp(npcReward);
			rankingUpRewardLabel.Text = Content.GetContentName(npcReward);
			rankingUpRewardTypeLabel.Text = "勝利\n報酬";
	        rankingUpRewardDescriptionLabel.Text = string.Empty;
	        
		}
	}

	/// <summary>
	/// Shows the points gained and the points remaining from prePoint, and sets the win bar to
	/// prePoint's place in the starting range. For example, range 60..90 with prePoint 75 gives 0.5
	/// × 251 = 125.5.
	/// </summary>
	void WinSetUp()
	{
	    winPointLabel.Text = addPoint.ToString();
	    winRemainLabel.SetValue(Mathf.Max(rangeMax-prePoint,0));

	    float rate = 1f;
	    
	   	if(rangeMax > rangeMin)
		{
			rate = Mathf.Max((float)(prePoint-rangeMin)/(float)(rangeMax-rangeMin),0);
		}
	    rate *= barBaseX;
		
		Vector3 scale = new Vector3(rate,barBaseY,1);

	    winBarObj.transform.localScale = scale;

	}
	
	/// <summary>
	/// Sets up the lose bar the same way as WinSetUp. It then shows the daily reward only when one
	/// is present, and fills the participation reward when present.
	/// </summary>
	void loseSetUp()
	{
	    losePointLabel.Text = addPoint.ToString();
	    loseRemainLabel.SetValue(Mathf.Max(rangeMax-prePoint,0));

	    float rate = 1f;
	    
	    if(rangeMax > rangeMin)
		{
			rate = Mathf.Max((float)(prePoint-rangeMin)/(float)(rangeMax-rangeMin),0);
		}
	    rate *= barBaseX;
		
		Vector3 scale = new Vector3(rate,barBaseY,1);

	    loseBarObj.transform.localScale = scale;

        if (parentUI != null && parentUI.pvpRewards != null)
        {
            if (parentUI.pvpRewards.daily != null)
            {
                loseDailyRewardContainer.SetActive(true);
                loseDailyRewardIcon.SetUp(parentUI.pvpRewards.daily);
                loseDailyRewardLabel.Text = Content.GetContentName(parentUI.pvpRewards.daily);
            }
            else
            {
                loseDailyRewardContainer.SetActive(false);
            }

            if (parentUI.pvpRewards.appearance != null)
            {
                loseParticipationRewardIcon.SetUp(parentUI.pvpRewards.appearance);
                loseParticipationRewardLabel.Text = Content.GetContentName(parentUI.pvpRewards.appearance);
            }
        }
	}

	/// <summary>
	/// One gauge step inside rank irank: the bar starts at ipoint and fills toward inowpoint,
	/// capped at the rank's upper threshold. If points overflow, the finish callback calls this
	/// again for the next rank, starting at its threshold, so each rank crossed gets its own step.
	/// </summary>
	void barUpdateSub(int irank,int ipoint, int inowpoint)
	{
		int overflowPoints = 0;
		
		int nowpoint = inowpoint;
		int lRankMin = GetRankPoint(irank);//現ランクの下限
		int lRankMax = GetRankPoint(irank+1);//次ランクの下限
		

		// Overflow counts only when the next threshold exists; a 0 threshold falls through and
		// fills within the current range.
		if(nowpoint > lRankMax && lRankMax > 0)
		{
			overflowPoints = Mathf.Max(nowpoint - lRankMax,0);
			barRate = 1f;
		}
		else
		{
			overflowPoints = 0;
			barRate = 1f;
			
			if(lRankMax > lRankMin)
			{
				barRate = Mathf.Max((float)(nowpoint-lRankMin)/(float)(lRankMax-lRankMin),0);
			}
		}
		
		barX = barBaseX * barRate;
		
		float rate = 1f;
		
	    if(lRankMax > lRankMin)
		{
			// The start width uses the same fraction formula, applied to ipoint.
			rate = Mathf.Max((float)(ipoint-lRankMin)/(float)(lRankMax-lRankMin),0);
		}
		
	    rate *= barBaseX;
		
		
		Vector3 tgtScl = new Vector3(rate,barBaseY,1);
		Vector3 finScl = new Vector3(barX,barBaseY,1);
		barAnimPlaying = true;
		GameUIDigitIndicatorController valueView;
		if(isWin)
		{
			valueView = winRemainLabel;
		}
		else
		{
			valueView = loseRemainLabel;
		}
		// The remaining-points display counts down from the start value to the target remaining,
		// over the same time as the bar.
		valueView.SetValue(Mathf.Max(lRankMax-ipoint,0));
		int dp = Mathf.Max(lRankMax-nowpoint,0);
		int tgtP = 0;
		if(dp <= 0)
		{
			tgtP = 0;
		}
		else
		{
			tgtP = dp;
		}
		
		// Duration is one second for a full bar, scaled by the fraction filled. Example: range
		// 60..90, ipoint 80 and inowpoint 100 overflow by 10, so the bar tweens from 167.3 to 251
		// in 1 s. The next call uses 90..120 from 90 and fills to 83.7 in about 0.33 s.
		float progTime = 1 * barRate;
		valueView.StartProgress(progTime,tgtP);
		
		if(AudioManager.GetInstance() != null)
		{
			// The count-up loop sound plays until the last step ends or a tap stops it.
			AudioManager.GetInstance().PlayLoop("UICountUp");
		}
		
		if(isWin)
		{
			barAnim = ABGActionNGUITweenScale.Action(winBarObj,progTime ,tgtScl,finScl); 
		}
		else
		{
			barAnim = ABGActionNGUITweenScale.Action(loseBarObj,progTime ,tgtScl,finScl); 
		}
		barAnim.Play(delegate()
		{
			// No overflow ends the chain: clear the playing flag and stop the loop sound.
			if(overflowPoints == 0)
			{
				barAnimPlaying = false;
				if(AudioManager.GetInstance() != null)
				{
					AudioManager.GetInstance().StopLoop("UICountUp");
				}
				return;
			}
			
			// The next rank's lower threshold becomes the start point, so that step's bar starts
			// at zero width.
			int nextRank = GetRankPoint(irank+1);
			
			//Rankが上がっていない場合はここまでis_rankup
			//Rankが上がっていた、予めセットしておいたNextPointをもとにゲージを更新する。
			barUpdateSub(irank+1,nextRank,inowpoint);

		});
	}

	/// <summary>
	/// Sets the remaining-points display to its start value at once, then after the delay starts
	/// the gauge chain from preRank and prePoint toward nowPoint.
	/// </summary>
	void barUpdate(float delay)
	{
		GameUIDigitIndicatorController valueView;
		if(isWin)
		{
			valueView = winRemainLabel;
		}
		else
		{
			valueView = loseRemainLabel;
		}
		
		int remainPoint = Mathf.Max(rangeMax-prePoint,0);
		valueView.SetValue(remainPoint);
	
		//アニメーションチェーン開始
		ABGActionDelay.Action(delay).Play(delegate() 
		{
			barUpdateSub(preRank,prePoint,nowPoint);
		});
	}
	
	/// <summary>
	/// Opens the dialog for a win or a loss. It resets the chosen dialog's parts to hidden, then
	/// fades the overlay and window in (or snaps them when not animated), and calls
	/// didFinishDelegate afterwards. The overlay collider stays off until ShowResult, so taps are
	/// ignored until the result is laid out.
	/// </summary>
	public void Show(bool bwin,PvpResultUIController parent = null, bool animated = true, float delay = 0, Action didFinishDelegate = null, Action closeDelegate = null)
	{
	    // Cancel old animation if it has not stopped
	    if (showingAnimation != null)
	        showingAnimation.Stop();
	    overlay.GetComponent<Collider>().enabled = false;
	    
	    parentUI = parent;
	    
	    didCloseDelegate = closeDelegate;
	    
        //Win?
	    isWin = bwin;
        if (isWin == true)
        {
            window = winDialog;
            loseContainer.SetActive(false);
            winContainer.SetActive(true);
            winDialog.SetActive(true);
            winBackground.SetActive(false);       //!< 背景画像 表示
            winParticle.SetActive(false);         //!< 金テーマ画像 表示
            winRanking.SetActive(false);
            winRankingUpReward.SetActive(false);
            winTapToNext.SetActive(false);
            winPointContainer.Hide(false);        //!< 獲得ポイント ヒット
            rankupNode.SetActive(false);          //!< 昇格 ヒット
            noRankingUpRewardLabel.gameObject.SetActive(false);
            rewardDialog.Hide(false);             //!< 報酬ダイアログ ヒット
            // Near-zero alpha and half scale are the start values the appear tween fades and
            // scales from.
            GameUIUtility.SetAlphaRecursively(winDialog.gameObject, 0.001f);
            winDialog.transform.localScale = Vector3.one * 0.5f;
            // Dialog y is reset to 0; the reveal sequence later moves it up.
            winDialog.transform.localPosition = new Vector3(winDialog.transform.localPosition.x, 0f, winDialog.transform.localPosition.z);
        }
        else
        {
			window = loseDialog;
			winContainer.SetActive(false);
            loseContainer.SetActive(true);
           	loseDialog.SetActive(true);
           	loseBackground.SetActive(false);
			loseParticle.SetActive(false);
			loseReward.SetActive(false);
			loseDialog.transform.localPosition = new Vector3(loseDialog.transform.localPosition.x, 0f, loseDialog.transform.localPosition.z);
        }
	    
	    if (animated)
	    {
	        // Setting up animation, make the window invisible
	        GameUIUtility.SetAlpha(overlay, 0.001f);
	        // The overlay fades in over half of this time.
	        const float overlayTime = 0.3f;		//!< オーバーレイ時間
	       
	        
	        //Step1    オーバーレイと獲得ポイントゲージ時間
	        showingAnimation = ABGActionSet.Action
	        (
                ABGActionNGUITweenColorAlpha.Action(overlay, overlayTime / 2, 0.001f, 1f)
	        );
	        
	        //勝
	        if(isWin == true)
	        {
	        	
	        	
	        	//Stpe2    ダイヤログ上昇・アニメーションタイミング
	        	((ABGActionSet)showingAnimation).AddAction
	        	(
	        	ABGActionSequential.Action
		        (            
		        	ABGActionDelay.Action(animationParams.winAppear.delay),
					ABGActionSet.Action
	                (
	                    ABGActionNGUITweenColorAlphaRecursive.ActionTo(winDialog, animationParams.winAppear.duration, 1f),
	                    ABGActioniTween.Action(winDialog, "ScaleTo", "time", animationParams.winAppear.duration, "scale", Vector3.one, "islocal", true, "easetype", animationParams.winAppear.easeType),
	                    ABGActionNGUITweenColorAlphaRecursive.ActionTo(winDialog, animationParams.winAppear.duration, 1f)
	               )
		         ),
	        	//header内王冠エフェクト
	        	//締め背景エフェクト
	        	
		        ABGActionSequential.Action
		        (
		        	ABGActionDelay.Action(animationParams.winParticleAppear.delay),
	                ABGActionActivate.Action(winParticle, true)
	       		)
	       	);
	       	    }
	        else
	        {
	        	//負
	        	
	        	// Stpe2    ダイヤログ上昇・アニメーションタイミング
	        	((ABGActionSet)showingAnimation).AddAction
	        	(
		        ABGActionSequential.Action
		        (            
		        	ABGActionDelay.Action(animationParams.loseAppear.delay),
					
					ABGActionSet.Action
	                (
	                )
		        ),
		        ABGActionSequential.Action
		        (
		        	ABGActionDelay.Action(animationParams.loseParticleAppear.delay),
	                ABGActionActivate.Action(loseParticle, true)
	       		)
	       		);
	       	    }
	        
	        // didFinishDelegate runs after the whole intro set finishes.
	        showingAnimation.Play(delegate()
	        {
	        	if(didFinishDelegate != null)
	        	{
	            	didFinishDelegate();
	            }
	        });
	    }
	    else
	    {
	        // Snaps straight to the end state and calls didFinishDelegate at once.
	        GameUIUtility.SetAlpha(overlay, 1f);
	        GameUIUtility.SetAlphaRecursively(window, 1f);
	        window.transform.localScale = Vector3.one;
	        
	        if(didFinishDelegate != null)
	        {
	            didFinishDelegate();
	        }
	    }
	}
	
	/// <summary>
	/// Stops the intro and clears running particle effects. It then deactivates this object and
	/// calls the close delegate, after a 0.4 s fade when animated.
	/// </summary>
	public void HideDialog(bool animated)
	{
	    if (showingAnimation != null)
	        showingAnimation.Stop();
	    // An inactive object has nothing to hide, and in that case the close delegate is not
	    // called.
	    if (!gameObject.activeSelf)
	    	return;
  		//Effectの停止
  		//締め・ランクアップ
  		ParticleSystem[] effects = rankupEffect.GetComponents<ParticleSystem>();
  		// Only ParticleSystem components on the effect object itself are checked, not those on its
  		// children; each playing one is stopped and cleared.
  		foreach(ParticleSystem effect in effects)
  		{
  			if (effect.isPlaying)
  			{
	  			effect.Stop();
	  			effect.Clear();
  			}
  		}
  		//Win
  		effects = winEffect.GetComponents<ParticleSystem>();
  		foreach(ParticleSystem effect in effects)
  		{
  			if (effect.isPlaying)
  			{
	  			effect.Stop();
	  			effect.Clear();
  			}
  		}
  		//Lose
  		effects = loseEffect.GetComponents<ParticleSystem>();
  		foreach(ParticleSystem effect in effects)
  		{
  			if (effect.isPlaying)
  			{
	  			effect.Stop();
	  			effect.Clear();
  			}
  		}
  		
  		
	    if (animated)
	    {
	    	const float hideTime = 0.4f;
	            
	        showingAnimation =
	            ABGActionSet.Action
	            (
	                ABGActionNGUITweenColorAlphaRecursive.ActionTo(gameObject, hideTime, 0.001f)
	            );
	        
	        showingAnimation.Play(delegate()
	        {
	            gameObject.SetActive(false);
	            if (didCloseDelegate != null)
	                didCloseDelegate();
	        });
	    }
	    else
	    {
	        gameObject.SetActive(false);
	        
	        if (didCloseDelegate != null)
	            didCloseDelegate();
	    }
	}
	
	//結果リクエスト経由の折返し処理
	public void ShowResult(bool isVictory)
	{
          
		// SetUp must come first, because the win and lose setups and the gauge read the rank range
		// and point fields it fills.
		SetUp();

		//シーケンス開始
		if(isVictory == true)
		{
			winNode.SetActive(true);
			WinSetUp();
   	   		StartWinSequence();
		}
		else
		{
			loseNode.SetActive(true);
			loseSetUp();
			StartLoseSequence();
		}
		
	   	// Overlay taps are accepted only from this point on.
	   	overlay.GetComponent<Collider>().enabled = true;

	}
	
	/// <summary>
	/// Reveal after a win: the background fade and the dialog move to y 150 run together, then the
	/// ranking block slides in, then the tap-to-next prompt fades in.
	/// </summary>
	void StartWinSequence()
	{
		
		showingWinAnimation =
            ABGActionSequential.Action
            (
                ABGActionSet.Action
                (
                    ABGActionSequential.Action
                    (
						ABGActionDelay.Action(animationParams.winBackgroundAppear.delay),
						ABGActionActivate.Action(winBackground, true),
						ABGActionNGUITweenColorAlphaRecursive.Action
	                    (
	                    	winBackground,
	                        animationParams.winBackgroundAppear.duration,
	                        0.001f,
	                        1f
	                   	)
	                ),
                    ABGActionSequential.Action
                    (
                        ABGActionDelay.Action(animationParams.winMove.delay),
                        ABGActioniTween.Action(winDialog, "MoveTo", "time", animationParams.winMove.duration, "y", 150f, "islocal", true, "easetype", animationParams.winMove.easeType)
                    )
                )
           );
        var winRankingAppear = ABGActionSet.Action
        (
        	ABGActionSequential.Action
            (
                ABGActionDelay.Action(animationParams.winRankingAppear.delay),
                ABGActionActivate.Action(winRanking, true),
				ABGActionMethod.Action(delegate()
						{
							// The ranking panel is pushed 640 units to the right so the tween
							// slides it back to x 0.
							winRanking.transform.localPosition = winRanking.transform.localPosition + new Vector3(640, 0, 0);
						}),
                ABGActioniTween.Action(winRanking, "MoveTo", "time", animationParams.winRankingAppear.duration, "x", 0f, "islocal", true, "easetype", animationParams.winRankingAppear.easeType)
            )
        );
        // The reward panel slides in with a sound for a ranking reward or an NPC reward; with
        // neither, the no-reward label is shown instead.
        if (parentUI != null && parentUI.rankingResult != null && parentUI.rankingResult.reward != null)
    	{
    		//ランキング表示
    		winRankingAppear.AddAction
    		(
                ABGActionSequential.Action
	            (
	                ABGActionDelay.Action(animationParams.winRankingUpRewardAppear.delay),
	                ABGActionActivate.Action(winRankingUpReward, true),
					ABGActionMethod.Action(delegate()
						{
							winRankingUpReward.transform.localPosition = winRankingUpReward.transform.localPosition + new Vector3(640, 0, 0);
							if(AudioManager.GetInstance() != null)
							{
								AudioManager.GetInstance().PlaySE("StageClear", 1f, 1f, 0, 0);
							}
						}),
	                ABGActioniTween.Action(winRankingUpReward, "MoveTo", "time", animationParams.winRankingUpRewardAppear.duration, "x", 0f, "islocal", true, "easetype", animationParams.winRankingUpRewardAppear.easeType)
	            )
    		);
    	}
    	else if (parentUI != null && parentUI.npcReward != null)
    	{
    		winRankingAppear.AddAction
    		(
                ABGActionSequential.Action
	            (
	                ABGActionDelay.Action(animationParams.winRankingUpRewardAppear.delay),
	                ABGActionActivate.Action(winRankingUpReward, true),
					ABGActionMethod.Action(delegate()
						{
							winRankingUpReward.transform.localPosition = winRankingUpReward.transform.localPosition + new Vector3(640, 0, 0);
							if(AudioManager.GetInstance() != null)
							{
								AudioManager.GetInstance().PlaySE("StageClear", 1f, 1f, 0, 0);
							}
						}),
	                ABGActioniTween.Action(winRankingUpReward, "MoveTo", "time", animationParams.winRankingUpRewardAppear.duration, "x", 0f, "islocal", true, "easetype", animationParams.winRankingUpRewardAppear.easeType)
	            )
    		);
    	}
        else
        {
            winRankingAppear.AddAction
            (
                ABGActionActivate.Action(noRankingUpRewardLabel.gameObject, true)
            );
        }
          
        showingWinAnimation.AddAction
        (
        	winRankingAppear,
            ABGActionDelay.Action(animationParams.winTapToNextAppear.delay),
            ABGActionActivate.Action(winTapToNext, true),
            ABGActionNGUITweenColorAlphaRecursive.Action(winTapToNext, animationParams.winTapToNextAppear.duration, 0.001f, 1f)
        );
         
        // Clearing the field on completion tells DidPressOverlay the reveal is over.
        showingWinAnimation.Play(() => { showingWinAnimation = null; });
	}
	
	/// <summary>
	/// Puts each element at the end state of StartWinSequence; the reward panel is shown only when
	/// the ranking result carries a reward.
	/// </summary>
	void SkipShowingWinAnimation()
	{
	    winBackground.SetActive(true);
	    winRanking.SetActive(true);
	    winRankingUpReward.SetActive(parentUI != null && parentUI.rankingResult != null && parentUI.rankingResult.reward != null);
	    winTapToNext.SetActive(true);
	    winDialog.transform.localScale = Vector3.one;
	    winDialog.transform.localPosition = new Vector3(winDialog.transform.localPosition.x, 150f, winDialog.transform.localPosition.z);
	    GameUIUtility.SetAlphaRecursively(winBackground, 1f);
	    winRanking.transform.localPosition = new Vector3(0f, winRanking.transform.localPosition.y, winRanking.transform.localPosition.z);
	    winRankingUpReward.transform.localPosition = new Vector3(0f, winRankingUpReward.transform.localPosition.y, winRankingUpReward.transform.localPosition.z);
	    GameUIUtility.SetAlphaRecursively(winTapToNext, 1f);
	}
	
	/// <summary>
	/// Reveal after a loss: the background fade and the dialog move to y 100 run together, then the
	/// participation reward slides in from +640 when present.
	/// </summary>
	void StartLoseSequence()
	{
		
		showingLoseAnimation =
            ABGActionSequential.Action
            (
                ABGActionSet.Action
                (
                    ABGActionSequential.Action
                    (
						ABGActionDelay.Action(animationParams.loseBackgroundAppear.delay),
						ABGActionActivate.Action(loseBackground, true),
						ABGActionNGUITweenColorAlphaRecursive.Action
	                    (
	                    	loseBackground,
	                        animationParams.loseBackgroundAppear.duration,
	                        0.001f,
	                        1f
	                   )
					),
					ABGActionSequential.Action
					(
                        ABGActionDelay.Action(animationParams.loseMove.delay),
                        ABGActioniTween.Action(loseDialog, "MoveTo", "time", animationParams.loseMove.duration, "y", 100f, "islocal", true, "easetype", animationParams.loseMove.easeType)
                    )
                )
            );
          
        if (parentUI != null && parentUI.pvpRewards != null && parentUI.pvpRewards.appearance != null)
    	{
    		showingLoseAnimation.AddAction
    		(
                ABGActionSequential.Action
	            (
	                ABGActionDelay.Action(animationParams.loseRewardAppear.delay),
	                ABGActionActivate.Action(loseReward, true),
                	ABGActionMethod.Action(delegate()
						{
							loseReward.transform.localPosition = loseReward.transform.localPosition + new Vector3(640, 0, 0);
						}),
	                ABGActioniTween.Action(loseReward, "MoveTo", "time", animationParams.loseRewardAppear.duration, "x", 0f, "islocal", true, "easetype", animationParams.loseRewardAppear.easeType)
	            )
    		);
    	}
          
        showingLoseAnimation.Play(() => { showingLoseAnimation = null; });
	}
	
	/// <summary>
	/// End state of StartLoseSequence; here the reward panel's visibility follows the ranking
	/// result's reward.
	/// </summary>
	void SkipShowingLoseAnimation()
	{
	    loseBackground.SetActive(true);
	    loseReward.SetActive(parentUI != null && parentUI.rankingResult != null && parentUI.rankingResult.reward != null);
	    loseDialog.transform.localScale = Vector3.one;
	    loseDialog.transform.localPosition = new Vector3(loseDialog.transform.localPosition.x, 100f, loseDialog.transform.localPosition.z);
	    GameUIUtility.SetAlphaRecursively(loseBackground, 1f);
	    loseReward.transform.localPosition = new Vector3(0f, loseReward.transform.localPosition.y, loseReward.transform.localPosition.z);
	}
   
	private bool IsRankUp()
	{
        return isRankup;
	}
	
	/// <summary>
	/// Shows the rank-up panel with the rank's title name, plays its sound and raises the OnRankUp
	/// Lua event. After a loss it also jumps the win gauge and the remaining count to their final
	/// values over 0.01 s.
	/// </summary>
	private void ActivateRankUpDialog(int rank)
	{
		rankupNode.SetActive(true);
   	  	PvpRankTableJSON rankup=PvpManager.GetInstance().GetRankTable(rank);
   	  	shougouLabel.Text = rankup.name;
   	  	if(AudioManager.GetInstance() != null)
		{
	   	  	AudioManager.GetInstance().PlaySE("RankUp", 1f, 1f, 0, 0);
		}
   	  	PLLuaManager.GetInstance().RaiseEvent("OnRankUp");
   	  	
   	  	
   	    if(isWin == false)
        {
	        //表示ポイントを一旦0にして、アップ時のアニメーション
		    float progTime = 0.01f;
	
		    //値
		    winRemainLabel.SetValue(0f);
	     	winRemainLabel.StartProgress(progTime,finalRemain);
	        
	        //ゲージ
	        Vector3 tgtScl = new Vector3(0,barBaseY,1);
			Vector3 finScl = new Vector3(finalScl,barBaseY,1);
			
		    //効果音
			ABGActionNGUITweenScale.Action(winBarObj, progTime ,tgtScl,finScl).Play(delegate()
			{
				if(AudioManager.GetInstance() != null)
				{
					AudioManager.GetInstance().StopLoop("UICountUp");
				}
			});

       	}
   	  	
	}
	
    /// <summary>
    /// Walks all descendants depth-first, logging each name and deactivating any that carries an
    /// NGUI UITweener; it still descends into children it has just deactivated.
    /// </summary>
    void FindChildAndAnimOff(Transform parent)
    {
        foreach (Transform child in parent)
        {
        	Debug.Log(child.gameObject.name);
       		UITweener tween = child.gameObject.GetComponent<UITweener>();         // NGUI
       		if (tween != null )
       		{
       			child.gameObject.SetActive(false);
       		}
        
			//自身のチェック
            FindChildAndAnimOff(child);   //自身を再起呼び出しする
        }
    }
   
	/// <summary>
	/// Handles one overlay tap and advances one stage. Each branch does one thing and returns, and
	/// only when every stage is done does it fall through to NextDialog.
	/// </summary>
	private void DidPressOverlay()
	{
		if(AudioManager.GetInstance() != null)
		{
	    	AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0, 0);
		}

	    if (isWin)
	    {
	        // Still showing animation
	        if (showingWinAnimation != null)
	        {
	           showingWinAnimation.Stop();
	           SkipShowingWinAnimation();
	           showingWinAnimation = null;
	           return;
	        }
	        else if (!winRankingContainer.IsHidden())
	        {
	            // The next tap slides the ranking out, shows the points panel, and starts the
	            // gauge with no delay once that panel is shown.
	            winRankingContainer.HideToOppositeSide(true, delegate() {winPointContainer.Show(true, delegate(){barUpdate(0f);});});
	            return;
	        }
	    }
	    else
	    {
	        // Still showing animation
	        if (showingLoseAnimation != null)
	        {
	            // After a loss, one tap skips the reveal and the next one closes the dialog.
	            showingLoseAnimation.Stop();
	            SkipShowingLoseAnimation();
	            showingLoseAnimation = null;
	        }
	        else
	            HideDialog(true);
	        // Every lose tap returns here, so the steps below run only after a win.
	        return;
	    }
	    
        //小ダイアログ表示中かチェック
        if (rankupNode.activeSelf == true)
        {
            //UITweenerを持つ子Objectを非表示にする
            FindChildAndAnimOff(rankupNode.transform);
        }
	    
	    //ゲージのアニメーション中 
	    if(barAnimPlaying == true)
	    {
	    	//止める
	    	barAnim.Stop();
	    	// A tap during the gauge snaps the bar to finalScl and the count to finalRemain,
	    	// skipping any remaining rank steps.
	    	barAnimPlaying = false;
	    
	    	//finalScl
	    	Vector3 scl = new Vector3(finalScl, barBaseY, 1);
	    	barAnim = ABGActionNGUITweenScale.ActionTo(winBarObj,0.01f,scl);
	    	
	    	barAnim.Play(delegate ()
	                {
	                	barAnim = null;
	                });
			if(AudioManager.GetInstance() != null)
			{
		    	AudioManager.GetInstance().StopLoop("UICountUp");
			}
			
			if(isWin)
			{
		    	winRemainLabel.StopProgress();
	    		winRemainLabel.SetValue(finalRemain);
	    	}
	    	else
	    	{
	    		barAnim = ABGActionNGUITweenScale.ActionTo(loseBarObj,0.01f,scl);
	    		barAnim.Play(delegate ()
	                	{
	                		barAnim = null;
	                	});	
                loseRemainLabel.StopProgress();
                loseRemainLabel.SetValue(finalRemain);
	    	}
	    	
	    	
	    	//ランクアップ終了フラグを見てだす
	    	if(isWin && IsRankUp() && !isRankUpFinish)
	    	{
	    		// When a rank-up is pending, the panel opens on this same tap.
	    		ActivateRankUpDialog(nowRank);
	       		isRankUpFinish = true;		
	    	}

	    	return;
	    }
	    
	    //ランクアップ終了フラグを見てだす
	    //負けてたらとばす
	    if(IsRankUp() && !isRankUpFinish)
	    {
	    	//成功ならWindow移動
	    	if (isWin)
	    	{
	    		// Rank-up not yet shown once the gauge is done: hide the win contents and open the
	    		// rank-up panel.
	    		winNode.SetActive(false);
	    	}
	    	else
	    	{
                loseDialog.SetActive(false);
	    		//隠してるから
	    		winDialog.SetActive(true);
	    		winNode.SetActive(false);
	    		winSprite.SetActive(false);
	    	}
	       	isRankUpFinish = true;
	       	ActivateRankUpDialog(nowRank);
	       	return;
	    }
	    
	    // All stages done: go on to the reward dialog or close.
	    NextDialog();
	}
	
	/// <summary>
	/// Acts only while winContents is still shown. With an NPC reward the dialog closes directly;
	/// otherwise winContents slides out, the reward dialog opens, and closing it hides this dialog.
	/// </summary>
	private void NextDialog()
	{
		if(winContents.IsHidden()==false)
		{
			//報酬ダイアログ
			//ランキング報酬がなければ閉じます
			if(parentUI != null && parentUI.npcReward != null)
			{
				HideDialog(true);
			}
			else
			{
				winContents.HideToOppositeSide(true, delegate() {rewardDialog.Show(parentUI,true,0, null, delegate(){HideDialog(true);});});
			}
		}
	}
	
	private void ExitGame()
	{
		// Requests leaving the labyrinth. When the request answers, the InGameUIController on the
		// TopUIRoot object returns to the lobby; nothing happens if either is missing.
		Labyrinth.GetInstance().ExitLabyrinthRequest(delegate(LabyrinthResult result)
        {
			GameObject gameUIRoot = GameObject.Find("TopUIRoot");
			if(gameUIRoot != null)
			{
				InGameUIController inGameUIController = gameUIRoot.GetComponent<InGameUIController>();
                      
				if(inGameUIController != null)
				{
					inGameUIController.ReturnToLobby();
				}
			}
			
        },false);
	}
}
