using System.Collections;
using UnityEngine;

public class PvPTurnPrepareState : StateMachine
{
	protected ABGAction autoSelectAnim;

	protected override void EvStateEnter()
	{
		PvPLabyrinth	labyrinth = PvPLabyrinth.GetInstance();

		// An aborted match goes straight to the next turn, skipping setup and the
		// auto-select coroutine.
		if ( labyrinth.IsAbort() )
		{
			NextTurn();
			return;
		}
			
		labyrinth.SetTurnMessage(GetType().ToString());

		// ここに来るまでに選んだ行動を元に行動順位を作る.
		SetupAttacker();

		// 行動順位（ソートされた）リストを作る.
		PlanTurnActionsOfTeam();

		// 行動無しなどの変則ターンの場合.
		StartCoroutine( "ExecuteNextAction_" );
	}

	/// <summary>
	/// 次の行動を実行する
	/// </summary>
	protected IEnumerator ExecuteNextAction_()
	{
		// 待機時間.
		while ( !DialogController.GetInstance().IsDialogHidden() )
		{
			yield return new WaitForSeconds( 0.1f );
		}

		// 自動の設定なら
		PlayAutoSelectAction();
	}

	protected override void EvStateExit()
	{
		// Stops a running auto-select animation so it cannot fire after this state has been left.
		CancelAutoSelect();
	}

	protected void PlanTurnActionsOfTeam()
	{
		PvPLabyrinth labyrinth = PvPLabyrinth.GetInstance();
		labyrinth.currentTeam.PlanTurnActionsForActors();
	}

	/// <summary>
	/// 攻撃順を登録する
	/// </summary>
	protected virtual void EntryAttackOrder()
	{
	}

	/// <summary>
	/// 攻撃を行うアクターを設定する
	/// </summary>
	protected virtual void SetupAttacker()
	{
	}

	/// <summary>
	/// 行動選択可能を表示する
	/// </summary>
	protected virtual float ShowSelectAction()
	{
		return 0f;
	}

	/// <summary>
	/// 行動選択を非表示にする
	/// </summary>
	protected virtual void HideActionSelector()
	{
	}

	protected virtual void PlayAutoSelectAction()
	{
	}

	private void CancelAutoSelect()
	{
		if ( autoSelectAnim != null )
		{
			autoSelectAnim.Stop();
			autoSelectAnim = null;
		}
	}

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}

	/// <summary>
	/// 次のターンになる
	/// </summary>
	protected virtual void NextTurn()
	{
		// 問題ないのでプレイヤー行動へ
		ChangeState( "PvPPlayerTurnPrepareState" );
	}

	/// <summary>
	/// 次のターンに切り替える
	/// </summary>
	private void EvNextTurn( EventContext context )
	{
		NextTurn();
	}

}
