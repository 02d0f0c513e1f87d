/*
 * Sends FinishAnimation to its GameObject's components, ignoring a missing receiver, and does not
 * start the next command itself.
 */
using UnityEngine;

public class GBWaitTurn : GambitCommand
{
	public override void InitParams(string paramJson){}

    //ターン経過待ち。
    public override void PlayAction()
    {
        base.gameObject.SendMessage("FinishAnimation", SendMessageOptions.DontRequireReceiver);
    }
	
}
