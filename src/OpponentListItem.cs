/*
 * Fills one opponent row from a PvpOpponentJSON: name, rank with its rank-table name, average
 * monster level, ranking, win/loss counts, honor icon, reward and the lead monster's card. SetData
 * is called with the row index, which also picks the alternating background, while Update re-runs
 * Layout every frame so the interim icon follows the ranking label. SetMonsterData builds a card
 * under a pivot on first use and reuses it after that; a long press on a card opens monster info,
 * and DidPressButton passes this row to didPressDelegate.
 */
using System;
using UnityEngine;


public class OpponentListItem : GameUITableViewCell
{
	[SerializeField]
	private GameObject monsterCardPrefab;
	[SerializeField]
	private GameObject monsterCardPivot0;
	[SerializeField]
	private GameObject monsterCardPivot1;
	[SerializeField]
	private GameObject monsterCardPivot2;
	[SerializeField]
	private GameObject monsterCardPivot3;
	[SerializeField]
	private UISysFontLabel opponentName;
	[SerializeField]
	private UISysFontLabel opponentRank;
	[SerializeField]
	private UILabel opponentLevel;
	[SerializeField]
	private UISysFontLabel rankingLabel;
	[SerializeField]
	private UISysFontLabel winLoseCountLabel;
	[SerializeField]
	private CommonIcon honorIcon;
	[SerializeField]
	private UISysFontLabel honorLabel;
	[SerializeField]
	private GameObject interimIcon;
	[SerializeField]
	private GameObject background;
	[SerializeField]
	private GameObject backgroundAlternative;

	// 報酬
	[SerializeField] private RewardContainer rewardIcon = null;
	[SerializeField] private UISysFontLabel rewardLabel = null;

	[SerializeField]
	private float interimIconMargin = 8f;

	public System.Action<OpponentListItem> didPressDelegate;
	public int Index { get { return index; } }

	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		Layout();
	}

	private void Layout()
	{
		// Treats localScale.x as a width and puts the icon's centre to the left of the label. For
		// example, label x 100, label scale 40, margin 8 and icon scale 20 give 100 - 40 - 8 - 10
		// = 42.
		float iconX = rankingLabel.transform.localPosition.x - rankingLabel.transform.localScale.x - interimIconMargin - interimIcon.transform.localScale.x / 2;
		// The position is only written when it changed, so the per-frame call usually leaves the
		// transform alone.
		if (iconX != interimIcon.transform.localPosition.x)
		{
			interimIcon.transform.localPosition = new Vector3(iconX, interimIcon.transform.localPosition.y, interimIcon.transform.localPosition.z);
		}
	}

	public void SetData(int idx, PvpOpponentJSON data, bool useInterimRanking = true)
	{
		index = idx;

		opponentName.Text = data.nickname;
		
		opponentRank.Text = data.rank.ToString();
	
		String masterID;
		int monsterLevel;
		int levelCount = 0;
		// Every monster's level goes into the sum, but only the first monster gets a card, placed
		// in pivot 0.
		for (int i = 0; i < data.monsters.Length; i++)
		{
			monsterLevel = data.monsters[i].level;
			levelCount += monsterLevel;
			if (i == 0) // 先頭のみ
			{
				masterID = data.monsters[i].master_id;
				MonsterData monsterData = new MonsterData(masterID, monsterLevel);
				SetMonsterData(monsterData, monsterCardPivot0, MonsterCardDidPressLong, monsterCardPrefab);
			}
		}
		// Levels 10, 20 and 25 sum to 55, and 55 / 3 = 18.33 rounds to 18.
		int averageLevel = Mathf.RoundToInt((float)levelCount / data.monsters.Length);

		opponentLevel.text = averageLevel.ToString();

		// The icon is shown only when interim ranking is requested and npc_id is zero or below.
		if (useInterimRanking && data.npc_id <= 0) 
		{
			interimIcon.SetActive(true);
		} else {
			interimIcon.SetActive(false);
		}

		// pvp が返ってこない可能性 //プレイヤー人数が足りないときにngListに乗っていないと pvp要素に現れないとの事 JP-1080
		int ranking = 0;
		int winCount = 0;
		int loseCount = 0;
		if(data.pvp!=null)
		{
			// Uses rank_tmp for interim ranking and rank otherwise, or 0 when there is no daily
			// ranking.
			ranking = data.pvp.dailyranking != null ? (useInterimRanking ? data.pvp.dailyranking.rank_tmp : data.pvp.dailyranking.rank) : 0;
			// Wins come from status[2] and losses from status[4], and each falls back to 0 when
			// the array is too short.
			winCount = data.pvp.status != null && 3 <= data.pvp.status.Length ? data.pvp.status[2] : 0;
			loseCount = data.pvp.status != null && 5 <= data.pvp.status.Length ? data.pvp.status[4] : 0;

			PvpRankTableJSON rankInfo = PvpManager.GetInstance().GetRankTable(data.pvp.rank);
			if (rankInfo != null)
			{
				// The rank is padded to four digits, so rank 7 gives "PR0007.png".
				honorIcon.SetIcon(string.Format("PR{0:D4}", data.pvp.rank) + ".png", 0, "{0:#,0}");
				// Appends to the text set from data.rank above.
				opponentRank.Text += " / " + rankInfo.name;
			}
		}
		

		// A ranking of 0 or below shows "-".
		rankingLabel.Text = ranking >= 1 ? ranking.ToString() : "-";
		
		// With no status array the label is blank rather than showing 0 wins and 0 losses.
		winLoseCountLabel.Text = data.pvp != null && data.pvp.status != null ? string.Format("{0}勝{1}敗", winCount, loseCount) : string.Empty;

		// Even rows show the main background and odd rows show the optional alternative.
		background.SetActive(index % 2 == 0);
		if (backgroundAlternative != null)
		{
			backgroundAlternative.SetActive(index % 2 == 1);
		}
		
		// When the reward or either widget is missing, the reward icon and label are left as they
		// were.
		if (data.reward != null && rewardIcon != null && rewardLabel != null){
			rewardIcon.SetUp(data.reward, true, false); // RewardContainer使用の場合
			rewardLabel.Text = Content.GetContentName(data.reward, null, "、");
		}
	}

	public static void SetMonsterData(MonsterData monsterData, GameObject monsterCardPivot, System.Action<MonsterCard> pressLongDelegate, GameObject prefab)
	{
		MonsterCard monsterCard = monsterCardPivot.GetComponentInChildren<MonsterCard>();
		if (monsterCard == null)
		{
			GameObject monsterCardInstance = Instantiate(prefab) as GameObject;
			monsterCardInstance.transform.parent = monsterCardPivot.transform;
			monsterCardInstance.transform.localScale = Vector3.one;
			monsterCardInstance.transform.localPosition = Vector3.zero;
			UIPanel panel = monsterCardInstance.GetComponent<UIPanel>();
			if (panel != null)
			{
				Destroy(panel);
			}
			monsterCard = monsterCardInstance.GetComponent<MonsterCard>();
			// The highlight and the long-press handler are set only when the card is created here,
			// and a reused card keeps its earlier handler.
			if (pressLongDelegate != null)
			{
				monsterCard.SetHighlightable();
				monsterCard.didPressLongDelegate = pressLongDelegate;
			}
		}
		if (monsterCard != null)
		{
			monsterCard.SetMonsterData(monsterData);
		}
	}

	public static void MonsterCardDidPressLong(MonsterCard sender)
	{
		if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

		LobbyUIController.GetInstance().ShowMonsterCardInfo(sender, false, false, false, false, false);
	}

	private void DidPressButton()
	{
		if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

		if (didPressDelegate != null)
		{
			didPressDelegate(this);
		}
	}
}
