/*
 * Ends the player's turn after the base step. It flags turn passing, updates each live player
 * actor's wait time and cancels any scheduled pass, raises OnPlayerTurnDidEnd and moves to the
 * player interval state.
 */
using System.Collections.Generic;
using UnityEngine;

public class PvPPlayerTurnExecuteState : PvPTurnExecuteState
{
	
	protected override void NextTurn ()
	{
		base.NextTurn ();
		
		PvPLabyrinth pvpLabyrinth = PvPLabyrinth.GetInstance ();
		pvpLabyrinth.mbPassingTurn = true;
		List<PvPActor> actors = pvpLabyrinth.playerTeam.GetLivePvPActors ();
		foreach (PvPActor actor in actors) {
			actor.UpdateWaitTime ();
			actor.UnscheduleToPassTurn ();
		}
		
		PLLuaManager.GetInstance ().RaiseEvent ("OnPlayerTurnDidEnd");

		ChangeState ("PvPPlayerTurnIntervalState");
	}
}
