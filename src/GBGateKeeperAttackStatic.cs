/*
 * Makes sure one tile on the 5 by 6 grid carries the key, reveals that tile and strikes any enemy
 * on it with a fixed elemental hit. The first scan looks for a tile that already holds the key. If
 * none is found, the key is placed on a random candidate tile. The second scan finds the key tile
 * and opens it if it is closed. The hit and one of two popups then follow, depending on whether an
 * enemy stands there.
 */
using UnityEngine;
using System.Collections.Generic;

public class GBGateKeeperAttackStatic : GambitCommand 
{
	public Element element;
	public int damage;
	public bool bIgnoreDefense;

	public override void InitParams(string paramJson)
	{
		string[] commands = paramJson.Split(',');
		element = MonsterManager.GetElementTypeFromString(commands[0]);
		damage = int.Parse(commands[1]);

		// The third field is optional; without it, bIgnoreDefense stays false.
		if (commands.Length > 2)
		{
			bIgnoreDefense = bool.Parse(commands[2]);
		}
	}

	public override void PlayAction()
	{
		if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("Damage");
		}

		Tile openedTile = null;
		bool foundHasKey = false;

        Labyrinth labyrinth = Labyrinth.GetInstance();
        List<Tile> unopenedTiles = new List<Tile>();
		for (int h = 0; h < 5; h++)
		{
			for (int w = 0; w < 6; w++)
			{
                Tile tile = labyrinth.mTiles[h, w].GetComponent<Tile>();
                // Tiles whose mTileData.m is below zero are ignored in both scans. Candidates for
                // a new key are closed tiles, or open tiles with no enemy or only one at zero
                // health.
                if (tile.mTileData.m > -1)
                {
                    if ((tile.open && (tile.GetObjectsOfType(TileObjectType.Enemy).Count == 0 || tile.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>().health == 0)) ||
                        tile.open == false)
                    {
                        unopenedTiles.Add(labyrinth.mTiles[h, w].GetComponent<Tile>());
                    }
                
                    
                    if (tile.mbHasKey)
                    {
                        foundHasKey = true;
                        // This break leaves only the inner loop; the flag checked below then ends
                        // the outer loop.
                        break;
                    }
                }
            }

			if (foundHasKey)
			{
				break;
			}
		}

		if (!foundHasKey && unopenedTiles.Count > 0)
		{
            unopenedTiles[Random.Range(0, unopenedTiles.Count)].mbHasKey = true;
        }

		for (int h = 0; h < 5; h++)
		{
			for (int w = 0; w < 6; w++)
            {
                if (Labyrinth.GetInstance().mTiles[h, w].GetComponent<Tile>().mTileData.m > -1 && Labyrinth.GetInstance().mTiles[h, w].GetComponent<Tile>().mbHasKey)
				{
					openedTile = Labyrinth.GetInstance().mTiles[h, w].GetComponent<Tile>();
					if (!openedTile.open)
						openedTile.OpenTile(false ,true, false, true, false, false, true);
					break;
				}
			}
		}


		// The hit and the first popup need an enemy on the key tile. Otherwise, including when no
		// key tile exists, the second popup shows instead.
		if (openedTile != null && openedTile.objectStack.Count > 0 && openedTile.GetObjectsOfType(TileObjectType.Enemy).Count > 0)
		{
			Enemy enemy = openedTile.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>();
			if (enemy != null)
			{
                enemy.AddHealth(-damage, true, element, true, 0, GetSkillID(), false, bIgnoreDefense);
			}
			InGameUIController.GetInstance().ShowPopup(string.Empty, "ボスへの道が開かれる！", 0f, -1f, null, false);

		}
		else
		{
			InGameUIController.GetInstance().ShowPopup(string.Empty, "ボスへの道はすでに開かれている！", 0f, -1f, null, false);
		}

		PlayNextCommand();
	}

	public override void Log()
	{
	}
}
