using UnityEngine;

/// <summary>
/// Fields map to JSON keys by name. id is the lookup key in ItemManager.
/// </summary>
public class ItemMasterJSON
{
	//MEMO: Returned attribute for Item Master
	public string				id;
	public string 				name;
	public string				description;
	public string				icon;
}//ItemMasterJSON
