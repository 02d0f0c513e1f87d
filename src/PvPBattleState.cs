/*
 * Shows the battle turn message, enables input, and after a 0.1 s delay switches to
 * PvPPlayerTurnPrepareState.
 */
using System;

public class PvPBattleState : StateMachine
{
	protected override void EvStateEnter()
	{
		PvPLabyrinth instance = PvPLabyrinth.GetInstance();
		instance.SetTurnMessage("PvPBattleState");
		PvpInGameUIController.GetInstance().EnableInput(true);
		ABGActionSequential abgactionSequential = ABGActionSequential.Action(new ABGAction[]
		{
			ABGActionDelay.Action(0.1f)
		});
		abgactionSequential.Play(delegate
		{
			base.ChangeState("PvPPlayerTurnPrepareState");
		});
	}

	private void Update()
	{
	}
}
