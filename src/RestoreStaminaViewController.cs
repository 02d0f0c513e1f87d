/*
 * Lets the player spend stamina-restoring items and previews the result on a stamina bar. SetUp
 * rebuilds one list row per configured inventory ID, takes each row's stock from the current
 * profile, lays out the scroll area, and resets the preview. Each row's count change calls back
 * here to sum the stamina gain, and UpdateStamina redraws the label, the bars and the restore
 * button. Update also redraws whenever the profile's computed stamina changes. Pressing restore
 * sends the nonzero counts in one request, and success runs SetUp again.
 */
using UnityEngine;
using System.Collections.Generic;

public class RestoreStaminaViewController : GameUIController {
	[SerializeField]
	private UIPanel scrollView;

	[SerializeField]
	private GameObject clipTopLeft;

	[SerializeField]
	private GameObject clipBottomRight;

	[SerializeField]
	private BoxCollider scrollCollider;

	[SerializeField]
	private float colliderTopMargin;

	[SerializeField]
	private float colliderBottomMargin;

	[SerializeField]
	private GameObject scrollBottomInset;

	[SerializeField]
	private float frameBorderWidth = 36;

	[SerializeField]
	private GameObject frame;

	[SerializeField]
	private GameObject background;

	[SerializeField]
	private float backgroundTopMargin;

	[SerializeField]
	private float backgroundBottomMargin;

	[SerializeField]
	private float backgroundMinHeightInset;

	/// <summary>
	/// Stays 0 unless Init finds a UIRoot above this object, and then puts no floor on the layout
	/// height.
	/// </summary>
	private float backgroundMinHeight;

	[SerializeField]
	private UIGrid contentsGrid;

	[SerializeField]
	private UISysFontLabel staminaLabel;

	[SerializeField]
	private GameObject staminaBar;

	[SerializeField]
	private GameObject staminaDeltaBar;

	[SerializeField]
	private float staminaBarLength;

	[SerializeField]
	private string[] inventoryIDs;

	[SerializeField]
	private GameObject listItemPrefab;

	/// <summary>
	/// Last stamina value drawn; Update compares against it to detect when a redraw is needed.
	/// </summary>
	private int currentStamina;

	/// <summary>
	/// Total stamina the chosen items would restore, before clamping to the maximum.
	/// </summary>
	private int staminaDelta;

	[SerializeField]
	private GameObject restoreButton;

	/// <summary>
	/// Parallel to the grid's children; RestoreStamina and the delta sum iterate it.
	/// </summary>
	private List<RestoreStaminaListItem> listItems = new List<RestoreStaminaListItem>();

	private void Start() {}

	/// <summary>
	/// Polls every frame but redraws only when the computed stamina differs from the value last
	/// drawn.
	/// </summary>
	private void Update() {
		if (ProfileManager.GetInstance().CalculateCurrentStaminaPoint() != currentStamina) {
			UpdateStamina();
		}
	}

	public void Init() {
		// The clip center is the midpoint of the two markers, relative to the scroll view. For
		// markers at (-100, 200) and (100, -200) with the view at the origin, it is (0, 0), width
		// 200 and height 400; the height is negated because y falls downward.
		float clipPositionX = (clipTopLeft.transform.localPosition.x + clipBottomRight.transform.localPosition.x) / 2.0f - scrollView.transform.localPosition.x;
		float clipPositionY = (clipTopLeft.transform.localPosition.y + clipBottomRight.transform.localPosition.y) / 2.0f - scrollView.transform.localPosition.y;
		float clipWidth = clipBottomRight.transform.localPosition.x - clipTopLeft.transform.localPosition.x;
		float clipHeight = -(clipBottomRight.transform.localPosition.y - clipTopLeft.transform.localPosition.y);
		scrollView.clipRange = new Vector4(clipPositionX, clipPositionY, clipWidth, clipHeight);

		UIRoot uiRoot = GameUIUtility.FindComponentInParents<UIRoot>(gameObject);
		if(uiRoot) {
			backgroundMinHeight = Screen.height * ScreenUtility.ScreenScale() - backgroundMinHeightInset;
		}
	}

	public void ClearContents() {
		// Children are collected before any are destroyed so the transform is not changed while it
		// is being enumerated. Detaching first leaves the grid empty, so the childCount read in
		// Layout counts only new rows.
		List<GameObject> children = new List<GameObject>();
		foreach (Transform child in contentsGrid.transform) {
			children.Add(child.gameObject);
		}
		contentsGrid.transform.DetachChildren();
		foreach (GameObject child in children) {
			DestroyImmediate(child);
		}
	}

	/// <summary>
	/// Must run after Init, because Layout reads backgroundMinHeight.
	/// </summary>
	public void SetUp() {
		ClearContents();

		listItems.Clear();
		foreach(var inventoryID in inventoryIDs) {
			GameObject gameObject = Instantiate(listItemPrefab) as GameObject;
			gameObject.transform.parent = contentsGrid.transform;
			gameObject.transform.localScale = Vector3.one;
			gameObject.transform.localPosition = listItemPrefab.transform.localPosition;

			RestoreStaminaListItem listItem = gameObject.GetComponent<RestoreStaminaListItem>();
			listItem.didChangeUseCountDelegate = () => {
				RestoreStaminaListItemDidChangeUseCount();
			};
			listItem.SetInventory(inventoryID);
			// Count goes in before stock; SetStockCount then re-evaluates the buttons against the
			// real stock.
			listItem.SetUseCount(0);

			// The first profile inventory whose master_id matches supplies the stock, and a
			// missing entry leaves 0.
			int stockCount = 0;
			foreach (var inventory in ProfileManager.GetInstance().currentProfile.inventories) {
				if (inventory.master_id == inventoryID) {
					stockCount = inventory.count;
					break;
				}
			}
			listItem.SetStockCount(stockCount);

			listItems.Add(listItem);
		}

		contentsGrid.repositionNow = true;

		Layout();
		staminaDelta = 0;
		UpdateStamina();
	}

	private void Layout() {
		// Example: 3 rows of cell height 100 give 300; margins of 20 and 20 give 340, and a
		// minimum of 500 raises it to 500. The frame is then 572 with the default border of 36,
		// plus the collider margins for the scroll height.
		float contentHeight = Mathf.Abs(contentsGrid.cellHeight) * contentsGrid.transform.childCount;
		float contentViewHeight = Mathf.Max(contentHeight + backgroundTopMargin + backgroundBottomMargin, backgroundMinHeight);
		float frameHeight = contentViewHeight + frameBorderWidth * 2;
		float scrollViewHeight = frameHeight + colliderTopMargin + colliderBottomMargin;

		frame.transform.localScale = new Vector3(frame.transform.localScale.x, frameHeight, frame.transform.localScale.z);
		background.transform.localScale = new Vector3(background.transform.localScale.x, contentViewHeight, background.transform.localScale.z);

		// The collider hangs downward from its origin, so its center sits half the height below
		// it.
		scrollCollider.center = new Vector2(0.0f, -(scrollViewHeight / 2));
		scrollCollider.size = new Vector2(scrollCollider.size.x, scrollViewHeight);

		scrollBottomInset.transform.localPosition = new Vector3(scrollBottomInset.transform.localPosition.x,
		                                                        scrollCollider.transform.localPosition.y - scrollViewHeight,
		                                                        scrollBottomInset.transform.localPosition.z);
	}

	/// <summary>
	/// Bar widths use float math: length 200, stamina 30 and max 60 give a bar of 100. The delta
	/// bar starts at the main bar's right end.
	/// </summary>
	private void UpdateStamina() {
		currentStamina = ProfileManager.GetInstance().CalculateCurrentStaminaPoint();
		int maxStamina = ProfileManager.GetInstance().currentProfile.maxStamina;
		staminaLabel.Text = string.Format("{0}/{1}", currentStamina, maxStamina);

		staminaBar.transform.localScale = new Vector3(staminaBarLength * currentStamina / maxStamina,
		                                              staminaBar.transform.localScale.y,
		                                              staminaBar.transform.localScale.z);

		staminaDeltaBar.transform.localPosition = new Vector3(staminaBar.transform.localPosition.x + staminaBar.transform.localScale.x,
		                                                      staminaDeltaBar.transform.localPosition.y,
		                                                      staminaDeltaBar.transform.localPosition.z);

		int displayStaminaDelta = staminaDelta;
		// The preview is capped at the maximum: stamina 50, max 60 and delta 30 show only 10.
		if (currentStamina + displayStaminaDelta > maxStamina) {
			displayStaminaDelta = maxStamina - currentStamina;
		}
		staminaDeltaBar.transform.localScale = new Vector3(staminaBarLength * displayStaminaDelta / maxStamina,
                                              staminaDeltaBar.transform.localScale.y,
                                              staminaDeltaBar.transform.localScale.z);

		// The button stays disabled when nothing is chosen or when stamina is already full, even
		// if items are chosen.
		EnableRestoreButton(displayStaminaDelta > 0);
	}

	private void RestoreStamina() {
		List<InventoryJSON> inventories = new List<InventoryJSON>();
		foreach (var listItem in listItems) {
			var inventory = new InventoryJSON();
			inventory.master_id = listItem.GetInventoryID();
			inventory.count = listItem.GetUseCount();
			// Rows with a zero count are left out of the request.
			if (inventory.count == 0) {
				continue;
			}
			inventories.Add(inventory);
		}

		InventoryManager.GetInstance().UseInventoriesRequest(
			inventories.ToArray(),
			() => {
				// On success SetUp rebuilds the rows from refreshed stock and resets the delta
				// before the alert appears. The failure callback does nothing, so the chosen
				// counts stay as they were.
				SetUp();
				QUABERENAlertView.Show(string.Empty, "スタミナを回復しました。", "OK", true);
			},
			() => {
			});
	}

	private void EnableRestoreButton(bool isEnabled) {
		// Disabling the collider blocks taps, and the gray tint only signals that state.
		restoreButton.collider.enabled = isEnabled;
		if (isEnabled) {
			GameUIUtility.SetColorRecursively(restoreButton, Color.white);
		} else {
			GameUIUtility.SetColorRecursively(restoreButton, Color.gray);
		}
	}

	/// <summary>
	/// Recomputes the gain from scratch across all rows. An item restoring 10 with count 3 adds 30,
	/// and IDs absent from staminaRestoration add nothing.
	/// </summary>
	private void RestoreStaminaListItemDidChangeUseCount() {
		staminaDelta = 0;
		foreach (var listItem in listItems) {
			string inventoryID = listItem.GetInventoryID();
			if (InventoryManager.staminaRestoration.ContainsKey(inventoryID)) {
				staminaDelta += InventoryManager.staminaRestoration[inventoryID] * listItem.GetUseCount();
			}
		}
		UpdateStamina();
	}

	private void DidPressRestoreButton() {
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
		}

		RestoreStamina();
	}
}
