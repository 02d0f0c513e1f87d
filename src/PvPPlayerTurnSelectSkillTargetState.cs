/*
 * Lets the player pick a skill target for the highlighted actor; entry highlights it and opens its
 * skill window if it will use a skill, and exit closes the window. Tapping another own-team actor
 * moves the highlight, returning to the manual state when that actor won't use a skill. Tapping an
 * enemy retargets the highlighted actor's skill within its current target's team. Tapping a
 * selector toggles attack and skill where allowed, and the done button clears highlights and
 * selectors before moving to execution.
 */
using UnityEngine;

public class PvPPlayerTurnSelectSkillTargetState : StateMachine {
	protected override void EvStateEnter() {
		PvPLabyrinth labyrinth = PvPLabyrinth.GetInstance();
		labyrinth.SetTurnMessage(this.GetType().ToString());
		PvPActor actor = labyrinth.playerTeam.GetHighlightedPvPActor();

		if (actor != null && actor.willUseSkill) {
			actor.HilightActionSelector(true, 0);
			PvPLabyrinth.GetInstance().ShowSkillWindow(true, actor.gameObject);
		}
	}

	protected override void EvStateExit() {
		PvPLabyrinth.GetInstance().ShowSkillWindow(false, null);
	}

	void EvTapMonster(EventContext context) {
		PvPActor actor = context.sender.GetComponent<PvPActor>();
		if (actor.myTeam.teamId == PvPTeamId.PlayerTeamId) {
			// Tapping the actor that is already highlighted does nothing.
			if (!actor.IsHighlighted()) {
				if (AudioManager.GetInstance()) {
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				actor.HilightActionSelector(true, 0);
				if (!actor.willUseSkill) {
					ChangeState("PvPPlayerTurnManualState");
				} else {
					PvPLabyrinth.GetInstance().ShowSkillWindow(true, actor.gameObject);
				}
			}
		} else {
			PvPLabyrinth labyrinth = PvPLabyrinth.GetInstance();
			PvPActor highlightedActor = labyrinth.playerTeam.GetHighlightedPvPActor();
			// Retargeting needs an existing skill target on the tapped actor's team; otherwise the
			// tap is silently ignored.
			if (highlightedActor != null && highlightedActor.willUseSkill && highlightedActor.skillTarget != null && highlightedActor.skillTarget.myTeam == actor.myTeam) {
				if (AudioManager.GetInstance()) {
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				highlightedActor.SetSkillTarget(actor);
				// The skill target and the attack target are set to the same actor.
				highlightedActor.attackTarget = actor;
				highlightedActor.ShowTargetScope(true);
				PvPLabyrinth.GetInstance().ShowSkillWindow(true, highlightedActor.gameObject);
			}
		}
	}

	void EvTapActionSelector(EventContext context) {
		PvPActor actor = context.sender.GetComponent<PvPActor>();

		// On the first tap the command is toggled only when a skill is chosen or available, then
		// the actor is highlighted.
		if (!actor.IsHighlighted()) {
			if (AudioManager.GetInstance()) {
				AudioManager.GetInstance().PlaySE("MenuConfirm");
			}
			if (actor.willUseSkill || actor.canUseSkill) {
				actor.ToggleActionCommand();
			}
			actor.HilightActionSelector(true, 0);
			if (!actor.willUseSkill) {
				ChangeState("PvPPlayerTurnManualState");
			} else {
				PvPLabyrinth.GetInstance().ShowSkillWindow(true, actor.gameObject);
			}
		} else {
			// A tap on an already highlighted actor with no skill chosen or available has no
			// effect, not even a sound.
			if (actor.willUseSkill || actor.canUseSkill) {
				if (AudioManager.GetInstance()) {
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				actor.ToggleActionCommand();
				actor.ShowTargetScope(true);
				if (!actor.willUseSkill) {
					ChangeState("PvPPlayerTurnManualState");
				} else {
					PvPLabyrinth.GetInstance().ShowSkillWindow(true, actor.gameObject);
				}
			}
		}
	}

	void EvPressDoneButton() {
		if (AudioManager.GetInstance()) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		PvpInGameUIController.GetInstance().HidePopup();
		PvpInGameUIController.GetInstance().HideDoneButton();
		PvPLabyrinth labyrinth = PvPLabyrinth.GetInstance();
		PvPActor activeActor = labyrinth.playerTeam.GetHighlightedPvPActor();
		if (activeActor != null) {
			activeActor.HideTargetScope();
			// Highlight is removed before the selectors are hidden and the state changes to
			// execution.
			activeActor.HilightActionSelector(false, 1, null, true, true);
		}
		labyrinth.playerTeam.HideActionSelector();
		ChangeState("PvPPlayerTurnExecuteState");
	}
}
