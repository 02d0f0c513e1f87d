/*
 * Keeps a client-side cache of the player's friends and pending friend requests, filled from
 * server calls made through PLNetworkManager, and returns results through success and cancel
 * callbacks. Each side holds an ordered id list, which callers address by index, and a dictionary
 * of loaded detail objects keyed by user id. The id list must be filled first, by
 * UpdateFriendIdsRequest, UpdatePendingIdsRequest or a whole-list request, before the index-based
 * calls can find anything. Detail lookups answer from the dictionary when the entry is there and
 * otherwise fetch and store it. When a single request fails, the shared error alert appears: its
 * first callback re-runs the same request and its second calls cancel.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using LitJson;

public class FriendManager
{
    public FriendManager() { }

    /// <summary>
    /// Shared instance, created on the first GetInstance call and then returned by every later
    /// call.
    /// </summary>
    private static FriendManager instance = null;

    public static FriendManager GetInstance()
    {
        if (instance == null)
            instance = new FriendManager();
        return instance;
    }

    /// <summary>
    /// Clears the shared instance only when this object is the one held, so tearing down a
    /// different FriendManager leaves the shared one in place.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    /// <summary>
    /// Friend user ids in server order; the index arguments of ShowFriendRequest,
    /// ShowFriendListRequest and SendFriendDeleteRequest are positions in this list.
    /// </summary>
    private List<string> mFriendIds = new List<string>();
    /// <summary>
    /// Loaded Friendship details keyed by user id; an id can be in mFriendIds without an entry here
    /// until its details are fetched.
    /// </summary>
    private Dictionary<string, Friendship> mFriends = new Dictionary<string, Friendship>();


    /// <summary>
    /// Both caches are emptied before the request is sent, so until the response arrives
    /// GetFriendCount returns 0 and the index-based calls cancel; a retry runs this method again
    /// and clears them once more.
    /// </summary>
    public void UpdateFriendIdsRequest(Action success, Action cancel)
    {
        mFriends.Clear();
        mFriendIds.Clear();

        NetworkRequest request = PLNetworkManager.Instance.ShowFriendIds();
        request.Send((response) =>
        {
            // The list is filled before success runs, so code in success can already read
            // GetFriendCount.
            SetFriendIds(response);

            success();

        }, (response) =>
        {
            PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:021", response.error, () =>
            {
                RetryFriendIds(success, cancel);

            }, () =>
            {
                if (cancel != null)
                    cancel();
            });

        });
    }

    private void SetFriendIds(NetworkResponse response)
    {
        LitJson.JsonData json = LitJson.JsonMapper.ToObject(response.result);
        // A response without an "ids" key leaves the list empty, which callers see as zero
        // friends.
        if (!json.Keys.Contains("ids"))
            return;

        // Each element is cast to string and appended as it comes; duplicates are kept here,
        // unlike in the whole-list request.
        for (int i = 0; i < json["ids"].Count; i++)
        {
            string friendId = (string)json["ids"][i];
            mFriendIds.Add(friendId);
        }
    }

    /// <summary>
    /// Re-issues the whole id fetch, including the cache clear.
    /// </summary>
    private void RetryFriendIds(Action success, Action cancel)
    {
        UpdateFriendIdsRequest(success, cancel);
    }


    /// <summary>
    /// Counts ids, not loaded details, so it can be larger than the number of Friendship objects
    /// held.
    /// </summary>
    public int GetFriendCount()
    {
        return mFriendIds.Count;
    }


    public void ShowFriendRequest(int index, Action<Friendship> success, Action cancel)
    {
        // An empty id list or an index at or past the end logs an error and calls cancel without
        // sending anything; with 3 ids, index 3 takes this path.
        if (GetFriendCount() == 0)
        {
            Debug.LogError("FriendManager ShowFriendRequest fatal error. mFriendIds.Count == 0");

            if (cancel != null)
                cancel();

            return;
        }

        if (index >= GetFriendCount())
        {
            Debug.LogError("FriendManager ShowFriendRequest fatal error. mFriendIds.Count <= " + index);

            if (cancel != null)
                cancel();

            return;
        }

        string friendID = mFriendIds[index];
        if (mFriends.ContainsKey(friendID))
        {
            // Cached entry: success runs synchronously, before this method returns, and no request
            // is sent.
            success(mFriends[friendID]);
            return;
        }
        // Not cached, so fetch it; the retry re-enters this method with the same index, which is
        // looked up in mFriendIds again when the retry runs.
        NetworkRequest request = PLNetworkManager.Instance.ShowFriend(friendID);
        request.Send((response) =>
        {
            // SetFriend stores the entry under the user id found in the response, and the next
            // line reads it back under friendID, so the two ids must match.
            SetFriend(request.response);
            success(mFriends[friendID]);

        }, (response) =>
        {
            PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:022", response.error, () =>
            {
                RetryShowFriendRequest(index, success, cancel);

            }, () =>
            {
                if (cancel != null)
                    cancel();
            });

        });
    }

    /// <summary>
    /// Parses the "friendship" object of a response into a Friendship and adds it, or replaces the
    /// existing entry under the same user id, so a refetch overwrites older data.
    /// </summary>
    private void SetFriend(NetworkResponse response)
    {
        LitJson.JsonData json = LitJson.JsonMapper.ToObject(response.result);
		FriendshipJSONContainer container = LitJson.JsonMapper.ToObject<FriendshipJSONContainer>(json["friendship"].ToJson());
        Friendship friend = new Friendship(container);

        if (mFriends.ContainsKey(friend.user.id))
            mFriends[friend.user.id] = friend;
        else
            mFriends.Add(friend.user.id, friend);
    }

    private void RetryShowFriendRequest(int index, Action<Friendship> success, Action cancel)
    {
        ShowFriendRequest(index, success, cancel);
    }


    // 企画互換用
    public void ShowFriendListRequest(int start, int count, Action<Friendship[]> success, Action cancel)
    {
        // Loads details for positions start to start+count-1 and passes the loaded ones to
        // success. Example: with 5 ids, start 3 and count 4, positions 3 and 4 are used and 5 and
        // 6 are skipped; a start of 5 or more logs an error and cancels.
        if (GetFriendCount() == 0)
        {
            Debug.LogError("FriendManager ShowFriendListRequest fatal error. mFriendIds.Count == 0");

            if (cancel != null)
                cancel();

            return;
        }

        if (start >= GetFriendCount())
        {
            Debug.LogError("FriendManager ShowFriendListRequest fatal error. mFriendIds.Count <= " + start);

            if (cancel != null)
                cancel();

            return;
        }

        // Only in-range ids without a cached entry get a request, so friends already loaded cause
        // no traffic.
        List<NetworkRequest> requests = new List<NetworkRequest>();
        for (int index = start; index < start + count; index++)
        {
            if(index >= GetFriendCount())
                continue;

            string friendID = mFriendIds[index];	// enque to request.
            if (mFriends.ContainsKey(friendID))	// already has
                continue;

            NetworkRequest request = PLNetworkManager.Instance.ShowFriend(friendID);
            requests.Add(request);
        }
        
        // Everything in range is already cached: answer at once without using the network.
        if (requests.Count == 0)
        {
            success(CreateFriendArray(start, count));
            return;
        }
        
        // Each queued response is stored by SetFriend, and the completion callback then builds the
        // array from the cache; failures are handled by the queue, which receives cancel.
        PLNetworkManager.Instance.SendNetworkRequestQueue(requests,
            (response) =>
        {
            SetFriend(response);
        }, 
            () =>
        {
            success(CreateFriendArray(start, count));
        },
		cancel);
    }

    /// <summary>
    /// Collects cached Friendships for positions start to start+count-1 in id-list order. Positions
    /// past the end and ids without a loaded entry are skipped, so the array can be shorter than
    /// count. Example: 4 ids with only the first and third loaded, start 0, count 10, gives 2
    /// entries.
    /// </summary>
    private Friendship[] CreateFriendArray(int start, int count)
    {
        List<Friendship> friends = new List<Friendship>();
        for (int index = start; index < start + count; index++)
        {
            if(index >= GetFriendCount())
                continue;

            string friendID = mFriendIds[index];
            if (mFriends.ContainsKey(friendID))
                friends.Add(mFriends[friendID]);
        }

        return friends.ToArray();
    }


    /// <summary>
    /// Fetches all friends with their details in one call and rebuilds both caches from it in
    /// server order.
    /// </summary>
    public void ShowFriendListRequest(Action<Friendship[]> success, Action cancel)
    {
        mFriends.Clear();
        mFriendIds.Clear();

        NetworkRequest request = PLNetworkManager.Instance.ShowFriendList();
        request.Send((response) =>
        {
            LitJson.JsonData json = LitJson.JsonMapper.ToObject(response.result);
				// No "friendships" key: success gets an empty array and both caches stay empty.
				if (!json.Keys.Contains("friendships"))
				{
				if (success != null)
					success(new Friendship[0]);
				return;
				}
			
			FriendshipJSONContainer[] containers = LitJson.JsonMapper.ToObject<FriendshipJSONContainer[]>(json["friendships"].ToJson());
			foreach (FriendshipJSONContainer container in containers)
            {
                Friendship friend = new Friendship(container);

                // A user id that appears twice keeps one list position, and its later entry
                // replaces the earlier one in the dictionary.
                if(!mFriendIds.Contains(friend.user.id))
                    mFriendIds.Add(friend.user.id);
                
                if (!mFriends.ContainsKey(friend.user.id))
                    mFriends.Add(friend.user.id, friend);
                else
                    mFriends[friend.user.id] = friend;
            }

            // Every listed id now has an entry, so this returns all friends in list order.
            if (success != null)
                success(CreateFriendArray(0, GetFriendCount()));

        }, (response) =>
        {
            PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:023", response.error, () =>
				{
                // The retry re-runs the whole-list request, which clears the caches again.
                ShowFriendListRequest(success, cancel);

            }, () =>
            {
                if (cancel != null)
                    cancel();
            });

        });
    }


    /// <summary>
    /// Success gets true only if the response has a non-empty updates array and, when the result
    /// JSON holds a non-null "succeed" value, that value is also true. Example: an empty updates
    /// array gives false whatever succeed says; one update and no succeed key gives true. The local
    /// caches are not changed.
    /// </summary>
    public void SendFriendRequest(string user_id, Action<bool> success, Action cancel)
    {
        NetworkRequest request = PLNetworkManager.Instance.SendFriendRequest(user_id);
        request.Send((response) =>
        {
            bool enabled = false;

            if (response.updates != null && response.updates.Length > 0)
                enabled = true;

            if (enabled)
            {
                LitJson.JsonData json = LitJson.JsonMapper.ToObject(response.result);
                if (json.Keys.Contains("succeed") && json["succeed"] != null)
                    enabled = (bool)json["succeed"];
            }

            success(enabled);

        }, (response) =>
        {
            PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:023", response.error, () =>
            {
                RetrySendFriendRequest(user_id, success, cancel);

            }, () =>
            {
                if (cancel != null)
                    cancel();
            });

        });
    }

    private void RetrySendFriendRequest(string user_id, Action<bool> success, Action cancel)
    {
        SendFriendRequest(user_id, success, cancel);
    }

    public void SendFriendDeleteRequest(string user_id, Action<bool> success, Action cancel)
    {
        // An id not in the list gives -1, which the index overload rejects by calling cancel.
        int index = Array.FindIndex(mFriendIds.ToArray(), (string id) =>
        {
            return id == user_id;
        });

        SendFriendDeleteRequest(index, success, cancel);
    }

    /// <summary>
    /// Deletes the friend at index; success gets true when the response has a non-empty updates
    /// array. The local id list and detail cache are left unchanged, so GetFriendCount still counts
    /// this friend until the ids are fetched again.
    /// </summary>
    public void SendFriendDeleteRequest(int index, Action<bool> success, Action cancel)
    {
        if (GetFriendCount() == 0)
        {
            Debug.LogError("FriendManager SendFriendDeleteRequest fatal error. mFriendIds.Count == 0");

            if (cancel != null)
                cancel();

            return;
        }

        if (index < 0 || index >= GetFriendCount())
        {
            Debug.LogError("FriendManager SendFriendDeleteRequest fatal error. mFriendIds.Count <= " + index);

            if (cancel != null)
                cancel();

            return;
        }

        string friendID = mFriendIds[index];
        NetworkRequest request = PLNetworkManager.Instance.SendFriendDelete(friendID);
        request.Send((response) =>
        {
            bool enabled = false;

            if (response.updates != null && response.updates.Length > 0)
                enabled = true;

            success(enabled);

        }, (response) =>
        {
            PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:024", response.error, () =>
            {
                // The retry passes the index, not the id, so the id is looked up again in the list
                // as it stands when the retry runs.
                RetrySendFriendDeleteRequest(index, success, cancel);

            }, () =>
            {
                if (cancel != null)
                    cancel();
            });

        });
    }

    private void RetrySendFriendDeleteRequest(int index, Action<bool> success, Action cancel)
    {
        SendFriendDeleteRequest(index, success, cancel);
    }


    public void AnswerPendingFriendRequest(string id, bool is_approval, Action<bool> success, Action cancel)
    {
        // Looks up id among the pending ids; an id not found gives -1, which the index overload
        // turns into cancel.
        int index = Array.FindIndex(mPendingIds.ToArray(), (string pid) =>
        {
            return pid == id;
        });

        AnswerPendingFriendRequest(index, is_approval, success, cancel);
    }

    /// <summary>
    /// Approves or rejects the pending request at index, depending on is_approval, and judges
    /// success as SendFriendRequest does: a non-empty updates array, then a non-null "succeed"
    /// value when present. The pending caches are left unchanged.
    /// </summary>
    public void AnswerPendingFriendRequest(int index, bool is_approval, Action<bool> success, Action cancel)
    {
        if (GetPendingCount() == 0)
        {
            Debug.LogError("FriendManager AnswerPendingFriendRequest fatal error. mPendingIds.Count == 0");

            if (cancel != null)
                cancel();

            return;
        }

        // Negative indexes, such as the -1 from an id that was not found, are checked apart from
        // the upper bound.
        if (index < 0)
        {
            Debug.LogError("FriendManager AnswerPendingFriendRequest fatal error. index:" + index);

            if (cancel != null)
                cancel();

            return;
        }

        if (index >= GetPendingCount())
        {
            Debug.LogError("FriendManager AnswerPendingFriendRequest fatal error. mPendingIds.Count <= " + index);

            if (cancel != null)
                cancel();

            return;
        }

        string pendingID = mPendingIds[index];
        NetworkRequest request = PLNetworkManager.Instance.AnswerPendingFriend(pendingID, is_approval);
        request.Send((response) =>
        {
            bool enabled = false;

            if (response.updates != null && response.updates.Length > 0)
                enabled = true;

            if (enabled)
            {
                LitJson.JsonData json = LitJson.JsonMapper.ToObject(response.result);
                if (json.Keys.Contains("succeed") && json["succeed"] != null)
                    enabled = (bool)json["succeed"];
            }
            
            success(enabled);

        }, (response) =>
        {
            PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:025", response.error, () =>
            {
                RetryAnswerPendingFriendRequest(index, is_approval, success, cancel);

            }, () =>
            {
                if (cancel != null)
                    cancel();
            });

        });
    }

    private void RetryAnswerPendingFriendRequest(int index, bool is_approval, Action<bool> success, Action cancel)
    {
        AnswerPendingFriendRequest(index, is_approval, success, cancel);
    }


    //-------------------------------------------
    // ペンディング
    //-------------------------------------------

    private List<string> mPendingIds = new List<string>();
    /// <summary>
    /// Pending-side mirror of mFriendIds and mFriends: mPendingIds orders the ids for index access,
    /// and this dictionary holds loaded Pending details keyed by user id.
    /// </summary>
    private Dictionary<string, Pending> mPendings = new Dictionary<string, Pending>();


    /// <summary>
    /// Works like UpdateFriendIdsRequest for pending requests: both pending caches are cleared,
    /// then the id list is refilled from the "ids" array of the response.
    /// </summary>
    public void UpdatePendingIdsRequest(Action success, Action cancel)
    {
        mPendings.Clear();
        mPendingIds.Clear();

        NetworkRequest request = PLNetworkManager.Instance.ShowPendingFriendIds();
        request.Send((response) =>
        {
            SetPendingIds(response);
            
            success();
                 
		}, (response) =>
        {
            PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:026", response.error, () =>
                {
                RetryPendingIds(success, cancel);
            }, () =>
            {
                if (cancel != null)
                    cancel();
            });
                  
		});
    }

    private void SetPendingIds(NetworkResponse response)
    {
        LitJson.JsonData json = LitJson.JsonMapper.ToObject(response.result);
        // Unlike SetFriendIds, a null "ids" value is also treated as no pending requests.
        if (!json.Keys.Contains("ids") || json["ids"] == null)
            return;
        for (int i = 0; i < json["ids"].Count; i ++)
        {
            string pendingId = (string)json["ids"][i];
            mPendingIds.Add(pendingId);
        }
    }

    private void RetryPendingIds(Action success, Action cancel)
    {
        UpdatePendingIdsRequest(success, cancel);
    }


    public int GetPendingCount()
    {
        return mPendingIds.Count;
    }



    /// <summary>
    /// Index-based pending lookup that works like ShowFriendRequest, except that a fetched response
    /// with no pending entry under this id ends in cancel, not success.
    /// </summary>
    public void ShowPendingRequest(int index, Action<Pending> success, Action cancel)
    {
        if (GetPendingCount() == 0)
        {
            Debug.LogError("FriendManager ShowPendingRequest fatal error. mPendingIds.Count == 0");

            if (cancel != null)
                cancel();

            return;
        }

        if (index >= GetPendingCount())
        {
            Debug.LogError("FriendManager ShowPendingRequest fatal error. mPendingIds.Count <= " + index);

            if (cancel != null)
                cancel();

            return;
        }

        string pendingID = mPendingIds[index];
        if (mPendings.ContainsKey(pendingID))
        {
            success(mPendings[pendingID]);
            return;
        }
        NetworkRequest request = PLNetworkManager.Instance.ShowPendingFriend(pendingID);
        request.Send((response) =>
        {
            SetPending(request.response);
            // SetPending ignores a response without "pending", so this check decides between
            // success and cancel.
            if (mPendings.ContainsKey(pendingID))
                success(mPendings[pendingID]);
            else if (cancel != null)
                cancel();

        }, (response) =>
        {
            PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:027", response.error, () =>
            {
                RetryShowPendingRequest(index, success, cancel);

            }, () =>
            {
                if (cancel != null)
                    cancel();
            });

        });
    }

    /// <summary>
    /// Stores the "pending" object of a response under its user id, replacing any earlier entry;
    /// when the key is missing nothing changes.
    /// </summary>
    private void SetPending(NetworkResponse response)
    {
        LitJson.JsonData json = LitJson.JsonMapper.ToObject(response.result);
        if (!json.Keys.Contains("pending"))
            return;

        PendingJSONContainer container = LitJson.JsonMapper.ToObject<PendingJSONContainer>(json["pending"].ToJson());
        Pending pending = new Pending(container);

        if (mPendings.ContainsKey(pending.user.id))
            mPendings[pending.user.id] = pending;
        else
            mPendings.Add(pending.user.id, pending);
    }

    private void RetryShowPendingRequest(int index, Action<Pending> success, Action cancel)
    {
        ShowPendingRequest(index, success, cancel);
    }



    /// <summary>
    /// Ranged load of pending requests with the same rules as the friend version: only uncached ids
    /// in range are fetched through the queue, and a range that is fully cached is answered at
    /// once.
    /// </summary>
    public void ShowPendingListRequest(int start, int count, Action<Pending[]> success, Action cancel)
    {
        if (GetPendingCount() == 0)
        {
            Debug.LogError("FriendManager ShowPendingListRequest fatal error. mPendingIds.Count == 0");
            
            if (cancel != null)
                cancel();
            
            return;
        }


        if (start >= GetPendingCount())
        {
            Debug.LogError("FriendManager ShowPendingListRequest fatal error. mPendingIds.Count <= " + start);
            
            if (cancel != null)
                cancel();
            
            return;
        }

        List<NetworkRequest> requests = new List<NetworkRequest>();
        for (int index = start; index < start + count; index++)
        {
            if (index >= GetPendingCount())
                continue;

            string pendingID = mPendingIds[index];	// enque to request.
            if (mPendings.ContainsKey(pendingID))	// already has
                continue;

            NetworkRequest request = PLNetworkManager.Instance.ShowPendingFriend(pendingID);
            requests.Add(request);
        }

        if (requests.Count == 0)
        {
            success(CreatePendingArray(start, count));
            return;
        }

        PLNetworkManager.Instance.SendNetworkRequestQueue(requests,
            (response) =>
        {
            SetPending(response);
        },
        () =>
        {
            success(CreatePendingArray(start, count));
        },
		cancel);
    }

    /// <summary>
    /// Cached Pending objects for positions start to start+count-1; positions past the end or not
    /// yet loaded are skipped, so the result can be shorter than count.
    /// </summary>
    private Pending[] CreatePendingArray(int start, int count)
    {
        List<Pending> pendings = new List<Pending>();
        for (int index = start; index < start + count; index++)
        {
            if (index >= GetPendingCount())
                continue;

            string pendingID = mPendingIds[index];
            if (mPendings.ContainsKey(pendingID))	// already has
                pendings.Add(mPendings[pendingID]);
        }

        return pendings.ToArray();
    }


    /// <summary>
    /// Loads all pending requests in one call and rebuilds both pending caches in server order,
    /// keeping one position per id. Success gets all of them, or an empty array when "pendings" is
    /// missing.
    /// </summary>
    public void ShowPendingListRequest(Action<Pending[]> success, Action cancel)
    {
        mPendings.Clear();
        mPendingIds.Clear();

        NetworkRequest request = PLNetworkManager.Instance.ShowPendingFriendList();
        request.Send((response) =>
        {
            LitJson.JsonData json = LitJson.JsonMapper.ToObject(response.result);
            if (!json.Keys.Contains("pendings"))
            {
                if (success != null)
                    success(new Pending[0]);
                return;
            }

            PendingJSONContainer[] containers = LitJson.JsonMapper.ToObject<PendingJSONContainer[]>(json["pendings"].ToJson());
            foreach (PendingJSONContainer container in containers)
            {
                Pending pending = new Pending(container);

                if (!mPendingIds.Contains(pending.user.id))
                    mPendingIds.Add(pending.user.id);

                if (!mPendings.ContainsKey(pending.user.id))
                    mPendings.Add(pending.user.id, pending);
                else
                    mPendings[pending.user.id] = pending;
            }

            if (success != null)
                success(CreatePendingArray(0, GetPendingCount()));

        }, (response) =>
        {
            PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:023", response.error, () =>
            {
                ShowPendingListRequest(success, cancel);

            }, () =>
            {
                if (cancel != null)
                    cancel();
            });

        });
    }
}
