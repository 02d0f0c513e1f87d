/*
 * Interval after the player's turn. The player recovers skill points from fog, and after the fog
 * tween spare monsters may refill either side. Once that is done, the state moves to
 * PvPOpponentTurnPrepareState.
 */
using System;
using UnityEngine;

public class PvPPlayerTurnIntervalState : PvPTurnIntervalState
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
		
		// The charge count comes from the opponent team but feeds the player's fog collection.
		int skillChargeCount = labyrinth.opponentTeam.GetSkillChargeCount ();
		
		PvpStatusUIController playerStatusUIController = PvpInGameUIController.GetInstance ().GetPlayerStatus ().GetComponent <PvpStatusUIController> ();
		
		Vector3 worldPosition = playerStatusUIController.GetGaugePositionForSkillPoints (labyrinth.playerTeam.actualSkillPoints);
		float tweenTime = labyrinth.playerTeam.RecoveryFog (labyrinth.opponentTeam, worldPosition);
		
		labyrinth.playerTeam.CollectFogs (skillChargeCount, true);
		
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
			
			// Here the opponent refill is tried first. When it starts, the player refill is
			// skipped and the next turn follows its callback.
			if (labyrinth.opponentTeam.HasSpareMonsters () && labyrinth.opponentTeam.RefillWithSpareMonsters (1.5f, didFinishRefill)) {
				return;
			}

			// A player refill raises OnSpareMonsterAppear when done, and a dialog from that event
			// delays the next turn until it closes.
			if (labyrinth.playerTeam.HasSpareMonsters () && labyrinth.playerTeam.RefillWithSpareMonsters (1.5f, () => {
				PLLuaManager.GetInstance ().SetDidFinishDialogDelegate (didFinishRefill);
				
				if (!PLLuaManager.GetInstance ().RaiseEvent ("OnSpareMonsterAppear")) {
					PLLuaManager.GetInstance ().SetDidFinishDialogDelegate (null);
					didFinishRefill ();
				}
			}))
				return;
			
			NextTurn ();
		});
	}
	
	protected override void NextTurn ()
	{
		ChangeState ("PvPOpponentTurnPrepareState");
	}
}
