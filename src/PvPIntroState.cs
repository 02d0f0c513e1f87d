/*
 * Intro phase of the PvP state machine. On entry it shows the field and both status panels. It
 * then polls every 0.1 s until no dialog is shown, and only then switches to PvPBattleState.
 */
using System.Collections;

using UnityEngine;

public class PvPIntroState : StateMachine
{
	protected override void EvStateEnter ()
	{
		PvPLabyrinth.GetInstance ().SetTurnMessage ("PvPIntroState");
		PvPLabyrinth pvpLabyrinth = PvPLabyrinth.GetInstance ();
		pvpLabyrinth.ShowField ();
		
		PvpInGameUIController.GetInstance ().ShowPvpPlayerStatus (true);
		PvpInGameUIController.GetInstance ().ShowPvpOpponentStatus (true);
		
		StartCoroutine ("ExecuteNextSkillAction_");
	}
	
	
	protected IEnumerator ExecuteNextSkillAction_ ()
	{
		yield return new WaitForSeconds (0.1f);
		// Waits out any dialog opened during entry, for example by Lua events, so battle does not
		// start underneath it.
		while (!DialogController.GetInstance ().IsDialogHidden ()) {
			yield return new WaitForSeconds (0.1f);
		}
		
		ChangeState ("PvPBattleState");
	}
}
