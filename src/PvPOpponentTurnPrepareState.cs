/*
 * Prepares the opponent's turn. It makes the opponent the current team, runs the base preparation
 * and stops if the battle was aborted. Automatic selection shows every opponent action selector in
 * attack mode, lets the team pick actions, hides the selectors and sends EvNextTurn, which leads
 * to the execute state.
 */
using UnityEngine;

public class PvPOpponentTurnPrepareState : PvPTurnPrepareState
{
	protected override void EvStateEnter ()
	{
		PvPLabyrinth pvpLabyrinth = PvPLabyrinth.GetInstance ();
		// Set before base.EvStateEnter so the shared preparation works on the opponent.
		pvpLabyrinth.currentTeam = pvpLabyrinth.opponentTeam;
		
		base.EvStateEnter ();
		if (pvpLabyrinth.IsAbort ()) {
			return;
		}
		
		PvpInGameUIController.GetInstance ().UpdateAutoTurnButton ();
		PLLuaManager.GetInstance ().RaiseEvent ("OnOpponentTurnDidStart");
	}
	
	protected override void PlayAutoSelectAction ()
	{
		PvPLabyrinth pvpLabyrinth = PvPLabyrinth.GetInstance ();
		
		float duration = 0;
		pvpLabyrinth.opponentTeam.ShowAllActionSelectors (PvPActionSelectorContoller.ActionCommand.Attack, () => {
			// The duration passed is always 0.
			pvpLabyrinth.opponentTeam.AutoActionSelector (true, duration, () => {
				pvpLabyrinth.opponentTeam.HideAllActionSelectors (() => {
					pvpLabyrinth.CallEvent (gameObject, "EvNextTurn");
				});
			});
		});
	}
	
	protected override void NextTurn ()
	{
		ChangeState ("PvPOpponentTurnExecuteState");
	}
}
