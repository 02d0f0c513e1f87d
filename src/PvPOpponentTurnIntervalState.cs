/*
 * Interval after the opponent's turn. The opponent recovers skill points from fog, and after the
 * fog tween spare monsters may refill either side. Once that is done, the state moves to
 * PvPPlayerTurnPrepareState.
 */
using System;
using UnityEngine;

public class PvPOpponentTurnIntervalState : PvPTurnIntervalState
{
	void Start ()
	{
	}
	
	void Update ()
	{
	}
	
	protected override void CollectFogs ()
	{
		PvPLabyrinth labyrinth = PvPLabyrinth.GetInstance ();
		
		// The charge count comes from the player team but feeds the opponent's fog collection.
		int skillChargeCount = labyrinth.playerTeam.GetSkillChargeCount ();
		
		PvpStatusUIController playerStatusUIController = PvpInGameUIController.GetInstance ().GetOpponentStatus ().GetComponent <PvpStatusUIController> ();
		
		// Despite the local name, this is the gauge position on the opponent's status panel.
		Vector3 worldPosition = playerStatusUIController.GetGaugePositionForSkillPoints (labyrinth.opponentTeam.actualSkillPoints);
		
		// 相手がＳＰを回復(ターンを経過する毎に残SPを増やす)
		float tweenTime = labyrinth.opponentTeam.RecoveryFog (labyrinth.playerTeam, worldPosition);
		
		labyrinth.opponentTeam.CollectFogs (skillChargeCount, true);
		
		ABGActionDelay.Action (tweenTime).Play (() => {
			// The guard makes NextTurn run at most once, even if a refill callback fires more than
			// once.
			bool exited = false;
			Action didFinishRefill = () => {
				if (!exited) {
					exited = true;
					
					NextTurn ();
				}
			};
			
			// The player refill is tried first. When it starts, its callback raises
			// OnSpareMonsterAppear, and a dialog from that event delays the next turn until it
			// closes. In that path the opponent refill is skipped.
			if (labyrinth.playerTeam.HasSpareMonsters ()) {
				if (labyrinth.playerTeam.RefillWithSpareMonsters (1.5f, () => {
					PLLuaManager.GetInstance ().SetDidFinishDialogDelegate (didFinishRefill);
					
					if (!PLLuaManager.GetInstance ().RaiseEvent ("OnSpareMonsterAppear")) {
						PLLuaManager.GetInstance ().SetDidFinishDialogDelegate (null);
						didFinishRefill ();
					}
				}))
					return;
			}
			
			// Reached only when no player refill started.
			if (labyrinth.opponentTeam.HasSpareMonsters () && labyrinth.opponentTeam.RefillWithSpareMonsters (1.5f, didFinishRefill)) {
				return;
			}
			
			// With no refill on either side, the state moves on straight after the tween.
			NextTurn ();
		});
	}
	
	protected override void NextTurn ()
	{
		ChangeState ("PvPPlayerTurnPrepareState");
	}
}
