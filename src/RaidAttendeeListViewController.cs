/*
 * Shows a raid boss panel and a paged list of attendees ranked by total damage. SetUp clears old
 * rows, rebuilds the boss card and labels, sums the raid histories per user id, sorts the sums in
 * descending order and creates one row per user in the grid. It then calls ShowPageAtIndex(0),
 * which activates only the rows of the current page, and Layout, which sizes the scroll collider
 * to the active rows. Show and Hide stop any running overlay tween, fade the overlay and pass the
 * work to content. Button callbacks play a sound, then either change the page or forward to the
 * lobby's labyrinth tab group.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
/// <summary>
/// スクロールビュー.
/// </summary>
public class RaidAttendeeListViewController : GameUIScrollViewController
{
	[SerializeField]
	private UnityEngine.GameObject		overlay;
	[SerializeField]
	private new GameUIController			content;
	[SerializeField]
	UIGrid				contentsGrid;
	[SerializeField]
	UISysFontLabel attendeeCountLabel;

	[SerializeField]
	private MonsterCard 		monsterCardPrefab;
	[SerializeField]
	private UnityEngine.GameObject		monsterCardPivot;
	[SerializeField]
	private UISysFontLabel bossNameLabel;
	[SerializeField]
	private UISysFontLabel bossLevelLabel;
	[SerializeField]
	private UILabel bossHealthLabel;
	[SerializeField]
	private UnityEngine.GameObject bossHealthBar;
	/// <summary>
	/// X scale of the health bar at full life; SetUp scales it by the remaining life ratio.
	/// </summary>
	[SerializeField]
	private float bossHealthBarWidth;
	[SerializeField]
	private UnityEngine.GameObject tpIndicator;
	[SerializeField]
	private UnityEngine.GameObject tpIndicatorBG;
	[SerializeField]
	private UISysFontLabel useTP1ButtonLabel;
	[SerializeField]
	private UISysFontLabel useTP3ButtonLabel;
	[SerializeField]
	RaidAttendeeListItem listItemPrefab;

	/// <summary>
	/// Rows shown per page; ShowPageAtIndex uses it for both the page count and the row range.
	/// </summary>
	[SerializeField]
	private int countPerPage = 5;
	[SerializeField]
	private GameUIButton prevPageButton;
	[SerializeField]
	private GameUIButton nextPageButton;

	/// <summary>
	/// Rows in rank order; paging decides visibility by index into this list, so it must match the
	/// grid's contents.
	/// </summary>
	List<RaidAttendeeListItem> listItems = new List<RaidAttendeeListItem>();
	int currentPageIndex;
	MonsterCard bossCard;

	/// <summary>
	/// Overlay fade currently running, kept so the next Show or Hide can stop it first.
	/// </summary>
	QUABERENAction showingAnimation;

	#region Unity Methods
	void Start()
	{
	}
	
	void Update()
	{
	}
	#endregion

	#region Overrides
	/// <summary>
	/// Layout
	/// </summary>
	protected override void Layout()
	{ 
		// コンテンツの高さ
		float contentHeight = Mathf.Abs(contentsGrid.cellHeight) * contentsGrid.transform.GetComponentsInChildren<RaidAttendeeListItem>(false).Length;
		// Only active rows are counted, so the height covers just the current page, and it is
		// never less than the clip height. Example: cellHeight 80 and 5 active rows give 400, plus
		// margins 10 and 10 gives 420, but a clip height of 500 yields 500.
		float colliderH     = Mathf.Max(contentHeight + colliderTopMargin + colliderBottomMargin, scrollView.clipRange.w);
		
		// コライダーサイズ調整
		scrollCollider.center = new Vector2(0.0f, 0.0f);
		scrollCollider.size   = new Vector2(scrollCollider.size.x, colliderH);

		// ベースクラスのレイアウトも呼んでおく。
		base.Layout();
	}
	#endregion

	#region Public Methods



	public void ClearContents()
	{
		// Children are collected first and detached before destruction, so the destroy loop does
		// not change the hierarchy that is being enumerated.
		List<GameObject> gameObjects = new List<GameObject>();
		foreach (Transform child in contentsGrid.transform)
		{
			gameObjects.Add(child.gameObject);
		}
		contentsGrid.transform.DetachChildren();

		foreach (GameObject gameObject in gameObjects)
		{
			DestroyImmediate(gameObject);
		}

		// The list is cleared along with the grid so that paging never refers to destroyed rows.
		listItems.Clear();
	}

	/// <summary>
	///  レイドデータをセットアップする
	/// </summary>
	public void SetUp(RaidEvent raidEvent, Raid raid)
	{
		if (gameObject.activeSelf == false)
		{
			gameObject.SetActive(true);
		}

		// コンテンツをクリア
		ClearContents();

		// Reposition
		ResetScroll();

		// The archetype supplies the boss name shown below.
		MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(raid.boss.master_id);

		//マップボードのボスカード
		if (bossCard != null)
		{
			// The previous boss card is destroyed first, so only one card stays under the pivot.
			Destroy(bossCard.gameObject);
		}
		MonsterCard card = Instantiate(monsterCardPrefab) as MonsterCard;
		bossCard = card;
        card.transform.parent = monsterCardPivot.transform;
		// The card is reparented with transform.parent, which keeps its world transform, so the
		// local scale and position are reset to the prefab scale and the pivot origin.
		card.transform.localScale = monsterCardPrefab.transform.localScale;
        card.transform.localPosition = Vector3.zero;
		//カードデータ
		MonsterData cardData = new MonsterData(raid.boss.master_id);
        
        //カードを作成する
        card.SetMonsterData(cardData, null);
		
		//レアリティだけ消す
		card.EnableRarityIcon( false );

		// Both the health label and the bar use the adjusted maximum, not a raw one.
		int adjustedMaxLife = raid.GetAdjustedBossMaxLife();

		//ボスの名前
		bossNameLabel.Text = archetype.mName;

		//ボスのレベル
		bossLevelLabel.Text = string.Format("{0}", raid.boss.level);

		//ボスの体力
		bossHealthLabel.text = string.Format("{0} / {1}", raid.boss.life, adjustedMaxLife);
		
		//体力バー
		Transform t = bossHealthBar.transform;
		// Example: with a width of 200 and 300 of 1200 life left, the ratio 0.25 gives an X scale
		// of 50, rounded to a whole number.
		t.localScale = new Vector3(Mathf.RoundToInt(bossHealthBarWidth * ((float)raid.boss.life / (float)adjustedMaxLife)), bossHealthBar.transform.localScale.y, bossHealthBar.transform.localScale.z);

		// The labels show turn counts from raidEvent; the matching buttons send 1 and 3 to the tab
		// group.
		useTP1ButtonLabel.Text = string.Format("{0}ターンで攻撃！", raidEvent.bp1_turn);
		useTP3ButtonLabel.Text = string.Format("{0}ターンで攻撃！", raidEvent.bp3_turn);

		// Both dictionaries are keyed by user id; repeated entries for one user add up their
		// damage and keep the nickname from that user's first entry.
		Dictionary<string, string> nicknames = new Dictionary<string, string>();
		Dictionary<string, int> damages = new Dictionary<string, int>();
		
		if (raid != null
			&& raid.histories != null)
		{
			foreach (RaidHistory history in raid.histories)
			{
				// Entries without a player or user chain are skipped and count toward no one.
				if (history.player == null
					|| history.player.user == null
					|| history.player.user.user == null)
				{
					continue;
				}
				string userId = history.player.user.user.id;
				if (damages.ContainsKey(userId))
				{
					damages[userId]+=history.damage;
				}
				else
				{
					nicknames.Add(userId, history.player.user.user.nickname); 
					damages.Add(userId, history.damage);
				}
			}
		}

		List<KeyValuePair<string, int>> tmpList = new List<KeyValuePair<string, int>>(damages);
		// The comparator sorts in descending order: for 500 and 300 it returns -200, so 500 comes
		// first.
		tmpList.Sort((item1, item2) => item2.Value - item1.Value);
		
		foreach (var item in tmpList)
		{
			
			string userId = item.Key;
			if (!nicknames.ContainsKey(userId) || !damages.ContainsKey(userId)) continue;
			
			RaidAttendeeListItem listItem = Instantiate(this.listItemPrefab) as RaidAttendeeListItem;
			listItem.transform.parent = this.contentsGrid.transform;
			
			listItem.transform.localScale = listItemPrefab.transform.localScale;
			// The grid reposition later sets the final position; the prefab values only make a
			// starting point.
			listItem.transform.localPosition = listItemPrefab.transform.localPosition;
			
			QUABERENActionDelay action = QUABERENActionDelay.Action( 0 );
			action.Play( delegate () {} );
			
			listItem.SetUp(nicknames[userId], damages[userId]);

			this.listItems.Add(listItem);
		}
		
		// Rows past the first page are hidden here before the layout is done.
		ShowPageAtIndex(0);
		// childCount also includes inactive rows on other pages, so this shows the total number of
		// attendees.
		attendeeCountLabel.Text	= string.Format("{0}", contentsGrid.transform.childCount );

		//アイテムの配置クリップ領域再設定
		contentsGrid.repositionNow = true;
		
		Layout();
		
	}
	
	public override void Show(bool animated, System.Action didFinishDelegate = null)
	{
		if (showingAnimation != null)
		{
			// Stopping the earlier tween keeps a fade still in progress from competing with the
			// new one.
			showingAnimation.Stop();
		}

		gameObject.SetActive(true);

		if (animated)
		{
			float duration = 0.3f;

			// アニメーションでオーバーレイを表示
			showingAnimation = QUABERENActionNGUITweenColorAlpha.ActionTo(overlay, duration, 1.0f).Play();

			// コンテンツとボタン類をアニメーションで表示
			GameUIUtility.SetAlphaRecursively(content.gameObject, 1);
			// The finish delegate goes to content; the overlay tween runs on its own and does not
			// gate it.
			content.Show(true, didFinishDelegate);
		}
		else
		{
			// オーバーレイを表示
			GameUIUtility.SetAlpha(overlay, 1);

			// コンテンツとボタン類を表示
			GameUIUtility.SetAlphaRecursively(content.gameObject, 1);
			content.Show(false, didFinishDelegate);
		}
	}

	public override void Hide(bool animated, System.Action didFinishDelegate = null)
	{
		if (showingAnimation != null)
		{
			showingAnimation.Stop();
		}

		if (animated)
		{
			float duration = 0.3f;

			// アニメーションでオーバーレイを透明にする
			showingAnimation = QUABERENActionNGUITweenColorAlpha.ActionTo(overlay, duration, 0.001f).Play();

			// コンテンツ類をアニメーションで隠して、終了したら非表示にする
			content.Hide(true, () =>
			             {
				// Deactivation waits until content has finished its hide animation, then the
				// caller's delegate runs.
				gameObject.SetActive(false);
				
				// デリゲートが指定してあれば呼び出す。
				if (didFinishDelegate != null)
				{
					didFinishDelegate();
				}
			}
			             );
		}
		else
		{
			// オーバーレイを透明にする
			GameUIUtility.SetAlpha(overlay, 0.001f);
			
			// コンテンツ類を非表示にする。
			content.Hide(false, didFinishDelegate);
			
			// With no animation, the panel is deactivated right after content is hidden.
			gameObject.SetActive(false);
		}
	}
	
	public override bool IsHidden()
	{
		// Hidden state is taken from content, not from this object's active flag.
		return content.IsHidden();
	}

	#endregion

	
	#region コールバック
	
	/// <summary>
	/// 指定ページを表示する
	/// </summary>
	public void ShowPageAtIndex(int index)
	{
		// Example: 12 rows at 5 per page give ceil(2.4) - 1 = 2. An empty list gives -1, so the
		// index is clamped to -1, no row is shown and both navigation buttons are hidden.
		int maxPage = Mathf.CeilToInt((float)listItems.Count / (float)countPerPage) - 1;
		if (index < 0)
		{
			index = 0;
		}
		if (index > maxPage)
		{
			index = maxPage;
		}

        	//表示するページ
        	currentPageIndex = index;

        	for( int i=0; i < listItems.Count; ++i )
        	{
            		// A row is active only when its index falls in [page*count, (page+1)*count);
            		// for page 1 at 5 per page, that is rows 5 to 9.
            		listItems[i].gameObject.SetActive( (i >= (currentPageIndex * countPerPage) && i < ((currentPageIndex+1) * countPerPage)) );
        	}

		//アイテムの配置クリップ領域再設定
		contentsGrid.repositionNow = true;
		
		// スクロールビューの位置再設定
		Layout();
		
		if (prevPageButton != null)
		{
			// The navigation buttons are optional and are shown only when a neighbouring page
			// exists.
			prevPageButton.gameObject.SetActive(index > 0);
		}
		if (nextPageButton != null)
		{
			nextPageButton.gameObject.SetActive(index < maxPage);
		}
	}

	/// <summary>
	/// No bounds check is needed here, because ShowPageAtIndex clamps any index that is out of
	/// range.
	/// </summary>
	private void DidPressPrevPageButton()
	{
		// The sound plays only when an AudioManager instance exists; paging goes ahead either way.
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		//前のページ
		ShowPageAtIndex(currentPageIndex - 1);
	}

	private void DidPressNextPageButton()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		//次のページ
		ShowPageAtIndex(currentPageIndex + 1);
	}

	private void DidPressUseTP1Button()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		LobbyUIController.GetInstance().mLabyrinthTabGroup.DidPressRaidUseTPButton(1);
		return;
	}

	private void DidPressUseTP3Button()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}		
		LobbyUIController.GetInstance().mLabyrinthTabGroup.DidPressRaidUseTPButton(3);
		return;
	}

	private void DidPressCloseButton()
	{
		// Closing is handed to the tab group's OnClickBackButton message; this panel does not hide
		// itself here.
		LobbyUIController.GetInstance().mLabyrinthTabGroup.gameObject.SendMessage("OnClickBackButton");
	}
	
	#endregion
}
