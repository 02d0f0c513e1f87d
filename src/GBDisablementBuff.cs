/*
 * Turns a comma-separated parameter string into a disablement buff and applies it. InitParams must
 * run before PlayAction, which copies the parsed turn count, type, element and parameters onto a
 * new Buff, adds the remaining turns of a matching player buff outside PvP, then calls BuffTarget
 * and continues the command chain.
 */
using System;

public class GBDisablementBuff : GBBuff
{
	public const string typeName = "GBDisablementBuff";
	public int 		turn;
	public string	buffType;
	public Element	element;
	public float 	param1;
	public float 	param2;

	public GBDisablementBuff()
	{
	}

	public override void InitParams(string paramJson)
	{
		string[] pPars = paramJson.Split(new char[]{','}, 2);
		selectTarget = SelectTarget.None;
		try
		{
			int leadingNumber;
			// A numeric first token is forced into the catch so it is read as the turn count; for
			// example "3,X" falls back to a full split, giving turn 3 and buffType "X".
			if (int.TryParse(pPars[0], out leadingNumber))
				throw new FormatException();
			selectTarget = (SelectTarget)(int)Enum.Parse(typeof(SelectTarget), pPars[0]);
			pPars = pPars[1].Split(new char[]{','});
		}
		catch
		{
			pPars = paramJson.Split(new char[]{','});
		}
		if (!int.TryParse(pPars[0], out turn))
			turn = 1;

		buffType	= (pPars.Length >= 2) ? pPars[1].Trim() : string.Empty;
        element		= (pPars.Length >= 3) ? MonsterManager.GetElementTypeFromString(pPars[2]) : Element.None;

		if (pPars.Length >= 4)
		{
			param1 = 0;
			// A non-numeric value is tried as a GBBuffInactive.Type name and stored as its
			// integer; if that also fails, param1 stays 0.
			if (!float.TryParse(pPars[3], out param1))
			{
				try
				{
					var type = (GBBuffInactive.Type)(int)Enum.Parse(typeof(GBBuffInactive.Type), pPars[3]);
					param1 = (int)type;
				}
				catch
				{
				}
			}
        }

        param2		= (pPars.Length >= 5) ? float.Parse(pPars[4]) : 0;
	}

	public override void PlayAction()
	{
		int turnDuration = 0;
		if (Labyrinth.GetInstance().IsPvp())
		{
		}
		else
		{
			Player player = Player.GetInstance();
			for (int i = 0; i < player.buffs.Count; ++i)
			{
				Buff buff = player.buffs[i];
				if (buff.buffType == typeName)
				{
					// Only the first matching buff is merged and removed.
					turnDuration = buff.mRemainingTurnDuration;

					player.buffs.RemoveAt(i);
					break;
				}
			}
		}

		Buff buffObj = new Buff(GetSkillID());
		if (turn >= 0)
		{
			buffObj.mRemainingTurnDuration = turn + turnDuration;
		}
		else if (!Labyrinth.GetInstance().IsPvp())
		{
			buffObj.mbStageOnly = true;
		}
		buffObj.mIsHideStateIcon = true;
			
		buffObj.disablementBuffType = this.buffType;
		buffObj.disablementBuffElement = this.element;
		buffObj.disablementBuffParam1 = this.param1;
		buffObj.disablementBuffParam2 = this.param2;
		if (Labyrinth.GetInstance().IsPvp())
		{
			buffObj.isSuspended = true;
		}

		BuffTarget(buffObj, 1);
		PlayNextCommand();
	}

	public override void Log()
	{
	}
}
