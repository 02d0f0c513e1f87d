/*
 * Heals by a fraction of maximum health, then continues the gambit chain. Params are
 * "modifier[,isDecreaceMonster]". In PvP, each target of a Health skill, or else the caster, gets
 * modifier times its own maxHealth. Outside PvP the player gets modifier times startingHealth.
 */
using UnityEngine;
using System.Collections.Generic;
public class GBReStoreLifeMaxHP : GambitCommand
{
	public float modifier;
	public bool isDecreaceMonster=true ;
	
	
	public GBReStoreLifeMaxHP ()
	{
	}
	
	public override void InitParams (string paramJson)
	{
		string[] _params = paramJson.Split (',');
		modifier = float.Parse (_params [0]);
		if (_params.Length > 1) {
			isDecreaceMonster = bool.Parse(_params[1]);
		}
	}
	
	public override void PlayAction ()
	{
		if (Labyrinth.GetInstance().IsPvp()) {
			PvPActor pvpActor = GetComponent<PvPActor>();
			PvPSkillData skillData = pvpActor.activeSkillData;
			List<Enemy> enemys = new List<Enemy>();
			// There is no isAll switch here, so a non-Health skill heals only the caster.
			if (skillData.skillType_ == PvPActiveSkillType.Health) {
				enemys.AddRange(pvpActor.GetSkillTargets());
			}else{
				enemys.Add(pvpActor);
			}
			foreach (Enemy enemy in enemys) {	
				enemy.AddHealth((int)(modifier * enemy.maxHealth),false,Element.None,true );
			}
		}else{
			Player player=Player.GetInstance();
			if(isDecreaceMonster)
			{
				// Example: modifier 0.25 with startingHealth 200 adds 50.
				player.AddHealth((int)(modifier*player.startingHealth),false,Element.None,null,null,0,null,false,false);
			}else{
				player.AddHealth((int)(modifier*player.startingHealth),false,Element.None,null,null,0,null,false,true);
			}
		}
		PlayNextCommand ();
	}
	
	public override void Log ()
	{
	}
}
