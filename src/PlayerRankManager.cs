/*
 * Keeps one shared lookup of per-rank player data, keyed by the rank as a string.
 * PopulatePlayerRank must run first. It fills the table, records the highest rank, then builds
 * running totals of monster and material slot gains, with one entry per rank from 1 up to that
 * highest rank. The getters read from these structures and return null or 0 when a rank is absent
 * or out of range.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerRankTableJSON
{
	public int rank;

	public int exp;

	public int stamina_max;

	public int monster_slot;

	public int material_slot;

	public int friend_slot;

	public int team_cost;

	public int team_count;
}

public class PlayerRankManager
{
	public int maxRank { get; set; }

	public int maxMonsterBoxExpansionRank
	{
		get;
		set;
	}

	public int maxMaterialBoxExpansionRank
	{
		get;
		set;
	}

	public static PlayerRankManager GetInstance()
	{
		if (PlayerRankManager.instance == null)
		{
			PlayerRankManager.instance = new PlayerRankManager();
		}
		return PlayerRankManager.instance;
	}

	/// <summary>
	/// Rebuilds the table and lists from scratch. Example: ranks 1 to 3 with monster_slot 0, 5, 5
	/// give the list [0, 5, 10] and set maxMonsterBoxExpansionRank to 3. A rank missing from the
	/// input repeats the previous total, so each list's length stays equal to maxRank.
	/// </summary>
	public void PopulatePlayerRank(PlayerRankTableJSON[] inContainers)
	{
		this.mPlayerRankTable.Clear();
		this.maxRank = 0;
		Array.ForEach<PlayerRankTableJSON>(inContainers, delegate(PlayerRankTableJSON container)
		{
			this.UpdatePlayerRankTable(container);
		});
		this.monsterBoxExpansionList.Clear();
		this.materialBoxExpansionList.Clear();
		int monsterSlotTotal = 0;
		int materialSlotTotal = 0;
		for (int i = 1; i <= this.maxRank; i++)
		{
			if (this.mPlayerRankTable.ContainsKey(i.ToString()))
			{
				if (this.mPlayerRankTable[i.ToString()].monster_slot > 0)
				{
					monsterSlotTotal += this.mPlayerRankTable[i.ToString()].monster_slot;
					this.maxMonsterBoxExpansionRank = this.mPlayerRankTable[i.ToString()].rank;
				}
				if (this.mPlayerRankTable[i.ToString()].material_slot > 0)
				{
					materialSlotTotal += this.mPlayerRankTable[i.ToString()].material_slot;
					this.maxMaterialBoxExpansionRank = this.mPlayerRankTable[i.ToString()].rank;
				}
			}
			this.monsterBoxExpansionList.Add(monsterSlotTotal);
			this.materialBoxExpansionList.Add(materialSlotTotal);
		}
	}

	private void UpdatePlayerRankTable(PlayerRankTableJSON inContainer)
	{
		// Dictionary.Add throws if two containers share a rank.
		this.mPlayerRankTable.Add(inContainer.rank.ToString(), inContainer);
		if (inContainer.rank > this.maxRank)
		{
			this.maxRank = inContainer.rank;
		}
	}

	public PlayerRankTableJSON GetPlayerRankTableWithRank(int rank)
	{
		string key = rank.ToString();
		if (!this.mPlayerRankTable.ContainsKey(key))
		{
			return null;
		}
		return this.mPlayerRankTable[key];
	}

	public int GetPlayerRankTableCount()
	{
		return this.mPlayerRankTable.Count;
	}

	public int GetMonsterBoxExpansionForRank(int rank)
	{
		if (rank < 1 || rank > this.monsterBoxExpansionList.Count)
		{
			return 0;
		}
		// The lists are built starting from rank 1, so rank r sits at index r - 1.
		return this.monsterBoxExpansionList[rank - 1];
	}

	public int GetMaterialBoxExpansionForRank(int rank)
	{
		if (rank < 1 || rank > this.materialBoxExpansionList.Count)
		{
			return 0;
		}
		return this.materialBoxExpansionList[rank - 1];
	}

	private Dictionary<string, PlayerRankTableJSON> mPlayerRankTable = new Dictionary<string, PlayerRankTableJSON>();

	private List<int> monsterBoxExpansionList = new List<int>();

	private List<int> materialBoxExpansionList = new List<int>();

	private static PlayerRankManager instance = null;
}
