/*
 * Puts a target to sleep for an optional turn count, passing a random range through to BuffTarget.
 */
using UnityEngine;

public class GBBuffSleep : GBBuff
{
	public int turnCount;
	public int randomRange = 1;
	
	public override void InitParams (string paramJson)
	{
		string[] split = paramJson.Split(',');
		SetTargetForString(split[0]);
		turnCount = int.Parse(split[1]);
		randomRange = int.Parse(split[2]);
	}
	
	public override void PlayAction ()
	{
		Buff buff = new Buff("GBBuffSleep");
		// Zero or a negative count leaves the duration unset.
		if (turnCount > 0)
			buff.mRemainingTurnDuration = turnCount;
		buff.mbSleep = true;
		BuffTarget (buff, randomRange);
		PlayNextCommand();
	}
}
