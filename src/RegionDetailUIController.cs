/*
 * Defines the labyrinth list JSON shapes, a table from chest keys to sprite prefixes, and a scroll
 * view that lists the labyrinths of one region. Show clears the list, requests the region set by
 * SetRegionID, and inside the response sets the title, the clear-bonus chest and the buttons
 * before the base Show runs, so the panel appears only after the data arrives.
 * PopulateButtonsFromJSON builds a button per listed labyrinth, whose press is forwarded to an
 * enclosing LabyrinthTabUIController. Layout stretches the frame, background and scroll collider
 * to the number of buttons.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;
using System.Text.RegularExpressions;
using FiveRocksUnity;

public class LabyrinthJSON
{
	public string id;
	public string name;
	public string description;
	public string region_name;
	public int stage_count;
	public int stamina_cost;
	public string region_id;
	public bool attendable;
	public int clear_count;
	public int level;
    public string theme;
    public MissionJSON[] missions;
}

public class LabyrinthsJSONMapContainer
{
	public LabyrinthJSON[] labyrinths;
}

public class TreasureChestPrefix
{
	/// <summary>
	/// Keys come from region.bonus.chest; Show appends Close to the prefix for the sprite name and
	/// falls back to normal for empty or unknown keys.
	/// </summary>
	public static Dictionary<string, string> prefixForKey = new Dictionary<string, string> {
		{ "normal", "NormalChest" },
		{ "blue", "RareChest" },
		{ "red", "RedChest" },
		{ "locked", "KeyChest" },
	};
}

// 地域詳細UI
public class RegionDetailUIController : GameUIScrollViewController
{
	[SerializeField]
	protected GameUINavigationController navigationUI;

    public GameObject mMapButtonGroupPrefab;

	private string currentRegionID;

	protected RegionJSON regionData;
	/// <summary>
	/// Set from the region response or from a parsed labyrinth list, then read by
	/// PopulateButtonsFromJSON.
	/// </summary>
	protected LabyrinthJSON[] mLabyrinths;

	private AlertViewController mLoadingView;

	[SerializeField]
	private GameObject frame;
	[SerializeField]
	private GameObject background;
	[SerializeField]
	private float backgroundTopMargin;
	[SerializeField]
	private float backgroundBottomMargin;
	/// <summary>
	/// Frame border thickness, counted once at the top and once at the bottom in Layout.
	/// </summary>
	[SerializeField]
	private float frameBorderWidth = 36.0f;
	[SerializeField]
	protected UIGrid contentsGrid;

	[SerializeField]
	protected GameObject clearBonus;
	[SerializeField]
	protected UISprite clearBonusChestSprite;

	/// <summary>
	/// Start of each button's object name; protected so subclasses can change it.
	/// </summary>
	protected string listItemPrefix = "LabyrinthButton";

	void Start()
	{

	}

	void OnEnable()
	{

	}

	public void Init() {
		InitializeClipArea();

		Layout();
	}

	public void ClearContents()
	{
		List<GameObject> objectsToDestroy = new List<GameObject>();
		foreach (Transform item in contentsGrid.transform) {
			objectsToDestroy.Add(item.gameObject);
		}
		
		contentsGrid.transform.DetachChildren();
		foreach (GameObject itemToDestroy in objectsToDestroy) {
			GameObject.DestroyImmediate(itemToDestroy);
		}
	}

    /// <summary>
    /// Walks the array backwards so the last labyrinth is created first. Names made of one capital
    /// letter followed by digits are skipped, as are non-attendable labyrinths unless the profile
    /// ignores attendability.
    /// </summary>
    public virtual void PopulateButtonsFromJSON()
    {
		for (int i = mLabyrinths.Length - 1; i >= 0; i--) {
			LabyrinthJSON labyrinth = mLabyrinths[i];
			if (Regex.Match(labyrinth.name, @"^[A-Z][0-9]+$") != Match.Empty) {
				continue;
			}
			if (!labyrinth.attendable && !ProfileManager.GetInstance().currentProfile.ignoresAttendability) {
				continue;
			}

			GameObject mapButtonObject = Instantiate(mMapButtonGroupPrefab) as GameObject;
			// The suffix counts from the end: with 3 labyrinths, index 2 gets 1 and index 0 gets
			// 3; skipped entries still use up their number.
			mapButtonObject.name = string.Format("{0}_{1}", listItemPrefix, mLabyrinths.Length - i);
			mapButtonObject.transform.parent = contentsGrid.transform;
			mapButtonObject.transform.localPosition = mMapButtonGroupPrefab.transform.localPosition;
			mapButtonObject.transform.localScale = new Vector3(1, 1, 1);

			MapButtonUIController mapButton = mapButtonObject.GetComponent<MapButtonUIController>();
			mapButton.labyrinthID = labyrinth.id;
			mapButton.title = labyrinth.name;
			mapButton.staminaCost = labyrinth.stamina_cost;
			mapButton.stageCount = labyrinth.stage_count;
			mapButton.description = labyrinth.description;
			mapButton.labyrinthLevel = labyrinth.level;
			mapButton.SetIsCleared(labyrinth.clear_count > 0);
			mapButton.didPressDelegate = DidPressMapButton;

			Debug.Log("labyrinth.user_info.clear_count=" + labyrinth.clear_count);
		}
		
		contentsGrid.repositionNow = true;
		Layout();
	}

	protected virtual void DidPressMapButton(MapButtonUIController sender) {
		// Searches the parents for the tab controller; with none found the press is ignored.
		LabyrinthTabUIController labyrinthTabController = GameUIUtility.FindComponentInParents<LabyrinthTabUIController>(gameObject);
		if (labyrinthTabController != null) {
			labyrinthTabController.OnPressMapButton(sender);
		}
	}

	public string GetCurrentRegionID()
	{
		return currentRegionID;
	}

	public void SetRegionID(string regionID)
	{
		currentRegionID = regionID;
	}

	public override void Show(bool animated, Action didFinishDelegate = null)
	{
		ClearContents();

		ResetScroll();

		RegionManager.GetInstance().ShowRegionRequest(currentRegionID, delegate(RegionJSON region) {
			regionData = region;
			
			// Removes the two-character sequence backslash n from the name, not real line breaks.
			navigationUI.SetTitle(region.name.Replace("\\n", ""));
			
			// The bonus chest shows only while the region is not cleared and has a bonus.
			if (!region.cleared && region.bonus != null) {
				string chest = (!string.IsNullOrEmpty(region.bonus.chest) && TreasureChestPrefix.prefixForKey.ContainsKey(region.bonus.chest)) ? region.bonus.chest : "normal";
				clearBonusChestSprite.spriteName = TreasureChestPrefix.prefixForKey[chest] + "Close";
				clearBonus.SetActive(true);
			} else {
				clearBonus.SetActive(false);
			}
			
					mLabyrinths = region.labyrinths;
					PopulateButtonsFromJSON();

					base.Show(animated, didFinishDelegate);
		});
	}

	/// <summary>
	/// Hides the loading indicator, then on success parses the labyrinth list and rebuilds the
	/// buttons; on failure it records an error event and shows an alert.
	/// </summary>
	private void ProcessLabyrinthListRequest(NetworkResponse inNetworkResponse)
	{
		LoadingIndicator.Hide(true, 0.1f, false);

		if ((inNetworkResponse.error == null) && (inNetworkResponse.meta.status == (int)MetaJSON.StatusCode.STATUS_OK)) {
			string JSONString = inNetworkResponse.result;
			
			// Debug Response:
			Debug.Log(JSONString);

			LabyrinthsJSONMapContainer container = JsonMapper.ToObject<LabyrinthsJSONMapContainer>(JSONString);
			if (container != null) {
				mLabyrinths = container.labyrinths;

				ClearContents();
				PopulateButtonsFromJSON();
			}
			
		} else {
			FiveRocksUnity.FiveRocks.TrackEvent("エラー", "通信エラー", "通信に失敗しました:001", null, 0);
			ABGAlertView.Show("通信に失敗しました:001", "Error with response " + inNetworkResponse.error + ".", "OK", true, 0);
		}
	}

	/// <summary>
	/// Adds the content height to the margins and both borders, and uses at least the clip height.
	/// Example: cell 100, 3 children, collider margins 10 each, background margins 20 each, border
	/// 36: 300+132 = 432, raised to 500 if clipping is 500, giving frame 480 and background 408.
	/// childCount includes inactive children.
	/// </summary>
	protected override void Layout()
	{
		// リストの総高さ
		float contentHeight = Mathf.Abs(contentsGrid.cellHeight) * contentsGrid.transform.childCount;
		// コライダの高さ。上下にマージンをつける
		float colliderHeight = colliderTopMargin + frameBorderWidth + backgroundTopMargin + contentHeight + backgroundBottomMargin + frameBorderWidth + colliderBottomMargin;
		colliderHeight = Mathf.Max(colliderHeight, scrollView.clipRange.w);

		float frameHeight = colliderHeight - colliderTopMargin - colliderBottomMargin;
		float backgroundHeight = frameHeight - frameBorderWidth * 2f;
		frame.transform.localScale = new Vector3(frame.transform.localScale.x, frameHeight, frame.transform.localScale.z);
		background.transform.localScale = new Vector3(background.transform.localScale.x, backgroundHeight, background.transform.localScale.z);

		// Centered at minus half its height, so the collider hangs downward from the grid origin.
		scrollCollider.center = new Vector2(0f, -colliderHeight/2);
		scrollCollider.size = new Vector2(scrollCollider.size.x, colliderHeight);

		base.Layout();
	}
}
