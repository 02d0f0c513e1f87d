/*
 * Raises attack for one element by elementRatio and for other elements by otherRatio. In PvP it
 * builds one Buff and adds it to targets chosen by selectTarget. Outside PvP it registers an
 * elemental buff with the player's attack calculator and refreshes the monster cage display,
 * ignoring the target and turn settings. The parameter string may start with a SelectTarget name.
 */
using System.Collections.Generic;
using UnityEngine;

public class GBDeckATKBuff : GambitCommand
{
    public SelectTarget selectTarget;

    public Element element;
    public float elementRatio, otherRatio;
    public int turnCount;
    public int randomRange = 1;

    public override void InitParams(string paramJson)
    {
        // Splitting into at most two parts peels off the first field. If that field is not a
        // SelectTarget name, or no second part exists, the catch reparses the whole string with
        // the target left as None.
        string[] p = paramJson.Split(new char[] { ',' }, 2);

        selectTarget = SelectTarget.None;
        try
        {
            selectTarget = (SelectTarget)System.Enum.Parse(typeof(SelectTarget), p[0]);
            p = p[1].Split(',');
        }
        catch 
        {
            //Not selecting target, is enemies affected.
            p = paramJson.Split(',');
        }

        element = MonsterManager.GetElementTypeFromString(p[0]);
        elementRatio = float.Parse(p[1]);
        // With only element and ratio given, otherRatio falls back to 1.5, turnCount stays 0 and
        // randomRange stays 1.
        otherRatio = p.Length >= 3 ? float.Parse(p[2]) : 1.5f;
        if (p.Length >= 4)
        {
            // int.TryParse writes 0 on failure, so a non-numeric fourth or fifth field sets that
            // value to 0.
            int.TryParse(p[3], out turnCount);
        }

        if (p.Length >= 5)
        {
            int.TryParse(p[4], out randomRange);
        }
    }
    

    public override void PlayAction()
    {
        if (Labyrinth.GetInstance().IsPvp())
        {
            PvPActor actor = GetComponent<PvPActor>();
            List<Enemy> allTargets = actor.GetSkillTargets();
            List<Enemy> realTargets = new List<Enemy>();
            if (selectTarget == global::SelectTarget.RandomEnemy)
            {
                if (allTargets.Count >= 1)
                {
                    List<int> randomArr = GBBuff.RandomIndices(allTargets.Count);
                    // Takes the first randomRange indices from GBBuff.RandomIndices, capped by the
                    // target count, so 3 targets with randomRange 5 yields 3.
                    for (int i = 0; i < randomRange; i++)
                    {
                        if (i >= 0 && i <= allTargets.Count - 1)
                        {
                           realTargets.Add(allTargets[randomArr[i]]);
                        }
                    }
                }
            }
            else if (selectTarget == global::SelectTarget.Player)
            {
                List<PvPActor> friends = actor.myTeam.GetLivePvPActors();
                foreach (var friend in friends)
                    {
                        realTargets.Add(friend);
                    }
            }
            else if (selectTarget == global::SelectTarget.Self)
            {
                realTargets.Add(actor);
            }
            else
            {
                // Any other selectTarget, including None, buffs every skill target.
                realTargets.AddRange(allTargets);
            }

            Buff buff = new Buff("GBDeckATKBuff");
            buff.mSkillID = GetSkillID();
            buff.buffType = "GBDeckATKBuff";
            buff.mElementAttackBonus = element;
            buff.mElementAttackBonusAmount = elementRatio;
            buff.mOtherAttackBonusAmount = otherRatio;
            buff.mbPercentage = true;
            // Suspended at the start of an battle in PvP
            if (Labyrinth.GetInstance().IsPvp())
            {
                // In PvP, mbAttackUse is false and the duration comes from turnCount.
                buff.mbAttackUse = false;
                buff.mRemainingTurnDuration = turnCount;
            }
            else
            {
                buff.mbAttackUse = true;
            }

            foreach (var target in realTargets)
            {
                target.AddBuff(buff);
            }

        }
        else
        {
            Player.GetInstance().attackCalculator.AddElementalBuff(element, elementRatio, otherRatio, player.SkillID);
            Player.GetInstance().GetMonsterCage().UpdateAttack(true, true, Player.GetInstance().GetMonsterCage().InitCardPositionDelay + 0.1f, elementRatio, element, true);
        }

        PlayNextCommand();
    }
    
    
    public override void Log()
    {
      
    }
}
