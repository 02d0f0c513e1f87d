/*
 * Lists the current profile's inventory entries as scrollable rows and lets the player use one
 * item at a time. Show rebuilds the rows through SetUp before the slide-in, and Hide destroys them
 * after the slide-out. SetUp ends with Layout, so the frame, background and scroll collider are
 * resized to the new row count. A row's use button calls DidPressInventoryButton, which confirms,
 * sends a one-item use request and, on success, runs SetUp again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class InventoryListViewController : GameUIScrollViewController
{
	[SerializeField]
	GameUINavigationController		navigationUI;
	[SerializeField]
	GameObject						frame;
	[SerializeField]
	GameObject						background;
	[SerializeField]
	float							frameBorderWidth		= 36;
	[SerializeField]
	float							backgroundTopMargin;
	[SerializeField]
	float							backgroundBottomMargin;
	[SerializeField]
	UIGrid							contentsGrid;
	[SerializeField]
	GameObject						listItemPrefab;
	
	public	void	Init ()
	{
		InitializeLayout();
		// The clip area and the first layout need both clip corners; without them only
		// InitializeLayout runs.
		if (clipTopLeft != null && clipBottomRight != null)
		{
			InitializeClipArea();
			Layout();
		}
	}

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	public override void	Show (bool animated, Action didFinishDelegate = null)
	{
		navigationUI.SetTitle("所持アイテム");
		navigationUI.ShowTitle(animated);
		
		// Rows are built before base.Show, so the list is already filled while it animates in.
		SetUp();
		
		//UIView Show
		base.Show(animated, delegate ()
		{
			PLLuaManager.GetInstance().RaiseEvent ("OnEnterInventoryListView");
			if (didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		});
	}
	
	public override void	Hide (bool animated = true, Action didFinishDelegate = null)
	{
		//Hide Imp	
		base.Hide(animated, delegate ()
		{
			// Rows are destroyed only after the slide-out finishes, so they stay visible during
			// the animation.
			ClearContents();
			if (didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		});
	}
	
	protected override	void	Layout ()
	{
		// Height grows with the row count and never drops below the visible clip height. With
		// cellHeight 120, three rows, collider margins 10, border 36 and background margins 8, the
		// sum is 10+36+8+360+8+36+10 = 468. A clip height of 600 raises this to 600, which gives a
		// collider of 580 and a background of 508.
		float heightForGrid = Mathf.Abs(contentsGrid.cellHeight) * contentsGrid.transform.childCount;
		float suggestedColliderSize = colliderTopMargin + frameBorderWidth + backgroundTopMargin +
			heightForGrid + backgroundBottomMargin + frameBorderWidth + colliderBottomMargin;
		suggestedColliderSize = Mathf.Max(suggestedColliderSize, scrollView.clipRange.w);
		float colliderHeight = suggestedColliderSize - colliderTopMargin - colliderBottomMargin;
		float frameHeight = colliderHeight - frameBorderWidth * 2.0f;
		frame.transform.localScale =
			new Vector3(frame.transform.localScale.x, colliderHeight, frame.transform.localScale.z);
		background.transform.localScale =
			new Vector3(background.transform.localScale.x, frameHeight, background.transform.localScale.z);
		// The collider hangs downward from the origin, so its centre sits half its height below
		// it.
		scrollCollider.center = new Vector2(0, -suggestedColliderSize/2);
		scrollCollider.size = new Vector2(scrollCollider.size.x, suggestedColliderSize);
		
		base.Layout();
	}
	
	public	void	ClearContents ()
	{
		// Children are gathered first and detached before they are destroyed, so the grid's
		// childCount, which Layout reads, is zero at once.
		List<GameObject> destroyingObject = new List<GameObject>();
		foreach (Transform child in contentsGrid.transform) 
		{
			destroyingObject.Add(child.gameObject);
		}
		contentsGrid.transform.DetachChildren();
		foreach (GameObject item in destroyingObject)
		{
			GameObject.DestroyImmediate(item);
		}
	}
	
	public	void	SetUp ()
	{
		ClearContents();

		ResetScroll();

		List<InventoryJSON> inventories = ProfileManager.GetInstance().currentProfile.inventories;
		foreach (InventoryJSON inventory in inventories)
		{
			// Skill booster entries are left out of this list.
			if (inventory.master_id == ApplicationManager.GetInstance().GetSkillBoosterInventoryID())
			{
				continue;
			}
			
			GameObject newCell = UnityEngine.Object.Instantiate(listItemPrefab) as GameObject;
			// Assigning parent keeps the world pose, so local scale and position are reset to the
			// prefab's values afterwards.
			newCell.transform.parent = contentsGrid.transform;
			newCell.transform.localScale = listItemPrefab.transform.localScale;
			newCell.transform.localPosition = listItemPrefab.transform.localPosition;
			InventoryListItem listItem = newCell.GetComponent<InventoryListItem>();
			listItem.SetInventoryData(inventory);
			listItem.didPressUseButtonDelegate = DidPressInventoryButton;
		}

		contentsGrid.repositionNow = true;
		Layout();
	}

	void	DidPressInventoryButton (InventoryListItem sender)
	{
		if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

		InventoryMasterJSON inventoryMaster = sender.GetInventoryMaster();

		QUABERENAlertView.Show (string.Empty, string.Format("*{0}* を使用しますか？", inventoryMaster.name), "使用する", delegate()
		{
			if (AudioManager.GetInstance() != null)
			{
				AudioManager.GetInstance().PlaySE("MenuConfirm");
			}

			// The use request carries one entry for this master ID with count 1, so each
			// confirmation uses a single unit.
			List<InventoryJSON> inventories = new List<InventoryJSON>();
			InventoryJSON inventory = new InventoryJSON();
			inventory.master_id = inventoryMaster.id;
			inventory.count = 1;
			inventories.Add(inventory);

			InventoryManager.GetInstance().UseInventoriesRequest(inventories.ToArray(), delegate ()
			{
				// Rebuilding reads the profile's inventories again, so the rows and their use
				// buttons follow the counts held after the use.
				SetUp();

				SocialBarUIController.GetInstance().UpdateLabels(false);
				
				QUABERENAlertView.Show(string.Empty, string.Format("*{0}* を使用しました。", inventoryMaster.name), "OK", delegate()
				{
					if (AudioManager.GetInstance() != null)
					{
						AudioManager.GetInstance().PlaySE("MenuConfirm");
					}
				}, true);
			},
			delegate()
			{
			});
		}, "キャンセル", delegate()
		{
			// キャンセル
			if (AudioManager.GetInstance() != null)
			{
				AudioManager.GetInstance().PlaySE("MenuCancel");
			}
		});
	}
}
