/*
 * Records one labyrinth run as a LabyrinthActionJSON tree held by a lazily created shared
 * instance. Initialize builds the run with its starting party and a fixed-size stage array, and
 * AddStageAction fills the next empty stage slot. The per-event methods for tiles, enemies,
 * treasures, drops, battles and the turn count append to whichever stage GetStageActionIndex
 * reports as the last filled one. UpdateStageAction and UpdateLabyrinthAction close a stage and
 * the run, and the tree can be serialized with GetLabyrinthActionJSON or replaced from JSON by
 * LoadLog. Initialize or LoadLog must run before any other writer, since they all dereference
 * labyrinthAction and its stages.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class InGameLogManager
{
    //保存用
    public LabyrinthActionJSON labyrinthAction;

    public InGameLogManager()
    {

    }


    /// <summary>
    /// Backing field for GetInstance; created on the first call and then shared by every later
    /// caller.
    /// </summary>
    private static InGameLogManager instance = null;


    // standard getter for a singleton class - will return the first instance,
    // or construct it if necessary
    /// <summary>
    /// インゲームログマネージャーのインスタンスを取得する。
    /// </summary>
    /// <returns>The instance.</returns>
    public static InGameLogManager GetInstance()
    {
        if (instance == null)
        {
            instance = new InGameLogManager();
        }
        return instance;
    }

    protected virtual void OnDestroy()
    {
        // Clears the shared field only when this object is the one stored there, so tearing down
        // some other instance leaves the current one in place.
        if (instance == this)
        {
            instance = null;
        }
    }

    //----------------------------------------------------
    //ローカルから読み込む時は引数でログを取得して呼び出す形になり、
    //ログ取得APIから取得する時はAPIで引数でログを入れて呼び出す形になる
    public void LoadLog(string inLogJSON)
    {
        // Replaces the whole in-memory record with the parsed one; any previous tree is dropped,
        // not merged.
        labyrinthAction = LitJson.JsonMapper.ToObject<LabyrinthActionJSON>(inLogJSON);
        // The log UI is refreshed only after labyrinthAction is assigned, so it reads the newly
        // loaded record.
        Player.GetInstance().ReloadLogUI();
    }
    
    public void Save()
    {
    }

    public void Clear()
    {
        // Removes the "InGameLog" PlayerPrefs key as well as the in-memory record, so both are
        // empty after this call.
        PlayerPrefs.DeleteKey("InGameLog");
        labyrinthAction = null;
    }

    public bool HasInGameLog()
    {
        return labyrinthAction != null;
    }

    public string GetLabyrinthActionJSON()
    {
        // An empty string, not null, is returned when nothing has been recorded, so callers can
        // pass the result on without a null check.
        string inGameLogString = string.Empty;
        if (labyrinthAction != null)
        {
            inGameLogString = LitJson.JsonMapper.ToJson(labyrinthAction);
            Debug.Log("inGameLogString:" + inGameLogString);
        }
        return inGameLogString;
    }

    public LabyrinthActionJSON GetLabyrinthAction()
    {
        return labyrinthAction;
    }

    //InitialPartyの編成情報を保存する
    //labyrinthAction.stagesにStageActionを追加する
    public void Initialize(string labyrinth_id, Deck monsterDeck, int[] skillGaugeArray, int maxStage)
    {
        Debug.Log("InGameLogManager labyrinth_id:" + labyrinth_id + " maxStage:" + maxStage);

        // Starts a fresh record, discarding any run previously held in labyrinthAction.
        labyrinthAction = new LabyrinthActionJSON();
        labyrinthAction.labyrinth_id = labyrinth_id;

        //Initial Partyにパーティの状態を保存する
        labyrinthAction.initial_party = new InitialPartyJSON();
        // Life comes from the current profile's health, and the same value is passed on as the
        // first stage's party life below.
        labyrinthAction.initial_party.life = ProfileManager.GetInstance().currentProfile.GetHealth();

        // The array length fixes how many stages can be recorded; every slot starts null and
        // AddStageAction fills them front to back.
        labyrinthAction.stages = new StageActionJSON[maxStage];

        // monsterIndex counts only non-empty deck entries, so members are packed into monster_1 to
        // monster_5 with gaps skipped, and the same counter indexes skillGaugeArray. Example: deck
        // IDs ["a", "", "b"] put "a" at index 0 with skillGaugeArray[0] and "b" at index 1 with
        // skillGaugeArray[1].
        int monsterIndex = 0;
        foreach (string monsterID in monsterDeck.monsterIDs)
        {
            if (!String.IsNullOrEmpty(monsterID))
            {
                MonsterData monsterData = ProfileManager.GetInstance().currentProfile.GetMonsterDataForUID(monsterID);

                SetInitialPartyMonster(monsterIndex, monsterData, skillGaugeArray[monsterIndex]);
                monsterIndex++;
            }
        }

        //THレイドでBOT編成があるときは、chosenBotから取得する
        Bot chosenBot = ProfileManager.GetInstance().currentProfile.chosenBot;
        // The bot leader takes the slot right after the packed deck members and reads
        // skillGaugeArray at that same index; the counter is not advanced because nothing is added
        // after it.
        if (chosenBot != null)
        {
            MonsterData monsterData = new MonsterData(chosenBot.leader_monster);
            SetInitialPartyMonster(monsterIndex, monsterData, skillGaugeArray[monsterIndex]);
        }


        // The starting party is also written as the first stage's last_party, so stage 0 already
        // exists once Initialize returns.
        AddStageAction(labyrinthAction.initial_party.life, monsterDeck, skillGaugeArray);
    }

    //ダンジョン攻略終了時に呼ぶ
    public void UpdateLabyrinthAction(int continue_count, bool cleared, ExitLabyrinthReason reason = ExitLabyrinthReason.Unknown)
    {
        labyrinthAction.continue_count = continue_count;
        labyrinthAction.cleared = cleared;

        // Maps the exit reason to the status string stored in the record; Unknown and any unlisted
        // reason store an empty string.
        switch (reason)
        {
            case ExitLabyrinthReason.Cleared:
                labyrinthAction.status = "clear";
                break;

            case ExitLabyrinthReason.Retired:
                labyrinthAction.status = "retire";
                break;

            case ExitLabyrinthReason.GaveUp:
                labyrinthAction.status = "giveup";
                break;

            case ExitLabyrinthReason.RaidTurnOver:
                labyrinthAction.status = "timeup";
                break;

            case ExitLabyrinthReason.Unknown:
            default:
                labyrinthAction.status = String.Empty;
                break;
        }
    }

    //InitialPartyの編成をセットする
    void SetInitialPartyMonster(int index, MonsterData monsterData, int skillGauge)
    {
        // The initial party keeps id, master id, level and skill level, whereas the per-stage
        // PartyMonsterJSON built in SetPartyMonster keeps only id and gauge.
        InitialPartyMonsterJSON monster = new InitialPartyMonsterJSON();
        monster.id = monsterData.mUID;
        monster.skill_gauge = skillGauge;
        monster.master_id = monsterData.mID;
        monster.level = monsterData.mLevel;
        monster.skill_level = monsterData.mActiveSkillLevel;

        // Only indexes 0 to 4 map to a slot; any other index builds the monster but stores
        // nothing.
        switch (index)
        {
            case 0:
                labyrinthAction.initial_party.monster_1 = monster;
                break;
            case 1:
                labyrinthAction.initial_party.monster_2 = monster;
                break;
            case 2:
                labyrinthAction.initial_party.monster_3 = monster;
                break;
            case 3:
                labyrinthAction.initial_party.monster_4 = monster;
                break;
            case 4:
                labyrinthAction.initial_party.monster_5 = monster;
                break;
        }
    }

    //StageActionを追加する
    public void AddStageAction(int life, Deck monsterDeck, int[] skillGaugeArray)
    {
        //LabyrinthActionJSONに新しいStageActionを作る
        StageActionJSON stageAction = new StageActionJSON();
        stageAction.cleared = false;
        // The timestamp uses the local clock in the current culture's default DateTime text
        // format; end_time in UpdateStageAction is written the same way.
        stageAction.start_time = System.DateTime.Now.ToString();
        stageAction.turn_count = 0;

        //現在パーティの状態を最新にして保存する
        stageAction.last_party = new PartyJSON();
        stageAction.last_party.life = life;
        
        // Same packing as Initialize: empty deck IDs are skipped, and the counter indexes both the
        // party slot and skillGaugeArray.
        int monsterIndex = 0;
        foreach (string monsterID in monsterDeck.monsterIDs)
        {
            if (!String.IsNullOrEmpty(monsterID))
            {
                MonsterData monsterData = ProfileManager.GetInstance().currentProfile.GetMonsterDataForUID(monsterID);

                SetPartyMonster(stageAction, monsterIndex, monsterData, skillGaugeArray[monsterIndex]);
                monsterIndex++;
            }
        }

        //THレイドでBOT編成があるときは、chosenBotから取得する
        Bot chosenBot = ProfileManager.GetInstance().currentProfile.chosenBot;
        if (chosenBot != null)
        {
            MonsterData monsterData = new MonsterData(chosenBot.leader_monster);

            // As in Initialize, the bot leader goes into the slot after the last deck member,
            // using the gauge at that index.
            SetPartyMonster(stageAction, monsterIndex, monsterData, skillGaugeArray[monsterIndex]);
        }

        //indexを求める
        int stageIndex = 0;
        // Counts filled slots from the front and stops at the first null; since slots are only
        // filled in order, the count is the first free slot. Example: with stages [s0, s1, null],
        // stageIndex is 2.
        for (int i = 0; i < labyrinthAction.stages.Length; i++)
        {
            if (labyrinthAction.stages[i] != null)
            {
                stageIndex++;
            }
            else
            {
                break;
            }
        }

        Debug.Log("labyrinthAction.stages.Length:" + labyrinthAction.stages.Length + " stageIndex:" + stageIndex);

        // When every slot is filled, the new stage replaces the last one instead of growing the
        // array. Example: with 3 slots all filled, stageIndex is 3 and the entry at index 2 is
        // overwritten.
        if (stageIndex < labyrinthAction.stages.Length)
        {
            labyrinthAction.stages[stageIndex] = stageAction;
        }
        else
        {
            labyrinthAction.stages[stageIndex - 1] = stageAction;
        }
    }

    //Stage Actionのpartyのインデックスの編成をセットする
    public void SetPartyMonster(StageActionJSON stageAction, int index, MonsterData monsterData, int skillGauge)
    {
        // Only the unique id and skill gauge are kept for each stage member; an index outside 0 to
        // 4 stores nothing, as in SetInitialPartyMonster.
        PartyMonsterJSON monster = new PartyMonsterJSON();
        monster.id = monsterData.mUID;
        monster.skill_gauge = skillGauge;

        switch (index)
        {
            case 0:
                stageAction.last_party.monster_1 = monster;
                break;
            case 1:
                stageAction.last_party.monster_2 = monster;
                break;
            case 2:
                stageAction.last_party.monster_3 = monster;
                break;
            case 3:
                stageAction.last_party.monster_4 = monster;
                break;
            case 4:
                stageAction.last_party.monster_5 = monster;
                break;
        }
    }

    //ターンを増加させてから、AddAppearMonsterやAddAppearTreasureを呼ぶ
    public void AddStageActionTurn()
    {
        // Works on the last filled stage, the same one every append method writes to, so the
        // increment applies to the stage now in progress.
        int stageIndex = GetStageActionIndex();
        labyrinthAction.stages[stageIndex].turn_count++;
    }

    //Stage Actionを更新します
    public void UpdateStageAction(int life, bool cleared)
    {
        // Writes to the last filled stage, so it has to follow the AddStageAction for the stage
        // being finished and precede the next one.
        int stageIndex = GetStageActionIndex();

        //現在パーティの状態を最新にして保存する
        //cleared:救援要請への対応で初回のクリアかどうかを持たせる
        labyrinthAction.stages[stageIndex].cleared = cleared;
        labyrinthAction.stages[stageIndex].end_time = System.DateTime.Now.ToString();

        //現在パーティの状態を最新にして保存する
        labyrinthAction.stages[stageIndex].last_party.life = life;
    }

    //ステージのIndexを取得する
    int GetStageActionIndex()
    {
        // Scans from the end for the last non-null stage. If every slot is null, it returns Length
        // - 1, which is still a null slot. Example: [s0, s1, null] gives 1.
        int stageIndex = labyrinthAction.stages.Length - 1;
        for (int i = labyrinthAction.stages.Length - 1; i >= 0; --i)
        {
            if (labyrinthAction.stages[i] != null)
            {
                stageIndex = i;
                break;
            }
        }
        return stageIndex;
    }

    //タイルを追加する
    public void AddOpenTile(int row, int col)
    {
        int stageIndex = GetStageActionIndex();
        int openTileIndex = 0;
        OpenTileJSON openTile = new OpenTileJSON();
        // The array is grown by copying it into a List, appending and converting back, so each
        // call allocates a new array one entry longer; openTileIndex ends as the new entry's
        // position.
        if (labyrinthAction.stages[stageIndex].open_tiles == null || labyrinthAction.stages[stageIndex].open_tiles.Length == 0)
        {
            labyrinthAction.stages[stageIndex].open_tiles = new OpenTileJSON[1];
            labyrinthAction.stages[stageIndex].open_tiles[0] = openTile;
        }
        else
        {
            List<OpenTileJSON> openTileList = new List<OpenTileJSON>(labyrinthAction.stages[stageIndex].open_tiles);
            openTileList.Add(openTile);
            labyrinthAction.stages[stageIndex].open_tiles = openTileList.ToArray();

            openTileIndex = openTileList.Count - 1;
        }
        // The new tile is stamped with the stage's current turn; col is stored as x and row as y.
        labyrinthAction.stages[stageIndex].open_tiles[openTileIndex].turn = labyrinthAction.stages[stageIndex].turn_count;
        labyrinthAction.stages[stageIndex].open_tiles[openTileIndex].x = col;
        labyrinthAction.stages[stageIndex].open_tiles[openTileIndex].y = row;
        Debug.Log("AddOpenTile turn:" + labyrinthAction.stages[stageIndex].open_tiles[openTileIndex].turn);
    }

    //モンスターでエンカウントを追加して、IndexをIdにして返す
    public int AddAppearMonsterAndDrop(string masterID, int life, int row, int col, string dropMonster, string dropMaterial, string dropItem, int gold)
    {
        int stageIndex = GetStageActionIndex();
        int appearMonsterIndex = 0;

        AppearMonsterJSON appearMonster = new AppearMonsterJSON();
        // Same copy-and-append growth as AddOpenTile, and the new enemy's position in the array
        // becomes its id.
        if (labyrinthAction.stages[stageIndex].enemies == null || labyrinthAction.stages[stageIndex].enemies.Length == 0)
        {
            labyrinthAction.stages[stageIndex].enemies = new AppearMonsterJSON[1];
            labyrinthAction.stages[stageIndex].enemies[0] = appearMonster;
        }
        else
        {
            List<AppearMonsterJSON> appearMonsterList = new List<AppearMonsterJSON>(labyrinthAction.stages[stageIndex].enemies);
            appearMonsterList.Add(appearMonster);
            labyrinthAction.stages[stageIndex].enemies = appearMonsterList.ToArray();

            appearMonsterIndex = appearMonsterList.Count - 1;
        }
        // The id is the array index written as a string, and the return value parses it back, so
        // the caller receives the index to hand to UpdateAppearMonster later.
        labyrinthAction.stages[stageIndex].enemies[appearMonsterIndex].id = appearMonsterIndex.ToString();
        labyrinthAction.stages[stageIndex].enemies[appearMonsterIndex].master_id = masterID;
        labyrinthAction.stages[stageIndex].enemies[appearMonsterIndex].life = life;
        labyrinthAction.stages[stageIndex].enemies[appearMonsterIndex].tile = new OpenTileJSON();
        labyrinthAction.stages[stageIndex].enemies[appearMonsterIndex].tile.turn = labyrinthAction.stages[stageIndex].turn_count;
        labyrinthAction.stages[stageIndex].enemies[appearMonsterIndex].tile.x = col;
        labyrinthAction.stages[stageIndex].enemies[appearMonsterIndex].tile.y = row;
        // A died_turn and treasure_id of -1 mark an enemy that is not yet defeated and has no
        // linked treasure; UpdateAppearMonster overwrites both.
        labyrinthAction.stages[stageIndex].enemies[appearMonsterIndex].died_turn = -1;
        labyrinthAction.stages[stageIndex].enemies[appearMonsterIndex].drop_id = string.Empty;
        labyrinthAction.stages[stageIndex].enemies[appearMonsterIndex].treasure_id = -1;

        return int.Parse(labyrinthAction.stages[stageIndex].enemies[appearMonsterIndex].id);
    }

    public void UpdateAppearMonster(int id, int treasure_id)
    {
        // The id is used directly as the array index, matching the value AddAppearMonsterAndDrop
        // returned.
        int enemyIndex = id;
        int stageIndex = GetStageActionIndex();
        // Bounds and null checks turn an unknown id or a missing enemies array into a silent no-op
        // rather than an exception.
        if (labyrinthAction.stages != null && stageIndex < labyrinthAction.stages.Length)
        {
            if (labyrinthAction.stages[stageIndex].enemies != null && enemyIndex < labyrinthAction.stages[stageIndex].enemies.Length)
            {
                if (labyrinthAction.stages[stageIndex].enemies[enemyIndex] != null)
                {
                    Debug.Log("UpdateAppearMonster id:" + id + " (enemies != null):" + (labyrinthAction.stages[stageIndex].enemies[enemyIndex] != null) + " treasure_id:" + treasure_id);

                    // Links the treasure and marks the enemy as defeated on the stage's current
                    // turn.
                    labyrinthAction.stages[stageIndex].enemies[enemyIndex].treasure_id = treasure_id;
                    labyrinthAction.stages[stageIndex].enemies[enemyIndex].died_turn = labyrinthAction.stages[stageIndex].turn_count;
                }
            }
        }
    }

    public int AddAppearTreasureAndDrop(int row, int col, string dropMonster, string dropMaterial, string dropItem, int gold)
    {
        int stageIndex = GetStageActionIndex();
        int appearMonsterIndex = 0;

        AppearTreasureJSON appearTreasure = new AppearTreasureJSON();
        // Same growth pattern as AddOpenTile; the treasure's array position becomes its id, which
        // is returned for UpdateAppearTreasure.
        if (labyrinthAction.stages[stageIndex].treasures == null || labyrinthAction.stages[stageIndex].treasures.Length == 0)
        {
            labyrinthAction.stages[stageIndex].treasures = new AppearTreasureJSON[1];
            labyrinthAction.stages[stageIndex].treasures[0] = appearTreasure;
        }
        else
        {
            List<AppearTreasureJSON> appearTreasureList = new List<AppearTreasureJSON>(labyrinthAction.stages[stageIndex].treasures);
            appearTreasureList.Add(appearTreasure);
            labyrinthAction.stages[stageIndex].treasures = appearTreasureList.ToArray();

            appearMonsterIndex = appearTreasureList.Count - 1;
        }
        labyrinthAction.stages[stageIndex].treasures[appearMonsterIndex].id = appearMonsterIndex.ToString();
        labyrinthAction.stages[stageIndex].treasures[appearMonsterIndex].tile = new OpenTileJSON();
        labyrinthAction.stages[stageIndex].treasures[appearMonsterIndex].tile.turn = labyrinthAction.stages[stageIndex].turn_count;
        labyrinthAction.stages[stageIndex].treasures[appearMonsterIndex].tile.x = col;
        labyrinthAction.stages[stageIndex].treasures[appearMonsterIndex].tile.y = row;
        // An opened_turn of -1 marks a treasure that is not yet opened; UpdateAppearTreasure
        // replaces it with the turn of opening.
        labyrinthAction.stages[stageIndex].treasures[appearMonsterIndex].opened_turn = -1;
        // AddDrop returns null when nothing drops, so an empty treasure gets a null drop_id.
        labyrinthAction.stages[stageIndex].treasures[appearMonsterIndex].drop_id = AddDrop(stageIndex, dropMonster, dropMaterial, dropItem, gold);

        Debug.Log("AddAppearTreasureAndDrop treasureIndex:" + appearMonsterIndex);

        return int.Parse(labyrinthAction.stages[stageIndex].treasures[appearMonsterIndex].id);
    }

    public void UpdateAppearTreasure(int id)
    {
        // The id is the index that AddAppearTreasureAndDrop returned.
        int treasureIndex = id;
        int stageIndex = GetStageActionIndex();
        // Skips the update when the stages array, the current stage, the treasures array or the
        // entry itself is null.
        if (labyrinthAction.stages != null && labyrinthAction.stages[stageIndex] != null)
        {
            if (labyrinthAction.stages[stageIndex].treasures != null && labyrinthAction.stages[stageIndex].treasures[treasureIndex] != null)
            {
                labyrinthAction.stages[stageIndex].treasures[treasureIndex].opened_turn = labyrinthAction.stages[stageIndex].turn_count;
            }
        }
    }

    //バトルを追加する
    public void AddBattle(string player_monster_id, string enemy_monster_id, Tile player_tile, Tile enemy_tile, BattleLogTarget target, BattleLogResult result, int player_point, int enemy_point, string skill_id, List<Buff> player_buffs = null, List<Buff> enemy_buffs = null)
    {
        int stageIndex = GetStageActionIndex();
        int battleIndex = 0;

        BattleJSON battle = new BattleJSON();
        // Same copy-and-append growth as the other stage arrays, with battleIndex ending as the
        // new entry's position.
        if (labyrinthAction.stages[stageIndex].battles == null || labyrinthAction.stages[stageIndex].battles.Length == 0)
        {
            labyrinthAction.stages[stageIndex].battles = new BattleJSON[1];
            labyrinthAction.stages[stageIndex].battles[0] = battle;
        }
        else
        {
            List<BattleJSON> battleList = new List<BattleJSON>(labyrinthAction.stages[stageIndex].battles);
            battleList.Add(battle);
            labyrinthAction.stages[stageIndex].battles = battleList.ToArray();

            battleIndex = battleList.Count - 1;
        }

        labyrinthAction.stages[stageIndex].battles[battleIndex].player_monster_id = player_monster_id;
        labyrinthAction.stages[stageIndex].battles[battleIndex].enemy_monster_id = enemy_monster_id;

        // A null tile leaves that side's tile unset in the record; a present tile is stamped with
        // the current turn, with col as x and row as y.
        if (player_tile != null)
        {
            labyrinthAction.stages[stageIndex].battles[battleIndex].player_tile = new OpenTileJSON();
            labyrinthAction.stages[stageIndex].battles[battleIndex].player_tile.turn = labyrinthAction.stages[stageIndex].turn_count;
            labyrinthAction.stages[stageIndex].battles[battleIndex].player_tile.x = player_tile.col;
            labyrinthAction.stages[stageIndex].battles[battleIndex].player_tile.y = player_tile.row;
        }

        if (enemy_tile != null)
        {
            labyrinthAction.stages[stageIndex].battles[battleIndex].enemy_tile = new OpenTileJSON();
            labyrinthAction.stages[stageIndex].battles[battleIndex].enemy_tile.turn = labyrinthAction.stages[stageIndex].turn_count;
            labyrinthAction.stages[stageIndex].battles[battleIndex].enemy_tile.x = enemy_tile.col;
            labyrinthAction.stages[stageIndex].battles[battleIndex].enemy_tile.y = enemy_tile.row;
        }

        // Only P_T_E and E_T_P map to "pte" and "etp"; every other target is stored as "none".
        if (target == BattleLogTarget.P_T_E)
        {
            labyrinthAction.stages[stageIndex].battles[battleIndex].target = "pte";
        }
        else if (target == BattleLogTarget.E_T_P)
        {
            labyrinthAction.stages[stageIndex].battles[battleIndex].target = "etp";
        }
        else
        {
            labyrinthAction.stages[stageIndex].battles[battleIndex].target = "none";
        }

        // Results other than CRITICAL, HIT and MISS are stored as "none".
        if (result == BattleLogResult.CRITICAL)
        {
            labyrinthAction.stages[stageIndex].battles[battleIndex].result = "critical";
        }
        else if (result == BattleLogResult.HIT)
        {
            labyrinthAction.stages[stageIndex].battles[battleIndex].result = "hit";
        }
        else if (result == BattleLogResult.MISS)
        {
            labyrinthAction.stages[stageIndex].battles[battleIndex].result = "miss";
        }
        else
        {
            labyrinthAction.stages[stageIndex].battles[battleIndex].result = "none";
        }

        labyrinthAction.stages[stageIndex].battles[battleIndex].player_point = player_point;
        labyrinthAction.stages[stageIndex].battles[battleIndex].enemy_point = enemy_point;

        // An empty skill id is normalized to null, so blank and missing ids look the same in the
        // record.
        labyrinthAction.stages[stageIndex].battles[battleIndex].skill_id = !String.IsNullOrEmpty(skill_id) ? skill_id : null;

        // A buff list stays null in the record when the argument is null or empty, rather than
        // becoming an empty array.
        if (player_buffs != null && player_buffs.Count > 0)
        {
            List<BuffJSON> playerBuffList = new List<BuffJSON>();

            foreach (var playerBuff in player_buffs)
            {
                BuffJSON buff = CreateBuffJSON(playerBuff);
                playerBuffList.Add(buff);
            }

            labyrinthAction.stages[stageIndex].battles[battleIndex].player_status_list = playerBuffList.ToArray();
        }

        if (enemy_buffs != null && enemy_buffs.Count > 0)
        {
            List<BuffJSON> enemyBuffList = new List<BuffJSON>();

            foreach (var enemyBuff in enemy_buffs)
            {
                BuffJSON buff = CreateBuffJSON(enemyBuff);
                enemyBuffList.Add(buff);
            }

            labyrinthAction.stages[stageIndex].battles[battleIndex].enemy_status_list = enemyBuffList.ToArray();
        }
    }

    private BuffJSON CreateBuffJSON(Buff buff)
    {
        BuffJSON buffJSON = new BuffJSON();

        // Only the sign of mHealthAdd decides the status: positive gives regeneration, negative
        // gives poison, and zero gives none. Example: mHealthAdd of -5 yields name "poison".
        BattleLogStatus status = BattleLogStatus.none;
        if (buff.mHealthAdd > 0f)
        {
            status = BattleLogStatus.regeneration;
        }
        else if (buff.mHealthAdd < 0f)
        {
            status = BattleLogStatus.poison;
        }

        buffJSON.name = status.ToString();
        // The turn is the buff's remaining duration at the moment the battle is logged.
        buffJSON.turn = buff.mRemainingTurnDuration;
        return buffJSON;
    }

    //ドロップを追加する
    string AddDrop(int stageIndex, string dropMonster, string dropMaterial, string dropItem, int gold)
    {
        // With no drop of any kind, nothing is appended and null is returned. Only null strings
        // count as absent here; an empty string passes this check and is then stored as null
        // below.
        if (dropMonster == null && dropMaterial == null && dropItem == null && gold == 0)
        {
            return null;
        }

        int dropIndex = 0;

        DropJSON drop = new DropJSON();
        if (labyrinthAction.stages[stageIndex].drops == null || labyrinthAction.stages[stageIndex].drops.Length == 0)
        {
            labyrinthAction.stages[stageIndex].drops = new DropJSON[1];
            labyrinthAction.stages[stageIndex].drops[0] = drop;
        }
        else
        {
            List<DropJSON> dropList = new List<DropJSON>(labyrinthAction.stages[stageIndex].drops);
            dropList.Add(drop);
            labyrinthAction.stages[stageIndex].drops = dropList.ToArray();

            dropIndex = dropList.Count - 1;
        }

        // As with enemies and treasures, the drop id is its index in the stage's drops array,
        // returned as a string for the caller's drop_id.
        labyrinthAction.stages[stageIndex].drops[dropIndex].id = dropIndex.ToString();
        labyrinthAction.stages[stageIndex].drops[dropIndex].monster = !String.IsNullOrEmpty(dropMonster) ? dropMonster : null;
        labyrinthAction.stages[stageIndex].drops[dropIndex].material = !String.IsNullOrEmpty(dropMaterial) ? dropMaterial : null;
        labyrinthAction.stages[stageIndex].drops[dropIndex].item = !String.IsNullOrEmpty(dropItem) ? dropItem : null;
        labyrinthAction.stages[stageIndex].drops[dropIndex].gold = gold;

        return labyrinthAction.stages[stageIndex].drops[dropIndex].id;
    }

    //クリアした塔の依頼を更新する
    public void UpdateAccomplishedLabyrinthMissions(string[] missionIDs)
    {
        // Every given mission is stored as cleared, and the previous missions array is replaced
        // rather than extended; an empty input leaves an empty missions array.
        List<AccomplishedLabyrinthMissionJSON> missions = new List<AccomplishedLabyrinthMissionJSON>();
        foreach (string missionID in missionIDs)
        {
            AccomplishedLabyrinthMissionJSON mission = new AccomplishedLabyrinthMissionJSON();
            mission.id = missionID;
            mission.cleared = true;
            missions.Add(mission);
        }

        labyrinthAction.missions = missions.ToArray();
    }
}
