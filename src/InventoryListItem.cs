/*
 * Shows one inventory entry as a list row. SetInventoryData stores the player's entry, looks up
 * its master record, and fills the icon, name, description, stock count and use button from the
 * two. The getters hand both records back to the owning list, and pressing use reports this row
 * through didPressUseButtonDelegate, which the owner assigns.
 */
using UnityEngine;
using System;

public class InventoryListItem : MonoBehaviour
{
	public System.Action<InventoryListItem> didPressUseButtonDelegate;

	[SerializeField]
	private CommonIcon	icon;
	[SerializeField]
	private UISysFontLabel	nameLabel;
	[SerializeField]
	private UISysFontLabel	descriptionLabel;
	[SerializeField]
	private UISysFontLabel	stockCountLabel;
	[SerializeField]
	private GameObject		useButton;

	private InventoryJSON		inventoryData;
	private InventoryMasterJSON	inventoryMaster;

	// Use this for initialization
	void Start ()
	{		
	}
	
	// Update is called once per frame
	void Update ()
	{		
	}

	public void	SetInventoryData (InventoryJSON inventoryData)
	{
		this.inventoryData = inventoryData;
		// Every line below reads this master record, so the entry's master_id must resolve to one.
		this.inventoryMaster = InventoryManager.GetInstance().GetInventoryMasterWithID(inventoryData.master_id);

		// An empty master icon falls back to the master ID plus ".png", e.g. ID abc gives
		// "abc.png".
		icon.SetIcon((string.IsNullOrEmpty(this.inventoryMaster.icon) ? inventoryData.master_id + ".png" :
			this.inventoryMaster.icon),
			0, "{0:#,0}");
		nameLabel.Text = this.inventoryMaster.name;
		descriptionLabel.Text = this.inventoryMaster.description;
		stockCountLabel.Text = string.Format ("*所持数 {0}*", inventoryData.count);
		// Items that are not usable hide the button entirely; for usable ones, the count below
		// decides whether it can be pressed.
		useButton.SetActive (this.inventoryMaster.usable);
		// A count of zero or less dims the button to half alpha and turns its collider off, so
		// taps no longer reach it.
		if (inventoryData.count >= 1)
		{
			GameUIUtility.SetAlphaRecursively (useButton, 1);
			useButton.collider.enabled = true;
		}
		else
		{
			GameUIUtility.SetAlphaRecursively (useButton, 0.5f);
			useButton.collider.enabled = false;
		}
	}

	public InventoryJSON	GetInventoryData ()
	{
		return inventoryData;
	}

	public InventoryMasterJSON	GetInventoryMaster ()
	{
		return inventoryMaster;
	}

	private void	DidPressUseButton ()
	{
		if (didPressUseButtonDelegate != null)
		{
			didPressUseButtonDelegate(this);
		}
	}
}
