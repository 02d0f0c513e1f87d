/*
 * Applies a health-change buff, where a negative modifier drains health. Targets carrying a
 * GBBuffHeal disablement buff against negative values are left out. In PvP such targets are
 * filtered one by one, while outside PvP a player-targeted drain is dropped entirely. PvP
 * percentages are turned into a flat amount before the buff goes to BuffTarget.
 */
using UnityEngine;
using System;

public class GBBuffHeal : GBBuff
{
    private float modifier;
    private int turns;
    private bool isPercentage = true;
	
    public override void InitParams(string paramJson)
    {
        base.InitParams(paramJson);
        string[] p = paramJson.Split(',');

        // Fields 0 and 1 are left to base.InitParams; this reads modifier, percentage flag and
        // turns from fields 2 to 4.
        modifier = float.Parse(p[2]);
        isPercentage = bool.Parse(p[3]);
        turns = Int32.Parse(p[4]);
    }

    public override void PlayAction()
    {
        if (Labyrinth.GetInstance().IsPvp())
        {
            PvPActor actor = GetComponent<PvPActor>();
            foreach (var target in actor.GetSkillTargets()) 
            {
                // A target is skipped only when both its disablement parameter and this modifier
                // are negative, so positive heals still apply.
                if (target.HasDisablementBuff("GBBuffHeal", 
                        buff => buff.disablementBuffParam1 < 0f && this.modifier < 0f))
                {
                    targetsWillBeIgnored.Add(target);
                }
            }

        }
        else if (selectTarget == global::SelectTarget.Player)
        {
            foreach (var buff in Player.GetInstance().buffs)
            {
                if(buff.buffType == "GBDisablementBuff" 
                    && buff.disablementBuffType == "GBBuffHeal" 
                    && buff.disablementBuffParam1 < 0f
                    && this.modifier < 0f)
                {
                    // The whole command ends here, so no buff is built for the player.
                    PlayNextCommand();
                    return;
                }
            }
        }

        Buff b = new Buff(string.Empty);
        if (turns >= 0)
        {
            b.mRemainingTurnDuration = turns;
        }
        else
        {
            if(!Labyrinth.GetInstance().IsPvp())
                b.mbStageOnly = true;
        }

        if (Labyrinth.GetInstance().IsPvp())
        {
            PvPActor actor = GetComponent<PvPActor>();
            // The percentage uses this actor's own max health, so 200 max with modifier 0.25 gives
            // a flat 50.
            if(isPercentage)
            {
                b.mHealthAdd = Mathf.RoundToInt(actor.maxHealth * modifier);
                b.mbPercentage = false;
            }
            else
            {
                b.mHealthAdd = modifier;
                b.mbPercentage = isPercentage;
            }
        }
        else
        {
            b.mHealthAdd = modifier;
            b.mbPercentage = isPercentage;
        }

        BuffTarget(b, 1);
        PlayNextCommand();
    }

    public override void Log()
    {
      
    }
}
