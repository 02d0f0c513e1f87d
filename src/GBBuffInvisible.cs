/// <summary>
/// Applies an invisibility buff whose only parameter is a turn count. In PvP it also sets
/// mOtherDefense to 1 and starts suspended.
/// </summary>
public class GBBuffInvisible : GBBuff
{
    public int turnCount;

    public override void InitParams(string paramJson)
    {
        turnCount = int.Parse(paramJson);
    }

    public override void PlayAction()
    {
        Buff b = new Buff("GBBuffInvisible");
        // A negative count sets no duration and, outside PvP, makes the buff stage-only.
        if (turnCount >= 0)
        {
            b.mRemainingTurnDuration = turnCount;
        }
        else
        {
            if (!Labyrinth.GetInstance().IsPvp())
                b.mbStageOnly = true;
        }
        b.mbInvisible = true;

        if (Labyrinth.GetInstance().IsPvp())
        {
            b.mOtherDefense = 1f;
        }

        // Suspended at the start of an battle in PvP
        if (Labyrinth.GetInstance().IsPvp())
        {
            b.isSuspended = true;
        }

        BuffTarget(b, 1);
        PlayNextCommand();
    }

    public override void Log()
    {
      
    }
}
