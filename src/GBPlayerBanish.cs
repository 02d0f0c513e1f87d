/*
 * With probability killChance, deals damage equal to the selected enemy's max health. The damage
 * sound plays whenever AudioManager exists and an object is selected, and the chain continues
 * either way.
 */
using UnityEngine;
using System;

public class GBPlayerBanish : GambitCommand {

	public float killChance;
	
	public GBPlayerBanish() {
		
	}

	public override void InitParams(string paramJson) {
		killChance = float.Parse(paramJson);
	}
	
	public override void PlayAction() {
		GameObject enemy = Labyrinth.GetInstance().selectedObject;
		if (enemy == null) {
			PlayNextCommand();
			return;
		}

		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("Damage", 1.0f, 1.0f, 0.0f, 0.0f);
		}
		
		Enemy enemyComponent = enemy.GetComponent<Enemy>();
		if (enemyComponent != null) {

			// The float Range includes both ends, so killChance 0.25 kills on roughly one roll in
			// four and 0 never kills.
			if (UnityEngine.Random.Range(0.0f, 1.0f) < killChance) {
				enemyComponent.AddHealth(-enemyComponent.maxHealth, false, Element.None, true, 0, null, false, false);
			}
		}
		
		PlayNextCommand();
	}
	
	public override void Log() {
		
	}
}
