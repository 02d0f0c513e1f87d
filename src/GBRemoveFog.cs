/*
 * Opens a given number of closed fog tiles nearest to a reference tile, one per pass, then
 * continues the chain; in PvP it only continues. The reference is the selected enemy's tile, the
 * selected tile, or the player's tile. An empty selection in the first two modes skips straight
 * on.
 */
using UnityEngine;

public class GBRemoveFog : GambitCommand
{

	private int number = 0;

	public GBRemoveFog ()
	{
	}

	public override void InitParams (string paramJson)
	{
		// A non-numeric param leaves number at 0, so no tile is opened.
		int.TryParse (paramJson, out number);
	}

	public override void PlayAction ()
	{
		if (Labyrinth.GetInstance().IsPvp()) {
			PlayNextCommand();
			return;
		}
		Labyrinth labyrinth = Labyrinth.GetInstance ();
		Tile tile = null;
		if (labyrinth.mSelectTarget == SelectTarget.Enemy) {
			if (labyrinth.selectedObject == null) {
				PlayNextCommand ();
				return;
			}
			tile = labyrinth.selectedObject.GetComponent<Enemy> ().parentTile;
		} else if (labyrinth.mSelectTarget == SelectTarget.Tile) {
			if (labyrinth.selectedObject == null) {
				PlayNextCommand ();
				return;
			}
			tile = labyrinth.selectedObject.GetComponent<Tile> ();
		} else {
			tile = Player.GetInstance ().GetCurrentTile ();
		}

		for (int k = 0; k < number; k++) {
			// The closed list is fetched again on each pass, so each pass searches the list as
			// GetClosedTiles returns it at that moment.
			System.Collections.Generic.List<GameObject> closdTiles = Labyrinth.GetInstance ().GetClosedTiles ();

			int n = closdTiles.Count;
			// Shuffles first; because the search below keeps only strictly closer tiles, ties in
			// distance go to a random tile.
			while (n > 1) {
				n--;
				int ri = Random.Range (0, n + 1);
				GameObject tmp = closdTiles [ri];
				closdTiles [ri] = closdTiles [n];
				closdTiles [n] = tmp;
			}

			Tile nearestTile = null;
			float min = 999999f;
			for (int j = 0; j < closdTiles.Count; j++) {
					if (nearestTile == null || Vector3.Distance (tile.gameObject.transform.localPosition, closdTiles [j].transform.localPosition) < min) {
							nearestTile = closdTiles [j].GetComponent<Tile> ();
							min = Vector3.Distance (tile.gameObject.transform.localPosition, closdTiles [j].transform.localPosition);
					}
			}
			if (nearestTile != null) {
					nearestTile.OpenTile (false, true, false, false, false, false, true);
			}
		}
		PlayNextCommand ();
	}

	public override void Log ()
	{
	}
}
