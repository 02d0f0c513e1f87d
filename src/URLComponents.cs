using System.Collections.Generic;

/// <summary>
/// A URL taken apart: "pocketlabyrinth://shop/item/purchase?shop_id=3" has the scheme
/// "pocketlabyrinth", the segments shop, item, purchase and the query shop_id=3.
/// </summary>
public class URLComponents
{
	public string scheme;
	public List<string> segments = new List<string>();
	public Dictionary<string, string> queryStringComponents = new Dictionary<string, string>();
}
