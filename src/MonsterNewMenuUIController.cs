/*
 * Builds and lays out the monster management menu. Show activates the menu and requests the gacha
 * list; GetSellPointGacha picks a gacha paid with the monster sell-point inventory, and SetUp then
 * fills the grid buttons and the banner, resizes the background between the two insets and fits
 * the grid rows into it. After SetUp, Show shows the deck, runs the base show, and raises a Lua
 * event. HideToOppositeSide hides this controller, then deactivates it once that hide finishes,
 * and hides the viewer contents.
 */
using UnityEngine;
using System;
using System.Linq;
using LitJson;
using FiveRocksUnity;

public class MonsterNewMenuUIController : GameUIController 
{
	[SerializeField]
	protected GameUINavigationController navigationUI;

	public GameObject mDetailedView;

	[SerializeField]
	private MonsterNewTabUIController monsterTabGroup = null;

	[SerializeField]
	private MonsterViewerUIController viewerUI = null;

	[SerializeField]
	private GameObject menuButtonPrefab = null;

	[SerializeField]
	private string[] menuButtonLabels = null;

	[SerializeField]
	private string[] menuButtonCallbacks = null;

	[SerializeField]
	private float topMargin = 8.0f;

	[SerializeField]
	private float bottomMargin = 8.0f;

	[SerializeField]
	private int horizontalItemCount = 2;

	[SerializeField]
	private int verticalItemCount = 3;

	[SerializeField]
	private UIGrid contentsGrid = null;

	[SerializeField]
	private GameObject topInset = null;

	[SerializeField]
	private GameObject bottomInset = null;

	[SerializeField]
	private GameObject background = null;

	private GachaJSON sellPointGacha = null;

	/// <summary>
	/// スタートイベント
	/// </summary>
	void Start()
	{
		OnEnable();
	}

	/// <summary>
	/// オンイネーブルイベント
	/// </summary>
	void OnEnable()
	{
		// Sent whenever the object becomes active, so each return to the menu requests the
		// placement again.
		FiveRocks.RequestPlacementContent("enter@monster");
	}
	
	/// <summary>
	/// 破棄イベント
	/// </summary>
	void OnDestroy()
	{
	}

	/// <summary>
	/// 更新イベント
	/// </summary>
	void Update()
	{
	}

	public void OpenDetailedView()
	{
		mDetailedView.SetActive(true);
	}

	public void SetUp()
	{
		this.ClearContents();
		// Buttons 1 to 3 are enabled only while the first fusion tutorial is running or after it
		// has ended.
		bool isOpenable = PLLuaManager.GetInstance().GetBoolValue("Flag.onFirstMonsterFusionTutorial", false);
		isOpenable = isOpenable || PLLuaManager.GetInstance().GetBoolValue("Flag.isFirstMonsterFusionTutorialEnded", false);
		MonsterManagementUICommentsJSON monsterManagementUIComment =  ApplicationManager.GetInstance().GetMonsterManagementUIComments();



		for (int j = 0; j < this.menuButtonLabels.Length; j++)
		{

			// toHHInt turns the grid slot j into a column-first label index. With 2 columns and 3
			// rows, j = 0..5 gives 0, 3, 1, 4, 2, 5, so the left column holds labels 0 to 2.
			string buttonName;

			//ボタンの配列を縦列優先で並び変える

			int toHHInt = (((j / horizontalItemCount) + (j % horizontalItemCount) * verticalItemCount));

			// Buttons in the first column are named by index; later columns are named by row and
			// column. For example, j = 3 gives index 4, so the name is "MonsterMenuButton_2_1" (4
			// % 3 + 1 = 2, column 1).
			if(j % horizontalItemCount == 0)
			{
				buttonName = string.Format("MonsterMenuButton_{0}", (toHHInt+1));
			}
			else
			{
				buttonName = string.Format("MonsterMenuButton_{0}_{1}", (((j / horizontalItemCount) + (j % horizontalItemCount) * verticalItemCount) % verticalItemCount + 1), (j % horizontalItemCount));
			}



			MonsterMenuButton monsterMenuButton = null;
			// Only direct children of the grid are searched by name; a slot with no matching child
			// gets no setup.
			foreach(Transform child in this.contentsGrid.transform)
			{
				if(child.gameObject.name == buttonName)
				{
					monsterMenuButton = child.gameObject.GetComponent<MonsterMenuButton>();
					break;
				}
			}

	
			if(monsterMenuButton != null)
			{
				// menuButtonCallbacks is indexed by the same toHHInt as the labels, so it must be
				// at least as long.
				monsterMenuButton.SetTextLabel(this.menuButtonLabels[toHHInt]);
				monsterMenuButton.SetCallback(this.monsterTabGroup.gameObject, this.menuButtonCallbacks[toHHInt], null);
				// submenu comments
				if (toHHInt == 0) {
					// The label index picks the comment text. Indices 1 to 3 are also gated by
					// isOpenable. When the comments JSON is null, every label is empty.
					monsterMenuButton.SetCommentLabel((monsterManagementUIComment != null) ? monsterManagementUIComment.EditDeck : string.Empty);
				} else if (toHHInt == 1) {
					monsterMenuButton.SetIsEnabled(isOpenable);
					monsterMenuButton.SetCommentLabel((monsterManagementUIComment != null) ? monsterManagementUIComment.FuseMonsters : string.Empty);
				} else if (toHHInt == 2) {
					monsterMenuButton.SetIsEnabled(isOpenable);
					monsterMenuButton.SetCommentLabel((monsterManagementUIComment != null) ? monsterManagementUIComment.EvolveMonsters : string.Empty);
				} else if (toHHInt == 3) {
					monsterMenuButton.SetIsEnabled(isOpenable);
					monsterMenuButton.SetCommentLabel((monsterManagementUIComment != null) ? monsterManagementUIComment.SellMonsters : string.Empty);
				} else if (toHHInt == 4) {
					monsterMenuButton.SetCommentLabel((monsterManagementUIComment != null) ? monsterManagementUIComment.Parts : string.Empty);
				} else if (toHHInt == 5) {
					monsterMenuButton.SetCommentLabel((monsterManagementUIComment != null) ? monsterManagementUIComment.Encyclopedia : string.Empty);
				}
				monsterMenuButton.transform.localScale = Vector3.one;
			}



		}

		if(sellPointGacha != null)
		{
			// The predicate accepts any item, so this takes the first banner found, including
			// inactive ones.
			SellPointGachaBanner gachaBanner = Array.Find<SellPointGachaBanner>(this.contentsGrid.GetComponentsInChildren<SellPointGachaBanner>(true), delegate(SellPointGachaBanner item) {
				return true;
			});
			if (gachaBanner != null) {
				gachaBanner.SetUp(sellPointGacha);
				gachaBanner.SetCommentLabel((monsterManagementUIComment != null) ? monsterManagementUIComment.ReCycleGacha : string.Empty);	// comments
			}
		}

		// The row count counts every grid child, the banner included. For example, 7 children with
		// maxPerLine 2 give 4 rows.
		int numberOfRows = Mathf.CeilToInt((float)this.contentsGrid.transform.childCount / (float)this.contentsGrid.maxPerLine);
		
		// The background's height becomes the gap between the insets, and its centre sits half
		// that height below the top inset. For example, with the top inset at 300 and the bottom
		// inset at -200, the height is 500 and the centre is at 50.
		this.background.transform.localScale = new Vector3(this.background.transform.localScale.x, this.topInset.transform.localPosition.y - this.bottomInset.transform.localPosition.y, this.background.transform.localScale.z);
		this.background.transform.localPosition = new Vector3(this.background.transform.localPosition.x, Mathf.RoundToInt(this.topInset.transform.localPosition.y - this.background.transform.localScale.y / 2.0f), this.background.transform.localPosition.z);
		
		float totalHeight = this.background.transform.localScale.y - this.topMargin - this.bottomMargin;
		// With height 500 and margins of 8, the space is 484 and 4 rows give cells of 121. The
		// grid origin is the centre of its first row: 300 - 8 - 242 + 181.5 = 231.5, which rounds
		// to 232.
		this.contentsGrid.cellHeight = Mathf.RoundToInt(totalHeight / numberOfRows);
		this.contentsGrid.transform.localPosition = new Vector3(this.contentsGrid.transform.localPosition.x, Mathf.RoundToInt(this.topInset.transform.localPosition.y - this.topMargin - totalHeight / 2.0f + this.contentsGrid.cellHeight * (numberOfRows - 1) / 2.0f), this.contentsGrid.transform.localPosition.z);
		
		// The grid lays out its children again using the new cell height.
		this.contentsGrid.repositionNow = true;
		

	}

	public void ClearContents()
	{


	}

	public override void Show(bool animated, Action didFinishDelegate = null)
	{
		this.gameObject.SetActive(true);
		this.navigationUI.HideTitle(animated);
		// The menu is set up only after the gacha list response arrives, so sellPointGacha is
		// current when SetUp reads it.
		this.GetSellPointGacha(delegate (GachaJSON gacha) {
			this.sellPointGacha = gacha;
			this.SetUp();
			MonsterDeck deck = this.monsterTabGroup.GetMonsterDeck();
			deck.Show(animated, null);
			deck.EnableCardStatusIndicator(true);
			deck.ShowCardStatus(15, -1);
			base.Show(animated, delegate {
				// The Lua event fires only after the base show has finished.
				PLLuaManager.GetInstance().RaiseEvent("OnEnterMonsterMenu", new object[0]);
				if(didFinishDelegate != null)
				{
					didFinishDelegate();
				}
			});
		}, delegate {
			// If the request fails, the menu stays active but SetUp and the base show never run.
			if(didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		});
	}

	/// <summary>
	/// UI 非表示
	/// </summary>
	/// <param name="animated">アニメーションするか</param>
	/// <param name="didFinishDelegate">アニメーションが終わった通知を投げてくれる。</param>
	public override void Hide(bool animated, Action didFinishDelegate = null)
	{
		base.Hide(animated, didFinishDelegate);
	}

	public override void HideToOppositeSide(bool animated, Action didFinishDelegate = null)
	{
		if (this.monsterTabGroup.GetNextUI().GetType() == typeof(MonsterCardListUIController) ||
			this.monsterTabGroup.GetNextUI().GetType() == typeof(MonsterEncyclopediaUIController)) {

			
			// Deactivation waits for this controller's own hide. The caller's callback goes to the
			// viewer instead, so it reports when the viewer's contents are hidden.
			this.Hide(animated, delegate()
			{
				this.gameObject.SetActive(false);
			});
			viewerUI.HideContents(animated, didFinishDelegate);


		} else {
			
			this.Hide(animated, delegate()
			{
				this.gameObject.SetActive(false);
			});
			viewerUI.HideContents(animated, didFinishDelegate);
		}


	}

	public override bool IsHidden()
	{
		return this.gameObject.activeSelf == false;
	}

	private void GetSellPointGacha(Action<GachaJSON> didSucceedDelegate, Action didFailDelegate)
	{
		// The value stays null when the response has no "gachas" key or no entry matches, and the
		// success callback then receives null.
		GachaJSON gacha = null;

		NetworkRequest request = PLNetworkManager.Instance.GachaListRequest();

		request.Send((response) =>
		             {
			
			JsonData json = JsonMapper.ToObject(response.result);
			if(json.Keys.Contains("gachas"))
			{
				// The subtree is parsed again from its JSON text, and each entry is mapped onto
				// GachaJSON in the same way.
				JsonData gachasData = JsonMapper.ToObject(json["gachas"].ToJson());
				foreach(string key in gachasData.Keys)
				{
					var g = JsonMapper.ToObject<GachaJSON>(gachasData[key].ToJson());
					// The first entry in key order whose currency is the sell-point inventory and
					// that names a menu panel wins.
					if(g.currencyKey == ApplicationManager.GetInstance().GetMonsterSellPointInventoryID() && string.IsNullOrEmpty(g.monstermenu_gachapanel) == false)
					{
						gacha = g;
						break;
					}
				}
			}
			if(didSucceedDelegate != null)
			{
				didSucceedDelegate(gacha);
			}
		}, (response) =>
		             {
			if(didFailDelegate != null)
			{
				didFailDelegate();
			}
		}, null);
	}
}
