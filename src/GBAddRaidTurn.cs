/*
 * Gambit command that adds a parsed number of turns to the player's current raid turn count,
 * clamps it, then continues the command chain.
 */
using UnityEngine;
public class GBAddRaidTurn : GambitCommand {
    public int turn;

    public GBAddRaidTurn() { }

    /// <summary>
    /// Non-numeric input sets turn to zero.
    /// </summary>
    public override void InitParams(string paramJson) { if (!int.TryParse(paramJson, out turn)) { turn = 0; } }

    public override void PlayAction() {
        Player p = Player.GetInstance();
        // A total above the start count becomes start plus one; for example, start 5, current 4
        // and turn 3 give 6.
        if ((p.currentRaidTurnCount + turn) > p.startRaidTurnCount) { p.currentRaidTurnCount = p.startRaidTurnCount + 1; } else {
            p.currentRaidTurnCount += turn;
            // Negative turns floor the count at 1.
            if (p.currentRaidTurnCount < 1) { p.currentRaidTurnCount = 1; } }
        PlayNextCommand();
    }

    public override void Log() { }
}
