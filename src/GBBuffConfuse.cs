/*
 * Applies a confuse buff whose attack boost and sanity come from a comma-separated parameter
 * string of target, turns and optional boost and sanity. PlayAction first checks whether the
 * target already carries a confuse disablement buff on the same side of the sanity threshold, then
 * builds the buff and hands it to BuffTarget.
 */
using UnityEngine;

public class GBBuffConfuse : GBBuff
{
	public const string typeName = "GBBuffConfuse";
	private int turns;
	private float boost = 1.0f;
	private float sanity = 0.5f;
	
	public override void InitParams (string paramJson)
	{
		string[] split = paramJson.Split(',');
		SetTargetForString(split[0]);
		turns = int.Parse(split[1]);
		// A missing third or fourth field falls back to boost 1.0 and sanity 0.5, so "Player,2"
		// gives a two-turn buff with those defaults.
		boost = split.Length > 2 ? float.Parse(split[2]) : 1.0f;
		sanity = split.Length > 3 ? float.Parse(split[3]) : 0.5f;
	}

	public override void PlayAction ()
	{
		if(Labyrinth.GetInstance().IsPvp())
		{
			var pvpActor = GetComponent<PvPActor>();
			foreach(var target in pvpActor.GetSkillTargets())
			{
				// A target is skipped when the existing param and this sanity are both at least 1
				// or both below 1; with sanity 0.5 and an existing 0.3 the target is skipped,
				// while an existing 1.2 is not.
				if(target.HasDisablementBuff(typeName, (a) => a.disablementBuffParam1 >= 1f && sanity >= 1f || a.disablementBuffParam1 < 1f && sanity < 1f))
					targetsWillBeIgnored.Add(target);
			}
		}
		else if(selectTarget == SelectTarget.Player && Player.GetInstance().HasDisablementBuff(typeName, (a) => a.disablementBuffParam1 >= 1f && sanity >= 1f || a.disablementBuffParam1 < 1f && sanity < 1f))
		{
			PlayNextCommand();
			return;
		}

		var buff = new Buff(GetSkillID());
		// A negative turn count makes the buff last for the stage outside PvP; in PvP it gets
		// neither a duration nor the stage-only flag.
		if (turns >= 0) {
			buff.mRemainingTurnDuration = turns;
		} else if(!Labyrinth.GetInstance().IsPvp()) {
			buff.mbStageOnly = true;
		}
		buff.mAttack = boost;
		buff.confuseBoost = boost;
		buff.confuseSanity = sanity;
		BuffTarget (buff);
		PlayNextCommand();
	}

	public override void Log ()
	{
	}
}
