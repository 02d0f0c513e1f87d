/*
 * Fills an NGUI grid with reward icons and centres the row. SetUp either shows one named icon, or
 * expands a ContentJSON into icons for inventories, monsters, materials and currencies, or into a
 * single chest prefab that receives the whole content. Both SetUp paths clear the grid first. Each
 * AddIcon or AddChestWithContent call then instantiates a prefab under the grid, recentres the
 * grid from its current child count and asks it to reposition. The grid position and the offset
 * last applied are shared across these calls, so the centring depends on ClearContents having
 * emptied the grid before each setup.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// アイテム報酬表示
/// </summary>
public class RewardContainer : MonoBehaviour
{
	/// <summary>
	/// 報酬ダイアログに表示するアイコンのタイプ
	/// </summary>
	public enum IconType
	{
		/// <summary>
		/// アイコンをそのまま表示
		/// </summary>
		Normal = 0,
		
		/// <summary>
		/// モンスターカードを表示
		/// </summary>
		Monster,
		
		/// <summary>
		/// マテリアルカードを表示
		/// </summary>
		Material,
	}
	
	//
	// object
	//
	[SerializeField] private GameObject		iconPrefab;
	[SerializeField] private GameObject		chestPrefab;
	[SerializeField] private UIGrid contentsGrid;
	
	/// <summary>
	/// Assigned only by AddChestWithContent and returned by GetChest, so it holds the last chest
	/// created.
	/// </summary>
	private RewardChest	chest;
	/// <summary>
	/// The offset last added to the grid's local position by AddIcon or AddChestWithContent. The
	/// next call subtracts it before adding its own, so repeated adds do not stack offsets.
	/// </summary>
	private Vector3 appliedGridOffset = Vector3.zero;
	
	
	//
	// serialize
	//
	[SerializeField] private Vector3 iconScale    = new Vector3(0.9f, 0.9f, 1);
	[SerializeField] private Vector3 iconOffset   = Vector3.zero;
	[SerializeField] private Vector3 chestScale   = Vector3.one;
	[SerializeField] private Vector3 chestOffset  = Vector3.zero;
	
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start()
	{
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update()
	{
	}
	
	/// <summary>
	/// コンテナ取得
	/// </summary>
	public UIGrid GetContentsGrid() { return contentsGrid; }

	/// <summary>
	/// コンテンツクリア
	/// </summary>
	public void ClearContents()
	{
		// Children are gathered into a list first so the grid's transform is not changed while its
		// children are being enumerated.
		List<GameObject>	objs = new List<GameObject>();
		
		foreach(Transform c in contentsGrid.transform)
		{
			objs.Add(c.gameObject);
		}
		// Detaching before destroying makes childCount zero right away, which AddIcon relies on
		// when it recentres the row from the number of children.
		contentsGrid.transform.DetachChildren();
		
		foreach( var o in objs )
		{
			// DestroyImmediate removes the objects within this call rather than at the end of the
			// frame, so the SetUp that follows starts from an empty grid.
			GameObject.DestroyImmediate(o);
		}
	}
	
	/// <summary>
	/// アイコン追加
	/// </summary>
	public void SetUp(string iconName, IconType iconType = IconType.Normal)
	{
		ClearContents();
		
		// A null or empty name leaves the grid empty after clearing.
		if (!string.IsNullOrEmpty(iconName))
		{
			AddIcon(iconType, iconName);
		}
	}
	
	/// <summary>
	/// コンテンツからアイコン表示
	/// </summary>
	public void SetUp(ContentJSON content, bool withChest = true, bool withCountLabel = true)
	{
		ClearContents();
		
		// 宝箱付き
		if (withChest && content.chest != "none")
		{
			// With a chest, only the chest prefab is added and none of the branches below run; the
			// chest is given the whole content to display.
			AddChestWithContent(content);
		}
		
		else
		{

			// インベントリ
			if (content.inventories != null)
			{
				foreach(InventoryJSON inventory in content.inventories)
				{
					InventoryMasterJSON inventoryMaster = InventoryManager.GetInstance().GetInventoryMasterWithID(inventory.master_id);
					// Uses the master's icon name and falls back to the master ID when that name
					// is empty. The count label appears only when withCountLabel is set and the
					// count is 2 or more; a count of 1 passes 0. For example, a count of 1500
					// shows as ×1,500 in a culture that groups digits with commas.
					AddIcon(IconType.Normal, !string.IsNullOrEmpty(inventoryMaster.icon) ? inventoryMaster.icon : inventory.master_id, withCountLabel && inventory.count >= 2 ? inventory.count : 0, "×{0:#,0}");
				}
			}
			
			
			// モンスター
			if (content.monsters != null)
			{
				// The list keeps the first-seen order of the icons while the dictionary counts
				// repeats, so duplicates collapse into one card with a count. For example, PL0001,
				// PL0001, PL0002 gives two cards: PL0001 ×2 and PL0002 ×1.
				List<string>			monsterIDs		= new List<string>();
				Dictionary<string, int>	monsterCounts	= new Dictionary<string, int>();
				foreach(string monsterCodename in content.monsters)
				{
					string	monsterID;
					// A code of PL followed by exactly four digits is used as the ID itself. Any
					// other string is treated as the UID of a monster in the current profile and
					// mapped to its mID.
					if (Regex.IsMatch(monsterCodename, @"^PL\d{4}$"))
					{
						monsterID = monsterCodename;
						
					}
					else
					{
						MonsterData monsterData = ProfileManager.GetInstance().currentProfile.GetMonsterDataForUID(monsterCodename);
						monsterID = monsterData.mID;
					}
					
					if (!monsterIDs.Contains(monsterID))
					{
						monsterIDs.Add(monsterID);
					}
					if (monsterCounts.ContainsKey(monsterID))
					{
						monsterCounts[monsterID] += 1;
					}
					else
					{
						monsterCounts.Add(monsterID, 1);
					}
				}
				
				foreach(string monsterID in monsterIDs)
				{
					// Monster counts are passed even when withCountLabel is false or the count is
					// 1, unlike inventories. AddIcon resolves the ID into card data again.
					AddIcon(IconType.Monster, monsterID, monsterCounts[monsterID], "×{0:#,0}");
				}
			}
			
			
			// マテリアル
			if (content.materials != null)
			{
				List<string>			materialIDs		= new List<string>();
				Dictionary<string, int>	materialCounts	= new Dictionary<string, int>();
				foreach(string materialCodename in content.materials)
				{
					string	materialID;
					// Same rule as for monsters, with the MT prefix and the profile's material
					// lookup.
					if (Regex.IsMatch(materialCodename, @"^MT\d{4}$"))
					{
						materialID = materialCodename;
						
					}
					else
					{
						MaterialData materialData = ProfileManager.GetInstance().currentProfile.GetMaterialDataForUID(materialCodename);
						materialID = materialData.mID;
					}										
					
					if (!materialIDs.Contains(materialID))
					{
						materialIDs.Add(materialID);
					}
					if (materialCounts.ContainsKey(materialID))
					{
						materialCounts[materialID] += 1;
					}
					else
					{
						materialCounts.Add(materialID, 1);
					}
				}
				
				foreach(string materialID in materialIDs)
				{
					AddIcon(IconType.Material, materialID, materialCounts[materialID], "×{0:#,0}");
				}
			}
			
			
			// ストーン
			if (content.stone > 0)
			{
				// Stones and friend points follow the inventory rule: a count label only for
				// amounts of 2 or more.
				AddIcon(IconType.Normal, CommonIcon.CommonIconName(CommonIconIdentifier.PremiumCurrency), withCountLabel && content.stone >= 2 ? content.stone : 0, "×{0:#,0}");
			}

			// フレンドポイント
			if (content.friend_point > 0)
            {
                AddIcon(IconType.Normal, CommonIcon.CommonIconName(CommonIconIdentifier.FriendPoint), withCountLabel && content.friend_point >= 2 ? content.friend_point : 0, "×{0:#,0}");
			}
			
			// 経験値
			if (content.exp > 0)
			{
				// Experience, gold and stamina show any positive amount when withCountLabel is
				// set, and use the default format without the × prefix.
				AddIcon(IconType.Normal, CommonIcon.CommonIconName(CommonIconIdentifier.Experience), withCountLabel ? content.exp : 0);
			}
			
			// ゴールド
			if (content.gold > 0)
			{
				AddIcon(IconType.Normal, CommonIcon.CommonIconName(CommonIconIdentifier.Gold), withCountLabel ? content.gold : 0);
			}
			
			// スタミナ
			if (content.stamina > 0)
			{
				AddIcon(IconType.Normal, CommonIcon.CommonIconName(CommonIconIdentifier.Stamina), withCountLabel ? content.stamina : 0);
			}
			
			// モンスターBOX拡張
			if (content.monsterbox > 0)
			{
				// Box expansions show any positive amount, with the × prefix.
				AddIcon(IconType.Normal, CommonIcon.CommonIconName(CommonIconIdentifier.MonsterBox), withCountLabel ? content.monsterbox : 0, "×{0:#,0}");
			}
			
			// マテリアルBOX拡張
			if (content.materialbox > 0)
			{
				AddIcon(IconType.Normal, CommonIcon.CommonIconName(CommonIconIdentifier.MaterialBox), withCountLabel ? content.materialbox : 0, "×{0:#,0}");
			}
		}
	}
	
	/// <summary>
	/// アイコンを追加する
	/// </summary>
	private void AddIcon(IconType iconType, string iconName, int count = 0, string format = "{0:#,0}")
	{
		GameObject	obj = GameObject.Instantiate(iconPrefab) as GameObject;
		// The icon is parented first so that the scale and position set next are taken in the
		// grid's local space.
		obj.transform.parent = contentsGrid.transform;
		obj.transform.localScale = iconScale;
		obj.transform.localPosition = Vector3.zero;
		
		CommonIcon icon = obj.GetComponent<CommonIcon>();
		// Normal passes the name straight to the icon. Monster and Material build card data either
		// from a four-digit master code or from a profile lookup by UID.
		if (iconType == IconType.Normal)
		{
			icon.SetIcon(iconName, count, format);
		}
		else if (iconType == IconType.Monster)
		{
			MonsterData monsterData;
			if (Regex.IsMatch(iconName, @"^PL\d{4}$"))
			{
				monsterData = new MonsterData(iconName);
			}
			else
			{
				monsterData = ProfileManager.GetInstance().currentProfile.GetMonsterDataForUID(iconName);
			}
			icon.SetMonsterCard(monsterData, count, format);
		}
		else if (iconType == IconType.Material)
		{
			MaterialData materialData;
			if (Regex.IsMatch(iconName, @"^MT\d{4}$"))
			{
				materialData = new MaterialData(iconName);
			}
			else
			{
				materialData = ProfileManager.GetInstance().currentProfile.GetMaterialDataForUID(iconName);
			}
			icon.SetMaterialCard(materialData, count, format);
		}
		
		
		// Only x is recomputed, to centre the row on the container. With cellWidth 100 and 3
		// children, x = -100 × 2 / 2 = -100. The y and z values carry over from the previous call
		// less the offset it applied, before the offset is added.
		contentsGrid.transform.localPosition = new Vector3(-contentsGrid.cellWidth * (contentsGrid.transform.childCount - 1) / 2f, contentsGrid.transform.localPosition.y - appliedGridOffset.y, contentsGrid.transform.localPosition.z - appliedGridOffset.z);
		contentsGrid.transform.localPosition += iconOffset;
		appliedGridOffset = iconOffset;
		// Asks the UIGrid to lay out its children on its next update rather than within this call.
		contentsGrid.repositionNow = true;
	}
	
	/// <summary>
	/// 宝箱付きのアイコンを追加する
	/// </summary>
	private void AddChestWithContent(ContentJSON content, bool withCountLabel = true)
	{
		// In SetUp the chest is added right after ClearContents, so it is the only child. The
		// centring formula then gives x = -cellWidth × 0 / 2 = 0 before chestOffset is added.
		GameObject	obj = GameObject.Instantiate(chestPrefab) as GameObject;
		obj.transform.parent = contentsGrid.transform;
		obj.transform.localScale = chestScale;
		obj.transform.localPosition = Vector3.zero;
		
		chest = obj.GetComponent<RewardChest>();
		// The chest starts unopened; RewardDialogController opens it once the dialog has finished
		// appearing.
		chest.SetUp(content, RewardChest.Status.Unopened, withCountLabel);
		
		contentsGrid.transform.localPosition = new Vector3(-contentsGrid.cellWidth * (contentsGrid.transform.childCount - 1) / 2f, contentsGrid.transform.localPosition.y - appliedGridOffset.y, contentsGrid.transform.localPosition.z - appliedGridOffset.z);
		contentsGrid.transform.localPosition += chestOffset;
		appliedGridOffset = chestOffset;
		contentsGrid.repositionNow = true;
	}
	
	
	/// <summary>
	/// 宝箱取得
	/// </summary>
	public RewardChest GetChest() { return chest; }
    
    /// <summary>
    /// Counts every child of the grid, the chest included.
    /// </summary>
    public int GetContentsCount(){ return contentsGrid.transform.childCount; }

    /// <summary>
    /// The height of one grid cell, not of all rows together.
    /// </summary>
    public float GetContentHeight(){ return contentsGrid.cellHeight; }
}
