/*
 * Outside PvP, opens the tiles around a centre tile and then the centre itself, then continues the
 * chain. The centre depends on the selection mode: the selected enemy's parentTile, the selected
 * tile, or the player's tile for any other mode.
 */
using UnityEngine;
using System.Collections.Generic;

public class GBPlayerRemove3x3Fog : GambitCommand {
	
	public GBPlayerRemove3x3Fog() {
		
	}
	
	public override void InitParams(string paramJson) {}
	
	public override void PlayAction() {
		if (Labyrinth.GetInstance().IsPvp()) {
			PlayNextCommand();
			return;
		}

		Labyrinth labyrinth = Labyrinth.GetInstance();
		
		Tile tile = null;
		
		// check if enemy or tile
		if (labyrinth.mSelectTarget == SelectTarget.Enemy) {
			// With the Enemy or Tile mode but nothing selected, the chain continues without
			// opening anything.
			if (labyrinth.selectedObject == null) {
				PlayNextCommand();
				return;
			}
			tile = labyrinth.selectedObject.GetComponent<Enemy>().parentTile;
		} else if (labyrinth.mSelectTarget == SelectTarget.Tile) {
			if (labyrinth.selectedObject == null) {
				PlayNextCommand();
				return;
			}
			tile = labyrinth.selectedObject.GetComponent<Tile>();
		} else {
			tile = Player.GetInstance().GetCurrentTile();
		}
		
		List<GameObject> tileList =  Labyrinth.GetInstance().GetSurroundingTiles(tile.row, tile.col, false);
		
		for (int i = 0; i < tileList.Count; i++) {
			Tile tileComponent = tileList[i].GetComponent<Tile>();
			tileComponent.OpenTile(false, true, false, false, false, false, true);
		}
		
		// The centre tile is opened by its own call after the neighbours, with the same arguments.
		tile.OpenTile(false, true, false, false, false, false, true);
		
		PlayNextCommand();
	}
	
	public override void Log() {
	}
}
