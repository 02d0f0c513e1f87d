/*
 * Single enemy attack on the player: the enemy's damage stat times the parsed power, truncated,
 * dealt with no element. An unparsable power is logged and becomes zero.
 */
using UnityEngine;

public class GBEnemyAttack : GambitCommand 
{
	public float power;

	public override void InitParams(string paramJson)
	{
		if (!float.TryParse(paramJson, out power))
		{
			Debug.LogError("Invalid Param Detected = " + paramJson);
			power = 0;
		}
	}

	public override void PlayAction()
	{
		if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("Damage");
		}

		Enemy enemy = GetComponent<Enemy>();
		float damage = enemy.mEnemyData.damage * power;
        Player.GetInstance().AddHealth(-((int)damage), true, Element.None, null, enemy, 0, GetSkillID(), false, false);

		PlayNextCommand();
	}

	public override void Log()
	{
		Debug.Log("PlayGambitAttack :" + power.ToString());
	}
}
