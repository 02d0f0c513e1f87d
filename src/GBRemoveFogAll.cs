/*
 * Gambit command that clears all labyrinth fog, passing along its charge flag, except in PvP;
 * either way it continues to the next command.
 */
using System;
using UnityEngine;

public class GBRemoveFogAll : GambitCommand
{
	public bool isCharge;

	public GBRemoveFogAll()
	{
	}

	public override void InitParams(string paramJson)
	{
		string[] array = paramJson.Split(new char[]
		{
			','
		});
		if (array.Length >= 1)
		{
			// Only an exact lowercase "true" in field 0 sets the flag.
			this.isCharge = (array[0] == "true");
		}
		else
		{
			this.isCharge = false;
		}
	}

	public override void PlayAction()
	{
		if (Labyrinth.GetInstance().IsPvp())
		{
			this.PlayNextCommand();
			return;
		}
		Labyrinth.GetInstance().RemoveFogAll(this.isCharge);
		this.PlayNextCommand();
	}
}
