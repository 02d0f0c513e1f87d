/*
 * Turns a deserialized material record into a runtime definition. The container mirrors the JSON
 * field names. The second class's constructor copies those values across, converting rarity,
 * element and race to enum values through MonsterManager and the special number to a bool.
 */
using System;

/// <summary>
/// 素材アルケタイプJSON要素
/// </summary>
[Serializable]
public class MaterialArchetypeJSONContainer
{
    public string id;
    public string name;
    public string description;
    public int rarity;
    public string element;
    public string race;
    public int evo;
    public int sell_gold_base;
    public int special;
    public int sell_point;
    public int fuse_point;
}

/// <summary>
/// 素材定義
/// </summary>
public class MaterialArchetype
{
    public string mID;
    public string mName;
    public string mDescription;
    public Rarity mRarity;
    public Element mElement;
    public Race mRace;
    public int mEvolutionPoints;
    public int mSellGoldBase;
    public bool isSpecial;
    public int sellPoint;
    public int fusePoint;

    /// <summary>
    /// Leaves every field at its default value, for callers that fill the definition themselves.
    /// </summary>
    public MaterialArchetype() { }

    public MaterialArchetype(MaterialArchetypeJSONContainer inContainer)
    {
        this.mID = inContainer.id;
        this.mName = inContainer.name;
        this.mDescription = inContainer.description;
        this.mRarity = MonsterManager.GetRarityTypeFromNumber(inContainer.rarity);
        this.mElement = MonsterManager.GetElementTypeFromString(inContainer.element);
        this.mRace = MonsterManager.GetRaceTypeFromString(inContainer.race);
        this.mEvolutionPoints = inContainer.evo;
        this.mSellGoldBase = inContainer.sell_gold_base;
        // Any nonzero value counts as special, so 1, 2 or -1 all give true and only 0 gives false.
        this.isSpecial = inContainer.special != 0;
        this.sellPoint = inContainer.sell_point;
        this.fusePoint = inContainer.fuse_point;
    }
}
