/*
 * Applies a buff that carries an initial and a delta damage value, read from a parameter string of
 * target, turns, initial and delta. Before adding it, PlayAction skips targets that already carry
 * this disablement type; in PvP the skip applies only when the existing buff's sign agrees with
 * the initial value.
 */
using UnityEngine;

public class GBBuffDeltaHeal : GBBuff
{
	public const string typeName = "GBBuffDeltaHeal";
	private int turns = 1;
	private int initial = 200;
	private int delta = 100;

	public override void InitParams (string paramJson)
	{
		string[] split = paramJson.Split(',');
		SetTargetForString(split[0]);
		turns = int.Parse(split[1]);
		initial = int.Parse(split[2]);
		delta = int.Parse(split[3]);
	}
	
	public override void PlayAction ()
	{
		if(Labyrinth.GetInstance().IsPvp())
		{
			var pvpActor = GetComponent<PvPActor>();
			foreach(var target in pvpActor.GetSkillTargets())
			{
				// The product is non-negative when both values share a sign or either is zero;
				// with initial 200, an existing param of -1 gives -200, so that target is not
				// skipped.
				if(target.HasDisablementBuff(typeName, (a) => a.disablementBuffParam1 * initial >= 0f))
					targetsWillBeIgnored.Add(target);
			}
		}
		else if(selectTarget == SelectTarget.Player)
		{
			var buffs = Player.GetInstance().buffs;
			// Outside PvP, any disablement buff of this type on the player ends the action, with
			// no sign check.
			foreach(var buff in buffs)
				if(buff.buffType == "GBDisablementBuff" && buff.disablementBuffType == typeName) {
					PlayNextCommand();
					return;
				}
		}
	
		var buffToAdd = new Buff(GetSkillID());
		if (turns >= 0) {
			buffToAdd.mRemainingTurnDuration = turns;
		} else if(!Labyrinth.GetInstance().IsPvp()) {
			buffToAdd.mbStageOnly = true;
		}
		buffToAdd.deltaHealInitialDamage = initial;
		buffToAdd.deltaHealDeltaDamage = delta;
		BuffTarget (buffToAdd);

		PlayNextCommand();
	}
	
	public override void Log ()
	{
	}
}
