/*
 * Enemy area attack that damages every other enemy and the player on the tiles around the
 * attacker. The search area is the surroundings of the parent tile. For multi-tile monsters, it is
 * widened with the surroundings of the other three cells of a 2x2 block, and duplicates are
 * dropped. Tiles that point to a reference tile are resolved to it, so a multi-tile enemy is found
 * through any of its cells yet collected once. The attacker itself is excluded, and the player is
 * spared in PvP.
 */
using UnityEngine;
using System.Collections.Generic;

public class GBEnemyAreaAttackIncludeEnemy : GambitCommand 
{
	public float power;
    private Element element;

	public override void InitParams(string paramJson)
	{
		string[] commands = paramJson.Split(',');
		if (commands.Length > 0 && !float.TryParse(commands[0], out power))
		{
			Debug.LogError("Invalid Param Detected = " + paramJson);
			power = 0;
		}

        if (commands.Length > 1)
        {
            element = MonsterManager.GetElementTypeFromString(commands[1]);
        }
	}

	public override void PlayAction()
	{
		Enemy enemy = GetComponent<Enemy>();
		float damage = enemy.mEnemyData.damage * power;
		Tile enemyTile = enemy.parentTile;
		Tile playerTile = Player.GetInstance().GetCurrentTile();
		Labyrinth labyrinth = Labyrinth.GetInstance();

		MonsterArchetype archetype = enemy.GetArchetype();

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

		bool playerFound = false;
		List<Enemy> enemiesToHit = new List<Enemy>();
		for (int index = 0; index < surroundingTiles.Count; ++index)
		{
			Tile tile = surroundingTiles[index].GetComponent<Tile>();

			if (tile.referenceTile != null)
			{
				tile = tile.referenceTile.GetComponent<Tile>();
			}

			if (tile.GetObjectsOfType(TileObjectType.Enemy).Count > 0)
			{
                // Only the first enemy object on a tile is considered.
                Enemy TargetEnemy = tile.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>();

                if (TargetEnemy && 
					enemiesToHit.Contains(TargetEnemy) == false &&
					TargetEnemy != enemy)
                {
					enemiesToHit.Add(TargetEnemy);
                }
			}

			if (tile == playerTile)
			{
				playerFound = true;
			}
		}

		for (int index = 0; index < enemiesToHit.Count; ++index)
		{
			// Every target takes the same truncated damage, and enemies are hit before the player.
			// For example, a damage stat of 40 with power 1.5 deals 60 to each.
			enemiesToHit[index].AddHealth(-((int)damage), true, element, true, 0, GetSkillID(), false, false);
		}
		if (playerFound && !Labyrinth.GetInstance().IsPvp())
		{
			Player.GetInstance().AddHealth(-((int)damage), true, element, null, enemy, 0, GetSkillID(), false, false);
		}

		PlayNextCommand();
	}
}
