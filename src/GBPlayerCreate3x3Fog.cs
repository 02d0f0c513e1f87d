/*
 * Closes every tile returned around the player's tile, except the tile that holds this command's
 * TileObject, then continues the chain.
 */
using UnityEngine;
using System.Collections.Generic;

public class GBPlayerCreate3x3Fog : GambitCommand {

	public GBPlayerCreate3x3Fog() {
		
	}

	public override void InitParams(string paramJson) {}

	public override void PlayAction() {
		
		Tile playerTile = Player.GetInstance().GetCurrentTile();
		Tile originalTile = GetComponent<TileObject>().parentTile;
		
		List<GameObject> surroundingTiles = Labyrinth.GetInstance().GetSurroundingTiles(playerTile.row, playerTile.col, false);
		
		for (int i = 0; i < surroundingTiles.Count; i++) {
			Tile tile = surroundingTiles[i].GetComponent<Tile>();
			
			// Skipping originalTile keeps the tile this object sits on open.
			if (tile != originalTile) {
				tile.CloseTile();
			}
		}
		
		PlayNextCommand();
	}
	
	public override void Log() {
	}
}
