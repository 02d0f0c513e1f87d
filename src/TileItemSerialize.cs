/*
 * Saved state of a tile item, holding only one turn count; TileSerialize.mTileItem points to it.
 */
using UnityEngine;

public class TileItemSerialize
{
	public int mReactivateTurns;
}
