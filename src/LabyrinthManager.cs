using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;

#region JSON serializable variables
public class EnemyJumpPropaty {

	public float occurRatio;

    public EnemyJumpPropaty()
    {
    }
}

public class EnemySkill {

	public string enemySkillID = string.Empty;
	public string enemySkillTrigger = string.Empty;
	public float enemySkillChance;
	public float enemySkillHealthRequirement;
	public int enemySkillUseCount;

	public EnemySkill() {}

}

public class EnemyData
{
	public string monsterID;

	/// <summary>
	/// Is final boss?
	/// </summary>
	public bool isBoss;
	public bool isBossParts;
	public int life;
	public int maxLife;
	public int damage;
	public int armor;
	public int waitTurn;
    public int[] initialWaitTurns;
	public string enemySkillID;
	public List<EnemySkill> enemySkills = new List<EnemySkill>();
	public string behaviour = EnemyBehaviourType.RallyAround.ToString();
	public EnemyJumpPropaty jumpPropaty;
	public int wakeupPercent = 30;
	public int accuracyPercent = 80;
	public int exp = 5;
	public int gold;
	
	/// <summary>
	/// Array and object fields (initialWaitTurns, jumpPropaty) are assigned by reference, so both
	/// objects share them. The enemySkills list is not assigned here and keeps its current
	/// contents.
	/// </summary>
	public void Copy(EnemyData inEnemyData)
	{
		monsterID = inEnemyData.monsterID;
		isBoss    = inEnemyData.isBoss;
		isBossParts = inEnemyData.isBossParts;
		life      = inEnemyData.life;
		maxLife = inEnemyData.maxLife;
		damage    = inEnemyData.damage;
		armor     = inEnemyData.armor;
		waitTurn  = inEnemyData.waitTurn;
        initialWaitTurns = inEnemyData.initialWaitTurns;
		enemySkillID = inEnemyData.enemySkillID;
		behaviour = inEnemyData.behaviour;
		jumpPropaty = inEnemyData.jumpPropaty;
		wakeupPercent = inEnemyData.wakeupPercent;
		accuracyPercent = inEnemyData.accuracyPercent;
		exp = inEnemyData.exp;
		gold = inEnemyData.gold;

	}
}

public class TileData {
	
	public bool o;

	/// <summary>
	/// ジャンプ判定Flag
	/// true:ジャンプ出来る場所 false:ジャンプ出来ない場所
	/// </summary>
	public bool k;

	public string t = string.Empty;

	/// <summary>
	/// The Monster ID.
	/// </summary>
	public int m = -1;
	public int mppx = -1;
	public int mppy = -1;

	/// <summary>
	/// The item ID.
	/// </summary>
	public string dI = string.Empty;

	/// <summary>
	/// The story ID.
	/// </summary>
	public string dS = string.Empty;
	
	/// <summary>
	/// The dialog ID.
	/// </summary>
	public string dM = string.Empty;
	
	/// <summary>
	/// The jump code.
	/// </summary>
	public int jS = -1;

	public int nid = -1;
	
	public string ct = "normal";	// The chip type.

	public int dG;

	public TileData() {}

	// 出口チップかどうか
	public bool IsExit()
	{
		// Only the four arrow characters mark an exit chip. The default empty t is never an exit.
		return t.Equals(">") || t.Equals("<") || t.Equals("^") || t.Equals("v");
	}
}


/// <summary>
/// JSON labyrinth data
/// </summary>
public class StageData
{
	/// <summary>
	/// The data of tile
	/// </summary>
	public TileData[][] tiles;

	// 出口条件。
	public ExitRequirement exitReq;

	// 休憩所 チェックポイント 1を足す
	public int checkpointAdd;

	// 最後かどうか。
	public bool isLast;

	// オリジナルエリアでのstageのファイル名 例 mori5_1
	public string stageArtData = string.Empty;

	public StageData() {}
}

/// <summary>
/// JSON labyrinth data
/// </summary>
public class JSONLabyrinthData
{
    // Already existing fields
    public string id = string.Empty; //id              // lv_0_a
    public string name = string.Empty; //name
	public string raid_id = string.Empty; //raid_id         // mori5
	public string theme = string.Empty; // theme            // None

	/// <summary>
	/// The region ID.
    /// 学校　リゾート　鉱山 etc
	/// </summary>
	public string region_id = string.Empty; //region_id       // "region_id":"region_22"

	
	/// <summary>
	/// The monster of enemy
	/// </summary>
    public List<EnemyData> monsters = new List<EnemyData>();
					
	/// <summary>
	/// The stage of labyrinth
	/// </summary>
    public List<StageData> stages = new List<StageData>();
	
	
	/// <summary>
	/// The dialog information
	/// </summary>
	public List<DialogueJSON> dialogues = new List<DialogueJSON>();
	
	/// <summary>
	/// The NPC information
	/// </summary>
    public List<NPCData> npcs = new List<NPCData>();

    // Extended fields used by the UI, but not in the labyrinth jsons
	/// <summary>
	/// 制覇条件　この数はクリアした数
	/// </summary>
	public int clearReq;

	public string pvpProgressID = string.Empty;
	public string pvpNpcLvID = string.Empty;
	public string dataSource = string.Empty;
	public string lua_id;
	public MissionJSON[] missions;
	public PvpOpponentJSON pvpOpponent;          // Only for PVP

	public int initCount;
}

#endregion

public class TraversalEventStepJSON
{
	public string labyrinth_id;
	public string region_id;
	public ContentJSON reward;
	public string spot_id;
	public int step;
	public int level;
}

/// <summary>
/// swap Event Archive
/// </summary>
public class TraversalEventStatusJSON
{
	public int step;
	public TraversalEventStepJSON[] steps;
}

/// <summary>
/// swap Event Reward information
/// </summary>
public class TraversalEventRewardJSON
{
	public string continent_id;
	public ContentJSON reward;
	public int step;
}


public class LabyrinthManager
{

    #region Method
    public LabyrinthManager()
    {
    }
    // Methods
    private static LabyrinthManager instance = null;
	
	/// <summary>
	/// ラビリンスのマネージャー取得
	/// </summary>
	/// <returns>
	/// ラビリンスのマネージャー.
	/// </returns>
	public static LabyrinthManager GetInstance()
	{
		
		// Created on first call; every later call returns that same instance.
		if(instance == null) {
			instance = new LabyrinthManager();
		}
		
		return instance;
	}

    public string GetAtlasFilenameForType(LabyrinthTheme inLabyrinthTheme)
    {
        // Any theme other than Forest and Dungeon maps to the "None" atlas.
        switch (inLabyrinthTheme)
        {
            case LabyrinthTheme.Forest:
                return "Forest";
            case LabyrinthTheme.Dungeon:
                return "Dungeon";
            default:
                return "None";
        }
    }

    public JSONLabyrinthData GetLabyrinthFromFile(string inLabyrinthFileName)
    {
        // The resource must exist and load as a TextAsset. Otherwise textAsset is null and reading
        // text throws.
        TextAsset textAsset = FileUtility.LoadResource(inLabyrinthFileName) as TextAsset;
        string rawFileContent = textAsset.text;

        JSONLabyrinthData labyrinthData = GetLabyrinthFromJSON(rawFileContent);

        // Must run after GetLabyrinthFromJSON, which has already set dataSource to "static json";
        // this replaces it with the file name.
        labyrinthData.dataSource = inLabyrinthFileName;

        return labyrinthData;
    }

    public JSONLabyrinthData GetLabyrinthFromJSON(string inLabyrinthJSON)
    {
        // LitJson maps JSON keys onto public fields by name, so keys must match names such as
        // raid_id and region_id exactly.
        JSONLabyrinthData labyrinthData = JsonMapper.ToObject<JSONLabyrinthData>(inLabyrinthJSON);
        labyrinthData.dataSource = "static json";
        return labyrinthData;
    }


	/// <summary>
	/// 目標の情報（コンティニュー用）
	/// </summary>
	public static string lastSelectContinentID {
		// Kept in PlayerPrefs so it survives restarts. It reads as empty until first set.
		get { return PlayerPrefs.GetString("last_select_continent_id", string.Empty); }
		set { PlayerPrefs.SetString("last_select_continent_id", value); }
	}
	
	public static string lastSelectRegionID {
		get { return PlayerPrefs.GetString("last_select_region_id", string.Empty); }
		set { PlayerPrefs.SetString("last_select_region_id", value); }
	}
	
	public bool hasLabyrinthReward {
		// PlayerPrefs has no bool type, so the flag is stored as 1 or 0. Any stored value other
		// than 1 reads as false.
		get { return PlayerPrefs.GetInt("has_labyrinth_reward", 0) == 1; }
		set { PlayerPrefs.SetInt("has_labyrinth_reward", value ? 1 : 0); }
	}
	
	/// <summary>
	/// 製覇報酬のリクエスト
	/// </summary>
	public void ShowLabyrinthRewardRequest(string inLabyrinthID, Action<ContentJSON> success)
	{
		if (!hasLabyrinthReward)
		{
			success(null);	// Nothing to do
			return;
		}
		
		NetworkRequest request   = PLNetworkManager.Instance.ShowLabyrinthReward(inLabyrinthID);
		// The response is read straight after the call. With no response the flag stays set, so a
		// later call asks again.
		if (request.response != null)
		{
			JsonData json      = LitJson.JsonMapper.ToObject(request.response.result);
			// The "reward" object is serialized back to text and mapped onto ContentJSON.
			ContentJSON result = LitJson.JsonMapper.ToObject<ContentJSON>(json["reward"].ToJson());
			
			// Cleared before success runs, so the callback already sees no pending reward.
			hasLabyrinthReward = false;

			success(result);
		}
		else
		{
		    success(null);
		}
	}
    #endregion
}
