/*
 * Teleports the currently selected enemy, or the player, to a random empty open tile. PlayAction
 * only arms bStarted. Update then waits until no damage label effect exists in the scene and runs
 * Move once. Move filters the candidate tiles and carries the old tile's key and tile data along
 * with an enemy. It then starts a two-second iTween whose completion callback,
 * FinishRandomMovement, restores the enemy's stats display, refreshes the labyrinth and continues
 * the chain. Each path in Move that does not start a tween continues the chain at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class GBMoveTargetToRandom : GambitCommand {

	/// <summary>
	/// Starts true so Update stays idle until PlayAction clears it, and Update sets it again right
	/// after the single Move.
	/// </summary>
	bool bStarted = true;
	
	public GBMoveTargetToRandom() {
		
	}

	public override void PlayAction() {
		bStarted = false;
	}

	private void Move() {
		
		Tile targetTile = null;
		// The target follows the labyrinth's selection mode, and any mode other than Enemy or
		// Player leaves targetTile null so no move happens.
		if (Labyrinth.GetInstance().mSelectTarget == SelectTarget.Enemy) {
			targetTile = Labyrinth.GetInstance().selectedObject.GetComponent<Enemy>().parentTile;
		} else if (Labyrinth.GetInstance().mSelectTarget == SelectTarget.Player) {
			targetTile = Player.GetInstance().GetCurrentTile();
		}

		if (targetTile != null) {
			List<GameObject> emptyTileList = Labyrinth.GetInstance().GetEmptyOpenTiles();

			if (emptyTileList != null) {
				// Walks backwards so RemoveAt never shifts entries not yet checked. It drops the
				// target's own tile, the player's tile, the tile the player is heading to, and any
				// tile with a referenceTile.
				for (int i = emptyTileList.Count - 1; i >= 0; i--) {
					if (emptyTileList[i] != null) {
						if (emptyTileList[i] == targetTile.gameObject || (Player.GetInstance().GetCurrentTile() != null && emptyTileList[i] == Player.GetInstance().GetCurrentTile().gameObject) || (Player.GetInstance().mTargetTile != null && emptyTileList[i] == Player.GetInstance().mTargetTile) || emptyTileList[i].GetComponent<Tile>().referenceTile != null) {
							emptyTileList.RemoveAt(i);
						}
					}
				}
				emptyTileList.TrimExcess();
			}
			
			if (emptyTileList != null && emptyTileList.Count > 0) {

				Enemy enemy = Labyrinth.GetInstance().selectedObject.GetComponent<Enemy>();
				// An enemy wider or taller than one tile is not moved: a popup is shown and the
				// chain continues without a tween.
				if (enemy != null && (enemy.GetArchetype().mWidth > 1 || enemy.GetArchetype().mHeight > 1)) {
					
					InGameUIController.GetInstance().ShowPopup(string.Empty, "敵モンスターが大きすぎて動かせない！");
					
					PlayNextCommand();
					return;
				}

				
				int randomIndex = UnityEngine.Random.Range(0, emptyTileList.Count);
				Tile tile = emptyTileList[randomIndex].GetComponent<Tile>();
				
				if (Labyrinth.GetInstance().mSelectTarget == SelectTarget.Enemy) {
					// Detaches the enemy from its old tile's object stack; the chosen tile
					// receives it further down.
					for (int i = 0; i < targetTile.objectStack.Count; i++) {
						if (targetTile.objectStack[i] == enemy.gameObject) {
							targetTile.objectStack.RemoveAt(i);
							targetTile.objectStack.TrimExcess();
							break;
						}
					}
					
					
					
					// The key flag and the dI, dS, dM, dG and ct tile data go with the enemy: they
					// are copied from this snapshot of the old tile into the new one, and the old
					// tile is then reset.
					Tile cloneTile = enemy.parentTile.Clone();
					
					enemy.parentTile = tile;
					enemy.transform.parent = tile.transform.parent;
					
					
					tile.mbHasKey = cloneTile.mbHasKey;
					tile.mTileData.dI = cloneTile.mTileData.dI;
					tile.mTileData.dS = cloneTile.mTileData.dS;
					tile.mTileData.dM = cloneTile.mTileData.dM;
					tile.mTileData.dG = cloneTile.mTileData.dG;
					tile.mTileData.ct = cloneTile.mTileData.ct;
					
					
					// These resets clear the old tile once its values are handed to the new tile.
					targetTile.mbHasKey = false;
					targetTile.mTileData.dI = string.Empty;
					targetTile.mTileData.dS = string.Empty;
					targetTile.mTileData.dM = string.Empty;
					targetTile.mTileData.dG = 0;
					targetTile.mTileData.ct = "normal";
					
					
					emptyTileList[randomIndex].GetComponent<Tile>().objectStack.Add(enemy.gameObject);
					
					enemy.mStatsGroup.SetActive(false);
					
					// The enemy drops 58 local units, then rises over 2 seconds to its centre
					// position on the new tile. FinishRandomMovement runs on this object when the
					// tween ends.
					enemy.transform.localPosition = new Vector3(enemy.transform.localPosition.x, enemy.transform.localPosition.y - 58, enemy.transform.localPosition.z);
					Vector3 pos = enemy.GetMonsterCenterPosition();
					iTween.MoveTo(enemy.gameObject, iTween.Hash("x", pos.x, "y", pos.y, "time", 2.0f, "isLocal", true, "OnComplete", "FinishRandomMovement", "OnCompleteTarget", gameObject));
				} else if (Labyrinth.GetInstance().mSelectTarget == SelectTarget.Player) {
					// For the player only row and col change, and mPlayerGroup is tweened in world
					// space to the tile's position, since isLocal is not set.
					Player.GetInstance().row = tile.row;
					Player.GetInstance().col = tile.col;
					iTween.MoveTo(Player.GetInstance().mPlayerGroup, iTween.Hash("x", tile.transform.position.x, "y", tile.transform.position.y, "time", 2.0f, "OnComplete", "FinishRandomMovement", "OnCompleteTarget", gameObject));
				}
			} else {
				PlayNextCommand();
			}
		} else {
			PlayNextCommand();
		}
	}

	void Update() {
		if (! bStarted) {
			// Polls each frame by name, so the move waits as long as any
			// "DamageLabelEffect(Clone)" object is still in the scene.
			if (GameObject.Find ("DamageLabelEffect(Clone)") == null) {
				Move ();
				bStarted = true;
			}
		}
	}

	private void FinishRandomMovement() {
		if (Labyrinth.GetInstance().mSelectTarget == SelectTarget.Enemy) {
			Labyrinth.GetInstance().selectedObject.GetComponent<Enemy>().mbImageAdjusted = false;	
			Labyrinth.GetInstance().selectedObject.GetComponent<Enemy>().mStatsGroup.SetActive(true);	
		}
		
		// Redraws the labyrinth after the new positions are set, before the next command runs.
		Labyrinth.GetInstance().UpdateLabyrinth(false);
		
		
		PlayNextCommand();
	}
	
	public override void Log() {
		
	}
}
