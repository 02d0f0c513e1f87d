/*
 * Shows one copy of an effect prefab on each tile of a horizontal band around a chosen tile.
 * InitParams runs before PlayAction and reads a comma-separated parameter string into the effect
 * resource, band size, sound flag, offset and scale. PlayAction picks the centre tile from the
 * current selection mode or the player. It collects the tiles within numCols columns on each side,
 * across the rows spread by numExpansions, spawns one timed effect per tile, and hands control to
 * the next command.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// 타일의 가로로 이펙트를 출력합니다.
/// GBShowColEffect (paramJson) 형태의 구성입니다.
/// index 혹은 id 입력만 필수 입니다 (paramJson)
/// (,numCols,numExpansions)
/// numCols : 타일의 가로로 붙는 갯수 (주로 3 혹은 4)
/// numExpansions : 타일의 위 아래 몇개의 라인으로 퍼질지 입니다. (주로 1)
/// </summary>
public class GBShowColEffectPos : GambitCommand
{
	public int index;
	string prefabName;
	public UnityEngine.Object resource;
	/// <summary>
	/// Columns reached on each side of the centre tile, so a band spans up to 2 * numCols + 1 tiles
	/// before the grid edges clip it.
	/// </summary>
	int numCols = 4;
	/// <summary>
	/// The number of rows covered is 2 * numExpansions - 1: a value of 1 keeps only the centre row,
	/// and 2 adds one row on each side.
	/// </summary>
	int numExpansions = 1;
	bool isRequredSound;
	float posAddX, posAddY;
	float scaleX = 1f, scaleY = 1f;

	public GBShowColEffectPos ()	{		}

	public override void InitParams(string paramJson)
	{
		base.InitParams (paramJson);
		string[] data = paramJson.Split(',');
		// The first token is tried as a numeric index and otherwise used as an id; an unknown
		// entry falls back to entry 0.
		if (int.TryParse(data[0], out index))
		{
			var entry = GambitEffectManager.GetInstance ().GetEntryByIndex (index);
			resource = entry != null ? entry.effectObject : null;
		}
		else
		{
			var entry = GambitEffectManager.GetInstance ().GetEntryByID (data [0]);
			resource = entry != null ? entry.effectObject : null;
		}
		if (resource == null) {
			resource = GambitEffectManager.GetInstance ().GetEntryByIndex (0).effectObject;
		}
		if (data.Length > 1) {
			// TryParse writes 0 on failure, so a non-numeric token replaces the default with 0.
			int.TryParse (data [1], out numCols);
		}
		if (data.Length > 2) {
			int.TryParse (data [2], out numExpansions);
		}
		if (data.Length > 3) {
			// Only the exact lowercase text "true" turns sound on.
			if (data [3].Equals ("true")) {
				isRequredSound = true;
			} else {
				isRequredSound = false;
			}
		} else {
			isRequredSound = false;
		}

		if (data.Length > 4) {
			posAddX = float.Parse(data[4]);
		}

		if (data.Length > 5) {
			posAddY = float.Parse(data[5]);
		}

		if (data.Length > 6) {
			scaleX = float.Parse(data[6]);
		}

		if (data.Length > 7) {
			scaleY = float.Parse(data[7]);
		}
	}

	public override void PlayAction ()
	{
		// In PvP no effect is shown and the chain simply continues.
		if (Labyrinth.GetInstance ().IsPvp ()) {
			PlayNextCommand();
			return;
		}
		Labyrinth lb = Labyrinth.GetInstance ();
		Tile tile = null;
		// Any selection mode other than Enemy, Tile or Fog centres the band on the player's tile.
		if ( lb.mSelectTarget == SelectTarget.Enemy ) {
			if (lb.selectedObject == null) {
				PlayNextCommand();
				return;
			} else {
				tile = lb.selectedObject.GetComponent<Enemy> ().parentTile;
			}
		} else if ( lb.mSelectTarget == SelectTarget.Tile || lb.mSelectTarget == SelectTarget.Fog){
			if (lb.selectedObject == null) {
				PlayNextCommand();
				return;
			}
			tile = lb.selectedObject.GetComponent<Tile> ();
		} else {
			tile = Player.GetInstance ().GetCurrentTile ();
		}

		GameObject obj = null;
		Vector3 pos = Vector3.zero;
		List<Tile> addedData = new List<Tile>();
		int expRow = tile.row;

		for (int exp = 0; exp < numExpansions; exp ++) {
			expRow = tile.row + exp;
			for (int col = 0; col < numCols + 1; col ++) {
				Tile rightTile = null;
				// The grid bounds here are 6 columns and 5 rows. Example: centre column 2 with
				// numCols 4 gives right columns 2 to 5 and left columns 1 and 0, which is the
				// whole row.
				if (tile.col + col < 6 && expRow < 5) {
					rightTile = lb.mTiles[expRow, tile.col + col].GetComponent<Tile>();
				}
				Tile leftTile = null;
				// The col > 0 test stops the centre column from being taken twice, and the
				// Contains checks drop any other repeats.
				if ((tile.col - col >= 0) && col > 0 && expRow < 5) {
					leftTile = lb.mTiles[expRow, tile.col - col].GetComponent<Tile>();
				}

				if (rightTile != null && !addedData.Contains (rightTile)) {
					addedData.Add (rightTile);
				}
				if (leftTile != null && !addedData.Contains (leftTile)) {
					addedData.Add (leftTile);
				}
			}

			// Rows at tile.row - exp are visited only from the second expansion on, since exp 0
			// would repeat the centre row.
			if (exp > 0) {
				expRow = tile.row - exp;
				for (int col = 0; col < numCols + 1; col ++) {
					Tile rightTile = null;
					if (tile.col + col < 6 && expRow >= 0) {
						rightTile = lb.mTiles[expRow, tile.col + col].GetComponent<Tile>();
					}
					Tile leftTile = null;
					if ((tile.col - col >= 0) && col > 0 && expRow >= 0) {
						leftTile = lb.mTiles[expRow, tile.col - col].GetComponent<Tile>();
					}

					if (rightTile != null && !addedData.Contains (rightTile)) {
						addedData.Add (rightTile);
					}
					if (leftTile != null && !addedData.Contains (leftTile)) {
						addedData.Add (leftTile);
					}
				}
			}
		}

		for (int i = 0; i < addedData.Count; i ++) {
			if (addedData [i] != null ) {
				obj = UnityEngine.Object.Instantiate (resource) as GameObject;
				obj.transform.parent = TopUIEffectController.GetInstance().transform;
				// Each effect sits at the tile's local position, raised 58 units plus the Y
				// offset, under the top UI effect layer.
				pos = lb.mTiles[addedData[i].row, addedData[i].col].transform.localPosition;
				pos.z = 0f;
				pos.y += 58f + posAddY;
				pos.x += posAddX;
				obj.transform.localPosition = pos;
				obj.transform.localScale = new Vector3(scaleX, scaleY);
				// The first collected entry is the centre tile whenever it is in bounds, so the
				// sound plays at most once per band.
				if (i == 0) {
					EffectAudioPlayer eap = obj.GetComponent<EffectAudioPlayer> ();
					if ((bool)eap && isRequredSound) {
						eap.PlaySE ();
					}
				}
				// Each copy removes itself after 5 seconds; the command does not wait for that.
				UnityEngine.Object.Destroy (obj, 5f);
			}
		}
		
		PlayNextCommand ();
	}

	public override void Log ()
	{
		Debug.Log ("PlayGambitShowEffect :" + index);
	}
}
