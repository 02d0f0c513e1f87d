/// <summary>
/// An ornament tile of the tileset: its name, size in tiles and offset.
/// </summary>
public class OrnamentTile {
	public string name;
	public int width;
	public int height;
	public float relativeXPosition;
	public float relativeYPosition;
	public float relativeZPosition;
}
