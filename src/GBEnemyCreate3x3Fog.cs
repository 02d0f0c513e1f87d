/*
 * Closes tiles around the enemy, choosing them at random. The parsed count sets how many of the
 * eligible surrounding tiles are closed. A count above 8 also closes the enemy's own tile and is
 * capped at 8. Eligible tiles must be open, must have no reference tile, and must not be created
 * as an enemy, blocked, stairs-down or player meat shield tile.
 */
using UnityEngine;
using System.Collections.Generic;

public class GBEnemyCreate3x3Fog : GambitCommand 
{
	public int createFogCount;

	public override void InitParams(string paramJson)
	{
		string[] commands = paramJson.Split(',');

		createFogCount = int.Parse(commands[0]);
	}

	public override void PlayAction()
	{
		Debug.LogWarning("createFogCount = " + createFogCount);
		
		Tile enemyTile = GetComponent<Enemy>().parentTile;

		if(createFogCount > 8) {
			enemyTile.CloseTile();
			createFogCount = 8;
		}

		List<GameObject> surroundingTiles = Labyrinth.GetInstance().GetSurroundingTiles(enemyTile.row, enemyTile.col);
		List<Tile> fogOpenTiles = new List<Tile>();
		for (int i = 0; i < surroundingTiles.Count; ++i)
		{
			Tile tile = surroundingTiles[i].GetComponent<Tile>();
			if (tile.open && tile.createTileObjectType != TileObjectType.PlayerMeatShield && tile.createTileObjectType != TileObjectType.Enemy && tile.createTileObjectType != TileObjectType.Blocked && tile.createTileObjectType != TileObjectType.StairsDown && tile.referenceTile == null)
			{
				fogOpenTiles.Add(tile);	
			}
		}

		Debug.LogWarning("fogOpenTiles = " + fogOpenTiles.Count);

		// When the count covers every eligible tile, all are closed without random picks.
		// Otherwise each pick is removed from the list, so no tile is chosen twice; for example, a
		// count of 3 with 5 eligible tiles closes 3 distinct ones.
		if(createFogCount >= fogOpenTiles.Count) {
			foreach(Tile fogOpenTile in fogOpenTiles) {
				fogOpenTile.CloseTile();
			}
		}
		else {
			for (int i = 0; i < createFogCount; ++i)
			{
				if (fogOpenTiles.Count > 0)
				{
					int rand = Random.Range(0, fogOpenTiles.Count);
					fogOpenTiles[rand].CloseTile();
					fogOpenTiles.RemoveAt(rand);
				}
			}
		}

		PlayNextCommand();
	}

	public override void Log()
	{
	}
}
