/// <summary>
/// Applies a percentage critical-chance buff to the parsed target, then continues the command
/// chain.
/// </summary>
public class GBBuffCritical : GBBuff
{
    public float modifier;
    public int turnCount;

    public override void InitParams(string paramJson)
    {
        string[] p = paramJson.Split(',');

        SetTargetForString(p[0]);
        // Turns come before the modifier here, so "Player,2,0.1" gives 0.1 for 2 turns.
        turnCount = int.Parse(p[1]);
        modifier = float.Parse(p[2]);
    }

    public override void PlayAction()
    {
        Buff critical = new Buff("GBBuffCritical");
        // Zero or negative turns leave the Buff's default duration.
        if (turnCount > 0)
        {
            critical.mRemainingTurnDuration = turnCount;
        }

        critical.mCriticalChance = modifier;
        critical.mbPercentage = true;
        BuffTarget(critical, 1);
        PlayNextCommand();
    }

    public override void Log()
    {
      
    }
}
