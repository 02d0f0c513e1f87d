/*
 * Exposes game state and game actions to Lua scripts through a manager derived from
 * QUABERENLuaManager, and lets C# code read tables, functions and flags back out of the Lua
 * context. GetInstance creates the shared instance on first use and initializes the Lua context;
 * if the script's VERSION is older than the app requires, it blocks play with an alert that clears
 * caches and returns to the title scene. RegisterFunctions binds public methods by name so scripts
 * can call them. Most of those methods read or write Labyrinth, Player, ProfileManager or UI
 * singletons. Many also look at the first actor in the labyrinth's actor queue. Lua flags live in
 * a "Flag" table, and SaveLuaFlag persists them to PlayerPrefs as one serialized string.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using FiveRocksUnity;
using LuaInterface;

/// <summary>
/// The single shared instance lives in the base class's static instance field, which both
/// GetInstance and GetRandomTips fill in.
/// </summary>
public class PLLuaManager : QUABERENLuaManager {
	/// <summary>
	/// Public so the static accessors can build the instance; it adds no state of its own beyond
	/// the base constructor.
	/// </summary>
	public PLLuaManager()
		: base() {
	}
	/// <summary>
	/// This hides the base GetInstance with new, so the version check below runs only when the call
	/// goes through PLLuaManager, not through a QUABERENLuaManager reference.
	/// </summary>
	public new static PLLuaManager GetInstance() {
		// Lazily creates the shared instance; later calls reuse it.
		if (QUABERENLuaManager.instance == null) {
			QUABERENLuaManager.instance = new PLLuaManager();
		}

		// Initialization and the version check happen together, so the check runs only on calls
		// that find the context uninitialized.
		if (!QUABERENLuaManager.IsInitialized()) {
			QUABERENLuaManager.instance.InitLuaContext();
			// A negative comparison means the script's VERSION is older than
			// AppInfo.requiredLuaVersion; the empty string is the fallback when the script defines
			// no VERSION.
			if (Utility.CompareVersions(QUABERENLuaManager.instance.GetStringValue("VERSION", string.Empty), AppInfo.requiredLuaVersion) < 0) {
				QUABERENAlertView.Show("更新データがあります", "引き続きトキラビをお楽しみいただくためには\n更新データのダウンロードが必要です。", "タイトルに戻る", delegate {
					if (AudioManager.GetInstance() != null) {
						AudioManager.GetInstance().PlaySE("MenuConfirm");
					}
					// The button's handler clears the asset cache and resets the init state before
					// loading the title scene, so the next GetInstance call initializes the
					// context again from scratch.
					AssetManager.ClearCache();
					QUABERENLuaManager.instance.ResetInit();
					Application.LoadLevel("TitleScreen");
				});
			}
		}

		// The as-cast yields null if the shared instance was created as some other
		// QUABERENLuaManager type.
		return QUABERENLuaManager.instance as PLLuaManager;
	}

	private static Action bra;

	#region LuaValue

	/// <summary>
	/// PlayerPrefs key under which SaveLuaFlag stores the serialized Lua flag string.
	/// </summary>
	private static string kLuaSaveData = "advertizemental";

	/// <summary>
	/// Returns the keys of a Lua table's function-valued members, or an empty list when there is no
	/// Lua context or no table at inFullPath.
	/// </summary>
	public List<string> LoadFunctionList(string inFullPath) {
		if (mLuaContext == null) {
			return new List<string>();
		}
		LuaTable table = mLuaContext.GetTable(inFullPath);
		List<string> functionList = new List<string>();
		if (table == null) {
			return functionList;
		}
		foreach (DictionaryEntry entry in table) {
			string valueType = entry.Value.ToString();
			// Entries are kept when their value's ToString() is "function", which is how function
			// members are told apart from other values.
			if (valueType == "function") {
				functionList.Add((string)entry.Key);
			}
		}
		return functionList;
	}

	/// <summary>
	/// These list loaders each pass a fixed root table path to LoadTableList, so each returns only
	/// the sub-tables directly under that root, keyed by name.
	/// </summary>
	public Dictionary<string, LuaTable> LoadLevelList() {
		return LoadTableList("App.Levels");
	}

	public Dictionary<string, LuaTable> LoadEnemySkillList() {
		return LoadTableList("EnemySkills");
	}

	public Dictionary<string, LuaTable> LoadActiveSkillList() {
		return LoadTableList("ActiveSkills");
	}

	public Dictionary<string, LuaTable> LoadPassiveSkillList() {
		return LoadTableList("PassiveSkills");
	}

	public Dictionary<string, LuaTable> LoadItemList() {
		return LoadTableList("Items");
	}

	/// <summary>
	/// The dotted key is resolved through nested tables in the Lua context, so "ActiveSkills.Fire"
	/// checks the Fire field of the ActiveSkills table; any non-nil value counts as existing.
	/// </summary>
	public bool ExistsActiveSkill(string inSkill) {
		return mLuaContext["ActiveSkills." + inSkill] != null;
	}

	public bool ExistsEnemySkill(string inSkill) {
		return mLuaContext["EnemySkills." + inSkill] != null;
	}

	public bool ExistsPassiveSkill(string inSkill) {
		return mLuaContext["PassiveSkills." + inSkill] != null;
	}

	public bool ExistsItem(string inItem) {
		return mLuaContext["Items." + inItem] != null;
	}

	/// <summary>
	/// Builds a name-to-table map of the direct members of the table at inFullPath whose value is
	/// itself a Lua table, and logs each entry it sees.
	/// </summary>
	public Dictionary<string, LuaTable> LoadTableList(string inFullPath) {
		Dictionary<string, LuaTable> tableList = new Dictionary<string, LuaTable>();
		Debug.Log(inFullPath);
		LuaTable table = mLuaContext.GetTable(inFullPath);
		foreach (DictionaryEntry entry in table) {
			Debug.Log(entry.Key + " " + entry.Value);
			// Only table-valued entries are added; functions, strings and numbers under the same
			// root are skipped.
			if (entry.Value.ToString() == "table") {
				tableList.Add((string)entry.Key, (LuaTable)entry.Value);
			}
		}
		return tableList;
	}

	/// <summary>
	/// These per-ID function-list helpers build the dotted path to one entry and copy
	/// LoadFunctionList's result into a new list.
	/// </summary>
	public List<string> LoadLevelFunctionList(string inLevel) {
		List<string> functionList = new List<string>();
		functionList.AddRange(LoadFunctionList("App.Levels." + inLevel));
		return functionList;
	}

	public List<string> LoadEnemySkillFunctionList(string inSkill) {
		List<string> functionList = new List<string>();
		functionList.AddRange(LoadFunctionList("EnemySkills." + inSkill));
		return functionList;
	}

	public List<string> LoadActiveSkillFunctionList(string inSkill) {
		List<string> functionList = new List<string>();
		functionList.AddRange(LoadFunctionList("ActiveSkills." + inSkill));
		return functionList;
	}

	public List<string> LoadPassiveSkillFunctionList(string inSkill) {
		List<string> functionList = new List<string>();
		functionList.AddRange(LoadFunctionList("PassiveSkills." + inSkill));
		return functionList;
	}

	public List<string> LoadItemFunctionList(string inItem) {
		List<string> functionList = new List<string>();
		functionList.AddRange(LoadFunctionList("Items." + inItem));
		return functionList;
	}

	/// <summary>
	/// Runs an active skill's Lua function asynchronously through a new GambitPlayer object and
	/// returns false without side effects when the skill has no function named inFunc.
	/// </summary>
	public bool CallActiveSkill(string inSkillID, string inFunc) {
		if (!LoadFunctionList("ActiveSkills." + inSkillID).Contains(inFunc)) {
			return false;
		}
		string luaFunction = "ActiveSkills." + inSkillID + "." + inFunc;
		// A fresh GameObject is created on each call, so every skill use gets its own GambitPlayer
		// running the sequence.
		GameObject gambitObj = new GameObject("gambitPlayer");
		GambitPlayer gambitPlayer = gambitObj.AddComponent<GambitPlayer>();
		gambitPlayer.InitCommandWithLua(luaFunction, inSkillID, null);
		gambitPlayer.StartGambitSequence();
		// After the sequence starts, the player is put into selecting mode and the last-selected,
		// skill-used and skill-ready monster state is reset, so a following selection starts from
		// index 0 with no pending skill monster.
		Player.GetInstance().selecting = true;
		Player.GetInstance().mLastSelectedMonsterIndex = 0;
		Player.GetInstance().mSkillUsedMonsterIndex = 0;
		Player.GetInstance().mSkillReadyMonster = null;
		return true;
	}

	/// <summary>
	/// Same flow as CallActiveSkill for items, but only the selecting flag is set; the monster
	/// index fields are left as they were.
	/// </summary>
	public bool CallItem(string inItemID, string inFunc) {
		if (!LoadFunctionList("Items." + inItemID).Contains(inFunc)) {
			return false;
		}
		string luaFunction = "Items." + inItemID + "." + inFunc;
		GameObject gambitObj = new GameObject("gambitPlayer");
		GambitPlayer gambitPlayer = gambitObj.AddComponent<GambitPlayer>();
		gambitPlayer.InitCommandWithLua(luaFunction, inItemID, null);
		gambitPlayer.StartGambitSequence();
		Player.GetInstance().selecting = true;
		return true;
	}

	/// <summary>
	/// Passive and enemy skills are run directly with CallFunction on the full dotted path, not
	/// through a GambitPlayer.
	/// </summary>
	public bool CallPassiveSkill(string inSkillID, string inFunc) {
		if (!LoadFunctionList("PassiveSkills." + inSkillID).Contains(inFunc)) {
			return false;
		}
		CallFunction("PassiveSkills." + inSkillID + "." + inFunc);
		return true;
	}

	public bool CallEnemySkill(string inSkillID, string inFunc) {
		if (!LoadFunctionList("EnemySkills." + inSkillID).Contains(inFunc)) {
			return false;
		}
		CallFunction("EnemySkills." + inSkillID + "." + inFunc);
		return true;
	}

	/// <summary>
	/// These forward named events to the Lua side via RaiseEvent and return its result.
	/// </summary>
	public bool ChangeLevel(string inLevel) {
		return RaiseEvent("OnEnterToLevel", new object[] { inLevel });
	}

	public bool ChangeLobby() {
		return RaiseEvent("OnEnterToLobby", new object[0]);
	}

	/// <summary>
	/// The floor number is appended to the event name, so floor 3 raises "OnFloorEnter3".
	/// </summary>
	public bool ChangeFloor(int inFloor) {
		return RaiseEvent("OnFloorEnter" + inFloor.ToString(), new object[0]);
	}

	/// <summary>
	/// Registered for Lua as "QueueDialogues"; it converts a Lua array of texts and hands them to
	/// DialogueManager with the flag argument fixed to true.
	/// </summary>
	public void QueueLuaDialogues(string inTexture = "", string inOrientation = "3", string inHeader = "", LuaTable inLuaTexts = null) {
		List<string> texts = new List<string>();
		// Lua arrays start at index 1 and the loop stops at the first nil, so {"a","b"} gives two
		// texts, and a nil hole at index 2 would leave only the first.
		for (int i = 1; inLuaTexts[i] != null; ++i) {
			texts.Add(QUABERENLuaManager.LuaToCSharpStringConverter(inLuaTexts[i].ToString()));
		}
		DialogueManager.GetInstance().QueueDialogues(inTexture, inOrientation, inHeader, true, texts);
	}

	public void QueueOtherLuaDialogues(string inLeftTexture = "", string inRightTexture = "", bool inbBGOn = true, string inHeader = "", LuaTable inLuaTexts = null, LuaTable inLuaChoices = null, string inLuaChoiceCallBack = "") {
		List<string> texts = new List<string>();
		for (int i = 1; inLuaTexts[i] != null; ++i) {
			texts.Add(QUABERENLuaManager.LuaToCSharpStringConverter(inLuaTexts[i].ToString()));
		}
	}

	/// <summary>
	/// Key/value storage for scripts goes to the current profile, not to the Lua context; values
	/// are strings both ways.
	/// </summary>
	public string GetLuaValueForKey(string inLuaKey) {
		return ProfileManager.GetInstance().currentProfile.GetLuaValueForKey(inLuaKey);
	}

	public void SetLuaValueForKey(string inLuaKey, string inLuaValue) {
		ProfileManager.GetInstance().currentProfile.SetLuaValueForKey(inLuaKey, inLuaValue);
	}

	public void SaveProfile() {
		ProfileManager.GetInstance().Save();
	}

	public void BeginScenario(bool isUnskippable = false) {
		DialogController.GetInstance().BeginScenario(isUnskippable);
	}

	public void EndScenario() {
		DialogController.GetInstance().EndScenario();
	}

	public void ContinueScenario() {
		DialogController.GetInstance().ContinueScenario();
	}

	/// <summary>
	/// Converts the 1-based Lua parameter array to a string array and queues it as a scenario step
	/// on the DialogController.
	/// </summary>
	public void AddScenario(string action, LuaTable inParams) {
		List<string> parameters = new List<string>();
		for (int i = 1; inParams[i] != null; ++i) {
			parameters.Add(QUABERENLuaManager.LuaToCSharpStringConverter(inParams[i].ToString()));
		}
		// This needs a scene object named "DialogController" carrying the DialogController
		// component, unlike BeginScenario and the others, which go through
		// DialogController.GetInstance().
		DialogController dialogController = GameObject.Find("DialogController").GetComponent<DialogController>();
		dialogController.AddLuaScenario(action, parameters.ToArray());
	}

	/// <summary>
	/// Same parameter conversion as AddScenario, but hands the step to RunLuaScenario instead of
	/// queueing it.
	/// </summary>
	public void RunScenario(string action, LuaTable inParams) {
		List<string> parameters = new List<string>();
		for (int i = 1; inParams[i] != null; ++i) {
			parameters.Add(QUABERENLuaManager.LuaToCSharpStringConverter(inParams[i].ToString()));
		}
		DialogController dialogController = GameObject.Find("DialogController").GetComponent<DialogController>();
		dialogController.RunLuaScenario(action, parameters.ToArray());
	}

	public void ExitScenario() {
		DialogController.GetInstance().ExitScenario();
	}

	/// <summary>
	/// The skill registration calls each forward straight to GambitManager; no registration state
	/// is kept in this class between them.
	/// </summary>
	public void StartRegisterSkill(string id) {
		GambitManager.GetInstance().StartRegister(id);
	}

	public void AddSkillSeed(string action, string inParams, string effectName) {
		GambitManager.GetInstance().AddLuaSkill(action, inParams, effectName);
	}

	public void RegisterSkill() {
		GambitManager.GetInstance().Register();
	}

	public void PrintLog(string log) {
		Debug.Log(log);
	}

	/// <summary>
	/// Does nothing when there is no current Labyrinth instance, so scripts can call it outside a
	/// labyrinth.
	/// </summary>
	public void SuppressLabyrinthClearDialog() {
		if (Labyrinth.GetInstance() != null) {
			Labyrinth.GetInstance().SuppressLabyrinthClearDialog();
		}
	}

	/// <summary>
	/// Receiving a present only happens when the lobby UI exists; the two extra arguments are
	/// always passed as null.
	/// </summary>
	public void ReceivePresent(string presentID) {
		if (LobbyUIController.GetInstance() != null) {
			LobbyUIController.GetInstance().ReceivePresent(presentID, null, null);
		}
	}

	/// <summary>
	/// Assigns the delegate as given, so passing null clears any earlier delegate; if the
	/// DialogController object or component is missing, nothing is changed.
	/// </summary>
	public void SetDidFinishDialogDelegate(Action didFinishDialogDelegate) {
		if (didFinishDialogDelegate != null) {
			Debug.Log("Setting Dialogue Delegate" + didFinishDialogDelegate.ToString());
		}
		GameObject dialogObj = GameObject.Find("DialogController");
		if (dialogObj != null) {
			DialogController dialogController = dialogObj.GetComponent<DialogController>();
			if (dialogController != null) {
				dialogController.didFinishDialogDelegate = didFinishDialogDelegate;
			}
		}
	}

	// SkillEditor
	public bool IsContactPlayer() {
		// Checks the first element of the labyrinth's actor queue; non-enemy actors and an empty
		// queue both yield false. The actor-query methods below use the same first-of-queue
		// pattern.
		if (Labyrinth.GetInstance().mActorQueue.Count > 0) {
			GameObject obj = Labyrinth.GetInstance().mActorQueue.ToArray()[0];
			if (obj.GetComponent<Enemy>() != null) {
				return obj.GetComponent<Enemy>().IsContactPlayer();
			}
		}
		return false;
	}

	/// <summary>
	/// True when at least one tile next to the current enemy actor is open, empty and free of the
	/// player, the enemy itself and player meat shields.
	/// </summary>
	public bool HasSurroundingOpenTile() {
		if (Labyrinth.GetInstance().mActorQueue.Count > 0) {
			GameObject obj = Labyrinth.GetInstance().mActorQueue.ToArray()[0];
			if (obj.GetComponent<Enemy>() != null) {
				Tile playerTile = Player.GetInstance().GetCurrentTile();
				Labyrinth labyrinth = Labyrinth.GetInstance();
				MonsterArchetype archetype = obj.GetComponent<Enemy>().GetArchetype();
				Tile enemyTile = obj.GetComponent<Enemy>().parentTile;
				List<GameObject> surroundingTiles = labyrinth.GetSurroundingTiles(enemyTile.row, enemyTile.col, false);
				// Any archetype wider or taller than 1 is treated as covering a 2x2 block from its
				// parent tile, so the neighbours of the cells to the row+1, col+1 and diagonal
				// sides are added too.
				if (archetype.mWidth > 1 || archetype.mHeight > 1) {
					List<GameObject> extraTiles = new List<GameObject>();
					extraTiles.AddRange(labyrinth.GetSurroundingTiles(enemyTile.row + 1, enemyTile.col, false));
					extraTiles.AddRange(labyrinth.GetSurroundingTiles(enemyTile.row, enemyTile.col + 1, false));
					extraTiles.AddRange(labyrinth.GetSurroundingTiles(enemyTile.row + 1, enemyTile.col + 1, false));
					// Duplicates are dropped, since neighbouring cells of a 2x2 footprint share
					// many surrounding tiles.
					for (int i = 0; i < extraTiles.Count; ++i) {
						if (!surroundingTiles.Contains(extraTiles[i])) {
							surroundingTiles.Add(extraTiles[i]);
						}
					}
				}
				List<Tile> openTiles = new List<Tile>();
				for (int i = 0; i < surroundingTiles.Count; ++i) {
					Tile tile = surroundingTiles[i].GetComponent<Tile>();
					// A tile whose referenceTile is the enemy's own tile belongs to the enemy's
					// larger footprint and is excluded like the parent tile itself.
					if (tile.open && tile.empty && tile != playerTile && tile != enemyTile && tile.referenceTile != enemyTile.gameObject && !Player.GetInstance().IsPlayerMeatShieldOnTile(tile)) {
						openTiles.Add(tile);
					}
				}
				return openTiles.Count > 0;
			}
		}
		return false;
	}

	/// <summary>
	/// Counts tile objects of type Enemy as returned by the labyrinth.
	/// </summary>
	public int VisibleMonsterCount() {
		return Labyrinth.GetInstance().GetTileObjectsOfType(TileObjectType.Enemy).Count;
	}

	/// <summary>
	/// Returns current health divided by maxHealth for the first enemy actor, so 30 of 120 gives
	/// 0.25; -1 signals no enemy at the front of the queue or a maxHealth of zero or below.
	/// </summary>
	public float GetMonsterHPRatio() {
		if (Labyrinth.GetInstance().mActorQueue.Count > 0) {
			GameObject obj = Labyrinth.GetInstance().mActorQueue.ToArray()[0];
			if (obj.GetComponent<Enemy>() != null && obj.GetComponent<Enemy>().maxHealth > 0) {
				return (float)obj.GetComponent<Enemy>().health / (float)obj.GetComponent<Enemy>().maxHealth;
			}
		}
		return -1f;
	}

	/// <summary>
	/// Returns the enemy's mElement as text, or "none" when the front actor is not an enemy or the
	/// queue is empty.
	/// </summary>
	public string GetActorElement() {
		string element = "none";
		if (Labyrinth.GetInstance().mActorQueue.Count > 0) {
			GameObject obj = Labyrinth.GetInstance().mActorQueue.ToArray()[0];
			if (obj.GetComponent<Enemy>() != null) {
				Enemy enemy = obj.GetComponent<Enemy>();
				element = enemy.mElement.ToString();
			}
		}
		return element;
	}

	/// <summary>
	/// Returns the enemy's maxHealth, not its current health, or 0 when there is no enemy at the
	/// front.
	/// </summary>
	public int GetActorHP() {
		if (Labyrinth.GetInstance().mActorQueue.Count > 0) {
			GameObject obj = Labyrinth.GetInstance().mActorQueue.ToArray()[0];
			if (obj.GetComponent<Enemy>() != null) {
				return obj.GetComponent<Enemy>().maxHealth;
			}
		}
		return 0;
	}

	/// <summary>
	/// Reads the damage value from the enemy's mEnemyData; 0 when there is no enemy at the front.
	/// </summary>
	public int GetActorATK() {
		if (Labyrinth.GetInstance().mActorQueue.Count > 0) {
			GameObject obj = Labyrinth.GetInstance().mActorQueue.ToArray()[0];
			if (obj.GetComponent<Enemy>() != null) {
				return obj.GetComponent<Enemy>().mEnemyData.damage;
			}
		}
		return 0;
	}

	/// <summary>
	/// Logs the monster ID as a warning before returning it; an empty string means no enemy at the
	/// front.
	/// </summary>
	public string GetActorID() {
		if (Labyrinth.GetInstance().mActorQueue.Count > 0) {
			GameObject obj = Labyrinth.GetInstance().mActorQueue.ToArray()[0];
			if (obj.GetComponent<Enemy>() != null) {
				Debug.LogWarning(obj.GetComponent<Enemy>().monsterID);
				return obj.GetComponent<Enemy>().monsterID;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Returns the confuseBoost of the first buff whose buffType is "GBBuffConfuse", and 1 when the
	/// front enemy has none or there is no enemy.
	/// </summary>
	public float GetActorConfuseBoost() {
		if (Labyrinth.GetInstance().mActorQueue.Count > 0) {
			GameObject obj = Labyrinth.GetInstance().mActorQueue.ToArray()[0];
			Enemy enemy = obj.GetComponent<Enemy>();
			if (enemy != null) {
				foreach (Buff buff in enemy.buffs) {
					if (buff.buffType == "GBBuffConfuse") {
						return buff.confuseBoost;
					}
				}
			}
		}
		return 1f;
	}

	/// <summary>
	/// A null meat shield list and an empty one both count as having none.
	/// </summary>
	public bool HasMeatShields() {
		Player player = Player.GetInstance();
		if (player.mMeatShields != null && player.mMeatShields.Count > 0) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Reports startingHealth as the player's maximum, while PlayerHealth reports the current
	/// health.
	/// </summary>
	public int GetPlayerMaxHealth() {
		return Player.GetInstance().startingHealth;
	}

	/// <summary>
	/// Returns the player's turnDamageResult.
	/// </summary>
	public int GetActorLastDamage() {
		Player player = Player.GetInstance();
		return player.turnDamageResult;
	}

	#endregion

	#region RegisterMethod

	/// <summary>
	/// Binds each listed public method under a Lua global name; the names match the C# methods
	/// except "QueueDialogues", which maps to QueueLuaDialogues.
	/// </summary>
	override protected void RegisterFunctions(Lua inLuaContext) {
		// GetMethod looks up by name on the runtime type, so renaming or overloading a bound
		// method changes what is found (null for a missing name, an ambiguity exception for
		// overloads).
		inLuaContext.RegisterFunction("QueueDialogues", this, GetType().GetMethod("QueueLuaDialogues"));
		inLuaContext.RegisterFunction("GetLuaValueForKey", this, GetType().GetMethod("GetLuaValueForKey"));
		inLuaContext.RegisterFunction("SetLuaValueForKey", this, GetType().GetMethod("SetLuaValueForKey"));
		inLuaContext.RegisterFunction("SaveProfile", this, GetType().GetMethod("SaveProfile"));
		inLuaContext.RegisterFunction("BeginScenario", this, GetType().GetMethod("BeginScenario"));
		inLuaContext.RegisterFunction("EndScenario", this, GetType().GetMethod("EndScenario"));
		inLuaContext.RegisterFunction("AddScenario", this, GetType().GetMethod("AddScenario"));
		inLuaContext.RegisterFunction("RunScenario", this, GetType().GetMethod("RunScenario"));
		inLuaContext.RegisterFunction("ContinueScenario", this, GetType().GetMethod("ContinueScenario"));
		inLuaContext.RegisterFunction("ExitScenario", this, GetType().GetMethod("ExitScenario"));
		inLuaContext.RegisterFunction("AddSkillSeed", this, GetType().GetMethod("AddSkillSeed"));
		inLuaContext.RegisterFunction("StartRegisterSkill", this, GetType().GetMethod("StartRegisterSkill"));
		inLuaContext.RegisterFunction("RegisterSkill", this, GetType().GetMethod("RegisterSkill"));
		inLuaContext.RegisterFunction("PrintLog", this, GetType().GetMethod("PrintLog"));
		inLuaContext.RegisterFunction("SuppressLabyrinthClearDialog", this, GetType().GetMethod("SuppressLabyrinthClearDialog"));
		inLuaContext.RegisterFunction("ReceivePresent", this, GetType().GetMethod("ReceivePresent"));
		inLuaContext.RegisterFunction("FindAvailableMonsterCard", this, GetType().GetMethod("FindAvailableMonsterCard"));

		// SkillEditor
		// Condition 1
		inLuaContext.RegisterFunction("IsContactPlayer", this, GetType().GetMethod("IsContactPlayer"));
		inLuaContext.RegisterFunction("HasSurroundingOpenTile", this, GetType().GetMethod("HasSurroundingOpenTile"));
		inLuaContext.RegisterFunction("VisibleMonsterCount", this, GetType().GetMethod("VisibleMonsterCount"));
		inLuaContext.RegisterFunction("GetMonsterHPRatio", this, GetType().GetMethod("GetMonsterHPRatio"));
		inLuaContext.RegisterFunction("GetActorElement", this, GetType().GetMethod("GetActorElement"));
		inLuaContext.RegisterFunction("GetActorHP", this, GetType().GetMethod("GetActorHP"));
		inLuaContext.RegisterFunction("GetActorATK", this, GetType().GetMethod("GetActorATK"));
		inLuaContext.RegisterFunction("GetActorID", this, GetType().GetMethod("GetActorID"));
		inLuaContext.RegisterFunction("GetActorConfuseBoost", this, GetType().GetMethod("GetActorConfuseBoost"));
		inLuaContext.RegisterFunction("GetPlayerMaxHealth", this, GetType().GetMethod("GetPlayerMaxHealth"));
		inLuaContext.RegisterFunction("GetActorLastDamage", this, GetType().GetMethod("GetActorLastDamage"));

		// Condition 2
		inLuaContext.RegisterFunction("DisableCombos", this, GetType().GetMethod("DisableCombos"));
		inLuaContext.RegisterFunction("EnableCombos", this, GetType().GetMethod("EnableCombos"));
		inLuaContext.RegisterFunction("DisableCriticals", this, GetType().GetMethod("DisableCriticals"));
		inLuaContext.RegisterFunction("EnableCriticals", this, GetType().GetMethod("EnableCriticals"));
		inLuaContext.RegisterFunction("DisableDeath", this, GetType().GetMethod("DisableDeath"));
		inLuaContext.RegisterFunction("EnableDeath", this, GetType().GetMethod("EnableDeath"));
		inLuaContext.RegisterFunction("PlayerHealth", this, GetType().GetMethod("PlayerHealth"));
		inLuaContext.RegisterFunction("HealPlayer", this, GetType().GetMethod("HealPlayer"));
		inLuaContext.RegisterFunction("HasMeatShields", this, GetType().GetMethod("HasMeatShields"));
		inLuaContext.RegisterFunction("GetPartnerElement", this, GetType().GetMethod("GetPartnerElement"));
		inLuaContext.RegisterFunction("ShowBossAnimation", this, GetType().GetMethod("ShowBossAnimation"));
		inLuaContext.RegisterFunction("DisableBossAnimation", this, GetType().GetMethod("DisableBossAnimation"));
		inLuaContext.RegisterFunction("EnableBossAnimation", this, GetType().GetMethod("EnableBossAnimation"));

		// SkillEditor
		// Condition 3
		inLuaContext.RegisterFunction("HasOpenTile", this, GetType().GetMethod("HasOpenTile"));
		inLuaContext.RegisterFunction("HasEnemiesUnderFog", this, GetType().GetMethod("HasEnemiesUnderFog"));
		inLuaContext.RegisterFunction("FindMonsterAttackIndicator", this, GetType().GetMethod("FindMonsterAttackIndicator"));
		inLuaContext.RegisterFunction("FindLastMonsterInAttackDeck", this, GetType().GetMethod("FindLastMonsterInAttackDeck"));
		inLuaContext.RegisterFunction("FindSkillCounter", this, GetType().GetMethod("FindSkillCounter"));
		inLuaContext.RegisterFunction("FindEnemyCounter", this, GetType().GetMethod("FindEnemyCounter"));
		inLuaContext.RegisterFunction("DelayOpenBoss", this, GetType().GetMethod("DelayOpenBoss"));
		inLuaContext.RegisterFunction("NoDelayOpenBoss", this, GetType().GetMethod("NoDelayOpenBoss"));
		inLuaContext.RegisterFunction("CurrentFriendPoints", this, GetType().GetMethod("CurrentFriendPoints"));
		inLuaContext.RegisterFunction("IsLastStage", this, GetType().GetMethod("IsLastStage"));
		inLuaContext.RegisterFunction("IsAbleToUseSomeMonsterSkill", this, GetType().GetMethod("IsAbleToUseSomeMonsterSkill"));
		inLuaContext.RegisterFunction("IsEditor", this, GetType().GetMethod("IsEditor"));
		inLuaContext.RegisterFunction("_IsAndroid", this, GetType().GetMethod("_IsAndroid"));
		inLuaContext.RegisterFunction("_IsRaid", this, GetType().GetMethod("_IsRaid"));
		inLuaContext.RegisterFunction("HasBuffWithID", this, GetType().GetMethod("HasBuffWithID"));
		inLuaContext.RegisterFunction("DoesActorHaveBuffWithID", this, GetType().GetMethod("DoesActorHaveBuffWithID"));
		inLuaContext.RegisterFunction("UpdateUI", this, GetType().GetMethod("UpdateUI"));
		inLuaContext.RegisterFunction("SystemTime", this, GetType().GetMethod("SystemTime"));
		inLuaContext.RegisterFunction("HideMenuButton", this, GetType().GetMethod("HideMenuButton"));
		inLuaContext.RegisterFunction("HasChosenMonster", this, GetType().GetMethod("HasChosenMonster"));
		inLuaContext.RegisterFunction("DisableSaveLoad", this, GetType().GetMethod("DisableSaveLoad"));
		inLuaContext.RegisterFunction("EnableSaveLoad", this, GetType().GetMethod("EnableSaveLoad"));
		inLuaContext.RegisterFunction("GetBundleVersion", this, GetType().GetMethod("GetBundleVersion"));
		inLuaContext.RegisterFunction("_FiveRockEvent", this, GetType().GetMethod("_FiveRockEvent"));
		inLuaContext.RegisterFunction("GetCurrentTraversalEventRoundCount", this, GetType().GetMethod("GetCurrentTraversalEventRoundCount"));
		inLuaContext.RegisterFunction("GetLabyrinthMissionValueFromGame", this, GetType().GetMethod("GetLabyrinthMissionValueFromGame"));
		inLuaContext.RegisterFunction("GetLabyrinthMissionParams", this, GetType().GetMethod("GetLabyrinthMissionParams"));
		inLuaContext.RegisterFunction("ProgressLabyrinthMission", this, GetType().GetMethod("ProgressLabyrinthMission"));
		inLuaContext.RegisterFunction("ProgressLabyrinthMissions", this, GetType().GetMethod("ProgressLabyrinthMissions"));
		inLuaContext.RegisterFunction("_EnableManaFogSystem", this, GetType().GetMethod("_EnableManaFogSystem"));
		inLuaContext.RegisterFunction("_DisableManaFogSystem", this, GetType().GetMethod("_DisableManaFogSystem"));

		inLuaContext.RegisterFunction("_ShouldReplayStory", this, GetType().GetMethod("_ShouldReplayStory"));
		inLuaContext.RegisterFunction("_HasDisableGBGenerateFog", this, GetType().GetMethod("_HasDisableGBGenerateFog"));

		inLuaContext.RegisterFunction("_GetCurrentPlayBGMName", this, GetType().GetMethod("_GetCurrentPlayBGMName"));

		inLuaContext.RegisterFunction("GetRaidTurn", this, GetType().GetMethod("GetRaidTurn"));
		inLuaContext.RegisterFunction("GetAttackOrderOfMonster", this, GetType().GetMethod("GetAttackOrderOfMonster"));
		inLuaContext.RegisterFunction("GetOrderOfMonster", this, GetType().GetMethod("GetOrderOfMonster"));

		inLuaContext.RegisterFunction("_GetCurrentLabyrinthID", this, GetType().GetMethod("_GetCurrentLabyrinthID"));
		inLuaContext.RegisterFunction("_GetCurrentRegionID", this, GetType().GetMethod("_GetCurrentRegionID"));
		inLuaContext.RegisterFunction("_GetCurrentSpotID", this, GetType().GetMethod("_GetCurrentSpotID"));
		inLuaContext.RegisterFunction("_GetCurrentContinentID", this, GetType().GetMethod("_GetCurrentContinentID"));
		inLuaContext.RegisterFunction("_IsPvp", this, GetType().GetMethod("_IsPvp"));

		inLuaContext.RegisterFunction("GetPvPOpponentRanking", this, GetType().GetMethod("GetPvPOpponentRanking"));
		inLuaContext.RegisterFunction("GetConsecutiveWinCount", this, GetType().GetMethod("GetConsecutiveWinCount"));
		inLuaContext.RegisterFunction("GetPlayerRank", this, GetType().GetMethod("GetPlayerRank"));

		inLuaContext.RegisterFunction("_GetActiveBingoCardID", this, GetType().GetMethod("_GetActiveBingoCardID"));
	}

	/// <summary>
	/// The save/load switch is a single flag on SerializeManager, turned off here and on by
	/// EnableSaveLoad.
	/// </summary>
	public void DisableSaveLoad() {
		SerializeManager.GetInstance().mbEnableSaveLoad = false;
	}

	public void EnableSaveLoad() {
		SerializeManager.GetInstance().mbEnableSaveLoad = true;
	}

	/// <summary>
	/// True only when a current profile exists and its chosenMonsterID is neither null nor empty.
	/// </summary>
	public bool HasChosenMonster() {
		bool bHasChosenMonster = false;
		if (ProfileManager.GetInstance().currentProfile != null) {
			return !System.String.IsNullOrEmpty(ProfileManager.GetInstance().currentProfile.chosenMonsterID);
		}
		return bHasChosenMonster;
	}

	/// <summary>
	/// GameObject.Find only finds active objects, so once the button has been hidden, later calls
	/// find nothing and do nothing.
	/// </summary>
	public void HideMenuButton() {
		GameObject menuObj = GameObject.Find("MenuButton");
		if (menuObj != null) {
			menuObj.SetActive(false);
		}
	}

	public int SystemTime() {
		// The 64-bit file time is cast to int, keeping only its low 32 bits, and the absolute
		// value of that is returned.
		int time = (int)DateTime.UtcNow.ToFileTimeUtc();
		return Math.Abs(time);
	}

	// SkillEditor
	public bool IsAbleToUseSomeMonsterSkill() {
		// True as soon as any monster in the player's list reports its active skill ready; an
		// empty list gives false.
		Player player = Player.GetInstance();
		for (int i = 0; i < player.monsters.Count; ++i) {
			if (player.monsters[i].GetComponent<Monster>().IsActiveSkillReady()) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Compares the player's floor number with the number of stages in the labyrinth data, so with
	/// 3 stages it is true only on floor 3.
	/// </summary>
	public bool IsLastStage() {
		return Player.GetInstance().floorNumber == Labyrinth.GetInstance().mJSONLabyrinthData.stages.Count;
	}

	public bool IsEditor() {
		return Application.isEditor;
	}

	public bool _IsAndroid() {
		return true;
	}

	/// <summary>
	/// Delegates to the current Labyrinth's IsRaid.
	/// </summary>
	public bool _IsRaid() {
		Labyrinth labyrinth = Labyrinth.GetInstance();
		return labyrinth.IsRaid();
	}

	/// <summary>
	/// Passes the three strings straight to the FiveRocks TrackEvent call.
	/// </summary>
	public void _FiveRockEvent(string category, string action, string action2) {
		FiveRocksUnity.FiveRocks.TrackEvent(category, action, action2);
	}

	// SkillEditor
	public bool HasEnemiesUnderFog() {
		// Scans a fixed grid of 5 rows by 6 columns of labyrinth tiles.
		Labyrinth labyrinth = Labyrinth.GetInstance();
		int count = 0;
		for (int h = 0; h < 5; ++h) {
			for (int w = 0; w < 6; ++w) {
				Tile tile = labyrinth.mTiles[h, w].GetComponent<Tile>();
				// A tile counts when its mTileData.m is above -1 and it is not open; any one such
				// tile makes the result true.
				if (tile.mTileData.m > -1 && tile.open == false) {
					++count;
				}
			}
		}
		return count > 0;
	}

	/// <summary>
	/// DelayOpenBoss and NoDelayOpenBoss set the labyrinth's mbDelayOpenBoss flag and log which way
	/// it was set.
	/// </summary>
	public void DelayOpenBoss() {
		Labyrinth.GetInstance().mbDelayOpenBoss = true;
		Debug.Log("Delay Open Boss");
	}

	public void NoDelayOpenBoss() {
		Labyrinth.GetInstance().mbDelayOpenBoss = false;
		Debug.Log("No Delay Open Boss");
	}

	// SkillEditor
	public bool HasOpenTile() {
		// A null list from the labyrinth and an empty one both give false.
		List<GameObject> emptyOpenTiles = Labyrinth.GetInstance().GetEmptyOpenTiles();
		return emptyOpenTiles != null && emptyOpenTiles.Count > 0;
	}

	/// <summary>
	/// Passes true to OpenBossTilesIfNecessary; whether tiles actually open is decided there.
	/// </summary>
	public void ShowBossAnimation() {
		Labyrinth.GetInstance().OpenBossTilesIfNecessary(true);
	}

	/// <summary>
	/// EnableBossAnimation and DisableBossAnimation only set mbAllowBossAnimation on the labyrinth;
	/// nothing is played here.
	/// </summary>
	public void EnableBossAnimation() {
		Labyrinth.GetInstance().mbAllowBossAnimation = true;
	}

	public void DisableBossAnimation() {
		Labyrinth.GetInstance().mbAllowBossAnimation = false;
	}

	// SkillEditor
	public void HealPlayer(int inHealAmount) {
		// The amount is passed to AddHealth as given.
		Player.GetInstance().AddHealth(inHealAmount);
	}

	public int PlayerHealth() {
		return Player.GetInstance().health;
	}

	public int CurrentFriendPoints() {
		return ProfileManager.GetInstance().currentProfile.friendPoints;
	}

	/// <summary>
	/// The death, combo and critical toggles below each set one boolean on the current Labyrinth
	/// and nothing else.
	/// </summary>
	public void DisableDeath() {
		Labyrinth.GetInstance().mbDeathEnabled = false;
	}

	public void EnableDeath() {
		Labyrinth.GetInstance().mbDeathEnabled = true;
	}

	public void DisableCombos() {
		Labyrinth.GetInstance().mbCombosEnabled = false;
	}

	public void EnableCombos() {
		Labyrinth.GetInstance().mbCombosEnabled = true;
	}

	public void DisableCriticals() {
		Labyrinth.GetInstance().mbCriticalsEnabled = false;
	}

	public void EnableCriticals() {
		Labyrinth.GetInstance().mbCriticalsEnabled = true;
	}

	#endregion

	#region Tip

	/// <summary>
	/// Builds the instance when none exists and loads only the "Tips" script into it, without the
	/// full InitLuaContext path used by GetInstance.
	/// </summary>
	public static string GetRandomTips() {
		if (QUABERENLuaManager.instance == null) {
			QUABERENLuaManager.instance = new PLLuaManager();
			// Because only the tips script is loaded here, a later GetInstance call still sees an
			// uninitialized context and runs full initialization.
			QUABERENLuaManager.instance.LoadLuaScript(null, "Tips");
		}
		return (QUABERENLuaManager.instance as PLLuaManager).GetRandomTipsString();
	}

	/// <summary>
	/// Calls the Lua GetRandomTips function and returns its first result as a converted string, or
	/// an empty string when the call gives nothing or a non-string.
	/// </summary>
	public string GetRandomTipsString() {
		object[] luaReturn = CallFunction("GetRandomTips");
		// The null and length checks come first so luaReturn[0] is only read when it exists.
		if (luaReturn == null || luaReturn.Length == 0 || luaReturn[0].GetType() != typeof(System.String)) {
			UnityEngine.Debug.LogError("Lua Save Data is broken");
			return string.Empty;
		}

		string saveData = QUABERENLuaManager.LuaToCSharpStringConverter(luaReturn[0].ToString());
		// Tab characters are removed from the converted tip text.
		saveData = saveData.Replace("\t", string.Empty);
		return saveData;
	}

	#endregion

	#region SaveLoadLuaFlag

	/// <summary>
	/// Asks Lua to serialize its flags via serializeFlag and stores the string in PlayerPrefs; does
	/// nothing before the context is initialized.
	/// </summary>
	public void SaveLuaFlag() {
		if (mbInitialized == false) {
			return;
		}
		object[] luaReturn = CallFunction("serializeFlag");
		// A result whose first value is not a string is logged as an error and nothing is written,
		// so any earlier saved value stays in place.
		if (luaReturn.Length == 0 || luaReturn[0].GetType() != typeof(System.String)) {
			UnityEngine.Debug.LogError("Lua Save Data is broken");
			return;
		}

		string saveData = luaReturn[0] as string;
		PlayerPrefs.SetString(kLuaSaveData, saveData);
	}

	public bool GetLuaFlag(string inFlagName) {
		if (mbInitialized == false) {
			return false;
		}
		// Only a boolean value in Flag.<name> is returned; a missing value or one of any other
		// type reads as false.
		if (mLuaContext["Flag." + inFlagName] != null && mLuaContext["Flag." + inFlagName].GetType() == typeof(bool)) {
			return (bool)mLuaContext["Flag." + inFlagName];
		}
		return false;
	}

	public void SetLuaFlag(string inFlagName, bool inbState) {
		if (mbInitialized == false) {
			return;
		}
		// Writes into the live Lua Flag table only; the value reaches PlayerPrefs only when
		// SaveLuaFlag runs.
		mLuaContext["Flag." + inFlagName] = inbState;
	}

	#endregion

	#region external script for skilleditor

	/// <summary>
	/// inID is a comma-separated list of skill IDs; the result is true if any of them matches the
	/// mSkillID of a collected buff or appears in extraChecker. A null inID gives false.
	/// </summary>
	public bool HasBuffWithID(string inID = null, List<string> extraChecker = null) {
		if (inID != null) {
			// The split does no trimming, so "A, B" yields "A" and " B", and " B" matches only an
			// ID with that leading space.
			string[] buffIDS = inID.Split(',');
			List<Buff> tempBuffs = new List<Buff>();

			// The player's buffs are used when it has any; only when the player has none and the
			// labyrinth is PvP are buffs from the current team searched instead.
			if (Player.GetInstance() != null && Player.GetInstance().buffs.Count > 0) {
				Player player = Player.GetInstance();
				tempBuffs.AddRange(player.buffs);
			}
			else if (Labyrinth.GetInstance() != null && Labyrinth.GetInstance().IsPvp()) {
				// In PvP, only live actors whose gambitPlayer is currently running contribute
				// buffs, so the check applies to the actor whose sequence is executing.
				PvPTeam team = (Labyrinth.GetInstance() as PvPLabyrinth).currentTeam;
				if (team != null) {
					List<PvPActor> actors = team.GetLivePvPActors();
					foreach (PvPActor actor in actors) {
						if (actor.gambitPlayer != null && actor.gambitPlayer.Running) {
							tempBuffs.AddRange(actor.buffs);
						}
					}
				}
			}

			// Each requested ID is checked against every buff and then against extraChecker before
			// moving to the next ID; the first hit returns.
			for (int h = 0; h < buffIDS.Length; ++h) {
				for (int i = 0; i < tempBuffs.Count; ++i) {
					if (tempBuffs[i].mSkillID.Equals(buffIDS[h])) {
						return true;
					}
				}
				// extraChecker lets the caller name IDs that count as present even without a
				// matching buff.
				if (extraChecker != null) {
					foreach (string str in extraChecker) {
						if (str.Equals(buffIDS[h])) {
							return true;
						}
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Same ID matching as HasBuffWithID, but the buffs come from the enemy at the front of the
	/// actor queue.
	/// </summary>
	public bool DoesActorHaveBuffWithID(string inID = null, List<string> extraChecker = null) {
		Enemy monster = null;

		if (Labyrinth.GetInstance().mActorQueue.Count > 0) {
			GameObject obj = Labyrinth.GetInstance().mActorQueue.ToArray()[0];
			if (obj.GetComponent<Enemy>() != null) {
				monster = obj.GetComponent<Enemy>();
			}
		}

		// With no enemy at the front, tempBuffs stays empty and only extraChecker can produce a
		// match.
		if (inID != null) {
			string[] buffIDS = inID.Split(',');
			List<Buff> tempBuffs = new List<Buff>();

			if (monster != null && monster.buffs.Count > 0) {
				tempBuffs.AddRange(monster.buffs);
			}

			for (int h = 0; h < buffIDS.Length; ++h) {
				for (int i = 0; i < tempBuffs.Count; ++i) {
					if (tempBuffs[i].mSkillID.Equals(buffIDS[h])) {
						return true;
					}
				}
				if (extraChecker != null) {
					foreach (string str in extraChecker) {
						if (str.Equals(buffIDS[h])) {
							return true;
						}
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Returns the lobby UI's answer for the given type, or 0 outside the lobby.
	/// </summary>
	public int FindAvailableMonsterCard(string type = null) {
		if (LobbyUIController.GetInstance() != null) {
			return LobbyUIController.GetInstance().FindAvailableMonsterCard(type);
		}
		return 0;
	}

	/// <summary>
	/// These Find methods return what InGameUIController reports, and an empty string when no
	/// in-game UI exists.
	/// </summary>
	public string FindMonsterAttackIndicator() {
		if (InGameUIController.GetInstance() != null) {
			return InGameUIController.GetInstance().FindMonsterAttackIndicator();
		}
		return string.Empty;
	}

	public string FindLastMonsterInAttackDeck() {
		if (InGameUIController.GetInstance() != null) {
			return InGameUIController.GetInstance().FindLastMonsterInAttackDeck();
		}
		return string.Empty;
	}

	public string FindSkillCounter() {
		if (InGameUIController.GetInstance() != null) {
			return InGameUIController.GetInstance().FindSkillCounter();
		}
		return string.Empty;
	}

	public string FindEnemyCounter() {
		if (InGameUIController.GetInstance() != null) {
			return InGameUIController.GetInstance().FindEnemyCounter();
		}
		return string.Empty;
	}

	/// <summary>
	/// Looks up the archetype of the profile's chosenMonsterID and returns its element as text.
	/// </summary>
	public string GetPartnerElement() {
		MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(ProfileManager.GetInstance().currentProfile.chosenMonsterID);
		return archetype.mElement.ToString();
	}

	/// <summary>
	/// Refreshes the lobby UI only when a lobby UI controller exists.
	/// </summary>
	public void UpdateUI() {
		if (LobbyUIController.GetInstance() != null) {
			LobbyUIController.GetInstance().UpdateUI();
		}
	}
	/// <summary>
	/// Returns AppInfo.version, the app's own version, which is separate from the script VERSION
	/// checked in GetInstance.
	/// </summary>
	public string GetBundleVersion() {
		return AppInfo.version;
	}

	/// <summary>
	/// Returns the lobby's round count, or 0 outside the lobby.
	/// </summary>
	public int GetCurrentTraversalEventRoundCount() {
		if (LobbyUIController.GetInstance() != null) {
			return LobbyUIController.GetInstance().GetCurrentTraversalEventRoundCount();
		}
		return 0;
	}

	/// <summary>
	/// Returns the mission manager's value for key and parameter, or null when there is no mission
	/// manager.
	/// </summary>
	public object GetLabyrinthMissionValueFromGame(string key, object parameter = null) {
		object retVal = null;
		if (LabyrinthMissionManager.GetInstance() != null) {
			retVal = LabyrinthMissionManager.GetInstance().GetLabyrinthMissionValue(key, parameter);
		}
		return retVal;
	}

	/// <summary>
	/// Still bound for Lua; it forwards one mission's progress by class, target and count.
	/// </summary>
	[Obsolete]
	public void ProgressLabyrinthMission(string missionClass, string target, int count) {
		LabyrinthMissionManager.ProgressLabyrinthMission(missionClass, target, count);
	}

	/// <summary>
	/// Forwards to the manager's all-missions progress call with no arguments.
	/// </summary>
	public void ProgressLabyrinthMissions() {
		LabyrinthMissionManager.ProgressLabyrinthMissions();
	}

	public LuaTable GetLabyrinthMissionParams(string missionID) {
		return LabyrinthMissionManager.GetLabyrinthMissionParams(missionID);
	}

	/// <summary>
	/// Both mana fog calls pass a boolean to EnableManaFogSystem and do nothing without a
	/// labyrinth.
	/// </summary>
	public void _EnableManaFogSystem() {
		if (Labyrinth.GetInstance() != null) {
			Labyrinth.GetInstance().EnableManaFogSystem(true);
		}
	}

	public void _DisableManaFogSystem() {
		if (Labyrinth.GetInstance() != null) {
			Labyrinth.GetInstance().EnableManaFogSystem(false);
		}
	}

	/// <summary>
	/// True when either of the two tutorial flags in the Lua Flag table is true; a missing flag
	/// reads as false.
	/// </summary>
	public bool IsTutorialEnded() {
		bool isEnd = GetBoolValue("Flag.isPresentStoneForGachaTutorialEnded", false);
		isEnd = isEnd || GetBoolValue("Flag.isGachaTutorialEnded", false);
		return isEnd;
	}

	/// <summary>
	/// Reads the storyReplay preference of the current profile.
	/// </summary>
	public bool _ShouldReplayStory() {
		return ProfileManager.GetInstance().currentProfile.preferences.storyReplay;
	}

	/// <summary>
	/// False when no labyrinth exists; otherwise the labyrinth's own answer.
	/// </summary>
	public bool _HasDisableGBGenerateFog() {
		if (Labyrinth.GetInstance() != null) {
			return Labyrinth.GetInstance().HasDisableGBGenerateFog();
		}
		return false;
	}

	/// <summary>
	/// Returns the current BGM name, or an empty string when there is no AudioManager.
	/// </summary>
	public string _GetCurrentPlayBGMName() {
		if (AudioManager.GetInstance() != null) {
			return AudioManager.GetInstance().GetCurrentPlayBGMName();
		}
		return string.Empty;
	}

	/// <summary>
	/// The raid turn count is reported only while the labyrinth is a raid; otherwise 0.
	/// </summary>
	public int GetRaidTurn() {
		if (Labyrinth.GetInstance().IsRaid()) {
			return Player.GetInstance().currentRaidTurnCount;
		}
		else {
			return 0;
		}
	}

	/// <summary>
	/// Outside PvP this returns 0; inside, the opponent's rank comes from the labyrinth's JSON
	/// data.
	/// </summary>
	public int GetPvPOpponentRanking() {
		if (PvPLabyrinth.GetInstance().IsPvp()) {
			PvPLabyrinth labyrinth = PvPLabyrinth.GetInstance();
			return labyrinth.mJSONLabyrinthData.pvpOpponent.pvp.rank;
		}
		else {
			return 0;
		}
	}

	/// <summary>
	/// Reads the rank of the current profile.
	/// </summary>
	public int GetPlayerRank() {
		ProfileJSON profile = ProfileManager.GetInstance().currentProfile;
		return profile.rank;
	}

	/// <summary>
	/// Returns the app-wide consecutive win count only in PvP, and 0 otherwise.
	/// </summary>
	public int GetConsecutiveWinCount() {
		if (PvPLabyrinth.GetInstance().IsPvp()) {
			return AppInfo.consecutiveWin;
		}
		else {
			return 0;
		}
	}

	public int GetAttackOrderOfMonster() { // SkillEditor Specific
		// Both order queries ask the Player about mSkillReadyMonster; CallActiveSkill sets that
		// field to null, so what they return afterwards depends on how the Player methods treat
		// null.
		Player player = Player.GetInstance();
		int index = player.GetAttackDeckIndexOfMonster(player.mSkillReadyMonster);
		return index;
	}

	public int GetOrderOfMonster() { // SkillEditor Specific
		Player player = Player.GetInstance();
		int index = player.GetAttackIndexOfMonster(player.mSkillReadyMonster);
		return index;
	}

	/// <summary>
	/// Each of these location IDs falls back to an empty string when there is no labyrinth or no
	/// labyrinth JSON data.
	/// </summary>
	public string _GetCurrentLabyrinthID() {
		string result = string.Empty;
		if (Labyrinth.GetInstance() != null && Labyrinth.GetInstance().mJSONLabyrinthData != null) {
			result = Labyrinth.GetInstance().mJSONLabyrinthData.id;
		}
		return result;
	}

	public string _GetCurrentRegionID() {
		string result = string.Empty;
		if (Labyrinth.GetInstance() != null && Labyrinth.GetInstance().mJSONLabyrinthData != null) {
			result = Labyrinth.GetInstance().mJSONLabyrinthData.region_id;
		}
		return result;
	}

	/// <summary>
	/// The spot and continent are found from the labyrinth's region_id, so a region not included in
	/// any spot or continent also yields an empty string.
	/// </summary>
	public string _GetCurrentSpotID() {
		string result = string.Empty;
		if (Labyrinth.GetInstance() != null && Labyrinth.GetInstance().mJSONLabyrinthData != null) {
			SpotJSON spotJSON = ContinentManager.GetInstance().FindSpotIncludesRegion(Labyrinth.GetInstance().mJSONLabyrinthData.region_id);
			if (spotJSON != null) {
				result = spotJSON.id;
			}
		}
		return result;
	}

	public string _GetCurrentContinentID() {
		string result = string.Empty;
		if (Labyrinth.GetInstance() != null && Labyrinth.GetInstance().mJSONLabyrinthData != null) {
			ContinentJSON continentJSON = ContinentManager.GetInstance().FindContinentIncludesRegion(Labyrinth.GetInstance().mJSONLabyrinthData.region_id);
			if (continentJSON != null) {
				result = continentJSON.id;
			}
		}
		return result;
	}

	/// <summary>
	/// False when no labyrinth exists.
	/// </summary>
	public bool _IsPvp() {
		if (Labyrinth.GetInstance() != null) {
			return Labyrinth.GetInstance().IsPvp();
		}
		return false;
	}

	/// <summary>
	/// Returns the BingoManager's activeCardID.
	/// </summary>
	public string _GetActiveBingoCardID() {
		return BingoManager.GetInstance().activeCardID;
	}

	#endregion
}
