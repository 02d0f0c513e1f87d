/// <summary>
/// Parses target, element, modifier and turns, and applies a percentage attack bonus for that
/// element through BuffTarget. It then refreshes the monster cage's attack display with the same
/// modifier and element before continuing the chain.
/// </summary>
public class GBBuffElementAttack : GBBuff
{
    public Element element;
    public float modifier;
    public int turnCount;

    public override void InitParams(string paramJson)
    {
        string[] p = paramJson.Split(',');

        SetTargetForString(p[0]);
        element = MonsterManager.GetElementTypeFromString(p[1]);
        modifier = float.Parse(p[2]);
        turnCount = int.Parse(p[3]);
    }

    public override void PlayAction()
    {
        Buff attack = new Buff("GBBuffElementAttack");
        // Zero turns is kept as a duration; only negative values fall back to a stage-length buff
        // outside PvP.
        if (turnCount >= 0)
        {
            attack.mRemainingTurnDuration = turnCount;
        }
        else
        {
            if (!Labyrinth.GetInstance().IsPvp())
                attack.mbStageOnly = true;
        }
        attack.buffType = "GBBuffElementAttack";
        attack.mElementAttackBonusAmount = modifier;
        attack.mbPercentage = true;
        attack.mElementAttackBonus = element;
        BuffTarget(attack, 1);

        // The refresh is delayed 0.1 past the cage's InitCardPositionDelay.
        Player.GetInstance().GetMonsterCage().UpdateAttack(true, true, Player.GetInstance().GetMonsterCage().InitCardPositionDelay + 0.1f, modifier, element, true);
        PlayNextCommand();
    }

    public override void Log()
    {
      
    }
}
