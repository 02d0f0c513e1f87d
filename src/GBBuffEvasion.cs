/// <summary>
/// Applies a percentage evasion buff to the parsed target and continues the chain. The buff starts
/// suspended in PvP, and fields are target, modifier, turns.
/// </summary>
public class GBBuffEvasion : GBBuff
{
    public float modifier;
    public int turnCount;

    public override void InitParams(string paramJson)
    {
        string[] p = paramJson.Split(',');

        SetTargetForString(p[0]);
        modifier = float.Parse(p[1]);
        turnCount = int.Parse(p[2]);
    }

    public override void PlayAction()
    {
        Buff evasion = new Buff("GBBuffEvasion");
        // Only a positive turn count sets a duration, so 0 and negatives keep the Buff's default.
        if (turnCount > 0)
        {
            evasion.mRemainingTurnDuration = turnCount;
        }

        evasion.mEvasion = modifier;
        evasion.mbPercentage = true;

        // Suspended at the start of an battle in PvP
        if (Labyrinth.GetInstance().IsPvp())
        {
            evasion.isSuspended = true;
        }

        BuffTarget(evasion, 1);
        PlayNextCommand();
    }

    public override void Log()
    {
      
    }
}
