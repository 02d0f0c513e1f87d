/*
 * Heals by a fraction of current health as one gambit step, then hands control to the next
 * command. InitParams reads "fraction[,isDecreaceMonster[,isAll]]". In PvP, each skill target is
 * healed when the skill is a Health skill or isAll is set; otherwise only the caster is healed.
 * Each one gets the fraction of its own current health. Outside PvP the player is healed.
 */
using UnityEngine;
using System.Collections.Generic;

public class GBReStoreLifeCurrentHP : GambitCommand
{

	public float health;
	public bool isAll=false ;
	public bool isDecreaceMonster=true ;
	
	public GBReStoreLifeCurrentHP ()
	{
	}
	
	public override void InitParams (string paramJson)
	{
		string[] _params = paramJson.Split (',');
		// Example: health 0.5 with player.health 80 gives (int)40; the cast truncates toward zero.
		health = float.Parse (_params [0]);
		if (_params.Length > 1) {
			isDecreaceMonster = bool.Parse(_params[1]);
		}
		if(_params.Length >2)
		{
			isAll = bool.Parse(_params[2]);
		}
	}
	
	public override void PlayAction ()
	{
		if (Labyrinth.GetInstance().IsPvp()) {
			PvPActor pvpActor = GetComponent<PvPActor>();
			PvPSkillData skillData = pvpActor.activeSkillData;
			List<Enemy> enemys = new List<Enemy>();
			if (skillData.skillType_ == PvPActiveSkillType.Health || isAll) {
					enemys.AddRange(pvpActor.GetSkillTargets());
			}else{
					enemys.Add(pvpActor);
			}
			foreach (Enemy enemy in enemys) {	
				enemy.AddHealth((int)(health * enemy.health),false,Element.None,true );
			}
		}else{
			Player player=Player.GetInstance();
			Enemy enemy = GetComponent<Enemy>();
			// The flag only flips the last argument of AddHealth: true passes false, false passes
			// true.
			if(isDecreaceMonster)
			{
				player.AddHealth((int)(health*player.health),false,Element.None,null,enemy,0,null,false,false);
			}else{
				player.AddHealth((int)(health*player.health),false,Element.None,null,enemy,0,null,false,true);
			}
		}
		PlayNextCommand ();
	}
	
	public override void Log ()
	{
	}
}
