/// <summary>
/// Holds the remaining charged and free stone amounts and a price, all as strings.
/// </summary>
public class StoneItemsJSON
{
	public string				charged_stone_remains;
	public string				free_stone_remains;
	public string				price;

}
