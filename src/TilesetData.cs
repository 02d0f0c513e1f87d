using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A tileset of the master map: its image and tile layout, the properties of the set and of each
/// tile (keyed by gid), the tiles the generator may place, and the edge pieces built from it.
/// </summary>
public class TilesetData {
	public string name;
	public int firstgid;
	public int tilewidth;
	public int tileheight;
	public int margin;
	public int spacing;
	public string imagesource;
	public float imagewidth;
	public float imageheight;
	public int tilesPerRow;
	public int tilesPerColumn;
	public int amountTiles;

	public bool tileBasedEdges;
	public bool tileBasedWalls;

	public Dictionary<string, string> properties = new Dictionary<string, string>();
	public Dictionary<int, Dictionary<string, string>> tileProperties = new Dictionary<int, Dictionary<string, string>>();

	public List<int> mAllowedDefaultRandomTileGids = new List<int>();
	public List<RandomTileData> mAllowedRandomTileData = new List<RandomTileData>();
	public List<RandomTileData> mAllowedRandomObjectData = new List<RandomTileData>();
	public List<RandomTileData> mAllowedRandomYSortedObjectData = new List<RandomTileData>();
	public List<RandomTileData> mAllowedRandomUpperPropsObjectData = new List<RandomTileData>();
	public List<GameObject> mNonRegenableProps = new List<GameObject>();

	public int mRightEdgeGID;
	public int mLeftEdgeGID;
	public int mMiddleEdgeLeftGID;
	public int mMiddleEdgeRightGID;
	public int mBlockedGID;

	public GameObject mRightEdgePrefab;
	public GameObject mLeftEdgePrefab;
	public GameObject mTopEdgePrefab;
	public GameObject mBottomEdgePrefab;
	public GameObject mTopBottomExitEdgePrefab;

	/// <summary>
	/// Returns the gid of the first tile whose property inKey equals inValue, or 0 when no tile
	/// has it.
	/// </summary>
	public int GetGIDWithKeyValue(string inKey, string inValue)
	{
		foreach (KeyValuePair<int, Dictionary<string, string>> tile in tileProperties)
		{
			string value;
			if (tile.Value != null && tile.Value.TryGetValue(inKey, out value) && value == inValue)
			{
				return tile.Key;
			}
		}
		return 0;
	}

	/// <summary>
	/// Destroys the edge pieces built from this tileset.
	/// </summary>
	public void Destroy()
	{
		if (mRightEdgePrefab != null)
			Object.Destroy(mRightEdgePrefab);
		if (mLeftEdgePrefab != null)
			Object.Destroy(mLeftEdgePrefab);
		if (mTopEdgePrefab != null)
			Object.Destroy(mTopEdgePrefab);
		if (mBottomEdgePrefab != null)
			Object.Destroy(mBottomEdgePrefab);
		if (mTopBottomExitEdgePrefab != null)
			Object.Destroy(mTopBottomExitEdgePrefab);
	}
}
