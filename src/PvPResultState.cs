/*
 * Ends a PvP match: entry locks input, halves play speed and records a loss if the player team is
 * wiped out or the match aborted, otherwise a win. After one second it restores speed and
 * ShowResult quits the labyrinth, then restarts at the intro in loop-debug mode or reports the win
 * or loss.
 */
using UnityEngine;

public class PvPResultState : StateMachine {
	protected override void EvStateEnter() {
		PvPLabyrinth labyrinth = PvPLabyrinth.GetInstance();
		PvpInGameUIController.GetInstance().EnableInput(false);
		PvpInGameUIController.GetInstance().SetPlaySpeed(0.5f);
		labyrinth.pvpResultType = (labyrinth.playerTeam.IsAnnihilation() || labyrinth.IsAbort()) ? PvpResultType.Died : PvpResultType.Win;

		string result = labyrinth.pvpResultType == PvpResultType.Died ? "Loss" : "Win";
		labyrinth.SetTurnMessage("PvPResultState : " + result);
		QUABERENActionDelay.Action(1.0f).Play(delegate () {
			PvpInGameUIController.GetInstance().SetPlaySpeed(1f);
			ShowResult();
		});
	}

	void ShowResult() {
		PvPLabyrinth labyrinth = PvPLabyrinth.GetInstance();

		labyrinth.Quit();
		if (labyrinth.IsLoopDebug()) {
			ChangeState("PvPIntroState");
		} else {
			if (labyrinth.pvpResultType == PvpResultType.Died) {
				labyrinth.Lose();
			} else {
				labyrinth.Win();
			}
		}
	}
}
