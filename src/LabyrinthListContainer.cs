/*
 * Fills a grid with one button per playable labyrinth of a region and shows the region's
 * difficulty, star and clear-bonus reward. SetRegionData is the entry point: it sets those
 * widgets, instantiates and configures MapButtonUIController buttons, then calls Layout to size
 * the frame. Traversal-event regions show buttons only up to the current step, with earlier steps
 * marked cleared and disabled. Start sets a minimum background height when the object sits under a
 * UIRoot. Button presses are forwarded to the nearest parent LabyrinthTabUIController.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class LabyrinthListContainer : GameUIController
{
	[SerializeField] protected GameObject frame;
	[SerializeField] protected GameObject background;
	[SerializeField] protected float frameBorderWidth = 36.0f;
	[SerializeField] protected float backgroundTopMargin = 0.0f;
	[SerializeField] protected float backgroundBottomMargin = 0.0f;
	[SerializeField] protected float backgroundMinHeightInset = 0.0f;		// タブの底辺ができるだけ画面の果てに来るようにする調整用
	/// <summary>
	/// Stays 0 unless Start finds a UIRoot; Layout uses it as the floor for the background height.
	/// </summary>
	protected float backgroundMinHeight = 0.0f;
	
	[SerializeField] protected UIGrid contentsGrid;
	[SerializeField] protected GameObject listItemPrefab;
	[SerializeField] protected UISprite starSprite;
	[SerializeField] protected float starMargin = 4.0f;
	[SerializeField] protected UISysFontLabel difficultyLabel;
	[SerializeField] protected GameObject clearBonus;
	[SerializeField] protected RewardContainer rewardContainer;
	[SerializeField] protected GameObject difficultyContainer;
	[SerializeField] protected GameObject[] difficultyBGs;
	[SerializeField] protected GameObject[] clearBonusBGs;
	
	[SerializeField] protected GameObject obtained;
	
	protected string listItemPrefix = "LabyrinthButton";
	
#region MonoBehaviour

	// Use this for initialization
	void Start ()
	{
		// 親階層にUIRootがなかったら、自分でサイズを決定できない
		UIRoot root = GameUIUtility.FindComponentInParents<UIRoot>(this.gameObject);
		// The minimum is the screen height in pixels times ScreenScale, less the inset. Example:
		// height 960, scale 0.5, inset 20 gives 460.
		if (root)
		{
			// UIRoot配下にあった場合、UISprite.type = UISprite.Type.Tiledを使い、枠にtiled背景を使う
			// backgroundの高さは動的に設定する必要がある
			backgroundMinHeight = (Screen.height * ScreenUtility.ScreenScale()) - backgroundMinHeightInset;
		}
	}

	// Update is called once per frame
	void Update ()
	{
	}
#endregion

	/// <summary>
	/// Children are copied out before destruction so the transform is not modified during
	/// enumeration. Detaching first makes childCount 0 immediately.
	/// </summary>
	public void ClearContents()
	{
		List<GameObject> cache = new List<GameObject>();
		foreach (Transform child in contentsGrid.transform)
		{
			cache.Add(child.gameObject);
		}
		contentsGrid.transform.DetachChildren();
		foreach (GameObject child in cache)
		{	
			Object.DestroyImmediate(child);
		}
	}
	
	/// <summary>
	/// Unlike the event list, the frame is derived from the background here. Example: cellHeight
	/// 100, 2 buttons, margins 10 and 10 gives 220. With a minimum of 460 the background is 460,
	/// and the frame is 532 with 36-pixel borders. The star and label are then centred as a pair:
	/// star 20, margin 4 and label 40 give a width of 64, the star at x -22 and the label at x -8.
	/// </summary>
	protected void Layout()
	{
		float contentsHeight = Mathf.Abs(contentsGrid.cellHeight) * contentsGrid.transform.childCount;
		float backgroundHeight = Mathf.Max(contentsHeight + backgroundTopMargin + backgroundBottomMargin, backgroundMinHeight);
		float frameHeight = backgroundHeight + frameBorderWidth * 2.0f;
		
		frame.transform.localScale = new Vector3(frame.transform.localScale.x, frameHeight, frame.transform.localScale.z);
		
		if (background != null)
		{
			background.transform.localScale = new Vector3(background.transform.localScale.x, backgroundHeight, background.transform.localScale.z);
		}
		
		if (starSprite != null)
		{
			float starsWidth = starSprite.transform.localScale.x + starMargin + difficultyLabel.transform.localScale.x;
			starSprite.transform.localPosition = new Vector3((-starsWidth / 2.0f) + (starSprite.transform.localScale.x / 2.0f), starSprite.transform.localPosition.y, starSprite.transform.localPosition.z);
			if (difficultyLabel != null)
			{
				difficultyLabel.transform.localPosition = new Vector3((starsWidth / 2.0f) - difficultyLabel.transform.localScale.x, difficultyLabel.transform.localPosition.y, difficultyLabel.transform.localPosition.z);
			}
		}
	}
	
	/// <summary>
	/// Reflects the frame height set by the last Layout call, so it is current only after
	/// SetRegionData has run.
	/// </summary>
	public float GetHeight()
	{
		return frame.transform.localScale.y;
	}
	
	public void SetRegionData(RegionJSON region)
	{
		// 旅人イベントかどうか
		ContinentJSON continent = ContinentManager.GetInstance().FindContinentIncludesRegion(region.id);
		bool isForTraversalEvent = (continent != null && ContinentManager.GetInstance().IsContinentForTraversalEvent(continent.id));
		TraversalEventStatusJSON traversalEventStatus = (isForTraversalEvent) ? ContinentManager.GetInstance().GetCurrentTraversalEventStatus() : null;
		
		if (! ContinentManager.GetInstance().IsSpotForEvent(region.spot_id) && ! isForTraversalEvent)
		{
			difficultyContainer.SetActive(true);
			difficultyLabel.Text = RegionManager.GetStringForDifficulty(region.level);
			// Only the background whose index equals region.level is active; a level outside the
			// array range leaves none active.
			for (int ii = 0; ii < difficultyBGs.Length; ++ii)
			{
				difficultyBGs[ii].SetActive(ii == region.level);
			}
			if (region.cleared)
			{
				GameUIUtility.SetColor(starSprite.gameObject, Color.white);
			}
			else
			{
				GameUIUtility.SetColor(starSprite.gameObject, Color.gray);
			}
		}
		else
		{
			// イベント用スポットは星も難易度（初級中級上級）も表示しない
			difficultyContainer.SetActive(false);
		}
		
		for (int ii = 0; ii < clearBonusBGs.Length; ++ii)
		{
			clearBonusBGs[ii].SetActive(ii == region.level);
		}
		
		if (isForTraversalEvent)
		{
			// 旅人イベントボーナスは最終エリアのみ表示
			clearBonus.SetActive(false);
			if (traversalEventStatus != null)
			{
				// The reward comes from the last traversal step whose region matches this one.
				// With no matching step the clear bonus stays hidden.
				TraversalEventStepJSON lastStep = System.Array.FindLast(traversalEventStatus.steps, (item)=>{return item.region_id == region.id;});
				if (lastStep != null)
				{
					rewardContainer.SetUp(lastStep.reward, true, true);
					clearBonus.SetActive(true);
				}
			}
		}
		else if (region.bonus != null)
		{
			rewardContainer.SetUp(region.bonus, true, true);
			// For a cleared region the chest is shown already opened; without a chest the reward
			// is greyed out. Either way the obtained marker is shown.
			if(region.cleared)
			{
				RewardChest chest = rewardContainer.GetChest();
				if(chest != null)
				{
					chest.Open(false);
					//未入手でなく既入手の場合は不要なアイコン表示を消す
					chest.ClearIcon();
				}
				else
				{
					GameUIUtility.SetColorRecursively(rewardContainer.gameObject, Color.gray);
				}
				obtained.SetActive(true);
			}
			clearBonus.SetActive(true);
		}
		else
		{
			clearBonus.SetActive(false);
		}
		
		// Tiled Spriteがサイズを強制していたのでスポットでコントロールする
		SpotJSON spot = ContinentManager.GetInstance().FindSpotIncludesRegion(region.id);
		const string DEFAULT_ICON = "LocationIcon_Forest";
		string icon = (spot != null && ! string.IsNullOrEmpty(spot.icon)) ? spot.icon : DEFAULT_ICON;
		
		// この難易度で表示する数
		int maxDisplayCount = 0;
		if (isForTraversalEvent && traversalEventStatus != null)
		{
			// Traversal step numbers are treated as 1-based, so steps[step - 1] is the current
			// step. maxDisplayCount is that step's labyrinth index in region.labyrinths. If it is
			// not found the index is -1, and every labyrinth is then skipped below.
			maxDisplayCount = System.Array.FindIndex(region.labyrinths, (item)=>{return item.id == traversalEventStatus.steps[traversalEventStatus.step - 1].labyrinth_id;});
		}
		
		// ボタンを生成
		int displayCount = 0;
		for (int ii = 0; ii < region.labyrinths.Length; ++ ii)
		{
			LabyrinthJSON labyrinth = region.labyrinths[ii];
			if(Regex.Match(labyrinth.name, "^[A-Z][0-9]+$") != Match.Empty){
				//ダンジョンの名称が「Ａ1」「Ａ2」のようになっている時、エラーとみなし、生成をスキップする。
				continue;
			}

			// Labyrinths marked not attendable are skipped unless the current profile ignores
			// attendability.
			if (!labyrinth.attendable && !ProfileManager.GetInstance().currentProfile.ignoresAttendability)
			{
				// アクセス権が無い場合は表示しない
				// ただし一部のデバッグアカウントは権限を無視して表示する
				continue;
			}

			// Hides labyrinths beyond the current traversal step.
			if (isForTraversalEvent && ii > maxDisplayCount)
			{
				continue;
			}
			
			// カウントを進める
			displayCount++;
			
			// ボタンを生成
			GameObject mapButtonObject = Object.Instantiate(listItemPrefab) as GameObject;
			// The suffix counts down as buttons are created. Example: with 5 labyrinths at level
			// 1, the first created button is LabyrinthButton_2_5 and the second is
			// LabyrinthButton_2_4.
			mapButtonObject.name = string.Format("{0}_{1}_{2}", listItemPrefix, region.level + 1, region.labyrinths.Length - displayCount + 1);
			mapButtonObject.transform.parent = contentsGrid.transform;
			mapButtonObject.transform.localScale = listItemPrefab.transform.localScale;
			mapButtonObject.transform.localPosition = listItemPrefab.transform.localPosition;
			
			// アイコン名が上書きされている場合は使用する
			string mapButtonIcon = icon;
			// A known theme overrides the spot icon; any other theme keeps the spot icon or the
			// forest default.
			switch (labyrinth.theme)
			{
			case "Forest":			mapButtonIcon = "LocationIcon_Forest";			break;
			case "Beach":			mapButtonIcon = "LocationIcon_Beach";			break;
			case "Castle":			mapButtonIcon = "LocationIcon_Castle";			break;
			case "Castle2":			mapButtonIcon = "LocationIcon_Castle2";			break;
			case "Volcano":			mapButtonIcon = "LocationIcon_Volcano";			break;
			case "Crater":			mapButtonIcon = "worldmap_icon_03";			break;
			case "CrystalCave":		mapButtonIcon = "LocationIcon_Cave";			break;
			case "Swamp":			mapButtonIcon = "LocationIcon_Swamp";			break;
			case "Tower":			mapButtonIcon = "LocationIcon_Tower";			break;
			case "Cemetery":		mapButtonIcon = "LocationIcon_Cemetery";		break;
			case "PirateShip":		mapButtonIcon = "PirateShip_LabyrinthIcon";		break;
			case "TokinoPolis":		mapButtonIcon = "TokinoPolis_LabyrinthIcon";		break;
			case "SnowForest":		mapButtonIcon = "SnowForest_LabyrinthIcon";		break;
			}
			
			MapButtonUIController mapButton = mapButtonObject.GetComponent<MapButtonUIController>();
			mapButton.labyrinthData = labyrinth;
			mapButton.labyrinthID = labyrinth.id;
			mapButton.icon = mapButtonIcon;
			mapButton.title = labyrinth.name;
			mapButton.staminaCost = labyrinth.stamina_cost;
			mapButton.description = labyrinth.description;
			mapButton.labyrinthLevel = labyrinth.level;
			mapButton.SetIsCleared(labyrinth.clear_count > 0);
			mapButton.didPressDelegate = DidPressMapButton;
			
			// The current step's button is left uncleared and ends the loop. Earlier buttons are
			// marked cleared and disabled.
			if (isForTraversalEvent)
			{
				if (ii == maxDisplayCount)
				{
					// 旅人イベントの場合このエリアが最後、このダンジョンが最後のステップ
					mapButton.SetIsCleared(false);
					break;
				}
				else
				{
					// このダンジョンはクリア済み
					mapButton.SetIsCleared(true);
					
					// 前のステップは選択できない
					mapButton.Enable(false, false);
				}
			}
		}
		
		// Layout is called directly here rather than deferred, since the frame height depends only
		// on the grid's child count.
		contentsGrid.repositionNow = true;
		
		// ボタン生成後の高さ取得のエラーを修正するため、レイアウト処理をStart()より後に呼ぶ
		this.Layout();
	}
	
	/// <summary>
	/// Does nothing when no LabyrinthTabUIController is found among the ancestors.
	/// </summary>
	private void DidPressMapButton(MapButtonUIController sender)
	{
		LabyrinthTabUIController parentTab = GameUIUtility.FindComponentInParents<LabyrinthTabUIController>(this.gameObject);
		if (parentTab != null)
		{
			parentTab.OnPressMapButton(sender);
		}
	}
}
