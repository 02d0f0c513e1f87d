/*
 * Owns the player's single Profile inside a lazily created component that survives scene loads,
 * storing it as JSON in PlayerPrefs under "Profile". Awake loads it or builds a starter profile,
 * and OnDestroy saves it. The login, create-user and session-start coroutines replace it with
 * server login data while carrying over settings that live only on the device. Current stamina and
 * battle points, and the seconds until they recover, are derived from stored counts, start times
 * and the server-adjusted clock.
 */
using UnityEngine;
using System;
using System.Collections;
using LitJson;
using FiveRocksUnity;
using System.Collections.Generic;


public class ProfileManager : MonoBehaviour
{
	/// <summary>
	/// GetInstance sets this, and OnDestroy clears it only when the component being destroyed is
	/// the registered one.
	/// </summary>
	static ProfileManager instance;

	static int mMaxMoney = 999999;
	static int _maxVolume = 10;
	public static int maxMoney { get { return mMaxMoney; } }
	public static int maxVolume { get { return _maxVolume; } }

	#region save-load things
	public string mJSONToLoad = string.Empty;

	#endregion

	#region raid monster hp

	int mRaidBossLife;
	int mRaidBossMaxLife;
	int mRaidStartTurnCount;

	#endregion

	public int raidBossLife
	{
		get { return mRaidBossLife; }
		set { mRaidBossLife = value; }
	}
	public int raidBossMaxLife
	{
		get { return mRaidBossMaxLife; }
		set { mRaidBossMaxLife = value; }
	}
	public int raidStartTurnCount
	{
		get { return mRaidStartTurnCount; }
		set { mRaidStartTurnCount = value; }
	}

	Profile mCurrentProfile;

	/// <summary>
	/// The first call builds a GameObject carrying this component. AddComponent runs Awake, so the
	/// profile is loaded before the instance is returned. DontDestroyOnLoad keeps it across scenes,
	/// and HideFlags.DontSave keeps it out of saved scenes.
	/// </summary>
	public static ProfileManager GetInstance()
	{
		if(instance == null)
		{
			instance = new GameObject("ProfileManager").AddComponent<ProfileManager>();
			DontDestroyOnLoad(instance.gameObject);
			instance.gameObject.hideFlags = HideFlags.DontSave;
		}

		return instance;
	}

	/// <summary>
	/// Wipes every PlayerPrefs key except a chosen few and resets the API timestamp to now and the
	/// sequence id to "1". The loading indicator stays up until the tutorial files are moved, then
	/// didFinishDelegate runs if one was given.
	/// </summary>
	public static void ClearCache(Action didFinishDelegate = null)
	{
		AssetManager.ClearCache();

		// These are captured before DeleteAll so that login identity, tutorial progress and the
		// save flags survive the wipe; they are written back below.
		string accessToken = PLNetworkManager.Instance.accessToken;
		string uiid = PLNetworkManager.Instance.uiid;
		int tutorialProgress = AppInfo.tutorialProgress;
		string saveData = PlayerPrefs.GetString("SaveData", string.Empty);
		int loadLevelFromJSON = PlayerPrefs.GetInt("LoadLevelFromJSON", 0);
		int loadOnStart = PlayerPrefs.GetInt("LoadOnStart", 0);

		PlayerPrefs.DeleteAll();
		PlayerPrefs.SetString("LastAPITimestamp", System.DateTime.Now.ToString("s"));
		PlayerPrefs.SetString("SequenceId", "1");
		PlayerPrefs.SetString("SaveData", saveData);
		PlayerPrefs.SetInt("LoadLevelFromJSON", loadLevelFromJSON);
		PlayerPrefs.SetInt("LoadOnStart", loadOnStart);
		PlayerPrefs.SetString("preferenceKeysWillBeCleared", "pvpProgressID");

		PLNetworkManager.Instance.accessToken = accessToken;
		PLNetworkManager.Instance.uiid = uiid;
		AppInfo.tutorialProgress = tutorialProgress;
		if (AppInfo.tutorialProgress >= (int)AppInfo.TutorialProgress.GET_MONSTER)
		{
			PlayerPrefs.SetInt("NeedsToLoadPreferences", 1);
		}

		PlayerPrefs.Save();
		LoadingIndicator.Show(LoadingIndicatorType.Simple, "処理中...");
		FileUtility.MoveTutorialFiles(() => {
			LoadingIndicator.Hide();
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		});
	}

	public Profile currentProfile { get { return mCurrentProfile; } }

	/// <summary>
	/// Loads the stored profile when the component wakes, so currentProfile is set before first use.
	/// </summary>
	public ProfileManager ()
	{
	}

	void Awake()
	{
		Load();
	}

	/// <summary>
	/// Saves before giving up the singleton slot, so the profile is stored whenever the component
	/// is torn down, including through OnApplicationQuit.
	/// </summary>
	void OnDestroy()
	{
		Save();
		if (instance == this)
		{
			instance = null;
		}
	}

	/// <summary>
	/// In the labyrinth scene the game is saved on pause but not on resume. When the labyrinth is
	/// exiting, the method returns early and also skips the FiveRocks updates of profile id, rank
	/// and friend count, which otherwise run on both pause and resume.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		if (Application.loadedLevelName.Equals("InGameLabyrinth") && Labyrinth.GetInstance() != null) {
			if(Labyrinth.GetInstance().mbExitLabyrinth) {
				return;
			}
			if (pauseStatus == true) {
				SerializeManager.GetInstance().SaveGame(false);
			}
		}

		if (currentProfile != null)
		{
			FiveRocks.SetUserId(currentProfile.profileID);
			FiveRocks.SetUserLevel(currentProfile.rank);
			FiveRocks.SetUserFriendCount(FriendManager.GetInstance().GetFriendCount());
		}
	}

	/// <summary>
	/// DestroyImmediate runs OnDestroy, which saves the profile. The early return for an exiting
	/// labyrinth skips it, so in that case neither the game nor the profile is saved here.
	/// </summary>
	void OnApplicationQuit()
	{
		if (Application.loadedLevelName.Equals("InGameLabyrinth")) {
			if(Labyrinth.GetInstance() != null) {
				if (Labyrinth.GetInstance ().mbExitLabyrinth) {
					return;
				}
				SerializeManager.GetInstance().SaveGame(false);
			}
		}
		DestroyImmediate(this.gameObject);
	}

	#region profile things
	/// <summary>
	/// Builds the starter contents of four monsters and five materials. Decks are built from box
	/// indices 0 to 3, which must hold these four monsters; ResetProfile calls this right after new
	/// Profile().
	/// </summary>
	void PopulateProfileMonsters()
	{
		mCurrentProfile.monsterBox.Add (new MonsterData("PL0012"));
		mCurrentProfile.monsterBox.Add (new MonsterData("PL0015"));
		mCurrentProfile.monsterBox.Add (new MonsterData("PL0017"));
		mCurrentProfile.monsterBox.Add (new MonsterData("PL0019"));

		mCurrentProfile.materials.Add (new MaterialData("MT0001"));
		mCurrentProfile.materials.Add (new MaterialData("MT0002"));
		mCurrentProfile.materials.Add (new MaterialData("MT0003"));
		mCurrentProfile.materials.Add (new MaterialData("MT0004"));
		mCurrentProfile.materials.Add (new MaterialData("MT0005"));

		List<string> uids = new List<string>();
		uids.Add(mCurrentProfile.monsterBox[0].mUID);
		uids.Add(mCurrentProfile.monsterBox[1].mUID);
		uids.Add(mCurrentProfile.monsterBox[2].mUID);
		uids.Add(mCurrentProfile.monsterBox[3].mUID);
		mCurrentProfile.SetAllMonsterDecks(uids);
	}

	/// <summary>
	/// Clears the Lua flag, swaps in a starter profile, blanks the saved-game keys, then saves the
	/// new profile under "Profile".
	/// </summary>
	public void ResetProfile()
	{
		QUABERENLuaManager.ClearLuaFlag();

		mCurrentProfile = new Profile ();
		PopulateProfileMonsters();

		PlayerPrefs.SetString ("SaveData", string.Empty);
		PlayerPrefs.SetInt ("LoadOnStart", 0);
		PlayerPrefs.Save ();

		Save ();
	}

	/// <summary>
	/// Ranks above the table's size return 0; any other rank, including zero or below, goes to the
	/// rank table lookup.
	/// </summary>
	public int ExperienceForLevel (int inRank)
	{
		if (inRank <= PlayerRankManager.GetInstance().GetPlayerRankTableCount()) {
			return PlayerRankManager.GetInstance().GetPlayerRankTableWithRank(inRank).exp;
		}

		return 0;
	}

	public void Save ()
	{
		if (mCurrentProfile != null) {
			if(QUABERENLuaManager.IsInitialized()) {
				PLLuaManager.GetInstance().SaveLuaFlag();
			}
			// The version is stamped before serializing, so the next Load's ReconcileSave compares
			// the stored version against it.
			mCurrentProfile.profileVersion = Profile.GetCurrentVersion();
			string jsonBuffer = JsonMapper.ToJson (mCurrentProfile);
			PlayerPrefs.SetString ("Profile", jsonBuffer);
			PlayerPrefs.Save ();
		}
	}

	/// <summary>
	/// A missing or empty "Profile" key gives a fresh starter profile; otherwise the stored JSON is
	/// deserialized and passed through ReconcileSave.
	/// </summary>
	public void Load ()
	{
		string jsonBuffer = PlayerPrefs.GetString ("Profile");
		if (string.IsNullOrEmpty (jsonBuffer)) {
			ResetProfile ();
		} else {
			mCurrentProfile = JsonMapper.ToObject<Profile> (jsonBuffer);
			ReconcileSave ();
		}
	}

	/// <summary>
	/// A null login, meaning no login data was found in a response, resets to the starter profile.
	/// Otherwise the server data replaces the profile, and device-only fields are copied from the
	/// previous one.
	/// </summary>
	public void Load(LoginJSONContainer loginObject)
	{
		if (loginObject == null) {
			ResetProfile ();
		} else {
			Profile oldProfile = mCurrentProfile;
			mCurrentProfile = new Profile (loginObject);
			if (oldProfile != null) {
				mCurrentProfile.monsterEncyclopedia = oldProfile.monsterEncyclopedia;
				mCurrentProfile.preferences = oldProfile.preferences;

				if (oldProfile.userSettings != null) {
					mCurrentProfile.userSettings = oldProfile.userSettings;
					// A false skillCutin in the old user settings is moved into preferences, and
					// the setting is flipped back to true. This makes the move happen once: the
					// next login sees true and leaves preferences alone.
					if (mCurrentProfile.userSettings.skillCutin == false) {
						mCurrentProfile.preferences.skillCutin = false;
						mCurrentProfile.userSettings.skillCutin = true;
					}
				}

				mCurrentProfile.lastClearedRegionID = oldProfile.lastClearedRegionID;
				mCurrentProfile.lastTraversalEventRewards = oldProfile.lastTraversalEventRewards;
				mCurrentProfile.chosenBot = oldProfile.chosenBot;
				mCurrentProfile.skillBoosted = oldProfile.skillBoosted;
				mCurrentProfile.ignoresAttendability = oldProfile.ignoresAttendability;
				mCurrentProfile.ignoresEncyclopediaStatus = oldProfile.ignoresEncyclopediaStatus;
			}
		}
	}

	public void UpdateProfile(Action callback)
	{
		StartCoroutine(LoginUser(() => {

			if (callback != null) {
				callback();
			}

		}, true));
	}

	/// <summary>
	/// Polls each frame until a response callback fires. On failure it starts a fresh attempt and
	/// waits for it. The retry passes only callback, so isUseCache falls back to true, and attempts
	/// repeat until one succeeds.
	/// </summary>
	public IEnumerator LoginUser(Action callback, bool isUseCache = true)
	{
		bool isDone = false;
		bool isRetry = false;

		NetworkRequest request = PLNetworkManager.Instance.LoginUser(isUseCache);

		request.Send((response) => {
			LoginJSONContainer loginJSON = this.FindLoginDataFromResponse(response);
			this.Load(loginJSON);
			callback();
			isDone = true;
		}, (response) => {
			isDone = true;
			isRetry = true;
		});

		while (!isDone) {
			yield return 0;
		}

		if (isRetry) {
			yield return StartCoroutine(LoginUser(callback));
		}
	}

	/// <summary>
	/// Follows the same wait-and-retry pattern as LoginUser; each nested attempt logs its own end
	/// message as it unwinds.
	/// </summary>
	public IEnumerator CreateUser(Action callback)
	{
		bool isDone = false;
		bool isRetry = false;

		NetworkRequest request = PLNetworkManager.Instance.CreateUser (null);

		request.Send((response) => {
			Debug.Log("done create user");
			LoginJSONContainer loginJSON = this.FindLoginDataFromResponse(response);
			this.Load(loginJSON);
			callback();
			isDone = true;
		}, (response) => {
			Debug.Log("retry create user");
			isDone = true;
			isRetry = true;
		});

		while (!isDone) {
			yield return 0;
		}

		if (isRetry) {
			yield return StartCoroutine(CreateUser(callback));
		}

		Debug.Log("create user end");
	}

	IEnumerator SessionStart(Action callback)
	{
		bool isDone = false;
		bool isRetry = false;

		NetworkRequest request = PLNetworkManager.Instance.SessionStart();

		request.Send((response) => {
			LoginJSONContainer loginJSON = this.FindLoginDataFromResponse(response);
			this.Load(loginJSON);
			callback();
			isDone = true;
		}, (response) => {
			isDone = true;
			isRetry = true;
		});

		while (!isDone) {
			yield return 0;
		}

		if (isRetry) {
			yield return StartCoroutine(SessionStart(callback));
		}
	}

	/// <summary>
	/// Checks the result body first, then each update's content in order. The first one that holds
	/// login data wins, and null is returned when none does.
	/// </summary>
	LoginJSONContainer FindLoginDataFromResponse(NetworkResponse response)
	{
		LoginJSONContainer loginJSON = GetLoginJSON (response.result);
		if (loginJSON == null && response.updates != null) {
			foreach (Update update in response.updates) {
				loginJSON = GetLoginJSON (update.content);
				if (loginJSON != null) {
					break;
				}
			}
		}
		return loginJSON;
	}

	/// <summary>
	/// Parsing json happens outside the try, so malformed text throws to the caller. A missing
	/// "login" key or a mapping failure is logged and gives null.
	/// </summary>
	static LoginJSONContainer GetLoginJSON (string json)
	{
		JsonData data = JsonMapper.ToObject(json);
		try {
			return JsonMapper.ToObject<LoginJSONContainer>(data["login"].ToJson());
		} catch (System.Exception e) {
			Debug.Log("error:" + e);
			return null;	
		}
	}

	/// <summary>
	/// For profiles stored with a version below 1, every monster gets a new random UID string, and
	/// the decks are set from the first four, which needs at least four monsters in the box. Save
	/// runs only when this migration ran.
	/// </summary>
	public void ReconcileSave()
	{
		bool needsToSave = false;
		if ((int)mCurrentProfile.profileVersion < 1) {
			for (int i = 0; i < mCurrentProfile.monsterBox.Count; i++) {
				MonsterData monsterData = mCurrentProfile.monsterBox[i];
				monsterData.mUID = i.ToString ();
				mCurrentProfile.monsterBox[i] = monsterData;
			}

			mCurrentProfile.monsterDeck.monsterIDs[0] = mCurrentProfile.monsterBox [0].mUID;
			mCurrentProfile.monsterDeck.monsterIDs[1] = mCurrentProfile.monsterBox [1].mUID;
			mCurrentProfile.monsterDeck.monsterIDs[2] = mCurrentProfile.monsterBox [2].mUID;
			mCurrentProfile.monsterDeck.monsterIDs[3] = mCurrentProfile.monsterBox [3].mUID;
			needsToSave = true;
		}

		if ((int)mCurrentProfile.profileVersion < 1) {
			for (int i = 0; i < mCurrentProfile.monsterBox.Count; i++) {
				MonsterData monsterData = mCurrentProfile.monsterBox[i];
				monsterData.mUID = UnityEngine.Random.Range(-100000000, 1000000000).ToString();
				mCurrentProfile.monsterBox[i] = monsterData;
			}
			List<string> uids = new List<string>();
			uids.Add(mCurrentProfile.monsterBox[0].mUID);
			uids.Add(mCurrentProfile.monsterBox[1].mUID);
			uids.Add(mCurrentProfile.monsterBox[2].mUID);
			uids.Add(mCurrentProfile.monsterBox[3].mUID);
			mCurrentProfile.SetAllMonsterDecks(uids);
			needsToSave = true;
		}

		if (needsToSave) {
			Save();
		}
	}
	#endregion

	/// <summary>
	/// Returns the seconds until the next stamina point. Elapsed time since staminaStart uses the
	/// local clock plus the server offset and is floored at 0. With interval 300 and 720 seconds
	/// elapsed, 720 % 300 = 120, so 180 is returned. It returns 0 when the interval is 0 or stamina
	/// is full.
	/// </summary>
	public int CalculateRecoveryStaminaInterval () 
	{ 
		int stamInterval = ApplicationManager.GetInstance().GetStaminaInterval();
		if (stamInterval == 0) {
			return 0;
		}

		int current = CalculateCurrentStaminaPoint ();
		int seconds = 0;

		if (current < mCurrentProfile.maxStamina) { 
			seconds = (int)(DateTime.Now + PLNetworkManager.serverTimeDifference - mCurrentProfile.staminaStart).TotalSeconds;
			if (seconds < 0) {
				seconds = 0;
			}
			return stamInterval - (seconds % stamInterval); 
		}

		return 0; 
	}

	/// <summary>
	/// Returns the seconds until stamina is full: the wait for the next point plus one whole
	/// interval for each remaining point. With a gap of 3, interval 300 and 180 seconds to the next
	/// point, the result is 180 + 2 × 300 = 780.
	/// </summary>
	public int CalculateRecoveryStaminaIntervalToMax () 
	{ 
		int stamInterval = ApplicationManager.GetInstance().GetStaminaInterval();
		int gap = mCurrentProfile.maxStamina - CalculateCurrentStaminaPoint ();

		if (gap == 0) {
			return 0;
		}

		return CalculateRecoveryStaminaInterval () + (gap - 1) * stamInterval;
	}

	/// <summary>
	/// Returns stored stamina plus one point per whole interval since staminaStart, capped at
	/// maxStamina. With stamina 10, maximum 50, interval 300 and 720 seconds elapsed, the result is
	/// 10 + 2 = 12. An interval of 0 returns the stored count unchanged.
	/// </summary>
	public int CalculateCurrentStaminaPoint ()
	{
		int stamInterval = ApplicationManager.GetInstance().GetStaminaInterval();
		if (stamInterval == 0) {
			return mCurrentProfile.stamina;
		}

		int seconds = (int)(DateTime.Now + PLNetworkManager.serverTimeDifference - mCurrentProfile.staminaStart).TotalSeconds;
		if (seconds < 0) {
			seconds = 0;
		}

		return Mathf.Min (mCurrentProfile.maxStamina, mCurrentProfile.stamina + Mathf.FloorToInt (seconds / stamInterval));
	}

	/// <summary>
	/// Battle-point counterpart of CalculateRecoveryStaminaInterval, using battleStart and
	/// maxBattlePoints.
	/// </summary>
	public int CalculateRecoveryBattleInterval () 
	{ 
		int battleInterval = ApplicationManager.GetInstance().GetBattleInterval();
		if (battleInterval == 0) {
			return 0;
		}

		int current = CalculateCurrentBattlePoint ();
		int seconds = 0;

		if (current < mCurrentProfile.maxBattlePoints) { 
			seconds = (int)(DateTime.Now + PLNetworkManager.serverTimeDifference - mCurrentProfile.battleStart).TotalSeconds;
			if (seconds < 0) {
				seconds = 0;
			}

			return battleInterval - (seconds % battleInterval); 
		}

		return 0; 
	}

	/// <summary>
	/// Battle-point counterpart of CalculateRecoveryStaminaIntervalToMax.
	/// </summary>
	public int CalculateRecoveryBattleIntervalToMax () 
	{ 
		int battleInterval = ApplicationManager.GetInstance().GetBattleInterval();
		int gap = mCurrentProfile.maxBattlePoints - CalculateCurrentBattlePoint ();

		if (gap == 0) {
			return 0;
		}

		return CalculateRecoveryBattleInterval () + (gap - 1) * battleInterval;
	}

	/// <summary>
	/// Battle-point counterpart of CalculateCurrentStaminaPoint, capped at maxBattlePoints.
	/// </summary>
	public int CalculateCurrentBattlePoint ()
	{
		int battleInterval = ApplicationManager.GetInstance().GetBattleInterval();
		if (battleInterval == 0) {
			return mCurrentProfile.battlePoints;
		}

		int seconds = (int)(DateTime.Now + PLNetworkManager.serverTimeDifference - mCurrentProfile.battleStart).TotalSeconds;
		if (seconds < 0) {
			seconds = 0;
		}

		return Mathf.Min(mCurrentProfile.maxBattlePoints, mCurrentProfile.battlePoints + Mathf.FloorToInt(seconds / battleInterval));
	}

	#region Recover
	/// <summary>
	/// On success the profile is refreshed through a login before success runs, so callers see the
	/// recovered stamina; success must not be null. On failure an error alert offers either a
	/// retry, which sends a new request, or cancel.
	/// </summary>
	public void RecoverStaminaRequest(System.Action success, System.Action cancel)
	{
		NetworkRequest request = PLNetworkManager.Instance.RecoverStamina();
		request.Send((response) => {
			ProfileManager.GetInstance().UpdateProfile(() => {
				success.Invoke();
			});
		}, (response) => {
			PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:045", response.error, () => {
				this.RetryRecoverStaminaRequest(success, cancel);
			}, () => {
				if (cancel != null) cancel();
			});
		});
	}

	public void RetryRecoverStaminaRequest(System.Action success, System.Action cancel)
	{
		this.RecoverStaminaRequest(success, cancel);
	}

	/// <summary>
	/// Same flow as RecoverStaminaRequest, applied to battle points, with its own error code.
	/// </summary>
	public void RecoverBPRequest(System.Action success, System.Action cancel)
	{
		NetworkRequest request = PLNetworkManager.Instance.RecoverBP();
		request.Send((response) => {
			ProfileManager.GetInstance().UpdateProfile(() => {
				success.Invoke();
			});
		}, (response) => {
			PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:046", response.error, () => {
				this.RetryRecoverBPRequest(success, cancel);
			}, () => {
				if (cancel != null) cancel();
			});
		});
	}

	public void RetryRecoverBPRequest(System.Action success, System.Action cancel)
	{
		this.RecoverBPRequest(success, cancel);
	}
	#endregion
}
