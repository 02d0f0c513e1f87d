/*
 * Plain data classes that mirror the JSON record of a labyrinth run: the run, its stages, tiles,
 * enemies, treasures, party state, battle log and drops. Each has public fields and a
 * parameterless constructor, the shape LitJson's mapper fills by field name. LabyrinthActionJSON
 * also totals figures across its stages, such as turns, defeated enemies, drops and opened tiles,
 * skipping null stage entries.
 */
using System.Collections.Generic;


public class AccomplishedLabyrinthMissionJSON
{
  public string id;
  public bool cleared;
  
  public AccomplishedLabyrinthMissionJSON() {}
}

public class LabyrinthActionJSON
{
	public string labyrinth_id;
	public int continue_count;
	public bool cleared;
	public string status;
	public InitialPartyJSON initial_party;
	public StageActionJSON[] stages;
  public AccomplishedLabyrinthMissionJSON[] missions;

  public LabyrinthActionJSON() {}

	/// <summary>
	/// Sums turn_count over the stages, skipping null entries; the stages array itself must be
	/// present.
	/// </summary>
	public int GetTurnCount() 
	{
		int ret = 0;
		for(int i=0; i<stages.Length; ++i) 
		{
			if(stages[i] != null) 
			{
				ret += stages[i].turn_count;
			}
		}
		return ret;
	}
	
	/// <summary>
	/// Counts enemies whose died_turn is above -1; the sample data uses -1 for an enemy still
	/// alive. Only stages with non-null battles and enemies arrays count. Example: enemies with
	/// died_turn -1, 0 and 3 give 2.
	/// </summary>
	public int GetNumDefeatedEnemies() 
	{
		int numDefeatedEnemies = 0;
		
		if(stages != null) 
		{
			// for all stages
			for(int i=0; i<stages.Length; ++i) 
			{
				if(stages[i] != null && stages[i].battles != null && stages[i].enemies != null) 
				{
					// for all enemies
					for(int j=0; j<stages[i].enemies.Length; ++j) 
					{
						if(stages[i].enemies[j] != null && stages[i].enemies[j].died_turn > -1) 
						{
							++numDefeatedEnemies;
						}
					}
				}
			}
		}
		
		return numDefeatedEnemies;
	}
	
	/// <summary>
	/// Flattens the drops of every stage, in stage order, into one list, keeping any null entries
	/// inside a drops array; a missing stages array gives an empty list.
	/// </summary>
	public List<DropJSON> GetDropList() 
	{
		List<DropJSON> dropList = new List<DropJSON>();
		if(stages != null) 
		{
			// for all stages
			for(int i=0; i<stages.Length; ++i) 
			{
				if(stages[i] != null && stages[i].drops != null) 
				{
					for(int j=0; j<stages[i].drops.Length; ++j) 
					{
						dropList.Add(stages[i].drops[j]);
					}
				}
			}
		}
		
		return dropList;
	}
	
	/// <summary>
	/// Unlike GetDropList, drops are counted only for stages with at least one battle. Example: a
	/// stage with 3 drops and an empty battles array adds 3 to GetDropList but 0 here.
	/// </summary>
	public int GetNumDrops() 
	{
		int numDrops = 0;
		if(stages != null) 
		{
			// for all stages
			for(int i=0; i<stages.Length; ++i) 
			{
				if(stages[i] != null && stages[i].battles != null) 
				{
					if(stages[i].battles.Length > 0) 
					{
						numDrops += stages[i].drops == null ? 0 : stages[i].drops.Length;
					}
				}
			}
		}
		return numDrops;
	}

	/// <summary>
	/// Single-stage variant: an index out of range, a null stage, or null battles or enemies gives
	/// 0.
	/// </summary>
	public int GetNumDefeatedEnemies(int inStageIndex)
	{
		int numDefeatedEnemies = 0;
		
		if(stages != null && 0 <= inStageIndex && stages.Length > inStageIndex && stages[inStageIndex] != null && stages[inStageIndex].battles != null && stages[inStageIndex].enemies != null) 
		{
			for(int j=0; j<stages[inStageIndex].enemies.Length; ++j) 
			{
				if (stages[inStageIndex].enemies[j].died_turn > -1) 
				{
					++numDefeatedEnemies;
				}
			}	
		}
		
		return numDefeatedEnemies;
	}

	/// <summary>
	/// Total count of open_tiles entries across all non-null stages.
	/// </summary>
	public int GetNumOpenedTiles()
	{
		int numOpenedTiles = 0;
		
		if(stages != null)
		{
			// for all stages
			for(int i=0; i<stages.Length; ++i)
			{
				if(stages[i] != null && stages[i].open_tiles != null)
				{
					numOpenedTiles += stages[i].open_tiles.Length;
				}
			}
		}
		
		return numOpenedTiles;
	}
}

//{"cleared":false,"start_time":"10/01 11:09","end_time":"10/01 11:13","battles":[{"skill_id":"Active_Null","player_tile":{"y":3,"x":0},"player_point":1000,"player_status_list":[],"player_monster_id":"Monster_000007","enemy_monster_id":"Monster_000007","enemy_tile":{"y":3,"x":0},"enemy_point":660,"enemy_status_list":[],"target":"player","result":"lose"},{"skill_id":"Active_K_Myojyutsu_2","player_tile":{"y":3,"x":0},"player_point":1000,"player_status_list":[],"player_monster_id":"Monster_000025","enemy_monster_id":"Monster_000040","enemy_tile":{"y":3,"x":0},"enemy_point":977,"enemy_status_list":[],"target":"player","result":"lose"}],"open_tiles":[{"y":4,"x":0,"turn":1},{"y":3,"x":0,"turn":1}],"drops":[{"gold":0,"monster":null,"material":null,"id":"Drop_Monster_000010","item":null},{"gold":1000,"monster":null,"material":null,"id":"Drop_Gold_1","item":null},{"gold":0,"monster":null,"material":null,"id":"Drop_Material_000024","item":null},{"gold":0,"monster":null,"material":null,"id":"Drop_Material_000024","item":null},{"gold":0,"monster":null,"material":null,"id":"Drop_Material_000024","item":null},{"gold":0,"monster":null,"material":null,"id":"Drop_Material_000024","item":null},{"gold":0,"monster":null,"material":null,"id":"Drop_Material_000022","item":null},{"gold":0,"monster":null,"material":null,"id":"Drop_Material_000022","item":null}],"last_party":{"life":1000,"monster_1":{"skill_gauge":0,"id":"Monster_000025"},"monster_2":{"skill_gauge":0,"id":"Monster_000007"},"monster_3":{"skill_gauge":0,"id":""},"monster_4":{"skill_gauge":0,"id":""},"monster_5":{"skill_gauge":0,"id":""}},"enemies":[{"life":1150,"died_turn":-1,"master_id":"Monster_000007","tile":{"y":3,"x":0},"drop_id":"Drop_Monster_000010","id":"Enemy_Monster_000007"},{"life":1500,"died_turn":-1,"master_id":"Monster_000040","tile":{"y":3,"x":0},"drop_id":"Drop_Gold_1","id":"Enemy_Boss_Monster_000001"}]}

// 探検終了時におくられてくるJSON
public class StageActionJSON
{
	public bool cleared;
	public string start_time;
	public string end_time;
	/// <summary>
	/// turn_count feeds GetTurnCount, and battles, enemies, drops and open_tiles feed the other
	/// totals of LabyrinthActionJSON.
	/// </summary>
	public int turn_count;
	public PartyJSON last_party;
	public OpenTileJSON[] open_tiles;
	public BattleJSON[] battles;
	public DropJSON[] drops;
	public AppearMonsterJSON[] enemies;
	public AppearTreasureJSON[] treasures;

  public StageActionJSON() {}
}

public class OpenTileJSON
{
	/// <summary>
	/// Also used for plain tile positions; where the JSON has no turn, as with the enemy and battle
	/// tiles in the sample, turn stays 0.
	/// </summary>
	public int turn;
	public int x;
	public int y;

  public OpenTileJSON() {}
}

public class AppearMonsterJSON
{
	public string id;
	public string master_id;
	public int life;
	public string drop_id;
  public int treasure_id;
  public OpenTileJSON tile;
  /// <summary>
  /// -1 in the sample marks an enemy not defeated; any larger value counts as defeated in the
  /// totals.
  /// </summary>
  public int died_turn;

  public AppearMonsterJSON() {}
}

public class AppearTreasureJSON
{
  public string id;
  public string drop_id;
  public OpenTileJSON tile;
  public int opened_turn;

  public AppearTreasureJSON() {}
}

// 初期パーティ情報
public class InitialPartyJSON
{
	/// <summary>
	/// Party as it entered the run, with master id, level and skill level per slot; PartyJSON below
	/// is the smaller form used for last_party.
	/// </summary>
	public int life;
	public InitialPartyMonsterJSON monster_1;
	public InitialPartyMonsterJSON monster_2;
	public InitialPartyMonsterJSON monster_3;
	public InitialPartyMonsterJSON monster_4;
	public InitialPartyMonsterJSON monster_5;

  public InitialPartyJSON() {}
}

public class InitialPartyMonsterJSON
{
	public string id;
	public int skill_gauge;
	public string master_id;
	public int level;
	public int skill_level;

  public InitialPartyMonsterJSON() {}
}

// パーティ情報
public class PartyJSON
{
	public int life;
	/// <summary>
	/// monster_1 to monster_5 are fixed slots; the sample fills unused ones with an empty id and a
	/// zero skill gauge.
	/// </summary>
	public PartyMonsterJSON monster_1;
	public PartyMonsterJSON monster_2;
	public PartyMonsterJSON monster_3;
	public PartyMonsterJSON monster_4;
	public PartyMonsterJSON monster_5;

  public PartyJSON() {}
}

public class PartyMonsterJSON
{
	public string id;
	public int skill_gauge;

  public PartyMonsterJSON() {}
}

//---------------------------------------------
// バトルのログ
//---------------------------------------------

//{"skill_id":"Active_D_Voodoo_2","player_tile":{"y":3,"x":0},"player_point":674,"player_monster_id":"Monster_000054","target":"player","enemy_tile":{"y":3,"x":0},"result":"win","enemy_monster_id":"Monster_000064","enemy_point":1000,"enemy_status_list":[],"player_status_list":[]}
public class BattleJSON 
{
	public string player_monster_id;	// プレイヤーが使用したモンスターのid
	public string enemy_monster_id;		// 相手が使用したモンスターのid
	public OpenTileJSON player_tile;	// プレイヤーが介入したタイルの情報
	public OpenTileJSON enemy_tile;		// 相手が介入したタイルの情報
	public string target;				// バトルの側
	public string result;				// バトルの結果
	public BuffJSON[] player_status_list;	// プレイヤーのバフ状態
	public BuffJSON[] enemy_status_list;	// 相手のバフ状態
	public int player_point;			// プレイヤーのパワーポイント
	public int enemy_point;				// 相手のパワーポイント
	public string skill_id;				// 使われたスキルのスキルID

  public BattleJSON() {}
}
public class BuffJSON 
{
	public string name;	// バフの名前
	public int turn;	// ターン　インクリメントした値が入る

  public BuffJSON() {}
}

//---------------------------------------------
// エネミー検索(ドロップ検索)のログ
//---------------------------------------------

public class DropJSON 
{
	public string id;	// 敵が持っていたドロップアイテム
	public string monster;
	public string material;
	public string item;
	/// <summary>
	/// The sample sends 0 here for non-gold drops and leaves monster, material and item null, so
	/// the id alone names the drop.
	/// </summary>
	public int gold;

  public DropJSON() {}
}
