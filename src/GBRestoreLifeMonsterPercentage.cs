/*
 * Heals by a fraction of a maximum-health value, then continues the chain. In PvP, each target of
 * a Health skill, or else the caster, is healed. Outside PvP the player is healed.
 */
using UnityEngine;
using System.Collections.Generic;

public class GBRestoreLifeMonsterPercentage : GambitCommand
{
	public float modifier;

	public GBRestoreLifeMonsterPercentage ()
	{
	}

	public override void InitParams (string paramJson)
	{
		modifier = float.Parse (paramJson);
	}

	public override void PlayAction ()
	{
		if (Labyrinth.GetInstance ().IsPvp ()) {
			PvPActor pvpActor = GetComponent<PvPActor> ();
			PvPSkillData skillData = pvpActor.activeSkillData;
			List<Enemy> enemys = new List<Enemy> ();
			if (skillData.skillType_ == PvPActiveSkillType.Health) {
				enemys.AddRange (pvpActor.GetSkillTargets ());
			} else {
				enemys.Add (pvpActor);
			}
			foreach (Enemy enemy in enemys) {	
				// Every target is scaled by the caster's maxHealth, not its own.
				enemy.AddHealth ((int)(modifier * pvpActor.maxHealth), false, Element.None, true);
			}
		} else {
			Player player = Player.GetInstance ();
			// Despite the variable name, this value comes from the Monster component on this
			// command's object, so the player heals by a share of that monster's health.
			int playerMaxHealth = base.gameObject.GetComponent<Monster> ().mMonsterData.GetHealth (-1, true);
			player.AddHealth ((int)(modifier * playerMaxHealth), true, Element.None);
		}

		PlayNextCommand ();
	}

	public override void Log ()
	{
	}
}
