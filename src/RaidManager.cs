/*
 * Client-side wrapper for the raid endpoints. Each public method builds a request through
 * PLNetworkManager, sends it, parses the LitJson result on success and passes typed values to the
 * caller's callbacks. Most failure handlers open a network-error alert whose retry button
 * re-enters the same public method, some through a private Retry helper, so the user can retry any
 * number of times or cancel. ExitRaidRequest also raises reward flags on RegionManager and
 * LabyrinthManager, and waits for a profile refresh before it reports. Apart from its lazily built
 * singleton, the class keeps no state.
 */
using System;
using UnityEngine;

public class RaidManager
{
    /// <summary>
    /// Built on the first GetInstance call and kept from then on; nothing here clears it.
    /// </summary>
    private static RaidManager instance = null;

    public static RaidManager GetInstance()
    {
        if (instance == null)
        {
            instance = new RaidManager();
        }
        return instance;
    }

    /// <summary>
    /// Passes the parsed event to success, or null when the response has no "event". A failure
    /// shows an alert; the user can re-send the request or cancel.
    /// </summary>
    public void ShowRaidEventRequest(Action<RaidEvent> success, Action cancel)
    {
        NetworkRequest request = PLNetworkManager.Instance.ShowRaidEvent();
        request.Send(
            response =>
            {
                success(GetRaidEventFromResponse(response));
            },
            response =>
            {
                PLNetworkManager.ShowNetworkErrorAlertView(
                    "通信に失敗しました",
                    response.error,
                    () =>
                    {
                        RetryShowRaidEventRequest(success, cancel);
                    },
                    () =>
                    {
                        if (cancel != null)
                        {
                            cancel();
                        }
                    });
            });
    }

    /// <summary>
    /// Reads the top-level "event" object. A missing key or a JSON null gives null; otherwise the
    /// subtree is turned back into JSON text with ToJson, mapped onto RaidEventJSON and wrapped in
    /// a RaidEvent.
    /// </summary>
    private RaidEvent GetRaidEventFromResponse(NetworkResponse response)
    {
        LitJson.JsonData data = LitJson.JsonMapper.ToObject(response.result);

        if (data.Keys.Contains("event") == true &&
        data["event"] != null)
        {
            RaidEventJSON jsonEvent = LitJson.JsonMapper.ToObject<RaidEventJSON>(data["event"].ToJson());

            return new RaidEvent(jsonEvent);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Exists so the alert's retry button re-enters ShowRaidEventRequest with the same callbacks;
    /// each retry builds a new request object.
    /// </summary>
    private void RetryShowRaidEventRequest(Action<RaidEvent> success, Action cancel) { ShowRaidEventRequest(success, cancel); }

    /// <summary>
    /// Follows the same request-and-alert pattern as ShowRaidEventRequest, with 047 in the alert
    /// text. success receives null when the reply has no "raid" object.
    /// </summary>
    public void ShowRaidNotifyRequest(Action<Raid> success, Action cancel)
    {
        NetworkRequest request = PLNetworkManager.Instance.ShowRaidNotify();
        request.Send(
            response =>
            {
                success(GetRaidFromResponse(response));
            },
            response =>
            {
                PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:047", response.error,
                    () =>
                    {
                        RetryShowRaidNotifyRequest(success, cancel);
                    },
                    () =>
                    {
                        if (cancel != null)
                        {
                            cancel();
                        }
                    }
                );
            });
    }

    /// <summary>
    /// Parses like GetRaidEventFromResponse, but uses the "raid" key and maps it through RaidJSON
    /// into a Raid.
    /// </summary>
    private Raid GetRaidFromResponse(NetworkResponse response)
    {
        LitJson.JsonData data = LitJson.JsonMapper.ToObject(response.result);

        if (data.Keys.Contains("raid") == true &&
        data["raid"] != null)
        {
            RaidJSON jsonRaid = LitJson.JsonMapper.ToObject<RaidJSON>(data["raid"].ToJson());

            Raid raid = new Raid(jsonRaid);

            return raid;
        }
        else
        {
            return null;
        }
    }

    private void RetryShowRaidNotifyRequest(Action<Raid> success, Action cancel) { ShowRaidNotifyRequest(success, cancel); }

    /// <summary>
    /// Enters a raid with the chosen bot helper, team number and BP amount. On success it reads
    /// each optional field, falling back to a default when the field is missing or JSON null, then
    /// branches on "killed". success and killed are called directly, so both must be non-null;
    /// cancel may be null.
    /// </summary>
    public void EnterRaidRequest(
        string raid_id, string bot_user_id, string bot_monster_id, int team_number, int bpAmount,
        Action<string, int, int> success,
        Action cancel,
        Action<string> killed)
    {
        NetworkRequest request = PLNetworkManager.Instance.EnterRaid(raid_id, bot_user_id, bot_monster_id, team_number, bpAmount);
        request.Send(
            response =>
            {
                // Defaults for omitted fields: no labyrinth text, boss life 0, turn count 0 and
                // not killed.
                string labyrinthJSON = null;
                int bossLife = 0;
                int turnCount = 0;
                bool bKilled = false;
                // Used for the killed callback when the server sends killed true without a
                // killed_message.
                string killedMessage = "すでに討伐されています。";
                LitJson.JsonData data = LitJson.JsonMapper.ToObject(response.result);
                if (data.Keys.Contains("labyrinth") && data["labyrinth"] != null)
                {
                    labyrinthJSON = data["labyrinth"].ToJson();
                }
                if (data.Keys.Contains("boss_life") && data["boss_life"] != null)
                {
                    bossLife = (int)data["boss_life"];
                }
                if (data.Keys.Contains("turn_count") && data["turn_count"] != null)
                {
                    turnCount = (int)data["turn_count"];
                }
                if (data.Keys.Contains("killed") && data["killed"] != null)
                {
                    bKilled = (bool)data["killed"];
                }
                if (data.Keys.Contains("killed_message") && data["killed_message"] != null)
                {
                    killedMessage = (string)data["killed_message"];
                }
                // Example: {"killed":true} alone calls killed with the default message and never
                // calls success. {"boss_life":5000,"turn_count":3} calls success(null, 5000, 3).
                if (!bKilled)
                {
                    success(labyrinthJSON, bossLife, turnCount);
                }
                else
                {
                    killed(killedMessage);
                }
            },
            response =>
            {
                PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:048", response.error,
                    () =>
                    {
                        RetryEnterRaidRequest(raid_id, bot_user_id, bot_monster_id, team_number, bpAmount, success, cancel, killed);
                    },
                    () =>
                    {
                        if (cancel != null)
                        {
                            cancel();
                        }
                    }
                );
            });
    }

    /// <summary>
    /// Retry helper; it re-sends the enter request with exactly the original arguments and
    /// callbacks.
    /// </summary>
    private void RetryEnterRaidRequest(
        string raid_id, string bot_user_id, string bot_monster_id, int team_number, int bpAmount,
        Action<string, int, int> success,
        Action cancel,
        Action<string> killed) { EnterRaidRequest(raid_id, bot_user_id, bot_monster_id, team_number, bpAmount, success, cancel, killed); }

    /// <summary>
    /// Leaves a raid and sends whether it was cleared plus the labyrinth action string. It then
    /// builds a LabyrinthResult from the reply. cancel defaults to null and goes straight to the
    /// alert as its cancel action.
    /// </summary>
    public void ExitRaidRequest(
        string raid_id,
        bool cleared,
        string labyrinth_action,
        Action<LabyrinthResult> success,
        Action cancel = null)
    {
        NetworkRequest request = PLNetworkManager.Instance.ExitRaid(raid_id, cleared, labyrinth_action);
        request.Send(
            response =>
            {
                // Defaults for omitted fields: not killed, no drops, no last-shot record and
                // rescue not allowed.
                bool killed = false;
                ContentJSON[] drops = null;
                RaidHistory last_shot = null;
                bool canRequestRescue = false;

                LitJson.JsonData data = LitJson.JsonMapper.ToObject(response.result);

                if (data.Keys.Contains("killed") == true && data["killed"] != null)
                {
                    killed = (bool)data["killed"];
                }
                if (data.Keys.Contains("drops") == true && data["drops"] != null)
                {
                    drops = LitJson.JsonMapper.ToObject<ContentJSON[]>(data["drops"].ToJson());
                }
                if (data.Keys.Contains("last_shot") == true && data["last_shot"] != null)
                {
                    RaidHistoryJSON jsonRaidHistory = LitJson.JsonMapper.ToObject<RaidHistoryJSON>(data["last_shot"].ToJson());
                    last_shot = new RaidHistory(jsonRaidHistory);
                }
                if (data.Keys.Contains("can_help_request") == true && data["can_help_request"] != null)
                {
                    canRequestRescue = (bool)data["can_help_request"];
                }

                // These four values are optional, and each missing key gives 0. Each value is
                // turned back into text with ToJson and then parsed. The floats use the invariant
                // culture, so 12.5 parses as 12.5 under any device locale.
                float goldAbilityBonusPercent = data.Keys.Contains("percent_gold_bonus") ? float.Parse(data["percent_gold_bonus"].ToJson(), System.Globalization.CultureInfo.InvariantCulture) : 0f;
                float expAbilityBonusPercent = data.Keys.Contains("percent_exp_bonus") ? float.Parse(data["percent_exp_bonus"].ToJson(), System.Globalization.CultureInfo.InvariantCulture) : 0f;

                int goldBase = data.Keys.Contains("gold_base") ? int.Parse(data["gold_base"].ToJson()) : 0;
                int expBase = data.Keys.Contains("exp_base") ? int.Parse(data["exp_base"].ToJson()) : 0;

                // An update whose uri mentions a region or labyrinth reward raises the matching
                // flag. hasRegionReward is kept in PlayerPrefs and gates ShowRegionRewardRequest,
                // which only contacts the server while the flag is set.
                foreach (var update in response.updates)
                {
                    data = LitJson.JsonMapper.ToObject(update.content);

                    if(update.uri.Contains("/region/reward"))
                    {
                        RegionManager.GetInstance().hasRegionReward = true;
                    }
                    else if (update.uri.Contains("/labyrinth/reward"))
                    {
                        LabyrinthManager.GetInstance().hasLabyrinthReward = true;
                    }
                }
                // success runs inside UpdateProfile's completion callback, after the profile
                // refresh, using values captured from the parse above.
                ProfileManager.GetInstance().UpdateProfile(() =>
                {
                    LabyrinthResult newResult = new LabyrinthResult();
                    newResult.killed = killed;
                    newResult.canRequestRescue = canRequestRescue;
                    newResult.drops = drops;
                    newResult.last_shot = last_shot;
                    newResult.goldAbilityBonusPercent = goldAbilityBonusPercent;
                    newResult.expAbilityBonusPercent = expAbilityBonusPercent;
                    newResult.goldBase = goldBase;
                    newResult.expBase = expBase;

                    success(newResult);
                });
            },
            response =>
            {
                PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:049", response.error,
                    () =>
                    {
                        RetryExitRaidRequest(raid_id, cleared, labyrinth_action, success, cancel);
                    },
                    cancel
                );
            });
    }

    /// <summary>
    /// Retry helper that re-sends the exit request with the same flags, action string and
    /// callbacks.
    /// </summary>
    private void RetryExitRaidRequest(
        string raid_id,
        bool cleared,
        string labyrinth_action,
        Action<LabyrinthResult> success,
        Action cancel) { ExitRaidRequest(raid_id, cleared, labyrinth_action, success, cancel); }

    /// <summary>
    /// Fetches the helper players. success receives one RaidPlayer per container, or null when
    /// "helpers" is missing, JSON null or empty. On failure the request is re-sent at once, with no
    /// alert and no cancel path, until one succeeds.
    /// </summary>
    public void ShowRaidHelpListRequest(Action<RaidPlayer[]> success)
    {
        NetworkRequest request = PLNetworkManager.Instance.ShowRaidHelpList();
        request.Send(
            response =>
            {
                // Reads the result through the captured request's response rather than the
                // callback argument.
                LitJson.JsonData data = LitJson.JsonMapper.ToObject(request.response.result);

                if (data.Keys.Contains("helpers") && data["helpers"] != null && data["helpers"].Count > 0)
                {
                    RaidPlayerJSONContainer[] containers = LitJson.JsonMapper.ToObject<RaidPlayerJSONContainer[]>(data["helpers"].ToJson());

                    RaidPlayer[] results = Array.ConvertAll(containers, container => new RaidPlayer(container));
                    success(results);
                }
                else
                {
                    success(null);
                }
            },
            response =>
            {
                ShowRaidHelpListRequest(success);
            });
    }

    /// <summary>
    /// Asks the listed bots to help on a raid. The reply is not parsed, so success carries no data;
    /// cancel may be null.
    /// </summary>
    public void RaidHelpRequest(
        string raid_id,
        string[] inBotIDs,
        Action success,
        Action cancel)
    {
        NetworkRequest request = PLNetworkManager.Instance.RaidHelpRequest(raid_id, inBotIDs);
        request.Send(
            response =>
            {
                success();
            },
            response =>
            {
                PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:051", response.error,
                    () =>
                    {
                        RetryRaidHelpRequest(raid_id, inBotIDs, success, cancel);
                    },
                    () =>
                    {

                        if (cancel != null)
                        {
                            cancel();
                        }
                    }
                );
            });
    }

    private void RetryRaidHelpRequest(
        string raid_id,
        string[] inBotIDs,
        Action success,
        Action cancel) { RaidHelpRequest(raid_id, inBotIDs, success, cancel); }

    /// <summary>
    /// Recovers BP on the server. success only signals completion, and cancel may be null.
    /// </summary>
    public void RecoverBPRequest(
        Action success,
        Action cancel)
    {
        NetworkRequest request = PLNetworkManager.Instance.RecoverBP();
        request.Send(
            response =>
            {
                success();
            },
            response =>
            {
                PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:052", response.error,
                    () =>
                    {
                        RetryRecoverBPRequest(success, cancel);
                    },
                    () =>
                    {
                        if (cancel != null)
                        {
                            cancel();
                        }
                    }
                );
            });
    }

    private void RetryRecoverBPRequest(Action success, Action cancel) { RecoverBPRequest(success, cancel); }

    /// <summary>
    /// Get Raid (stage) object that matching Raid ID. region_id is required every time.
    /// </summary>
    public void GetRaidObjectByID(string region_id, string raid_ID, Action<Raid> success, Action notFound = null)
    {
        // Loads the whole region through RegionManager, whose failure path retries silently, so
        // nothing is reported until a region request succeeds.
        RegionManager.GetInstance().ShowRegionRequest(region_id, 
        (obj) =>
        {
            // Builds a Raid for each stage in order and returns at the first whose id equals
            // raid_ID, so duplicate ids resolve to the earliest. When none match, notFound runs if
            // given; otherwise the caller hears nothing.
            foreach(RaidJSON stage in obj.raids)
            {
                Raid resultStage = new Raid(stage);
                if (resultStage.id == raid_ID)
                {
                    success(resultStage);
                    return;
                }
            }

            // Failed
            if (notFound != null)
            {
                notFound();
            }
        });
    }


    /// <summary>
    /// Fetches raid results. success gets null when "RaidResults" is absent or JSON null. The
    /// alert's retry calls this method again directly, and cancel is handed to the alert unchanged.
    /// </summary>
    public void GetRaidResultList(Action<RaidResultJSON[]> success, Action cancel)
    {
        NetworkRequest request = PLNetworkManager.Instance.GetRaidResultListRequest();
        request.Send(
            response =>
            {
                RaidResultJSON[] raidResults = null;

                var data = LitJson.JsonMapper.ToObject(request.response.result);
                if (data.Keys.Contains("RaidResults") == true && data["RaidResults"] != null)
                {
                    raidResults = LitJson.JsonMapper.ToObject<RaidResultJSON[]>(data["RaidResults"].ToJson());
                }
                success(raidResults);
            },
            response =>
            {
                PLNetworkManager.ShowNetworkErrorAlertView("討伐結果を取得できませんでした。", response.error,
                    () =>
                    {
                        GetRaidResultList(success, cancel);
                    },
                    cancel
                );
            });
    }

    /// <summary>
    /// Same pattern for one raid's result: it sends the raid ID, reads the "RaidResult" key and
    /// gives success null when that key is absent.
    /// </summary>
    public void ReceiveRaidResult(string raidID, Action<ReceivedRaidResultJSON> success, Action cancel)
    {
        NetworkRequest request = PLNetworkManager.Instance.ReceiveRaidResultRequest(raidID);
        request.Send(
            response =>
            {
                ReceivedRaidResultJSON raidResult = null;

                var data = LitJson.JsonMapper.ToObject(request.response.result);
                if (data.Keys.Contains("RaidResult") == true && data["RaidResult"] != null)
                {
                    raidResult = LitJson.JsonMapper.ToObject<ReceivedRaidResultJSON>(data["RaidResult"].ToJson());
                }
                success(raidResult);
            },
            response =>
            {
                PLNetworkManager.ShowNetworkErrorAlertView("討伐結果を取得できませんでした。", response.error,
                    () =>
                    {
                        ReceiveRaidResult(raidID, success, cancel);
                    },
                    cancel
                );
            });
    }
}
