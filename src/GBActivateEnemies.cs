/*
 * Gambit command that opens the closed tiles around the enemy it is attached to and wakes any
 * sleeping enemy on them, then hands control to the next command. When the archetype is wider or
 * taller than one cell, the surrounding tiles of the cells one row down, one column right and
 * diagonally down-right are merged in, and duplicates are skipped.
 */
using UnityEngine;

public class GBActivateEnemies : GambitCommand
{
	public override void InitParams(string paramJson)
	{
	}
	
	public override void PlayAction()
	{
		Enemy currEnemy = gameObject.GetComponent<Enemy>();
		Tile activeTile = currEnemy.parentTile;
		Labyrinth lab = Labyrinth.GetInstance();
		
		MonsterArchetype arch = currEnemy.GetArchetype();
		
		System.Collections.Generic.List<GameObject> tiles = lab.GetSurroundingTiles(activeTile.row, activeTile.col, false);
		if (arch.mWidth > 1 || arch.mHeight > 1)
		{
			System.Collections.Generic.List<GameObject> moreTiles = new System.Collections.Generic.List<GameObject>();
			moreTiles.AddRange( lab.GetSurroundingTiles(activeTile.row + 1, activeTile.col, false) );
			moreTiles.AddRange( lab.GetSurroundingTiles(activeTile.row, activeTile.col + 1, false) );
			moreTiles.AddRange( lab.GetSurroundingTiles(activeTile.row + 1, activeTile.col + 1, false) );
			
			for (int i = 0; i < moreTiles.Count; ++i)
			{
				if (!tiles.Contains(moreTiles[i]))
					tiles.Add(moreTiles[i]);
			}
		}
		
		for (int i = 0; i < tiles.Count; ++i)
		{
			Tile thisTile = tiles[i].GetComponent<Tile>();
			// A tile with a reference tile is handled through that referenced tile, so opening and
			// waking act on it instead.
			if(thisTile.referenceTile != null)
			{
				thisTile = thisTile.referenceTile.GetComponent<Tile>();
			}
			
			// Closed tiles are opened only when their mTileData.m is not -1.
			if (!thisTile.open && thisTile.mTileData.m != -1)
			{
				thisTile.OpenTile(false, true, false, true, false, false, true);
			}
			// Only the first enemy listed on a tile is checked and woken.
			if (thisTile.GetObjectsOfType(TileObjectType.Enemy).Count > 0 && !thisTile.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>().awake)
			{
				thisTile.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>().WakeEnemy(true, true);
			}
		}
		

		PlayNextCommand();
	}
	
	public override void Log()
	{
		
	}
}
