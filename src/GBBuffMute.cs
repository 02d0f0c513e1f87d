/// <summary>
/// Applies a mute buff for the parsed target and turn count, unless the target already carries a
/// GBBuffMute disablement buff. In PvP each such target is added to targetsWillBeIgnored while the
/// rest still get the buff. Outside PvP, a Player target with it ends the command early.
/// </summary>
public class GBBuffMute : GBBuff
{
    private int turns;
	
    public override void InitParams(string paramJson)
    {
        string[] p = paramJson.Split(',');
        SetTargetForString(p[0]);
        turns = int.Parse(p[1]);
    }

    public override void PlayAction()
    {
        if (Labyrinth.GetInstance().IsPvp())
        {
            PvPActor actor = GetComponent<PvPActor>();
            foreach (var target in actor.GetSkillTargets())
            {
                if (target.HasDisablementBuff("GBBuffMute", null))
                {
                    targetsWillBeIgnored.Add(target);
                }
            }

        }
        else if (selectTarget == global::SelectTarget.Player && Player.GetInstance().HasDisablementBuff("GBBuffMute", null))
        {
            PlayNextCommand();
            return;
        }

        Buff m = new Buff("GBBuffMute");
        // Negative turns set no duration and, outside PvP, make the mute stage-only.
        if (turns >= 0)
        {
            m.mRemainingTurnDuration = turns;
        }
        else
        {
            if (!Labyrinth.GetInstance().IsPvp())
                m.mbStageOnly = true;
        }
        m.mbMute = true;
        BuffTarget(m, 1);
        PlayNextCommand();
    }

    public override void Log()
    {
      
    }
}
