/*
 * Saves and restores an in-progress labyrinth run as one LitJson string in PlayerPrefs under
 * "SaveData", with the integer flags "LoadLevelFromJSON" and "LoadOnStart" beside it. SaveGame
 * gathers state from the Labyrinth, Player, ProfileManager, Lua enemy tables, the in-game log and
 * the mission manager into a SerializeObject. LoadGame reads that object back and pushes its
 * values into the same singletons in a set order: it rebuilds the floor, restores the tiles while
 * mbInitializingFloor is set, refreshes the labyrinth, then restores the player, buffs and
 * shields, and finally checks for an end state. A level-only save keeps just the labyrinth JSON,
 * and ClearData empties the save.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class SerializeManager
{
	/// <summary>
	/// Set true when LoadGame starts and false on each of its return paths, so other code can read
	/// whether a restore is under way.
	/// </summary>
	public bool mbLoading = false;

	/// <summary>
	/// Only SaveGame reads this flag; when it is false SaveGame writes nothing, while LoadGame
	/// ignores it.
	/// </summary>
	public bool mbEnableSaveLoad = true;

	public SerializeManager()
	{
	}

	static SerializeManager instance = null;

	/// <summary>
	/// Lazily creates one shared instance on the first call and returns that same object on every
	/// later call.
	/// </summary>
	public static SerializeManager GetInstance()
	{
		if (instance == null)
		{
			instance = new SerializeManager();
		}

		return instance;
	}

	protected virtual void OnDestroy()
	{
		// The static field is cleared only when it still refers to this object, so an older
		// instance cannot null out a newer one.
		if(instance == this)
		{
			instance = null;
		}
	}
	
	// Clears the save data
	public void ClearData()
	{
		ProfileManager.GetInstance().currentProfile.skillBoosted = false;

		// An empty save string is what LoadGame treats as "no save", which makes it start a fresh
		// labyrinth.
		PlayerPrefs.SetString("SaveData", string.Empty);
		// SaveGame sets this flag back to 1 on every save it completes.
		PlayerPrefs.SetInt("LoadOnStart", 0);
		PlayerPrefs.Save();
	}

	public void LoadGame()
	{
		mbLoading = true;
		Debug.Log("LoadGame");
		// Get data
		string jsonString = PlayerPrefs.GetString("SaveData");
		
		// No save exists, so the labyrinth is built from scratch with its missions and nothing
		// else is restored.
		if (string.IsNullOrEmpty(jsonString))
		{
			Labyrinth.GetInstance().Initialize(string.Empty,-1);
			Labyrinth.GetInstance().InitializeLabyrinthMissions();
			mbLoading = false;
			return;
		}

		// Field names in the JSON must match the SerializeObject fields that SaveGame filled in.
		SerializeObject serialize = JsonMapper.ToObject<SerializeObject>(jsonString);
		Labyrinth labyrinth = Labyrinth.GetInstance();
		Player player = Player.GetInstance();
		
		labyrinth.mbBossUIShown = serialize.bossUIShown;
		
		// A stored labyrinth definition is handed to ProfileManager and flagged, so the level can
		// be rebuilt from that JSON instead of being generated anew.
		if (serialize.mLabyrinthJSONFull.Length > 0)
		{
			PlayerPrefs.SetInt("LoadLevelFromJSON", 1);
			ProfileManager.GetInstance().mJSONToLoad = serialize.mLabyrinthJSONFull;
		}
		else
		{
			PlayerPrefs.SetInt("LoadLevelFromJSON", 0);
		}

		// A level-only save from SaveGame(true) holds nothing except the labyrinth JSON, so the
		// floor is built as floor 1 and every player and tile field is skipped. Raid boss life is
		// restored only from full saves.
		if (serialize.levelOnly)
		{
			labyrinth.Initialize(string.Empty, 1);
			labyrinth.InitializeLabyrinthMissions();
			PlayerPrefs.Save();
			mbLoading = false;
			return;
		}
		else
		{
			ProfileManager.GetInstance().raidBossLife = serialize.mRaidBossLife;
			ProfileManager.GetInstance().raidBossMaxLife = serialize.mRaidBossMaxLife;
		}
		
		labyrinth.mbVictory = serialize.mbVictory;

		// Initialize builds the saved floor with its default objects; the tile loop below then
		// changes them to match the save.
		labyrinth.Initialize(string.Empty, serialize.mPlayerFloor);
		player.health = serialize.mPlayerHealth;

		// When the save was taken while the player was moving to the next floor, the freshly built
		// floor stands, and tile state, mana fog, player position, shields and facing are not
		// restored.
		if(!(serialize.movingNextFloor))
		{
			// SaveGame returns early while this flag is set, so no save can capture a
			// half-restored floor; it is cleared after UpdateLabyrinth below.
			labyrinth.mbInitializingFloor = true;
			for (int i = 0; i < serialize.mTiles.Count; i++)
			{
				// Tiles are found by the row and column saved with each entry, matching the 5x6
				// walk in SaveGame.
				Tile t = (labyrinth.mTiles[serialize.mTiles[i].mRow, serialize.mTiles[i].mCol].GetComponent<Tile>());
				if (serialize.mTiles[i].opened)
				{
					t.mbHasKey = serialize.mTiles[i].hasKey;
					t.OpenTile(false, true, false, false, true, false, true);

					// An enemy is restored only if it was saved with health above zero.
					if (serialize.mTiles[i].mEnemy != null && 
						serialize.mTiles[i].mEnemy.mHealth > 0)
					{
						Enemy serializedEnemy = null;
						
						// An enemy that Initialize already placed on the tile is reused; otherwise
						// a new one is created from the saved enemyData.
						if (t.GetObjectsOfType(TileObjectType.Enemy).Count > 0)
						{
							serializedEnemy = t.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>();
						}
						else if (serialize.mTiles[i].mEnemy.enemyData != null)
						{
							// The new enemy is pushed onto the tile's object stack and parented
							// beside the tile, and its data is set before OnCreate runs with it.
							serializedEnemy = TileObjectFactory.GetInstance().CreateTileObjectFromType(t,
																									   TileObjectType.Enemy,
																									   true).GetComponent<Enemy>();

							t.objectStack.Add(serializedEnemy.gameObject);


							serializedEnemy.transform.parent = t.transform.parent;
							serializedEnemy.mIndexToUse = -1;

							EnemyData enemyData = new EnemyData();
							enemyData.Copy(serialize.mTiles[i].mEnemy.enemyData);
							serializedEnemy.mEnemyData = enemyData;

							serializedEnemy.OnCreate(t);
						}

						// if monster exist on tile from JSON or prefab
						if (serializedEnemy != null)
						{
							PLLuaManager luaManager = PLLuaManager.GetInstance();
							string loadEnemyLuaTableName = serialize.mTiles[i].mEnemy.enemyLuaTableName;
							// The enemy's current Lua table is dropped, the saved name is taken,
							// and the table is rebuilt by running one assignment per entry. The
							// values are Lua text written by SaveGame: key "hp" with value "3"
							// runs name["hp"] = 3. Entries with a null key or value are skipped.
							if(!string.IsNullOrEmpty(loadEnemyLuaTableName))
							{
								luaManager.luaContext.DoString(serializedEnemy.enemyLuaTableName + " = nil");
								serializedEnemy.enemyLuaTableName = loadEnemyLuaTableName;
								luaManager.luaContext.DoString(loadEnemyLuaTableName + " = {}");
								foreach (KeyValuePair<string, string> luaContext in serialize.mTiles[i].mEnemy.enemyLuaDictionary)
								{
									if(luaContext.Key != null && luaContext.Value != null)
									{
										luaManager.luaContext.DoString(loadEnemyLuaTableName + "[\"" + luaContext.Key + "\"] = " + luaContext.Value);
									}
								}
							}

							if (serialize.mTiles[i].mEnemy.buffArray != null)
							{
								foreach (BuffSerialize bufStr in serialize.mTiles[i].mEnemy.buffArray)
								{
									Buff newBuff = new Buff(bufStr);
									serializedEnemy.AddBuff(newBuff);
								}
							}

							// Wait time and health are set before waking or sleeping the enemy, so
							// those calls see the restored values.
							serializedEnemy.waitTime = serialize.mTiles[i].mEnemy.mWaitTurn;
							serializedEnemy.health = serialize.mTiles[i].mEnemy.mHealth;
							serializedEnemy.UpdateHealthIndicator(serialize.mTiles[i].mEnemy.mHealth, false);
							if (serialize.mTiles[i].mEnemy.mAwake)
							{
								serializedEnemy.WakeEnemy(false, true);
							}
							else
							{
								serializedEnemy.SleepEnemy();
							}

							serializedEnemy.appearMonsterID = serialize.mTiles[i].mEnemy.mAppearMonsterID;
							serializedEnemy.mbAttacking = serialize.mTiles[i].mEnemy.bAttacking;
							// An enemy saved mid-attack is put back in the actor queue, never
							// twice, and its action is run again.
							if(serializedEnemy.mbAttacking)
							{
								if(!Labyrinth.GetInstance().mActorQueue.Contains(serializedEnemy.gameObject))
								{
									Labyrinth.GetInstance().QueueActor(serializedEnemy.gameObject);
								}
								serializedEnemy.ExecuteAction();
							}

							serializedEnemy.UpdateLabels();
						} 
						// serialized monster not exist, but JSON(server) exist
						else if (serialize.mTiles[i].mEnemy.enemyData.isBoss)
						{
							serialize.mbVictory = true;
						}
					}
					else if (serialize.mTiles[i].mbEmpty)
					{
						// Walking backward lets RemoveAt drop entries without shifting the indices
						// still to be visited. Every object except the down stairs is destroyed,
						// and the stairs are enabled if the save says the player holds the key.
						for (int k = t.objectStack.Count - 1; k >= 0; k--)
						{
							if(t.objectStack[k] != null)
							{
								if (t.objectStack[k].GetComponent<TileObject>().tileObjectType != TileObjectType.StairsDown)
								{
									MonoBehaviour.Destroy(t.objectStack[k]);
									t.objectStack.RemoveAt(k);
								}
								else if (t.objectStack[k].GetComponent<TileObject>().tileObjectType == TileObjectType.StairsDown && serialize.hasKey)
								{
									t.objectStack[k].GetComponent<StairsDown>().EnableStairs(true);
								}
								else if (t.objectStack[k].GetComponent<TileObject>().tileObjectType == TileObjectType.Chest && t.objectStack[k].GetComponent<UISprite>() != null)
								{
									t.objectStack[k].GetComponent<UISprite>().spriteName = "tilechestopen01";
								}
								
								t.objectStack.TrimExcess();
							}
						}
					}
					else if (t.GetObjectsOfType(TileObjectType.Enemy).Count > 0 && serialize.mTiles[i].mEnemy == null)
					{
						// The save held no enemy for this open tile, but Initialize placed one, so
						// it is removed.
						t.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>().DestroyWithoutJSON();
					}

					if (serialize.mTiles[i].mTreasure != null && t.GetObjectsOfType(TileObjectType.Chest).Count > 0)
					{
						t.GetObjectsOfType(TileObjectType.Chest)[0].GetComponent<TileChest>().appearTreasureID = serialize.mTiles[i].mTreasure.mAppearTreasureID;
						Debug.Log("SerializeManager LoadGame mAppearTreasureID:" + serialize.mTiles[i].mTreasure.mAppearTreasureID);
					}
					
					// A saved item keeps its reactivation countdown; an item placed by Initialize
					// with no saved entry is destroyed.
					if(t.GetObjectsOfType(TileObjectType.Item).Count > 0)
					{
						TileItem tileItem = t.GetObjectsOfType(TileObjectType.Item)[0].GetComponent<TileItem>();
						if (serialize.mTiles[i].mTileItem != null)
						{
							tileItem.mReactivateTurns = serialize.mTiles[i].mTileItem.mReactivateTurns;
						}
						else
						{
							MonoBehaviour.Destroy(tileItem.gameObject);
						}
					}
				}
				else
				{
					// Closed tiles get the same item handling before they are closed again.
					if(t.GetObjectsOfType(TileObjectType.Item).Count > 0)
					{
						TileItem tileItem = t.GetObjectsOfType(TileObjectType.Item)[0].GetComponent<TileItem>();
						if (serialize.mTiles[i].mTileItem != null)
						{
							tileItem.mReactivateTurns = serialize.mTiles[i].mTileItem.mReactivateTurns;
						}
						else
						{
							MonoBehaviour.Destroy(tileItem.gameObject);
						}
					}
					t.CloseTile();
				}
				// Restored for every tile, whether it was open or closed.
				t.mbCreatedObjects = serialize.mTiles[i].createdObjects;
			}
		}

		if(!(serialize.movingNextFloor))
		{
			// Initialize Mana Fog on Labyrinth before UpdateLabyrinth called.
			labyrinth.isEnableManaFogSystem = serialize.isEnableManaFogSystem;
			labyrinth.isGetManaFog = serialize.isGetManaFog;
			labyrinth.isOnManFog = serialize.isOnManFog;
			labyrinth.addManaFogSkillBoost = serialize.addManaFogSkillBoost;
			labyrinth.SetManaFogPosition(serialize.manaFogRow, serialize.manaFogCol);
		}

		labyrinth.isDisableGBGenerateFog = serialize.isDisableGBGenerateFog;

		// Refreshes the labyrinth after all tiles and fog flags are in place; the initializing
		// flag is released only after this call.
		labyrinth.UpdateLabyrinth(false);

		labyrinth.mbInitializingFloor = false;
		// Uses the health that was set right after Initialize.
		player.UpdateHealthIndicator(player.health, false);
		player.currentCombo = serialize.mCurrentCombo;
		if(!(serialize.movingNextFloor))
		{
			player.row = serialize.mPlayerRow;
			player.col = serialize.mPlayerCol;
		}
		player.continueCount = serialize.mContinueCount;
		player.mbHasKey = serialize.hasKey;
		player.floorNumber = serialize.mPlayerFloor;
		player.money = serialize.gold;
		player.startRaidTurnCount = serialize.mPlayerStartRaidTurnCount;
		player.currentRaidTurnCount = serialize.mPlayerCurrentRaidTurnCount;
		player.mbLoaded = true;

		// Boost values and the ready and deck card names are stored on the player as raw saved
		// values; they are not applied here.
		player.serializedBoostValues = serialize.mPlayerExperience;
		player.serializedReadyValues = serialize.readyArray;
		player.serializedDeckValues = serialize.deckArray;
		player.mCurrentMonsterAttackElementIndex = serialize.mCurrentMonsterAttackElementIndex;

		player.serializedCombo = serialize.mCurrentCombo;

		// Cleared first so that loading does not stack restored buffs on existing ones.
		player.buffs.Clear();
		for (int i = 0; i < serialize.buffArray.Count; i++)
		{
			BuffSerialize bufStr = serialize.buffArray[i];
			Buff newBuff = new Buff(bufStr);
			player.AddBuff(newBuff);
		}

		if(!(serialize.movingNextFloor))
		{
			// Each shield's element string is turned back into an Element, the reverse of
			// GetStringFromElementType in SaveGame.
			for (int i = 0; i < serialize.meatShieldSerialize.Count; i++)
			{
				MeatShieldSerialize shield = serialize.meatShieldSerialize[i];
				Element element = MonsterManager.GetElementTypeFromString(shield.element);
				player.CreateMeatShield(shield.health, element, shield.row, shield.col);
			}
		
			// The sprite is snapped to the tile only for a non-negative position, and its local z
			// is then forced to zero.
			if(player.row >= 0 && player.col >= 0)
			{
				player.playerSprite.transform.position = labyrinth.mTiles[player.row, player.col].transform.position;
			}
			Vector3 playerSpriteLocPos = player.playerSprite.transform.localPosition;
			playerSpriteLocPos.z = 0.0f;
			player.playerSprite.transform.localPosition = playerSpriteLocPos;
			
			player.currentDirection = serialize.mPlayerDirection;
			player.FaceCurrentDirection();
		}
		
		// The action log is restored only when one was saved.
		if(!string.IsNullOrEmpty(serialize.labyrinthActionJSON))
		{
			InGameLogManager.GetInstance().LoadLog(serialize.labyrinthActionJSON);
		}

		if(LabyrinthMissionManager.GetInstance() != null)
		{
			LabyrinthMissionManager.GetInstance().DeserializeValues(serialize.labyrinthMissionValues);
		}

		PlayerPrefs.Save();
		player.UpdateLabels(false);

		Labyrinth.GetInstance().PlayBGMForCurrentTheme();
		// The labyrinth is refreshed a second time, now with the player's position set, and mana
		// fog is loaded after it.
		Labyrinth.GetInstance().UpdateLabyrinth(false);
		if(!(serialize.movingNextFloor))
		{
			Labyrinth.GetInstance().LoadManaFog(serialize.manaFogRow, serialize.manaFogCol);
		}

		// If player saved dead, restart as dead
		if (player.health <= 0)
		{
			// End states are checked in order: a dead player goes to game over; a raid with no
			// turns left ends in game over unless this is the last floor with no other bosses,
			// where it finishes instead; a saved victory finishes. For example, a raid with
			// maxFloor 3, floor 3, no other bosses and 0 turns calls FinishLabyrinth.
			player.PlayDamageAnimation(true);
			player.mPlayerSprite.GetComponent<SsSprite>().EndFrame = 30f;
			player.mPlayerCollider.GetComponent<PlayerSprite>().SetComboParticle(false);
			Labyrinth.GetInstance().StartGameOver();
		}
		else if (labyrinth.IsRaid() && player.currentRaidTurnCount <= 0)
		{
			if (Player.GetInstance().floorNumber < labyrinth.maxFloor || labyrinth.HasOtherBosses())
			{
				labyrinth.StartGameOver();
			}
			else
			{
				labyrinth.FinishLabyrinth();
			}
		}
		else if (labyrinth.mbVictory)
		{
			Labyrinth.GetInstance().FinishLabyrinth();
		}
		Labyrinth.GetInstance().RemoveSkillWindow();
		mbLoading = false;
	}
	
	//json한번에 보내기
	public void
	SaveGame(bool inbLevelOnly = false)
	{
		// Nothing is saved during the ENTER_LABYRINTH tutorial step or while saving is disabled.
		if(AppInfo.tutorialProgress == (int)AppInfo.TutorialProgress.ENTER_LABYRINTH ||
		   mbEnableSaveLoad == false)
		{
			return;
		}

		SerializeObject serialize = new SerializeObject();
		
		// A level-only save stores only the labyrinth JSON already held by ProfileManager and sets
		// both flags, so the next LoadGame rebuilds floor 1 from it.
		if (inbLevelOnly)
		{
			serialize.levelOnly = true;
			serialize.mLabyrinthJSONFull = ProfileManager.GetInstance().mJSONToLoad;
			string jsonString = JsonMapper.ToJson(serialize);
			PlayerPrefs.SetString("SaveData", jsonString);
			PlayerPrefs.SetInt("LoadLevelFromJSON", 1);
			PlayerPrefs.SetInt("LoadOnStart", 1);
			PlayerPrefs.Save();
			return;
		}
		
		Labyrinth labyrinth = Labyrinth.GetInstance();

		// Nothing is saved until the tile grid exists.
		if (labyrinth == null || labyrinth.mTiles == null || labyrinth.mTiles[0, 0] == null)
		{
			return;
		}
		
		//DO NOT save while initializing floor
		if (labyrinth.mbInitializingFloor)
		{
			return;
		}
		
		if (labyrinth.mJSONLabyrinthData.region_id == "tutorial" && AppInfo.tutorialProgress == (int)AppInfo.TutorialProgress.ENTER_LABYRINTH)
		{
			return;
		}

		serialize.bossUIShown = Labyrinth.GetInstance().mbBossUIShown;

		serialize.isEnableManaFogSystem = labyrinth.isEnableManaFogSystem;
		serialize.isGetManaFog = labyrinth.isGetManaFog;
		serialize.isOnManFog = labyrinth.isOnManFog;
		serialize.addManaFogSkillBoost = labyrinth.addManaFogSkillBoost;
		serialize.manaFogRow = labyrinth.manaFogRow;
		serialize.manaFogCol = labyrinth.manaFogCol;

		serialize.isDisableGBGenerateFog = labyrinth.isDisableGBGenerateFog;
		
		Player player = Player.GetInstance();


		// Walks a fixed 5x6 grid, giving 30 tile entries; each entry carries its row and column,
		// which LoadGame uses to find the tile again.
		for (int i = 0; i < 5; i++)
		{
			for (int j = 0; j < 6; j++)
			{
				Tile tile = labyrinth.mTiles[i, j].GetComponent<Tile>();

				TileSerialize ti = new TileSerialize();
				ti.opened = tile.open;
				ti.createdObjects = tile.mbCreatedObjects;
				ti.mRow = i;
				ti.mCol = j;
				ti.hasKey = tile.mbHasKey;
				//json 보낼 때 몬스터 첨
				if (tile.GetObjectsOfType(TileObjectType.Enemy).Count > 0)
				{
					Enemy e = tile.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>();

					EnemySerialize es = new EnemySerialize();
					// Only the first enemy on a tile is saved.
					es.mAwake = e.awake;
					es.mHealth = e.health;
					es.mWaitTurn = e.waitTime;
					es.mAppearMonsterID = e.appearMonsterID;
					es.enemyLuaTableName = e.enemyLuaTableName;
					es.enemyLuaDictionary = new Dictionary<string, string>();
					es.enemyData = e.mEnemyData;
					es.bAttacking = e.mbAttacking;

					string enemyEnemyLuaTableName = e.enemyLuaTableName;

					if(!(string.IsNullOrEmpty(enemyEnemyLuaTableName)))
					{
						LuaInterface.LuaTable table = PLLuaManager.GetInstance().luaContext.GetTable(enemyEnemyLuaTableName);

						System.Collections.Specialized.ListDictionary dict = PLLuaManager.GetInstance().luaContext.GetTableDict(table);

						foreach(System.Collections.DictionaryEntry entry in dict)
						{
							// LoadGame pastes each value into a Lua assignment, so it is kept as Lua text.
							es.enemyLuaDictionary.Add(entry.Key.ToString(), LabyrinthMissionManager.SerializeObjectForLua(entry.Value));
						}
					}
					
					ti.mEnemy = es;
					ti.mbEmpty = false;
					
					Debug.Log("SerializeManager SaveGame mAppearMonsterID:" + es.mAppearMonsterID);
					
					es.buffArray = new List<BuffSerialize>();
					
					foreach (Buff bef in e.buffs)
					{
						BuffSerialize bs = bef.Serialize();
						es.buffArray.Add(bs);
					}
				}
				else if (tile.numTileObjects == 0 || tile.GetObjectsOfType(TileObjectType.StairsDown).Count > 0)
				{
					ti.mbEmpty = true;
				}

				if (tile.GetObjectsOfType(TileObjectType.Chest).Count > 0)
				{
					TileChest tc = tile.GetObjectsOfType(TileObjectType.Chest)[0].GetComponent<TileChest>();
					TreasureSerialize tsz = new TreasureSerialize();
					tsz.mAppearTreasureID = tc.appearTreasureID;
					ti.mTreasure = tsz;
					
					Debug.Log("SerializeManager SaveGame mAppearTreasureID:" + tsz.mAppearTreasureID);
				}
				
				// A tile with no item leaves mTileItem null, which makes LoadGame destroy any item
				// placed there.
				if( tile.GetObjectsOfType(TileObjectType.Item).Count > 0)
				{
					TileItem tileItem = tile.GetObjectsOfType(TileObjectType.Item)[0].GetComponent<TileItem>();
					ti.mTileItem = new TileItemSerialize();
					ti.mTileItem.mReactivateTurns = tileItem.mReactivateTurns;
				}
				
				serialize.mTiles.Add(ti);
			}
		}

		serialize.mPlayerRow = player.row;
		serialize.mPlayerCol = player.col;
		serialize.mPlayerFloor = player.floorNumber;
		serialize.mPlayerDirection = player.currentDirection;
		serialize.hasKey = player.mbHasKey;
		serialize.mPlayerHealth = player.health;
		
		serialize.mCurrentMonsterAttackElementIndex = player.mCurrentMonsterAttackElementIndex;
		
		serialize.mCurrentCombo = player.currentCombo;
		serialize.mContinueCount = player.continueCount;
		serialize.mbVictory = labyrinth.mbVictory;
		serialize.gold = player.money;
		// When this is set, LoadGame skips the restore of tiles, mana fog, position, shields and
		// facing.
		serialize.movingNextFloor = player.movingNextFloor;

		serialize.mPlayerStartRaidTurnCount = player.startRaidTurnCount;
		serialize.mPlayerCurrentRaidTurnCount = player.currentRaidTurnCount;
		
		// The whole labyrinth definition is stored so a load can rebuild the same level; LoadGame
		// passes it on through ProfileManager.mJSONToLoad.
		string labyrinthFull = JsonMapper.ToJson(Labyrinth.GetInstance().mJSONLabyrinthData);

		serialize.mLabyrinthJSONFull = labyrinthFull;
		serialize.mRaidBossLife = ProfileManager.GetInstance().raidBossLife;
		serialize.mRaidBossMaxLife = ProfileManager.GetInstance().raidBossMaxLife;
		
		serialize.mPlayerExperience = player.SerializeBoostValues();

		serialize.readyArray = new List<string>();
		serialize.deckArray = new List<string>();

		MonsterCageController mcc = player.GetMonsterCage();

		// Ready and deck cards are stored by card name; deck cages with no cage or no card are
		// skipped.
		for (int i = 0; i < mcc.NumReady; i++)
		{
			MonsterCage mc = mcc.GetReadyMonsterCageAtIndex(i);
			serialize.readyArray.Add(mc.GetMonsterCard().name);
		}

		for (int i = 0; i < mcc.NumDeck; i++)
		{
			MonsterCage mc = mcc.GetDeckMonsterCageAtIndex(i);
			if (mc != null && mc.GetMonsterCard() != null)
			{
				serialize.deckArray.Add(mc.GetMonsterCard().name);
			}
		}
		
		serialize.buffArray = new List<BuffSerialize>();

		for (int i = 0; i < player.buffs.Count; i++)
		{
			BuffSerialize bs = player.buffs[i].Serialize();
			serialize.buffArray.Add(bs);
		}
		
		serialize.meatShieldSerialize = new List<MeatShieldSerialize>();
		
		List<GameObject> shields = player.mMeatShields;

		// Each shield stores its parent tile position, health and element as a string, and
		// LoadGame recreates the shield from these.
		for (int i = 0; i < shields.Count; i++)
		{
			MeatShieldSerialize m = new MeatShieldSerialize();
			m.row = shields[i].GetComponent<PlayerMeatShield>().parentTile.row;
			m.col = shields[i].GetComponent<PlayerMeatShield>().parentTile.col;
			m.health = shields[i].GetComponent<PlayerMeatShield>().mHealth;
			m.element = MonsterManager.GetStringFromElementType(shields[i].GetComponent<PlayerMeatShield>().element);
			serialize.meatShieldSerialize.Add(m);
		}

		serialize.labyrinthActionJSON = InGameLogManager.GetInstance().GetLabyrinthActionJSON();
		
		if(LabyrinthMissionManager.GetInstance() != null)
		{
			serialize.labyrinthMissionValues = LabyrinthMissionManager.GetInstance().SerializeValues();
		}
		
		// The data and both flags are written, the Lua flag is saved, and PlayerPrefs.Save then
		// writes everything to storage.
		string jsonAll = JsonMapper.ToJson(serialize);
		PlayerPrefs.SetString("SaveData", jsonAll);
		
		PlayerPrefs.SetInt("LoadLevelFromJSON", 1);
		PlayerPrefs.SetInt("LoadOnStart", 1);
		
		PLLuaManager.GetInstance().SaveLuaFlag();
		
		PlayerPrefs.Save();

		Debug.Log("Saving Game");
	}
}
