/*
 * Enemy attack whose damage is the enemy's damage stat times a random power between the parsed
 * minimum and maximum, either end included, with the parsed element. All three fields
 * "min,max,element" are required. Example: damage 30 with powers 1 and 2 deals 30 to 60.
 */
using UnityEngine;

public class GBEnemyRandomAttack : GambitCommand 
{
	public float minPower;
	public float maxPower;
    public Element element;

	public override void InitParams(string paramJson)
	{
		string[] commands = paramJson.Split(',');

		minPower = float.Parse(commands[0]);
		maxPower = float.Parse(commands[1]);
        element = MonsterManager.GetElementTypeFromString(commands[2]);
	}

	public override void PlayAction()
	{
		if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("Damage");
		}

		Enemy enemy = GetComponent<Enemy>();
		float damage = enemy.mEnemyData.damage * Random.Range(minPower, maxPower);
		Player.GetInstance().AddHealth(-((int)damage), true, element, null, enemy, 0, GetSkillID(), false, false);
		PlayNextCommand();
	}

	public override void Log()
	{
	}
}
