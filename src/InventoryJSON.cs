/// <summary>
/// Master id plus count; InventoryJSON is what ContentJSON.inventories holds.
/// </summary>
public class ItemJSON
{
	public string master_id;
	public int count;
}

public class InventoryJSON
{
	public string master_id;
	public int count;
}
