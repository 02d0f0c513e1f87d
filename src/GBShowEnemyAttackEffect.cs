/*
 * Shows an attack effect, through the top UI controller, for the Enemy on the same object.
 * PlayAction does not continue the chain; FinishGambitEffect does that when it is called.
 */
using UnityEngine;

public class GBShowEnemyAttackEffect : GambitCommand
{
	public GBShowEnemyAttackEffect()
	{
		
	}
	
	public override void InitParams(string paramJson)
	{
	}
	
	public override void PlayAction()
	{
		Enemy target = GetComponent<Enemy>();
		TopUIEffectController.GetInstance().ShowSingleEnemyAttack(target.parentTile, target.mElement, target.gameObject);
	}

	public void FinishGambitEffect()
	{
		this.PlayNextCommand();
	}
	
	public override void Log()
	{
	}
}
