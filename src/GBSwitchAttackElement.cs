/*
 * Builds a buff that switches the attack element and applies it to the player, or to chosen PvP
 * targets. InitParams accepts an optional leading SelectTarget name followed by
 * "element,turnCount,randomRange". PlayAction uses those values to set the buff's duration and
 * choose its recipients, then continues the command chain.
 */
using System;
using System.Collections.Generic;

public class GBSwitchAttackElement : GambitCommand
{
    public SelectTarget selectTarget;
    public Element element;
    public int turnCount = 1;
    public int randomRange = 1;

    public GBSwitchAttackElement()
    {
    }

    public override void InitParams(string paramJson)
    {
        // The string is split into at most two parts. If the first part parses as a SelectTarget,
        // the rest is split again. Otherwise the exception is caught, the whole string is treated
        // as starting with the element, and selectTarget stays None.
        string[] array = paramJson.Split(new char[] { ',' }, 2);
        selectTarget = SelectTarget.None;
        try
        {
            selectTarget = (SelectTarget)Enum.Parse(typeof(SelectTarget), array[0]);
            array = array[1].Split(new char[] { ',' });
        }
        catch
        {
            array = paramJson.Split(new char[] { ',' });
        }
        element = MonsterManager.GetElementTypeFromString(array[0]);
        if (array.Length >= 2)
        {
            // int.Parse throws on a non-numeric turn count. randomRange uses TryParse instead,
            // which turns a bad value into 0, meaning no random picks.
            turnCount = int.Parse(array[1]);
        }
        if (array.Length >= 3)
        {
            int.TryParse(array[2], out randomRange);
        }

    }

    public override void PlayAction()
    {

        Buff buff = new Buff(player.SkillID);
        buff.buffType = "GBSwitchAttackElement";
        // A turn count of 0 or more sets the duration in turns. A negative count makes the buff
        // last the stage outside PvP, and in PvP neither field is set.
        if(turnCount >= 0)
        {
            buff.mRemainingTurnDuration = turnCount;
        }else if(!Labyrinth.GetInstance().IsPvp())
        { 
            buff.mbStageOnly = true;
        }
        buff.mSwitchAttackElement = element;
        buff.mbPercentage = true;
        buff.mIsHideStateIcon = true;
        if (Labyrinth.GetInstance().IsPvp())
        {
            PvPActor pvpplayer = GetComponent<PvPActor>();
            List<Enemy> buffTargets = new List<Enemy>();
            List<Enemy> enemies = pvpplayer.GetSkillTargets();

            if (selectTarget == SelectTarget.RandomEnemy)
            {
                if (enemies.Count >= 1)
                {
                    // The first randomRange indices from GBBuff.RandomIndices pick the targets,
                    // and the bounds check caps the picks at the number of enemies. For example, 3
                    // enemies with randomRange 5 give at most 3 buffed targets.
                    List<int> _targetIndexes = GBBuff.RandomIndices(enemies.Count);
                    for (int i = 0; i < randomRange; ++i)
                    {
                        if (i >= 0 && i <= enemies.Count - 1)
                        {
                            buffTargets.Add(enemies[_targetIndexes[i]]);
                        }
                    }
                }
            }
            else if(selectTarget == SelectTarget.Player)
            {
                // In PvP, a Player target means each living member of the caster's team.
                List<PvPActor> alivMembers = pvpplayer.myTeam.GetLivePvPActors();
                foreach(PvPActor pvpactor in alivMembers)
                {
                    buffTargets.Add((Enemy)pvpactor);
                }
            }
            else if (selectTarget == SelectTarget.Self)
            {
                buffTargets.Add((Enemy)pvpplayer);
            }
            else 
            {
                // Any other target, including None, buffs every skill target.
                buffTargets.AddRange(enemies);  
            }

            
            foreach (Enemy enemy in buffTargets)
            {
                // The same Buff object is passed to each chosen target's AddBuff.
                enemy.AddBuff(buff);
            }

        }
        else
        {
            //プレイヤーにBuffを付与
            Player.GetInstance().AddBuff(buff);
            // CheckPassiveSkillBonus runs after AddBuff, so it sees the new buff.
            Player.GetInstance().CheckPassiveSkillBonus();
        }

        // Continues the chain in both PvP and non-PvP modes.
        PlayNextCommand();
    }



}
