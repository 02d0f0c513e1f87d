/// <summary>
/// A tile that the generator places at random: how many of it, its size in tiles, its scale,
/// rotation and flip ranges, and where it may be placed.
/// </summary>
public class RandomTileData {
	public int gid;
	public int minimum;
	public int maximum;
	public int width = 1;
	public int height = 1;
	public bool allowFlip;
	public bool uniformScale;
	public float minScaleX = 1;
	public float maxScaleX = 1;
	public float minScaleY = 1;
	public float maxScaleY = 1;
	public float minRotation;
	public float maxRotation;
	public bool allowRegen = true;
	public float zSort;
	public bool useManualPlacement;
	public float manualX;
	public float manualY;
	public TileCornerFlags anchorFlags;
}
