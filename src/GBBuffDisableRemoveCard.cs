/*
 * Adds a turn-limited buff to the current target, with the turn count as its only parameter.
 */
using UnityEngine;

public class GBBuffDisableRemoveCard : GBBuff
{
	public const string typeName = "GBBuffDisableRemoveCard";
	private int turns = 1;

	public override void InitParams (string paramJson)
	{
		string[] split = paramJson.Split(',');
		// No target is parsed, so whatever selectTarget already holds is used.
		turns = int.Parse(split[0]);
	}

	/// <summary>
	/// A negative turn count means stage-only outside PvP.
	/// </summary>
	public override void PlayAction ()
	{
		var buff = new Buff(GetSkillID());
		if (turns >= 0) {
			buff.mRemainingTurnDuration = turns;
		} else if(!Labyrinth.GetInstance().IsPvp()) {
			buff.mbStageOnly = true;
		}
		BuffTarget (buff);
		PlayNextCommand();
	}
	
	public override void Log ()
	{
	}
}
