/*
 * Removes one of the player's buffs, picked by a random index into the buff list, then continues
 * the chain.
 */
using UnityEngine;

public class GBEnemyDebuff : GambitCommand 
{
    public override void InitParams(string paramJson)
    {
    }

	public override void PlayAction()
	{
		Player player = Player.GetInstance();

        int index = Random.Range(0, player.buffs.Count);

		player.RemoveBuff(index);

		PlayNextCommand();
	}

	public override void Log()
	{
	}
}
