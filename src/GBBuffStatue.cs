/*
 * Applies an invisible buff for a turn count. In PvP it also sets other-defense to 1 and suspends
 * the buff.
 */
using UnityEngine;

public class GBBuffStatue : GBBuff
{
	public int turnCount;
	
	public override void InitParams (string paramJson)
	{
		string[] split = paramJson.Split(',');
		SetTargetForString(split[0]);

		Debug.LogWarning(split[0]);
		
		// A negative count means stage-only outside PvP, and in PvP no duration is set.
		turnCount = int.Parse(split[1]);
	}
	
	public override void PlayAction ()
	{
		var buffToApply = new Buff(GetSkillID());
		if (turnCount >= 0) {
			buffToApply.mRemainingTurnDuration = turnCount;
		} else if(!Labyrinth.GetInstance().IsPvp()) {
			buffToApply.mbStageOnly = true;
		}
		buffToApply.mbInvisible = true;
		// Both PvP-only settings are added after the common fields, before the buff is passed on.
		if(Labyrinth.GetInstance().IsPvp())
			buffToApply.mOtherDefense = 1f;
		if (Labyrinth.GetInstance().IsPvp())
			buffToApply.isSuspended = true;
		BuffTarget (buffToApply);
		PlayNextCommand();
	}
	
	public override void Log ()
	{
	}
}
