/*
 * Deals fixed damage to the player, tagged with this object's Enemy and the running skill ID, then
 * continues the chain.
 */
using UnityEngine;

public class GambitAttack : GambitCommand {

	public float power;

	public override void InitParams(string paramJson)
	{
		//parsing
		if(float.TryParse(paramJson, out power) == false)
		{
			Debug.LogError("Invalid Param Detected = " + paramJson);
			power = 0.0f;
		}

	}

	public override void  PlayAction()
	{
		Debug.Log(power);
		
		if(AudioManager.GetInstance() != null)
			AudioManager.GetInstance().PlaySE("Damage");
		
		Enemy enemy = GetComponent<Enemy>();
		// The power is truncated and negated, so 2.7 removes 2 health; an invalid parameter gives
		// 0.
		Player.GetInstance().AddHealth(-(int)power, true,Element.None,null,enemy, 0,GetSkillID()); //Prefix/Suffixの経験値補正はなしで作る。
		
		
		PlayNextCommand();
	}
	

	//Msg SActing test
	public override void Log()
	{
		Debug.Log("PlayGambitAttack :"+power);
		
	}

}
