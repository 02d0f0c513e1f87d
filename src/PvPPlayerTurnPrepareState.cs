/*
 * Prepares the player's PvP turn. On entry it makes the player team current and runs the base
 * preparation; unless the match has aborted, it prompts for a tap when auto-turn is on after the
 * first turn, refreshes the auto-turn button, raises a Lua event and flags the team as making
 * tactics. PlayAutoSelectAction either fills in default Attack commands and hands over to the
 * manual state, or in auto mode plays timed selector animations and then calls EvNextTurn. All tap
 * handlers funnel into EvTapMonster.
 */
using UnityEngine;
using System.Collections.Generic;

public class PvPPlayerTurnPrepareState : PvPTurnPrepareState {
	protected override void EvStateEnter() {
		PvPLabyrinth labyrinth = PvPLabyrinth.GetInstance();
		// Assigned before the base entry runs, so currentTeam already points at the player team
		// during it.
		labyrinth.currentTeam = labyrinth.playerTeam;
		base.EvStateEnter();
		if (labyrinth.IsAbort()) {
			return;
		}
		// turnCount > 0 keeps the prompt off the very first turn.
		if (PvpInGameUIController.GetInstance().isAutoTurnEnabled && labyrinth.turnCount > 0) {
			PvpInGameUIController.GetInstance().ShowPopupAt(PopupUIWindowPosition.Bottom, string.Empty, "画面をタップしてコマンド選択", true);
		}
		PvpInGameUIController.GetInstance().UpdateAutoTurnButton();
		PLLuaManager.GetInstance().RaiseEvent("OnPlayerTurnDidStart");
		// Cleared again in EvStateExit.
		labyrinth.playerTeam.IsMakingTactics = true;
	}

	protected override void EvStateExit() {
		PvPLabyrinth labyrinth = PvPLabyrinth.GetInstance();
		labyrinth.playerTeam.IsMakingTactics = false;
	}

	protected override void PlayAutoSelectAction() {
		PvPLabyrinth labyrinth = PvPLabyrinth.GetInstance();

		if (!PvpInGameUIController.GetInstance().isAutoTurnEnabled) {
			// Any actor without a reserved command defaults to Attack with argument 1, so every
			// actor has a command before manual selection starts.
			foreach (PvPActor actor in PvPLabyrinth.GetInstance().playerTeam.GetActors()) {
				if (!actor.hasCommandReserved) {
					actor.SetActionCommand(PvPActionSelectorContoller.ActionCommand.Attack, 1);
					actor.hasCommandReserved = true;
				}
			}
			labyrinth.playerTeam.ShowAllActionSelectors(PvPActionSelectorContoller.ActionCommand.None, delegate () {
				List<PvPActor> activeActors = labyrinth.playerTeam.GetOperationalPvPActors();
				// Walks backwards so index 0 is highlighted last; the final argument is true for
				// every actor except index 0.
				for (int i = activeActors.Count - 1; i >= 0; i--) {
					activeActors[i].HilightActionSelector(true, 0, null, false, i > 0);
				}
				ChangeState("PvPPlayerTurnManualState");
			});
		} else {
			int activeActorsCount = labyrinth.playerTeam.GetOperationalPvPActors().Count;
			float minWaitDuration = 2.8f;
			// Per-actor animation time times the operational count; e.g. if one actor's show, five
			// blinks and hide total 0.5s with 3 actors, this is 1.5 and the wait becomes (2.8 -
			// 1.5) / 3 ≈ 0.43s, never below 0.
			float autoActionDuration = (PvPActionSelectorContoller.showingAnimationDuration + PvPActionSelectorContoller.blinkSpeed * 5 + PvPActionSelectorContoller.hidingAnimationDuration) * activeActorsCount;
			float waitDuration = Mathf.Max((minWaitDuration - autoActionDuration) / Mathf.Max(activeActorsCount, 1), 0f);
			labyrinth.playerTeam.ShowAllActionSelectors(PvPActionSelectorContoller.ActionCommand.Attack, delegate () {
				// With no operational actors a fixed 0.2s wait is used.
				labyrinth.playerTeam.AutoActionSelector(true, activeActorsCount == 0 ? 0.2f : waitDuration, delegate () {
					labyrinth.playerTeam.HideAllActionSelectors(delegate () {
						labyrinth.CallEvent(this.gameObject, "EvNextTurn");
					});
				});
			});
		}
	}

	protected override void NextTurn() {
		if (PvpInGameUIController.GetInstance().isAutoTurnEnabled) {
			PvpInGameUIController.GetInstance().HidePopup();
		}
		ChangeState("PvPPlayerTurnExecuteState");
	}

	/// <summary>
	/// A screen tap is treated as a tap on the highlighted actor by rewriting the sender; nothing
	/// happens when none is highlighted.
	/// </summary>
	void EvTapScreen(EventContext context) {
		PvPLabyrinth labyrinth = PvPLabyrinth.GetInstance();
		PvPActor actor = labyrinth.playerTeam.GetHighlightedPvPActor();
		if (actor != null) {
			context.sender = actor.gameObject;
			EvTapMonster(context);
		}
	}

	void EvTapMonster(EventContext context) {
		PvPActor actor = context.sender.GetComponent<PvPActor>();
		// Taps on opponent monsters are ignored.
		if (actor.myTeam.teamId != PvPTeamId.PlayerTeamId) {
			return;
		}

		if (AudioManager.GetInstance()) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		actor.myTeam.CancelActionSelector();

		foreach (PvPActor actorInTeam in PvPLabyrinth.GetInstance().playerTeam.GetActors()) {
			if (!actorInTeam.hasCommandReserved) {
				actorInTeam.SetActionCommand(PvPActionSelectorContoller.ActionCommand.Attack, 1);
				actorInTeam.hasCommandReserved = true;
			}
		}
		actor.HilightActionSelector(true, 0);

		actor.myTeam.ShowAllActionSelectors(delegate() {
			ChangeState("PvPPlayerTurnManualState");
		});
	}

	void EvTapActionSelector(EventContext context) {
		EvTapMonster(context);
	}
}
