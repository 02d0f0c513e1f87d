/*
 * Heals one other enemy, picked at random from all enemy objects in the labyrinth, leaving out the
 * acting enemy's own game object. InitParams reads "health,isPercentage". In percentage mode,
 * health is a fraction of the target's maxHealth, so 0.3 on a 200 maximum restores 60. Otherwise
 * it is a flat amount truncated to an int.
 */
using UnityEngine;

/// <summary>
/// Restores a random enemy
/// </summary>
public class GBEnemyRestoreAnotherEnemy : GambitCommand 
{
	public float health;
	public bool isPercentage;

	public override void InitParams(string paramJson)
	{
		string[] commands = paramJson.Split(',');

		// A failed parse leaves zero or false, so the heal becomes zero or falls back to flat
		// mode.
		float.TryParse(commands[0], out health);
		bool.TryParse(commands[1], out isPercentage);
	}

	public override void PlayAction()
	{
		if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("Damage");
		}

		System.Collections.Generic.List<GameObject> enemies = Labyrinth.GetInstance().GetTileObjectsOfType(TileObjectType.Enemy);

		for (int index = 0; index < enemies.Count; index++)
		{
			// Only the first match is removed. If no other enemy remains, nobody is healed, but
			// the sound still plays.
			if (enemies[index] == gameObject)
			{
				enemies.RemoveAt(index);
				break;
			}
		}

		enemies.TrimExcess();

		if (enemies.Count > 0)
		{
			Enemy chosenEnemy = enemies[Random.Range(0, enemies.Count)].GetComponent<Enemy>();

			int healthRestored = (int)health;

			if (isPercentage)
			{
				healthRestored = (int)(chosenEnemy.maxHealth * health);
			}

            chosenEnemy.AddHealth(healthRestored, false, Element.None, false, 0, GetSkillID(), false, false);
		}

		PlayNextCommand();
	}

	public override void Log()
	{
	}
}
