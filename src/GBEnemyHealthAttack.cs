/*
 * Damages the player by a fraction of the current health of whichever carries this command, a
 * Player or an Enemy. Example: health 80 with modifier 0.25 deals 20. With neither component, the
 * damage is zero.
 */
using UnityEngine;

public class GBEnemyHealthAttack : GBBuff 
{
	public float modifier;

	public override void InitParams(string paramJson)
	{
		modifier = float.Parse(paramJson);
	}

	public override void PlayAction()
	{
		int targetHealth = 0;

		if (gameObject.GetComponent<Player>())
		{
			targetHealth = gameObject.GetComponent<Player>().health;
		}
		else if (gameObject.GetComponent<Enemy>())
		{
			targetHealth = gameObject.GetComponent<Enemy>().health;
		}

		targetHealth = (int)(targetHealth * modifier);

        Player.GetInstance().AddHealth(-targetHealth, true, Element.None, null, null, 0, null, false, false);

		PlayNextCommand();
	}

	public override void Log()
	{
	}
}
