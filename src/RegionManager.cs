/*
 * Handles region requests and locked regions. A lazily created singleton wraps PLNetworkManager
 * calls, parses the LitJson replies and reports through callbacks. ShowRegionRequest retries
 * silently until it succeeds, while the locked-region calls show an alert and then cancel on
 * failure. A reward flag kept in PlayerPrefs decides whether ShowRegionRewardRequest contacts the
 * server; RaidManager raises that flag after a raid exit. LockedRegionJSON is the shape of one
 * entry in the locked-region list.
 */
using System;
using UnityEngine;

public class LockedRegionJSON
{
    public int duration;
    public string duration_dt;
    public string key;
    public int number;
    public string region_id;
}

public class RegionManager
{
    private static RegionManager instance = null;

    public static RegionManager GetInstance()
    {
        if (instance == null)
        {
            instance = new RegionManager();
        }
        return instance;
    }

    /// <summary>
    /// Clears the singleton only when this object is the current instance; the next GetInstance
    /// then builds a fresh one.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Maps difficulty 0, 1 and 2 to their display labels. Any other level, negatives included,
    /// yields an empty string.
    /// </summary>
    public static string GetStringForDifficulty(int level)
    {
        switch (level)
        {
            case 0:
                return "初級";
            case 1:
                return "中級";
            case 2:
                return "上級";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// success receives null when the reply has no "region" object. On failure the request is
    /// re-sent at once with no alert and no limit, so callers wait until one attempt succeeds.
    /// </summary>
    public void ShowRegionRequest(string regionID, Action<RegionJSON> success)
    {
        NetworkRequest request = PLNetworkManager.Instance.ShowRegion(regionID);

        request.Send(
            response =>
            {
                success(GetRegionWithResponse(response));
            },
            response =>
            {
                RetryShowRegionRequest(regionID, success);
            }
        );
    }

    private RegionJSON GetRegionWithResponse(NetworkResponse response)
    {
        LitJson.JsonData data = LitJson.JsonMapper.ToObject(response.result);

        if (data.Keys.Contains("region") == true && data["region"] != null)
        {
            RegionJSON jsonRegion = LitJson.JsonMapper.ToObject<RegionJSON>(data["region"].ToJson());

            return jsonRegion;
        }
        else
        {
            return null;
        }
    }

    private void RetryShowRegionRequest(string regionID, Action<RegionJSON> success) { ShowRegionRequest(regionID, success); }

    /// <summary>
    /// Stored under a PlayerPrefs key as 1 or 0, so it survives restarts. Any stored value other
    /// than 1 reads as false.
    /// </summary>
    public bool hasRegionReward
    {
        get
        {
            return PlayerPrefs.GetInt("has_region_reward", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("has_region_reward", value ? 1 : 0);
        }
    }

    /// <summary>
    /// While the flag is clear, success(null) is called at once and no request is built.
    /// </summary>
    public void ShowRegionRewardRequest(string regionID, Action<ContentJSON> success)
    {
        if (!hasRegionReward)
        {
            success(null);
            return;
        }

        // The request is not sent here; its response is read straight away. When the response is
        // null, success gets null and the flag stays set for a later call.
        NetworkRequest request = PLNetworkManager.Instance.ShowRegionReward(regionID);

        if (request.response != null)
        {
            LitJson.JsonData data = LitJson.JsonMapper.ToObject(request.response.result);

            ContentJSON rewardJson = LitJson.JsonMapper.ToObject<ContentJSON>(data["reward"].ToJson());
            // Cleared before success is called, so each raise of the flag reports a reward once.
            hasRegionReward = false;
            success(rewardJson);
        }
        else
        {
            success(null);
        }
    }

    /// <summary>
    /// Parses response as JSON and shows its "message" in an alert, or an empty text if the key is
    /// missing. The button plays the confirm sound when an AudioManager exists, then runs
    /// didFinishDelegate if one was given.
    /// </summary>
    public void HandleConnectionError(string response, string buttonText = "OK", Action didFinishDelegate = null)
    {
        LitJson.JsonData data = LitJson.JsonMapper.ToObject(response);
        string errorMessage = data.Keys.Contains("message") ? (string)data["message"] : string.Empty;

        ABGAlertView.Show(
            "通信エラー",
            string.Format("{0}", errorMessage),
            buttonText,
            () =>
            {
                if (AudioManager.GetInstance() != null)
                {
                    AudioManager.GetInstance().PlaySE("MenuConfirm");
                }

                if (didFinishDelegate != null)
                {
                    didFinishDelegate();
                }
            });
    }

    public void GetLockedRegionList(Action<LockedRegionJSON[]> success, Action cancel)
    {
        NetworkRequest request = PLNetworkManager.Instance.LockedRegionListRequest();
        request.Send(
            response =>
            {
                var data = LitJson.JsonMapper.ToObject(response.result);

                // Succeeds only when "locked" holds an object with "succeed" true; its
                // "list_regions" then becomes the array. Any other shape, succeed false included,
                // calls cancel without an alert.
                if (data.Keys.Contains("locked"))
                {
                    data = LitJson.JsonMapper.ToObject(data["locked"].ToJson());

                    if (data.Keys.Contains("succeed"))
                    {
                        bool flag = (bool)data["succeed"];
                        if (flag)
                        {
                            LockedRegionJSON[] lockedRegionList = LitJson.JsonMapper.ToObject<LockedRegionJSON[]>(data["list_regions"].ToJson());
                            success(lockedRegionList);
                            return;
                        }
                    }
                }
                cancel();
            },
            response =>
            {
                ABGAlertView.Show(
                    "通信エラー",
                    "イベントを取得できませんでした。",
                    "OK", () =>
                    {
                        if (AudioManager.GetInstance() != null)
                        {
                            AudioManager.GetInstance().PlaySE("MenuConfirm");
                        }
                        cancel();
                    }
                );
            }
        );
    }

    /// <summary>
    /// Uses the same nested "locked" and "succeed" check. true calls success. A "locked" object
    /// that did not succeed shows its message through HandleConnectionError, which calls cancel
    /// after OK. No "locked" key calls cancel with no alert.
    /// </summary>
    public void UnlockLockedRegion(string regionID, Action success, Action cancel)
    {
        NetworkRequest request = PLNetworkManager.Instance.LockedRegionUnlockRequest(regionID);
        request.Send(
            response =>
            {
                var data = LitJson.JsonMapper.ToObject(response.result);

                if (data.Keys.Contains("locked"))
                {
                    data = LitJson.JsonMapper.ToObject(data["locked"].ToJson());
                    if (data.Keys.Contains("succeed"))
                    {
                        bool flag = (bool)data["succeed"];
                        if (flag)
                        {
                            success();
                            return;
                        }
                    }
                    HandleConnectionError(data.ToJson(), "OK", cancel);
                }
                else
                {
                    cancel();
                }
            },
            response =>
            {
                ABGAlertView.Show(
                    "通信エラー",
                    "イベントをアンロックできませんでした。",
                    "OK", () =>
                    {
                        if (AudioManager.GetInstance() != null)
                        {
                            AudioManager.GetInstance().PlaySE("MenuConfirm");
                        }
                        cancel();
                    }
                );
            }
        );
    }
}
