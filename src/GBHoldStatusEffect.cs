/*
 * When the enemy carrying this command stands on one of the tiles returned around the player's
 * tile, the player's non-movement turn counter is set to the configured count. In every case the
 * gambit chain then continues.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GBHoldStatusEffect : GambitCommand {

	int turns;

	public GBHoldStatusEffect() {
		
	}
	
	
	public override void InitParams(string paramJson) {
		// Only the first comma-separated value is read, as the turn count, and a non-integer
		// throws from int.Parse.
		string[] tmp = paramJson.Split(',');
		turns = int.Parse(tmp[0]);
	}

	public override void PlayAction() {
		Enemy enemy = GetComponent<Enemy>();
		Tile enemyTile = enemy.parentTile;

		Player player = Player.GetInstance();
		Tile playerTile = player.GetCurrentTile();
		Labyrinth lab = Labyrinth.GetInstance();

		List<GameObject> surroundingTiles =  lab.GetSurroundingTiles(playerTile.row, playerTile.col, false);

		bool playerInArea = false;
		for (int j = 0; j < surroundingTiles.Count; j++) {
			Tile tile = surroundingTiles[j].GetComponent<Tile>();
			// A tile whose referenceTile is the enemy tile's GameObject also counts as a match,
			// not only the enemy's own tile.
			if (tile == enemyTile || (tile.referenceTile != null && tile.referenceTile == enemyTile.gameObject)) {
				playerInArea = true;
				break;
			}
		}

		if (! playerInArea) {
			PlayNextCommand();
			return;
		}

		// The counter is assigned, not added to, so this value replaces any hold that is still
		// counting down.
		Player.GetInstance().mNonMovementTurns = turns;
					
		PlayNextCommand();
	}

	public override void Log() {
		
	}
}
