/*
 * Shows a dialog for the labyrinth missions whose ids appear in a reward array, up to two, with
 * sounds and timed steps. Show stores the close callback and passes the rewards to ShowSetting.
 * ShowSetting uses GetClearType to choose which mission windows to show, then schedules window,
 * stamp and reward-dialog steps through delay actions. Each reward dialog's close callback moves
 * the sequence forward and sets the isEndCheck flags. An overlay press is accepted only after both
 * flags are set; it fades everything out, deactivates the dialog and runs the stored callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MissionResultDialogController : MonoBehaviour
{
	[SerializeField] private GameObject objAccomplished;
	[SerializeField] private GameObject objOverlay;
	/// <summary>
	/// Fields ending in _1 belong to the upper window and _2 to the lower one; when only the second
	/// mission is cleared, the upper window shows missions[1] and the lower one stays hidden.
	/// </summary>
	[SerializeField] private GameObject objMission_1;
	[SerializeField] private GameObject objMission_2;
	[SerializeField] private GameObject objFlagBlue_1;
	[SerializeField] private GameObject objFlagRed_1;
	[SerializeField] private GameObject objFlagBlue_2;
	[SerializeField] private GameObject objFlagRed_2;
	[SerializeField] private GameObject objClearStamp_1;
	[SerializeField] private GameObject objClearStamp_2;
	[SerializeField] private UISysFontLabel labelMissionName_1;
	[SerializeField] private UISysFontLabel labelMissionName_2;
	[SerializeField] private UISysFontLabel labelProgressCount_1;
	[SerializeField] private UISysFontLabel labelProgressCount_2;
	[SerializeField] private RewardContainer rewardContainer_1;
	[SerializeField] private RewardContainer rewardContainer_2;
	[SerializeField] private UISysFontLabel labelRewardName_1;
	[SerializeField] private UISysFontLabel labelRewardName_2;
	/// <summary>
	/// Each SE delay counts from the moment its element is scheduled to appear, and an empty SE
	/// name skips that sound.
	/// </summary>
	[SerializeField] private float accomplishedAppearSEDelay;
	[SerializeField] private string accomplishedAppearSE;
	[SerializeField] private float missionAppearSEDelay;
	[SerializeField] private string missionAppearSE;
	[SerializeField] private float clearStampAppearSEDelay;
	[SerializeField] private string clearStampAppearSE;
    /// <summary>
    /// Timings are in seconds: window 1 appears at 0.8; in the Both case window 2 appears at 1.6
    /// and stamp 1 at 2.4, otherwise stamp 1 appears at 1.6; each reward dialog opens 0.8 after its
    /// stamp.
    /// </summary>
    private const float fCLEAR_ANIME_WAIT_TIME = 0.8f;
    private const float fWINDOW_1_MOVE_WAIT_TIME = 0.8f;
    private const float fWINDOW_2_MOVE_WAIT_TIME = 0.8f;
    private const float fSTAMP_ANIME_WAIT_TIME = 0.8f;
    private const float fREWORD_WINDOW_WAIT_TIME = 0.3f;

    /// <summary>
    /// Set by Show and invoked by CallDidCloseDelegate after the dialog is deactivated, including
    /// when there is nothing to show.
    /// </summary>
    private Action didCloseDelegate;
    /// <summary>
    /// Set by RewardDialogEnd once a window's reward dialog has closed; DidPressOverlay closes the
    /// dialog only when both are true, and SetActiveFalseAll clears them.
    /// </summary>
    private bool isEndCheck_1 = false;
    private bool isEndCheck_2 = false;

    /// <summary>
    /// Action overlay animation token. Retained to stop animation in case of accccidental double call.
    /// </summary>
    private QUABERENAction showingAnimation;

    /// <summary>
    /// Widgets faded on close and their alpha before the fade, put back on the next show.
    /// </summary>
    private UIWidget[] fadeWidgets;
    /// <summary>
    /// Parallel to fadeWidgets: fadeAlphas[i] holds the alpha of fadeWidgets[i] before the fade.
    /// </summary>
    private float[] fadeAlphas;
    /// <summary>
    /// None means no shown mission was rewarded; Mission_1 and Mission_2 mean only one was; Both
    /// means the upper and lower windows are both used.
    /// </summary>
    private enum eClearType
    {
        None,
        Mission_1,
        Mission_2,
        Both,
        Max
    }
    private eClearType m_eClearType;

    private void Start()
	{
	}
	
	private void Update()
	{
	}

	/// <summary>
	/// Hides the dialog and both mission windows, resets the completion flags and stops any fade
	/// still running, leaving a state from which Show can start again.
	/// </summary>
	void SetActiveFalseAll ()
	{
		gameObject.SetActive (false);
		objMission_1.SetActive (false);
		objMission_2.SetActive (false);
        isEndCheck_1 = false;
        isEndCheck_2 = false;

        if(null != showingAnimation)
        {
            showingAnimation.Stop();
            showingAnimation = null;
        }
    }

	#region ui events
	#endregion

	#region public methods
	/// <summary>
	/// Puts the dialog in its hidden, reset state.
	/// </summary>
	public void Init()
	{
        SetActiveFalseAll ();
	}

	/// <summary>
	/// Shows the mission clear result diaog
	/// </summary>
    public void Show (LabyrinthMissionRewardJSON[] labyrinthMissionRewards, Action didCloseDelegate = null)
	{
        // Stored before ShowSetting runs, because ShowSetting may call it right away when nothing
        // matches.
        this.didCloseDelegate = didCloseDelegate;
        ShowSetting(labyrinthMissionRewards);
	}
	#endregion

	#region private methods

    void ShowSetting(LabyrinthMissionRewardJSON[] labyrinthMissionRewards)
    {

        MissionJSON mission_1 = null;
        MissionJSON mission_2 = null;
        // Only the first two missions of the current labyrinth are considered; with fewer, the
        // missing ones stay null and never match a reward.
        MissionJSON[] missions = Labyrinth.GetInstance().mJSONLabyrinthData.missions;
        if(null != missions && missions.Length >= 1)
        {
            mission_1 = missions[0];
        }
        if (null != missions && missions.Length >= 2)
        {
            mission_2 = missions[1];
        }

        //全てのミッション報酬から、今回のダイアログ表示対象を抽出
        m_eClearType = GetClearType(mission_1,mission_2,labyrinthMissionRewards);

        // The dialog opens only when at least one of the two missions has a matching reward entry;
        // otherwise it goes straight to the close path.
        if (null != labyrinthMissionRewards && labyrinthMissionRewards.Length > 0 && m_eClearType != eClearType.None)
        {
            // A previous close left the widgets faded to 0.001 alpha, so their saved alphas are
            // put back before the dialog is shown.
            RestoreFadeAlpha();
		    gameObject.SetActive(true);

            if (AudioManager.GetInstance() != null)
            {
                AudioManager.GetInstance().PlayJingle("EvolutionComplete");
            }

            QUABERENActionDelay.Action(accomplishedAppearSEDelay).Play(delegate 
            {
                if (AudioManager.GetInstance() != null && string.IsNullOrEmpty(accomplishedAppearSE) == false)
                {
                    AudioManager.GetInstance().PlaySE(accomplishedAppearSE, 1f);
                }
            });

            // The mission windows start appearing only after the accomplished animation wait, and
            // every later step is nested inside this callback.
            QUABERENActionDelay.Action(fCLEAR_ANIME_WAIT_TIME).Play(delegate
            {

                QUABERENActionDelay.Action(missionAppearSEDelay).Play(delegate
                {
                    if (AudioManager.GetInstance() != null && string.IsNullOrEmpty(missionAppearSE) == false)
                    {
                        AudioManager.GetInstance().PlaySE(missionAppearSE, 1f);
                    }
                });
                // With missions A and B and only B rewarded, the type is Mission_2 and the index
                // is 1, so the upper window shows B; in every other case it shows A.
                int nUpWindowIdx = eClearType.Mission_2 == m_eClearType ? 1 : 0;
                ShowSettingWindow(objMission_1, 
                                  Labyrinth.GetInstance().mJSONLabyrinthData.missions[nUpWindowIdx], 
                                  labelMissionName_1, 
                                  objFlagBlue_1, 
                                  objFlagRed_1, 
                                  labelProgressCount_1, 
                                  objClearStamp_1, 
                                  rewardContainer_1, 
                                  labelRewardName_1, 
                                  true);

                QUABERENActionDelay.Action(fWINDOW_1_MOVE_WAIT_TIME).Play(delegate 
                {
                    // Window 2 appears only when both missions were rewarded; its stamp is not set
                    // here but in RewardDialogEnd, after the first reward dialog closes.
                    if (m_eClearType == eClearType.Both)
                    {
                        QUABERENActionDelay.Action(missionAppearSEDelay).Play(delegate
                        {
                            if (AudioManager.GetInstance() != null && string.IsNullOrEmpty(missionAppearSE) == false)
                            {
                                AudioManager.GetInstance().PlaySE(missionAppearSE, 1f);
                            }
                        });

                        ShowSettingWindow(objMission_2, 
                                          Labyrinth.GetInstance().mJSONLabyrinthData.missions[1], 
                                          labelMissionName_2, 
                                          objFlagBlue_2, 
                                          objFlagRed_2, 
                                          labelProgressCount_2, 
                                          objClearStamp_2, 
                                          rewardContainer_2, 
                                          labelRewardName_2, 
                                          false);

                        QUABERENActionDelay.Action(fWINDOW_2_MOVE_WAIT_TIME).Play(delegate 
                        {
                            setClearStamp(Labyrinth.GetInstance().mJSONLabyrinthData.missions[0], objClearStamp_1, true);
                        });
                    }
                    else
                    {
                        // With a single cleared mission, the upper window gets its stamp right
                        // after the move wait, using the same mission index as the window.
                        setClearStamp(Labyrinth.GetInstance().mJSONLabyrinthData.missions[nUpWindowIdx], objClearStamp_1, true);
                    }
                });
            });
	    }
		else
		{
            // Nothing to show: the dialog resets and the caller's callback runs immediately.
            CallDidCloseDelegate ();
		}
    }

    /// <summary>
    /// クリアしたミッションと報酬から、表示タイプを返します。
    /// </summary>
    private eClearType GetClearType(MissionJSON mission_1, MissionJSON mission_2, LabyrinthMissionRewardJSON[] rewards)
    {
        // Each reward id is checked against both mission ids, so duplicates or unrelated rewards
        // don't matter; for example, rewards for B and C with missions A and B give Mission_2.
        eClearType eType = eClearType.None;

        //報酬配列に、ミッションのIDが含まれているかを見る
        bool bIsFind_1 = false;
        bool bIsFind_2 = false;
        // A null reward array leaves both flags false, so the result is None.
        if ( null != rewards )
        { 
            foreach(var reward in rewards )
            {
                if (null != mission_1 && mission_1.id.Equals(reward.id) )
                {
                    bIsFind_1 = true;
                }
                if (null != mission_2 && mission_2.id.Equals(reward.id))
                {
                    bIsFind_2 = true;
                }
            }
        }

        //全体的な方向性で、どの表示タイプが今回のダイアログ表示に適しているかを検索
        if ( bIsFind_1 && bIsFind_2 )
        {
            eType = eClearType.Both;
        }
        else if ( bIsFind_1 )
        {
            eType = eClearType.Mission_1;
        }
        else if ( bIsFind_2 )
        {
            eType = eClearType.Mission_2;
        }

        return eType;
    }

    /// <summary>
    /// Activates one mission window and fills in its name, flags, reward icon and "clear" text; the
    /// clear stamp stays hidden until setClearStamp runs.
    /// </summary>
    void ShowSettingWindow( GameObject objMission,
                            MissionJSON mission,
                            UISysFontLabel labelMissionName,
                            GameObject objFlagBlue,
                            GameObject objFlagRed,
                            UISysFontLabel labelProgressCount,
                            GameObject objClearStamp,
                            RewardContainer rewardContainer,
                            UISysFontLabel labelRewardName,
                            bool isUpWindow)
    {
        objMission.SetActive(true);
        objClearStamp.SetActive(false);


        // The "name" parameter takes priority; mission.name is used only when the parameter is
        // missing or empty.
        string missionName = mission.GetParameterString("name", string.Empty);
        if (missionName != string.Empty)
        {
            labelMissionName.Text = missionName;
        }
        else
        {
            labelMissionName.Text = mission.name;
        }


        objFlagBlue.SetActive(true);
        objFlagRed.SetActive(false);

        rewardContainer.SetUp(mission.reward, true, true);
        //報酬が宝箱ならラベルはそのまま
        //宝箱ではないならば、中身のアイテム名が入る
        RewardChest rewardChest = rewardContainer.GetChest();
        // A chest reward leaves the label blank until changeFlag opens the chest and writes the
        // item name; other rewards show their name right away.
        if (rewardChest != null)
        {
            labelRewardName.Text = " ";
        }
        else
        {
            labelRewardName.Text = Content.GetContentName(mission.reward);
        }

        string clearText = "クリア";
        labelProgressCount.Text = clearText;
    }

    /// <summary>
    /// Shows the stamp, plays its SE after a delay, then opens the shared reward dialog; closing
    /// that dialog calls RewardDialogEnd with the same window side.
    /// </summary>
    void setClearStamp(
        MissionJSON mission,
        GameObject objClearStamp,
        bool isUpWindow)
    {

        objClearStamp.SetActive(true);
        
        QUABERENActionDelay.Action(clearStampAppearSEDelay).Play(delegate 
        {
            if (AudioManager.GetInstance() != null && string.IsNullOrEmpty(clearStampAppearSE) == false)
            {
                AudioManager.GetInstance().PlaySE(clearStampAppearSE, 1f);
            }
        });

        QUABERENActionDelay.Action(fCLEAR_ANIME_WAIT_TIME).Play(delegate
        {

            // The title uses the same name rule as ShowSettingWindow: the "name" parameter if it
            // is not empty, otherwise mission.name.
            string title = string.Format("{0}",(!string.IsNullOrEmpty(mission.GetParameterString("name", string.Empty)))?mission.GetParameterString("name", string.Empty) : mission.name);
            string message = "報酬を獲得！";
            RewardDialogController.GetInstance().SetType(RewardDialogController.Type.Clear);
            RewardDialogController.ShowWithContent(mission.reward, true, title, message, true, 0f, null, delegate ()
            {
                RewardDialogEnd(isUpWindow);
            });

            // The chest in the window opens 0.3 seconds after the reward dialog is requested.
            QUABERENActionDelay.Action(fREWORD_WINDOW_WAIT_TIME).Play(delegate
            {
                changeFlag(isUpWindow);
            });
        });
    }

    /// <summary>
    /// Opens the window's reward chest and writes the reward name under it, and sets the progress
    /// label again; the upper window resolves its mission with the same index rule as ShowSetting.
    /// </summary>
    private void changeFlag(bool isUpWindow)
    {
        RewardChest rewardChest = null;
        UISysFontLabel rewardLabel = null;
        MissionJSON mission = null;
        UISysFontLabel labelProgressCount = null;

        // Index 1 only in the Mission_2-only case, matching nUpWindowIdx.
        int nMissonidx = eClearType.Mission_2 == m_eClearType ? 1 : 0;
        if ( isUpWindow )
        {
            rewardChest = rewardContainer_1.GetChest();
            rewardLabel = labelRewardName_1;
            mission = Labyrinth.GetInstance().mJSONLabyrinthData.missions[nMissonidx];
            labelProgressCount = labelProgressCount_1;
        }
        else
        {
            rewardChest = rewardContainer_2.GetChest();
            rewardLabel = labelRewardName_2;
            mission = Labyrinth.GetInstance().mJSONLabyrinthData.missions[1];
            labelProgressCount = labelProgressCount_2;
        }

        if (rewardChest != null)
        {
            rewardChest.Open();
            rewardLabel.Text = Content.GetContentName(mission.reward);
        }

        string clearText = "クリア";
        labelProgressCount.Text = clearText;
    }

    /// <summary>
    /// In the Both case, closing the upper window's reward dialog starts the lower window's stamp
    /// and its dialog; in the single-mission case it also marks the lower side as done, since there
    /// is none.
    /// </summary>
    private void RewardDialogEnd(bool isUpWindow)
    {
        if (isUpWindow)
        {
            isEndCheck_1 = true;

            //ダイアログ1の表示が終了したので、ダイアログ2の表示があるならば表示する
            if (m_eClearType == eClearType.Both)
            {
                setClearStamp(Labyrinth.GetInstance().mJSONLabyrinthData.missions[1], objClearStamp_2, false);
            }
            else
            {
                isEndCheck_2 = true;
            }
        }
        else
        {
            isEndCheck_2 = true;
        }
    }

    /// <summary>
    /// Overlay pressed. Hide dialog.
    /// </summary>
    private void DidPressOverlay ()
    {
        // Presses are ignored until every reward dialog has closed; the flags are reset at once so
        // a second press during the fade does nothing.
        if (isEndCheck_1 && isEndCheck_2)
        {
            isEndCheck_1 = false;
            isEndCheck_2 = false;
            if (AudioManager.GetInstance() != null)
            {
			    AudioManager.GetInstance ().PlaySE ("MenuConfirm");
		    }

            // Alphas are recorded before the tween lowers them, so RestoreFadeAlpha can put them
            // back on the next show.
            SaveFadeAlpha();
            float fAnimationTime = fREWORD_WINDOW_WAIT_TIME;
            showingAnimation = QUABERENActionSet.Action(new QUABERENAction[] {
                QUABERENActionNGUITweenColorAlpha.ActionTo(objOverlay, fAnimationTime, 0.001f),
                QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(objAccomplished, fAnimationTime, 0.001f),
                QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(objMission_1, fAnimationTime, 0.001f),
                QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(objMission_2, fAnimationTime, 0.001f),
            }).Play(delegate
            {
                // Cleared before the close so that SetActiveFalseAll does not stop an animation
                // that has already finished.
                showingAnimation = null;
                CallDidCloseDelegate();
            });
        }
    }

    /// <summary>
    /// Collects every UIWidget under the four faded roots, including inactive children, and records
    /// each widget's current alpha at the same index.
    /// </summary>
    private void SaveFadeAlpha()
    {
        List<UIWidget> widgets = new List<UIWidget>();
        foreach (GameObject obj in new GameObject[] { objOverlay, objAccomplished, objMission_1, objMission_2 })
        {
            widgets.AddRange(obj.GetComponentsInChildren<UIWidget>(true));
        }
        fadeWidgets = widgets.ToArray();
        fadeAlphas = new float[fadeWidgets.Length];
        for (int i = 0; i < fadeWidgets.Length; i++)
        {
            fadeAlphas[i] = fadeWidgets[i].color.a;
        }
    }

    /// <summary>
    /// Does nothing if no fade was saved; widgets destroyed since then are skipped.
    /// </summary>
    private void RestoreFadeAlpha()
    {
        if (null == fadeWidgets)
        {
            return;
        }
        for (int i = 0; i < fadeWidgets.Length; i++)
        {
            if (null != fadeWidgets[i])
            {
                Color c = fadeWidgets[i].color;
                c.a = fadeAlphas[i];
                fadeWidgets[i].color = c;
            }
        }
        // Cleared so the alphas are restored only once per fade.
        fadeWidgets = null;
        fadeAlphas = null;
    }

	/// <summary>
	/// Deactivates first, then notifies the caller, so the callback sees the dialog already hidden
	/// and reset.
	/// </summary>
	void CallDidCloseDelegate ()
	{
        SetActiveFalseAll ();
		if (didCloseDelegate != null) 
		{
			didCloseDelegate ();
		}
	}
	#endregion
}
