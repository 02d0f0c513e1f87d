/*
 * Hits the selected enemy with damage based on the attack stat of the player's most recently
 * selected monster. That stat is scaled by a random factor between the two parsed modifiers, and
 * the hit carries that monster's element. Parameters arrive as "upper,lower".
 */
using UnityEngine;

public class GBElementRandomAttackSingle : GambitCommand 
{
	public float upperModifier;
	public float lowerModifier;

	public override void InitParams(string paramJson)
	{
		string[] commands = paramJson.Split(',');
		upperModifier = float.Parse(commands[0]);
		lowerModifier = float.Parse(commands[1]);
	}

	public override void PlayAction()
	{
        GameObject selectedObject = Labyrinth.GetInstance().selectedObject;

        if (selectedObject == null)
        {
            PlayNextCommand();
            return;
        }

		if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("Damage");
		}

        Enemy enemy = selectedObject.GetComponent<Enemy>();
        
		if(enemy != null)
		{
			Player player = Player.GetInstance();
			int damage = player.monsters[player.mLastSelectedMonsterIndex].GetComponent<Monster>().attack;
			// Unity's float Random.Range can return either end of the range. So with attack 50 and
			// modifiers 0.8 to 1.2, the hit lands between 40 and 60 after truncation.
			int modifiedDamage = (int)(damage * Random.Range(lowerModifier, upperModifier));
            enemy.AddHealth(-modifiedDamage, true, player.monsters[player.mLastSelectedMonsterIndex].GetComponent<Monster>().mElement, true, 0, GetSkillID());
		}
		
		PlayNextCommand();
	}

	public override void Log()
	{

	}
}
