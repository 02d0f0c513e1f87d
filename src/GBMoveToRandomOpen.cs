/*
 * Moves the GameObject carrying this command to a random empty open tile: an Enemy moves itself,
 * while a Monster moves the player. PlayAction arms bStarted, and Update runs Move once no damage
 * label effect exists. Update then counts tweenTime, and after maxTime it restores the enemy's
 * display, refreshes the labyrinth and continues the chain. The iTween completion callback,
 * FinishMovement, only corrects the enemy's z depth; advancing the chain is driven by the timer.
 */
using UnityEngine;
using System.Collections.Generic;

public class GBMoveToRandomOpen : GambitCommand {

	/// <summary>
	/// Sets both the tween length and Update's timeout, so the chain continues when the tween is
	/// expected to finish.
	/// </summary>
	private const float maxTime = 2.0f;
	/// <summary>
	/// Set only after Move starts a tween, so the timer branch never runs on paths that already
	/// called PlayNextCommand.
	/// </summary>
	bool bTweenStarted = false;
	float tweenTime = 0.0f;
	bool bStarted = true;
	
	public GBMoveToRandomOpen() {
		
	}
	
	public override void PlayAction() {
		bStarted = false;
		// Resets the timer so a replayed command counts from zero again.
		tweenTime = 0.0f;
	}
	
	private void Move() {
		
		Tile currentTile = null;
		// Neither component present leaves currentTile null, and the chain continues without
		// moving.
		if (GetComponent<Enemy>() != null) {
			currentTile = GetComponent<Enemy>().parentTile;
		} else if (GetComponent<Monster>() != null) {
			currentTile = Player.GetInstance().GetCurrentTile();
		}
		
		if (currentTile != null) {
			List<GameObject> emptyTileList = Labyrinth.GetInstance().GetEmptyOpenTiles();
			
			if (emptyTileList != null) {
				for (int i = emptyTileList.Count - 1; i >= 0; i--) {
					if (emptyTileList[i] != null) {
						// Walks backwards for safe RemoveAt. It drops the current tile, the
						// player's tile, the tile the player is heading to, and any tile with
						// entries in inactiveStack.
						if (emptyTileList[i] == currentTile.gameObject || (Player.GetInstance().GetCurrentTile() != null && emptyTileList[i] == Player.GetInstance().GetCurrentTile().gameObject) || (Player.GetInstance().mTargetTile != null && emptyTileList[i] == Player.GetInstance().mTargetTile) || emptyTileList[i].GetComponent<Tile>().inactiveStack.Count > 0) {
							emptyTileList.RemoveAt(i);
						}
					}
				}
				emptyTileList.TrimExcess();
			}
			
			if (emptyTileList != null && emptyTileList.Count > 0) {
				int randomIndex = UnityEngine.Random.Range(0, emptyTileList.Count);
				Tile tile = emptyTileList[randomIndex].GetComponent<Tile>();
				
				Enemy enemy = GetComponent<Enemy>();
				if (enemy != null) {
					for (int i = 0; i < currentTile.objectStack.Count; i++) {
						if (currentTile.objectStack[i] == gameObject) {
							currentTile.objectStack.RemoveAt(i);
							currentTile.objectStack.TrimExcess();
							break;
						}
					}
					
					
					
					// The snapshot carries the key flag and the tile data to the new tile; the old
					// tile is then reset to empty strings, 0 and "normal".
					Tile cloneTile = enemy.parentTile.Clone();
					
					enemy.parentTile = tile;
					enemy.transform.parent = tile.transform.parent;
					
					
					tile.mbHasKey = cloneTile.mbHasKey;
					tile.mTileData.dI = cloneTile.mTileData.dI;
					tile.mTileData.dS = cloneTile.mTileData.dS;
					tile.mTileData.dM = cloneTile.mTileData.dM;
					tile.mTileData.dG = cloneTile.mTileData.dG;
					tile.mTileData.ct = cloneTile.mTileData.ct;
					
					
					currentTile.mbHasKey = false;
					currentTile.mTileData.dI = string.Empty;
					currentTile.mTileData.dS = string.Empty;
					currentTile.mTileData.dM = string.Empty;
					currentTile.mTileData.dG = 0;
					currentTile.mTileData.ct = "normal";
					
					
					emptyTileList[randomIndex].GetComponent<Tile>().objectStack.Add(gameObject);
					
					enemy.mStatsGroup.SetActive(false);
					
					// The enemy drops 58 local units, then tweens up to its centre position on the
					// new tile over maxTime.
					transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y - 58, transform.localPosition.z);
					Vector3 pos = enemy.GetMonsterCenterPosition();
					iTween.MoveTo(gameObject, iTween.Hash("x", pos.x, "y", pos.y, "time", maxTime, "isLocal", true, "OnComplete", "FinishMovement", "OnCompleteTarget", gameObject));
				} else {
					// A Monster moves the player: only row and col change, and mPlayerGroup is
					// tweened in world space.
					Player.GetInstance().row = tile.row;
					Player.GetInstance().col = tile.col;
					iTween.MoveTo(Player.GetInstance().mPlayerGroup, iTween.Hash("x", tile.transform.position.x, "y", tile.transform.position.y, "time", maxTime, "OnComplete", "FinishMovement", "OnCompleteTarget", gameObject));
				}
				bTweenStarted = true;
			} else {
				PlayNextCommand();
			}
		} else {
			PlayNextCommand();
		}
	}
	
	// Update is called once per frame
	void Update() {
		if (! bStarted) {
			if (GameObject.Find ("DamageLabelEffect(Clone)") == null) {
				Move ();
				bStarted = true;
			}
		} else if (bTweenStarted) {
			// At 60 fps tweenTime passes 2.0 after about 120 frames. Clearing bTweenStarted below
			// makes the chain advance only once.
			tweenTime += Time.deltaTime;
			if (tweenTime >= maxTime) {
				if (GetComponent<Enemy>() != null) {
					GetComponent<Enemy>().mbImageAdjusted = false;	
					GetComponent<Enemy>().mStatsGroup.SetActive(true);	
				}
				
				Labyrinth.GetInstance().UpdateLabyrinth(false);
				
				bTweenStarted = false;
				
				PlayNextCommand();
			}	
		}
	}
	
	public override void Log() {
		
	}

	private void FinishMovement() {
		Enemy enemy = GetComponent<Enemy>();
		if (enemy != null) {
			// Keeps the x and y from before UpdateZDepth and takes only the z it sets.
			Vector3 pos = enemy.transform.localPosition;
			enemy.UpdateZDepth();
			enemy.transform.localPosition = new Vector3(pos.x, pos.y, enemy.transform.localPosition.z);
		}
	}
}
