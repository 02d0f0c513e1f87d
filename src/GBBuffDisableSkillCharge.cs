/*
 * Applies a turn-limited disable buff, with the target read from an optional leading enum name in
 * the parameter string. A target that already carries this disablement type is skipped, or the
 * whole action is skipped when the target is the player.
 */
using UnityEngine;

public class GBBuffDisableSkillCharge : GBBuff
{
	public const string typeName = "GBBuffDisableSkillCharge";
	private int turns = 1;
	
	public override void InitParams (string paramJson)
	{
		// The limit of two keeps everything after the first comma together, so the rest can be
		// split again once the target is read.
		var split = paramJson.Split(new char[] { ',' }, 2);
		selectTarget = SelectTarget.None;
		try {
			selectTarget  = (SelectTarget)(int)System.Enum.Parse(typeof(SelectTarget), split[0]);
			split = split[1].Split(',');
		} catch {
			selectTarget = SelectTarget.None;
			split = paramJson.Split(',');
		}
		turns = int.Parse(split[0]);
	}
	
	public override void PlayAction ()
	{
		if(Labyrinth.GetInstance().IsPvp())
		{
			var pvpActor = GetComponent<PvPActor>();
			foreach(var target in pvpActor.GetSkillTargets())
			{
				if(target.HasDisablementBuff(typeName, null))
					targetsWillBeIgnored.Add(target);
			}
		}
		else if(selectTarget == SelectTarget.Player)
		{
			var buffs = Player.GetInstance().buffs;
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
		BuffTarget(buffToAdd);
		
		PlayNextCommand();
	}

	public override void Log ()
	{
	}
}
