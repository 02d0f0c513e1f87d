/*
 * Fetches bot entries over the network through PLNetworkManager requests, parses the JSON replies
 * with LitJson into the container classes, and turns those into Bot, BotDetail and BotReward
 * objects whose string fields become enums. BotManager is a singleton created on first use; the
 * list call clears and refills the shared mBots list, while the detail and search calls hand their
 * results straight to callbacks. Each request sent through Send routes a failure to a network
 * error alert whose retry choice re-sends the same request with the same arguments and callbacks,
 * and whose other choice calls cancel if one was given. Reward collection runs in a fixed order:
 * read a notify response already attached to its request, gather reward and exp ids, send the
 * receive request, parse the rewards, refresh the profile, then call success.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// Raw shape of one bot entry as LitJson maps it; pending stays a string until the Bot constructor
/// converts it.
/// </summary>
public class BotJSONContainer
{
    public UserJSONContainer user;
    public MonsterJSON leader_monster;
    public bool is_friend;
    public string pending;
}

public class Bot
{
    public UserJSONContainer user;
    public MonsterJSON leader_monster;
    public bool is_friend;
    public PendingRequest request;
    
    public Bot()
    {
    }
    
    /// <summary>
    /// Only the exact string "sent" becomes SEND; any other value, including null when the key is
    /// absent, becomes RECEIVE.
    /// </summary>
    public Bot(BotJSONContainer inContainer)
    {
        user = inContainer.user;
        leader_monster = inContainer.leader_monster;
        is_friend = inContainer.is_friend;
        request = inContainer.pending == "sent" ? PendingRequest.SEND : PendingRequest.RECEIVE;
    }
}

public class BotDetailJSONContainer
{
    public UserJSONContainer user;
    public TeamJSON team;
    public MonsterJSON[] monsters;
    public bool is_friend;
    public string pending;
}

public class BotDetail
{
    public UserJSONContainer user;
    public TeamJSON team;
    public MonsterJSON[] monsters;
    public bool is_friend;
    public PendingRequest pending;
    
    public BotDetail()
    {
    }
    
    /// <summary>
    /// Converts pending by the same rule as Bot, so "sent" gives SEND and anything else gives
    /// RECEIVE.
    /// </summary>
    public BotDetail(BotDetailJSONContainer inContainer)
    {
        user = inContainer.user;
        team = inContainer.team;
        monsters = inContainer.monsters;
        is_friend = inContainer.is_friend;
        pending = inContainer.pending == "sent" ? PendingRequest.SEND : PendingRequest.RECEIVE;
    }
}

public class BotRewardJSONContainer
{
    public string id;
    public BotJSONContainer bot;
    public string type;
    public ContentJSON content;
}

public class BotReward
{
    public string id;
    public Bot bot;
    public BotRewardType type;
    public ContentJSON content;

    public BotReward()
    {
    }
    
    /// <summary>
    /// The nested bot is always wrapped in a new Bot, and any type other than "lead" becomes
    /// Support, so "support" or null both give Support.
    /// </summary>
    public BotReward(BotRewardJSONContainer inContainer)
    {
        id = inContainer.id;
        bot = new Bot(inContainer.bot);
        type = inContainer.type == "lead" ? BotRewardType.Lead : BotRewardType.Support;
        content = inContainer.content;
    }
}


public class BotManager
{
    /// <summary>
    /// Filled only by SetBots and emptied at the start of each UpdateBotListRequest; GetBotsCount,
    /// GetBot and GetBots read it.
    /// </summary>
    public List<Bot> mBots = new List<Bot>();
    
    private static BotManager instance = null;
    /// <summary>
    /// Builds the manager on the first call and returns that same object on later calls until
    /// OnDestroy clears it.
    /// </summary>
    public static BotManager GetInstance()
    {
        if (instance == null)
        {
            instance = new BotManager();
        }
        return instance;
    }
    
    /// <summary>
    /// Clears the static slot only when this object is the current instance, so the next
    /// GetInstance builds a fresh manager.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
    
    #region BOT一覧取得API
    public void UpdateBotListRequest(Action success, Action cancel)
    {
        // Clearing before the send leaves the list empty while the request is pending and after a
        // failure or cancel; because a retry clears again, entries are never added twice.
        mBots.Clear();
        NetworkRequest request = PLNetworkManager.Instance.ShowBotList(true);
        request.Send(
            (NetworkResponse response) =>
            {
                // SetBots appends to the just-cleared list, and success runs even when the reply
                // had no bots, leaving the list empty.
                SetBots(response);
                success();
            },
            (NetworkResponse response) =>
            {
                // A failed list fetch shows an alert; the user can re-send it or cancel.
                PLNetworkManager.ShowNetworkErrorAlertView(
                    "通信に失敗しました",
                    response.error,
                    () => 
                    {
                        RetryUpdateBotListRequest(success, cancel);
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
    
    public void SetBots(NetworkResponse response)
    {
        JsonData json = JsonMapper.ToObject(response.result);
        // A missing or null "bots" key returns without adding anything.
        if (!json.Keys.Contains("bots") || json["bots"] == null)
        {
            return;
        }
        for (int i = 0; i < json["bots"].Count; i++)
        {
            // Each element is serialised back to JSON text so LitJson can map it onto the typed
            // container.
            BotJSONContainer container = JsonMapper.ToObject<BotJSONContainer>(json["bots"][i].ToJson());
            Bot bot = new Bot(container);
            mBots.Add(bot);
        }
    }

    /// <summary>
    /// Re-entering UpdateBotListRequest clears mBots again before the new send.
    /// </summary>
    public void RetryUpdateBotListRequest(Action success, Action cancel)
    {
        UpdateBotListRequest(success, cancel);
    }

    #region BOT一覧
    public int GetBotsCount()
    {
        return mBots.Count;
    }

    public Bot GetBot(int index)
    {
        // An out-of-range index logs an error and returns null instead of throwing; with 3 bots,
        // index 3 or -1 gives null.
        if (index < 0 || mBots.Count <= index)
        {
            Debug.LogError("BotManager GetBot index out of range");
            return null;
        }
        return mBots[index];
    }
    
    public Bot[] GetBots()
    {
        // Returns a new array, so callers can reorder or resize it without touching mBots, though
        // the Bot objects are shared.
        return mBots.ToArray();
    }
    #endregion
    #endregion
    
    #region BOT詳細取得API
    public void ShowBotRequest(string user_id, Action<BotDetail> success, Action cancel)
    {
        NetworkRequest request = PLNetworkManager.Instance.ShowBot(user_id);
        request.Send(
            (NetworkResponse response) =>
            {
                BotDetail detail = CreateBotDetail(request.response);
                success(detail);
            },
            (NetworkResponse response) => 
            {
                PLNetworkManager.ShowNetworkErrorAlertView(
                    "通信に失敗しました",
                    response.error,
                    () => 
                    {
                        RetryShowBotRequest(user_id, success, cancel);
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

    public BotDetail CreateBotDetail(NetworkResponse response)
    {
        JsonData json = JsonMapper.ToObject(response.result);
        // A reply without a "bot" key yields null, which success then receives.
        if (!json.Keys.Contains("bot"))
        {
            return null;
        }

        BotDetailJSONContainer container = JsonMapper.ToObject<BotDetailJSONContainer>(json["bot"].ToJson());
        BotDetail botDetail = new BotDetail(container);

        return botDetail;
    }

    public void RetryShowBotRequest(string user_id, Action<BotDetail> success, Action cancel)
    {
        ShowBotRequest(user_id, success, cancel);
    }
    #endregion

    #region BOT取得API(検索)
    /// <summary>
    /// Results go to success as a fresh array; mBots is not changed by a search.
    /// </summary>
    public void SearchBotRequest(string user_id, Action<Bot[]> success, Action cancel)
    {
        NetworkRequest request = PLNetworkManager.Instance.SearchBot(user_id);
        request.Send(
            (NetworkResponse response) =>
            {
                SearchBotResult(response, success);
            },
            (NetworkResponse response) => 
            {
                PLNetworkManager.ShowNetworkErrorAlertView(
                    "通信に失敗しました:011",
                    response.error,
                    () => 
                    {
                        RetrySearchBotRequest(user_id, success, cancel);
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

    private void SearchBotResult(NetworkResponse response, Action<Bot[]> success)
    {
        JsonData json = JsonMapper.ToObject(response.result);
        // When "bots" is missing or null, neither success nor cancel is called, so the caller gets
        // no callback.
        if (!json.Keys.Contains("bots") || json["bots"] == null)
        {
            return;
        }
        List<Bot> botList = new List<Bot>();
        for (int i = 0; i < json["bots"].Count; i++)
        {
            BotJSONContainer container = JsonMapper.ToObject<BotJSONContainer>(json["bots"][i].ToJson());
            Bot bot = new Bot(container);
            botList.Add(bot);
        }
        
        success(botList.ToArray());
    }

    private void RetrySearchBotRequest(string user_id, Action<Bot[]> success, Action cancel)
    {
        SearchBotRequest(user_id, success, cancel);
    }
    #endregion

    #region BOT取得API(プレイヤー名で検索)
    /// <summary>
    /// Shares SearchBotResult with the id search, so parsing and the no-callback case on a missing
    /// "bots" key are the same.
    /// </summary>
    public void SearchBotByNickNameRequest(string nickName, Action<Bot[]> success, Action cancel)
    {
        NetworkRequest request = PLNetworkManager.Instance.SearchBotByNickName(nickName);
        request.Send(
            (NetworkResponse response) =>
            {
                SearchBotResult(response, success);
            },
            (NetworkResponse response) => 
            {
                PLNetworkManager.ShowNetworkErrorAlertView(
                    "通信に失敗しました:012",
                    response.error,
                    () => 
                    {
                        RetrySearchBotByNickNameRequest(nickName, success, cancel);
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

    private void RetrySearchBotByNickNameRequest(string nickName, Action<Bot[]> success, Action cancel)
    {
        SearchBotByNickNameRequest(nickName, success, cancel);
    }
    #endregion

    #region BOT報酬獲得API
    /// <summary>
    /// Public entry for collecting rewards; the whole chain runs through UpdateRewardNotifyRequest.
    /// </summary>
    public void UpdateRewardRequest(Action<BotReward[], BotRewardExpJSON> success, Action cancel)
    {
        UpdateRewardNotifyRequest(success, cancel);
    }

    private void UpdateRewardNotifyRequest(Action<BotReward[], BotRewardExpJSON> success, Action cancel)
    {
        // The notify request is never sent here; only a response already present on it is used,
        // and with no response success gets (null, null).
        NetworkRequest request = PLNetworkManager.Instance.ShowBotRewardNotify();
        if (request.response != null)
        {
            CreateRewardIDArray(request.response, (BotReward[] botRewards, BotRewardExpJSON botRewardExp) => 
            {
                // The PlayerPrefs key named by the notify response url is deleted only once the
                // chain reaches success, so a failed or cancelled receive leaves it in place.
                PlayerPrefs.DeleteKey(request.response.url);
                
                if (success != null)
                {
                    success(botRewards, botRewardExp);
                }
            }, cancel);
        }
        else
        {
            success(null, null);
        }
    }

    private void CreateRewardIDArray(NetworkResponse response, Action<BotReward[], BotRewardExpJSON> success, Action cancel)
    {
        // An empty or null result ends the chain with (null, null) and sends nothing.
        if (string.IsNullOrEmpty(response.result))
        {
            success(null, null);
            return;
        }
        
        List<string> idList = new List<string>();
        JsonData json = JsonMapper.ToObject(response.result);
        if (json.Keys.Contains("ids"))
        {
            for (int i = 0; i < json["ids"].Count; i++)
            {
                string rewardID = (string)json["ids"][i];
                idList.Add(rewardID);
            }
        }
        
        List<string> expIDList = new List<string>();
        if (json.Keys.Contains("exp_ids"))
        {
            for (int i = 0; i < json["exp_ids"].Count; i++)
            {
                string expID = (string)json["exp_ids"][i];
                expIDList.Add(expID);
            }
        }
        
        // The receive request goes out if either list has an entry; for ids [] and exp_ids ["a"],
        // it is sent with an empty reward id array.
        if (idList.Count >= 1 || expIDList.Count >= 1)
        {
            ReceiveBotRewardRequest(idList.ToArray(), expIDList.ToArray(), success, cancel);
        }
        else
        {
            success(null, null);
        }
    }

    private void ReceiveBotRewardRequest(string[] rewardIds, string[] expIDs, Action<BotReward[], BotRewardExpJSON> success, Action cancel)
    {
        NetworkRequest request = PLNetworkManager.Instance.ReceiveBotReward(rewardIds, expIDs);
        request.Send(
            (NetworkResponse response) =>
            {
                // An empty result still reaches success, with an empty reward array and a null exp
                // value.
                List<BotReward> rewardList = new List<BotReward>();
                BotRewardExpJSON botRewardExp = null;
                if (!string.IsNullOrEmpty(response.result))
                {
                    JsonData json = JsonMapper.ToObject(response.result);
                    if (json.Keys.Contains("rewards"))
                    {
                        // The whole "rewards" array is mapped in one call, then each container
                        // becomes a BotReward with its type converted.
                        BotRewardJSONContainer[] containers = JsonMapper.ToObject<BotRewardJSONContainer[]>(json["rewards"].ToJson());
                        foreach (BotRewardJSONContainer container in containers)
                        {
                            rewardList.Add(new BotReward(container));
                        }
                    }
                    if (json.Keys.Contains("botexp"))
                    {
                        botRewardExp = JsonMapper.ToObject<BotRewardExpJSON>(json["botexp"].ToJson());
                    }
                }
                
                // The profile is refreshed first and success fires only inside its callback, so
                // callers see rewards after the profile update.
                ProfileManager.GetInstance().UpdateProfile(
                    () => 
                    {
                        success(rewardList.ToArray(), botRewardExp);
                    });
            },
            (NetworkResponse response) => 
            {
                PLNetworkManager.ShowNetworkErrorAlertView(
                    "通信に失敗しました:014",
                    response.error,
                    () => 
                    {
                        // The retry re-sends the same reward and exp id arrays with the same
                        // callbacks.
                        RetryReceiveBotRewardRequest(rewardIds, expIDs, success, cancel);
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

    private void RetryReceiveBotRewardRequest(string[] rewardIds, string[] expIDs, Action<BotReward[], BotRewardExpJSON> success, Action cancel)
    {
        ReceiveBotRewardRequest(rewardIds, expIDs, success, cancel);
    }
    #endregion
}
