/*
 * Lets the player choose commands by hand. On entry it shows the prompt and Done button and flags
 * the team as making tactics. Tapping own monsters or their selectors highlights them and toggles
 * attack or skill. Tapping an enemy sets the highlighted actor's target. Any choice that leads to
 * a skill moves to skill target selection, and Done hands over to execution.
 */
using UnityEngine;

public class PvPPlayerTurnManualState : StateMachine
{
	protected override void EvStateEnter ()
	{
		PvPLabyrinth pvpLabyrinth = PvPLabyrinth.GetInstance ();
		pvpLabyrinth.SetTurnMessage (GetType().ToString ());
		
		// The prompt reads "select a command and press Done" and is anchored to a new empty
		// GameObject.
		PvpInGameUIController.GetInstance ().ShowPopupWithIconAt (new GameObject (), PopupUIIconPosition.Right, PopupUIWindowPosition.Bottom, string.Empty, "コマンドを選択して決定ボタン", false);
		PvpInGameUIController.GetInstance ().ShowDoneButton (true);
		
		PvPActor actor = pvpLabyrinth.playerTeam.GetHighlightedPvPActor ();
		// An actor already highlighted with a skill chosen goes straight to target selection.
		if (actor != null && actor.willUseSkill) {
			ChangeState ("PvPPlayerTurnSelectSkillTargetState");
		}
		
		pvpLabyrinth.playerTeam.IsMakingTactics = true;
	}
	
	
	protected override void EvStateExit ()
	{
		// Clearing the flag on exit keeps it true only while this state is active.
		PvPLabyrinth.GetInstance().playerTeam.IsMakingTactics = false;
	}
	
	
	void EvTapMonster (EventContext context)
	{
		PvPActor actor = context.sender.GetComponent<PvPActor> ();
		
		// Tapping an own monster only highlights it, and only when it is not already highlighted
		// and not confused.
		if (actor.myTeam.teamId == PvPTeamId.PlayerTeamId) {
			if (!actor.IsHighlighted () && !actor.IsConfused ()) {
				if (AudioManager.GetInstance ()) {
					AudioManager.GetInstance ().PlaySE ("MenuConfirm");
				}		
				
				actor.HilightActionSelector (true, 0, null, true);
				
				if (actor.willUseSkill) {
					ChangeState ("PvPPlayerTurnSelectSkillTargetState");
				}
			}
		}
		else {
			PvPLabyrinth pvpLabyrinth = PvPLabyrinth.GetInstance ();
			PvPActor highlightedActor = pvpLabyrinth.playerTeam.GetHighlightedPvPActor ();
			if (highlightedActor != null) {
				if (AudioManager.GetInstance ()) {
					AudioManager.GetInstance ().PlaySE ("MenuConfirm");
				}
				
				// Any enemy tap becomes the attack target. It becomes the skill target only when
				// it matches the actor's skill targeting.
				highlightedActor.attackTarget = actor;
				if (highlightedActor.DoseMatchToMySkillTarget (actor)) {
					highlightedActor.SetSkillTarget (actor);
				}
				
				highlightedActor.ShowTargetScope ();
			}
		}
	}
	
	
	void EvTapActionSelector (EventContext context)
	{
		PvPActor actor = context.sender.GetComponent<PvPActor> ();
		
		if (!actor.IsHighlighted ()) {
			if (AudioManager.GetInstance ()) {
				AudioManager.GetInstance ().PlaySE ("MenuConfirm");
			}
			
			// On an unhighlighted selector, the command is toggled only if the skill is usable or
			// already chosen. Either way the actor is highlighted.
			if (actor.willUseSkill || actor.canUseSkill) {
				actor.ToggleActionCommand ();
			}
			
			actor.HilightActionSelector (true, 0, null, true);
			
			if (actor.willUseSkill) {
				ChangeState ("PvPPlayerTurnSelectSkillTargetState");
			}
		}
		else if (actor.willUseSkill || actor.canUseSkill) {
			if (AudioManager.GetInstance ()) {
				AudioManager.GetInstance ().PlaySE ("MenuConfirm");
			}
			
			actor.ToggleActionCommand ();
			actor.ShowTargetScope ();
			
			if (actor.willUseSkill) {
				ChangeState ("PvPPlayerTurnSelectSkillTargetState");
			}
		}
	}
	
	void EvPressDoneButton ()
	{
		if (AudioManager.GetInstance ()) {
			AudioManager.GetInstance ().PlaySE ("MenuConfirm");
		}
		
		PvpInGameUIController.GetInstance ().HidePopup (true);
		PvpInGameUIController.GetInstance ().HideDoneButton (true);
		
		PvPLabyrinth pvpLabyrinth = PvPLabyrinth.GetInstance ();
		
		// Done clears the highlighted actor's scope and highlight, hides all selectors and only
		// then starts execution.
		PvPActor actor = pvpLabyrinth.playerTeam.GetHighlightedPvPActor ();
		if (actor != null) {
			actor.HideTargetScope ();
			actor.HilightActionSelector (false, 1, null, true, true);
		}
		
		pvpLabyrinth.playerTeam.HideActionSelector ();
		
		ChangeState ("PvPPlayerTurnExecuteState");
	}
}
