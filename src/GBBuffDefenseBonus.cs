/*
 * Grants a percentage defense buff built from a target, turn count and modifier, suspended in PvP.
 */
using UnityEngine;

public class GBBuffDefenseBonus : GBBuff
{
	public const string typeName = "GBBuffDefenseBonus";
	private float modifier;
	private int turns;
	
	public override void InitParams (string paramJson)
	{
		string[] split = paramJson.Split(',');
		SetTargetForString(split[0]);
		turns = int.Parse(split[1]);
		// The third field is required; a two-field string throws here.
		modifier = float.Parse(split[2]);
	}
	
	public override void PlayAction ()
	{
		var buff = new Buff(GetSkillID());
		if (turns >= 0) {
			buff.mRemainingTurnDuration = turns;
		} else if(!Labyrinth.GetInstance().IsPvp()) {
			buff.mbStageOnly = true;
		}
		buff.mDefense = modifier;
		// The modifier is applied as a percentage rather than a flat amount.
		buff.mbPercentage = true;
		if (Labyrinth.GetInstance().IsPvp())
			buff.isSuspended = true;
		BuffTarget (buff);
		PlayNextCommand();
	}
	
	public override void Log ()
	{
	}
}
