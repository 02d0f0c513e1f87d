/*
 * Caches the server's continent order and continent data, answers lookups by index, continent ID,
 * spot ID and region ID, and tracks a "new" flag for each spot. The ID order comes from
 * UpdateContinentIdsRequest or GetContinentListRequest, and continent bodies come from
 * GetContinentRequest or GetContinentListRequest. The index-based and Find methods see only
 * continents that are both in that order and cached, so a fetch must run first. Spot flags are
 * loaded lazily from PlayerPrefs as a JSON dictionary under "new_spot_flags" and written back only
 * when a flag changes. Traversal-event continent IDs and the last traversal status are kept from
 * their own requests.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class ContinentManager
{
    /// <summary>
    /// Lazily created by GetInstance; every caller shares this one object and its caches.
    /// </summary>
    private static ContinentManager instance = null;

    /// <summary>
    /// Continent IDs in server order; all index-based methods and every Find method walk this list.
    /// </summary>
    private List<string> mContinentIds = new List<string>();
    /// <summary>
    /// Continent bodies keyed by their own id; a continent whose ID is listed but which has not
    /// been fetched yet is absent here, so lookups return null for it.
    /// </summary>
    private Dictionary<string, ContinentJSON> mContinents = new Dictionary<string, ContinentJSON>();
	/// <summary>
	/// Null until first use; true means the spot has not been seen yet.
	/// </summary>
	Dictionary<string , bool> mNewSpotFlags;

    /// <summary>
    /// Cleared when a list request starts, so IsContinentForTraversalEvent answers false until a
    /// successful response with "traverse_list" arrives.
    /// </summary>
    private List<string> traversalEventContinentIDs = new List<string>();
    private TraversalEventStatusJSON currentTraversalEventStatus;

    public static ContinentManager GetInstance()
    {
		if (instance == null)
		{
			instance = new ContinentManager();
		}
		
		return instance;
    }
    protected virtual void OnDestroy()
    {
        if (instance == this)
		{
			instance = null;
		}
    }

	/// <summary>
	/// An ID with no entry is added as true in memory but not saved, so it keeps reading as new
	/// until UpdateNewSpotFlag marks it; the first call for an unseen "s1" returns true.
	/// </summary>
	public bool GetNewSpotFlag(string spotID)
	{
		//load new spot flags
		if(mNewSpotFlags == null)
			LoadNewSpotFlags();
	
		//add key if needed
		if(!mNewSpotFlags.ContainsKey(spotID))
			mNewSpotFlags.Add(spotID,true);
		
		bool newFlag = mNewSpotFlags[spotID];
		return newFlag;
	}
	
	/// <summary>
	/// Marks one spot as seen and saves only when something changed; an unknown ID is stored
	/// directly as false.
	/// </summary>
	public void UpdateNewSpotFlag(string spotID)
	{
		//load new spot flags
		if (mNewSpotFlags == null)
		{
			LoadNewSpotFlags();
		}
		
		//flag updated?
		bool updated = false;
	
		//add key if needed, marked as already seen
		if (!mNewSpotFlags.ContainsKey(spotID))
		{
			updated = true;
			mNewSpotFlags.Add(spotID,false);
		}
		//if found in flags and is still true...set false
		else if (mNewSpotFlags[spotID])
		{
			updated = true;
			
			mNewSpotFlags[spotID] = false;
		}
		
		if (updated)
		{	
			SaveNewSpotFlags();
		}
	}

	/// <summary>
	/// Same rule for many IDs with at most one save; for ["a","b"] where "a" is already false and
	/// "b" is unknown, only "b" is added as false and one save follows.
	/// </summary>
	public void UpdateNewSpotFlag(string[] spotIDs)
	{
		//load new spot flags
		if (mNewSpotFlags == null)
		{
			LoadNewSpotFlags();
		}
		
		//flag updated?
		bool updated = false;
		foreach(string spotID in spotIDs)
		{
			//add key if needed, marked as already seen
			if (!mNewSpotFlags.ContainsKey(spotID))
			{
				updated = true;
				mNewSpotFlags.Add(spotID,false);
			}
			//if found in flags and is still true...set false
			else if (mNewSpotFlags[spotID])
			{
				updated = true;
				
				mNewSpotFlags[spotID] = false;
			}
		}
		
		if (updated)
		{	
			SaveNewSpotFlags();
		}
	}
	
	private void LoadNewSpotFlags()
	{
		if(PlayerPrefs.HasKey("new_spot_flags"))
		{
			string jsonNewSpotFlags = PlayerPrefs.GetString("new_spot_flags");
			// Any key in PlayerPrefs replaces the in-memory dictionary with the stored JSON.
			mNewSpotFlags = JsonMapper.ToObject<Dictionary<string,bool>>(jsonNewSpotFlags);
		}
		else	
		{
			mNewSpotFlags = new Dictionary<string,bool>();
		}
	}	
	private void SaveNewSpotFlags()
	{
		// An empty dictionary is never written, so whatever is already stored stays as it is.
		if(mNewSpotFlags == null || mNewSpotFlags.Count == 0)
		return;
		
		string jsonNewSpotFlags = JsonMapper.ToJson(mNewSpotFlags);
		
		PlayerPrefs.SetString("new_spot_flags",jsonNewSpotFlags);
	}

    // コンテナの一覧を取得する
    //--------------------------------------------------------------------
    public void UpdateContinentIdsRequest( Action success , Action cancel )
    {
        // Both caches are emptied before sending, so GetContinentCount is 0 and every lookup
        // returns null until the response arrives, and later GetContinentRequest calls fetch
        // again.
        mContinentIds.Clear();
        mContinents.Clear();

        //リクエスト生成
        NetworkRequest request = PLNetworkManager.Instance.ShowContinentIds();
        request.Send( (response) =>
        {
            // コンテナの並び順を格納
            SetContinentIds( response );
            // リクエスト完了
            success();
        } ,
        (response) =>
        {
            // Retry reruns the whole request, clearing the caches again; cancel is handed to the
            // alert unchanged.
            PLNetworkManager.ShowNetworkErrorAlertView( "通信に失敗しました:015" , response.error , () => RetryUpdateContinentIdsRequest( success , cancel ) , cancel );
        } );
    }

    // コンテナの並び順を格納
    private void SetContinentIds( NetworkResponse response )
    {
        JsonData responseData = JsonMapper.ToObject( response.result );

        // A response without "ids" leaves the list empty, but success is still called.
        if( !responseData.Keys.Contains( "ids" ) )
        {
            return;
        }

        for( int i = 0 ; i < responseData [ "ids" ].Count ; i++ )
        {
            string continentId = ( string )responseData [ "ids" ] [ i ];
            mContinentIds.Add( continentId );
        }
    }

    // 一覧取得のリトライ
    private void RetryUpdateContinentIdsRequest( Action success , Action cancel )
    {
        UpdateContinentIdsRequest( success , cancel );
    }

    // コンテナの個数取得
    public int GetContinentCount()
    {
        return mContinentIds.Count;
    }

    // コンテナ情報取得
    public string GetContinentIDWithIndex( int index )
    {
        if( index < 0 || index >= GetContinentCount() )
        {
            return null;
        }

        return mContinentIds [ index ];
    }

    // コンテナ情報取得
    public void GetContinentRequest( int index , Action<ContinentJSON> success , Action cancel )
    {
        // Expects an index below GetContinentCount(); the list is indexed directly.
        GetContinentRequest( mContinentIds [ index ] , success , cancel );
    }

    // コンテナ情報取得
    public void GetContinentRequest( string continentID , Action<ContinentJSON> success , Action cancel = null )
    {
        // On a cache hit, success runs synchronously before this method returns; on a miss, it
        // runs later from the request callback.
        if(mContinents.ContainsKey(continentID))
        {
            success(mContinents[continentID]);
        }
        //通信
        else
        {
            //リクエスト生成
            NetworkRequest request = PLNetworkManager.Instance.ShowContinent( continentID );
            request.Send( ( response ) =>
            {
                // Parses the request's response and caches it before handing it to the caller.
                success( CreateContinet( request.response ) );
            } ,
            (response) =>
            {
                PLNetworkManager.ShowNetworkErrorAlertView( "通信に失敗しました:017" , response.error , () => RetryGetContinentRequest( continentID , success , cancel ) , cancel );
            } );
        }
    }

    private ContinentJSON CreateContinet( NetworkResponse response )
    {
        JsonData responseData = JsonMapper.ToObject( response.result );
        // Takes the "continent" object, serializes it back to JSON and maps that to ContinentJSON.
        ContinentJSON container = JsonMapper.ToObject<ContinentJSON>( responseData [ "continent" ].ToJson() );
        // Caches under the id from the response body, not under the continentID that was
        // requested.
        if(mContinents.ContainsKey(container.id))
        {
            mContinents[container.id] = container;
        }
        else
        {
            mContinents.Add(container.id, container);
        }
        return container;
    }

    private void RetryGetContinentRequest( string continentID , Action<ContinentJSON> success , Action cancel )
    {
        GetContinentRequest( continentID , success , cancel );
    }

    // インデックスに合ったコンテナの情報取得
    public ContinentJSON GetContinent( int index )
    {
        // Returns null both for an out-of-range index and for a listed continent that is not
        // cached.
        if( index < 0 || index >= GetContinentCount() )
        {
            return null;
        }
        string continentID = mContinentIds [ index ];
        return GetContinent( continentID );
    }

    // idに合ったコンテナの情報取得
    public ContinentJSON GetContinent( string continentID )
    {
        return mContinents.ContainsKey( continentID ) ? mContinents [ continentID ] : null;
    }

    // 属するスポットからコンテナ情報を検索
    public ContinentJSON FindContinentIncludesSpot( string spotID )
    {
        // Searches continents in list order, skips uncached ones and returns the first whose spots
        // include spotID, or null.
        int count = GetContinentCount();
        for( int i = 0 ; i < count ; i++ )
        {
            ContinentJSON  continent = GetContinent( i );
            if( continent == null )
            {
                continue;
            }
            foreach( SpotJSON spot in continent.spots )
            {
                if( spot.id == spotID )
                {
                    return continent;
                }
            }
        }
        return null;
    }

    // 属するリージョンからコンテナ情報を検索
    public ContinentJSON FindContinentIncludesRegion( string regionID )
    {
        int count = GetContinentCount();
        for( int i = 0 ; i < count ; i++ )
        {
            ContinentJSON  continent = GetContinent( i );
            if( continent == null )
            {
                continue;
            }
            foreach( SpotJSON spot in continent.spots )
            {
                // A spot matches when its region_ids array holds regionID; the owning continent of
                // the first such spot is returned.
                if( System.Array.Exists( spot.region_ids , ( id ) => id == regionID ) )
                {
                    return continent;
                }
            }
        }
        return null;
    }

    // idに合ったスポットの情報取得
    public SpotJSON FindSpot( string spotID )
    {
        // Same walk as FindContinentIncludesSpot, but it returns the matching spot itself.
        int count = GetContinentCount();
        for( int i = 0 ; i < count ; i++ )
        {
            ContinentJSON  continent = GetContinent( i );
            if( continent == null )
            {
                continue;
            }
            foreach( SpotJSON spot in continent.spots )
            {
                if( spot.id == spotID )
                {
                    return spot;
                }
            }
        }
        return null;
    }

    // 属するリージョンからスポットの情報取得
    public SpotJSON FindSpotIncludesRegion( string regionID )
    {
        int count = GetContinentCount();
        for( int i = 0 ; i < count ; i++ )
        {
            ContinentJSON  continent = GetContinent( i );
            if( continent == null )
            {
                continue;
            }
            foreach( SpotJSON spot in continent.spots )
            {
                // Returns the first spot, in continent order and then spot order, whose region_ids
                // holds regionID.
                if( System.Array.Exists( spot.region_ids , ( id ) => id == regionID ) )
                {
                    return spot;
                }
            }
        }
        return null;
    }

    // イベント対象のスポットかどうか
    public bool IsSpotForEvent( string spotID )
    {
        // Compares against a static event spot ID held by EventListViewController.
        return (spotID == EventListViewController.eventSpotID);
    }
    // イベント対象のコンテナかどうか
    public bool IsContinentForEvent( string continentID )
    {
        return (continentID == EventListViewController.eventContinentID);
    }
    // 解放待ちのコンテナかどうか
    public bool IsLockedContinent( string continentID )
    {
        // The literal ID "locked" stands for a continent that is still waiting to be unlocked.
        return (continentID == "locked");
    }

    // 迷宮踏破イベント対象のコンテナ判定
    public bool IsContinentForTraversalEvent( string continentID )
    {
        return traversalEventContinentIDs.Contains( continentID );
    }

    // 全コンテナ情報取得
    public void GetContinentListRequest( Action<ContinentJSON[]> success , Action cancel = null )
    {
        //リクエスト生成
        NetworkRequest request = PLNetworkManager.Instance.ShowContinentList();
        request.Send( ( response ) =>
        {
            success( CreateContinents( request.response ) );
        } ,
        (response) =>
        {
            // On failure, an alert is shown whose retry sends the full-list request again.
            PLNetworkManager.ShowNetworkErrorAlertView( "通信に失敗しました:019" , response.error , () => RetryGetContinentListRequest( success , cancel ) , cancel );
        } );
    }

    // 全コンテナ情報取得のリトライ
    private void RetryGetContinentListRequest( Action<ContinentJSON[]> success , Action cancel )
    {
        GetContinentListRequest( success , cancel );
    }

    // 取得したコンテナ情報からデータを生成
    private ContinentJSON[] CreateContinents( NetworkResponse response )
    {
        JsonData responseData = JsonMapper.ToObject( response.result );
        ContinentJSON[] containers = JsonMapper.ToObject<ContinentJSON[]>( responseData [ "continents" ].ToJson() );

        // Replaces both the order and the cache with this response in array order; a duplicated id
        // appears twice in the order, and the cache keeps its last body.
        mContinentIds.Clear();
        mContinents.Clear();
        foreach( ContinentJSON container in containers )
        {
            mContinentIds.Add(container.id);
            if(mContinents.ContainsKey(container.id))
            {
                mContinents[container.id] = container;
            }
            else
            {
                mContinents.Add(container.id, container);
            }
        }
        return containers;
    }


    public void GetTraversalEventContinentList( Action<string[]> success , Action cancel )
    {
        traversalEventContinentIDs.Clear();

        NetworkRequest request = PLNetworkManager.Instance.LabyrinthTraverseListRequest();
        request.Send(
            ( response ) =>
            {
                // Stays null when the response is empty or lacks "traverse_list", and success then
                // receives null.
                string[] continentIDs = null;
                if( response != null && ! string.IsNullOrEmpty( response.result ) )
                {
                    // データ生成	
                    JsonData responseData = JsonMapper.ToObject( response.result );
                    if( responseData.Keys.Contains( "traverse_list" ) )
                    {
                        continentIDs = JsonMapper.ToObject<string[]>( responseData [ "traverse_list" ].ToJson() );
                        traversalEventContinentIDs = new List<string>( continentIDs );
                    }
                }

                success( continentIDs );
            } ,
            ( response ) =>
            {
                // Failure only calls cancel, with no alert or retry.
                cancel();
            } , string.Empty );
    }

    public void GetTraversalEventStatus( string continentID , Action<TraversalEventStatusJSON> success , Action cancel )
    {
        // Reset first, so GetCurrentTraversalEventStatus returns null while the request is
        // pending.
        currentTraversalEventStatus = null;

        NetworkRequest request = PLNetworkManager.Instance.LabyrinthTraverseStatusRequest( continentID );
        request.Send(
            ( response ) =>
            {
                TraversalEventStatusJSON statusJSON = null;
                if( response != null && ! string.IsNullOrEmpty( response.result ) )
                {
                    // データ生成	
                    JsonData responseData = JsonMapper.ToObject( response.result );
                    if( responseData.Keys.Contains( "traverse_status" ) )
                    {
                        statusJSON = JsonMapper.ToObject<TraversalEventStatusJSON>( responseData [ "traverse_status" ].ToJson() );
                    }
                }

                // Stored even when null, so an empty or keyless response clears the previous
                // status.
                this.currentTraversalEventStatus = statusJSON;
                success( statusJSON );
            } ,
            ( response ) =>
            {
                cancel();
            } , string.Empty );
    }
    public TraversalEventStatusJSON GetCurrentTraversalEventStatus()
    {
        return currentTraversalEventStatus;
    }

    /// <summary>
    /// Rewards are handed straight to success and not cached.
    /// </summary>
    public void GetTraversalEventRewards( Action<TraversalEventRewardJSON[]> success , Action cancel )
    {
        NetworkRequest request = PLNetworkManager.Instance.LabyrinthTraverseRewardRequest();
        request.Send(
            ( response ) =>
            {
                TraversalEventRewardJSON[] rewardJSONs = null;
                if( response != null && ! string.IsNullOrEmpty( response.result ) )
                {
                    // データ生成	
                    JsonData responseData = JsonMapper.ToObject( response.result );
                    if( responseData.Keys.Contains( "traverse_rewards" ) )
                    {
                        rewardJSONs = JsonMapper.ToObject<TraversalEventRewardJSON[]>( responseData [ "traverse_rewards" ].ToJson() );
                    }
                }

                success( rewardJSONs );
            } ,
            ( response ) =>
            {
                cancel();
            } , string.Empty );
    }
}
