using UnityEngine;

/// <summary>
/// Fields map to JSON keys by name. id is the lookup key in InventoryManager.
/// </summary>
public class InventoryMasterJSON
{
	//MEMO: Returned attribute for Inventory Master
	public string				id;
	public string 				name;
	public string				description;
	public bool					usable;
	public string				icon;

}//InventoryMasterJSON
