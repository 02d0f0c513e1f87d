/*
 * Passes the enemy's mLastDamage value and element to the player's AddHealth. This is skipped
 * while the player is invisible.
 */
using UnityEngine;

public class GBEnemyCounter : GambitCommand 
{
	public override void PlayAction()
	{
		Enemy enemy = GetComponent<Enemy>();

		if (!Player.GetInstance().invisible)
		{
            Player.GetInstance().AddHealth(enemy.mLastDamage, true, enemy.mElement, null, enemy, 0, null, false, false);
		}
		PlayNextCommand();
		
	}
	public override void Log()
	{
		
	}
}
