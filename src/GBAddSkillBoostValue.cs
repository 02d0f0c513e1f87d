/*
 * Gambit command that gives a parsed amount of experience to each player monster except the last
 * selected one, then continues the chain.
 */
using UnityEngine;

public class GBAddSkillBoostValue : GambitCommand {
    public int addValue;

    public GBAddSkillBoostValue() { }

    public override void InitParams(string paramJson) {
        string[] param = paramJson.Split(',');
        // Only the first comma-separated value is read, and non-numeric input gives zero.
        if (!int.TryParse(param[0], out addValue)) { addValue = 0; }
    }

    public override void PlayAction() {
        Player p = Player.GetInstance();
        for (int i = 0; i < p.monsters.Count; ++i) {
            if (i != p.mLastSelectedMonsterIndex) {
                Monster mst = p.monsters[i].GetComponent<Monster>();
                // Entries without a Monster component are skipped.
                if (mst != null) { p.AddExperience(addValue, false, mst); }
            }
        }
        PlayNextCommand();
    }

    public override void Log() { }
}
