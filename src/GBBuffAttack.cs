/// <summary>
/// Applies a percentage attack buff to the parsed target, then continues the command chain.
/// </summary>
public class GBBuffAttack : GBBuff
{
    public float modifier;
    public int turnCount;

    public override void InitParams(string paramJson)
    {
        string[] p = paramJson.Split(',');

        SetTargetForString(p[0]);
        // Fields are target, modifier, turns, so "Player,0.3,2" gives 0.3 for 2 turns.
        modifier = float.Parse(p[1]);
        turnCount = int.Parse(p[2]);
    }

    public override void PlayAction()
    {
        Buff attack = new Buff("GBBuffAttack");
        // Only a positive turn count sets a duration; zero or less keeps the Buff's default.
        if (turnCount > 0)
        {
            attack.mRemainingTurnDuration = turnCount;
        }

        attack.mAttack = modifier;
        attack.mbPercentage = true;
        BuffTarget(attack, 1);
        PlayNextCommand();
    }

    public override void Log()
    {
      
    }
}
