/*
 * Builds a runtime monster definition from its JSON record. MonsterArchetypeJSONContainer holds
 * the raw values under the JSON field names. The MonsterArchetype constructor copies them,
 * converting rarity, element, race, style and size to enum values through MonsterManager and
 * splitting the tile string into width and height with the nested Tile parser. It also gathers the
 * five evolution material IDs into one list and packs each pair of position or scale numbers into
 * a Vector2. Several values change names on the way, so trace a value by its container field name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MonsterArchetypeJSONContainer
{
    public string id;
    public string name;
    public string description;
    public int number;
    public int rarity;
    public string element;
    public string race;
    public string style;
    public string tile;
    public string size;
    public int cost;
    public string active_skill_id;
    public string passive_skill_id;
    public string enemy_skill_id;
    public int min_life;
    public int max_life;
    public int min_attack;
    public int max_attack;
    public int min_defence;
    public int max_defence;
    public int max_level;
    public int max_wakeup_count;
    public int wakeup_life_incr;
    public int wakeup_attach_incr;
    public string growth_table;
    public string exp_tnl_table;
    public int fusion_exp_base;
    public int sell_gold_base;
    public int evo;
    public string evo_material1_id;
    public string evo_material2_id;
    public string evo_material3_id;
    public string evo_material4_id;
    public string evo_material5_id;
    public string evo_monster_id;
    public double body_pos_x;
    public double body_pos_y;
    public double bubble_pos_x;
    public double bubble_pos_y;
    public double bubble_scale_x;
    public double bubble_scale_y;
    public double shadow_pos_x;
    public double shadow_pos_y;
    public double shadow_scale_x;
    public double shadow_scale_y;
    public int sell_point;
    public int fuse_point;
}

/// <summary>
/// モンスター本体定義
/// </summary>
public class MonsterArchetype
{
    /// <summary>
    /// A width and height in tiles, set once in the constructor and read-only afterwards.
    /// </summary>
    public class Tile
    {
        private int mWidth;
        private int mHeight;

        public Tile(int inWidth, int inHeight)
        {
            mWidth = inWidth;
            mHeight = inHeight;
        }

        public int width
        {
            get { return this.mWidth; }
        }

        public int height
        {
            get { return this.mHeight; }
        }

        /// <summary>
        /// Splits on 'x' and reads the first two parts as width and height. "2x3" gives 2 and 3.
        /// "2" has only one part, so both stay 0. "ax3" gives 0 and 3, because a failed TryParse
        /// leaves 0. Parts after the second, as in "1x2x3", are ignored.
        /// </summary>
        public static MonsterArchetype.Tile Parse(string inStr)
        {
            string[] temp = inStr.Split('x');
            int w = 0;
            int h = 0;
            if (temp.Length > 1)
            {
                int.TryParse(temp[0], out w);
            }
            if (temp.Length > 1)
            {
                int.TryParse(temp[1], out h);
            }
            return new MonsterArchetype.Tile(w, h);
        }
    }

    public string mID;
    public int number;
    public Rarity mRarity;
    public Element mElement;
    public Race mRace;
    public MonsterStyle mStyle;
    public int mWidth;
    public int mHeight;
    public MonsterSize mMonsterSize;
    public string mName;
    public string mDescription;
    public int mCost;
    public string mActiveSkillID;
    public string mPassiveSkillID;
    public int mMinLife;
    public int mMaxLife;
    public int mMinAttack;
    public int mMaxAttack;
    public int mMinDefence;
    public int mMaxDefence;
    public int mMaxLevel;
    public int maxAwakenedCount;
    public int awakenedHealth;
    public int awakenedAttack;
    public string mTNLTableID;
    public int mFusionEXPBase;
    public int mSellGoldBase;
    public int mEvolutionPointsRequired;
    public List<string> mAcceptableMaterials;
    public string mNextEvolutionID;
    public string mGrowthTable;
    public Vector2 bodyPos;
    public Vector2 bubblePos;
    public Vector2 bubbleScale;
    public Vector2 shadowPos;
    public Vector2 shadowScale;
    public int sellPoint;
    public int fusePoint;

    /// <summary>
    /// Leaves every field at its default, so mAcceptableMaterials is null until a caller sets it.
    /// </summary>
    public MonsterArchetype()
    {

    }

    public MonsterArchetype(MonsterArchetypeJSONContainer inContainer)
    {
        this.mID = inContainer.id;
        this.number = inContainer.number;
        this.mRarity = MonsterManager.GetRarityTypeFromNumber(inContainer.rarity);
        this.mElement = MonsterManager.GetElementTypeFromString(inContainer.element);
        this.mRace = MonsterManager.GetRaceTypeFromString(inContainer.race);
        this.mStyle = MonsterManager.GetMonsterStyleTypeFromString(inContainer.style);
        // A tile value with no 'x' in it gives a width and height of 0.
        this.mWidth = MonsterArchetype.Tile.Parse(inContainer.tile).width;
        this.mHeight = MonsterArchetype.Tile.Parse(inContainer.tile).height;
        this.mMonsterSize = MonsterManager.GetMonsterSizeFromString(inContainer.size);
        this.mName = inContainer.name;
        this.mDescription = inContainer.description;
        this.mCost = inContainer.cost;
        this.mActiveSkillID = inContainer.active_skill_id;
        this.mPassiveSkillID = inContainer.passive_skill_id;
        this.mMinLife = inContainer.min_life;
        this.mMaxLife = inContainer.max_life;
        this.mMinAttack = inContainer.min_attack;
        this.mMaxAttack = inContainer.max_attack;
        this.mMinDefence = inContainer.min_defence;
        this.mMaxDefence = inContainer.max_defence;
        this.mMaxLevel = inContainer.max_level;
        // The JSON "wakeup" values feed the awakening fields: the count limit, then the life and
        // attack increments taken from wakeup_life_incr and wakeup_attach_incr.
        this.maxAwakenedCount = inContainer.max_wakeup_count;
        this.awakenedHealth = inContainer.wakeup_life_incr;
        this.awakenedAttack = inContainer.wakeup_attach_incr;
        this.mTNLTableID = inContainer.exp_tnl_table;
        this.mFusionEXPBase = inContainer.fusion_exp_base;
        this.mSellGoldBase = inContainer.sell_gold_base;
        // The JSON evo value is kept as the points required for evolution. Further down,
        // evo_monster_id is stored as mNextEvolutionID.
        this.mEvolutionPointsRequired = inContainer.evo;
        // The list always has five entries in slot order, index 0 for evo_material1_id through
        // index 4 for evo_material5_id. A slot the JSON left empty stays in the list as given, for
        // example null, so callers that want only real IDs have to filter.
        this.mAcceptableMaterials = new List<string>(new string[]{
            inContainer.evo_material1_id,
            inContainer.evo_material2_id,
            inContainer.evo_material3_id,
            inContainer.evo_material4_id,
            inContainer.evo_material5_id});
        this.mNextEvolutionID = inContainer.evo_monster_id;
        this.mGrowthTable = inContainer.growth_table;
        // The JSON gives these layout values as doubles. Each one is narrowed to float for
        // Vector2, so any precision beyond float is lost.
        this.bodyPos = new Vector2((float)inContainer.body_pos_x, (float)inContainer.body_pos_y);
        this.bubblePos = new Vector2((float)inContainer.bubble_pos_x, (float)inContainer.bubble_pos_y);
        this.bubbleScale = new Vector2((float)inContainer.bubble_scale_x, (float)inContainer.bubble_scale_y);
        this.shadowPos = new Vector2((float)inContainer.shadow_pos_x, (float)inContainer.shadow_pos_y);
        this.shadowScale = new Vector2((float)inContainer.shadow_scale_x, (float)inContainer.shadow_scale_y);
        this.sellPoint = inContainer.sell_point;
        this.fusePoint = inContainer.fuse_point;
    }
}
