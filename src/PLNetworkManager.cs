/*
 * Builds the client's API calls and keeps the session identity and a response cache in
 * PlayerPrefs. Each public endpoint method fills a NetworkParameter and hands its path to
 * CommonSequence, which turns it into a URL. CommonSequenceWithURL then picks between a
 * NetworkRequestFromCache built from stored content and a live NetworkRequest, giving each one
 * CommonRequestSequence and a response sequence. CommonResponseSequence hides the indicator,
 * records the server clock offset and routes failures to the alert dialogs; it also writes,
 * expires or deletes cached responses keyed by URL and maintains the pending refresh list the
 * server sends. The access token and uiid are held in memory, in two cache files and in
 * PlayerPrefs, and are set from the create-user and session-start replies. SendNetworkRequestQueue
 * sends prepared requests one at a time under one shared indicator.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using LitJson;
using UnityEngine;
using FiveRocksUnity;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The endpoint methods only build and return a NetworkRequest. Callers send it themselves or pass
/// a list to SendNetworkRequestQueue, which calls Send on each request in turn.
/// </summary>
public class PLNetworkManager
{
	#region Singleton
	private static PLNetworkManager mInstance;
	/// <summary>
	/// Created on first access with the parameterless constructor. From then on this one object
	/// holds the request queue and the loading-indicator flag.
	/// </summary>
	public static PLNetworkManager Instance
	{
		get
		{
			if(mInstance == null)
			{
				mInstance = new PLNetworkManager();
			}
			
			return mInstance;
		}
	}
	#endregion Singleton

	/// <summary>
	/// Counts consecutive failed responses that went through automatic error handling. Any live
	/// success resets it to zero, and so does the title button in the repeated-failure dialog.
	/// AlertServerStatus reads it to choose which dialog to show.
	/// </summary>
	private static int mRetryRequestCount = 0;
	/// <summary>
	/// Server clock minus device clock, recomputed from each live response's timestamp. Example: if
	/// the server timestamp converts to 12:00:05 local time while DateTime.Now is 12:00:00, the
	/// offset is +5 seconds.
	/// </summary>
	public static TimeSpan serverTimeDifference = new TimeSpan(0);
	/// <summary>
	/// These files under the application folder mirror the access token and the uiid. PlayerPrefs
	/// keeps a second copy of each under "access_token" and "uiid".
	/// </summary>
	private static string accessTokenFilePath { get { return FileUtility.applicationFolder + "cache.1";} }
	private static string uiidFilePath { get { return FileUtility.applicationFolder + "cache.2";} }

	/// <summary>
	/// Requests for the current queue run. Index 0 is the one being sent, and it is removed only
	/// after it succeeds, so a retry resends the same object.
	/// </summary>
	private List<NetworkRequest> networkRequestQueue = new List<NetworkRequest>();

	/// <summary>
	/// Stored in PlayerPrefs as 1 or 0, so the setting survives restarts.
	/// </summary>
	public bool useDebugAccessToken
	{
		get { return PlayerPrefs.GetInt("use_debug_access_token", 0) == 1; }
		set { PlayerPrefs.SetInt("use_debug_access_token", value ? 1 : 0); }
	}

	private string _accessToken;
	public string accessToken {
		// Looks in memory first, then the cache file, then PlayerPrefs. A file read error is only
		// logged and falls through to PlayerPrefs. A file that holds an empty string returns that
		// empty value, and the next call reads the file again, because only a non-empty field
		// short-circuits.
		get {
			if(!String.IsNullOrEmpty(_accessToken)) {
				return _accessToken;
			}
			
			if( File.Exists( accessTokenFilePath ) )
			{
				try
				{
					_accessToken = File.ReadAllText( accessTokenFilePath );
					return _accessToken;
				}
				catch(Exception e)
				{
					Debug.LogWarning( e.Message );
				}
			}
			
			// Assigning through the property rather than the field also writes the value back to
			// PlayerPrefs and recreates the file. An empty PlayerPrefs value therefore yields an
			// empty token and an empty file.
			accessToken = PlayerPrefs.GetString("access_token", String.Empty);
			Debug.LogWarning("Access token loaded from PlayerPrefs");
			
			return _accessToken;
		}
		// Memory and PlayerPrefs are updated before the file. A failed file write is logged and
		// the other two copies still hold the new value. PlayerPrefs.Save is not called here;
		// CommonResponseSequence flushes on its success path.
		set {
			_accessToken = value;
			PlayerPrefs.SetString("access_token", value);
			
			try
			{
				File.WriteAllText( accessTokenFilePath, _accessToken );
			}
			catch(Exception e)
			{
				Debug.LogWarning( e.Message );
			}
		}
	}
	
	private string _uiid;
	public string uiid {
		// Same lookup order as accessToken: memory, then the file, then PlayerPrefs written back
		// through the setter.
		get {
			if(!String.IsNullOrEmpty(_uiid)) {
				return _uiid;
			}

			if( File.Exists( uiidFilePath ) )
			{
				try
				{
					_uiid = File.ReadAllText( uiidFilePath );
					return _uiid;
				}
				catch(Exception e)
				{
					Debug.LogWarning( e.Message );
				}
			}
			
			uiid = PlayerPrefs.GetString("uiid", String.Empty);
			Debug.LogWarning("UIID loaded from PlayerPrefs");
			
			return _uiid;
		}
		set {
			_uiid = value;
			PlayerPrefs.SetString("uiid", value);
			
			try
			{
				File.WriteAllText( uiidFilePath, _uiid );
			}
			catch(Exception e)
			{
				Debug.LogWarning( e.Message );
			}
		}
	}
	
	/// <summary>
	/// Goes through the uiid getter, so checking this can create the uiid file from PlayerPrefs as
	/// a side effect.
	/// </summary>
	public bool hasUIID {
		get { return !String.IsNullOrEmpty(uiid); }
	}

	public Refresh[] refreshes {
		// Deserialized from the "Refresh" key on every read, so each caller gets a new array. A
		// missing or empty key gives a zero-length array rather than null.
		get {
			string json = PlayerPrefs.GetString("Refresh", null);
			if(String.IsNullOrEmpty(json)) {
				return new Refresh[0];
			} else {
				return JsonMapper.ToObject<Refresh[]>(json);
			}
		}
	}
	
	/// <summary>
	/// When false, CommonRequestSequence and CommonResponseSequence leave the loading indicator
	/// alone. SendNetworkRequestQueue turns it off while it shows its own indicator.
	/// </summary>
	private bool isShowLoadingIndicator = true;
	public bool IsShowLoadingIndicator {
		get{ return isShowLoadingIndicator; }
	}
	
	public void SetIsShowLoadingIndicator(bool show)
	{
		isShowLoadingIndicator = show;
	}
	
	/**
	 * Announcement
	 */
	public NetworkRequest ShowAnnouncementList()
	{
		// inUseCache keeps its default of true here, so a stored, unexpired response for this URL
		// is served instead of a live call.
		string api = "/announcement/list";
		return CommonSequence( api, inFormat:Format.JSON );
	}

	/**
	 * Application
	 */
	public NetworkRequest ShowApplicationSettings(bool useCache = true)
	{
		string api = "/application/settings";
		// Passing false forces a live fetch. The reply's meta.cache flag then decides whether the
		// stored copy is replaced or dropped.
		return CommonSequence( api, inFormat:Format.JSON, inUseCache:useCache );
	}
	
	/**
	 * Asset
	 */
	public NetworkRequest GetAsset(string url)
	{
		// The asset URL is used as given, without GenerateUrl. When no usable cache entry exists,
		// the request is built with no access token and no parameters.
		return CommonSequenceForAsset(url);
	}
	
	/**
	 * Bingo
	 */
	public NetworkRequest BingoListRequest()
	{
		string api = "/bingo/list";
		return CommonSequence( api, inFormat:Format.JSON, inUseCache:false );
	}
	
	public NetworkRequest BingoShowRequest(string bundleID, string cardID )
	{
		// The ids go into the query string, and the path already ends in .json. No format is
		// passed, and the default cache setting applies.
		string api = "/bingo/show.json?bundle_id=" + bundleID + "&card_id=" + cardID;
		return CommonSequence( api );
	}
	
	public NetworkRequest BingoOpenRequest( string bundleID, string cardID, BingoCellCoordinate[] coords )
	{
		string api = "/bingo/open";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add( "bundle_id", bundleID );
		parameter.Add( "card_id", cardID );
		// The coordinate array is sent as one JSON string field rather than as separate
		// parameters.
		parameter.Add( "coords", JsonMapper.ToJson( coords ) );
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false );
	}

	/**
	 * Campaign
	 */
	public NetworkRequest CampaignRegisterCheck( string inCampaignID, string inSerial )
	{
		string api = "/dorbetor/register_check";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add( "cid", inCampaignID );
		parameter.Add( "serial", inSerial );
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false );
	}
	
	public NetworkRequest CampaignCreateInviteCode( string inCampaignID )
	{
		string api = "/dorbetor/invite_create";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add( "cid", inCampaignID );
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false );
	}

	/**
	 * Continent
	 */
	public NetworkRequest ShowContinent( string inContinentID )
	{
		string api = "/continent/show.json?continent_id=" + inContinentID;
		return CommonSequence( api );
	}
	
	public NetworkRequest ShowContinentIds()
	{
		string api = "/continent/ids";
		return CommonSequence( api, inFormat:Format.JSON );
	}
	
	public NetworkRequest ShowContinentList()
	{
		string api = "/continent/list";
		return CommonSequence( api, inFormat:Format.JSON );
	}

	/**
	 * Debug
	 */
	public NetworkRequest GetLabyrinthList( int start, int end )
	{
		string api = "/debug/labyrinth/list";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("start", start.ToString());
		parameter.Add("end", end.ToString());
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}
	
	public NetworkRequest GetLabyrinthJSONForNumber(int inLabyrinthNumber, bool inbPortalAppears)
	{
		string api = "/debug/labyrinth/generate";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("labyrinth_number", inLabyrinthNumber.ToString());
		// bool.ToString produces "True" or "False" with a capital first letter, and that text is
		// what the server receives.
		parameter.Add("portal_appears", inbPortalAppears.ToString());
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}
	
	public NetworkRequest DebugEnterLabyrinth(string labyrinth_id, string bot_user_id, int team_number)
	{
		string api = "/debug/labyrinth/enter";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add( "labyrinth_id", labyrinth_id );
		parameter.Add( "bot_user_id", bot_user_id );
		parameter.Add( "team_number", team_number.ToString() );
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}
	
	public NetworkRequest DebugAddMonster(string monster_id)
	{
		string api = "/debug/monster_add";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("monster_id", monster_id);
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}
	
	public NetworkRequest DebugAddMaterial(string material_id)
	{
		string api = "/debug/material_add";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("material_id", material_id);
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}

	public NetworkRequest SetDebugUser(string template_id)
	{
		string api = "/debug/user/set";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("template_id", template_id);
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}

	public NetworkRequest DebugUserTemplateList()
	{
		string api = "/debug/user/template_list";
		NetworkParameter parameter = new NetworkParameter();
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}

	public NetworkRequest SendDebugMessage(string user_id, string content_id)
	{
		string api = "/debug/send_message";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("user_id", user_id);
		parameter.Add("content_id", content_id);
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}

	public NetworkRequest SendDebugFriendRequest(string from_user_id, string to_user_id)
	{
		string api = "/debug/friend_request";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("from_user_id", from_user_id);
		parameter.Add("to_user_id", to_user_id);
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}

	public NetworkRequest SendDebugPendingAnswer(string from_user_id, string to_user_id, string action)
	{
		string api = "/debug/pending_answer";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("from_user_id", from_user_id);
		parameter.Add("to_user_id", to_user_id);
		parameter.Add("action", action);
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}

	public NetworkRequest DebugIapPurchase(string product_id)
	{
		string api = "/debug/iap/purchase";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("product_id", product_id);
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}
	
	public NetworkRequest DebugAddRaid()
	{
		string api = "/debug/raid/add";
		NetworkParameter parameter = new NetworkParameter();
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}

	public NetworkRequest DebugAddBotReward(string bot_id)
	{
		string api = "/debug/bot_reward_add";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("bot_id", bot_id);
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}

	/**
	 * Friend
	 */
	public NetworkRequest ShowFriendIds()
	{
		string api = "/friend/ids";
		return CommonSequence(api, inFormat:Format.JSON, inUseCache:false);
	}

	public NetworkRequest ShowFriend( string user_id )
	{
		string api = "/friend/show.json?user_id=" + user_id;
		return CommonSequence(api);
	}

	public NetworkRequest ShowFriendList()
	{
		string api = "/friend/list.json";
		return CommonSequence(api, inUseCache:false);
	}

	public NetworkRequest SendFriendRequest(string user_id)
	{
		string api = "/friend/request";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("user_id", user_id);
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}

	public NetworkRequest SendFriendDelete(string user_id)
	{
		string api = "/friend/delete";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("user_id", user_id);
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}

	public NetworkRequest AnswerPendingFriend(string user_id, bool is_approval)
	{
		string api = "/friend/pending/answer";
		// Maps the flag to the two action words this endpoint takes, "accept" and "ignore".
		string action = is_approval ? "accept" : "ignore";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("user_id", user_id);
		parameter.Add("action", action);
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}

	public NetworkRequest ShowPendingFriendIds()
	{
		string api = "/friend/pending/ids";
		return CommonSequence(api, inFormat:Format.JSON, inUseCache:false);
	}
	
	public NetworkRequest ShowPendingFriend( string pending_id )
	{
		string api = "/friend/pending/show.json?user_id=" + pending_id;
		return CommonSequence(api);
	}

	public NetworkRequest ShowPendingFriendList()
	{
		string api = "/friend/pending/list.json";
		return CommonSequence(api, inUseCache:false);
	}

	/**
	 * Gacha
	 */
	public NetworkRequest DrawGacha( string gachaID, int count )
	{
		string api = "/gacha/draw";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add( "gacha_id", gachaID );
		parameter.Add( "count", count.ToString() );
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false );
	}
	
	public NetworkRequest GachaListRequest()
	{
		string api = "/gacha/list";
		// Explicitly cache-eligible, so a stored list that has not expired is reused without a
		// call.
		return CommonSequence( api, inFormat:Format.JSON, inParameter:null, inUseCache:true );
	}

	/**
	 * Inventory
	 */
	public NetworkRequest UseInventories(string inventories)
	{
		string api = "/inventory/use";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("inventories", inventories);
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}

	/**
	 * Labyrinth
	 */
	public NetworkRequest EnterLabyrinth(string labyrinth_id, string bot_user_id, string bot_monster_id, int team_number)
	{
		string api = "/labyrinth/enter";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add( "labyrinth_id", labyrinth_id );
		parameter.Add( "bot_user_id", bot_user_id );
		parameter.Add( "bot_monster_id", bot_monster_id );
		parameter.Add( "team_number", team_number.ToString() );
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false );
	}
	
	public NetworkRequest ExitLabyrinth(bool cleared, string labyrinth_action)
	{
		string api = "/labyrinth/exit";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add( "labyrinth_action", labyrinth_action );
		parameter.Add( "cleared", cleared.ToString() );
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false );
	}
	
	public NetworkRequest ContinueLabyrinth(string labyrinth_action)
	{
		string api = "/labyrinth/continue";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add( "labyrinth_action", labyrinth_action );
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false );
	}

	public NetworkRequest ShowLabyrinthReward( string labyrinth_id )
	{
		string api = "/labyrinth/reward.json?labyrinth_id=" + labyrinth_id;
		// inFormat is null because the path already includes .json and a query string.
		return CommonSequence( api, inFormat:null, inParameter:null, inUseCache:true );
	}
	
	public NetworkRequest LabyrinthTraverseListRequest()
	{
		string api = "/labyrinth/traverse/list";
		return CommonSequence( api, inFormat:Format.JSON, inParameter:null, inUseCache:true );
	}
	
	public NetworkRequest LabyrinthTraverseStatusRequest(string continentID)
	{
		string api = "/labyrinth/traverse/status.json?continent_id=" + continentID;
		return CommonSequence( api, inFormat:null, inParameter:null, inUseCache:true );
	}
	
	public NetworkRequest LabyrinthTraverseRewardRequest()
	{
		string api = "/labyrinth/traverse/reward";
		return CommonSequence( api, inFormat:Format.JSON, inParameter:null, inUseCache:false );
	}

	/**
	 * Login
	 */
	public NetworkRequest LoginUser(bool inUseCache = true)
	{
		string api = "/login/user";
		// A false argument bypasses any cached login response. The fresh reply then updates or
		// removes the cached copy.
		return CommonSequence(api, inFormat:Format.JSON, inParameter:null, inUseCache:inUseCache);
	}
	
	public NetworkRequest UpdateUser( string inNickname, string inBio, byte[] inIcon = null )
	{
		string api = "/login/user/update";
		NetworkParameter parameter = new NetworkParameter();
		// An empty nickname or bio is left out, so the server only receives the fields being
		// changed.
		if(!String.IsNullOrEmpty(inNickname))
		{
			parameter.Add( "nickname", inNickname );
		}

		if(!String.IsNullOrEmpty(inBio))
		{
			parameter.Add( "bio", inBio );
		}
		
		if(inIcon != null)
		{
			// The icon bytes are attached only when given, with an image/jpg content type.
			parameter.Add( "icon", inIcon, null, "image/jpg" );
		}
		
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false );
	}

	public NetworkRequest CreateUser( Action<NetworkResponse> inHandler = null )
	{
		string api = "/login/user/create";
		
		// CreateUserResponseSequence replaces the common handler, so the returned uiid and token
		// are stored before the common handling runs.
		return CommonSequence( api, inFormat:Format.JSON, inParameter:null, inUseCache:false, inCustomResponseSequence:CreateUserResponseSequence );
	}
	
	public NetworkRequest DebugCreateUser( Action<NetworkResponse> inHandler = null )
	{
		string api = "/debug/user/create";
		
		return CommonSequence( api, inFormat:Format.JSON, inParameter:null, inUseCache:false, inCustomResponseSequence:CreateUserResponseSequence );
	}
	
	/// <summary>
	/// On success, parses the raw result and stores uiid and access_token through the property
	/// setters, which persist them to PlayerPrefs and the cache files. Doing this before
	/// CommonResponseSequence means the PlayerPrefs.Save on its success path also flushes the new
	/// identity.
	/// </summary>
	private void CreateUserResponseSequence( NetworkRequest inRequest, Action<bool> inHandler = null )
	{
		if(inRequest.response.succeed)
		{
			JsonData result = JsonMapper.ToObject( inRequest.response.result );
			uiid = (String)result["uiid"];
			accessToken = (String)result["access_token"];
		}
		
		CommonResponseSequence( inRequest, inHandler );
	}
	
	public NetworkRequest SessionStart()
	{
		string api = "/login/session/start";
		NetworkParameter parameter = new NetworkParameter();
		// uiid is read through its getter, which may load it from the file or from PlayerPrefs.
		parameter.Add( "uiid", uiid );
		
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false, inCustomResponseSequence:SessionStartResponseSequence );
	}
	
	/// <summary>
	/// Only the access token is replaced here; uiid is left unchanged.
	/// </summary>
	private void SessionStartResponseSequence( NetworkRequest inRequest, Action<bool> inHandler = null )
	{
		if(inRequest.response.succeed)
		{
			JsonData result = JsonMapper.ToObject( inRequest.response.result );
			accessToken = (String)result["access_token"];
		}
		
		CommonResponseSequence( inRequest, inHandler );
	}
	
	public NetworkRequest AddMonster( string inMasterID )
	{
		string api = "/login/user/monster_add";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("monster_id", inMasterID);
		
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}

	public NetworkRequest RecoverStamina()
	{
		string api = "/login/user/recover_stamina";
		return CommonSequence( api, inFormat:Format.JSON, inParameter:null, inUseCache:false );
	}
	
	public NetworkRequest RecoverBP()
	{
		string api = "/login/user/recover_bp";
		return CommonSequence( api, inFormat:Format.JSON, inParameter:null, inUseCache:false );
	}

	public NetworkRequest LoginUserSettings()
	{
		string api = "/login/user/settings";
		return CommonSequence(api, inFormat:Format.JSON);
	}
	
	public NetworkRequest EditLoginUserSettings(string inSettings)
	{
		string api = "/login/user/edit_settings";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("settings", inSettings);
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}

	public NetworkRequest LoginUserStones()
	{
		string api = "/login/user/stones";
		return CommonSequence(api, inFormat:Format.JSON, inUseCache:false);
	}

	/**
	 * Login Bonus
	 */
	public NetworkRequest ShowLoginBonusCard()
	{
		string api = "/loginbonus/card";
		return CommonSequence(api, inFormat:Format.JSON, inParameter:null, inUseCache:true);
	}

	public NetworkRequest ShowLoginBonusIds()
	{
		string api = "/loginbonus/ids";
		return CommonSequence(api, inFormat:Format.JSON, inParameter:null, inUseCache:true);
	}
	
	public NetworkRequest ShowLoginBonus(string loginbonus_id)
	{
		string api = "/loginbonus/show.json?loginbonus_id=" + loginbonus_id;
		return CommonSequence(api, inParameter:null, inUseCache:true);
	}

	public NetworkRequest ShowLoginBonusList()
	{
		string api = "/loginbonus/list";
		return CommonSequence(api, inFormat:Format.JSON, inParameter:null, inUseCache:true);
	}

	public NetworkRequest ShowLoginBonusNotify()
	{
		string api = "/loginbonus/notify";
		return CommonSequence(api, inFormat:Format.JSON, inParameter:null, inUseCache:true);
	}

	public NetworkRequest ReceiveLoginBonus( string loginBonusID )
	{
		string api = "/loginbonus/receive";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("loginbonus_id", loginBonusID);
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false );
	}

	/**
	 * Mater
	 */
	public NetworkRequest ShowActiveSkillMaster(bool useCache = true)
	{
		string api = "/master/activeskill/show";
		return CommonSequence(api, inFormat:Format.JSON, inParameter:null, inUseCache:useCache);
	}
	
	public NetworkRequest ShowPassiveSkillMaster(bool useCache = true)
	{
		string api = "/master/passiveskill/show";
		return CommonSequence(api, inFormat:Format.JSON, inParameter:null, inUseCache:useCache);
	}
	
	public NetworkRequest ShowEnemySkillMaster(bool useCache = true)
	{
		string api = "/master/enemyskill/show";
		return CommonSequence(api, inFormat:Format.JSON, inParameter:null, inUseCache:useCache);
	}
	
	public NetworkRequest ShowItemMaster(bool useCache = true)
	{
		string api = "/master/item/show";
		return CommonSequence(api, inFormat:Format.JSON, inParameter:null, inUseCache:useCache);
	}
	
	public NetworkRequest ShowInventoryMaster(bool useCache = true)
	{
		string api = "/master/inventory/show";
		return CommonSequence(api, inFormat:Format.JSON, inParameter:null, inUseCache:useCache);
	}

	public NetworkRequest ShowMaterialMaster(bool useCache = true)
	{
		string api = "/master/material/show";
		return CommonSequence(api, inFormat:Format.JSON, inParameter:null, inUseCache:useCache);
	}
	
	public NetworkRequest ShowMonsterMaster(bool useCache = true)
	{
		string api = "/master/monster/show";
		return CommonSequence(api, inFormat:Format.JSON, inParameter:null, inUseCache:useCache);
	}
	
	public NetworkRequest ShowPlayerrankMaster(bool useCache = true)
	{
		string api = "/master/playerrank/show";
		return CommonSequence(api, inFormat:Format.JSON, inParameter:null, inUseCache:useCache);
	}
	
	public NetworkRequest ShowAssetMaster(bool useCache = true)
	{
		string api = "/master/assets/show";
		return CommonSequence(api, inFormat:Format.JSON, inParameter:null, inUseCache:useCache);
	}
	
	public NetworkRequest ShowExpTableMaster(bool useCache = true)
	{
		string api = "/master/exptable/show";
		return CommonSequence(api, inFormat:Format.JSON, inParameter:null, inUseCache:useCache);
	}
	
	public NetworkRequest ShowGrowthTableMaster(bool useCache = true)
	{
		string api = "/master/growthtable/show";
		return CommonSequence(api, inFormat:Format.JSON, inParameter:null, inUseCache:useCache);
	}

	/**
	 * Message
	 */
	public NetworkRequest ShowMessageIds()
	{
		string api = "/message/ids";
		return CommonSequence(api, inFormat:Format.JSON, inParameter:null);
	}

	public NetworkRequest ShowMessage(string message_id)
	{
		string api = "/message/show.json?message_id=" + message_id;
		return CommonSequence(api, inParameter:null);
	}

	public NetworkRequest ShowMessageList()
	{
		string api = "/message/list";
		return CommonSequence(api, inFormat:Format.JSON);
	}

	public NetworkRequest ReadMessage(string messageID)
	{
		string api = "/message/read";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("message_id", messageID);
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}
	
	public NetworkRequest ReadAllMessage()
	{
		string api = "/message/readall";
		return CommonSequence(api, inFormat:Format.JSON, inParameter:null, inUseCache:false);
	}

	public NetworkRequest DeleteMessage(string messageID)
	{
		string api = "/message/delete";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("message_id", messageID);
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}

	/**
	 * Migration
	 */
	public NetworkRequest GetMigrationIDRequest()
	{
		string api = "/login/user/migration";
		return CommonSequence( api, inFormat:Format.JSON, inParameter:null, inUseCache:false );
	}

	public NetworkRequest MigrateOutRequest( string migrationID, string password )
	{
		string api = "/login/user/migration/out";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add( "migration_id", migrationID );
		parameter.Add( "password", password );
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false );
	}

	public NetworkRequest MigrateInRequest( string migrationID, string password )
	{
		string api = "/login/user/migration/in";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add( "migration_id", migrationID );
		parameter.Add( "password", password );
		// customAccessToken is string.Empty, not null. CommonSequenceWithURL falls back to the
		// stored token only for null, so this request goes out with an empty token instead of the
		// current account's.
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false, inCustomResponseSequence:null, inHash:null, customAccessToken:string.Empty );
	}

	public NetworkRequest ListMonsterLibrary(bool useCache = true)
	{
		string api = "/monster/library/list";
		return CommonSequence(api, inFormat:Format.JSON, inParameter:null, inUseCache:useCache);
	}

	public NetworkRequest UpdateMonsterTeam( string teams_data, int active_team_number )
	{
		string api = "/monster/team/update";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("teams_data", teams_data);
		parameter.Add("active_team_number", active_team_number.ToString());
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}

	public NetworkRequest SellMonsters(string[] monsters, string[] materials)
	{
		string api = "/monster/sell";
		NetworkParameter parameter = new NetworkParameter();
		// Monster ids and material ids are sent as two separate lists in the same request.
		parameter.Add("monster_ids", monsters);
		parameter.Add("material_ids", materials);
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}

	public NetworkRequest FuseMonsters(string baseMonster, string[] monsters)
	{
		string api = "/monster/fuse";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("monster_id", baseMonster);
		parameter.Add("monster_ids", monsters);
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}
	
	public NetworkRequest EvolveMonsters(string baseMonster, string[] materials)
	{
		string api = "/monster/evolve";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("monster_id", baseMonster);
		parameter.Add("material_ids", materials);
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}

	/**
	 * News
	 */
	public NetworkRequest ShowNewsList()
	{
		string api = "/news/list";
		return CommonSequence(api, inFormat:Format.JSON);
	}
	
	/**
	 * Present
	 */
	public NetworkRequest ShowPresentIds()
	{
		string api = "/present/ids";
		return CommonSequence(api, inFormat:Format.JSON, inParameter:null);
	}

	public NetworkRequest ReceivePresent( string present_id )
	{
		string api = "/present/receive";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("present_id", present_id);
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false );
	}

	/**
	 * PVP
	 */
	public NetworkRequest PvpRanktableRequest()
	{
		string api = "/pvp/ranktable";
		return CommonSequence( api, inFormat:Format.JSON, inParameter:null, inUseCache:true );
	}
	
	public NetworkRequest PvpDrClassRequest()
	{
		string api = "/pvp/dr/class";
		return CommonSequence( api, inFormat:Format.JSON, inParameter:null, inUseCache:true );
	}
	
	public NetworkRequest PvpListRequest(string progressID = null, bool useCache = false)
	{
		string api = "/pvp/list";
		NetworkParameter parameter = new NetworkParameter();
		if(!String.IsNullOrEmpty(progressID))
		{
			parameter.Add("progress_id", progressID);
		}
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:useCache );
	}
	
	public NetworkRequest PvpEnterRequest(string progressID, int teamNumber, string userID, string monsterID1, string monsterID2, string monsterID3, string monsterID4, string monsterID5, string monsterID6, string monsterID7, string monsterID8)
	{
		string api = "/pvp/enter";
		NetworkParameter parameter = new NetworkParameter();
		// Each of the eight monster slots goes in its own numbered field, in argument order.
		parameter.Add("progress_id", progressID);
		parameter.Add("team_number", teamNumber.ToString());
		parameter.Add("user_id", userID);
		parameter.Add("monster_id_1", monsterID1);
		parameter.Add("monster_id_2", monsterID2);
		parameter.Add("monster_id_3", monsterID3);
		parameter.Add("monster_id_4", monsterID4);
		parameter.Add("monster_id_5", monsterID5);
		parameter.Add("monster_id_6", monsterID6);
		parameter.Add("monster_id_7", monsterID7);
		parameter.Add("monster_id_8", monsterID8);
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false );
	}
	
	public NetworkRequest PvpExitRequest(string progressID, int status, int damage)
	{
		string api = "/pvp/exit";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("progress_id", progressID);
		parameter.Add("status", status.ToString());
		parameter.Add("damage", damage.ToString());
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false );
	}

	public NetworkRequest PvpNpcListRequest(bool useCache = false)
	{
		string api = "/pvp/npc/list";
		return CommonSequence( api, inFormat:Format.JSON, inParameter:null, inUseCache:useCache );
	}
	
	public NetworkRequest PvpNpcEnterRequest(string progressID, string npcLvID)
	{
		string api = "/pvp/npc/enter";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("progress_id", progressID);
		parameter.Add("npclv_id", npcLvID);
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false );
	}
	
	public NetworkRequest PvpNpcExitRequest(string progressID, string npcLvID, int status)
	{
		string api = "/pvp/npc/exit";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("progress_id", progressID);
		parameter.Add("npclv_id", npcLvID);
		parameter.Add("status", status.ToString());
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false );
	}
	
	public NetworkRequest PvpLotteryListRequest(string[] isNext, bool useCache = false)
	{
		string api = "/pvp/lottery/list";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("_", String.Empty);
		parameter.Add("isNext", isNext);
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:useCache );
	}
	
	public NetworkRequest PvpLotteryDrawRequest(int level, int count)
	{
		string api = "/pvp/lottery/draw";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("level", level.ToString());
		parameter.Add("count", count.ToString());
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false );
	}
	
	public NetworkRequest PvpDrListRequest(bool useCache = false)
	{
		string api = "/pvp/dr/list";
		return CommonSequence( api, inFormat:Format.JSON, inParameter:null, inUseCache:useCache );
	}
	
	public NetworkRequest PvpDrReceiveRequest()
	{
		string api = "/pvp/dr/receive";
		return CommonSequence( api, inFormat:Format.JSON, inParameter:null, inUseCache:false );
	}
	
	public NetworkRequest PvpDeckRequest(string monsterID1, string monsterID2, string monsterID3, string monsterID4, string monsterID5, string monsterID6, string monsterID7, string monsterID8)
	{
		string api = "/pvp/deck";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("monster_id_1", monsterID1);
		parameter.Add("monster_id_2", monsterID2);
		parameter.Add("monster_id_3", monsterID3);
		parameter.Add("monster_id_4", monsterID4);
		parameter.Add("monster_id_5", monsterID5);
		parameter.Add("monster_id_6", monsterID6);
		parameter.Add("monster_id_7", monsterID7);
		parameter.Add("monster_id_8", monsterID8);
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false );
	}

	/**
	 * RAID
	 */
	public NetworkRequest ShowRaidEvent()
	{
		string api = "/raid/event";
		return CommonSequence(api, inFormat:Format.JSON, inParameter:null, inUseCache:true);
	}

	public NetworkRequest ShowRaidNotify()
	{
		string api = "/raid/notify";
		return CommonSequence(api, inFormat:Format.JSON, inParameter:null, inUseCache:true);
	}

	public NetworkRequest EnterRaid( string inRaidID, string botUserID, string botMonsterID, int inTeamNumber, int bpAmount )
	{
		string api = "/raid/enter";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add( "raid_id", inRaidID );
		parameter.Add( "bot_user_id", botUserID );
		parameter.Add( "bot_monster_id", botMonsterID );
		parameter.Add( "team_number", inTeamNumber.ToString() );
		// The BP amount is sent under the key bp_point.
		parameter.Add( "bp_point", bpAmount.ToString() );
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false );
	}

	public NetworkRequest ExitRaid(string inRaidID, bool inCleared, string inLabyrinthAction)
	{
		string api = "/raid/exit";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add( "raid_id", inRaidID );
		parameter.Add( "cleared", inCleared.ToString() );
		parameter.Add( "labyrinth_action", inLabyrinthAction );
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false );
	}
	
	public NetworkRequest ShowRaidHelpList()
	{
		string api = "/raid/help/list";
		return CommonSequence( api, inFormat:Format.JSON, inParameter:null, inUseCache:false );
	}

	public NetworkRequest RaidHelpRequest(string inRaidID, string[] inBotIDs)
	{
		string api = "/raid/help/request";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("raid_id", inRaidID);
		parameter.Add("helpers", inBotIDs);
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}

	public NetworkRequest ShowRaidReward( string raid_id )
	{
		string api = "/raid/reward.json?raid_id=" + raid_id;
		return CommonSequence( api, inFormat:null, inParameter:null, inUseCache:true );
	}

	public NetworkRequest GetRaidResultListRequest()
	{
		string api = "/raid/result/list";
		return CommonSequence(api, inFormat:Format.JSON, inParameter:null, inUseCache:false);
	}
	
	public NetworkRequest ReceiveRaidResultRequest(string raidID)
	{
		string api = "/raid/result/receive";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("raid_id", raidID);
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}

	/**
	 * Region
	 */
	public NetworkRequest ShowRegion( string region_id )
	{
		string api = "/region/show.json?region_id=" + region_id;
		return CommonSequence( api, inFormat:null, inParameter:null, inUseCache:true );
	}
	
	public NetworkRequest ShowRegionIds()
	{
		string api = "/region/ids";
		return CommonSequence( api, inFormat:Format.JSON, inParameter:null, inUseCache:true );
	}
	
	public NetworkRequest ShowRegionReward( string region_id )
	{
		string api = "/region/reward.json?region_id=" + region_id;
		return CommonSequence( api, inFormat:null, inParameter:null, inUseCache:true );
	}
	
	public NetworkRequest LockedRegionListRequest()
	{
		string api = "/locked/region/list";
		return CommonSequence(api, inFormat:Format.JSON, inParameter:null, inUseCache:false);
	}
	
	public NetworkRequest LockedRegionUnlockRequest(string regionID)
	{
		string api = "/locked/region/unlock";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("region_id", regionID);
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}

	/**
	 * Shop
	 */
	public NetworkRequest ShowShopIapList()
	{
		string api = "/shop/iap/list";
		return CommonSequence(api, inFormat:Format.JSON);
	}

	public NetworkRequest ShopIapPurchase(float unitPrice, int baseQuantity, string receipt)
	{
		string api = "/shop/iap/purchase";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("unit_price", unitPrice.ToString());
		parameter.Add("purchased_stone", baseQuantity.ToString());
		parameter.Add("receipt", receipt);
		// Set after the fields are added. CommonSequence reads this flag and asks GenerateUrl for
		// a secure URL.
		parameter.secure = true;
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}

	public NetworkRequest ShopIapBilling(float unitPrice, int baseQuantity, string purchase_data, string signature)
	{
		string api = "/shop/iab/purchase";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("unit_price", unitPrice.ToString());
		parameter.Add("purchased_stone", baseQuantity.ToString());
		parameter.Add("purchase_data", purchase_data);
		parameter.Add("signature", signature);
		// Same secure handling as the store purchase above, but with purchase_data and signature
		// fields instead of a receipt.
		parameter.secure = true;
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}
	
	public NetworkRequest ShopItemPurchase(string shop_id, int count)
	{
		string api = "/shop/item/purchase";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("shop_id", shop_id);
		parameter.Add("count", count.ToString());
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}

	/**
	 * User
	 */
	public NetworkRequest ShowBotList(bool useCache = true)
	{
		string api = "/bot/list";
		return CommonSequence( api, inFormat:Format.JSON, inParameter:null, inUseCache:useCache );
	}
	
	public NetworkRequest ShowBot( string user_id )
	{
		string api = "/bot/show.json?user_id=" + user_id;
		return CommonSequence( api );
	}
	
	public NetworkRequest SearchBot( string inUserID )
	{
		string api = "/bot/search";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("user_id", inUserID);
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false );
	}
	
	public NetworkRequest SearchBotByNickName( string nickName )
	{
		// Same endpoint as SearchBot; the two differ only in sending nickname instead of user_id.
		string api = "/bot/search";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("nickname", nickName);
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false );
	}
	
	public NetworkRequest ShowBotRewardNotify()
	{
		string api = "/bot/reward/notify";
		return CommonSequence( api, inFormat:Format.JSON, inParameter:null, inUseCache:true );
	}

	public NetworkRequest ReceiveBotReward( string[] rewardIds, string[] expIDs )
	{
		string api = "/bot/reward/receive";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add("reward_ids", rewardIds);
		parameter.Add("exp_ids", expIDs);
		return CommonSequence(api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false);
	}

	/**
	 * Warehouse
	 */
	public NetworkRequest WarehouseSetRequest(string key, string body)
	{
		string api = "/warehouse/set";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add( "key", key );
		parameter.Add( "body", body );
		// The hash covers exactly the body string being sent, with an "md5:" prefix added in
		// front.
		parameter.Add( "hash", "md5:" + ComputeMD5Hash( body ) );
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false );
	}
	
	public NetworkRequest WarehouseGetRequest(string key)
	{
		string api = "/warehouse/get";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add( "key", key );
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false );
	}
	
	public NetworkRequest WarehouseListRequest()
	{
		string api = "/warehouse/list";
		return CommonSequence( api, inFormat:Format.JSON, inParameter:null, inUseCache:false );
	}	
	
	public NetworkRequest WarehouseDeleteRequest(string key)
	{
		string api = "/warehouse/delete";
		NetworkParameter parameter = new NetworkParameter();
		parameter.Add( "key", key );
		return CommonSequence( api, inFormat:Format.JSON, inParameter:parameter, inUseCache:false );
	}
	
	/// <summary>
	/// Encodes the string as UTF-8, hashes it, and writes each of the 16 digest bytes as two
	/// lowercase hex digits, for 32 characters in all. For instance, a byte of 10 becomes "0a" and
	/// 255 becomes "ff". A null argument makes GetBytes throw.
	/// </summary>
	public static string ComputeMD5Hash( string data )
	{
		MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
		byte[] hash = md5.ComputeHash( Encoding.UTF8.GetBytes(data) );
		
		StringBuilder hashString = new StringBuilder();
		for (int i = 0; i < hash.Length; i++) {
			hashString.Append(hash[i].ToString("x2"));
		}
		return hashString.ToString();
	}

	/**
	 * Utility function
	 */
	private NetworkRequest CommonSequence( string inAPICall, string inFormat = null, NetworkParameter inParameter = null, bool inUseCache = true, Action<NetworkRequest, Action<bool>> inCustomResponseSequence = null, Hashtable inHash = null, string customAccessToken = null )
	{
		// The secure flag comes only from the parameter object, so calls without parameters always
		// get a non-secure URL. inHash and customAccessToken are forwarded unchanged.
		bool secure = false;
		if(inParameter != null) {
			secure = inParameter.secure;
		}

		// GenerateUrl combines the path, the optional format and the secure flag. The resulting
		// string is also the cache key, so calls that differ only in query text use separate
		// entries.
		string url = NetworkRequest.GenerateUrl( inAPICall, inFormat, secure );
		return CommonSequenceWithURL( url, inParameter, inUseCache, inCustomResponseSequence, false, inHash, customAccessToken );
	}
	
	private NetworkRequest CommonSequenceForAsset( string inUrl, bool inUseCache = true, Action<NetworkRequest, Action<bool>> inCustomResponseSequence = null, Hashtable inHash = null, string customAccessToken = null )
	{
		// Skips GenerateUrl and marks the request as an asset; that flag only matters when there
		// is no usable cache entry.
		return CommonSequenceWithURL( inUrl, inUseCache:inUseCache, inCustomResponseSequence:inCustomResponseSequence, inIsAssets:true, inHash:inHash, customAccessToken:customAccessToken );
	}
	
	private NetworkRequest CommonSequenceWithURL( string inUrl, NetworkParameter inParameter = null, bool inUseCache = true, Action<NetworkRequest, Action<bool>> inCustomResponseSequence = null, bool inIsAssets = false, Hashtable inHash = null, string customAccessToken = null )
	{
		// A custom sequence replaces CommonResponseSequence rather than adding to it. Custom
		// sequences must therefore call it themselves to get indicator hiding, error dialogs and
		// cache writes.
		Action<NetworkRequest, Action<bool>> responseSequence = inCustomResponseSequence == null ? CommonResponseSequence : inCustomResponseSequence;
		Action requestSequence = new Action(CommonRequestSequence);
		// A URL with no stored expire_at is never expired by time. Only a refresh, a server update
		// or a meta.cache false reply removes its entry.
		bool expired = IsExpire( inUrl );
		
		// Generate hash.
		inHash = GenerateRequestHash( inHash );
		
		// Null means use the stored token. Any other value, including an empty string, replaces it
		// for this request.
		string accessToken = customAccessToken != null ? customAccessToken : this.accessToken;

		// All three conditions must hold: stored content for this exact URL string, caching
		// allowed by the caller, and not past expire_at. The cached request receives the stored
		// content and the raw expire_at string.
		if(HasResponseCache( inUrl ) && inUseCache == true && expired == false)
		{
			return new NetworkRequestFromCache( accessToken, inUrl, inParameter, requestSequence, responseSequence, false, inHash, GetResponseCache( inUrl ), GetExpireAt( inUrl ) );
		}
		else
		{
			if(inIsAssets  == true)
			{
				// Asset requests carry no access token and no parameters; the true flag marks them
				// as assets.
				return new NetworkRequest( null, inUrl, null, requestSequence, responseSequence, true, inHash );
			}
			else
			{
				return new NetworkRequest(accessToken, inUrl, inParameter, requestSequence, responseSequence, false, inHash );
			}
		}
	}
	
	/// <summary>
	/// Adds autoErrorHandling and stopProgress only where the caller's table lacks them, so caller
	/// values win; a stored false is kept because only null is replaced. A new table is created for
	/// null, so every request built here carries both keys, true by default.
	/// </summary>
	private Hashtable GenerateRequestHash( Hashtable inHash = null, bool autoErrorHandling = true, bool stopProgress = true )
	{
		if(inHash == null) {
			inHash = new Hashtable();
		}

		if(inHash["autoErrorHandling"] == null) {
			inHash["autoErrorHandling"] = autoErrorHandling;
		}
		
		if(inHash["stopProgress"] == null) {
			inHash["stopProgress"] = stopProgress;
		}
		
		return inHash;
	}

	private bool IsExpire( string inUrl )
	{
		bool isExpire = false;
		if(HasExpireAt( inUrl ))
		{
			string expireAt = GetExpireAt( inUrl );
			// The stored string is converted through GetLocalDateTime and compared with the raw
			// device clock; serverTimeDifference is not applied. The entry counts as expired only
			// when now is strictly later than that time.
			DateTime expireAtDate = ApplicationManager.GetInstance().GetLocalDateTime(expireAt);
			if ( DateTime.Now > expireAtDate )
			{
				isExpire = true;
			}
		}

		return isExpire;
	}
	
	private void CommonRequestSequence()
	{
		// This is the start hook for every request built here. It does nothing while the queue
		// runner has switched the per-request indicator off.
		if(isShowLoadingIndicator)
		{
			LoadingIndicator.Show( "接続中...\n電波の良いところでお待ちください", true );
		}
	}
	
	/// <summary>
	/// Both flags are read from the request hash. A null hash turns both off, so failures then go
	/// straight to the handler without a dialog.
	/// </summary>
	private void CommonResponseSequence( NetworkRequest inRequest, Action<bool> inHandler )
	{
		NetworkResponse inResponse = inRequest.response;
		bool inAutoErrorHandling = false;
		bool inStopProgress = false;

		if(inRequest.hash != null)
		{
			inAutoErrorHandling = (bool)inRequest.hash["autoErrorHandling"];
			inStopProgress = (bool)inRequest.hash["stopProgress"];
		}
		
		CommonResponseSequence( inResponse, inAutoErrorHandling, inStopProgress, inHandler );
	}

	private void CommonResponseSequence( NetworkResponse inResponse, bool inAutoErrorHandling, bool inStopProgress, Action<bool> inHandler )
	{
		// Hidden first, so cached, failed and successful replies all remove the indicator that
		// CommonRequestSequence showed, as long as the flag is on.
		if(isShowLoadingIndicator)
		{
			LoadingIndicator.Hide();
		}

		// Cached responses report success at once and skip the clock update, error handling and
		// all cache writes. They never extend or refresh their own entry.
		if(inResponse is NetworkResponseFromCache)
		{
			if(inHandler != null)
			{
				inHandler(true);
			}
			
			return;
		}

		// Runs before the success check, so failed replies also update the clock offset.
		DateTime localTime = ApplicationManager.GetInstance().GetLocalDateTime(inResponse.meta.timestamp);
		serverTimeDifference = localTime - DateTime.Now;
		
		if (inResponse.succeed == false)
		{
			// With auto handling on, the handler gets false only when the dialog's continue action
			// runs; the opening-screen and title-button paths never call it. With auto handling
			// off, no dialog is shown and the handler gets false immediately.
			if(inAutoErrorHandling)
			{
				String buttonText = GetButtonText(inResponse);
				String URLScheme = GetURLScheme(inResponse);
				// Incremented before the dialog is chosen. The third consecutive failure, count 3,
				// is the first one that can reach the two-button dialog.
				mRetryRequestCount++;
				ErrorHandling(inResponse.meta.status, inResponse.meta.message, inResponse.meta.timestamp, buttonText, URLScheme, inStopProgress, mRetryRequestCount, 
				              delegate () {
							if(inHandler != null)
							{
								inHandler(false);
							}
						});
				return;
			}
			else
			{
				if(inHandler != null)
				{
					inHandler(false);
				}
				return;
			}
		}
		else
		{
			mRetryRequestCount = 0;
		}


		// With meta.cache true, the result is stored under the response URL and its expiry is set
		// or cleared. With false, any stored copy and its expiry are removed, so the next call for
		// that URL goes live.
		if(inResponse.meta.cache)
		{
			AddResponseCache( inResponse.url, inResponse.result, inResponse.meta.timestamp, inResponse.meta.seq_id );
			if(!string.IsNullOrEmpty(inResponse.meta.expire_at))
			{
				AddExpireAt( inResponse.url, inResponse.meta.expire_at );
			}
			else
			{
				ClearExpireAt( inResponse.url );
			}
		}
		else
		{
			AddResponseCache( null, null, null, inResponse.meta.seq_id );
			if(HasResponseCache(inResponse.url))
			{
				ClearResponseCache( inResponse.url );
				ClearExpireAt( inResponse.url );
			}
		}
		
		// New refresh entries are merged into the saved list first, and then every entry naming
		// this response's URL is removed. An entry for the URL just received therefore never stays
		// pending.
		Refresh[] refreshes = inResponse.refreshes;
		if(refreshes != null) 
		{
			AddRefreshes(refreshes);
		}
		DeleteRefreshWithURI(inResponse.url);
		
		// Server-pushed updates edit other cache entries. Null content deletes the entry and its
		// expiry; otherwise the content is stored and its expiry is set or cleared.
		Update[] updates = inResponse.updates;
		if(updates != null)
		{
			foreach(Update update in updates)
			{
				if(update.content == null)
				{
					ClearResponseCache( update.uri );
					ClearExpireAt( update.uri );
				}
				else
				{
					AddResponseCache( update.uri, update.content );
					if(!string.IsNullOrEmpty(update.expire_at))
					{
						AddExpireAt( update.uri, update.expire_at );
					}
					else
					{
						ClearExpireAt( update.uri );
					}
				}
			}
		}
		
		// One flush covers the cache, the expiry keys, the refresh list and any token or uiid a
		// custom sequence wrote before this call. The cached-response and failure paths return
		// before reaching it.
		PlayerPrefs.Save();

		if(inHandler != null)
		{
			inHandler(true);
		}
	}
	
	/// <summary>
	/// Both helpers return null when the error meta has no desc object, and the alert then receives
	/// null button text or URL scheme.
	/// </summary>
	private string GetButtonText(NetworkResponse inResponse)
	{
		if(inResponse.meta.desc != null)
			return inResponse.meta.desc.button_text;
		
		return null;
	}
	
	private string GetURLScheme(NetworkResponse inResponse)
	{
		if(inResponse.meta.desc != null)
			return inResponse.meta.desc.url_scheme;
		
		return null;
	}

	/// <summary>
	/// The parse result is discarded. It only decides whether a warning is logged, and the alert is
	/// shown either way. inTimestamp is not used further here.
	/// </summary>
	private void ErrorHandling( int inStatus, string inErrorString, string inTimestamp, string inButtonText, string inUrlScheme, bool inStopProgress, int inRetryCount, Action inHandler)
	{
		try 
		{
			Enum.Parse (typeof(NetworkStatus), inStatus.ToString ());
		}
		catch(ArgumentException)
		{
			Debug.LogWarning( "unknown status code. " + inStatus.ToString() );
		}

		AlertServerStatus(inErrorString, inButtonText, inUrlScheme, inStopProgress, inRetryCount, inHandler);
	}
	
	private void AlertServerStatus(string inMessage, string inButtonText, string inURLScheme, bool inStopProgress, int inRetryCount, Action inHandler)
	{
		// Checks three cases in order. Three or more consecutive failures with stopProgress true
		// get two buttons. Otherwise, while an object named OpeningPrefab exists, the only choice
		// returns to the title. Otherwise a single button continues. Example: counts 1 and 2 skip
		// the first case even when stopProgress is true.
		if(inRetryCount > 2 && inStopProgress == true)
		{
			// The first button opens the sent URL scheme if there is one and then runs inHandler.
			// The counter is not reset on that path, so another failure shows this same dialog
			// again.
			QUABERENAlertView.Show(string.Empty, inMessage, inButtonText, 
				() =>
				{
					if(AudioManager.GetInstance() != null)
					{
						AudioManager.GetInstance().PlaySE("MenuConfirm");
					}

					if(!String.IsNullOrEmpty(inURLScheme))
					{
						Application.OpenURL(inURLScheme);
					}
					inHandler();
				},
				"タイトルに戻る",
				() =>
				{
					if(AudioManager.GetInstance() != null)
					{
						AudioManager.GetInstance().PlaySE("MenuConfirm");
					}
					
					// リトライカウントをゼロにする。
					mRetryRequestCount = 0;
					BackToTitle();
				}, true, 1);
		}
		else if (UnityEngine.GameObject.Find("OpeningPrefab") != null)
		{
			// inHandler is never called in this branch. The opening and title controllers are
			// destroyed, and then the whole scene is torn down.
			QUABERENAlertView.Show( string.Empty, inMessage, "タイトルに戻る", () =>
			{
				if(AudioManager.GetInstance() != null)
				{
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				
				// Each controller is looked up and destroyed only if one is present.
				if(UnityEngine.Object.FindObjectOfType<OpeningBookController>() != null)
				{
					UnityEngine.Object.FindObjectOfType<OpeningBookController>().DestroySelf();
				}

				if(UnityEngine.Object.FindObjectOfType<TitleScreen>() != null)
				{
					UnityEngine.Object.FindObjectOfType<TitleScreen>().DestroySelf();
				}
				BackToTitle();
			}, true, 0);
		}
		else
		{
			// The button label and URL scheme come from the error's desc. inHandler runs after the
			// optional URL has been opened.
			QUABERENAlertView.Show( string.Empty, inMessage, inButtonText, () =>
			{
				if(AudioManager.GetInstance() != null)
				{
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}

				if(!String.IsNullOrEmpty(inURLScheme))
				{
					Application.OpenURL(inURLScheme);
				}
				inHandler();

			}, true, 0);
		}
	}
	
	private void BackToTitle()
	{
		// Destroys every GameObject the scene query returns, including the object running this
		// code, and then loads the scene named TitleScreen.
		foreach(GameObject go in UnityEngine.Object.FindObjectsOfType(typeof(GameObject)))
		{
			UnityEngine.Object.Destroy( go );
		}

		Application.LoadLevel("TitleScreen");
	}

	/**
	 * NetworkResponse Cache
	 */
	private void AddResponseCache(string inUrl, string inContent, string inTimestamp = null, string inSequenceId = null)
	{
		// Cache entries are stored directly in PlayerPrefs, keyed by the full request URL, in the
		// same namespace as keys such as "Refresh" and "access_token". A null URL stores nothing.
		if(inUrl != null) 
		{
			PlayerPrefs.SetString(inUrl, inContent);
		}
	}

	private bool HasResponseCache( string inUrl )
	{
		return PlayerPrefs.HasKey(inUrl);
	}

	private void ClearResponseCache( string inUrl )
	{
		PlayerPrefs.DeleteKey(inUrl);
	}

	private string GetResponseCache( string inUrl )
	{
		return PlayerPrefs.GetString( inUrl );
	}

	private void AddExpireAt( string inUrl, string inExpireAt )
	{
		// The expiry is a sibling key made by appending _expire_at to the URL. It holds the
		// server's string unparsed until IsExpire converts it.
		PlayerPrefs.SetString( inUrl + "_expire_at", inExpireAt );
	}

	private bool HasExpireAt( string inUrl )
	{
		return PlayerPrefs.HasKey( inUrl + "_expire_at" );
	}

	private void ClearExpireAt( string inUrl )
	{
		if(HasExpireAt( inUrl ))
		{
			PlayerPrefs.DeleteKey( inUrl + "_expire_at" );
		}
	}

	private string GetExpireAt( string inUrl )
	{
		return PlayerPrefs.GetString( inUrl + "_expire_at" );
	}

	public void CheckRefreshResponseCache( Action noRefreshCallback, Action refreshCallback )
	{
		// RefreshResponseCache has already deleted the affected entries and emptied the refresh
		// list before the dialog appears. refreshCallback runs only when the user presses the
		// single button; otherwise noRefreshCallback runs immediately.
		bool canRefresh = RefreshResponseCache();
		if (canRefresh)
		{
			QUABERENAlertView.Show("更新データがあります", "引き続きトキラビをお楽しみいただくためには\n更新データのダウンロードが必要です。", "タイトルに戻る", 
				() =>
				{
					if(AudioManager.GetInstance() != null)
					{
						AudioManager.GetInstance().PlaySE("MenuConfirm");
					}
					if(refreshCallback != null)
						refreshCallback();
				}, true, 0);
		}
		else
		{
			if(noRefreshCallback != null)
				noRefreshCallback();
		}
	}

	/**
	 * 指定したURLのリフレッシュ
	 */
	public bool RefreshResponseCache()
	{
		// Walks the saved refresh list and deletes each named URL that has a stored entry. It
		// returns true if any deleted URL is a master show, application settings or PvP rank-table
		// path. Entries with nothing cached are skipped but still discarded, because the whole
		// list is cleared at the end.
		bool bRet = false;
		
		foreach(Refresh refresh in refreshes) 
		{
			if(PlayerPrefs.HasKey(refresh.uri))
			{
				ClearResponseCache(refresh.uri);
				ClearExpireAt(refresh.uri);

				string[] targets = {"master/[^/]+?/show\\.json", "application/settings\\.json", "pvp/ranktable\\.json"};
				// The pattern is anchored at both ends and starts with the escaped API root plus
				// version, P. "P/master/monster/show.json" matches because [^/]+? spans exactly
				// one path segment. "P/master/monster/list.json" does not match, and neither does
				// any URL with a query string.
				string targetUrl = @"^" + Regex.Escape( ServerInfo.APIServerRoot + ServerInfo.APIVersion ) + "/(" + String.Join( "|", targets ) + ")$";
				if (Regex.IsMatch( refresh.uri, targetUrl ))
				{
					bRet = true;
				}
			}
		}
		
		SetRefreshes(null);
		
		return bRet;
	}
	
	/**
	 * キャッシュクリアリストへ追加 
	 */
	private void AddRefreshes( Refresh[] inRefreshes )
	{
		// Appends the new entries after the saved ones without removing duplicates. Example: 2
		// saved and 3 incoming give a 5-element array with the new entries at indexes 2 to 4, and
		// the whole array is then rewritten to PlayerPrefs.
		if ( inRefreshes == null )
			return;
		
		Refresh[] refreshes = (Refresh[])this.refreshes.Clone();
		int nLength = refreshes.Length;
		Array.Resize<Refresh>(ref refreshes, refreshes.Length + inRefreshes.Length);
		inRefreshes.CopyTo(refreshes, nLength);

		SetRefreshes(refreshes);
	}

	private void SetRefreshes( Refresh[] inRefeshes )
	{
		// An empty list deletes the key instead of storing an empty array, so the refreshes
		// getter's empty check covers both cases.
		if(inRefeshes == null || inRefeshes.Length == 0)
		{
			PlayerPrefs.DeleteKey("Refresh");
		}
		else
		{
			string refreshesJson = JsonMapper.ToJson(inRefeshes);
			PlayerPrefs.SetString("Refresh", refreshesJson);
		}
	}

	private void DeleteRefreshWithURI( string uri )
	{
		// Keeps only entries whose uri differs, so duplicates of the given URI go too. An empty
		// result deletes the key through SetRefreshes.
		Refresh[] refreshArray = Array.FindAll<Refresh>(refreshes, 
		(Refresh refresh) => 
		{
			return refresh.uri != uri;
		});
		
		SetRefreshes(refreshArray);
	}

	/// <summary>
	/// Runs the requests strictly one after another and shows a single shared indicator. The
	/// per-request indicator is switched off for the duration and restored when the last request
	/// succeeds or a failure is cancelled. The list must not be empty, because SendRequest reads
	/// the first element.
	/// </summary>
	public void SendNetworkRequestQueue(List<NetworkRequest> requests, Action<NetworkResponse> success, Action successAll, Action cancel)
	{
		// show indicator for queue
		bool wasShowLoadingIndicator = isShowLoadingIndicator;
		SetIsShowLoadingIndicator(false);
		LoadingIndicator.Show("通信中...", true);
		
		// Replaces whatever was queued before. Only one queue run can be tracked at a time,
		// because the list is a single instance field.
		networkRequestQueue.Clear();
		networkRequestQueue.AddRange(requests);
		SendRequest(success, successAll, cancel, wasShowLoadingIndicator);
	}
	
	private void SendRequest(Action<NetworkResponse> success, Action successAll, Action cancel, bool currentIndicatorStatus)
	{
		NetworkRequest request = networkRequestQueue[0];
		// A request that already holds an OK response with no error is passed to success without
		// being sent again, so requests that finished earlier simply move through the chain.
		if(request.response != null && request.response.error == null && request.response.meta.status == (int)MetaJSON.StatusCode.STATUS_OK)
		{
			// Request succeeded
			success(request.response);
			SendNextRequest(success, successAll, cancel, currentIndicatorStatus);
		}
		else
		{
			// On failure the shared indicator is hidden, and the alert offers Retry, plus Cancel
			// only when a cancel callback was given. Without a cancel callback, retrying is the
			// only way forward.
			request.Send((response) =>
			             {
							// Request succeeded
							success(response);
							SendNextRequest(success, successAll, cancel, currentIndicatorStatus);
			             },
			             (response) =>
			             {
							// Request failed
							LoadingIndicator.Hide();
							ShowNetworkErrorAlertView("通信に失敗しました:041", response.error,
								() =>
								{
									RetryRequest(success, successAll, cancel, currentIndicatorStatus);
								}, cancel != null ? (Action)(() =>
								{
									// Restores the caller's indicator setting before running
									// cancel. The queue is left as it was, and successAll is not
									// called.
									SetIsShowLoadingIndicator(currentIndicatorStatus);
									cancel();
								}) : null);
			             });
		}
	}
	
	private void SendNextRequest(Action<NetworkResponse> success, Action successAll, Action cancel, bool currentIndicatorStatus)
	{
		// Removes the finished head, then either sends the next request or ends the run: the
		// shared indicator is hidden, the per-request setting is restored and successAll is
		// called.
		if (networkRequestQueue.Count > 0)
		{
			networkRequestQueue.RemoveAt(0);
		}
		
		if(networkRequestQueue.Count > 0)
		{
			SendRequest(success, successAll, cancel, currentIndicatorStatus);
		}
		else
		{
			// hide indicator for queue
			LoadingIndicator.Hide();
			SetIsShowLoadingIndicator(currentIndicatorStatus);
			
			// finish request
			successAll();
		}
	}
	
	private void RetryRequest(Action<NetworkResponse> success, Action successAll, Action cancel, bool currentIndicatorStatus)
	{
		// Shows the shared indicator again, since the failure path hid it, and then resends the
		// same head request.
		LoadingIndicator.Show("通信中...", true);
		SendRequest(success, successAll, cancel, currentIndicatorStatus);
	}

	/// <summary>
	/// Logs a tracking event with the title, then shows an alert. For a missing delegate a null
	/// button label is passed. The retry button plays MenuConfirm and the cancel button plays
	/// MenuCancel before their delegates run. It is static, so it can be called without the
	/// singleton.
	/// </summary>
	public static void ShowNetworkErrorAlertView( string title, string message, Action retryDelegate = null, Action cancelDelegate = null ) 
	{
		// Send tracking.
		FiveRocks.TrackEvent( "エラー","通信エラー",title,null,0);
		
		// Show alert
		QUABERENAlertView.Show( title,
		                  message,
		                  retryDelegate != null ? "リトライ" : null,
		                  QUABERENAlertViewButtonColor.Default,
		                  () =>
		                  {
							if(AudioManager.GetInstance() != null)
							{
								AudioManager.GetInstance().PlaySE("MenuConfirm");
							}
							if(retryDelegate != null)
								retryDelegate();
		                  },
		                  cancelDelegate != null ? "キャンセル" : null,
		                  QUABERENAlertViewButtonColor.Default,
		                  () =>
		                  {
							if(AudioManager.GetInstance() != null)
							{
								AudioManager.GetInstance().PlaySE("MenuCancel");
							}
							if(cancelDelegate != null)
								cancelDelegate();
		                  }, true, 1);
	}
}
