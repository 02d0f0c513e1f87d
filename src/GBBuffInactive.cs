/*
 * Applies a palsy or sleep buff whose recovery window is given in turns. The window comes from a
 * minimum and maximum, or from a probability. The action does nothing when the window is empty,
 * and skips targets that already carry the same kind.
 */
using UnityEngine;

public class GBBuffInactive : GBBuff
{
	public const string typeName = "GBBuffInactive";
	public enum Type {
		None,
		Palsy,
		Sleep
	}
	
	private string inactiveType;
	private float minTurn;
	private float maxTurn;
	
	public override void InitParams (string paramJson)
	{
		var split = paramJson.Split(',');
		SetTargetForString(split[0]);
		// The name is trimmed so " Sleep" after a comma still matches the enum and the switch
		// below.
		inactiveType = split[1].Trim();
		minTurn = float.Parse(split[2]);
		maxTurn = float.Parse(split[3]);
		if(split.Length > 4) {
			float probablity = float.Parse(split[4]);
			// A nonzero probability replaces the maximum: minimum 1 and probability 0.25 give
			// maximum 1 / 0.25 + 1 = 5.
			if(probablity != 0f)
				maxTurn = 1f / probablity + minTurn;
		}
	}
	
	public override void PlayAction ()
	{
		// When the maximum is not above the minimum, no buff is applied and the action just
		// continues.
		if (maxTurn > minTurn) {
			var type = (Type)(int)System.Enum.Parse(typeof(Type), inactiveType);
			if(Labyrinth.GetInstance().IsPvp())
			{
				var pvpActor = GetComponent<PvPActor>();
				foreach(var target in pvpActor.GetSkillTargets())
				{
					if(target.HasDisablementBuff(typeName, (a) => a.disablementBuffParam1 == (int)type))
						targetsWillBeIgnored.Add(target);
				}
			}
			else if(Player.GetInstance().HasDisablementBuff(typeName, (a) => a.disablementBuffParam1 == (int)type)) {
				PlayNextCommand();
				return;
			}

			var buff = new Buff(GetSkillID());
			// "Sleep" maps to 2, and every other name maps to 1.
			switch(inactiveType) {
			case "Palsy":
			default:
				buff.recoverType = 1;
				break;
			case "Sleep":
				buff.recoverType = 2;
				break;
			}
			buff.recoverMinTurn = minTurn;
			buff.recoverMaxTurn = maxTurn;
			// The counter starts at zero so the recovery window is counted from this application.
			buff.recoverTurnCount = 0;
			buff.mIsHideStateIconLabel = true;
			BuffTarget (buff);
		}
		PlayNextCommand();
	}
	
	public override void Log ()
	{
	}
}
