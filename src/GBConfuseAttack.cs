/*
 * Makes the enemy carrying this command hit either the player or a randomly chosen enemy, for its
 * attack times a boost.
 */
using System;
using UnityEngine;

public class GBConfuseAttack : GambitCommand
{
	public string target = "Player";
	public float boost = 1f;
	
	public override void InitParams (string paramJson)
	{
		string[] split = paramJson.Split(',');
		target = split[0];
		boost = float.Parse(split[1]);
	}
	
	public override void PlayAction ()
	{
		// Without an Enemy component there is no attack to scale, so the action only continues.
		var enemy = GetComponent<Enemy>();
		if(enemy == null) {
			PlayNextCommand();
			return;
		}

		// Truncated toward zero, so attack 30 and boost 1.5 give 45, and attack 5 and boost 0.3
		// give 1.
		var amount = (int)(enemy.GetAttack() * boost);
		// A target other than "Player" or "Enemy" deals no damage.
		switch(target) {
		case "Player":
			Player.GetInstance().AddHealth(-amount, true, Element.None, null, enemy, 0, GetSkillID());
			break;
		case "Enemy":
			var enemies = Labyrinth.GetInstance().GetTileObjectsOfType(TileObjectType.Enemy);
			enemies.TrimExcess();
			if(enemies.Count > 0) {
				// Random.Range with int bounds excludes the upper bound, so every index from 0 to
				// Count-1 can be picked.
				var victim = enemies[UnityEngine.Random.Range(0, enemies.Count)].GetComponent<Enemy>();
				if(victim != null)
					victim.AddHealth(-amount, true, Element.None, true, 0, GetSkillID(), false, false);
			}
			break;
		}
		PlayNextCommand();
	}
	
	public override void Log ()
	{
	}
}
