/*
 * Gambit command that clears enemy fog across the labyrinth outside PvP, then always hands control
 * to the next command.
 */
using UnityEngine;

public class GBRemoveFogAllEnemy : GambitCommand
{
	public GBRemoveFogAllEnemy()
	{
	}

	public override void InitParams(string paramJson)
	{
	}

	public override void PlayAction()
	{
		if (Labyrinth.GetInstance().IsPvp())
		{
			this.PlayNextCommand();
			return;
		}
		Labyrinth.GetInstance().RemoveFogAllEnemy();
		this.PlayNextCommand();
	}
}
