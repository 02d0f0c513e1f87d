/*
 * Runs the execute phase of a PvP turn for the current team: skills go first, then attacks, and
 * each one is an asynchronous step that calls back into this state when it ends. EvStateEnter
 * builds the action order and starts the skill chain. ExecuteNextSkillAction_ and
 * SkillFinishDelegate take turns consuming labyrinth.currentTeam.skillOrder from the front. When
 * that list is empty, control passes to ExecuteNextAttackAction_ and AttackFinishDelegate, which
 * consume actionOrder in the same way. Before acting, each step waits for dialogs and popups to
 * clear. The attack chain ends in FinishTurnExecute, which cleans the attack controller and
 * applies stage recovery in NextTurn.
 */
using System;
using System.Collections;
using UnityEngine;

public class PvPTurnExecuteState : StateMachine
{
	/// <summary>
	/// Counts attacks actually started this turn; dead, passing and stunned actors do not count.
	/// Once actionOrder empties, AttackFinishDelegate finishes at once if this is zero; otherwise
	/// it runs one more ExecuteNextAttackAction_ pass, which waits for dialogs and popups first.
	/// </summary>
	private int	orderedActionCount;

	protected override void EvStateEnter()
	{
		// Reset on every entry so the count covers only this turn's attacks.
		orderedActionCount = 0;
		PvPLabyrinth	labyrinth = PvPLabyrinth.GetInstance();
		labyrinth.SetTurnMessage(GetType().ToString());

		// 行動順序リストを作る.
		labyrinth.currentTeam.MakeActionOrderList();

		// 直前に攻撃されたエレメントをクリア.
		labyrinth.currentTeam.LastAttackedElement = Element.None;

		// Starts the skill chain; the attack chain is reached only through SkillFinishDelegate
		// once skillOrder is empty.
		ExecuteNextSkillAction();
	}

	/// <summary>
	/// 次のターンにうつる
	/// </summary>
	protected virtual void NextTurn()
	{
		if ( !gameObject.activeSelf )
		{
			return;
		}

		// ステージ回復効果
		int	recoveryValue	= 0;
		// Stage recovery: each living targetTeam actor with the StageRecovery passive adds half
		// its mRecoveryValue (integer division), and every living actor of that team is healed by
		// the total. For values 30 and 25 each actor gains 15 + 12 = 27; a value of 1 adds
		// nothing.
		foreach ( PvPActor actor in PvPLabyrinth.GetInstance().targetTeam.GetActors() )
		{
			if ( actor.IsDead() )
			{
				continue;
			}
			PassiveSkill	passiveSkill = actor.passiveSkill;
			if ( passiveSkill == null || passiveSkill.skillType != PassiveSkillType.StageRecovery )
			{
				continue;
			}
			int hp = ((PSStageRecovery)passiveSkill).mRecoveryValue;
			recoveryValue += hp / 2;
		}
		if ( recoveryValue > 0 )
		{
			foreach ( PvPActor actor in PvPLabyrinth.GetInstance().targetTeam.GetActors() )
			{
				if ( actor.IsDead() )
				{
					continue;
				}
				actor.AddHealth( recoveryValue );
			}
		}
	}

	/// <summary>
	/// 攻撃終了イベント
	/// </summary>
	protected virtual void EvFinishAttack()
	{
		// 攻撃終了時に演出待機
		ABGActionDelay.Action( 0f ).Play( () =>
		{
			FinishTurnExecute();
		} );
	}

	/// <summary>
	/// ターン実行の終了
	/// </summary>
	private void FinishTurnExecute()
	{
		// 攻撃コントローラーをクリア
		PvPAttackController.GetInstance().Clean();
		NextTurn();
	}

	/// <summary>
	/// スキル終了通知.
	/// </summary>
	private void SkillFinishDelegate()
	{
		// The front of skillOrder is the actor whose skill just ended, so it is removed only here;
		// an already empty list goes straight to the attack phase.
		PvPLabyrinth	labyrinth = PvPLabyrinth.GetInstance();

		// 0:スキル発動リストが空なら次のフェーズ.
		if ( labyrinth.currentTeam.skillOrder.Count == 0 )
		{
			ExecuteNextAttackAction();
		}
		// 残っていればスキルの実行.
		else
		{
			// 発動したリストを削除.
			labyrinth.currentTeam.skillOrder.RemoveAt( 0 );
			// 先頭 ( 次のキャラクター ) がいなければ攻撃実行.
			if ( labyrinth.currentTeam.skillOrder.Count == 0 )
			{
				ExecuteNextAttackAction();
			}
			// 残っていれば実行.
			else
			{
				ExecuteNextSkillAction();
			}
		}
	}

	/// <summary>
	/// 次のスキルを実行する
	/// </summary>
	protected void ExecuteNextSkillAction()
	{
		// オブジェクトが無効な場合は処理をしない
		if ( !gameObject.activeSelf )
		{
			return;
		}
		// The coroutine is started by its name as a string, so ExecuteNextSkillAction_ must keep
		// exactly that name; a rename still compiles but the lookup then finds no method.
		StartCoroutine( "ExecuteNextSkillAction_" );
	}

	protected IEnumerator ExecuteNextSkillAction_()
	{
		// ダイアログ待機.
		while ( !DialogController.GetInstance().IsDialogHidden() )
		{
			// Polls every 0.1 s until no dialog is shown; WaitForSeconds uses scaled time, so the
			// play speed set through Time.timeScale changes these waits.
			yield return new WaitForSeconds( 0.1f );
		}

		// ポップアップが閉じ切るの待機.
		if ( !PvpInGameUIController.GetInstance().IsPopupHidden() )
		{
			// A visible popup gets one single one-second wait rather than a poll loop.
			yield return new WaitForSeconds( 1 );
		}

		PvPLabyrinth	labyrinth = PvPLabyrinth.GetInstance();
		// On abort the chain still goes through SkillFinishDelegate, which drops one skillOrder
		// entry per pass until the list is empty and the attack phase begins.
		Debug.Log( "DidSkill : labyrinth.currentTeam.skillOrder.Count=" + labyrinth.currentTeam.skillOrder.Count );
		// 0:スキル発動リストが空
		if ( labyrinth.currentTeam.skillOrder.Count == 0 || labyrinth.IsAbort() )
		{
			// ターン実行終了
			SkillFinishDelegate();
			yield break;
		}

		// The actor stays at index 0 while it acts; SkillFinishDelegate removes it after the
		// skill, skip or stun popup finishes.
		PvPActor	actor = labyrinth.currentTeam.skillOrder[ 0 ];

		int	isDead = actor.IsDead() ? 1 : 0;
		// Dead or passing actors are skipped with no delay; an actor that cannot act gets a popup
		// with its name and a one-second delay before the chain continues.
		if ( actor.passesTurn || isDead > 0 )
		{
			// 死んでいるかPassTurn
			SkillFinishDelegate();
		}
		else if ( actor.CanExecuteAction() )
		{
			// 行動させる
			actor.UseSkill( SkillFinishDelegate );
		}
		else
		{
			// 気絶時の表示.
			PvpInGameUIController.GetInstance().ShowPopup( string.Empty, actor.monsterArchetype.mName + "は動くことが出来ない！" );
			ABGActionDelay.Action( 1f ).Play( () =>
			{
				SkillFinishDelegate();
			} );
		}
	}

	/// <summary>
	/// 攻撃完了の通知
	/// </summary>
	private void AttackFinishDelegate()
	{
		// Unlike the skill chain, an abort here ends the turn at once without draining
		// actionOrder.
		PvPLabyrinth	labyrinth = PvPLabyrinth.GetInstance();

		// 0:攻撃実行リストが空なら次のフェーズ
		if ( labyrinth.currentTeam.actionOrder.Count == 0
			 || labyrinth.IsAbort() )
		{
			FinishTurnExecute();
		}
		// 残っていれば実行
		else
		{
			// 実行中から削除
			labyrinth.currentTeam.actionOrder.RemoveAt( 0 );

			// 残っていなければ次のフェーズへ
			if ( labyrinth.currentTeam.actionOrder.Count == 0
				 && orderedActionCount == 0 )
			{
				// Example: the first actor is dead and the second attacks. When the second
				// finishes, the list empties with orderedActionCount at 1, so
				// ExecuteNextAttackAction_ runs once more, finds the list empty and returns here
				// to finish.
				FinishTurnExecute();
			}
			// 残っていれば攻撃を実行
			else
			{
				ExecuteNextAttackAction();
			}
		}
	}

	/// <summary>
	/// 次の攻撃を実行する
	/// </summary>
	protected void ExecuteNextAttackAction()
	{
		// オブジェクトが無効な場合は処理をしない
		if ( !gameObject.activeSelf )
		{
			return;
		}
		// Started by name like the skill coroutine, so ExecuteNextAttackAction_ must keep this
		// exact name.
		StartCoroutine( "ExecuteNextAttackAction_" );
	}

	protected IEnumerator ExecuteNextAttackAction_()
	{
		// ダイアログ待機.
		while ( !DialogController.GetInstance().IsDialogHidden() )
		{
			yield return new WaitForSeconds( 0.1f );
		}

		// ポップアップが閉じ切るの待機.
		if ( !PvpInGameUIController.GetInstance().IsPopupHidden() )
		{
			yield return new WaitForSeconds( 1 );
		}

		PvPLabyrinth	labyrinth = PvPLabyrinth.GetInstance();
		Debug.Log( "DidAttack : labyrinth.currentTeam.actionOrder.Count=" + labyrinth.currentTeam.actionOrder.Count );
		// 0:攻撃実行リストが空
		if ( labyrinth.currentTeam.actionOrder.Count == 0 )
		{
			// ターン実行終了
			AttackFinishDelegate();
			yield break;
		}

		PvPActor	actor = labyrinth.currentTeam.actionOrder[ 0 ];
		int		isDead  = actor.IsDead() ? 1 : 0;
		if ( actor.passesTurn || isDead > 0 )
		{
			// 死んでいるかPassTurn
			AttackFinishDelegate();
		}
		else
		{
			if ( actor.CanExecuteAction() )
			{
				// Only actors that really attack are counted, and the count rises before Attack is
				// called with the callback.
				orderedActionCount++;
				// 行動させる
				actor.Attack( AttackFinishDelegate );
			}
			else
			{
				// 気絶時の表示.
				PvpInGameUIController.GetInstance().ShowPopup( string.Empty, actor.monsterArchetype.mName + "は動くことが出来ない！" );
				ABGActionDelay.Action( 1f ).Play( () =>
				{
					AttackFinishDelegate();
				} );
			}
		}
	}

	/// <summary>
	/// スキルのターゲットをセットする.
	/// </summary>
	private void EvSelectSkillTarget( EventContext context )
	{
		// When the current target is dead, the target is swapped for a living member of the
		// target's team.
		PvPActor actor = context.sender.GetComponent<PvPActor>();
		PvPActor target = actor.skillTarget;
		if ( target != null && target.IsDead() )
		{
			// 倒されているなら生きているチームメンバーに切り替える
			target = target.GetLiveTeamMember();
		}

		// ターゲットがいれば選択する
		if ( target != null )
		{
			// The chosen target is written to selectedObject on the shared Labyrinth instance.
			Labyrinth.GetInstance().selectedObject = target.gameObject;
		}
		else
		{
			Debug.LogWarning( "EvSelectSkillTarget - no skill target" );
			// With no target, the sender's GambitPlayer, if it has one, is told to finish its
			// gambit.
			var gambitPlayer = context.sender.GetComponent<GambitPlayer>();
			if ( gambitPlayer != null ) gambitPlayer.FinishGambit();
		}
	}

}
