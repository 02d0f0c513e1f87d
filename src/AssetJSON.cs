/// <summary>
/// Asset master entry: download URL, byte size, target directory and update stamp.
/// </summary>
public class AssetJSON
{
	public string url;
	public int size;
	public string directory;
	public string updated_at;
	
	public AssetJSON()
	{
	}
}
