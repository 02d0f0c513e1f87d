/*
 * Fills an opponent panel with name, provisional rank, average monster level, first monster card,
 * win/loss record and honor title. The no-argument SetData returns unless PvpDataMngr reports PvP
 * mode, and otherwise takes the opponent selected in the lobby. SetData(Profile) copies a profile
 * into an opponent record. Both end in SetData(PvpOpponentJSON), which does all the label writing.
 * The card object is created on the first call and reused on later ones.
 */
using UnityEngine;
using System;

public class OpponentInfo : MonoBehaviour {

	[SerializeField]
	private GameObject monsterCardPrefab;

	[SerializeField]
	private GameObject monsterCardPivot0;

	[SerializeField]
	private UISysFontLabel opponentName;

	[SerializeField]
	private UISysFontLabel opponentRank;

	[SerializeField]
	private UILabel opponentLevel;

	[SerializeField]
	private UISysFontLabel winLoseCountLabel;

	[SerializeField]
	private UISysFontLabel honorLabel;

	/// <summary>
	/// Shared card instance. SetMonsterData creates it once, so later SetData calls only swap its
	/// data.
	/// </summary>
	GameObject cardObj = null;
	
	void Start () {
	
	}
	
	void Update () {
	
	}

	public void SetData() {
		if (PvpDataMngr.GetInstance().IsPvp() == false)
		{
			return;
		}
		PvpOpponentJSON opp = LobbyUIController.GetInstance().mLabyrinthTabGroup.selectedPvpOpponent;
		
		SetData(opp);
	}

	public void SetData(Profile profile) {

		// Copying the profile into an opponent record lets profiles use the same rendering path;
		// the deck list becomes an array because the renderer indexes monsters.
		PvpOpponentJSON oPlayer = new PvpOpponentJSON();
		oPlayer.user_id = profile.profileID;
		oPlayer.nickname = profile.name;
		oPlayer.bio = profile.bio;
		oPlayer.rank = profile.rank;
		oPlayer.pvp = profile.pvp;
		oPlayer.monsters = profile.pvp.deck.monsters.ToArray();

		SetData(oPlayer);
	}

	public void SetData(PvpOpponentJSON opp) {
		PvpJSON selectedPvpJson = opp.pvp;
		
		opponentName.Text = opp.nickname;
		
		// The rank label is left empty when there is no daily ranking.
		string strRank = selectedPvpJson.dailyranking != null ? string.Format ("暫定{0}位", selectedPvpJson.dailyranking.rank_tmp) : string.Empty;
		opponentRank.Text = strRank;

		int lvTotal = 0;
		int lvCount = 0;
		// Averages only non-null monsters, e.g. levels 10, 15 and an empty slot give 25/2 = 12.5,
		// which Mathf.RoundToInt turns into 12; with no monsters the average is 0.
		for (int i = 0 ; i < opp.monsters.Length ; i++)
		{
			if (opp.monsters[i] != null)
			{
				lvTotal += opp.monsters[i].level;
				lvCount ++;
			}
		}

		int lvAvg = lvCount >= 1 ? Mathf.RoundToInt( (float)lvTotal / (float)lvCount ) : 0;

		opponentLevel.text = lvAvg.ToString();

		// Monster Setting
		
		SetMonsterData (new MonsterData(opp.monsters[0]), monsterCardPivot0, OpponentListItem.MonsterCardDidPressLong, monsterCardPrefab);
		
		// Record

		int win = 0;
		int lose = 0;
		string strHonor = string.Empty;
		
		if ( opp.pvp != null )
		{		
			// Wins come from status[2] and losses from status[4], each only when the array is long
			// enough, otherwise 0.
			win = (opp.pvp.status != null && opp.pvp.status.Length >= 3) ? opp.pvp.status[2] : 0;
			lose = (opp.pvp.status != null && opp.pvp.status.Length >= 5) ? opp.pvp.status[4] : 0;
			
			// The honor label stays empty when the rank has no rank-table entry.
			PvpRankTableJSON rt = PvpManager.GetInstance().GetRankTable(opp.pvp.rank);
			if (rt != null)
			{
				strHonor = rt.name;
			}
		}

		winLoseCountLabel.Text = (opp.pvp.status != null) ? string.Format("{0}勝{1}敗", win, lose) : string.Empty;

		honorLabel.Text = strHonor;
	}

	public void SetMonsterData (MonsterData monsterData, GameObject monsterCardPivot, Action<MonsterCard> pressLongDelegate, GameObject prefab)
	{
		// Created on first use only, parented to the pivot with unit scale and zero local position
		// so it sits exactly on the pivot.
		if(cardObj == null){
			
			cardObj = Instantiate(prefab) as GameObject;
			cardObj.transform.parent = monsterCardPivot.transform;
			cardObj.transform.localScale =Vector3.one;
			cardObj.transform.localPosition = Vector3.zero;
		}
		
		MonsterCard monsterCard = cardObj.GetComponent<MonsterCard>();
		if( monsterCard != null)
		{
			monsterCard.SetMonsterData(monsterData, null);
			// Long press is wired only when a delegate is given, and the card is then made
			// highlightable.
			if (pressLongDelegate != null)
			{
				monsterCard.SetHighlightable();
				monsterCard.didPressLongDelegate = pressLongDelegate;
			}
		}
	}
}
