/*
 * Scroll view for choosing a supporter bot. Show requests a fresh bot list, SetUp rebuilds one row
 * per bot that has a leader monster, MissionUiSetUp positions the frame and optional mission
 * dialog from the selected labyrinth's missions, and Layout sizes the frame, background and scroll
 * collider. foundBotList holds the bots in row order, so a pressed row's Index maps straight back
 * to its bot in DidPressListItem. Hide clears the rows; HideToOppositeSide keeps them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChooseBotListViewController : GameUIScrollViewController
{
	[SerializeField]
	private GameUINavigationController navigationUI;

	[SerializeField]
	private GameObject frame;
	
	[SerializeField]
	private GameObject background;

	[SerializeField]
	private float frameBorderWidth = 36;

	[SerializeField]
	private float backgroundTopMargin;
	
	[SerializeField]
	private float backgroundBottomMargin;
	
	[SerializeField]
	private UIGrid contentsGrid;
	
	[SerializeField]
	private GameObject listItemPrefab;
	
	[SerializeField]
	private GameObject  missionDialogPrefab;
	private GameObject  missionDialogObj;

	[SerializeField]
	private float missionDialogY = 200;

	/// <summary>
	/// Frame Y offsets for zero, one and two shown missions; frameOffsetY0 is also the starting
	/// position.
	/// </summary>
	[SerializeField]
	private float frameOffsetY0 = 240;
	
	[SerializeField]
	private float frameOffsetY1 = 140;

	[SerializeField]
	private float frameOffsetY2 = 40;

	/// <summary>
	/// Bots that got a row, in row order; each entry's position equals the Index given to its row.
	/// </summary>
	private List<Bot> foundBotList = new List<Bot>();
	
	void Start()
	{
	}
	
	public void Init()
	{
		InitializeClipArea();
		Layout();
	}
	
	/// <summary>
	/// Content height is cell height times child count: with cellHeight 100 and 3 rows it is 300,
	/// so with frameBorderWidth 36 the frame scale is 336 and the background 264. The collider
	/// height adds the margins and 100 per selected mission, then is raised to at least the clip
	/// height.
	/// </summary>
	protected override void Layout()
	{
		var contentHeight = Mathf.Abs(contentsGrid.cellHeight) * contentsGrid.transform.childCount;
		var collidersHeight = colliderTopMargin + frameBorderWidth + backgroundTopMargin + contentHeight + backgroundBottomMargin + frameBorderWidth + colliderBottomMargin;
		
		//最低限、スクロールビューの範囲を埋められるようにする
		//目的
		if (LobbyUIController.GetInstance().mLabyrinthTabGroup.selectedLabyrinthData != null &&
		    LobbyUIController.GetInstance().mLabyrinthTabGroup.selectedLabyrinthData.missions != null)
		{
			var missionNum = LobbyUIController.GetInstance().mLabyrinthTabGroup.selectedLabyrinthData.missions.Length;
			collidersHeight += 100 * (missionNum);
		}
		
		collidersHeight = Mathf.Max(collidersHeight, scrollView.clipRange.w);

		var frameHeight = contentHeight + frameBorderWidth;
		var backgroungHeight = frameHeight - frameBorderWidth * 2;
		
		frame.transform.localScale = new Vector3 (frame.transform.localScale.x, frameHeight, frame.transform.localScale.z);
		background.transform.localScale = new Vector3 (background.transform.localScale.x, backgroungHeight, background.transform.localScale.z);
		
		// Centering the collider at minus half its height puts its top edge at the view origin so
		// it extends downward.
		scrollCollider.center = new Vector2(0, -collidersHeight / 2);
		scrollCollider.size = new Vector2 (scrollCollider.size.x, collidersHeight);
		
		base.Layout ();
	}
	
	public void ClearContents()
	{
		var children = new List<GameObject>();
		// Children are gathered first and detached before being destroyed, so the loop never walks
		// a collection it is changing and childCount reads zero at once for Layout.
		foreach(Transform child in contentsGrid.transform)
		{
			children.Add(child.gameObject);
		}

		contentsGrid.transform.DetachChildren();
		
		foreach(var child in children)
		{
			DestroyImmediate(child);
		}
	}
	
	public void SetUp(List<Bot> botList, Action didFinishDelegate = null)
	{
		// List, rows and scroll are reset before building, so calling SetUp again replaces rather
		// than appends.
		foundBotList.Clear();
		
		ClearContents();
		ResetScroll();

		MissionUiSetUp();
		
		for(int i=0; i<botList.Count; i++)
		{
			var bot = botList[i];
			
			// Bots with no leader monster or an empty leader id get no row and are not added to
			// foundBotList, so names and indices stay consecutive: bots A, B without a leader, and
			// C become BotButton_1 with index 0 and BotButton_2 with index 1.
			if(bot.leader_monster == null || string.IsNullOrEmpty(bot.leader_monster.id))
				continue;
			
			var itemObject = (GameObject)GameObject.Instantiate(listItemPrefab);
			itemObject.name = string.Format("BotButton_{0}", foundBotList.Count + 1);
			itemObject.transform.parent = contentsGrid.transform;
			itemObject.transform.localScale = Vector3.one;
			itemObject.transform.localPosition = Vector3.zero;
			
			var listItem = itemObject.GetComponent<ChooseBotListItem>();
			if(listItem != null)
			{
				listItem.SetFriendData(foundBotList.Count, bot);
				listItem.didPressDelegate = DidPressListItem;
			}
			
			// Added even when the prefab lacks ChooseBotListItem, keeping the count aligned with
			// the rows created.
			foundBotList.Add(botList[i]);
		}
		
		// The grid repositions the new children, then Layout resizes frame and collider for the
		// new count.
		contentsGrid.repositionNow = true;

		Layout();
		
		if(didFinishDelegate != null)
			didFinishDelegate();
	}

	private void MissionUiSetUp()
	{
		//④　ミッションをもらっている場合は、ミッション一覧に応じて座標調整
		//	フレーム6個目：+240
		//	フレーム🈙個目：+140
		//	フレーム４個目: +40
		var offsetY = frameOffsetY0;
		// Content starts half a cell and half a border below the frame offset: 240 - 100*0.5 -
		// 36*0.5 = 172 with a cell height of 100.
		var contentStartY = offsetY - contentsGrid.cellHeight * 0.5f - frameBorderWidth * 0.5f;
		
		frame.transform.localPosition = new Vector3(0, offsetY, 0);
		contentsGrid.transform.localPosition = new Vector3(0, contentStartY, 0);
		
		//表示するダイアログがない
		if(LobbyUIController.GetInstance().mLabyrinthTabGroup.selectedLabyrinthData == null ||
		   LobbyUIController.GetInstance().mLabyrinthTabGroup.selectedLabyrinthData.missions == null)
		{
			if(missionDialogObj != null)
			{
				missionDialogObj.SetActive(false);
			}
			
			return;
		}
		
		//ない場合はインスタンス化
		if(missionDialogObj == null)
		{
			missionDialogObj = (GameObject)GameObject.Instantiate(missionDialogPrefab);
			
			var scrollViewObj = this.transform.Find("ScrollView").gameObject;
			missionDialogObj.transform.parent = scrollViewObj.transform;
			missionDialogObj.transform.localScale = Vector3.one;
		}
		
		var diagPos = (new Vector3(0, missionDialogY, 0));
		missionDialogObj.transform.localPosition = diagPos;
		
		var missionObj1 = missionDialogObj.transform.Find("Mission1").gameObject;
		var missionObj2 = missionDialogObj.transform.Find("Mission2").gameObject;
		
		//ミッション情報設定
		var idx = 0;
		// Mission 0 fills Mission1 and mission 1 fills Mission2; idx counts the missions handled
		// and picks the frame position afterwards.
		foreach(MissionJSON mission in LobbyUIController.GetInstance().mLabyrinthTabGroup.selectedLabyrinthData.missions)
		{
			GameObject targetMissionObj = null;
			
			if(idx == 0)
			{
				targetMissionObj = missionObj1;
			}
			else if(idx == 1)
			{
				targetMissionObj = missionObj2;
			}
			
			//miiコンテンツ名
			var missionText = targetMissionObj.transform.Find("MissionBase/UISysFontLabel (MissionText)").gameObject;
			if(missionText != null) {
				var missionTextLabel = missionText.GetComponent<UISysFontLabel>();
				if(missionTextLabel != null) {
					// A non-empty name parameter takes precedence over mission.name.
					var name = mission.GetParameterString("name", string.Empty);
					if (name != string.Empty){
						missionTextLabel.Text = name;
					}else{
						missionTextLabel.Text = mission.name;
					}
				}
			}
			
			//進捗数
			var progressText = targetMissionObj.transform.Find("MissionBase/MissionFlagGroup/MissionProgressCount").gameObject;
			if(progressText != null) {
				var progressTextLabel = progressText.GetComponent<UISysFontLabel>();
				if(progressTextLabel != null) {
					if(mission.cleared) {
						progressTextLabel.Text = "クリア";
					}else{ //クリア未
						progressTextLabel.Text = "未達成";
						var progress = 0;
						// Progress shows as progress/goal, e.g. 3/10, only when the manager
						// reports progress and a goal parameter exists; otherwise the not-achieved
						// text remains.
						if(LabyrinthMissionManager.GetLabyrinthMissionProgress(mission, out progress))
						{
							var goal = mission.GetParameterString("goal", string.Empty);
							if(goal != string.Empty) {
								progressTextLabel.Text = progress.ToString() +"/"+ goal;
							}
						}
					}
				}
			}
			
			
			//クリアダイアログ
			var clearStampObj = targetMissionObj.transform.Find("ClearStamp").gameObject;
			if(clearStampObj != null) {
				if(mission.cleared) {
					clearStampObj.SetActive(true);
				}else{ //出さない
					clearStampObj.SetActive(false);
				}
			}
			
			
			//塔ダイアログ旗モーション, striteを切り替える
			var beforeOff = targetMissionObj.transform.Find("MissionBase/MissionFlagGroup/Sprite (MissionFlagRed)").gameObject;
			var afterOff = targetMissionObj.transform.Find("MissionBase/MissionFlagGroup/Sprite (MissionFlagBlue)").gameObject;
			
			// Cleared missions show the blue flag, uncleared ones the red flag.
			if(mission.cleared)
			{
				//クリア後趣旨
				if(beforeOff != null) {
					beforeOff.SetActive(false);
				}
				if(afterOff != null) {
					afterOff.SetActive(true);
				}
			} else
			{
				if(beforeOff != null) {
					beforeOff.SetActive(true);
				}
				if(afterOff != null) {
					afterOff.SetActive(false);
				}
			}
			
			//報酬コンテンツ名
			var rewardObj = targetMissionObj.transform.Find("MissionBase/Reward/RewardContainer").gameObject;
			RewardChest chest = null;
			if(rewardObj != null) {
				var rewardContainer = rewardObj.GetComponent<RewardContainer>();
				if(rewardContainer != null) {
					rewardContainer.SetUp(mission.reward, true);
					chest = rewardContainer.GetChest();
					// A cleared mission's chest is opened without animation.
					if(chest != null && mission.cleared) {
						chest.Open(false);
					}
				}
			}
			
			var rewardDammyObj = targetMissionObj.transform.Find("MissionBase/Reward/RewardIconPivot/RewardDammy").gameObject;
			if(rewardDammyObj != null) {
				rewardDammyObj.SetActive(false);
			}
			
			idx++;
		}
		
		//ミッションの表示状態が変わったのでオブジェクトの場所を移動させる
		var framePos = 0.0f;
		// An empty missions array leaves both slots and the dialog hidden at frameOffsetY0; one
		// mission uses frameOffsetY1 and two use frameOffsetY2, giving a grid start of 40 - 50 -
		// 18 = -28.
		if(idx == 0) {
			framePos = frameOffsetY0;
			
			if(missionObj1 != null) {
				missionObj1.SetActive(false);
			}
			if(missionObj2 != null) {
				missionObj2.SetActive(false);
			}
			
			//ダイアログOFF
			missionDialogObj.SetActive(false);
			
		} else if(idx == 1) {
			if(missionObj1 != null) {
				missionObj1.SetActive(true);
			}
			if(missionObj2 != null) {
				missionObj2.SetActive(false);
			}
			
			framePos = frameOffsetY1;
			
			//ダイアログON
			missionDialogObj.SetActive(true);
			
		} else if(idx == 2) {
			if(missionObj1 != null) {
				missionObj1.SetActive(true);
			}
			if(missionObj2 != null) {
				missionObj2.SetActive(true);
			}
			
			framePos = frameOffsetY2;
			
			//ダイアログON
			missionDialogObj.SetActive(true);
		}
		var startY = framePos - contentsGrid.cellHeight * 0.5f - frameBorderWidth * 0.5f;
		
		frame.transform.localPosition = new Vector3(0, framePos, 0);
		contentsGrid.transform.localPosition = new Vector3(0, startY, 0);
	}
	
	public override void Show(bool animated, Action didFinishDelegate = null)
	{
		gameObject.SetActive(true);
		
		navigationUI.SetTitle("サポーター選択");
		navigationUI.ShowTitle(animated);
		
		var botManager = BotManager.GetInstance();
		// On success the fetched bots are copied into a new list, rows are built, then the base
		// show animation runs; when it ends every MonsterCard, inactive ones included, gets
		// ShowStatus(15) and a Lua event is raised. If the second delegate runs instead, an alert
		// is shown and didFinishDelegate runs after OK, so the caller is notified on both paths.
		botManager.UpdateBotListRequest(delegate()
		{
			SetUp(new List<Bot>(botManager.GetBots()), delegate()
			{
				base.Show(animated, delegate(){
					foreach(var card in this.contentsGrid.GetComponentsInChildren<MonsterCard>(true))
					{
						card.ShowStatus(15);
					}
					
					PLLuaManager.GetInstance().RaiseEvent("OnEnterChooseBotView");
					
					if(didFinishDelegate != null)
						didFinishDelegate();
				});
			});
		}, delegate() {
			ABGAlertView.Show(string.Empty, "選択できるサポーターがいません。", "OK" ,delegate(){
				if(AudioManager.GetInstance())
				{
					AudioManager.GetInstance().PlaySE("MenuConfirm",1.0f,1.0f,0.0f,0.0f);
				}
				
				if(didFinishDelegate != null)
					didFinishDelegate();
			});
		});
	}
	
	public override void Hide(bool animated, Action didFinishDelegate = null)
	{
		// Rows are destroyed only after the hide animation finishes and the object is deactivated.
		base.Hide(animated, delegate() {
			gameObject.SetActive(false);
			ClearContents();
			
			if(didFinishDelegate != null)
				didFinishDelegate();
		});
	}
	
	public override void HideToOppositeSide(bool animated, Action didFinishDelegate = null)
	{
		// Unlike Hide, the rows are kept.
		base.HideToOppositeSide(animated, delegate() {
			gameObject.SetActive(false);
			if(didFinishDelegate != null)
				didFinishDelegate();
		});
	}
	
	private void DidPressListItem(FriendListItem sender)
	{
		// Indices outside foundBotList are ignored; a valid index hands that bot to the labyrinth
		// tab group.
		if(sender.Index < 0 || sender.Index > foundBotList.Count-1)
		{
			return;
		}
		
		LobbyUIController.GetInstance().mLabyrinthTabGroup.DidChooseBot(foundBotList[sender.Index]);
	}
}
