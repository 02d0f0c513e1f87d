/// <summary>
/// Gives the Player a double-attack buff whose only parameter is a turn count, adding it directly
/// rather than through BuffTarget.
/// </summary>
public class GBBuffDoubleAttack : GBBuff
{
    public int turnCount;

    public override void InitParams(string paramJson)
    {
        turnCount = int.Parse(paramJson);
    }

    public override void PlayAction()
    {
        Buff attack = new Buff("GBBuffDoubleAttack");
        // A negative count sets no duration and, outside PvP, makes the buff last for the stage.
        if (turnCount >= 0)
        {
            attack.mRemainingTurnDuration = turnCount;
        }
        else
        {
            if (!Labyrinth.GetInstance().IsPvp())
                attack.mbStageOnly = true;
        }
        attack.mbDoubleAttack = true;
        Player.GetInstance().AddBuff(attack);

        PlayNextCommand();
    }

    public override void Log()
    {
      
    }
}
