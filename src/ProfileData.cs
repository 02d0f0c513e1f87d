/*
 * Defines in-memory records for a player's monsters, materials and teams. MonsterData is built
 * from server JSON, copied from another record, or made locally with a random UID. It derives its
 * stats by looking up its archetype in MonsterManager on each call: a base minimum, plus a
 * growth-scaled share of the min-to-max range, plus an awakening bonus. MaterialData is a lighter
 * record of the same kind. Deck holds an ordered list of monster UIDs in which one slot,
 * friendIndex, is reserved and skipped by its checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MonsterData
{
	public MonsterData()
	{
	}

	public MonsterData(MonsterJSON m)
	{
		this.mUID = m.id;
		this.mID = m.master_id;
		this.mLevel = m.level;
		this.mExperience = m.exp;
		this.mEvolutionPoints = m.evo;
		this.mActiveSkillLevel = m.active_skill_level;
		// A missing created_at becomes DateTime.MinValue; otherwise the server string is converted
		// to local time.
		this.mTimeReceived = ((m.created_at == null) ? DateTime.MinValue : ApplicationManager.GetInstance().GetLocalDateTime(m.created_at));
		this.awakenedCount = m.wakeup_count;
	}

	public MonsterData(string inID)
	{
		// Locally made monsters get a random numeric UID string, level 1, skill level 1 and the
		// current UTC time.
		this.mUID = UnityEngine.Random.Range(-100000000, 1000000000).ToString();
		this.mID = inID;
		this.mLevel = 1;
		this.mExperience = 0;
		this.mEvolutionPoints = 0;
		this.mActiveSkillLevel = 1;
		this.mTimeReceived = DateTime.UtcNow;
	}

	public MonsterData(string inID, int inLevel)
	{
		this.mUID = UnityEngine.Random.Range(-100000000, 1000000000).ToString();
		this.mID = inID;
		this.mLevel = inLevel;
		this.mExperience = 0;
		this.mEvolutionPoints = 0;
		this.mActiveSkillLevel = 1;
		this.mTimeReceived = DateTime.UtcNow;
	}

	/// <summary>
	/// Copies every field, including the UID, so the copy refers to the same monster.
	/// </summary>
	public MonsterData(MonsterData monsterData)
	{
		this.mUID = monsterData.mUID;
		this.mID = monsterData.mID;
		this.mLevel = monsterData.mLevel;
		this.mExperience = monsterData.mExperience;
		this.mEvolutionPoints = monsterData.mEvolutionPoints;
		this.mActiveSkillLevel = monsterData.mActiveSkillLevel;
		this.mTimeReceived = monsterData.mTimeReceived;
		this.awakenedCount = monsterData.awakenedCount;
	}

	/// <summary>
	/// Uses the archetype's own growth table; the ByUsingTable variants let callers pass a
	/// different table.
	/// </summary>
	public int GetAttack(int inputLevel = -1, bool withAwakenedBonus = true)
	{
		return this.GetAttackByUsingTable(MonsterManager.GetInstance().GetMonsterArchetypeFromID(this.mID).mGrowthTable, inputLevel, withAwakenedBonus);
	}

	public int GetAttackByUsingTable(string table, int inputLevel = -1, bool withAwakenedBonus = true)
	{
		// An inputLevel of -1 means the monster's current level is used.
		int num = inputLevel;
		if (num == -1)
		{
			num = this.mLevel;
		}
		MonsterArchetype monsterArchetypeFromID = MonsterManager.GetInstance().GetMonsterArchetypeFromID(this.mID);
		int num2 = monsterArchetypeFromID.mMaxAttack - monsterArchetypeFromID.mMinAttack;
		float multipliedGrowthValueForLevel = MonsterManager.GetMultipliedGrowthValueForLevel(table, num, monsterArchetypeFromID.mMaxLevel, GrowthValue.Attack);
		int num3 = (!withAwakenedBonus) ? 0 : this.GetAwakenendAttackBonus();
		// Example: min 100, max 500 and a growth value of 0.5 give 100 + (int)(400 * 0.5) = 300,
		// before the awakening bonus is added. The cast truncates any fraction.
		return monsterArchetypeFromID.mMinAttack + (int)((float)num2 * multipliedGrowthValueForLevel) + num3;
	}

	public int GetDefence(int inputLevel = -1, bool withAwakenedBonus = true)
	{
		return this.GetDefenceByUsingTable(MonsterManager.GetInstance().GetMonsterArchetypeFromID(this.mID).mGrowthTable, inputLevel, withAwakenedBonus);
	}

	public int GetDefenceByUsingTable(string table, int inputLevel = -1, bool withAwakenedBonus = true)
	{
		int num = inputLevel;
		if (num == -1)
		{
			num = this.mLevel;
		}
		MonsterArchetype monsterArchetypeFromID = MonsterManager.GetInstance().GetMonsterArchetypeFromID(this.mID);
		int num2 = monsterArchetypeFromID.mMaxDefence - monsterArchetypeFromID.mMinDefence;
		float multipliedGrowthValueForLevel = MonsterManager.GetMultipliedGrowthValueForLevel(table, num, monsterArchetypeFromID.mMaxLevel, GrowthValue.Defence);
		// Defence adds no awakening bonus, whatever withAwakenedBonus is set to.
		int num3 = 0;
		return monsterArchetypeFromID.mMinDefence + (int)((float)num2 * multipliedGrowthValueForLevel) + num3;
	}

	public int GetHealth(int inputLevel = -1, bool withAwakenedBonus = true)
	{
		return this.GetHealthByUsingTable(MonsterManager.GetInstance().GetMonsterArchetypeFromID(this.mID).mGrowthTable, inputLevel, withAwakenedBonus);
	}

	public int GetHealthByUsingTable(string table, int inputLevel = -1, bool withAwakenedBonus = true)
	{
		int num = inputLevel;
		if (num == -1)
		{
			num = this.mLevel;
		}
		MonsterArchetype monsterArchetypeFromID = MonsterManager.GetInstance().GetMonsterArchetypeFromID(this.mID);
		int num2 = monsterArchetypeFromID.mMaxLife - monsterArchetypeFromID.mMinLife;
		float multipliedGrowthValueForLevel = MonsterManager.GetMultipliedGrowthValueForLevel(table, num, monsterArchetypeFromID.mMaxLevel, GrowthValue.Health);
		int num3 = (!withAwakenedBonus) ? 0 : this.GetAwakenendHealthBonus();
		return monsterArchetypeFromID.mMinLife + (int)((float)num2 * multipliedGrowthValueForLevel) + num3;
	}

	public int GetMaxAttack()
	{
		// Evaluates attack at the archetype's max level, with the awakening bonus included.
		return this.GetAttack(MonsterManager.GetInstance().GetMonsterArchetypeFromID(this.mID).mMaxLevel, true);
	}

	public int GetMaxHealth()
	{
		return this.GetHealth(MonsterManager.GetInstance().GetMonsterArchetypeFromID(this.mID).mMaxLevel, true);
	}

	public int GetAwakenendHealthBonus()
	{
		MonsterArchetype monsterArchetypeFromID = MonsterManager.GetInstance().GetMonsterArchetypeFromID(this.mID);
		// Awakenings beyond maxAwakenedCount add nothing: awakenedHealth 20, awakenedCount 5 and
		// maxAwakenedCount 3 give 60.
		return monsterArchetypeFromID.awakenedHealth * Mathf.Min(this.awakenedCount, monsterArchetypeFromID.maxAwakenedCount);
	}

	public int GetAwakenendAttackBonus()
	{
		MonsterArchetype monsterArchetypeFromID = MonsterManager.GetInstance().GetMonsterArchetypeFromID(this.mID);
		return monsterArchetypeFromID.awakenedAttack * Mathf.Min(this.awakenedCount, monsterArchetypeFromID.maxAwakenedCount);
	}

	public int GetEXPToNextLevel()
	{
		MonsterArchetype monsterArchetypeFromID = MonsterManager.GetInstance().GetMonsterArchetypeFromID(this.mID);
		string mTNLTableID = monsterArchetypeFromID.mTNLTableID;
		// Returns the difference between the EXP table's values for the next level and the current
		// level.
		return MonsterManager.GetInstance().GetExpForLevel(mTNLTableID, this.mLevel + 1) - MonsterManager.GetInstance().GetExpForLevel(mTNLTableID, this.mLevel);
	}

	public int GetSkillBoostRequirement()
	{
		// Starts from the active skill's base_required_point, or from 0 when the skill is not
		// found.
		int num = 0;
		MonsterArchetype monsterArchetypeFromID = MonsterManager.GetInstance().GetMonsterArchetypeFromID(this.mID);
		ActiveSkillJSONContainer activeSkillForID = SkillManager.GetInstance().GetActiveSkillForID(monsterArchetypeFromID.mActiveSkillID);
		if (activeSkillForID != null)
		{
			num = activeSkillForID.base_required_point;
		}
		// Inside the InGameLabyrinth scene, each party monster's SkillCostBonus passive lowers the
		// requirement by its value.
		if (Application.loadedLevelName.Equals("InGameLabyrinth"))
		{
			Player instance = Player.GetInstance();
			int num2 = 0;
			for (int i = 0; i < instance.monsters.Count; i++)
			{
				PassiveSkill passiveSkill = instance.monsters[i].GetComponent<Monster>().mPassiveSkill;
				if (passiveSkill != null && passiveSkill.skillType == PassiveSkillType.SkillCostBonus)
				{
					num2 += ((PSSkillCostBonus)passiveSkill).value;
				}
			}
			num -= num2;
		}
		// The requirement never drops below 1: base 10 with bonuses 4 and 7 gives -1, which is
		// raised to 1.
		if (num <= 0)
		{
			num = 1;
		}
		return num;
	}

	public MonsterJSON ToMonsterJSON()
	{
		// attack, defence and life are computed at the current level with the awakening bonus.
		// created_at uses DateTime.ToString, whose format depends on the current culture.
		return new MonsterJSON
		{
			id = this.mUID,
			master_id = this.mID,
			level = this.mLevel,
			attack = this.GetAttack(-1, true),
			defence = this.GetDefence(-1, true),
			life = this.GetHealth(-1, true),
			exp = this.mExperience,
			evo = this.mEvolutionPoints,
			active_skill_level = this.mActiveSkillLevel,
			created_at = this.mTimeReceived.ToString(),
			wakeup_count = this.awakenedCount
		};
	}

	public string mUID;

	public string mID;

	public int mLevel;

	public int mExperience;

	public int mEvolutionPoints;

	public int mActiveSkillLevel;

	public DateTime mTimeReceived;

	public int awakenedCount;
}

public class MaterialData
{
	public MaterialData()
	{
		// Local materials get a random UID and start with a null mID.
		this.mUID = UnityEngine.Random.Range(-1000000000, 1000000000).ToString();
		this.mID = null;
		this.mTimeReceived = DateTime.UtcNow;
	}

	public MaterialData(MaterialJSON m)
	{
		this.mUID = m.id;
		this.mID = m.master_id;
		// A missing created_at becomes the current local time.
		this.mTimeReceived = ((m.created_at == null) ? DateTime.Now : ApplicationManager.GetInstance().GetLocalDateTime(m.created_at));
	}

	public MaterialData(string inID)
	{
		this.mUID = UnityEngine.Random.Range(-1000000000, 1000000000).ToString();
		this.mID = inID;
		this.mTimeReceived = DateTime.UtcNow;
	}

	public string mUID;

	public string mID;

	public DateTime mTimeReceived;
}

public class Deck
{
	public Deck()
	{
		this.number = 0;
		this.leaderMonster = null;
		this.monsterIDs = null;
		this.friendIndex = 0;
	}

	/// <summary>
	/// friendIndex defaults to 4; that slot is skipped by IsFull and TotalCost.
	/// </summary>
	public Deck(int number, string leaderMonster, List<string> monsterIDs, int frinedIndex = 4)
	{
		this.number = number;
		this.leaderMonster = leaderMonster;
		this.monsterIDs = monsterIDs;
		this.friendIndex = frinedIndex;
	}

	public bool IsFull()
	{
		// Every slot except friendIndex must hold a non-empty UID; an empty list counts as full.
		for (int i = 0; i < this.monsterIDs.Count; i++)
		{
			if (i != this.friendIndex && string.IsNullOrEmpty(this.monsterIDs[i]))
			{
				return false;
			}
		}
		return true;
	}

	public int TotalCost()
	{
		int num = 0;
		for (int i = 0; i < this.monsterIDs.Count; i++)
		{
			if (i != this.friendIndex)
			{
				if (!string.IsNullOrEmpty(this.monsterIDs[i]))
				{
					// Each UID is resolved through the current profile and then its archetype, and
					// the archetype's mCost is added to the total; empty slots add 0.
					MonsterData monsterDataForUID = ProfileManager.GetInstance().currentProfile.GetMonsterDataForUID(this.monsterIDs[i]);
					MonsterArchetype monsterArchetypeFromID = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterDataForUID.mID);
					num += monsterArchetypeFromID.mCost;
				}
			}
		}
		return num;
	}

	public int number;

	public string leaderMonster;

	public List<string> monsterIDs;

	public int friendIndex;
}
