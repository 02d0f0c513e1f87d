/*
 * Adds the parsed amount to the acting enemy's health. A heal sound plays for positive amounts and
 * a damage sound for zero or negative ones, both at the enemy's position.
 */
using UnityEngine;

/// <summary>
/// Handles both damage and healing
/// </summary>
public class GBEnemyRestoreLife : GambitCommand 
{
	public int health;

	public override void InitParams(string paramJson)
	{
		health = int.Parse(paramJson);
	}

	public override void PlayAction()
	{
		Enemy enemy = GetComponent<Enemy>();

		if (health > 0)
		{
            AudioManager.GetInstance().PlaySE("Heal", this.transform.position);
		}
		else
		{
            AudioManager.GetInstance().PlaySE("Damage", this.transform.position);
		}

        enemy.AddHealth(health, false, Element.None, false, 0, GetSkillID(), false, false);

		PlayNextCommand();
	}

	public override void Log()
	{
	}
}
