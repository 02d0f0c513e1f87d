/// <summary>
/// Opens the selected fog tile, or the tile it refers to, and clears mbImageAdjusted on the first
/// enemy there before continuing; in PvP it only continues. A tile must already be selected.
/// </summary>
public class GBRemovePointedFog : GambitCommand
{
	public GBRemovePointedFog ()
	{
	}
	
	public override void InitParams (string paramJson)
	{

	}

	public override void PlayAction ()
	{
		if (Labyrinth.GetInstance().IsPvp()) {
			PlayNextCommand();
			return;
		}
		Tile tile = Labyrinth.GetInstance().selectedObject.GetComponent<Tile>();
		if(tile.referenceTile!=null)
		{
			tile = tile.referenceTile.GetComponent<Tile>();
		}
		tile.OpenTile(false,true,false,true,false,false,true);
		if (tile.GetObjectsOfType(TileObjectType.Enemy).Count >0) {
			tile.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>().mbImageAdjusted=false;
			
		}
		PlayNextCommand ();
	}


}
