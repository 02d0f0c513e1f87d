/*
 * Heals a fixed amount or a percentage, then continues the chain. Params are
 * "amount[,isPercentage]". In PvP, each target of a Health skill, or else the caster, is healed,
 * and a percentage is taken of its own maxHealth. Outside PvP the player is healed, and a
 * percentage is taken of startingHealth.
 */
using UnityEngine;
using System.Collections.Generic;
public class GBRestoreLife : GambitCommand
{
	public float health;
	public bool isPercentage=false ;
	
	public GBRestoreLife ()
	{
	}
	
	public override void InitParams (string paramJson)
	{
		string[] _params = paramJson.Split (',');
		health = float.Parse (_params [0]);
		if (_params.Length > 1) {
			isPercentage = bool.Parse(_params[1]);
		}
	}
	
	public override void PlayAction ()
	{
		if (Labyrinth.GetInstance().IsPvp()) {
			PvPActor pvpActor = GetComponent<PvPActor>();
			PvPSkillData skillData = pvpActor.activeSkillData;
			List<Enemy> enemys = new List<Enemy>();
			if (skillData.skillType_ == PvPActiveSkillType.Health) {
				enemys.AddRange(pvpActor.GetSkillTargets());
			}else{
				enemys.Add(pvpActor);
			}
			foreach (Enemy enemy in enemys) {	
				enemy.AddHealth((int)(isPercentage?health * enemy.maxHealth:health),false,Element.None,true );
			}
		}else{
			Player player=Player.GetInstance();
			if(isPercentage){
				// Example: 0.1 with startingHealth 150 adds 15; without the flag, 0.1 would
				// truncate to 0.
				player.AddHealth((int)(health*player.startingHealth),true,Element.None);
			}else{
				player.AddHealth((int)(health),true,Element.None);
			}
		}
		PlayNextCommand ();
	}
	
	public override void Log ()
	{
	}
}
