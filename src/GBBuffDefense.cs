/// <summary>
/// Applies a percentage defense buff keyed by the skill ID. Any same-skill buff already on the
/// Enemy on this object is removed, and its remaining turns carry over to the new buff. In PvP the
/// new buff starts suspended.
/// </summary>
public class GBBuffDefense : GBBuff
{
    private float modifier;
    private int turns;
	
    public override void InitParams(string paramJson)
    {
        string[] p = paramJson.Split(',');

        SetTargetForString(p[0]);
        modifier = float.Parse(p[1]);
        turns = int.Parse(p[2]);
    }

    public override void PlayAction()
    {
        int turn = 0;
        Enemy e = GetComponent<Enemy>();
		
        // Only the first matching buff is removed, and with no Enemy component nothing carries
        // over.
        for (int i = 0; e != null && i < e.buffs.Count; ++i)
            {
                Buff b = e.buffs[i];
                if (b.mSkillID == GetSkillID())
                {
                    turn = b.mRemainingTurnDuration;
                    e.buffs.RemoveAt(i);
                    break;
                }
            }	
        Buff buff = new Buff(GetSkillID());
        // An old buff with 2 turns left and turns = 3 gives 5 turns. A negative value drops the
        // carried turns and, outside PvP, makes the buff last for the stage.
        if (turns >= 0)
        {
            buff.mRemainingTurnDuration = turns + turn;
        }
        else
        {
            if(!Labyrinth.GetInstance().IsPvp())
                buff.mbStageOnly = true;
        }
        buff.mDefense = modifier;
        buff.mbPercentage = true;
        
        // Suspended at the start of an battle in PvP
        if (Labyrinth.GetInstance().IsPvp())
        {
            buff.isSuspended = true;
        }

        BuffTarget(buff, 1);
        PlayNextCommand();

    }

    public override void Log()
    {
    }
}
