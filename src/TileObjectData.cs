/// <summary>
/// An object of an object layer in the stage map: its tile gid, position in pixels and size in
/// tiles.
/// </summary>
public class TileObjectData {
	public int gid;
	public int x;
	public int y;
	public int xSize;
	public int ySize;
}
