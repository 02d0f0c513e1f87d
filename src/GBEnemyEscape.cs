/*
 * Plays the enemy's vanish effect. If the player does not yet hold a key, it also calls
 * CalculateKey before moving on.
 */
using UnityEngine;

public class GBEnemyEscape : GambitCommand 
{
	public override void PlayAction()
	{
		if (GetComponent<Enemy>() != null)
		{
			GetComponent<Enemy>().ShowVanishEffect();

			if(!Player.GetInstance().mbHasKey){
				GetComponent<Enemy>().CalculateKey();
			}
		}
		PlayNextCommand();
	}
}
