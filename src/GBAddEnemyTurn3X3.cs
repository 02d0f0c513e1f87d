/*
 * Outside PvP, plays a damage sound and adds wait turns to every enemy on a centre tile and its
 * surrounding tiles. The centre comes from the labyrinth's selection mode: the selected enemy's
 * tile, the selected tile, or otherwise the player's current tile. Enemies are gathered into a
 * list before any turns are added, and an enemy already in the list is not added again, so one
 * reached through several tiles is delayed only once.
 */
using UnityEngine;
using System.Collections.Generic;

public class GBAddEnemyTurn3X3 : GambitCommand
{
	public int addTurnValue;
	
	public override void InitParams(string paramJson)
	{
		string[] p = paramJson.Split(',');
		// Only the first comma-separated value is used; any further values are ignored.
		addTurnValue = int.Parse(p[0]);
	}
	
	public override void PlayAction()
	{
		if( Labyrinth.GetInstance().IsPvp())
        {
			PlayNextCommand();
			return ;
		}
		
        if(AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("Damage");
        }
		
		Labyrinth lab = Labyrinth.GetInstance();
		Tile myTile = null;
		if( lab.mSelectTarget == SelectTarget.Enemy)
		{
			if(lab.selectedObject == null)
			{
				PlayNextCommand();
				return ;
			}
			
			myTile = lab.selectedObject.GetComponent<Enemy>().parentTile;
		}
		else if( lab.mSelectTarget == SelectTarget.Tile)
		{
			if(lab.selectedObject == null)
			{
				PlayNextCommand();
				return ;
			}
			myTile = lab.selectedObject.GetComponent<Tile>();
		}
		else
		{
			//Player
			myTile = Player.GetInstance().GetCurrentTile();
		}
						
		List<GameObject> tiles = lab.GetSurroundingTiles( myTile.row, myTile.col, false);


		List<Enemy> enemyTiles = new List<Enemy>();
		for (int i = 0; i < tiles.Count; ++i)
		{
			Tile thisTile = tiles[i].GetComponent<Tile>();
			
			// Tiles with a reference tile are read through the referenced tile.
			if(thisTile.referenceTile != null)
			{
				thisTile = thisTile.referenceTile.GetComponent<Tile>();
			}
			
			if (thisTile.GetObjectsOfType(TileObjectType.Enemy).Count > 0 && !enemyTiles.Contains(thisTile.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>()))
			{
				enemyTiles.Add(thisTile.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>());
			}
		}
		
		// The centre tile is checked separately, with the same duplicate check.
		if ( myTile.GetObjectsOfType(TileObjectType.Enemy).Count > 0 && !enemyTiles.Contains(myTile.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>()))
		{
			enemyTiles.Add(myTile.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>());
		}

		
		
		for (int i = 0; i < enemyTiles.Count; ++i)
		{
			enemyTiles[i].AddWaitTime(addTurnValue);
		}

		
		PlayNextCommand();
	}
	
	public override void Log()
	{
		
	}


}
