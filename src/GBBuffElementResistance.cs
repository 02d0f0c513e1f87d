/// <summary>
/// Builds a resistance buff for one element from target, element, modifier, turns and an optional
/// fifth value for other elements. It applies the buff through BuffTarget, suspended in PvP.
/// </summary>
public class GBBuffElementResistance : GBBuff
{
    public Element element;
    public float modifier, otherModifier;
    public int turnCount;

    public override void InitParams(string paramJson)
    {
        string[] p = paramJson.Split(',');

        SetTargetForString(p[0]);
        element = MonsterManager.GetElementTypeFromString(p[1]);
        modifier = float.Parse(p[2]);
        turnCount = int.Parse(p[3]);
        // The other-element defense defaults to half the modifier when the fifth field is missing
        // or not a number, so modifier 0.4 gives 0.2.
        if (p.Length >= 5)
        {
            if (!float.TryParse(p[4], out otherModifier)) 
            { 
                otherModifier = modifier / 2f;
            }
        }
        else
        {
            otherModifier = modifier / 2f;
        }
    }

    public override void PlayAction()
    {
        // The buff is named by player.SkillID rather than a fixed type string.
        Buff resistance = new Buff(player.SkillID);
        if (turnCount >= 0)
        {
            resistance.mRemainingTurnDuration = turnCount;
        }
        else
        {
            if (!Labyrinth.GetInstance().IsPvp())
                resistance.mbStageOnly = true;
        }
        resistance.mDefense = modifier;
        resistance.mOtherDefense = otherModifier;
        resistance.mbPercentage = true;
        resistance.mElementResistBonus = element;

        if (Labyrinth.GetInstance().IsPvp())
        {
            resistance.isSuspended = true;
        }

        BuffTarget(resistance, 1);
        PlayNextCommand();
    }

    public override void Log()
    {
      
    }
}
