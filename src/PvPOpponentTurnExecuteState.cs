/*
 * Ends the opponent's turn after the base step. It flags turn passing, updates each live opponent
 * actor's wait time and cancels any scheduled pass, raises OnOpponentTurnDidEnd and moves to the
 * opponent interval state.
 */
using System.Collections.Generic;
using UnityEngine;

public class PvPOpponentTurnExecuteState : PvPTurnExecuteState
{
	protected override void NextTurn ()
	{
		base.NextTurn ();
		
		PvPLabyrinth pvpLabyrinth = PvPLabyrinth.GetInstance ();
		pvpLabyrinth.mbPassingTurn = true;
		List<PvPActor> actors = pvpLabyrinth.opponentTeam.GetLivePvPActors ();
		foreach (PvPActor actor in actors) {
			actor.UpdateWaitTime ();
			actor.UnscheduleToPassTurn ();
		}
		
		PLLuaManager.GetInstance ().RaiseEvent ("OnOpponentTurnDidEnd");
		
		ChangeState ("PvPOpponentTurnIntervalState");
	}
}
