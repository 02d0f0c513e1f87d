/*
 * Connects labyrinth mission logic written in Lua with the C# game state. A scene singleton keeps
 * per-run statistics: damage, turns, time, combos, fog, used skills and extra enemies.
 * GetLabyrinthMissionValue answers queries by key with those statistics or with live player, enemy
 * and battle-log data, returning plain values or Lua tables. Objects become Lua tables by being
 * written out as Lua table-constructor text and evaluated in the Lua context. Mission hooks are
 * called by name as App.LabyrinthMissions.<class_id>.OnProgress, OnCheck or OnGetValue.
 * ProgressLabyrinthMissions runs every hook, then clears both the C# and Lua statistics and saves
 * the Lua flags.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using LitJson;
using LuaInterface;
using UnityEngine;

public class LabyrinthMissionManager : MonoBehaviour
{
	/// <summary>
	/// Counters for the current run. Every Record Value method writes here, Reset zeroes it, and
	/// GetLabyrinthMissionValue reports it only while isActive is true.
	/// </summary>
	private LabyrinthMissionValues values = new LabyrinthMissionValues();

	/// <summary>
	/// Set by the first instance to wake and cleared in OnDestroy. The static helpers reach
	/// instance state only through this field.
	/// </summary>
	private static LabyrinthMissionManager sharedInstance;

	/// <summary>
	/// PlayerPrefs key holding the Lua side's serialized mission values, written by SerializeValues
	/// and read back by DeserializeValues.
	/// </summary>
	private static string savedValueKey = "lmv";
	/// <summary>
	/// Global Lua variable that LuaTableFromSerializedString uses briefly to carry an evaluated
	/// table back to C#.
	/// </summary>
	private static string tempTableName = "_LabyrinthMissionManager_temp";

	public static LabyrinthMissionManager GetInstance()
	{
		return sharedInstance;
	}

	/// <summary>
	/// Clears the C# counters but leaves isActive false, so every statistic reads as 0 or null
	/// until Init runs again. The Lua reset function is called even when no instance exists.
	/// </summary>
	public static void Reset()
	{
		if (sharedInstance != null && sharedInstance.values != null)
		{
			sharedInstance.values.isActive = false;
			sharedInstance.values.totalReceivedDamage = 0;
			sharedInstance.values.elapsedSeconds = 0;
			sharedInstance.values.elapsedTurns = 0;
			sharedInstance.values.maxComboCount = 0;
			sharedInstance.values.totalFogCount = 0;
			sharedInstance.values.brokenFogCount = 0;
			sharedInstance.values.usedSkills.Clear();
			sharedInstance.values.additionalEnemies.Clear();
		}

		PLLuaManager.GetInstance().CallFunction("ResetLabyrinthMissionValues");
	}

	public void Init()
	{
		// Turns on reporting in GetLabyrinthMissionValue. Until this runs, every statistic returns
		// 0 or null.
		this.values.isActive = true;
	}

	void Awake()
	{
		if (sharedInstance == null)
		{
			sharedInstance = this;
		}

		// Calls the Lua manager's accessor up front and discards the result.
		PLLuaManager.GetInstance();
	}

	void OnDestroy()
	{
		sharedInstance = null;
	}

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Time accumulates only while a labyrinth exists, has not been won and its menu group is
		// hidden. Frames spent with the menu open are not counted.
		Labyrinth labyrinth = Labyrinth.GetInstance();
		if (labyrinth != null && !labyrinth.mbVictory && !labyrinth.mMenuGroup.activeSelf)
		{
			this.values.elapsedSeconds += Time.deltaTime;
		}
	}

	// =========================================================================

	public static Dictionary<string, object> DictionaryFromObject(object obj)
	{
		// Reflects only public instance fields, not properties. A null object yields an empty
		// dictionary. Nested objects stay as raw values; SerializeObjectForLua expands them later.
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		if (obj != null)
		{
			System.Type type = obj.GetType();
			FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
			foreach (FieldInfo field in fields)
			{
				dictionary.Add(field.Name, field.GetValue(obj));
			}
		}
		return dictionary;
	}

	public static Dictionary<string, object> DictionaryFromMonsterData(MonsterData monsterData)
	{
		// Adds the archetype looked up from the monster ID. Add throws if the type already has a
		// public field named monsterArchetype. The two methods below follow the same pattern for
		// enemies and log entries.
		var dictionary = DictionaryFromObject(monsterData);
		dictionary.Add("monsterArchetype", MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterData.mID));
		return dictionary;
	}

	public static Dictionary<string, object> DictionaryFromEnemyData(EnemyData enemyData)
	{
		var dictionary = DictionaryFromObject(enemyData);
		dictionary.Add("monsterArchetype", MonsterManager.GetInstance().GetMonsterArchetypeFromID(enemyData.monsterID));
		return dictionary;
	}

	public static Dictionary<string, object> DictionaryFromAppearMonster(AppearMonsterJSON appearMonster)
	{
		var dictionary = DictionaryFromObject(appearMonster);
		dictionary.Add("monsterArchetype", MonsterManager.GetInstance().GetMonsterArchetypeFromID(appearMonster.master_id));
		return dictionary;
	}

	// =========================================================================

	public static string EscapeString(string str)
	{
		// Backslashes are doubled first, so the backslashes added by the later replacements are
		// not doubled again. For example, the text a"b becomes a\"b. The result is safe to place
		// inside either kind of Lua string quote.
		string escapedString = str.Replace("\\", "\\\\");
		escapedString = escapedString.Replace("\n", "\\n");
		escapedString = escapedString.Replace("\r", "\\r");
		escapedString = escapedString.Replace("\t", "\\t");
		escapedString = escapedString.Replace("\"", "\\\"");
		escapedString = escapedString.Replace("'", "\\'");
		return escapedString;
	}

	#region Serializer

	/// <summary>
	/// Writes a value as Lua source text. Null becomes nil, strings are quoted and escaped, bools
	/// become true or false, and enums become their integer value. Lists become {a,b} and
	/// dictionaries become {key=value}. Any other object is written as a number if it formats as
	/// one; otherwise its public fields are serialized as a table.
	/// </summary>
	public static string SerializeObjectForLua(object obj)
	{
		if (obj == null)
		{
			return "nil";
		}

		string serializedString = string.Empty;

		System.Type type = obj.GetType();
		if (type == typeof(string))
		{
			serializedString += "\"" + LabyrinthMissionManager.EscapeString(obj.ToString()) + "\"";

		}
		else if (type == typeof(bool))
		{
			serializedString += obj.ToString().ToLower();

		}
		else if (obj is System.Enum)
		{
			// Casts the boxed enum straight to int, which succeeds only for enums whose underlying
			// type is int.
			serializedString += (int)obj;

		}
		else if (obj is IList)
		{
			serializedString += "{";
			int count = 0;
			foreach (object element in (IList)obj)
			{
				// Elements are written in list order with no explicit keys, so Lua numbers them
				// from 1. For example, a list of "a" and "b" becomes {"a","b"}.
				serializedString += ((count++ > 0) ? "," : string.Empty) + LabyrinthMissionManager.SerializeObjectForLua(element);
			}
			serializedString += "}";

		}
		else if (obj is IDictionary)
		{
			serializedString += "{";
			int count = 0;
			foreach (DictionaryEntry entry in (IDictionary)obj)
			{
				// Keys are written unquoted as Lua name=value fields, so each key must be a valid
				// Lua identifier for the text to evaluate.
				serializedString += ((count++ > 0) ? "," : string.Empty) + entry.Key + "=" + LabyrinthMissionManager.SerializeObjectForLua(entry.Value);
			}
			serializedString += "}";

		}
		else
		{
			double number = 0;
			// Formats with the invariant culture so decimals always use a dot. A float 1.5 becomes
			// 1.5, not a culture-specific 1,5. If the text parses back as a double it is emitted
			// as a Lua number literal.
			string text = (obj is System.IFormattable) ? ((System.IFormattable)obj).ToString(null, CultureInfo.InvariantCulture) : obj.ToString();
			if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
			{
				serializedString += text;
			}
			else
			{
				// Not numeric, so the object is treated as a record: its public fields become a
				// dictionary, which is serialized through the IDictionary branch above.
				serializedString += LabyrinthMissionManager.SerializeObjectForLua(LabyrinthMissionManager.DictionaryFromObject(obj));
			}
		}

		return serializedString;
	}

	#endregion

	#region Lua Converter

	/// <summary>
	/// Evaluates the text as a Lua expression and returns the resulting table. Null or empty input
	/// gives an empty table. A Lua syntax or runtime error is logged and gives null.
	/// </summary>
	public static LuaTable LuaTableFromSerializedString(string str)
	{
		if (string.IsNullOrEmpty(str))
		{
			str = "{}";
		}

		LuaTable luaTable = null;

		try
		{
			Lua luaContext = PLLuaManager.GetInstance().luaContext;
			// The expression is assigned to a global so that GetTable can fetch it by name. The
			// global is set back to nil afterwards so the temporary name does not keep the value.
			luaContext.DoString(tempTableName + "=" + str);
			luaTable = luaContext.GetTable(tempTableName);
			luaContext.DoString(tempTableName + "=nil");
		}
		catch (System.Exception e)
		{
			Debug.LogWarning(string.Format("{0}\nException occurred while parsing {1}", e.Message, str));
		}

		return luaTable;
	}

	public static LuaTable LuaTableFromObject(object obj)
	{
		// Null becomes an empty table rather than nil, because SerializeObjectForLua would return
		// "nil" and that would not produce a table.
		string serializedString = "{}";
		if (obj != null)
		{
			serializedString = LabyrinthMissionManager.SerializeObjectForLua(obj);			
		}

		return LabyrinthMissionManager.LuaTableFromSerializedString(serializedString);
	}

	/// <summary>
	/// Converts a value returned from Lua into plain C# objects. Strings and bools pass through
	/// unchanged. Tables become Dictionary&lt;string,object&gt;, with every key converted to its
	/// string form, so array slots 1 and 2 become keys "1" and "2".
	/// </summary>
	public static object ObjectFromLuaObject(object obj)
	{
		if (obj == null)
		{
			return null;
		}

		object luaObject = null;

		System.Type type = obj.GetType();
		if (type == typeof(string))
		{
			luaObject = obj;
		}
		else if (type == typeof(bool))
		{
			luaObject = obj;
		}
		else if (type == typeof(LuaTable))
		{
			LuaTable luaTable = (LuaTable)obj;
			Dictionary<string, object> converted = new Dictionary<string, object>();

			foreach (object key in luaTable.Keys)
			{
				converted.Add(key.ToString(), ObjectFromLuaObject(luaTable[key]));
			}

			luaObject = converted;
		}
		else
		{
			int intValue = 0;
			double doubleValue = 0f;

			// Other values are classified by their text, parsed with the current culture. A Lua
			// number 3 whose text is "3" becomes int 3, 2.5 becomes double 2.5, and anything that
			// does not parse stays a string.
			if (int.TryParse(obj.ToString(), out intValue))
			{
				luaObject = intValue;
			}
			else if (double.TryParse(obj.ToString(), out doubleValue))
			{
				luaObject = doubleValue;
			}
			else
			{
				luaObject = obj.ToString();
			}
		}

		return luaObject;
	}

	#endregion

	#region Labyrinth Mission Method

	public static bool IsLabyrinthMissionInProgress(string missionID)
	{
		bool inprogress = false;

		// The Lua result is read as text. Only text that bool.TryParse accepts, such as "True" or
		// "true", yields true. Anything else, or no result, yields false.
		object[] result = PLLuaManager.GetInstance().CallFunction("IsLabyrinthMissionInProgress", missionID);
		if (result != null && result.Length >= 1 && result[0] != null)
		{
			bool.TryParse(result[0].ToString(), out inprogress);
		}

		return inprogress;
	}

	[System.Obsolete("Use GetLabyrinthMissionProgress(MissionJSON mission) instead.")]
	public static int GetLabyrinthMissionProgress(string missionID)
	{
		int progress = 0;

		object[] result = PLLuaManager.GetInstance().CallFunction("GetLabyrinthMissionProgress", missionID);
		if (result != null && result.Length >= 1 && result[0] != null)
		{
			int.TryParse(result[0].ToString(), out progress);
		}

		return progress;
	}

	[System.Obsolete("Use new GetLabyrinthMissionProgress(MissionJSON mission, out int progress) instead.")]
	public static int GetLabyrinthMissionProgress(MissionJSON mission)
	{
		int progress = 0;

		object[] result = PLLuaManager.GetInstance().CallFunction("App.LabyrinthMissions."+mission.class_id+".OnGetValue", mission.id);
		if (result != null && result.Length >= 1 && result[0] != null)
		{
			int.TryParse(result[0].ToString(), out progress);
		}

		return progress;
	}

	/// <summary>
	/// Returns true whenever the hook returns a non-null first value, even if it is not an integer.
	/// In that case progress stays 0. A thrown exception is logged and returns false.
	/// </summary>
	public static bool GetLabyrinthMissionProgress(MissionJSON mission, out int progress)
	{
		bool getSucceeded = false;
		progress = 0;

		try
		{
			object[] result = PLLuaManager.GetInstance().CallFunction("App.LabyrinthMissions."+mission.class_id+".OnGetValue", mission.id);
			if (result != null && result.Length >= 1 && result[0] != null)
			{
				int.TryParse(result[0].ToString(), out progress);
				getSucceeded = true;
			}
		}
		catch(System.Exception e)
		{
			Debug.LogWarning(e.Message);
		}

		return getSucceeded;
	}

	/// <summary>
	/// Looks for a mission by id in a fixed order: first the labyrinth selected in the lobby, then
	/// the labyrinth being played, then the cells of the active bingo card. The first match wins,
	/// and null is returned if none is found.
	/// </summary>
	static MissionJSON FindMission(string missionID)
	{
		if (LobbyUIController.GetInstance() != null && LobbyUIController.GetInstance().mLabyrinthTabGroup.selectedLabyrinthData != null)
		{
			MissionJSON[] missions = LobbyUIController.GetInstance().mLabyrinthTabGroup.selectedLabyrinthData.missions;
			if (missions != null)
			{
				MissionJSON mission = System.Array.Find(missions, (MissionJSON a) => a.id == missionID);
				if (mission != null)
				{
					return mission;
				}
			}
		}

		if (Labyrinth.GetInstance() != null)
		{
			MissionJSON[] missions = Labyrinth.GetInstance().mJSONLabyrinthData.missions;
			if (missions != null)
			{
				MissionJSON mission = System.Array.Find(missions, (MissionJSON a) => a.id == missionID);
				if (mission != null)
				{
					return mission;
				}
			}
		}

		BingoCardData card = BingoManager.GetInstance().activeCardData;
		if (card != null)
		{
			BingoCellData[] cells = card.cells;
			if (cells != null)
			{
				BingoCellData cell = System.Array.Find(cells, (BingoCellData a) => a.mission != null && a.mission.id == missionID);
				if (cell != null)
				{
					return cell.mission;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Returns the mission's parameters as a Lua table, or null when FindMission has no mission
	/// with this id.
	/// </summary>
	public static LuaTable GetLabyrinthMissionParams(string missionID)
	{
		MissionJSON mission = FindMission(missionID);
		if (mission != null)
		{
			return LabyrinthMissionManager.LuaTableFromObject(mission.GetParameters());
		}

		return null;
	}

	[System.Obsolete("Use ProgressLabyrinthMissions() instead.")]
	public static void ProgressLabyrinthMission(string className, string target, int count)
	{
		// Only missions of the given class in the current labyrinth are progressed. The count is
		// passed to Lua as a string.
		if (!string.IsNullOrEmpty(className))
		{
			try
			{
				if (Labyrinth.GetInstance() != null)
				{
					MissionJSON[] missions = Labyrinth.GetInstance().mJSONLabyrinthData.missions;
					if (missions != null)
					{
						foreach (MissionJSON mission in missions)
						{
							if (mission.class_id == className)
							{
								PLLuaManager.GetInstance().CallFunction("App.LabyrinthMissions."+className+".OnProgress", mission.id, target, count.ToString());
							}
						}
					}
				}
			}
			catch(System.Exception e)
			{
				Debug.LogWarning(e.Message);
			}
		}
	}

	public static void ProgressLabyrinthMissions()
	{
		try
		{
			if (Labyrinth.GetInstance() != null)
			{
				MissionJSON[] missions = Labyrinth.GetInstance().mJSONLabyrinthData.missions;
				if (missions != null)
				{
					// Each labyrinth mission's OnProgress hook is called with only its id. Bingo
					// missions follow.
					foreach (MissionJSON mission in missions)
					{
						PLLuaManager.GetInstance().CallFunction("App.LabyrinthMissions."+mission.class_id+".OnProgress", mission.id);
					}
				}
			}

			BingoCardData card = BingoManager.GetInstance().activeCardData;
			if (card != null)
			{
				BingoCellData[] cells = card.cells;
				if (cells != null)
				{
					foreach (BingoCellData cell in cells)
					{
						if (cell.mission != null)
						{
							PLLuaManager.GetInstance().CallFunction("App.LabyrinthMissions."+cell.mission.class_id+".OnProgress", cell.mission.id);
						}
					}
				}
			}

			// Reset runs only after every OnProgress call, so the hooks see the recorded values
			// before they are cleared. The Lua flags are saved last. An exception in any hook
			// skips every remaining step, and it is logged.
			LabyrinthMissionManager.Reset();

			PLLuaManager.GetInstance().SaveLuaFlag();
		}
		catch(System.Exception e)
		{
			Debug.LogWarning(e.Message);
		}
	}

	/// <summary>
	/// Returns false for an empty class name, for any exception, and for a Lua result that is not
	/// boolean text. A null missionID is still passed to OnCheck.
	/// </summary>
	public static bool IsAccomplished(string className, string missionID = null)
	{
		bool accomplished = false;
		if (!string.IsNullOrEmpty(className))
		{
			try
			{
				// PvPで使えないのはやめよう
				if (Labyrinth.GetInstance() != null && Labyrinth.GetInstance().IsPvp())
				{
					// The PvP filter applies only when the mission can be found by id. An unknown
					// id, or no id, falls through to the Lua check.
					if (!string.IsNullOrEmpty(missionID))
					{
						MissionJSON mission = LabyrinthMissionManager.FindMission(missionID);
						if (mission != null)
						{
							// pvpフラグがtrueになっているもの以外はfalseを返しておく
							if (mission.GetParameterBool("pvp", false) == false)
							{
								return false;
							}
						}
					}
				}


				// The PvP block returns early, so this hook is reached for every mission outside
				// PvP and, in PvP, for any mission it did not filter out.
				object[] result = PLLuaManager.GetInstance().CallFunction("App.LabyrinthMissions."+className+".OnCheck", missionID);
				if (result != null && result.Length >= 1)
				{
					bool.TryParse(result[0].ToString(), out accomplished);
				}
			}
			catch(System.Exception e)
			{
				Debug.LogWarning(e.Message);
			}
		}
		return accomplished;
	}

	public static bool IsAccomplished(MissionJSON mission)
	{
		return LabyrinthMissionManager.IsAccomplished(mission.class_id, mission.id);
	}

	[System.Obsolete("Use GetLabyrinthMissionProgress instead.")]
	public static bool GetCurrentValue(string className, string missionID, out int currentValue)
	{
		bool success = false;
		currentValue = 0;

		if (!string.IsNullOrEmpty(className))
		{
			try
			{
				object[] result = PLLuaManager.GetInstance().CallFunction("App.LabyrinthMissions."+className+".OnGetValue", missionID);
				if (result != null && result.Length >= 1)
				{
					int.TryParse(result[0].ToString(), out currentValue);
					success = true;
				}
			}
			catch(System.Exception e)
			{
				Debug.LogWarning(e.Message);
			}
		}
		return success;
	}

	#endregion

	// =========================================================================

	public string SerializeValues()
	{
		// The Lua values are stored in PlayerPrefs as a side effect, while only the C# counters
		// are returned as JSON. A later DeserializeValues call needs both the returned JSON and
		// the stored preference.
		object[] result = PLLuaManager.GetInstance().CallFunction("SerializeLabyrinthMissionValues");
		if (result != null && result.Length >= 1 && result[0] != null)
		{
			PlayerPrefs.SetString(savedValueKey, result[0].ToString());
		}

		if (this.values == null)
		{
			this.values = new LabyrinthMissionValues();
		}

		return JsonMapper.ToJson(this.values);
	}

	public void DeserializeValues(string serializedString)
	{
		if (!string.IsNullOrEmpty(serializedString))
		{
			// Empty input starts a fresh set of counters. The Lua side is then restored from
			// PlayerPrefs, and any failure there is logged without undoing the C# restore.
			this.values = JsonMapper.ToObject<LabyrinthMissionValues>(serializedString);
		}
		else
		{
			this.values = new LabyrinthMissionValues();
		}

		try
		{
			PLLuaManager.GetInstance().CallFunction("DeserializeLabyrinthMissionValues", PlayerPrefs.GetString(savedValueKey));
		}
		catch(System.Exception e)
		{
			Debug.LogWarning(e.Message);
		}
	}

	// =========================================================================

	#region Record Value

	public void AddReceivedDamage(int damage)
	{
		// The Record Value methods write regardless of isActive. GetLabyrinthMissionValue hides
		// the totals while inactive.
		this.values.totalReceivedDamage += damage;
	}

	public void AddElapsedTurn(int count)
	{
		this.values.elapsedTurns += count;
	}

	public void SetTotalFogCount(int count)
	{
		// Overwrites the fog total, whereas AddTotalFogCount adds to it.
		this.values.totalFogCount = count;
	}

	public void AddTotalFogCount(int count)
	{
		this.values.totalFogCount += count;
	}

	public void AddBrokenFogCount(int count)
	{
		this.values.brokenFogCount += count;
	}

	public void UpdateMaxComboCount(int count)
	{
		// Keeps a running maximum. For example, calls with 3, 5 and 2 leave 5.
		if (count > this.values.maxComboCount)
		{
			this.values.maxComboCount = count;
		}
	}

	public void AddUsedSkill(string skillID)
	{
		this.values.usedSkills.Add(skillID);
	}

	public void AddAdditionalEnemy(int stageNumber, EnemyData enemyData)
	{
		// Extra enemies are grouped under the stage number as a string key, the same key that
		// GetEnemiesInStage and GetEnemyCountInStage look up. The list for a stage is created with
		// its first enemy.
		string stageKey = stageNumber.ToString();
		if (!this.values.additionalEnemies.ContainsKey(stageKey))
		{
			this.values.additionalEnemies.Add(stageKey, new List<EnemyData>() { enemyData });
		}
		else
		{
			this.values.additionalEnemies[stageKey].Add(enemyData);
		}
	}

	#endregion

	#region Getter

	public List<object> GetTeam()
	{
		var result = new List<object>();

		if (Player.GetInstance() != null)
		{
			foreach (var obj in Player.GetInstance().monsters)
			{
				// Player monster objects without a Monster component are skipped.
				Monster monster = obj.GetComponent<Monster>();
				if (monster != null)
				{
					result.Add(LabyrinthMissionManager.DictionaryFromMonsterData(monster.mMonsterData));
				}
			}
		}

		return result;
	}

	public List<object> GetAllEnemies()
	{
		var result = new List<object>();
		if (Labyrinth.GetInstance() != null)
		{
			// Stages are numbered from 1 to maxFloor inclusive.
			for (int i = 1; i <= Labyrinth.GetInstance().maxFloor; ++i)
			{
				result.AddRange(this.GetEnemiesInStage(i));
			}
		}

		return result;
	}

	public List<object> GetEnemiesInStage(int stageNumber)
	{
		var result = new List<object>();

		if (Labyrinth.GetInstance() != null)
		{
			JSONLabyrinthData labyrinthData = Labyrinth.GetInstance().mJSONLabyrinthData;
			// Stage numbers are 1-based, so stage n reads stages[n-1]. Out-of-range numbers skip
			// the tile scan but still pick up extra enemies recorded under that key.
			if (stageNumber >= 1 && stageNumber <= labyrinthData.stages.Count)
			{
				for (int y = 0; y < 5; ++y)
				{
					for (int x = 0; x < 6; ++x)
					{
						// Scans a 6 by 5 tile grid, indexed tiles[x][y], row by row. A tile's m
						// value is an index into the labyrinth's monster list. A value outside
						// that list, such as -1, means the tile has no enemy.
						int enemyIndex = labyrinthData.stages[stageNumber-1].tiles[x][y].m;
						if (enemyIndex >= 0 && enemyIndex <= labyrinthData.monsters.Count-1)
						{
							result.Add(LabyrinthMissionManager.DictionaryFromEnemyData(labyrinthData.monsters[enemyIndex]));
						}
					}
				}
			}
		}

		var stageKey = (stageNumber).ToString();
		if (this.values.additionalEnemies.ContainsKey(stageKey))
		{
			foreach (var enemy in this.values.additionalEnemies[stageKey])
			{
				result.Add(LabyrinthMissionManager.DictionaryFromEnemyData(enemy));
			}
		}

		return result;
	}

	public int GetAllEnemyCount()
	{
		int count = 0;

		if (Labyrinth.GetInstance() != null)
		{
			for (int i = 1; i <= Labyrinth.GetInstance().maxFloor; ++i)
			{
				count += this.GetEnemyCountInStage(i);
			}
		}

		return count;
	}

	public int GetEnemyCountInStage(int stageNumber)
	{
		int count = 0;

		if (Labyrinth.GetInstance() != null)
		{
			JSONLabyrinthData labyrinthData = Labyrinth.GetInstance().mJSONLabyrinthData;
			if (stageNumber >= 1 && stageNumber <= labyrinthData.stages.Count)
			{
				for (int y = 0; y < 5; ++y)
				{
					for (int x = 0; x < 6; ++x)
					{
						// Uses the same tile test as GetEnemiesInStage, so the count matches the
						// length of that list for the same stage.
						int enemyIndex = labyrinthData.stages[stageNumber-1].tiles[x][y].m;
						if (enemyIndex >= 0 && enemyIndex <= labyrinthData.monsters.Count-1)
						{
							++count;
						}
					}
				}
			}
		}

		var stageKey = (stageNumber).ToString();
		if (this.values.additionalEnemies.ContainsKey(stageKey))
		{
			count += this.values.additionalEnemies[stageKey].Count;
		}

		return count;
	}

	public List<object> GetDefeatedEnemies()
	{
		var result = new List<object>();

		if (Labyrinth.GetInstance() != null)
		{
			for (int i = 1; i <= Labyrinth.GetInstance().maxFloor; ++i)
			{
				result.AddRange(this.GetDefeatedEnemiesInStage(i));
			}
		}

		return result;
	}

	public List<object> GetDefeatedEnemiesInStage(int stageNumber)
	{
        var result = new List<object>();

		if (InGameLogManager.GetInstance() != null)
		{
			LabyrinthActionJSON labyrinthAction = InGameLogManager.GetInstance().GetLabyrinthAction();
			// Defeated enemies come from the in-game battle log, not from the labyrinth layout. A
			// missing log or a stage beyond the logged stages gives an empty list.
			if (labyrinthAction != null && stageNumber >= 1 && stageNumber <= labyrinthAction.stages.Length)
			{
				if (labyrinthAction.stages[stageNumber-1] != null && labyrinthAction.stages[stageNumber-1].enemies != null)
				{
					foreach (var appearMonster in labyrinthAction.stages[stageNumber-1].enemies)
					{
						// A positive died_turn marks an enemy as defeated. Zero or less means it
						// is still alive or was never killed.
						if (appearMonster.died_turn > 0)
						{
							result.Add(LabyrinthMissionManager.DictionaryFromAppearMonster(appearMonster));
						}
					}
				}
			}
		}

		return result;
	}

	public int GetDefeatedEnemyCount()
	{
		int count = 0;

		if (Labyrinth.GetInstance() != null)
		{
			for (int i = 1; i <= Labyrinth.GetInstance().maxFloor; ++i)
			{
				count += this.GetDefeatedEnemyCountInStage(i);
			}
		}

		return count;
	}

	public int GetDefeatedEnemyCountInStage(int stageNumber)
	{
		int count = 0;

		if (InGameLogManager.GetInstance() != null)
		{
			LabyrinthActionJSON labyrinthAction = InGameLogManager.GetInstance().GetLabyrinthAction();
			if (labyrinthAction != null && stageNumber >= 1 && stageNumber <= labyrinthAction.stages.Length)
			{
				if (labyrinthAction.stages[stageNumber-1] != null && labyrinthAction.stages[stageNumber-1].enemies != null)
				{
					foreach (var appearMonster in labyrinthAction.stages[stageNumber-1].enemies)
					{
						// Uses the same died_turn test as GetDefeatedEnemiesInStage, so the two
						// stay consistent.
						if (appearMonster.died_turn > 0)
						{
							++count;
						}
					}
				}
			}
		}

		return count;
	}

	/// <summary>
	/// Answers a query by key. While inactive, numeric keys return 0 and table keys return null.
	/// Unknown keys always return null.
	/// </summary>
	public object GetLabyrinthMissionValue(string key, object parameter = null)
	{
		object result = null;

		switch (key)
		{
			case "PlayerLife":
				result = (this.values.isActive && Player.GetInstance() != null) ? Player.GetInstance().health : 0;
				break;

			case "MaxPlayerLife":
				result = (this.values.isActive && Player.GetInstance() != null) ? Player.GetInstance().startingHealth : 0;
				break;

			case "TotalReceivedDamage":
				result = this.values.isActive ? this.values.totalReceivedDamage : 0;
				break;

			case "ElapsedSeconds":
				// Elapsed time is rounded up to whole seconds. For example, 12.1 seconds reads as
				// 13.
				result = this.values.isActive ? Mathf.CeilToInt((float)this.values.elapsedSeconds) : 0;
				break;

			case "ElapsedTurns":
				result = this.values.isActive ? this.values.elapsedTurns : 0;
				break;

			case "MaxComboCount":
				result = this.values.isActive ? this.values.maxComboCount : 0;
				break;

			case "TotalFogCount":
				result = this.values.isActive ? this.values.totalFogCount : 0;
				break;

			case "BrokenFogCount":
				result = this.values.isActive ? this.values.brokenFogCount : 0;
				break;

			case "CurrentStageNumber":
				result = (this.values.isActive && Player.GetInstance() != null) ? Player.GetInstance().floorNumber : 0;
				break;

			case "LastStageNumber":
				result = (this.values.isActive && Labyrinth.GetInstance() != null) ? Labyrinth.GetInstance().maxFloor : 0;
				break;

			case "AllEnemyCount":
				result = this.values.isActive ? this.GetAllEnemyCount() : 0;
				break;

			case "DefeatedEnemyCount":
				result = this.values.isActive ? this.GetDefeatedEnemyCount() : 0;
				break;

			case "UsedSkills":
				result = this.values.isActive ? LabyrinthMissionManager.LuaTableFromObject(this.values.usedSkills) : null;
				break;

			case "Team":
				result = this.values.isActive ? LabyrinthMissionManager.LuaTableFromObject(this.GetTeam()) : null;
				break;

			case "AllEnemies":
				result = this.values.isActive ? LabyrinthMissionManager.LuaTableFromObject(this.GetAllEnemies()) : null;
				break;

			case "EnemiesInStage":
				if (parameter != null)
				{
					int stageNumber = 0;
					// A parameter that does not parse leaves stageNumber at 0, which returns only
					// extra enemies recorded under key "0". A null parameter returns null.
					int.TryParse(parameter.ToString(), out stageNumber);

					result = this.values.isActive ? LabyrinthMissionManager.LuaTableFromObject(this.GetEnemiesInStage(stageNumber)) : null;
				}
				break;

			case "DefeatedEnemies":
				result = this.values.isActive ? LabyrinthMissionManager.LuaTableFromObject(this.GetDefeatedEnemies()) : null;
				break;

			case "DefeatedEnemiesInStage":
				if (parameter != null)
				{
					int stageNumber = 0;
					int.TryParse(parameter.ToString(), out stageNumber);

					result = this.values.isActive ? LabyrinthMissionManager.LuaTableFromObject(this.GetDefeatedEnemiesInStage(stageNumber)) : null;
				}
				break;

			// Returns null when no log manager exists, even while active.
			case "LabyrinthAction":
				if (InGameLogManager.GetInstance() != null)
				{
					result = this.values.isActive ? LabyrinthMissionManager.LuaTableFromObject(InGameLogManager.GetInstance().labyrinthAction) : null;
				}
				break;

			default:
				break;
		}

		return result;
	}

	#endregion
}
