/// <summary>
/// Saved state of a tile's treasure, holding only its appear ID; TileSerialize.mTreasure points to
/// it.
/// </summary>
public class TreasureSerialize
{
	public int mAppearTreasureID;
}
