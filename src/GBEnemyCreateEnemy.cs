/*
 * Summons a new enemy beside the acting enemy, outside PvP. InitParams expects exactly
 * "monsterID,maxHP,attack,armor,waitturns". PlayAction gathers the surrounding tiles, widened to a
 * 2x2 footprint for multi-tile monsters. It keeps only open, empty tiles that are not the player's
 * tile, the enemy's tile, an exit or a player meat shield spot, and picks one at random. The new
 * enemy copies the caller's data with the parsed stats, no boss flags and no exp or gold, and is
 * registered with the mission manager as an additional enemy. A popup reports either outcome.
 */
using UnityEngine;
using System.Collections.Generic;

public class GBEnemyCreateEnemy : GambitCommand 
{
	public string monsterID = string.Empty;
	public int maxHP;
	public int attack;
	public int armor;
	public int waitturns;

	public override void InitParams(string paramJson)
	{
		string[] commands = paramJson.Split(',');

		monsterID = commands[0];
		maxHP = int.Parse(commands[1]);
		attack = int.Parse(commands[2]);
		armor = int.Parse(commands[3]);
		waitturns = int.Parse(commands[4]);
	}

	public override void PlayAction()
	{
		// In PvP, the command does nothing except advance the chain.
		if (Labyrinth.GetInstance().IsPvp())
		{
			PlayNextCommand();
			return;
		}

		Enemy enemy = GetComponent<Enemy>();
		Tile enemyTile = enemy.parentTile;
		Tile playerTile = Player.GetInstance().GetCurrentTile();
		Labyrinth labyrinth = Labyrinth.GetInstance();

		MonsterArchetype archetype =enemy.GetArchetype();

		List<GameObject> surroundingTiles = labyrinth.GetSurroundingTiles(enemyTile.row, enemyTile.col);
		if (archetype.mWidth > 1 || archetype.mHeight > 1)
		{
			List<GameObject> sideBySideTiles = new List<GameObject>();
			sideBySideTiles.AddRange(labyrinth.GetSurroundingTiles(enemyTile.row + 1, enemyTile.col));
			sideBySideTiles.AddRange(labyrinth.GetSurroundingTiles(enemyTile.row, enemyTile.col + 1));
			sideBySideTiles.AddRange(labyrinth.GetSurroundingTiles(enemyTile.row + 1, enemyTile.col + 1));

			for (int index = 0; index < sideBySideTiles.Count; index++)
			{
				if (!surroundingTiles.Contains(sideBySideTiles[index]))
				{
					surroundingTiles.Add(sideBySideTiles[index]);
				}
			}
		}

		List<Tile> availableSummonTiles = new List<Tile>();
		for (int i = 0; i < surroundingTiles.Count; ++i)
		{
			Tile tile = surroundingTiles[i].GetComponent<Tile>();

			if (tile.open && tile.empty && tile != playerTile && tile != enemyTile && tile.referenceTile != enemyTile.gameObject &&
                tile.mTileData.IsExit() == false && !Player.GetInstance().IsPlayerMeatShieldOnTile(tile))
			{
				// A list count is never below zero, so every tile with a reference tile is skipped
				// here. Only free-standing tiles become candidates.
				if (tile.referenceTile != null)
				{
					if (tile.referenceTile.GetComponent<Tile>().GetObjectsOfType(TileObjectType.Enemy).Count >= 0)
					{
						continue;
					}
				}
				availableSummonTiles.Add(tile);
			}
		}

		if (availableSummonTiles.Count > 0)
		{
			Tile chosenSummonTile = availableSummonTiles[Random.Range(0, availableSummonTiles.Count)];

            // The chosen tile's dI, dS and dM strings and its dG value are cleared before the
            // enemy object is created on it.
            chosenSummonTile.mTileData.dI = string.Empty;
            chosenSummonTile.mTileData.dS = string.Empty;
            chosenSummonTile.mTileData.dM = string.Empty;
            chosenSummonTile.mTileData.dG = 0;

            GameObject enemyObject = TileObjectFactory.GetInstance().CreateTileObjectFromType(chosenSummonTile, TileObjectType.Enemy, true);
            chosenSummonTile.objectStack.Add(enemyObject);
            enemyObject.transform.parent = chosenSummonTile.transform.parent;

			int gold = 0;
			int.TryParse(enemyTile.createTileData, out gold);

			enemyObject.GetComponent<Enemy>().mIndexToUse = -1;

			// The summon gets its own EnemyData object, filled by Copy from the summoner's. The
			// parsed values then overwrite monsterID, life, maxLife, damage, armor and waitTurn,
			// and both boss flags are cleared.
			EnemyData newEnemyData = new EnemyData();
			newEnemyData.Copy(enemy.mEnemyData);
			newEnemyData.monsterID = monsterID;
			newEnemyData.isBoss = false;
            newEnemyData.isBossParts = false;
            newEnemyData.life = maxHP;
            newEnemyData.maxLife = maxHP;
			newEnemyData.damage = attack;
			newEnemyData.armor = armor;
			newEnemyData.waitTurn = waitturns;

			Enemy newEnemy = enemyObject.GetComponent<Enemy>();
			newEnemy.mEnemyData = newEnemyData;
            newEnemy.mEnemyData.exp = 0;
            newEnemy.mEnemyData.gold = 0;
            // OnCreate runs only after the new data is assigned. After it, gambitPlayer is set to
            // null, the enemy is flagged as a clone, and it is woken.
            newEnemy.OnCreate(chosenSummonTile);
			newEnemy.gambitPlayer = null;
            newEnemy.mbIsClone = true;
            newEnemy.WakeEnemy(false, true);

            // We need to save additional enemies because Additional Enemies are used to store enemies that were not in the company king's company so we can update them in the BF. 
            // So, if we don't save it, the monster will not appear in the BF.
            if(LabyrinthMissionManager.GetInstance() != null) {
                LabyrinthMissionManager.GetInstance().AddAdditionalEnemy(Player.GetInstance().floorNumber, newEnemyData);
            }

            // The success popup shows only when a tile was found; the other branch shows a
            // different message, and both then continue the chain.
            InGameUIController.GetInstance().ShowPopup(string.Empty, "モンスターが現れた", 0f, -1f, null, false);
        }
        else
        {
            InGameUIController.GetInstance().ShowPopup(string.Empty, "モンスターは現れなかった", 0f, -1f, null, false);
        }

        PlayNextCommand();
    }

    public override void Log()
    {
        Debug.Log("PlayGambitEnemyCloneSelf");
    }
}
