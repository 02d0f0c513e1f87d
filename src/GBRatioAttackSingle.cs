/*
 * Deals damage equal to a fraction of the selected enemy's current health, tagged with this
 * command's skill id, then continues the chain.
 */
using UnityEngine;
using System;

public class GBRatioAttackSingle : GambitCommand {

	public float ratio;

	public GBRatioAttackSingle() {
		
	}

	public override void InitParams(string paramJson) {
		string[] tmp = paramJson.Split(',');
		ratio = float.Parse(tmp[0]);
	}
	
	public override void PlayAction() {
		GameObject enemy = Labyrinth.GetInstance().selectedObject;
		if (enemy == null) {
			PlayNextCommand();
			return;
		}

		Enemy enemyComponent = enemy.GetComponent<Enemy>();
		if (enemyComponent != null) {
			// With ratio 0.3 and health 47, the 14.1 truncates to 14 damage. At health 3 it
			// truncates to 0, so the attack does nothing.
			int healthRatio = (int)(enemyComponent.health * ratio);
			enemyComponent.AddHealth(-healthRatio, true, Element.None, true, 0, GetSkillID(), false, true);
		}
		
		PlayNextCommand();
	}
	
	public override void Log() {
		
	}
}
