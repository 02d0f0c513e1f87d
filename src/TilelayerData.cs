/// <summary>
/// A layer of the stage map. A tile layer holds gids by row and column; an object layer holds
/// objects.
/// </summary>
public class TilelayerData {
	public string name;
	public bool isObjectLayer;
	public TileLayerType tileLayerType;
	public int[,] gids;
	public TileObjectData[] tileObjectDatas;
}
