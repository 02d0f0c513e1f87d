/*
 * Holds the monster and material archetype tables, plus static helpers built around them.
 * PopulateMonsterTable and PopulateMaterialTable fill the two dictionaries from JSON containers.
 * The lookups, sort comparisons, fusion methods and experience helpers all read those
 * dictionaries. The static comparisons reach them through the shared instance field, so
 * GetInstance must have run before any list is sorted with them. Other helpers convert between
 * enums, strings and display labels, compute element damage ratios and per-level growth ratios,
 * and pick thumbnail atlases. Per-monster "new" flags are loaded lazily from PlayerPrefs as JSON
 * and written back when an update changes one.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using LitJson;
using UnityEngine;


/// <summary>
/// A single shared object is created lazily by GetInstance and kept in the static instance field.
/// </summary>
public class MonsterManager {
	/// <summary>
	/// Keyed by each archetype's mID and replaced wholesale by PopulateMonsterTable.
	/// </summary>
	public Dictionary<string, MonsterArchetype> mMonsterArchetypes = new Dictionary<string, MonsterArchetype>();
	
	/// <summary>
	/// Keyed by each material's mID and replaced wholesale by PopulateMaterialTable.
	/// </summary>
	private Dictionary<string, MaterialArchetype> mMaterialArchetypes = new Dictionary<string, MaterialArchetype>();

	List<List<int>> mExpTables = new List<List<int>>();

	/// <summary>
	/// Stays null until the first flag read or update, which loads it from PlayerPrefs.
	/// </summary>
	Dictionary<string, bool> mNewMonsterFlags;


	/// <summary>
	/// The static comparison methods read this field directly, so they hit a null reference if
	/// GetInstance has not been called yet.
	/// </summary>
	private static MonsterManager instance = null;
	
	#region Sort Order
	
	/// <summary>
	/// Returns the display label for a monster sort order; any order without a case gives an empty
	/// string.
	/// </summary>
	public static string StringFromMonsterSortOrder(MonsterSortOrder order)
	{
		switch(order)
		{
		case MonsterSortOrder.Element:
			return "属性";
		case MonsterSortOrder.Rarity:
			return "レア度";
		case MonsterSortOrder.Level:
			return "レベル";
		case MonsterSortOrder.Health:
			return "HP";
		case MonsterSortOrder.Attack:
			return "攻撃力";
		case MonsterSortOrder.Cost:
			return "コスト";
		case MonsterSortOrder.ReceivedDate:
			return "入手日";
		case MonsterSortOrder.Race:
			return "種族";
		case MonsterSortOrder.Number:
			return "ナンバー";
		}
		
		return "";
	}
	
	/// <summary>
	/// Maps a sort order to a comparison delegate for List.Sort, and an order with no case falls
	/// back to ID then received date. Rarity, level, health, attack and cost put higher values
	/// first. Element, race, number and received date sort ascending.
	/// </summary>
	public static Comparison<MonsterData> ComparisonMethodFromMonsterSortOrder(MonsterSortOrder order)
	{
		switch(order)
		{
		case MonsterSortOrder.Element:
			return MonsterManager.CompareMonsterDataByElement;
		case MonsterSortOrder.Rarity:
			return MonsterManager.CompareMonsterDataByRarity;
		case MonsterSortOrder.Level:
			return MonsterManager.CompareMonsterDataByLevel;
		case MonsterSortOrder.Health:
			return MonsterManager.CompareMonsterDataByHealth;
		case MonsterSortOrder.Attack:
			return MonsterManager.CompareMonsterDataByAttack;
		case MonsterSortOrder.Cost:
			return MonsterManager.CompareMonsterDataByCost;
		case MonsterSortOrder.ReceivedDate:
			return MonsterManager.CompareMonsterDataByReceivedDate;
		case MonsterSortOrder.Race:
			return MonsterManager.CompareMonsterDataByRace;
		case MonsterSortOrder.Number:
			return MonsterManager.CompareMonsterDataByNumber;
		}
		
		return MonsterManager.CompareMonsterDataByIDAndReceivedDate;
	}
	
	public static int CompareMonsterDataByID(MonsterData data1, MonsterData data2)
	{
		// String.Compare without options is culture-sensitive, so ID order follows the current
		// culture's rules rather than raw character codes.
		return String.Compare(data1.mID, data2.mID);
	}
	
	/// <summary>
	/// Shared tie-breaker for the monster comparisons: when IDs are equal, the monster received
	/// earlier comes first.
	/// </summary>
	public static int CompareMonsterDataByIDAndReceivedDate(MonsterData data1, MonsterData data2)
	{
		int ID_comp = CompareMonsterDataByID(data1, data2);
		
		if(ID_comp != 0)
		{
			return ID_comp;
		}
		
		return DateTime.Compare(data1.mTimeReceived, data2.mTimeReceived);
	}
	
	public static int CompareMonsterDataByElement(MonsterData data1, MonsterData data2)
	{
		// An ID missing from the table yields a fresh default archetype, so such monsters compare
		// by that default's element.
		MonsterArchetype archetype1 = instance.GetMonsterArchetypeFromID(data1.mID);
		MonsterArchetype archetype2 = instance.GetMonsterArchetypeFromID(data2.mID);
		
		// Ascending, so lower element enum values come first.
		if(archetype1.mElement < archetype2.mElement)
		{
			return -1;
		}
		else if(archetype1.mElement > archetype2.mElement)
		{
			return 1;
		}
		
		return CompareMonsterDataByIDAndReceivedDate(data1, data2);
	}
	
	public static int CompareMonsterDataByRarity(MonsterData data1, MonsterData data2)
	{
		MonsterArchetype archetype1 = instance.GetMonsterArchetypeFromID(data1.mID);
		MonsterArchetype archetype2 = instance.GetMonsterArchetypeFromID(data2.mID);
		
		// The signs are reversed relative to the element sort, so higher rarity comes first.
		if(archetype1.mRarity > archetype2.mRarity)
		{
			return -1;
		}
		else if(archetype1.mRarity < archetype2.mRarity)
		{
			return 1;
		}
		
		return CompareMonsterDataByIDAndReceivedDate(data1, data2);
	}
	
	public static int CompareMonsterDataByLevel(MonsterData data1, MonsterData data2)
	{
		if(data1.mLevel > data2.mLevel)
		{
			return -1;
		}
		else if(data1.mLevel < data2.mLevel)
		{
			return 1;
		}
		
		return CompareMonsterDataByIDAndReceivedDate(data1, data2);
	}
	
	public static int CompareMonsterDataByHealth(MonsterData data1, MonsterData data2)
	{
		// Health is taken from GetHealth on each monster, not from its archetype.
		int monsterHealth1 = data1.GetHealth();
		int monsterHealth2 = data2.GetHealth();
		
		if(monsterHealth1 > monsterHealth2)
		{
			return -1;
		}
		else if(monsterHealth1 < monsterHealth2)
		{
			return 1;
		}
		
		return CompareMonsterDataByIDAndReceivedDate(data1, data2);
	}
	
	public static int CompareMonsterDataByAttack(MonsterData data1, MonsterData data2)
	{
		int monsterAttack1 = data1.GetAttack();
		int monsterAttack2 = data2.GetAttack();
		
		if(monsterAttack1 > monsterAttack2)
		{
			return -1;
		}
		else if(monsterAttack1 < monsterAttack2)
		{
			return 1;
		}
		
		return CompareMonsterDataByIDAndReceivedDate(data1, data2);
	}
	
	public static int CompareMonsterDataByCost(MonsterData data1, MonsterData data2)
	{
		MonsterArchetype archetype1 = instance.GetMonsterArchetypeFromID(data1.mID);
		MonsterArchetype archetype2 = instance.GetMonsterArchetypeFromID(data2.mID);
		
		if(archetype1.mCost > archetype2.mCost )
		{
			return -1;
		}
		else if(archetype1.mCost < archetype2.mCost )
		{
			return 1;
		}
		
		return CompareMonsterDataByIDAndReceivedDate(data1, data2);
	}
	
	public static int CompareMonsterDataByReceivedDate(MonsterData data1, MonsterData data2)
	{
		// Oldest first. Monsters received at the same instant fall back to ID order, which
		// reverses the key order of the shared tie-breaker.
		int result = DateTime.Compare(data1.mTimeReceived, data2.mTimeReceived);
		if(result != 0)
		{
			return result;
		}
		
		return CompareMonsterDataByID(data1, data2);
	}
	
	public static int CompareMonsterDataByRace(MonsterData data1, MonsterData data2)
	{
		MonsterArchetype archetype1 = instance.GetMonsterArchetypeFromID(data1.mID);
		MonsterArchetype archetype2 = instance.GetMonsterArchetypeFromID(data2.mID);
		
		if(archetype1.mRace < archetype2.mRace)
		{
			return -1;
		}
		else if(archetype1.mRace > archetype2.mRace)
		{
			return 1;
		}
		
		return CompareMonsterDataByIDAndReceivedDate(data1, data2);
	}
	
	public static int CompareMonsterDataByNumber(MonsterData data1, MonsterData data2)
	{
		MonsterArchetype archetype1 = instance.GetMonsterArchetypeFromID(data1.mID);
		MonsterArchetype archetype2 = instance.GetMonsterArchetypeFromID(data2.mID);
		
		// Ascending by archetype number, with the usual ID and date tie-break.
		if(archetype1.number < archetype2.number)
		{
			return -1;
		}
		else if(archetype1.number > archetype2.number)
		{
			return 1;
		}
		
		return CompareMonsterDataByIDAndReceivedDate(data1, data2);
	}
	
	// Material
	
	public static string StringFromMaterialSortOrder(MaterialSortOrder order)
	{
		// Returns the display label for a material sort order; unlisted orders give an empty
		// string.
		switch(order)
		{
		case MaterialSortOrder.Element:
			return "属性";
		case MaterialSortOrder.Rarity:
			return "レア度";
		case MaterialSortOrder.Evo:
			return "進化";
		case MaterialSortOrder.ReceivedDate:
			return "入手日";
		}
		
		return "";
	}
	
	/// <summary>
	/// Any order without a case falls back to comparing ID, then received date.
	/// </summary>
	public static Comparison<MaterialData> ComparisonMethodFromMaterialSortOrder(MaterialSortOrder order)
	{
		switch(order)
		{
		case MaterialSortOrder.Element:
			return MonsterManager.CompareMaterialDataByElement;
		case MaterialSortOrder.Rarity:
			return MonsterManager.CompareMaterialDataByRarity;
		case MaterialSortOrder.Evo:
			return MonsterManager.CompareMaterialDataByEvo;
		case MaterialSortOrder.ReceivedDate:
			return MonsterManager.CompareMaterialDataByReceivedDate;
		}
		
		return MonsterManager.CompareMaterialDataByIDAndReceivedDate;
	}
	
	public static int CompareMaterialDataByID(MaterialData data1, MaterialData data2)
	{
		return String.Compare(data1.mID, data2.mID);
	}
	
	public static int CompareMaterialDataByIDAndReceivedDate(MaterialData data1, MaterialData data2)
	{
		int ID_comp = CompareMaterialDataByID(data1, data2);
		
		if(ID_comp != 0)
		{
			return ID_comp;
		}
		
		return DateTime.Compare(data1.mTimeReceived, data2.mTimeReceived);
	}
	
	public static int CompareMaterialDataByElement(MaterialData data1, MaterialData data2)
	{
		MaterialArchetype archetype1 = instance.GetMaterialArchetypeFromID(data1.mID);
		MaterialArchetype archetype2 = instance.GetMaterialArchetypeFromID(data2.mID);
		
		// Race weighs five times as much as element, so for element values 0 to 4 materials group
		// by race first and by element within a race. For example, element 2 with race 1 gives 7,
		// and element 4 with race 0 gives 4, so the second material sorts first.
		int archetype1Index = (int)archetype1.mElement + ((int)archetype1.mRace) * 5;
		int archetype2Index = (int)archetype2.mElement + ((int)archetype2.mRace) * 5;
		
		if(archetype1Index < archetype2Index)
		{
			return -1;
		}
		else if(archetype1Index > archetype2Index)
		{
			return 1;
		}
		
		return CompareMaterialDataByIDAndReceivedDate(data1, data2);
	}
	
	public static int CompareMaterialDataByRarity(MaterialData data1, MaterialData data2)
	{
		MaterialArchetype archetype1 = instance.GetMaterialArchetypeFromID(data1.mID);
		MaterialArchetype archetype2 = instance.GetMaterialArchetypeFromID(data2.mID);
		
		// Higher rarity first.
		if(archetype1.mRarity > archetype2.mRarity)
		{
			return -1;
		}
		else if(archetype1.mRarity < archetype2.mRarity)
		{
			return 1;
		}
		
		return CompareMaterialDataByIDAndReceivedDate(data1, data2);
	}
	
	public static int CompareMaterialDataByEvo(MaterialData data1, MaterialData data2)
	{
		MaterialArchetype archetype1 = instance.GetMaterialArchetypeFromID(data1.mID);
		MaterialArchetype archetype2 = instance.GetMaterialArchetypeFromID(data2.mID);
		
		// Materials worth more evolution points sort first.
		if(archetype1.mEvolutionPoints > archetype2.mEvolutionPoints )
		{
			return -1;
		}
		else if(archetype1.mEvolutionPoints < archetype2.mEvolutionPoints )
		{
			return 1;
		}
		
		return CompareMaterialDataByIDAndReceivedDate(data1, data2);
	}
	
	public static int CompareMaterialDataByReceivedDate(MaterialData data1, MaterialData data2)
	{
		// Oldest material first, with ID order breaking ties.
		int result = DateTime.Compare(data1.mTimeReceived, data2.mTimeReceived);
		if(result != 0)
		{
			return result;
		}
		
		return CompareMaterialDataByID(data1, data2);
	}
	
	#endregion
	
	
	/// <summary>
	/// Creates the shared instance on the first call and returns that same object on every later
	/// call.
	/// </summary>
	public static MonsterManager GetInstance()
	{
		if (instance == null)
		{
			instance = new MonsterManager();
		}
		
		return instance;
	}
	
	/// <summary>
	/// Clears the static reference only when this object is the shared one, so tearing down any
	/// other object leaves it in place.
	/// </summary>
	protected virtual void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
	
	/// <summary>
	/// Encodes a three-way cycle (Fire beats Green, Green beats Water, Water beats Fire) plus Light
	/// and Dark each beating the other. Every other pair, including any pair involving None,
	/// returns false.
	/// </summary>
	public static bool ElementStrongAgainst(Element inElementStrong, Element inElementAgainst)
	{
		if (inElementStrong == Element.Fire && inElementAgainst == Element.Green)
		{
			return true;
		}
		else if (inElementStrong == Element.Water && inElementAgainst == Element.Fire)
		{
			return true;
		}
		else if (inElementStrong == Element.Green && inElementAgainst == Element.Water)
		{
			return true;
		}
		else if (inElementStrong == Element.Light && inElementAgainst == Element.Dark)
		{
			return true;
		}
		else if (inElementStrong == Element.Dark && inElementAgainst == Element.Light)
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// The target's element is the first parameter and the attacker's is the second; swapping them
	/// changes the result.
	/// </summary>
	public static float GetAttackElementBonusRatio(Element targetElement, Element inElement)
	{
		float attackElementRatio = 1.0f;
		
		// attacking element is dark or light
		if (inElement == Element.Dark || inElement == Element.Light)
		{
			// A Light or Dark attacker gets 1.5 against its opposite, 1.0 against its own element
			// and 0.9 against everything else. For example, Dark attacking Fire gives 0.9.
			if( ElementStrongAgainst(inElement, targetElement) )
			{
				attackElementRatio = 1.5f;
			}
			else if(inElement == targetElement)
			{
				attackElementRatio = 1.0f;
			}
			else
			{
				attackElementRatio = 0.9f;
			}
		}
		// normal
		else
		{
			// Other attackers get 1.5 when strong and 0.5 when the target is strong against them;
			// otherwise the initial 1.0 stands. Fire attacking Water gives 0.5, and Fire attacking
			// Light stays 1.0 because neither is strong against the other.
			if( ElementStrongAgainst(inElement, targetElement) )
			{
				attackElementRatio = 1.5f;
			}
			else if( ElementStrongAgainst(targetElement, inElement) )
			{
				attackElementRatio = 0.5f;
			}
		}
		
		return attackElementRatio;
	}
	
#region atlas
	
	public static UIAtlas GetThumbnailAtlasForMonsterID(string inMonsterID)
	{
		// Stays 0 unless the ID is exactly PL followed by digits; for example, PL123 gives 123.
		int monsterTypeID = 0;

		if( !string.IsNullOrEmpty(inMonsterID) ){
			Match match = Regex.Match(inMonsterID, "^PL(\\d+)$");
			if (match.Success) {
				// A digit run too large for an int makes Int32.Parse throw OverflowException.
				monsterTypeID = Int32.Parse(match.Groups[1].Value);
			}
		}
		
		// search atlas based on monster type id
		UIAtlas assetBundleAtlas = AtlasManager.FindAtlas("t", (monsterTypeID));
		
		// When no atlas exists for the type id, a fixed default atlas is returned instead.
		if(null != assetBundleAtlas)
		{
			return assetBundleAtlas;
		}

		// default
		return AtlasManager.GetAtlas("t1-454");
	}
	
	public static UIAtlas GetThumbnailAtlasForMaterialID(string materialID)
	{
		int materialTypeID = 0;

		if( !string.IsNullOrEmpty(materialID) ){
			// Same parsing as the monster version, but with the MT prefix; any other shape leaves
			// the id at 0.
			Match match = Regex.Match(materialID, "^MT(\\d+)$");
			if (match.Success) {
				materialTypeID = Int32.Parse(match.Groups[1].Value);
			}
		}

		// search atlas based on material type id
		UIAtlas assetBundleAtlas = AtlasManager.FindAtlas("mt", (materialTypeID));
		
		if(null != assetBundleAtlas)
		{
			return assetBundleAtlas;
		}
		
		// default
		return AtlasManager.GetAtlas("Materials");
	}
#endregion


#region stats from values

	/// <summary>
	/// Turns a level into a growth multiplier: normalizedLevel = (level - 1) / (max - 1) is shaped
	/// by the named curve. For level 50 of 99, normalizedLevel is 0.5, giving 0.5 for Linear, 0.25
	/// for Square, about 0.707 for Sin and about 0.351 for Tan.
	/// </summary>
	public static float GetMultipliedGrowthValueForLevel(string inGrowthTable, int inLevel, int inLevelMax, GrowthValue targetValue = GrowthValue.None)
	{
		// This is float division, so with inLevelMax of 1 and level 1 the result is NaN rather
		// than an exception.
		float normalizedLevel = ((float)(inLevel - 1)) / ((float)(inLevelMax - 1));
		
		float multiplyRatio = 0.0f;
		
		switch (inGrowthTable)
		{
		case "Linear":
			multiplyRatio = normalizedLevel;
			break;
			
		case "Square":
			multiplyRatio = normalizedLevel * normalizedLevel;
			break;
			
		case "Sin":
			multiplyRatio = Mathf.Sin(normalizedLevel * (Mathf.Deg2Rad * 90.0f)); // 0 - 1.0
			break;

		case "Tan":
			multiplyRatio = Mathf.Tan(normalizedLevel); // The growth ratio is 1.5574 when the normalizedLevel is 1.0
			multiplyRatio /= 1.5574f;
			break;

		case "Normal":
			// The level is scaled to 0–100 before it is handed to NORMDIST.
			multiplyRatio = MathExtensions.NORMDIST(100 * normalizedLevel, 50.0f, 20.0f, true);
			break;
		
		case "Log":
			// At normalizedLevel 0 the log's argument is 6, so it stays defined for every level
			// from 1 upward.
			multiplyRatio = Mathf.Log(100 * normalizedLevel + 6.0f, 1.277f) - 0.62394845f;
			break;

		case "RevLog":
			// Guards level 1 and below, where the logarithm of zero or a negative number would
			// otherwise be taken.
			if(normalizedLevel <= 0)
			{
				multiplyRatio = 0;
			}
			else
			{
				// Mathf.Log with base e is the natural log. At normalizedLevel 1 this is ln 0.93 ≈
				// -0.0726, whose reciprocal has magnitude about 13.78, giving about 0.434.
				multiplyRatio = Mathf.Abs(1 / Mathf.Log(0.93f * normalizedLevel, Mathf.Exp(1))) / 31.7289f;
			}
			break;
			
		default:
			// Any other non-empty name is treated as a custom growth table id, but only when
			// targetValue names a stat. With GrowthValue.None, or with a null or empty name (a
			// null string also lands here), the ratio stays 0.
			if(targetValue == GrowthValue.Attack && !string.IsNullOrEmpty(inGrowthTable))
			{
				multiplyRatio = GetMultipliedAttackValueForLevelByUsingCustomTable(inGrowthTable, inLevel, inLevelMax);
			}
			else if(targetValue == GrowthValue.Defence && !string.IsNullOrEmpty(inGrowthTable))
			{
				multiplyRatio = GetMultipliedDefenceValueForLevelByUsingCustomTable(inGrowthTable, inLevel, inLevelMax);
			}
			else if(targetValue == GrowthValue.Health && !string.IsNullOrEmpty(inGrowthTable))
			{
				multiplyRatio = GetMultipliedHealthValueForLevelByUsingCustomTable(inGrowthTable, inLevel, inLevelMax);
			}
			break;
		}
		
		return multiplyRatio;
	}
	
	public static float GetMultipliedAttackValueForLevelByUsingCustomTable(string inGrowthTable, int inLevel, int inLevelMax)
	{
		// At the maximum level this returns 1 without reading the table.
		if(inLevel == inLevelMax)
		{
			return 1.0f;
		}

		GrowthTableParam growth = GrowthTableManager.GetInstance().GetGrowthTableWithLevel(inGrowthTable, inLevel);
		GrowthTableParam growthMax = GrowthTableManager.GetInstance().GetGrowthTableWithLevel(inGrowthTable, inLevelMax);
		
		// The fraction of the max-level attack ratio reached at this level; for example, 30 of 120
		// gives 0.25.
		return (float)(growth.attackRatio / growthMax.attackRatio);
	}
	
	public static float GetMultipliedDefenceValueForLevelByUsingCustomTable(string inGrowthTable, int inLevel, int inLevelMax)
	{
		if(inLevel == inLevelMax)
		{
			return 1.0f;
		}

		GrowthTableParam growth = GrowthTableManager.GetInstance().GetGrowthTableWithLevel(inGrowthTable, inLevel);
		GrowthTableParam growthMax = GrowthTableManager.GetInstance().GetGrowthTableWithLevel(inGrowthTable, inLevelMax);

		// A max-level defence ratio of zero or below yields 0 instead of dividing.
		if(growthMax.defenceRatio > 0)
		{
			return (float)(growth.defenceRatio / growthMax.defenceRatio);
		}

		return 0f;
	}

	public static float GetMultipliedHealthValueForLevelByUsingCustomTable(string inGrowthTable, int inLevel, int inLevelMax)
	{
		if(inLevel == inLevelMax)
		{
			return 1.0f;
		}

		GrowthTableParam growth = GrowthTableManager.GetInstance().GetGrowthTableWithLevel(inGrowthTable, inLevel);
		GrowthTableParam growthMax = GrowthTableManager.GetInstance().GetGrowthTableWithLevel(inGrowthTable, inLevelMax);
		
		// The fraction of the max-level life ratio reached at this level.
		return (float)(growth.lifeRatio / growthMax.lifeRatio);
	}
#endregion
	
	public int GetExpForLevel(MonsterData inMonster)
	{
		// Looks up the archetype through the shared instance rather than this object, then reads
		// the archetype's own experience table id.
		MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(inMonster.mID);
		string tableID = archetype.mTNLTableID;
		int level = inMonster.mLevel;
		return GetExpForLevel(tableID, level);
	}

	public int GetExpForNextLevel(MonsterData inMonster)
	{
		MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(inMonster.mID);
		string tableID = archetype.mTNLTableID;
		// One level above the current one; the experience table decides what happens past its last
		// level.
		int level = inMonster.mLevel + 1;
		return GetExpForLevel(tableID, level);
	}

	public int GetExpForLevel(string tableID, int level)
	{
		// Every experience lookup in this class ends here, delegating to ExpTableManager.
		return ExpTableManager.GetInstance().GetExpWithLevel(tableID, level);
	}
	
	/// <summary>
	/// Matches exactly and case-sensitively. Any other text yields Element.None, and a null string
	/// throws on Equals.
	/// </summary>
	public static Element GetElementTypeFromString(string inElementString)
	{
		if(inElementString.Equals("Fire"))
		{
			return Element.Fire;
		}
		else if(inElementString.Equals("Water"))
		{
			return Element.Water;
		}
		else if(inElementString.Equals("Green"))
		{
			return Element.Green;
		}
		else if(inElementString.Equals("Light"))
		{
			return Element.Light;
		}
		else if(inElementString.Equals("Dark"))
		{
			return Element.Dark;
		}
		
		return Element.None; 
	}
	
	/// <summary>
	/// Inverse of GetElementTypeFromString for the five named elements. None and unlisted values
	/// give the text None, which the parser maps back to Element.None.
	/// </summary>
	public static string GetStringFromElementType(Element inElement)
	{
		switch(inElement)
		{
		case Element.Fire:
			return "Fire";
		case Element.Water:
			return "Water";
		case Element.Green:
			return "Green";
		case Element.Light:
			return "Light";
		case Element.Dark:
			return "Dark";
		}
		
		return "None";
	}
	
	public static Color GetColorForElement(Element inElement)
	{
		switch(inElement)
		{
		case Element.Fire:
			return new Color(0.9882353f, 0.08235294f, 0.08235294f); //r(252)g(21)b(21)
		case Element.Water:
			return new Color(0.2509804f, 0.8666667f, 1f); //r(64)g(221)b(255)
		case Element.Green:
			return new Color(0.40392157f, 1f, 0.41960785f); //r(103)g(255)b(107)
		case Element.Light:
			return new Color(1f, 0.95686275f, 0.24705882f); //r(255)g(244)b(63)
		case Element.Dark:
			return new Color(0.7372549f, 0.23137255f, 1f); //r(188)g(59)b(255)
		}
		
		// Elements with no color case, such as None, are drawn white.
		return  UnityEngine.Color.white;
	}
	
	/// <summary>
	/// Exact, case-sensitive match; unknown text gives Race.None, and null throws.
	/// </summary>
	public static Race GetRaceTypeFromString(string inRaceString)
	{
		if(inRaceString.Equals("DemiHuman"))
		{
			return Race.DemiHuman;
		}
		else if(inRaceString.Equals("Beast"))
		{
			return Race.Beast;
		}
		else if(inRaceString.Equals("Elemental"))
		{
			return Race.Elemental;
		}
		else if(inRaceString.Equals("Celestial"))
		{
			return Race.Celestial;
		}
		else if(inRaceString.Equals("Magical"))
		{
			return Race.Magical;
		}
		else if(inRaceString.Equals("Dragon"))
		{
			return Race.Dragon;
		}
		
		return Race.None; 
	}
	
	/// <summary>
	/// Exact, case-sensitive match; unknown text gives MonsterStyle.None, and null throws.
	/// </summary>
	public static MonsterStyle GetMonsterStyleTypeFromString(string inRaceString)
	{
		if(inRaceString.Equals("Attacker"))
		{
			return MonsterStyle.Attacker;
		}
		else if(inRaceString.Equals("Tank"))
		{
			return MonsterStyle.Tank;
		}
		else if(inRaceString.Equals("Healer"))
		{
			return MonsterStyle.Healer;
		}
		else if(inRaceString.Equals("Supporter"))
		{
			return MonsterStyle.Supporter;
		}
		else if(inRaceString.Equals("Balance"))
		{
			return MonsterStyle.Balance;
		}
		
		return MonsterStyle.None; 
	}
	
	/// <summary>
	/// Every value not listed, including None, gets the fallback label.
	/// </summary>
	public static string GetStringFromRaceType(Race race)
	{
		switch(race)
		{
		case Race.DemiHuman:
			return "亜人";
		case Race.Beast:
			return "獣";
		case Race.Elemental:
			return "精霊";
		case Race.Celestial:
			return "神霊";
		case Race.Magical:
			return "魔導生物";
		case Race.Dragon:
			return "ドラゴン";
		default:
			return "不明";
		}
	}
	
	public static Rarity GetRarityTypeFromNumber(int inRarityNumber)
	{
		// Goes through the string form, so only 1 to 7 map to a rarity; 0 or 8, for example, give
		// Rarity.None.
		return GetRarityTypeFromString(inRarityNumber.ToString());
	}
	
	public static Rarity GetRarityTypeFromString(string inRarityString)
	{
		if(inRarityString.Equals("1"))
		{
			return Rarity.Normal;
		}
		else if(inRarityString.Equals("2"))
		{
			return Rarity.NormalPlus;
		}
		else if(inRarityString.Equals("3"))
		{
			return Rarity.Rare;
		}
		else if(inRarityString.Equals("4"))
		{
			return Rarity.RarePlus;
		}
		else if(inRarityString.Equals("5"))
		{
			return Rarity.SuperRare;
		}
		else if(inRarityString.Equals("6"))
		{
			return Rarity.SuperRarePlus;
		}
		else if(inRarityString.Equals("7"))
		{
			return Rarity.Legendary;
		}
		
		return Rarity.None;
	}
	
	/// <summary>
	/// None and unlisted rarities give the text None.
	/// </summary>
	public static string GetStringFromRarityType(Rarity inRarity)
	{
		switch(inRarity)
		{
		case Rarity.Normal:
			return "N";
		case Rarity.NormalPlus:
			return "HN";
		case Rarity.Rare:
			return "R";
		case Rarity.RarePlus:
			return "SR";
		case Rarity.SuperRare:
			return "SSR";
		case Rarity.SuperRarePlus:
			return "UR";
		case Rarity.Legendary:
			return "L";
		}
		
		return "None";
	}
	
	/// <summary>
	/// Unlisted rarities give an empty string, unlike the short form, which gives None.
	/// </summary>
	public static string GetLongStringFromRarityType(Rarity rarity)
	{
		switch(rarity)
		{
		case Rarity.Normal:
            return "ノーマル";
		case Rarity.NormalPlus:
			return "ハイノーマル";
		case Rarity.Rare:
			return "レア";
		case Rarity.RarePlus:
			return "スーパーレア";
		case Rarity.SuperRare:
			return "Sスーパーレア";
		case Rarity.SuperRarePlus:
			return "ウルトラレア";
		case Rarity.Legendary:
			return "レジェンド";
		}
		
		return string.Empty;
	}
	
	public static string GetStringFromMonsterStyle(MonsterStyle style)
	{
		switch(style)
		{
		// None has its own label here, unlike the other string helpers; only unlisted values give
		// an empty string.
		case MonsterStyle.None:
			return "ノーマルタイプ";
		case MonsterStyle.Attacker:
			return "攻撃タイプ";
		case MonsterStyle.Tank:
			return "体力タイプ";
		case MonsterStyle.Healer:
			return "回復タイプ";
		case MonsterStyle.Supporter:
			return "補助タイプ";
		case MonsterStyle.Balance:
			return "バランスタイプ";
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// Only the single capital letters S, M and L match; anything else gives MonsterSize.None.
	/// </summary>
	public static MonsterSize GetMonsterSizeFromString(string inMonsterSizeString)
	{
		if(inMonsterSizeString.Equals("S"))
		{
			return MonsterSize.Small;
		}
		else if(inMonsterSizeString.Equals("M"))
		{
			return MonsterSize.Medium;
		}
		else if(inMonsterSizeString.Equals("L"))
		{
			return MonsterSize.Large;
		}
		
		return MonsterSize.None;
	}

	/// <summary>
	/// Null, empty and unknown IDs all return a new default archetype rather than null, and only
	/// the unknown case is logged. Each such call builds a fresh object, so edits to it are not
	/// stored in the table.
	/// </summary>
	public MonsterArchetype GetMonsterArchetypeFromID(string inMonsterID)
	{
		if (!string.IsNullOrEmpty(inMonsterID))
		{
			if (!mMonsterArchetypes.ContainsKey(inMonsterID))
			{
				Debug.Log("Cannot find MonsterID: " + inMonsterID);
			
				MonsterArchetype defaultArchetype = new MonsterArchetype();
				return defaultArchetype;
			}
			
			return mMonsterArchetypes[inMonsterID];
		}
		return new MonsterArchetype();
	}
	
	public MaterialArchetype GetMaterialArchetypeFromID(string inMaterialID)
	{
		// Returns a fresh default archetype for null, empty or unknown IDs, without logging.
		if(!string.IsNullOrEmpty(inMaterialID) && mMaterialArchetypes.ContainsKey(inMaterialID))
		{
			return mMaterialArchetypes[inMaterialID];
		}
		else
		{
			return new MaterialArchetype();
		}
	}
	
	public MaterialArchetype GetRandomMaterial()
	{		
		// Range with int arguments excludes the upper bound, so the index fits a non-empty table.
		// With no materials the index is 0 and reading the empty list throws.
		int randomIndex = UnityEngine.Random.Range(0, mMaterialArchetypes.Count);
		// Copies the dictionary values on every call so they can be indexed.
		List<MaterialArchetype> archetypes = new List<MaterialArchetype>(mMaterialArchetypes.Values);
		return archetypes[randomIndex];
	}
	
	/// <summary>
	/// Each fed monster adds its archetype's mFusionEXPBase times its own level to the target; for
	/// example, base 100 at level 5 adds 500. The target then levels up against the first
	/// experience table.
	/// </summary>
	public void FuseMonsters(ref MonsterData inTargetMonster, List<MonsterData> inMonsterData)
	{
		for(int i = 0; i < inMonsterData.Count; i++)
		{
			MonsterArchetype fuseArchetype = GetMonsterArchetypeFromID(inMonsterData[i].mID);
			inTargetMonster.mExperience += fuseArchetype.mFusionEXPBase * inMonsterData[i].mLevel;
		}

		// Each pass rereads the entry for the new level, so one fusion can raise several levels.
		// Experience exactly equal to an entry does not level up.
		while(inTargetMonster.mExperience > mExpTables[0][inTargetMonster.mLevel])
		{
			inTargetMonster.mLevel++;
		}
	}
	
	/// <summary>
	/// Sums each material's evolution points into the target. If the total reaches the requirement
	/// and a next form exists, the monster becomes that form at level 1 with points and experience
	/// zeroed. With 100 required, 80 held and a 30-point material, the total of 110 evolves it and
	/// the extra 10 are dropped.
	/// </summary>
	public void FuseMaterials(ref MonsterData inTargetMonster, List<MaterialData> inMaterialData)
	{
		for(int i = 0; i < inMaterialData.Count; i++)
		{
			MaterialArchetype materialArchetype = GetMaterialArchetypeFromID(inMaterialData[i].mID);
			inTargetMonster.mEvolutionPoints += materialArchetype.mEvolutionPoints;
		}

		MonsterArchetype archetype = GetMonsterArchetypeFromID(inTargetMonster.mID);
		
		// This reads Length, so mNextEvolutionID must not be null, and an empty ID blocks
		// evolution however many points are held.
		if (inTargetMonster.mEvolutionPoints >= archetype.mEvolutionPointsRequired && archetype.mNextEvolutionID.Length > 0)
		{
			inTargetMonster.mID = archetype.mNextEvolutionID;
			inTargetMonster.mEvolutionPoints = 0;
			inTargetMonster.mExperience = 0;
			inTargetMonster.mLevel = 1;
		}
	}
	
	public void EvolveMonster(ref MonsterData inTargetMonster, List<MaterialData> inMaterialData)
	{
		
	}

	/// <summary>
	/// Clears first and converts every container before adding any. A failing conversion leaves the
	/// table empty, while a duplicate mID makes Dictionary.Add throw and keeps only the entries
	/// added before it.
	/// </summary>
	public void PopulateMaterialTable(MaterialArchetypeJSONContainer[] inContainers)
	{
		mMaterialArchetypes.Clear();

		MaterialArchetype[] materials = Array.ConvertAll(inContainers,
		                                                 container => new MaterialArchetype(container));
		
		Array.ForEach(materials, archetype => mMaterialArchetypes.Add(archetype.mID, archetype));
	}
	
	/// <summary>
	/// Same replace-then-fill steps as PopulateMaterialTable, with the same outcome on failures and
	/// duplicate IDs.
	/// </summary>
	public void PopulateMonsterTable(MonsterArchetypeJSONContainer[] inContainers)
	{
		mMonsterArchetypes.Clear();
		
		MonsterArchetype[] monsters = Array.ConvertAll(inContainers,
		                                               container => new MonsterArchetype(container));
		
		Array.ForEach(monsters, archetype => mMonsterArchetypes.Add(archetype.mID, archetype));
	}

#region new monster flags
	/// <summary>
	/// An ID never seen counts as new: it is recorded as true in memory but not saved here, so it
	/// stays new until an update call clears it.
	/// </summary>
	public bool GetNewMonsterFlag(string monsterID)
	{
		if(null == mNewMonsterFlags)
		{
			LoadNewMonsterFlags();
		}
		
		if(!mNewMonsterFlags.ContainsKey(monsterID))
		{
			mNewMonsterFlags.Add(monsterID, true);
		}
		
		bool value = mNewMonsterFlags[monsterID];
		
		return value;
	}
	
	/// <summary>
	/// Marks one monster as no longer new. The whole dictionary is written to PlayerPrefs only when
	/// the ID was missing or still true.
	/// </summary>
	public void UpdateNewMonsterFlag(string monsterID)
	{
		if(null == mNewMonsterFlags)
		{
			LoadNewMonsterFlags();
		}
		
		bool changeFlag = false;
		
		if(!mNewMonsterFlags.ContainsKey(monsterID))
		{
			changeFlag = true;
			mNewMonsterFlags.Add(monsterID, false);
		}
		else if(mNewMonsterFlags[monsterID])
		{
			changeFlag = true;
			mNewMonsterFlags[monsterID] = false;
		}
		
		if(changeFlag)
		{
			SaveNewMonsterFlags();
		}
	}
	
	/// <summary>
	/// Batch form that clears every listed ID and saves at most once for the whole array.
	/// </summary>
	public void UpdateNewMonsterFlag(string[] monsterIDs)
	{
		if(null == mNewMonsterFlags)
		{
			LoadNewMonsterFlags();
		}
		
		bool changeFlag = false;
		
		foreach (string monsterID in monsterIDs)
		{
			if(!mNewMonsterFlags.ContainsKey(monsterID))
			{
				changeFlag = true;
				mNewMonsterFlags.Add(monsterID, false);
			}
			else if(mNewMonsterFlags[monsterID])
			{
				changeFlag = true;
				mNewMonsterFlags[monsterID] = false;
			}
		}
		
		if(changeFlag)
		{
			SaveNewMonsterFlags();
		}
	}

	/// <summary>
	/// Reads the JSON object stored under new_monster_flags; with no saved key the flags start
	/// empty.
	/// </summary>
	private void LoadNewMonsterFlags()
	{
		if (PlayerPrefs.HasKey("new_monster_flags"))
		{
			string json = PlayerPrefs.GetString("new_monster_flags");
			mNewMonsterFlags = JsonMapper.ToObject<Dictionary<string, bool>>(json);
		}
		else
		{
			mNewMonsterFlags = new Dictionary<string, bool>();
		}
	}

	private void SaveNewMonsterFlags()
	{
		// Nothing is written when there are no flags.
		if (null == mNewMonsterFlags || mNewMonsterFlags.Count == 0)
		{
			return;
		}
		
		string json = JsonMapper.ToJson(mNewMonsterFlags);
		PlayerPrefs.SetString("new_monster_flags", json);
	}
#endregion

#region API

	/// <summary>
	/// On success, both arrays are parsed from the same response and passed to success; either can
	/// be null when its key is absent. On failure, an error alert offers retry, which resends with
	/// the cache allowed whatever useCache was, or cancel, which invokes cancel only if one was
	/// given.
	/// </summary>
	public void ShowListMonsterLibraryRequest(Action<LibraryMonsterJSONContainer[], LibraryMaterialJSONContainer[]> success, Action cancel, bool useCache = true)
	{
		NetworkRequest request = PLNetworkManager.Instance.ListMonsterLibrary(useCache);
		
		request.Send(
			response =>
			{
				LibraryMonsterJSONContainer[] libraryMonsters = CreateLibraryMonsterArray(response);
				LibraryMaterialJSONContainer[] libraryMaterials = CreateLibraryMaterialArray(response);

				success(libraryMonsters, libraryMaterials);
			},
			response =>
			{
				PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:039",
				                                           response.error, 
				                                           () => RetryShowListMonsterLibraryRequest(success, cancel), 
				                                           () => { if (null != cancel) cancel(); });
			},
			null);
	}
	
	private LibraryMonsterJSONContainer[] CreateLibraryMonsterArray(NetworkResponse response)
	{
		// Parses the whole result, checks for the monsters key, then re-serializes that subtree so
		// LitJson can map it onto the typed array.
		JsonData root = JsonMapper.ToObject(response.result);
		
		if (!root.Keys.Contains("monsters"))
		{
			return null;
		}
		
		LibraryMonsterJSONContainer[] libraryMonsters = JsonMapper.ToObject<LibraryMonsterJSONContainer[]>(root["monsters"].ToJson());
		
		return libraryMonsters;
	}
	private LibraryMaterialJSONContainer[] CreateLibraryMaterialArray(NetworkResponse response)
	{
		// Parses the response again, independently of the monster array, and returns null the same
		// way when materials is missing.
		JsonData root = JsonMapper.ToObject(response.result);

		if (!root.Keys.Contains("materials"))
		{
			return null;
		}
		
		LibraryMaterialJSONContainer[] libraryMaterials = JsonMapper.ToObject<LibraryMaterialJSONContainer[]>(root["materials"].ToJson());

		return libraryMaterials;
	}

	private void RetryShowListMonsterLibraryRequest(Action<LibraryMonsterJSONContainer[], LibraryMaterialJSONContainer[]> success, Action cancel)
	{
		// Always passes true for useCache, so a retry may be served from the cache.
		ShowListMonsterLibraryRequest(success, cancel, true);
	}
#endregion
}
