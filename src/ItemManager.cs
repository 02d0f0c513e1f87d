/*
 * Keeps a lookup of item master entries by id. PopulateItemMaster builds it, clearing it first and
 * throwing on a repeated id, and GetItemMasterWithID reads it, returning null for an unknown id.
 */
using UnityEngine;
using System.Collections.Generic;

public class ItemManager
{
	private static ItemManager				instance				= null;
	
	//MEMO: Item master dic for look up.
	private Dictionary<string, ItemMasterJSON>		mItemMaster		= new Dictionary<string, ItemMasterJSON>();

	/// <summary>
	/// One shared instance, created on the first call.
	/// </summary>
	public static ItemManager GetInstance(){
		if (instance == null){
			instance = new ItemManager();
		}
        return instance;
	}

	#region PRIVATE METHODS

    public void PopulateItemMaster(ItemMasterJSON[] inContainers)
    {
        mItemMaster.Clear();
        
        System.Array.ForEach(inContainers, container =>
        {
            // Update
            UpdateItemMaster(container);
        });
    }

    private void UpdateItemMaster(ItemMasterJSON inContainer)
    {
        mItemMaster.Add(inContainer.id, inContainer);
    }

    public ItemMasterJSON GetItemMasterWithID(string masterID)
    {
        if (!mItemMaster.ContainsKey(masterID))
        {
            return null;
        }

        return mItemMaster[masterID];
    }

	#endregion
}//ItemManager
