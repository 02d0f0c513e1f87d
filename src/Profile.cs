/*
 * Keeps a player's account state in memory. The login constructor converts the JSON boxes into
 * MonsterData and MaterialData lists, builds a Deck for each team, and selects a deck by matching
 * its team number. Deck stat totals read the selected deck through monsterDeck and look up each
 * slot's UID in the monster box. Favorites, sort orders, filter masks and "new received" lists are
 * kept as arrays and ints in preferences, and lazily built dictionaries cache the new-received
 * sets for lookups. Encyclopedia updates record first-time entries and mark received items as new.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

public class Profile
{
	private const int kNumWaitSeconds = 360; //seconds
	private const int kNumMonsterDeck = 4;
	
	private ProfileVersioning mProfileVersioning;

	private string mProfileID = string.Empty;
	private int mInvitationCode;
	private string mName = string.Empty;
	private string mBio = string.Empty;
	private string mIcon = string.Empty;
	private int mMoney;
	private int mPremiumCurrency;
	private int mPurchasedremiumCurrency;
	private int mRank = 1;
	private int mGroup = 1;
	private int mExperience;
	private DateTime mStaminaStart;
	/// <summary>
	/// Default stamina values; the login constructor overwrites them with the server's values.
	/// </summary>
	private int mStamina = 30;
	private int mMaxStamina = 30;    
	/// <summary>
	/// Set per instance to the current UTC time in Unix seconds, cast to int; staminaWaitTime
	/// exposes it in that same format.
	/// </summary>
	private int mStaminaWaitTime = (int)TimeExtensions.DateTimeToUnixTime(DateTime.UtcNow);
	private DateTime mBattleStart;
	private int mBattlePoints;
	private int mMaxBattlePoints;
	private int mFriendPoints;
	/// <summary>
	/// Default capacities of 10 apply only to profiles made with the parameterless constructor.
	/// </summary>
	private int mMonsterBoxCapacity = 10;
	private int mMaterialBoxCapacity = 10;
	private int mFriendCapacity = 10;
	private int mTeamCost;
	private int mDeckCount;
	private List<Deck> mMonsterDeckList = new List<Deck>();
	/// <summary>
	/// A position in mMonsterDeckList, not a team number; it defaults to 0, the first deck.
	/// </summary>
	private int mSelectedMonsterDeckIndex;
	private List<MonsterData> mMonsterBox = new List<MonsterData>();
	private List<MaterialData> mMaterials = new List<MaterialData>();
	private List<InventoryJSON> mInventories = new List<InventoryJSON>();

	private Bot _chosenBot;
	private bool _skillBoosted;
	private List<ItemJSON> mItemBox = new List<ItemJSON>();
	
	private string mSelectedDungeonID = "Forest";
	
	/// <summary>
	/// A plain string-to-string store read and written through GetLuaValueForKey and
	/// SetLuaValueForKey.
	/// </summary>
	private Dictionary<String, String> mLuaKeyTable = new Dictionary<string, string>();
	
	private int _totalLoginCount;
	private int _continuousLoginCount;
	private PvpJSON _pvp;
	
	private Dictionary<string, bool> _unlockedContinents = new Dictionary<string, bool>();
	private Dictionary<string, bool> _unlockedSpots = new Dictionary<string, bool>();
	
	private Dictionary<string, LibraryMonsterJSONContainer> _monsterEncyclopedia = new Dictionary<string, LibraryMonsterJSONContainer>();
	private Dictionary<string, LibraryMaterialJSONContainer> _materialEncyclopedia = new Dictionary<string, LibraryMaterialJSONContainer>();
	private UserSetting _userSettings = new UserSetting();
	private string _lastClearedRegionID;
	private TraversalEventRewardJSON[] _lastTraversalEventRewards;
	private int _latestChapterUnlocked = 1;

	/// <summary>
	/// Backing store for favorites, sort orders, filter masks, the chosen monster and the
	/// new-received lists; several properties below read and write it.
	/// </summary>
	public PreferencesJSON preferences = new PreferencesJSON();
	
	private bool _ignoresEncyclopediaStatus;
	/// <summary>
	/// Cache built from preferences on first access by newReceivedMonsters; null until then.
	/// </summary>
	private Dictionary<string, bool> _newReceivedMonsters;
	private Dictionary<string, bool> _newReceivedMaterials;

	/// <summary>
	/// Held in memory only and never copied into preferences, so a new Profile starts with these
	/// sets empty.
	/// </summary>
	private Dictionary<string, bool> _firstReceivedMonsters;
	private Dictionary<string, bool> _firstReceivedMaterials;
	private bool _ignoresAttendability;
	
	/// <summary>
	/// Leaves every field at its initializer default: an empty deck list, and no deck for
	/// monsterDeck to return.
	/// </summary>
	public Profile()
	{
	}
	
	/// <summary>
	/// The container's user, teams, monster_box and material_box must be non-null: teams.Length,
	/// the ConvertAll calls and the user field reads throw on null. inventories and pvp are
	/// optional.
	/// </summary>
	public Profile(LoginJSONContainer inContainer)
		: this()
	{
		// Set Profile Data
		mProfileID = inContainer.user.id;
		mInvitationCode = inContainer.invitation_code;
		mName = inContainer.user.nickname;
		mBio = inContainer.user.bio;
		mIcon = inContainer.user.icon;
		mMoney = inContainer.gold;
		mPremiumCurrency = inContainer.stone;
		mRank = inContainer.user.rank;
		mGroup = inContainer.user.group;
		mExperience = inContainer.exp;
		// A null or empty start string leaves mStaminaStart at default(DateTime).
		if (!string.IsNullOrEmpty(inContainer.stamina_start))
		{
			mStaminaStart = ApplicationManager.GetInstance().GetLocalDateTime(inContainer.stamina_start);
		}
		
		// Written to the field, not through the stamina setter, and before mMaxStamina is set
		// below, so this value is not clamped.
		mStamina = inContainer.stamina_point;
		
		if (!string.IsNullOrEmpty(inContainer.battle_start))
		{
			mBattleStart = ApplicationManager.GetInstance().GetLocalDateTime(inContainer.battle_start);
		}
		mBattlePoints = inContainer.battle_point;
		mMaxStamina = inContainer.stamina_max;
		mMaxBattlePoints = inContainer.battle_max;
		mFriendPoints = inContainer.friend_point;
		mMonsterBoxCapacity = inContainer.monsterbox_max;
		mMaterialBoxCapacity = inContainer.materialbox_max;
		mFriendCapacity = inContainer.friend_max;
		mTeamCost = inContainer.team_cost;
		// Fixed at login; it does not change if monsterDeckList is replaced later.
		mDeckCount = inContainer.teams.Length;
		
		// Server counts plus one, so a total_login_count of 9 becomes 10.
		totalLoginCount = inContainer.total_login_count + 1;
		continuousLoginCount = inContainer.continue_login_count + 1;
		
		// Without pvp data, _pvp stays null.
		if (inContainer.pvp != null)
		{
			pvp = inContainer.pvp;
		}

		// Convert MonsterJSON to MonsterData
		MonsterData[] md = Array.ConvertAll(inContainer.monster_box, m => new MonsterData(m));
		
		// Construct monster box from MonsterJSON[]
		mMonsterBox.AddRange(md);
		
		// Convert MaterialJSON to MaterialData
		MaterialData[] md2 = Array.ConvertAll(inContainer.material_box, m => new MaterialData(m));
		
		// Construct material box from MaterialJSON[]
		mMaterials.AddRange(md2);
		
		// Construct monster decks from TeamJSON[]
		mMonsterDeckList.Clear();
		// With teams numbered 1, 2 and 3 and active_team_number 2, the index becomes 1. If no
		// number matches, it stays 0. If several match, the last one wins.
		for (int i = 0; i < inContainer.teams.Length; ++i)
		{
			int number = inContainer.teams[i].number;
			string leaderID = inContainer.teams[i].leader_monster_id;
			// Copied into a new list, so later deck edits do not change the JSON array.
			List<string> ids = new List<string>(inContainer.teams[i].monster_ids);
			mMonsterDeckList.Add(new Deck(number, leaderID, ids, inContainer.teams[i].friend_index));
			if (number == inContainer.active_team_number)
			{
				mSelectedMonsterDeckIndex = i;
			}
		}
		
		// Item inventories
		if (inContainer.inventories != null)
		{
			// A null inventories array keeps the empty list from the field initializer.
			mInventories = new List<InventoryJSON>(inContainer.inventories);
		}
	}
		
	/// <summary>
	/// Returns the constant MonsterDecks and does not depend on any instance.
	/// </summary>
	public static ProfileVersioning GetCurrentVersion()
	{
		return ProfileVersioning.MonsterDecks;
	}
	
	// Queryies
	public MonsterData GetMonsterDataForUID(string inUID)
	{
		// Linear scan by UID. A miss is logged and returns a fresh default MonsterData instead of
		// null, so stat lookups on a missing UID read that default object.
		for (int i = 0; i < mMonsterBox.Count; ++i)
		{
			if (mMonsterBox[i].mUID.Equals(inUID))
				return (mMonsterBox[i]);
		}
		
		Debug.LogWarning(String.Format("Monster UID \"{0}\" not found.", inUID));
		return new MonsterData();
	}
	
	/// <summary>
	/// Replaces the first entry whose UID matches; does nothing if none matches.
	/// </summary>
	public void ReplaceMonster(MonsterData inMonsterData)
	{
		for (int i = 0; i < mMonsterBox.Count; ++i)
		{
			if (mMonsterBox[i].mUID.Equals(inMonsterData.mUID))
			{
				mMonsterBox[i] = inMonsterData;
				return;
			}
		}
	}
	
	public MaterialData GetMaterialDataForUID(string inUID)
	{
		// Skips entries with a null mUID. A miss is logged and returns a fresh default
		// MaterialData.
		foreach (MaterialData i in materials)
		{
			if (i.mUID != null && i.mUID.Equals(inUID))
			{
				return (i);
			}
		}
		
		Debug.LogWarning(String.Format("Material UID \"{0}\" not found.", inUID));
		return new MaterialData();
	}
	
	/// <summary>
	/// Sums every slot of the selected deck. monsterDeck returns null when the index is out of
	/// range, so there must be a selected deck.
	/// </summary>
	public int GetAttack()
	{
		int retVal = 0;
		for (int i = 0; i < monsterDeck.monsterIDs.Count; ++i)
		{
			retVal += GetAttack(i);
		}
		return retVal;
	}

	public int GetActiveTeamNumber() {
		// Returns the constant 1 and reads no profile state.
		int teamNumber = 1;
		return teamNumber;
	}
	
	public int GetAttack(int inDeckIndex)
	{
		// Only slots 0 to 3 count, so in a deck with five IDs the fifth adds 0 to the attack
		// total.
		if (inDeckIndex < 0 || inDeckIndex > 3) return 0; // 3 == 4 monsters.
			return GetAttackFromMonsterUID(monsterDeck.monsterIDs[inDeckIndex]);
	}
	
	public int GetAttackFromMonsterUID(string monsterUID)
	{
		var md = GetMonsterDataForUID(monsterUID);
		// we want the boosted value, so pass true
		return md.GetAttack(withAwakenedBonus: true);
	}
	
	/// <summary>
	/// Sums health over each slot of the selected deck, the same way GetAttack does.
	/// </summary>
	public int GetHealth()
	{
		int retVal = 0;
		for (int i = 0; i < monsterDeck.monsterIDs.Count; ++i)
		{
			retVal += GetHealth(i);
		}
		return retVal;
	}
	
	public int GetHealth(int inDeckIndex)
	{
		// Accepts indices 0 to 4, one more than GetAttack(int). The index must also be below
		// monsterIDs.Count for the list access to succeed.
		if (inDeckIndex < 0 || inDeckIndex > 4) return 0; // overflow monsters

		return GetHealthFromMonsterUID(monsterDeck.monsterIDs[inDeckIndex]);
	}
	
	public int GetHealthFromMonsterUID(string monsterUID)
	{
		var md = GetMonsterDataForUID(monsterUID);
		// Requests health with the awakened bonus, matching the attack path.
		return md.GetHealth(withAwakenedBonus: true);
	}
	
	public bool IsMonsterInAnyDeck(string monsterUID)
	{
		// Checks every deck, not only the selected one.
		foreach (Deck deck in monsterDeckList)
		{
			var monsterIDs = deck.monsterIDs;

			// Find returns null when there is no match, and a null or empty result counts as "not
			// in a deck", so an empty monsterUID always gives false.
			if(!string.IsNullOrEmpty(monsterIDs.Find(text => text == monsterUID))) return true;
		}
		
		return false;
	}
	
	public string GetLuaValueForKey(string inLuaKey)
	{
		// The dictionary indexer throws KeyNotFoundException for a key that was never set.
		return (mLuaKeyTable[inLuaKey]);
	}
	
	public void SetLuaValueForKey(string inLuaKey, string inLuaValue)
	{
		mLuaKeyTable[inLuaKey] = inLuaValue;
	}
	
	#region Profile Public Interface
	
	// Profile Data
	public ProfileVersioning profileVersion { 
		get {
			return mProfileVersioning; 
		} 
		set {
			mProfileVersioning = value;
		} 
	}
	
	public string profileID { 
		get {
			return mProfileID; 
		} 
		set {
			mProfileID = value;
		} 
	}
	
	public int invitationCode { 
		get {
			return mInvitationCode; 
		} 
		set {
			mInvitationCode = value;
		} 
	}
	
	public string name { 
		get {
			return mName; 
		} 
		set {
			mName = value;
		} 
	}
	
	public string bio { 
		get {
			return mBio;
		} 
		set {
			mBio = value;
		} 
	}
	
	public string icon { 
		get {
			return mIcon;
		} 
		set {
			mIcon = value;
		} 
	}
	
	public int money { 
		get {
			return mMoney; 
		} 
		set {
			mMoney = value;
		} 
	}
	
	public int premiumCurrency { 
		get {
			return mPremiumCurrency; 
		} 
		set {
			mPremiumCurrency = value;
		} 
	}
	
	public int purchasedPremiumCurrency { 
		get {
			return mPurchasedremiumCurrency; 
		} 
		set {
			mPurchasedremiumCurrency = value;
		} 
	}
	
	public int rank {
		get {
			return mRank;
		}
		set {
			mRank = value;
		}
	}
	
	public int group {
		get {
			return mGroup;
		}
		set {
			mGroup = value;
		}
	}
	
	public int experience {
		get {
			return mExperience;
		}
		set {
			mExperience = value;
		}
	}
	
	public DateTime staminaStart {
		get {
			return mStaminaStart;
		}
	}
	
	public int stamina {
		get {
			return mStamina;
		}
		set {
			mStamina = value;
			
			// Clamps only from above: with a maximum of 30, setting 35 stores 30. Negative values
			// pass through.
			if (mStamina > mMaxStamina)
			{
				mStamina = mMaxStamina;
			}
		}
	}
	
	public int maxStamina {
		get {
			return mMaxStamina;
		}
		set {
			// Changing the maximum does not re-clamp the current stamina.
			mMaxStamina = value;
		}
	}

    // In unix timestamp format
    public int staminaWaitTime
	{
		get
		{
			return mStaminaWaitTime;
		}
		set
		{
			mStaminaWaitTime = value;
		}
	}

	public DateTime battleStart
	{
		get
		{
			return mBattleStart;
		}
	}

	public int battlePoints {
		get {
			return mBattlePoints;
		}
		set {
			mBattlePoints = value;
		}
	}
	
	public int maxBattlePoints {
		get {
			return mMaxBattlePoints;
		}
		set {
			mMaxBattlePoints = value;
		}
	}
	
	public int friendPoints {
		get {
			return mFriendPoints;
		}
	}
	
	public int monsterBoxCapacity {
		get {
			return mMonsterBoxCapacity;
		}
		set {
			mMonsterBoxCapacity = value;
		}
	}
	
	public int materialBoxCapacity {
		get {
			return mMaterialBoxCapacity;
		}
		set {
			mMaterialBoxCapacity = value;
		}
	}
	
	public int friendCapacity {
		get {
			return mFriendCapacity;
		}
		set {
			mFriendCapacity = value;
		}
	}
	
	public int teamCost {
		get {
			return mTeamCost;
		}
	}
	
	public int monsterDeckCount {
		get {
			return mDeckCount;
		}
	}
	
	public int monsterDeckIndex {
		get {
			return mSelectedMonsterDeckIndex;
		}
		set {
			mSelectedMonsterDeckIndex = value;
		}
	}
	
	public List<Deck> monsterDeckList {
		get {
			return mMonsterDeckList;
		}
		set {
			mMonsterDeckList = value;
		}
	}
	
	public Deck monsterDeck
	{
		get
		{
			// Returns null, rather than throwing, when the selected index is outside the list.
			if (mSelectedMonsterDeckIndex >= 0 && mSelectedMonsterDeckIndex < mMonsterDeckList.Count)
			{
				return mMonsterDeckList[mSelectedMonsterDeckIndex];
			}
			return null;
		}
		set
		{
			// An out-of-range index makes the setter do nothing.
			if (mSelectedMonsterDeckIndex >= 0 && mSelectedMonsterDeckIndex < mMonsterDeckList.Count)
			{
				mMonsterDeckList[mSelectedMonsterDeckIndex] = value;
			}
		}
	}

	public void SetAllMonsterDecks(List<string> monsterIDs)
	{
		// Writes the same ID list into every deck, looking each one up by its number.
		foreach (Deck deck in mMonsterDeckList)
		{
			SetMonsterDeckForIndex(monsterIDs, deck.number);
		}
	}
	
	public void SetMonsterDeckForIndex(List<string> monsterIDs, int number)
	{
		// Decks are found by team number, not by list position. When no deck has that number, the
		// method throws.
		int index = mMonsterDeckList.FindIndex(deck => deck.number == number);
		if (index < 0)
			throw new IndexOutOfRangeException("Invalid index for monster deck");
		// Copies only as many IDs as the deck already has: with four slots and five IDs passed,
		// the fifth is ignored. Passing fewer IDs than slots throws.
		for (int i = 0; i < mMonsterDeckList[index].monsterIDs.Count; i++)
		{
			mMonsterDeckList[index].monsterIDs[i] = monsterIDs[i];
		}
	}
	
	public List<MonsterData> monsterBox {
		get {
			return mMonsterBox;
		}
		set {
			mMonsterBox = value;
		}
	}
	
	public List<MaterialData> materials {
		get {
			return mMaterials;
		}
		set {
			mMaterials = value;
		}
	}

	public Bot chosenBot {
		get {
			return _chosenBot;
		}
		set {
			_chosenBot = value;
		}
	}

	public bool skillBoosted {
		get {
			return _skillBoosted;
		}
		set {
			_skillBoosted = value;
		}
	}

	public List<ItemJSON> itemBox {
		get {
			return mItemBox;
		}
		set {
			mItemBox = value;
		}
	}
	
	public List<InventoryJSON> inventories {
		get {
			return mInventories;
		}
		set {
			mInventories = value;
		}
	}
	
	public string selectedDungeonID {
		get {
			return mSelectedDungeonID;
		}
		set {
			mSelectedDungeonID = value;
		}
	}

	public int totalLoginCount{
		get {
			return _totalLoginCount; 
		}
		set {
			_totalLoginCount = value;
		}
	}
	
	public int continuousLoginCount {
		get {
			return _continuousLoginCount;
		}
		set {
			_continuousLoginCount = value;
		}
	}
	
	public PvpJSON pvp
	{
		get {
			return _pvp;
		}
		set {
			_pvp = value;
		}
	}
	
	public Dictionary<string,bool> unlockedContinents
	{
		get {
			return _unlockedContinents;
		}
		set {
			_unlockedContinents = value;
		}
	}

	public Dictionary<string,bool> unlockedSpots
	{
		get {
			return _unlockedSpots;
		}
		set {
			_unlockedSpots = value;
		}
	}

	// JSON CONTAINER API
	public Dictionary<string, LibraryMonsterJSONContainer> monsterEncyclopedia {
		get {
			return _monsterEncyclopedia;
		}
		set {
			_monsterEncyclopedia = value;
		}
	}
	public Dictionary<string, LibraryMaterialJSONContainer> materialEncyclopedia {
		get {
			return _materialEncyclopedia;
		}
		set {
			_materialEncyclopedia = value;
		}
	}
	public UserSetting userSettings {
		get {
			return _userSettings;
		}
		set {
			_userSettings = value;
		}
	}

	public string lastClearedRegionID {
		get {
			return _lastClearedRegionID;
		}
		set {
			_lastClearedRegionID = value;
		}
	}

	public TraversalEventRewardJSON[] lastTraversalEventRewards {
		get {
			return _lastTraversalEventRewards;
		}
		set {
			_lastTraversalEventRewards = value;
		}
	}

	public int latestChapterUnlocked
	{
		get {
			return _latestChapterUnlocked;
		}
		set {
			_latestChapterUnlocked = value;
		}
	}

	public BingoCardData activeBingoCardData {
		get {
			// Stored in the BingoManager singleton, not in Profile.
			return BingoManager.GetInstance().activeCardData;
		}
		set {
			// A null assignment is ignored, so this property cannot clear the active card.
			if (value != null) {
				BingoManager.GetInstance().activeCardData = value;
			}
		}
	}

	public bool ignoresEncyclopediaStatus {
		get {
			return _ignoresEncyclopediaStatus;
		}
		set {
			_ignoresEncyclopediaStatus = value;
		}
	}

	public Dictionary<string, bool> favoriteMonsters
	{
		get {
			// Builds a new dictionary on each read, so edits to the returned map are not saved.
			// Duplicate entries in the array collapse into one key, and every value is true.
			Dictionary<string, bool> keyValueMap = new Dictionary<string, bool>();
			foreach (string key in preferences.favoriteMonsters) {
				if (!keyValueMap.ContainsKey(key)) {
					keyValueMap.Add(key, true);
				} else {
					keyValueMap[key] = true;
				}
			}
			return keyValueMap;
		}
		set {
			// Replaces all favorites: only keys whose value is true are added back.
			ClearFavoriteMonsters();
			foreach (string key in value.Keys) {
				if (value[key]) AddFavoriteMonster(key);
			}
		}
	}

	public MonsterSortOrder monsterSortOrder {
		get {
			return (MonsterSortOrder)preferences.monsterSortOrder;
		}
		set {
			preferences.monsterSortOrder = (int)value;
		}
	}
	public MaterialSortOrder materialSortOrder {
		get {
			return (MaterialSortOrder)preferences.materialSortOrder;
		}
		set {
			preferences.materialSortOrder = (int)value;
		}
	}

	public MonsterSortOrder encyclopediaMonsterSortOrder {
		get {
			return (MonsterSortOrder)preferences.encyclopediaMonsterSortOrder;
		}
		set {
			preferences.encyclopediaMonsterSortOrder = (int)value;
		}
	}

	public uint monsterFilterBitMask {
		get {
			// Stored as an int in preferences. In the default unchecked context the cast keeps all
			// 32 bits, so a mask with the top bit set is stored as a negative int and read back
			// unchanged.
			return (uint)preferences.monsterFilterBitMask;
		}
		set {
			preferences.monsterFilterBitMask = (int)value;
		}
	}

	public uint materialFilterBitMask {
		get {
			return (uint)preferences.materialFilterBitMask;
		}
		set {
			preferences.materialFilterBitMask = (int)value;
		}
	}

	public string chosenMonsterID {
		get {
			return preferences.chosenMonsterID;
		}
		set {
			preferences.chosenMonsterID = value;
		}
	}

	/// <summary>
	/// A UID of the form PL plus four digits, such as PL0012, is used directly as the master ID and
	/// stamped with the current local time. Any other UID is looked up in ProfileManager's current
	/// profile for its master ID and received time.
	/// </summary>
	public void UpdateMonsterEncyclopedia(string monsterUID)
	{
		LibraryMonsterJSONContainer newMonster = new LibraryMonsterJSONContainer();
		if (Regex.IsMatch(monsterUID, "^PL\\d{4}$"))
		{
			newMonster.master_id = monsterUID;
			newMonster.created_at = System.DateTime.Now.ToString();
		}
		else
		{
			MonsterData monster = ProfileManager.GetInstance().currentProfile.GetMonsterDataForUID(monsterUID);
			newMonster.master_id = monster.mID;
			newMonster.created_at = monster.mTimeReceived.ToString();
		}

		UpdateMonsterEncyclopedia(newMonster.master_id, newMonster);
	}

	public void UpdateMonsterEncyclopedia(string monsterID, LibraryMonsterJSONContainer libraryMonster)
	{
		// Empty IDs and null entries are ignored.
		if (string.IsNullOrEmpty(monsterID) || libraryMonster == null) return;

		// When ignoresEncyclopediaStatus is set, this check is always true, so a new ID is stored
		// through the indexer and is not marked as first received.
		if (!IsMonsterInEncyclopedia(monsterID))
		{
			monsterEncyclopedia.Add(monsterID, libraryMonster);
			AddFirstReceivedMonster(monsterID);
		}
		else
		{
			monsterEncyclopedia[monsterID] = libraryMonster;
		}
	}

	/// <summary>
	/// Same as the monster path, but for UIDs of the form MT plus four digits.
	/// </summary>
	public void UpdateMaterialEncyclopedia(string materialUID) {
		LibraryMaterialJSONContainer newMaterial = new LibraryMaterialJSONContainer();
		if (Regex.IsMatch(materialUID, "^MT\\d{4}$")) {
			newMaterial.master_id = materialUID;
			newMaterial.created_at = System.DateTime.Now.ToString();
		} else {
			MaterialData material = ProfileManager.GetInstance().currentProfile.GetMaterialDataForUID(materialUID);
			newMaterial.master_id = material.mID;
			newMaterial.created_at = material.mTimeReceived.ToString();
		}
		UpdateMaterialEncyclopedia(newMaterial.master_id, newMaterial);
	}

	/// <summary>
	/// Has no empty-ID guard, so materialID must be non-null. When ignoresEncyclopediaStatus is
	/// set, new IDs are stored without being marked as first received.
	/// </summary>
	public void UpdateMaterialEncyclopedia(string materialID, LibraryMaterialJSONContainer libraryMaterial)
	{
		if (!IsMaterialInEncyclopedia(materialID)) {
			materialEncyclopedia.Add(materialID, libraryMaterial);
			AddFirstReceivedMaterial(materialID);
		}
		else {
			materialEncyclopedia[materialID] = libraryMaterial;
		}
	}

	public void UpdateReceivedMonstersAndMaterials(ContentJSON content)
	{
		// content.monsters and content.materials must be non-null for the loops below.
		if (content == null) return;

		// Each ID is recorded in the encyclopedia first, then flagged as new received.
		foreach (string monsterID in content.monsters)
		{
			UpdateMonsterEncyclopedia(monsterID);
			AddNewReceivedMonster(monsterID);
		}

		foreach (string materialID in content.materials)
		{
			UpdateMaterialEncyclopedia(materialID);
			AddNewReceivedMaterial(materialID);
		}
	}

	public void UpdateReceivedMonstersAndMaterials(ContentJSON[] contents)
	{
		if (contents == null) return;

		foreach (ContentJSON content in contents)
		{
			UpdateReceivedMonstersAndMaterials(content);
		}
	}

	public bool IsMonsterInEncyclopedia(string monsterID)
	{
		// ignoresEncyclopediaStatus makes every ID, even an empty one, count as present.
		return ignoresEncyclopediaStatus || (!string.IsNullOrEmpty(monsterID) && monsterEncyclopedia.ContainsKey(monsterID));
	}

	public bool IsMaterialInEncyclopedia(string materialID)
	{
		return ignoresEncyclopediaStatus || (!string.IsNullOrEmpty(materialID) && materialEncyclopedia.ContainsKey(materialID));
	}

	public void ClearFavoriteMonsters()
	{
		// Replaced with an empty array rather than null, because the Array.Exists calls below need
		// a non-null array.
		preferences.favoriteMonsters = new string[0];
	}

	public void AddFavoriteMonster(string monsterUID)
	{
		// Prevents duplicates; the array is rebuilt through a list because arrays cannot grow.
		if (!Array.Exists(preferences.favoriteMonsters, item => item == monsterUID))
		{
			List<string> favoriteMonsters = new List<string>(preferences.favoriteMonsters);
			favoriteMonsters.Add(monsterUID);
			preferences.favoriteMonsters = favoriteMonsters.ToArray();
		}
	}

	public void RemoveFavoriteMonster(string monsterUID)
	{
		if (Array.Exists(preferences.favoriteMonsters, item => item == monsterUID))
		{
			List<string> favoriteMonsters = new List<string>(preferences.favoriteMonsters);
			// List.Remove drops only the first match, which is enough because AddFavoriteMonster
			// never adds a duplicate.
			favoriteMonsters.Remove(monsterUID);
			preferences.favoriteMonsters = favoriteMonsters.ToArray();
		}
	}
	
	public bool IsFavoriteMonster(string monsterUID)
	{
		return Array.Exists(preferences.favoriteMonsters, item => item == monsterUID);
	}

	private Dictionary<string, bool> newReceivedMonsters
	{
		get {
			// Built once from preferences. If preferences.newReceivedMonsters is later replaced
			// directly, the cache does not refresh, so changes should go through the methods
			// below.
			if (_newReceivedMonsters == null) {
				_newReceivedMonsters = new Dictionary<string, bool>();
				foreach (string key in preferences.newReceivedMonsters) {
					if (!_newReceivedMonsters.ContainsKey(key)) {
						_newReceivedMonsters.Add(key, true);
					}
				}
			}
			return _newReceivedMonsters;	
		}
	}

	public void ClearNewReceivedMonsters()
	{
		// Both the array and the cache are cleared so they stay in step.
		preferences.newReceivedMonsters = new string[0];
		newReceivedMonsters.Clear();
	}

	public void AddNewReceivedMonster(string monsterUID)
	{
		// The cache is checked first. The local list shadows the property, so the cache is reached
		// through this.
		if (!newReceivedMonsters.ContainsKey(monsterUID))
		{
			List<string> newReceivedMonsters = new List<string>(preferences.newReceivedMonsters);
			newReceivedMonsters.Add(monsterUID);
			preferences.newReceivedMonsters = newReceivedMonsters.ToArray();
			this.newReceivedMonsters.Add(monsterUID, true);
		}
	}

	public void RemoveNewReceivedMonster(string monsterUID)
	{
		// The array and the cache are updated together, as in AddNewReceivedMonster.
		if (newReceivedMonsters.ContainsKey(monsterUID))
		{
			List<string> newReceivedMonsters = new List<string>(preferences.newReceivedMonsters);
			newReceivedMonsters.Remove(monsterUID);
			preferences.newReceivedMonsters = newReceivedMonsters.ToArray();
			this.newReceivedMonsters.Remove(monsterUID);
		}
	}
	
	public bool IsMonsterNew(string monsterUID)
	{
		return newReceivedMonsters.ContainsKey(monsterUID);
	}

	private Dictionary<string, bool> newReceivedMaterials
	{
		get {
			// Same lazy cache as newReceivedMonsters, for materials; it is not refreshed if the
			// preferences array is replaced directly.
			if (_newReceivedMaterials == null) {
				_newReceivedMaterials = new Dictionary<string, bool>();
				foreach (string key in preferences.newReceivedMaterials) {
					if (!_newReceivedMaterials.ContainsKey(key)) {
						_newReceivedMaterials.Add(key, true);
					}
				}
			}
			return _newReceivedMaterials;	
		}
	}
	
	public void ClearNewReceivedMaterials()
	{
		preferences.newReceivedMaterials = new string[0];
		newReceivedMaterials.Clear();
	}

	public void AddNewReceivedMaterial(string materialUID)
	{
		// Keeps the preferences array and the cache in step; this refers to the cached property.
		if (!newReceivedMaterials.ContainsKey(materialUID))
		{
			List<string> newReceivedMaterials = new List<string>(preferences.newReceivedMaterials);
			newReceivedMaterials.Add(materialUID);
			preferences.newReceivedMaterials = newReceivedMaterials.ToArray();
			this.newReceivedMaterials.Add(materialUID, true);
		}
	}
	
	public void RemoveNewReceivedMaterial(string materialUID)
	{
		if (newReceivedMaterials.ContainsKey(materialUID))
		{
			List<string> newReceivedMaterials = new List<string>(preferences.newReceivedMaterials);
			newReceivedMaterials.Remove(materialUID);
			preferences.newReceivedMaterials = newReceivedMaterials.ToArray();
			this.newReceivedMaterials.Remove(materialUID);
		}
	}
	
	public bool IsMaterialNew(string materialUID)
	{
		return newReceivedMaterials.ContainsKey(materialUID);
	}

	private Dictionary<string, bool> firstReceivedMonsters
	{
		get {
			// Created empty on first use; AddFirstReceivedMonster fills it when the encyclopedia
			// gains a monster.
			if (_firstReceivedMonsters == null) {
				_firstReceivedMonsters = new Dictionary<string, bool>();
			}
			return _firstReceivedMonsters;
		}
	}

	public void ClearFirstReceivedMonsters()
	{
		firstReceivedMonsters.Clear();
	}

	public void AddFirstReceivedMonster(string monsterID)
	{
		if (!firstReceivedMonsters.ContainsKey(monsterID)) {
			firstReceivedMonsters.Add(monsterID, true);
		}
	}
	
	public void RemoveFirstReceivedMonster(string monsterID)
	{
		if (firstReceivedMonsters.ContainsKey(monsterID)) {
			firstReceivedMonsters.Remove(monsterID);
		}
	}
	
	public bool IsMonsterFirstReceived(string monsterID)
	{
		return firstReceivedMonsters.ContainsKey(monsterID);
	}

	private Dictionary<string, bool> firstReceivedMaterials
	{
		get {
			// Same in-memory set as firstReceivedMonsters, filled when the encyclopedia gains a
			// material.
			if (_firstReceivedMaterials == null) {
				_firstReceivedMaterials = new Dictionary<string, bool>();
			}
			return _firstReceivedMaterials;
		}
	}

	public void ClearFirstReceivedMaterials()
	{
		firstReceivedMaterials.Clear();
	}
	
	public void AddFirstReceivedMaterial(string materialID)
	{
		if (!firstReceivedMaterials.ContainsKey(materialID)) {
			firstReceivedMaterials.Add(materialID, true);
		}
	}
	
	public void RemoveFirstReceivedMaterial(string materialID)
	{
		if (firstReceivedMaterials.ContainsKey(materialID)) {
			firstReceivedMaterials.Remove(materialID);
		}
	}
	
	public bool IsMaterialFirstReceived(string materialID)
	{
		return firstReceivedMaterials.ContainsKey(materialID);
	}

	public void ApplyBGMVolume()
	{
		// Does nothing unless both AudioManager and userSettings exist.
		if (AudioManager.GetInstance() != null && userSettings != null) {
			// The float cast avoids integer division: if maxVolume were 10, a volumeBGM of 5 gives
			// 0.5, where integer division would give 0.
			AudioManager.GetInstance().SetMasterBGMVolume((float)userSettings.volumeBGM / ProfileManager.maxVolume);
		}
	}

	public void ApplySEVolume()
	{
		if (AudioManager.GetInstance() != null && userSettings != null) {
			// Scaled into the same range as the BGM volume.
			AudioManager.GetInstance().SetMasterSEVolume((float)userSettings.volumeSE / ProfileManager.maxVolume);
		}
	}

	public int GetInventoryCount(string inventoryID)
	{
		// Uses the first entry whose master_id matches; returns 0 when there is none.
		InventoryJSON item = inventories.Find(inventory => inventory.master_id == inventoryID );
		return item != null ? item.count : 0;
	}

	public int GetTotalSellPoint()
	{
		// ApplicationManager supplies the inventory ID that holds sell points; its count is the
		// total.
		string points = ApplicationManager.GetInstance().GetMonsterSellPointInventoryID();
		return GetInventoryCount(points);
	}

	public int GetSkillBoosterCount()
	{
		string boosters = ApplicationManager.GetInstance().GetSkillBoosterInventoryID();
		return GetInventoryCount(boosters);
	}

	public bool ignoresAttendability {
		get {
			return _ignoresAttendability;
		}
		set {
			_ignoresAttendability = value;
		}
	}

	#endregion
}
