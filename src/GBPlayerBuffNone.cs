/*
 * Adds a hidden buff with no effect, tagged GBPlayerBuffNone, to the player, then continues to the
 * next command. The turn count parsed in InitParams sets its duration, and a negative count makes
 * it permanent, limited to the stage outside PvP.
 */
using UnityEngine;

/// <summary>
/// バフを何もない状態にする。
/// </summary>
public class GBPlayerBuffNone : GambitCommand
{
    /// <summary>バフ時間</summary>
	public int turnCount;
    
    /// <summary>
    /// バフを何もない状態にする。
    /// </summary>
    public GBPlayerBuffNone () : base()
    {
    }

    /// <summary>
    /// パラメータの初期化を行なう。
    /// </summary>
    /// <param name="paramJson">初期化に使えるパラメータ。</param>
    public override void InitParams(string paramJson)
    {
        string[] strArray = paramJson.Split(',');

        if ( false == int.TryParse(strArray[0], out turnCount))
        {
            // Non-numeric input gives 0, which takes the timed branch rather than the permanent
            // one.
            turnCount = 0;
        }
    }

    /// <summary>
    /// イベントアクションを開始する
    /// </summary>
    public override void PlayAction()
	{
        // バフの初期化のみ行なう
        Buff buff = new Buff(player.SkillID);
        buff.buffType = "GBPlayerBuffNone";
        // バフ時間までに変更
        if (turnCount >= 0)
        {
            buff.mRemainingTurnDuration = turnCount;
        }
        // 永続のとき
        else
        {
            // PVEのとき
            if (!Labyrinth.GetInstance().IsPvp())
            {
                // ステージ限定の永続に
                buff.mbStageOnly = true;
            }
        }
        buff.mIsHideStateIcon = true;
        Player.GetInstance().AddBuff(buff);

        PlayNextCommand();
	}

    /// <summary>
    /// ログ関数
    /// </summary>
    public override void Log ()
    {

    }
}
