/*
 * Runs the multi-step exit from a labyrinth run, plus a continue request, against the server, and
 * turns the responses into a LabyrinthResult for the caller's callback. ExitLabyrinth and
 * ExitPvpLabyrinth each start a chain that can pass through GetTraversalEventRewards,
 * OpenBingoCells and FinishToOpenBingoCells, and every path ends in FinishToExitLabyrinth. Each
 * step records its stage and its raw response text in PlayerPrefs-backed properties, so a chain
 * started again after an interruption skips finished stages and reuses their stored text. A failed
 * request calls its own step again with the same arguments. FinishToExitLabyrinth clears all
 * stored state once it has handed off the result.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using LitJson;
using FiveRocksUnity;

public class InGameNetworkManager : MonoBehaviour 
{
    /// <summary>
    /// Stages of the exit chain, in the order they complete. The steps compare stages with &gt;=,
    /// so the numeric order must match the call order. A stage counts as done only when its stored
    /// response text is also present.
    /// </summary>
    public enum ExitLabyrinthProgress
    {
        NotYetStarted = 0,
        FinishedToExitLabyrinth = 1,
        FinishedToGetTraversalEventRewards = 2,
        FinishedToOpenBingoCells = 3,
    }
    
    #region Consts

    /// <summary>
    /// PlayerPrefs keys for the stage and the stored response texts; renaming one orphans any value
    /// already saved on a device under the old key.
    /// </summary>
    private const string exitLabyrinthProgressKey = "ExitLabyrinthProgress";
    private const string exitLabyrinthResponseKey = "ExitLabyrinthResponse";
    private const string exitPvpLabyrinthResponseKey = "ExitPvpLabyrinthResponse"; 
    private const string openBingoCellsResponseKey = "OpenBingoCellsResponse";
    private const string getTraversalEventRewardsResponseKey = "GetTraversalEventRewardsResponse";

    #endregion

    #region Properties
 
    /// <summary>
    /// Reads and writes go straight through to PlayerPrefs, and a missing value reads as
    /// NotYetStarted; writes reach disk through the PlayerPrefs.Save calls that follow each stage.
    /// </summary>
    private ExitLabyrinthProgress exitLabyrinthProgress
    {
        get
        {
            int progress = PlayerPrefs.GetInt(exitLabyrinthProgressKey, (int)ExitLabyrinthProgress.NotYetStarted);
            return (ExitLabyrinthProgress)progress;
        }
        set
        {
            PlayerPrefs.SetInt(exitLabyrinthProgressKey, (int)value);
        }
    }
    
    private string exitLabyrinthResponse
    {
        get
        {
            string response = PlayerPrefs.GetString(exitLabyrinthResponseKey, string.Empty);
            return response;
        }
        set
        {
            PlayerPrefs.SetString(exitLabyrinthResponseKey, value);
        }
    }

    /// <summary>
    /// Raw text of the traverse-reward response; FinishToExitLabyrinth reads its traverse_rewards
    /// back when a region newly opens.
    /// </summary>
    private string getTraversalEventRewardsResponse
    {
        get
        {
            string response = PlayerPrefs.GetString(getTraversalEventRewardsResponseKey, string.Empty);
            return response;
        }
        set
        {
            PlayerPrefs.SetString(getTraversalEventRewardsResponseKey, value);
        }
    }

    /// <summary>
    /// Raw text of the bingo open response; it is empty when no cells were opened, and then
    /// FinishToOpenBingoCells skips all bingo handling.
    /// </summary>
    private string openBingoCellsResponse
    {
        get
        {
            string response = PlayerPrefs.GetString(openBingoCellsResponseKey, string.Empty);
            return response;
        }
        set
        {
            PlayerPrefs.SetString(openBingoCellsResponseKey, value);
        }
    }

    /// <summary>
    /// Unlike the other responses, this one is held in memory only, so its skip check in
    /// ExitPvpLabyrinth and its choice of parse path in FinishToExitLabyrinth apply only within the
    /// current run of the app.
    /// </summary>
    private string exitPvpLabyrinthResponse;

    #endregion

    #region Methods

    private void Start()
    {
    }
    
    /// <summary>
    /// Starts the normal exit chain. It sends the exit request unless a stored response shows that
    /// step is already done, then moves on to GetTraversalEventRewards, which uses cleared to
    /// decide whether bingo cells are opened.
    /// </summary>
    public void ExitLabyrinth(Action<LabyrinthResult> cb, bool cleared, string labyrinthAction)
    {
        Action nextSequence = delegate()
        {
            this.GetTraversalEventRewards(cb, cleared);
        };
        
        // Skipping needs both the stage and a non-empty stored response; if the stage was saved
        // but the text is empty, the request is sent again.
        if(this.exitLabyrinthProgress >= ExitLabyrinthProgress.FinishedToExitLabyrinth && !string.IsNullOrEmpty(this.exitLabyrinthResponse))
        {
            nextSequence();
            return;
        }

        NetworkRequest request = PLNetworkManager.Instance.ExitLabyrinth(cleared, labyrinthAction);
        request.Send(
            (response) =>
            {
                // Stage and text are stored and saved before moving on, so if the app stops during
                // a later step, a new call resumes at the traverse-reward step.
                this.exitLabyrinthProgress = ExitLabyrinthProgress.FinishedToExitLabyrinth;
                this.exitLabyrinthResponse = response.text;
                PlayerPrefs.Save();
                nextSequence();
            },
            (response) =>
            {   
                // Retries at once with the same arguments, with no count or delay, until a request
                // succeeds.
                this.ExitLabyrinth(cb, cleared, labyrinthAction);
            }
        );
    }

    /// <summary>
    /// PvP variant of the exit. It sends an NPC or player exit request, then opens bingo cells on a
    /// Won or Died result and otherwise goes straight to FinishToExitLabyrinth; this path has no
    /// traverse-reward step.
    /// </summary>
    public void ExitPvpLabyrinth(Action<LabyrinthResult> cb, PvpResultType pvpResultType, int damage)
    {
        Action nextSequence = delegate()
        {
            if (pvpResultType == PvpResultType.Won || pvpResultType == PvpResultType.Died)
            {
                this.OpenBingoCells(cb);
            }
            else
            {
                this.FinishToExitLabyrinth(cb);
            }
        };

        if (this.exitLabyrinthProgress >= ExitLabyrinthProgress.FinishedToExitLabyrinth && !string.IsNullOrEmpty(this.exitPvpLabyrinthResponse))
        {
            nextSequence();
            return;
        }

        JSONLabyrinthData data = Labyrinth.GetInstance().mJSONLabyrinthData;

        NetworkRequest request;
        // An npclv_id of 1 or more marks an NPC opponent, and the request carries that id as text;
        // otherwise the request carries the damage value instead. Example: npclv_id 0 selects
        // PvpExitRequest.
        if (data.pvpOpponent.npclv_id >= 1)
        {
            request = PLNetworkManager.Instance.PvpNpcExitRequest(data.pvpProgressID, data.pvpOpponent.npclv_id.ToString(), (int)pvpResultType);
        }
        else
        {
            request = PLNetworkManager.Instance.PvpExitRequest(data.pvpProgressID, (int)pvpResultType, damage);
        }

        request.Send(
            (response) =>
            {
                this.exitLabyrinthProgress = ExitLabyrinthProgress.FinishedToExitLabyrinth;
                this.exitPvpLabyrinthResponse = response.text;
                nextSequence();
            },
            (response) =>
            {
                this.ExitPvpLabyrinth(cb, pvpResultType, damage);
            }
        );
    }

    /// <summary>
    /// Fetches the traversal-event rewards once per exit and stores the response; isCleared then
    /// routes the chain to OpenBingoCells or straight to FinishToExitLabyrinth.
    /// </summary>
    private void GetTraversalEventRewards(Action<LabyrinthResult> cb, bool isCleared)
    {
        Action nextSequence = delegate()
        {
            if (isCleared)
            {
                this.OpenBingoCells(cb);
            }
            else
            {
                this.FinishToExitLabyrinth(cb);
            }
        };

        if(this.exitLabyrinthProgress >= ExitLabyrinthProgress.FinishedToGetTraversalEventRewards && !string.IsNullOrEmpty(this.getTraversalEventRewardsResponse))
        {
            nextSequence();
            return;
        }
        
        NetworkRequest request = PLNetworkManager.Instance.LabyrinthTraverseRewardRequest();
        request.Send(
            (response) =>
            {
                this.exitLabyrinthProgress = ExitLabyrinthProgress.FinishedToGetTraversalEventRewards;
                this.getTraversalEventRewardsResponse = response.text;
                PlayerPrefs.Save();
                nextSequence();
            },
            (response) =>
            {   
                this.GetTraversalEventRewards(cb, isCleared);
            },
            string.Empty
        );
    }

    /// <summary>
    /// Opens, in one request, every hidden cell of the active bingo card whose mission is
    /// accomplished, then continues to FinishToOpenBingoCells. With no active card id, or when the
    /// fetched card is null, it continues without setting the stage.
    /// </summary>
    private void OpenBingoCells(Action<LabyrinthResult> cb)
    {
        Action nextSequence = delegate()
        {
            this.FinishToOpenBingoCells(cb);
        };
        
        if (this.exitLabyrinthProgress >= ExitLabyrinthProgress.FinishedToOpenBingoCells && !string.IsNullOrEmpty(this.openBingoCellsResponse))
        {
            nextSequence();
            return;
        }

        string cardId = BingoManager.GetInstance().activeCardID;
        if (null != cardId && !string.IsNullOrEmpty(cardId))
        {
            BingoManager.GetInstance().GetBingoCard(
                cardId,
                (card) =>
                {
                    if (null == card) {
                        nextSequence();
                        return;
                    }

                    List<BingoCellCoordinate> cellCoordinates = new List<BingoCellCoordinate>();
                    bool isAllCleardAllRewarded = false;
                    bool isAllClearedCurrent = false;
                    if (!isAllCleardAllRewarded && !isAllClearedCurrent)
                    {
                        // Open completed cells.
                        foreach (BingoCellData cell in card.cells)
                        {
                            // Example: on a card where cells A, B and C are hidden and only the
                            // missions of A and C are accomplished, the coordinates of A and C are
                            // sent.
                            if (BingoStatus.Hidden == cell.status && LabyrinthMissionManager.IsAccomplished(cell.mission.class_id, cell.mission.id))
                            {
                                cellCoordinates.Add(new BingoCellCoordinate(cell.x, cell.y));
                            }
                        }
                    }

                    // Only a non-empty list is sent. With no cells to open, the stage is still
                    // marked done with an empty response, so a resumed chain does not fetch the
                    // card again.
                    if(cellCoordinates.Count >= 1)
                    {
                        BingoIDComponentJSON idComponent = new BingoIDComponentJSON(cardId);
                        NetworkRequest request = PLNetworkManager.Instance.BingoOpenRequest(idComponent.bundle_id, idComponent.card_id, cellCoordinates.ToArray());
                        request.Send(
                            (response) =>
                            {
                                FiveRocks.TrackEvent("ビンゴ", "穴開け", cardId, null, 0L);

                                this.exitLabyrinthProgress = ExitLabyrinthProgress.FinishedToOpenBingoCells;
                                this.openBingoCellsResponse = response.text;
                                PlayerPrefs.Save();
                                nextSequence();
                            },
                            (response) =>
                            {
                                // A retry re-enters OpenBingoCells, which fetches the card again
                                // and rebuilds the cell list before resending.
                                this.OpenBingoCells(cb);
                            },
                            string.Empty
                        );
                    }
                    else
                    {
                        this.exitLabyrinthProgress = ExitLabyrinthProgress.FinishedToOpenBingoCells;
                        this.openBingoCellsResponse = string.Empty;
                        PlayerPrefs.Save();
                        nextSequence();
                    }
                },
                () => {
                    // When the card cannot be fetched, the step is marked done with no response,
                    // and the chain continues without bingo results.
                    this.exitLabyrinthProgress = ExitLabyrinthProgress.FinishedToOpenBingoCells;
                    this.openBingoCellsResponse = string.Empty;
                    PlayerPrefs.Save();
                    nextSequence();
                },
                true
            );
        }
        else
        {
            nextSequence();
            return;
        }
    }

    /// <summary>
    /// Reads the stored bingo open response. When it holds result.bingo.progress_before, this
    /// method rebuilds the card as it was before opening, credits any line rewards to the profile,
    /// fetches the card again and wraps cb so the result carries the previous card, the new card
    /// and the rewards. If any piece is missing, it falls through to a plain FinishToExitLabyrinth.
    /// </summary>
    private void FinishToOpenBingoCells(Action<LabyrinthResult> cb)
    {
        if (!string.IsNullOrEmpty(this.openBingoCellsResponse))
        {
            JsonData json = JsonMapper.ToObject(this.openBingoCellsResponse);
            if (json["result"].Keys.Contains("bingo"))
            {
                json = json["result"]["bingo"];
                if (json.Keys.Contains("progress_before"))
                {
                    BingoProgressJSON progress = JsonMapper.ToObject<BingoProgressJSON>(json["progress_before"].ToJson());
                    BingoCardData prevCardData = new BingoCardData(progress.bundle, progress.card, progress);

                    if (null == prevCardData.id)
                    {
                        this.FinishToExitLabyrinth(cb);
                        return;
                    }

                    // Compile received bingo rewards
                    BingoLineRewardJSON[] rewards = null;
                    if(json.Keys.Contains("rewards"))
                    {
                        rewards = JsonMapper.ToObject<BingoLineRewardJSON[]>(json["rewards"].ToJson());
                        foreach(BingoLineRewardJSON reward in rewards)
                        {
                            ProfileManager.GetInstance().currentProfile.UpdateReceivedMonstersAndMaterials(reward.content);
                        }
                    }

                    BingoManager.GetInstance().GetBingoCard(
                        prevCardData.id,
                        (newCardData) =>
                        {
                            // Wraps cb so that FinishToExitLabyrinth builds the result first and
                            // this lambda then adds the bingo fields before passing it on.
                            this.FinishToExitLabyrinth((labyrinthResult) =>
                                {
                                    labyrinthResult.prevBingoCardData = prevCardData;
                                    labyrinthResult.newBingoCardData = newCardData;
                                    labyrinthResult.receivedBingoRewards = rewards;
                                    cb(labyrinthResult);
                                }
                            );
                        },
                        () =>
                        {
                            this.FinishToExitLabyrinth(cb);
                        },
                        true
                    );

                    return;
                }
            }
        }

        this.FinishToExitLabyrinth(cb);
    }

    /// <summary>
    /// Parses whichever exit response is held and collects drops, bonuses, mission rewards and
    /// reward updates, then decides whether a region newly opened. It then refreshes the profile,
    /// and in that callback credits all rewards and calls cb with the LabyrinthResult.
    /// </summary>
    private void FinishToExitLabyrinth(Action<LabyrinthResult> cb)
    {
        Profile currentProfile = ProfileManager.GetInstance().currentProfile;

        // Parse response
        JsonData json = null;
        string resultJSON = string.Empty;
        PvpResultJSON pvpResult = null;
        // A non-empty PvP response takes priority. In that case resultJSON stays empty, so drops,
        // bonuses, mission rewards and labyrinth_id keep their defaults and only pvpResult is
        // filled.
        if (string.IsNullOrEmpty(this.exitPvpLabyrinthResponse))
        {
            json = JsonMapper.ToObject(this.exitLabyrinthResponse);
            resultJSON = json["result"].ToJson();
        }
        else
        {
            json = JsonMapper.ToObject(this.exitPvpLabyrinthResponse);
            if (json["result"].Keys.Contains("pvp"))
            {
                pvpResult = JsonMapper.ToObject<PvpResultJSON>(json["result"]["pvp"].ToJson());
                if (null != pvpResult.pvprewards && null != pvpResult.pvprewards.daily)
                {
                    currentProfile.preferences.lastReceivedPvpDailyReward = pvpResult.pvprewards.daily;
                }
            }
        }

        // At this point json still holds the whole response. It is reused below for the result and
        // the update contents, so this line must come before those reassignments.
        Update[] updates = NetworkResponse.ParseJsonToUpdates(json["updates"].ToJson());

        // Update profile from response
        ContentJSON[] contents = null;
        float goldAbilityBonusPercent = 0f;
        float expAbilityBonusPercent = 0f;
        int goldBase = 0;
        int expBase = 0;
        string lastLabyrinthId = null;
        LabyrinthMissionRewardJSON[] labyrinthMissionRewards = null;
        if (!(string.IsNullOrEmpty(resultJSON)))
        {
            json = JsonMapper.ToObject(resultJSON);

            if (json.Keys.Contains("drops")  && null != json["drops"])
            {
                contents = JsonMapper.ToObject<ContentJSON[]>(json["drops"].ToJson());
            }

            if (json.Keys.Contains("percent_gold_bonus"))
            {
                // InvariantCulture keeps the dot as the decimal separator whatever the device
                // locale, so "12.5" reads as 12.5.
                goldAbilityBonusPercent = float.Parse(json["percent_gold_bonus"].ToJson(), CultureInfo.InvariantCulture);
            }
            else
            {
                goldAbilityBonusPercent = 0f;
            }

            if (json.Keys.Contains("percent_exp_bonus"))
            {
                expAbilityBonusPercent = float.Parse(json["percent_exp_bonus"].ToJson(), CultureInfo.InvariantCulture);
            }
            else
            {
                expAbilityBonusPercent = 0f;
            }

            if (json.Keys.Contains("gold_base"))
            {
                goldBase = int.Parse(json["gold_base"].ToJson());
            }
            else
            {
                goldBase = 0;
            }

            if (json.Keys.Contains("exp_base"))
            {
                expBase = int.Parse(json["exp_base"].ToJson());
            }
            else
            {
                expBase = 0;
            }

            if (json.Keys.Contains("labyrinth_id"))
            {
                lastLabyrinthId = (string)json["labyrinth_id"];
            }

            if (json.Keys.Contains("missions") && null != json["missions"])
            {
                labyrinthMissionRewards = JsonMapper.ToObject<LabyrinthMissionRewardJSON[]>(json["missions"].ToJson());
            }
        }

        ContentJSON regionReward = null;
        ContentJSON labyrinthReward = null;
        // Update URIs are matched by substring, and each update fills at most one branch; a later
        // update of the same kind replaces an earlier reward.
        foreach (Update update in updates)
        {
            json = JsonMapper.ToObject(update.content);

            if (true == update.uri.Contains("/region/reward") && null != json["reward"])
            {
                // Region complete.
                regionReward = JsonMapper.ToObject<ContentJSON>(json["reward"].ToJson());

                if (null != regionReward && regionReward.stone > 0)
                {
                    FiveRocks.TrackEvent("アセット", "獲得・賢者の石", "エリアクリアボーナス", string.Empty, "Amount", regionReward.stone);
                }
            }
            else if (true == update.uri.Contains("/labyrinth/reward") && null != json["reward"])
            {
                // Traversal Boss Complete.
                labyrinthReward = JsonMapper.ToObject<ContentJSON>(json["reward"].ToJson());
            }
            else if (true == update.uri.Contains("/region/show") && null != json["region"])
            {
                //Unlock
                RegionJSON nextRegion = JsonMapper.ToObject<RegionJSON>(json["region"].ToJson());
                bool isNewOpen = false; // New region open.

                // Scans the region's labyrinths in order and stops at the first uncleared one. The
                // region counts as newly opened only when all its labyrinths are cleared and the
                // last one is the labyrinth just exited, and either this is its first clear or its
                // continent is a traversal-event continent. Example: clear counts 3, 2, 1 with the
                // last id equal to labyrinth_id opens the region; counts 3, 0, 1 stop at the
                // second labyrinth.
                for (int i = 0; i < nextRegion.labyrinths.Length; i++)
                {
                    if (0 == nextRegion.labyrinths[i].clear_count)
                    {
                        // This area has not been completed.
                        break;
                    }

                    // Last region in area
                    if (i == nextRegion.labyrinths.Length - 1 && nextRegion.labyrinths[i].id == lastLabyrinthId)
                    {
                        // Completed for the first time
                        if (1 == nextRegion.labyrinths[i].clear_count)
                        {
                            isNewOpen = true;
                            break;
                        }

                        ContinentJSON continent = ContinentManager.GetInstance().FindContinentIncludesRegion(nextRegion.id);
                        if (continent != null && ContinentManager.GetInstance().IsContinentForTraversalEvent(continent.id))
                        {
                            isNewOpen = true;
                            break;
                        }
                    }
                }

                if (isNewOpen)
                {
                    currentProfile.lastClearedRegionID = nextRegion.id;

                    // Parse traversal event's reward
                    TraversalEventRewardJSON[] lastTraversalEventRewards = null;
                    // Reads the traverse_rewards array from the response stored by
                    // GetTraversalEventRewards and keeps it on the profile; when the key is
                    // absent, null is stored.
                    json = JsonMapper.ToObject(this.getTraversalEventRewardsResponse);
                    json = JsonMapper.ToObject(json["result"].ToJson());
                    if(json.Keys.Contains("traverse_rewards"))
                    {
                        lastTraversalEventRewards = JsonMapper.ToObject<TraversalEventRewardJSON[]>(json["traverse_rewards"].ToJson());
                    }
                    currentProfile.lastTraversalEventRewards = lastTraversalEventRewards;

                    // Send FiveRocks event log
                    FiveRocks.TrackEvent("進行度", "エリアアンロック", nextRegion.id, null, 0L);

                    // Rounds the rank down to a multiple of five for a bucket label. Rank 23 gives
                    // 23 / 5 = 4, and 4 × 5 = 20, so the label is "Rank20~24".
                    int rankForLog = currentProfile.rank;
                    rankForLog /= 5;
                    rankForLog *= 5;
                    FiveRocks.TrackEvent("進行度", nextRegion.id + "アンロック", "Rank" + rankForLog.ToString() + "~" + (rankForLog + 4).ToString(), null, 0L);
                }
            }
        }

        // Update profile and show rewards
        ProfileManager.GetInstance().UpdateProfile(
            () =>
            {
                currentProfile.UpdateReceivedMonstersAndMaterials(contents);
                currentProfile.UpdateReceivedMonstersAndMaterials(regionReward);
                currentProfile.UpdateReceivedMonstersAndMaterials(labyrinthReward);

                if(null != labyrinthMissionRewards)
                {
                    foreach(LabyrinthMissionRewardJSON missionReward in labyrinthMissionRewards)
                    {
                        currentProfile.UpdateReceivedMonstersAndMaterials(missionReward.content);
                    }
                }

                // Uses the traversal rewards stored on the profile, which this method sets only
                // when a region newly opens.
                if(null != currentProfile.lastTraversalEventRewards)
                {
                    foreach (TraversalEventRewardJSON reward in currentProfile.lastTraversalEventRewards)
                    {
                        currentProfile.UpdateReceivedMonstersAndMaterials(reward.reward);
                    }
                }

                LabyrinthResult labyrinthResult = new LabyrinthResult();
                labyrinthResult.drops = contents;
                labyrinthResult.labyrinthMissionRewards = labyrinthMissionRewards;
                labyrinthResult.regionReward = regionReward;
                labyrinthResult.labyrinthReward = labyrinthReward;
                labyrinthResult.goldAbilityBonusPercent = goldAbilityBonusPercent;
                labyrinthResult.expAbilityBonusPercent = expAbilityBonusPercent;
                labyrinthResult.goldBase = goldBase;
                labyrinthResult.expBase = expBase;
                labyrinthResult.pvpResult = pvpResult;
                cb(labyrinthResult);
            }
        );

        // Runs right after UpdateProfile is called; the callback works from values already
        // captured in locals and on the profile.
        this.ResetExitLabyrinthProgress();
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Clears the stage and every stored response. It does not call PlayerPrefs.Save itself, so a
    /// caller that needs the reset on disk must save afterwards, as FinishToExitLabyrinth does.
    /// </summary>
    public void ResetExitLabyrinthProgress()
    {
        this.exitLabyrinthProgress = ExitLabyrinthProgress.NotYetStarted;
        this.exitLabyrinthResponse = string.Empty;
        this.exitPvpLabyrinthResponse = string.Empty;
        this.getTraversalEventRewardsResponse = string.Empty;
        this.openBingoCellsResponse = string.Empty;
    }
    
    /// <summary>
    /// Sends the continue request, reads count from the result, refreshes the profile, and then
    /// passes the count to success. On failure, an alert offers either a retry, which calls this
    /// method again with the same arguments, or cancel.
    /// </summary>
    public void ContinueLabyrinth(Action<int> success, Action cancel, string labyrinthAction)
    {
        NetworkRequest request = PLNetworkManager.Instance.ContinueLabyrinth(labyrinthAction);
        request.Send(
            (response) =>
            {
                JsonData json = JsonMapper.ToObject(response.result);
                int count = (int)json["count"];

                // Update profile
                ProfileManager.GetInstance().UpdateProfile(
                    () =>
                    {
                        success(count);
                    }
                );
            },
            (response) =>
            {
                PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:029", response.error,
                    () =>
                    {
                        // Retry
                        this.ContinueLabyrinth(success, cancel, labyrinthAction);
                    },
                    () =>
                    {
                        // Cancel
                        cancel();                       
                    }
                );
            }
        );
    }
    #endregion
}//InGameNetworkManager
