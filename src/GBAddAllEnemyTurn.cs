/*
 * Outside PvP, wakes every enemy on the labyrinth's enemy tiles and adds a parsed number of wait
 * turns to each, then continues to the next command.
 */
using UnityEngine;
using System.Collections.Generic;

public class GBAddAllEnemyTurn : GambitCommand
{
	int numTurnsToAdd = 1;
	
	public override void InitParams(string paramJson)
	{
		// The whole parameter string must be an integer, or int.Parse throws.
		numTurnsToAdd = int.Parse(paramJson);
	}
	
	public override void PlayAction()
	{
		if( Labyrinth.GetInstance().IsPvp())
		{
			PlayNextCommand();
			return;
		}
		
		List<GameObject> tilesWithEnemies = Labyrinth.GetInstance().GetTilesWithObjectTypes(TileObjectType.Enemy);
		for (int i = 0; i < tilesWithEnemies.Count; ++i)
		{
			Tile tile = tilesWithEnemies[i].GetComponent<Tile>();
			Enemy enemy = tile.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>();
			if (!enemy.awake)
			{
				enemy.WakeEnemy(true, true);
			}
			enemy.AddWaitTime(numTurnsToAdd);
		}
		
		PlayNextCommand();
	}
	
	public override void Log()
	{
		
	}
}
