/*
 * Builds, fetches and updates bingo cards for the current player profile through a single shared
 * manager. GetBingoCardList requests the card list, then fetches each listed progress one after
 * another, and merges progress-backed cards with not-yet-started cards from the bundles in
 * ConstructBingoCardList. The card fetch and select methods request one card's progress and drop
 * cards outside their valid time window. The active card ID lives in the profile preferences,
 * while the active card data is cached in this instance and set by several of these calls as a
 * side effect.
 */
using UnityEngine;
using System.Collections;
using System;

using System.Linq;

using System.Collections.Generic;

using LitJson;


public class BingoManager
{
    public BingoManager()
    {
    }

    /// <summary>
    /// Created lazily on the first GetInstance call and then reused for every later call.
    /// </summary>
    private static BingoManager instance = null;
	public static BingoManager GetInstance()
	{
		if (instance == null)
		{
			instance = new BingoManager();
		}
		
		return instance;
	}

    /// <summary>
    /// Reads and writes the current profile's preference. With no profile loaded, the getter
    /// returns an empty string and the setter does nothing. With a profile, each assignment also
    /// saves the profile.
    /// </summary>
    public string activeCardID
    {
        get
        {
            Profile profile = ProfileManager.GetInstance().currentProfile;
            if(profile != null)
            {
                return profile.preferences.activeBingoCardID;
            }
            return string.Empty;
        }
        set
        {
            Profile profile = ProfileManager.GetInstance().currentProfile;
            if(profile != null)
            {
                profile.preferences.activeBingoCardID = value;
                ProfileManager.GetInstance().Save();
            }
        }
    }

    /// <summary>
    /// Cached data for the active card. It is filled in by ConstructBingoCardList, GetBingoCard and
    /// SelectBingoCard when a fetched card matches activeCardID, and it is not cleared when no card
    /// matches.
    /// </summary>
    private BingoCardData _activeCardData;
    public BingoCardData activeCardData
    {
        get
        {
            return _activeCardData;
        }
        set
        {
            _activeCardData = value;
        }
    }

    /// <summary>
    /// Merges cards in two passes. The first pass takes started or in-progress cards from the
    /// progresses. The second takes untouched cards from the bundles, skipping any card already
    /// covered by a progress. The returned array lists progress cards first, then bundle cards.
    /// </summary>
    private BingoCardData[] ConstructBingoCardList(BingoBundleJSON[] bundles, BingoProgressJSON[] progresses)
    {
        List<BingoCardData> bingoCardList = new List<BingoCardData>();
        Dictionary<string, BingoCardData> existingBingoCardList = new Dictionary<string, BingoCardData>();
        DateTime now = DateTime.Now;
        if(progresses != null)
        {
            // Sorts the caller's array in place by created_at, oldest first. For example,
            // progresses created at 10:00 and 09:00 end up with the 09:00 one first.
            // DateTime.MinValue is passed as the fallback value for GetLocalDateTime.
            Array.Sort<BingoProgressJSON>(progresses,
                                          delegate(BingoProgressJSON item1, BingoProgressJSON item2)
                                          {
                                              return DateTime.Compare(ApplicationManager.GetInstance().GetLocalDateTime(item1.created_at, DateTime.MinValue), ApplicationManager.GetInstance().GetLocalDateTime(item2.created_at, DateTime.MinValue));
                                          }
            );

            // scanning progresses.
            foreach(BingoProgressJSON progress in progresses)
            {
                BingoCardData newcard = new BingoCardData(progress.bundle, progress.card, progress);
                if(!newcard.isEnabled)
                {
                    continue;
                }
                // A started card is dropped once its expiry has passed. An unstarted progress card
                // is kept whatever its dates.
                if(newcard.isStarted && newcard.expireDateTime < now)
                {
                    continue;
                }
                bingoCardList.Add(newcard);
                // Dictionary.Add throws if two progresses yield the same card id.
                existingBingoCardList.Add(newcard.id, newcard);
            }
        }

        if(bundles != null)
        {
            // Sorts the bundles in place by close_time, so cards from the soonest-closing bundle
            // come first in the second half of the result.
            Array.Sort<BingoBundleJSON>(bundles,
                                        delegate(BingoBundleJSON item1, BingoBundleJSON item2)
                                        {
                                            return DateTime.Compare(ApplicationManager.GetInstance().GetLocalDateTime(item1.close_time, DateTime.MinValue), ApplicationManager.GetInstance().GetLocalDateTime(item2.close_time, DateTime.MinValue));
                                        }
            );
            
            // scanning answer cards.
            foreach(BingoBundleJSON bundle in bundles)
            {
                foreach(BingoCardJSON card in bundle.cards)
                {
                    // The lookup key is built from the bundle and card ids with Pack. It has to
                    // match the id that BingoCardData produced in the first pass, or the card
                    // would be listed twice.
                    if(existingBingoCardList.ContainsKey(BingoIDComponentJSON.Pack(bundle.id, card.id)))
                    {
                        continue;
                    }
                    BingoCardData newcard = new BingoCardData(bundle, card, null);
                    if(!newcard.isEnabled)
                    {
                        continue;
                    }
                    // Keeps a bundle card only while now is inside its distribution window. Both
                    // ends count as inside.
                    if(newcard.distributionStartDateTime > now || newcard.distributionEndDateTime < now)
                    {
                        continue;
                    }
                    bingoCardList.Add(newcard);
                    // Only cards from this bundle pass can refresh the cached active card data
                    // here.
                    if(newcard.id == activeCardID)
                    {
                        _activeCardData = newcard;
                    }
                }
            }
        }

        return bingoCardList.ToArray();
    }

    /// <summary>
    /// On success, the list is built from whichever of "bundles" and "progresss" are present under
    /// "bingo". When "progresss" is present, success is called only after every progress request
    /// has finished. On request failure, an alert is shown, and tapping OK plays a sound and then
    /// calls cancel.
    /// </summary>
    public void GetBingoCardList(Action<BingoCardData[]> success, Action cancel)
    {
        NetworkRequest req = PLNetworkManager.Instance.BingoListRequest();
        req.Send(
            delegate(NetworkResponse response)
            {
                BingoBundleJSON[] bundles = null;
                JsonData rawpacked = JsonMapper.ToObject(response.result);
                if(rawpacked.Keys.Contains("bingo"))
                {
                    JsonData rawBingo = rawpacked["bingo"];
                    if(rawBingo.Keys.Contains("bundles"))
                    {
                        // bundles stays null when the key is missing, and ConstructBingoCardList
                        // then skips the bundle pass.
                        bundles = JsonMapper.ToObject<BingoBundleJSON[]>(rawBingo["bundles"].ToJson());
                    }
                    if(rawBingo.Keys.Contains("progresss"))
                    {
                        BingoIDComponentJSON[] progressComponents = JsonMapper.ToObject<BingoIDComponentJSON[]>(rawBingo["progresss"].ToJson());
                        GetBingoProgresses(progressComponents,
                                           delegate(BingoProgressJSON[] result)
                                           {
                                               success(ConstructBingoCardList(bundles, result));
                                           }
                        );
                        // Returning here stops the synchronous success call below. Otherwise the
                        // list would be delivered twice, once without progresses.
                        return;
                    }
                }
                success(ConstructBingoCardList(bundles, null));
            },
            delegate(NetworkResponse response)
            {
                QUABERENAlertView.Show("通信エラー", "ビンゴカード一覧を取得できませんでした。", "OK",
                                  delegate()
                                  {
                                      if(AudioManager.GetInstance() != null)
                                      {
                                          AudioManager.GetInstance().PlaySE("MenuConfirm");
                                      }
                                      cancel();
                                  }
                );
            },
            null
        );
    }

    /// <summary>
    /// Drives the iterator so that requests run one at a time. Each yielded step receives iteration
    /// as its continuation, so the next request starts only after the previous one calls back. With
    /// an empty idComponents, the first MoveNext goes straight past the loop and reports an empty
    /// array.
    /// </summary>
    private void GetBingoProgresses(BingoIDComponentJSON[] idComponents, Action<BingoProgressJSON[]> didFinishDelegate = null)
    {
        Action iteration = null;
        var enumerator = _GetBingoProgresses(idComponents, didFinishDelegate).GetEnumerator();
        iteration = delegate()
        {
            if(!enumerator.MoveNext())
            {
                // MoveNext returns false after the finish delegate has run, which ends the chain.
                return;
            }
            enumerator.Current(iteration);
        };
        iteration();
    }
    /// <summary>
    /// Each loop pass yields one step that fetches a single progress. When the loop is exhausted,
    /// the resumed iterator reports the collected progresses. A failed fetch still calls the
    /// continuation, so that card is simply missing from the result.
    /// </summary>
    private IEnumerable<Action<Action>> _GetBingoProgresses(BingoIDComponentJSON[] idComponents, Action<BingoProgressJSON[]> didFinishDelegate = null)
    {
		List<BingoProgressJSON> progresses = new List<BingoProgressJSON>();
        foreach(BingoIDComponentJSON idc in idComponents)
        {
            yield return delegate(Action callback)
            {
                // ignoresError keeps its default of false here, so a failed fetch shows the alert
                // first and continues only after the user taps OK.
                GetBingoProgress(idc.bundle_id, idc.card_id,
                                 delegate(BingoProgressJSON progress)
                                 {
                                     progresses.Add(progress);
                                     callback();
                                 },
                                 delegate()
                                 {
                                     callback();
                                 }
                );
            };
        }
        if(didFinishDelegate != null)
        {
            didFinishDelegate(progresses.ToArray());
            yield break;
        }
    }

    /// <summary>
    /// Passes null to success when the response lacks "bingo" or "progress". When ignoresError is
    /// true, automatic error handling is switched off on the request, and a failure calls cancel
    /// directly without showing an alert.
    /// </summary>
    private void GetBingoProgress(string bundleID, string cardID, Action<BingoProgressJSON> success, Action cancel, bool ignoresError = false)
    {
        NetworkRequest req = PLNetworkManager.Instance.BingoShowRequest(bundleID, cardID);
        if(ignoresError)
        {
            req.hash["autoErrorHandling"] = false;
        }
        req.Send(
            delegate(NetworkResponse response)
            {
                BingoProgressJSON progress = null;
                JsonData rawpacked = JsonMapper.ToObject(response.result);
                if(rawpacked.Keys.Contains("bingo"))
                {
                    JsonData rawBingo = rawpacked["bingo"];
                    if(rawBingo.Keys.Contains("progress"))
                    {
                        progress = JsonMapper.ToObject<BingoProgressJSON>(rawBingo["progress"].ToJson());
                    }
                }
                success(progress);
            },
            delegate(NetworkResponse response)
            {
                if(ignoresError)
                {
                    cancel();
                    return;
                }
                QUABERENAlertView.Show("通信エラー", "ビンゴカードを取得できませんでした。", "OK",
                                  delegate()
                                  {
                                      if(AudioManager.GetInstance() != null)
                                      {
                                          AudioManager.GetInstance().PlaySE("MenuConfirm");
                                      }
                                      cancel();
                                  }
                );
            },
            null
        );
    }

    /// <summary>
    /// Fetches one card's progress and turns it into card data. A card outside its valid time
    /// window is reported as a null success rather than as a cancel.
    /// </summary>
    private void GetBingoCard(string bundleID, string cardID, Action<BingoCardData> success, Action cancel, bool ignoresError = false)
    {
        GetBingoProgress(bundleID, cardID,
                         delegate(BingoProgressJSON progress)
                         {
                             BingoCardData card = new BingoCardData(progress.bundle, progress.card, progress);
                             DateTime now = DateTime.Now;
                             // Because && binds tighter than ||, this reads as (not started and
                             // outside the distribution window) or (started and past expiry). For
                             // example, a card that was never started and whose distribution ended
                             // yesterday yields null.
                             if(!card.isStarted && (card.distributionStartDateTime > now || card.distributionEndDateTime < now) ||
                                 card.isStarted && card.expireDateTime < now)
                             {
                                 success(null);
                                 return;
                             }
                             if(card.id == activeCardID)
                             {
                                 _activeCardData = card;
                             }
                             success(card);
                         },
                         cancel,
                         ignoresError
        );
    }

    /// <summary>
    /// The composite id is split into bundle and card ids by the BingoIDComponentJSON constructor.
    /// </summary>
    public void GetBingoCard(string id, Action<BingoCardData> success, Action cancel, bool ignoresError = false)
    {
        BingoIDComponentJSON bidc = new BingoIDComponentJSON(id);
        GetBingoCard(bidc.bundle_id, bidc.card_id, success, cancel, ignoresError);
    }

    /// <summary>
    /// Uses the same fetch and time filter as GetBingoCard. A valid card always becomes active,
    /// both in the cache and in the profile, and setting activeCardID also saves the profile. An
    /// out-of-window card leaves the active card unchanged.
    /// </summary>
    public void SelectBingoCard(string id, Action<BingoCardData> success, Action cancel, bool ignoresError = false)
    {
        BingoIDComponentJSON bidc = new BingoIDComponentJSON(id);
        GetBingoProgress(bidc.bundle_id, bidc.card_id,
                         delegate(BingoProgressJSON progress)
                         {
                             BingoCardData card = new BingoCardData(progress.bundle, progress.card, progress);
                             DateTime now = DateTime.Now;
                             if(!card.isStarted && (card.distributionStartDateTime > now || card.distributionEndDateTime < now) ||
                                 card.isStarted && card.expireDateTime < now)
                             {
                                 success(null);
                                 return;
                             }
                             _activeCardData = card;
                             activeCardID = card.id;
                             success(card);
                         },
                         cancel,
                         ignoresError
        );
    }

    /// <summary>
    /// Sends the cell-open request. The response's "progress_before" gives the card's state before
    /// opening, and "rewards" is optional and may stay null. The card is then re-fetched to get its
    /// new state, and success receives the before state, the after state and the rewards. If
    /// "progress_before" is missing, success receives three nulls.
    /// </summary>
    private void OpenBingoCells(string bundleID, string cardID, BingoCellCoordinate[] cellCoords, Action<BingoCardData, BingoCardData, BingoLineRewardJSON[]> success, Action cancel)
    {
        NetworkRequest req = PLNetworkManager.Instance.BingoOpenRequest(bundleID, cardID, cellCoords);
        req.Send(
            delegate(NetworkResponse response)
            {
                JsonData rawpacked = JsonMapper.ToObject(response.result);
                if(rawpacked.Keys.Contains("bingo"))
                {
                    JsonData rawBingo = rawpacked["bingo"];
                    if(rawBingo.Keys.Contains("progress_before"))
                    {
                        BingoProgressJSON progress = JsonMapper.ToObject<BingoProgressJSON>(rawBingo["progress_before"].ToJson());
                        BingoCardData prevCardData = new BingoCardData(progress.bundle, progress.card, progress);
                        BingoLineRewardJSON[] rewards = null;
                        if(rawBingo.Keys.Contains("rewards"))
                        {
                            rewards = JsonMapper.ToObject<BingoLineRewardJSON[]>(rawBingo["rewards"].ToJson());
                        }
                        // The re-fetch passes ignoresError as false, so a failure here shows the
                        // alert and then calls cancel, even though the cells were already opened.
                        GetBingoProgress(progress.bundle.id, progress.card.id,
                                         delegate(BingoProgressJSON newProgress)
                                         {
                                             BingoCardData newCardData = new BingoCardData(newProgress.bundle, newProgress.card, newProgress);
                                             success(prevCardData, newCardData, rewards);
                                         },
                                         cancel,
                                         false
                        );
                        return;
                    }
                }
                success(null, null, null);
            },
            delegate(NetworkResponse response)
            {
                QUABERENAlertView.Show("通信エラー", "ビンゴカードを更新できませんでした。", "OK",
                                  delegate()
                                  {
                                      if(AudioManager.GetInstance() != null)
                                      {
                                          AudioManager.GetInstance().PlaySE("MenuConfirm");
                                      }
                                      cancel();
                                  }
                );
            },
            null
        );
    }

    /// <summary>
    /// Splits the composite id into bundle and card ids, then opens the given cells on that card.
    /// </summary>
    public void OpenBingoCells(string id, BingoCellCoordinate[] cellCoords, Action<BingoCardData, BingoCardData, BingoLineRewardJSON[]> success, Action cancel)
    {
        BingoIDComponentJSON bidc = new BingoIDComponentJSON(id);
        OpenBingoCells(bidc.bundle_id, bidc.card_id, cellCoords, success, cancel);
    }
}
