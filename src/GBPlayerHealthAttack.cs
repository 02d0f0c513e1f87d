/*
 * Damages the selected enemy by a fraction of the caster's health: the player's health when on a
 * Monster, the enemy's own health when on an Enemy.
 */
using UnityEngine;

public class GBPlayerHealthAttack : GBBuff {

	public float modifier;

	public GBPlayerHealthAttack() {

	}

	public override void InitParams(string paramJson) {
		modifier = float.Parse(paramJson);
	}

	public override void PlayAction() {
		int monsterHealth = 0;
		
		if (gameObject.GetComponent<Monster>()) {
			monsterHealth = Player.GetInstance().health;
		} else if (gameObject.GetComponent<Enemy>()) {
			monsterHealth = gameObject.GetComponent<Enemy>().health;
		}
		
		// With modifier 0.5 and health 125, the 62.5 is truncated to 62 damage. With neither
		// component, the damage stays 0.
		monsterHealth = (int)(monsterHealth * modifier);
		
		GameObject enemy = Labyrinth.GetInstance().selectedObject;
		if (enemy == null) {
			PlayNextCommand();
			return;
		}
		
		Enemy enemyComponent = enemy.GetComponent<Enemy>();
		if (enemyComponent != null) {
			// Damage passes Element.None and a null skill id.
			enemyComponent.AddHealth(-monsterHealth, false, Element.None, true, 0, null, false, false);
		}
		
		PlayNextCommand();
	}

	public override void Log() {
		
	}
}
