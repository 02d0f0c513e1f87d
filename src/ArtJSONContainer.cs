/// <summary>
/// Art master entry mapping an art id to the URL to download.
/// </summary>
public class ArtJSONContainer
{
	public string id;
	public string url;

	public ArtJSONContainer()
	{
	}
}
