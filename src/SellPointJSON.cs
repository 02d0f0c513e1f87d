/// <summary>
/// Pairs a numeric monster ID with an inventory payload.
/// </summary>
public class SellPointJSON
{
	public int monster_id;

	public InventoryJSON inventory;
}
