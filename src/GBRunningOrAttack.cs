/*
 * Rolls 0 to 99 and continues the chain when the roll is at most ratio; otherwise it interrupts
 * the GambitPlayer and sends AttackPlayer. A ratio of 0 still continues 1 time in 100, and 99 or
 * more always continues.
 */
using UnityEngine;

public class GBRunningOrAttack : GambitCommand {

	private int ratio = 0;
	
	public GBRunningOrAttack(){}

	public override void InitParams (string paramJson){
		Debug.Log(paramJson);
		if (!int.TryParse (paramJson, out ratio)) {
						ratio = 0;
				}

	}
	
	public override void PlayAction ()
	{		
		int num = Random.Range (0, 100);
		
		if (num <= ratio) {
			PlayNextCommand();
		}else{
			GetComponent<GambitPlayer>().Interrupt();
			base.gameObject.SendMessage("AttackPlayer", SendMessageOptions.DontRequireReceiver);
			Debug.Log("Attack player sent");
		}
	}
}
