/// <summary>
/// Applies a percentage hit-chance buff to the parsed target, then continues the command chain.
/// </summary>
public class GBBuffAccuracy : GBBuff
{
    public float modifier;
    public int turnCount;

    public override void InitParams(string paramJson)
    {
        string[] p = paramJson.Split(',');

        SetTargetForString(p[0]);
        // The modifier is the third field and the turn count the second, so "Player,3,0.2" gives
        // 0.2 for 3 turns.
        modifier = float.Parse(p[2]);
        turnCount = int.Parse(p[1]);
    }

    public override void PlayAction()
    {
        Buff accuracy = new Buff("GBBuffAccuracy");
        if (turnCount > 0)
        {
            accuracy.mRemainingTurnDuration = turnCount;
        }

        accuracy.mHitChance = modifier;
        accuracy.mbPercentage = true;
        BuffTarget(accuracy, 1);
        PlayNextCommand();
    }

    public override void Log()
    {
      
    }
}
