/*
 * Pauses between PvP turns. On entry it increments the turn count and then either ends the match
 * or continues. The match ends, after a 2.5-second delay, in PvPResultState when either team is
 * wiped out with no spare monsters or the match is aborted. Otherwise every actor's reserved
 * command is cleared and, once dialogs close and intervalDelay seconds pass, CollectFogs and
 * NextTurn move on to PvPPlayerTurnExecuteState.
 */
using System.Collections;
using UnityEngine;

public class PvPTurnIntervalState : StateMachine
{
	/// <summary>
	/// Seconds of scaled time between the dialog check and CollectFogs.
	/// </summary>
	public float	intervalDelay = 1;

	protected override void EvStateEnter()
	{
		PvPLabyrinth	labyrinth = PvPLabyrinth.GetInstance();

		labyrinth.IncTurn();
		labyrinth.SetTurnMessage(GetType().ToString());

		// 放棄の場合も処理
		if ( (labyrinth.playerTeam.IsAnnihilation() && !labyrinth.playerTeam.HasSpareMonsters())
			 || (labyrinth.opponentTeam.IsAnnihilation() && !labyrinth.opponentTeam.HasSpareMonsters())
			 || labyrinth.IsAbort()
		)
		{
			// 全滅していれば勝負が決まったので終わり.
			ABGActionDelay.Action(2.5f).Play (()=>{ChangeState( "PvPResultState" );});
		}
		else
		{
			// 待機したら残像回収に移る.
			foreach ( PvPActor actor in labyrinth.playerTeam.GetActors() )
			{
				actor.hasCommandReserved = false;
			}
			foreach ( PvPActor actor in labyrinth.opponentTeam.GetActors() )
			{
				actor.hasCommandReserved = false;
			}
			StartCoroutine( "ExecuteNextAction_" );
		}
	}

	/// <summary>
	/// 次の行動を実行する
	/// </summary>
	protected IEnumerator ExecuteNextAction_()
	{
		// ダイアログが存在するうちは実行しない
		while ( !DialogController.GetInstance().IsDialogHidden() )
		{
			yield return new WaitForSeconds(0.1f );
		}
		ABGActionDelay.Action( intervalDelay ).Play( () =>
		{
			CollectFogs();
		} );

		yield break;
	}

	/// <summary>
	/// 残像回収
	/// </summary>
	protected virtual void CollectFogs()
	{
		// 次のたーんに移る.
		NextTurn();
	}

	/// <summary>
	/// 次ターンに移る
	/// </summary>
	protected virtual void NextTurn()
	{
		// 相手ターンを開始する
		ChangeState( "PvPPlayerTurnExecuteState" );
	}

	// Update is called once per frame
	void Update()
	{

	}
}
