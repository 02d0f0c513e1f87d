/*
 * Drives one row of an item-use picker: it shows an item's icon, the number held and the number
 * chosen. Each button press keeps the chosen count between zero and the held count, then notifies
 * the owner through didChangeUseCountDelegate.
 */
using System;
using UnityEngine;

public class RestoreStaminaListItem : MonoBehaviour {
	/// <summary>
	/// Raised only after a button press has stored and shown the new count; calling SetUseCount
	/// from code does not raise it.
	/// </summary>
	public Action didChangeUseCountDelegate;

	[SerializeField]
	private UISprite itemIconSprite;

	private string inventoryID;

	[SerializeField]
	private UISysFontLabel stockCountLabel;

	private int stockCount;

	[SerializeField]
	private UISysFontLabel useCountLabel;

	private int useCount;

	[SerializeField]
	private GameObject decreaseButton;

	[SerializeField]
	private GameObject increaseButton;

	private void Start() {}

	private void Update() {}

	public void SetInventory(string inventoryID) {
		this.inventoryID = inventoryID;
		itemIconSprite.spriteName = inventoryID;
		itemIconSprite.MakePixelPerfect();
	}

	public string GetInventoryID() {
		return inventoryID;
	}

	/// <summary>
	/// SetStockCount and SetUseCount both recompute the buttons, so they can be called in either
	/// order and the last call decides visibility.
	/// </summary>
	public void SetStockCount(int count) {
		stockCount = count;
		stockCountLabel.Text = String.Format("所持数 {0}", stockCount);

		// Decrease is shown only above zero and increase only below stock, so with stock 0 both
		// buttons are hidden.
		EnableDecreaseButton(useCount > 0);
		EnableIncreaseButton(useCount < stockCount);
	}

	public void SetUseCount(int count) {
		useCount = count;
		useCountLabel.Text = String.Format("{0}", useCount);
		
		EnableDecreaseButton(useCount > 0);
		EnableIncreaseButton(useCount < stockCount);
	}

	public int GetUseCount() {
		return useCount;
	}

	private void EnableDecreaseButton(bool isEnabled) {
		decreaseButton.SetActive(isEnabled);
	}

	private void EnableIncreaseButton(bool isEnabled) {
		increaseButton.SetActive(isEnabled);
	}

	private void DidPressDecreaseButton() {
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
		}
		
		// Decrement first, then clamp, so a press at 0 goes to -1 and back to 0.
		if ((useCount -= 1) < 0) {
			useCount = 0;
		}
		SetUseCount(useCount);

		// コールバック
		if (didChangeUseCountDelegate != null) {
			didChangeUseCountDelegate();
		}
	}

	private void DidPressIncreaseButton() {
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
		}
		
		// With stock 3 and count 3, this goes to 4 and is clamped back to 3.
		if ((useCount += 1) > stockCount) {
			useCount = stockCount;
		}
		SetUseCount(useCount);

		// コールバック
		if (didChangeUseCountDelegate != null) {
			didChangeUseCountDelegate();
		}
	}
}
