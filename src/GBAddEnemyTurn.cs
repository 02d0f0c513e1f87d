/*
 * Adds wait turns to the selected object if it has an Enemy component, waking it first; in PvP or
 * with nothing selected it just moves on to the next command.
 */
using UnityEngine;

public class GBAddEnemyTurn : GambitCommand
{
	int numTurnsToAdd = 1;
	
	public override void InitParams(string paramJson)
	{
		numTurnsToAdd = int.Parse(paramJson);
	}
	
	public override void PlayAction()
	{
		if( Labyrinth.GetInstance().IsPvp())
		{
			PlayNextCommand();
			return;
		}
		
		GameObject targetObject = Labyrinth.GetInstance().selectedObject;
		
		if( targetObject == null)
		{
			PlayNextCommand();
			return;
		}
		
		Enemy enemy = targetObject.GetComponent<Enemy>();
		if( enemy != null)
		{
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
