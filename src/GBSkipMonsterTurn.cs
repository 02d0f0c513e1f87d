/*
 * Calls the player's UpdateNextMonster with false, then continues the command chain.
 */
using UnityEngine;

public class GBSkipMonsterTurn : GambitCommand
{
    public override void PlayAction()
    {
        Player.GetInstance().UpdateNextMonster(false);
        PlayNextCommand();
    }

    public override void Log()
    {
    }
}
