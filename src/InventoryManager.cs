/*
 * Keeps a lookup of inventory master entries by id and sends requests that use inventory items,
 * refreshing the profile afterwards. The single instance is created on the first GetInstance call.
 * PopulateInventoryMaster replaces the lookup, and the getters read from it. A failed use request
 * shows an alert whose retry resends the same items.
 */
using UnityEngine;
using System.Collections.Generic;

public class InventoryManager
{
	static InventoryManager	                            instance				= null;
	
	//MEMO: Inventory master dic for look up.
	private Dictionary<string, InventoryMasterJSON>		mInventoryMaster		= new Dictionary<string, InventoryMasterJSON>();
    /// <summary>
    /// Public static tables that map an item id to its restore amount; they can be read without the
    /// instance.
    /// </summary>
    public static Dictionary<string, int>               staminaRestoration      = new Dictionary<string, int> { { "IN0001", 20 }, { "IN0002", 40 }, { "IN0003", 60 } };
    public static Dictionary<string, int>               bpRestoration           = new Dictionary<string, int> { { "IN0004", 1 }, { "IN0006", 3 } };

    public static InventoryManager GetInstance(){
		if (instance == null){
			instance = new InventoryManager();
		}
        return instance;
	}

	#region PRIVATE METHODS

    /// <summary>
    /// Clears the lookup first, so it holds only the given batch. Dictionary.Add throws on a
    /// repeated id and leaves the entries before it in place, and a null array makes Array.ForEach
    /// throw.
    /// </summary>
    public void PopulateInventoryMaster(InventoryMasterJSON[] inContainers)
    {
        mInventoryMaster.Clear();
        
        System.Array.ForEach(inContainers, container =>
        {
            // Update
            UpdateInventoryMaster(container);
        });
    }
	
	private void UpdateInventoryMaster(InventoryMasterJSON inContainer)
	{
        mInventoryMaster.Add(inContainer.id, inContainer);
	}
    
    /// <summary>
    /// Returns null for an unknown id instead of throwing; a null id makes ContainsKey throw.
    /// </summary>
    public InventoryMasterJSON GetInventoryMasterWithID(string masterID)
    {
        if(!mInventoryMaster.ContainsKey(masterID))
        {
            return null;
        }
        
        return mInventoryMaster[masterID];
    }

    /// <summary>
    /// Returns an empty string when the id is null or empty, or when no entry matches it.
    /// </summary>
    public string GetInventoryName(string inventoryID)
    {
        string itemName = string.Empty;
        if (!string.IsNullOrEmpty(inventoryID))
        {
            InventoryMasterJSON inventoryMasterData = this.GetInventoryMasterWithID(inventoryID);
            if (null != inventoryMasterData)
            {
                itemName = inventoryMasterData.name;
            }
        }
        return itemName;
    }


    #endregion

    #region REQUEST API

    /// <summary>
    /// Serializes the whole array to JSON with LitJson and sends it in one request; on success the
    /// profile is refreshed before success runs.
    /// </summary>
    public void UseInventoriesRequest(InventoryJSON[] inventories, System.Action success, System.Action cancel)
    {
        string itemsJson = LitJson.JsonMapper.ToJson(inventories);

        NetworkRequest request = PLNetworkManager.Instance.UseInventories(itemsJson);
        
        request.Send(                                                                                
            (response) =>                                                                            
            {                                                                                        
                // Update profile                                                                    
                ProfileManager.GetInstance().UpdateProfile(
                    () =>
                    {                                                                                
                        success();                                    
                    }
                );                                                                                   
            },                                                                                       
            (response) =>                                                                            
            {                                                                                        
                PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:030", response.error,
                    () =>
                    {
                        //Retry Sending Request
                        this.RetryUseItemRequest(inventories, success, cancel);
                    },
                    () =>
                    {
                        //Cancel
                        if (null != cancel)
                        {
                            // cancel may be null, and in that case it is skipped.
                            cancel();
                        }                                                                            
                    }
                );                                                                                       
            }                                                                                        
        );                                                                                           
    }


    /// <summary>
    /// Resends the same items, success and cancel, so each failed retry can raise another alert.
    /// </summary>
    private void RetryUseItemRequest(InventoryJSON[] items, System.Action success, System.Action cancel)
    {
        this.UseInventoriesRequest(items, success, cancel);
    }

    #endregion


}//InventoryManager
