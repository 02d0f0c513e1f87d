/*
 * Holds growth tables made of per-level rows, each giving life, attack and defence ratios, and
 * answers lookups by table id and level. PopulateGrowthTable takes the whole map and records the
 * highest level of each table. GetGrowthTableWithLevel wraps a matching row in a read-only
 * GrowthTableParam, and GetGrowthTableMaxLevel returns the recorded maximum.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;


public class GrowthTableJSON
{
  public int level;

  public double life_ratio;

  public double attack_ratio;

  public double defence_ratio;
}

public class GrowthTableParam
{
  private GrowthTableJSON mContainer;

  public GrowthTableParam(GrowthTableJSON inContainer)
  {
    mContainer = inContainer;
  }

  public double lifeRatio { get { return mContainer.life_ratio; } }

  public double attackRatio { get { return mContainer.attack_ratio;} }

  public double defenceRatio { get { return mContainer.defence_ratio; } }

}

public class GrowthTableManager
{
  public GrowthTableManager()
  {
  }

  private static GrowthTableManager instance = null;

  public static GrowthTableManager GetInstance()
  {
    if (instance == null)
    {
      instance = new GrowthTableManager();
    }

    return instance;
  }

  Dictionary<string, GrowthTableJSON[]> mGrowthTable = new Dictionary<string, GrowthTableJSON[]>();
  Dictionary<string, int> mGrowthTableMaxLevel = new Dictionary<string, int>();

  // ムラムラベースの名前→GrowthTableJSON[]のディクショナリを生成
  public void PopulateGrowthTable(Dictionary<string, GrowthTableJSON[]> inContainers)
  {
    // The caller's dictionary is held as given, not copied, and replaces any earlier map;
    // max-level entries for ids missing from the new map stay in place.
    mGrowthTable = inContainers;

    foreach (var tableId in inContainers.Keys)
    {
      // Starts at 0, so an empty table, or one whose levels are all 0 or below, records 0.
      int maxLevel = 0;

      var growthTables = inContainers[tableId];

      foreach (var growthJson in growthTables)
      {
        if (growthJson.level > maxLevel)
          maxLevel = growthJson.level;
      }

      if (mGrowthTableMaxLevel.ContainsKey(tableId))
        mGrowthTableMaxLevel[tableId] = maxLevel;
      else
        mGrowthTableMaxLevel.Add(tableId, maxLevel);
    }
  }

  // ムラムラベースの名前とレベルからGrowthTableJSONを取得
  public GrowthTableParam GetGrowthTableWithLevel(string table_id, int level)
  {
    if (!mGrowthTable.ContainsKey(table_id))
      return null;

    GrowthTableJSON[] growthTables = mGrowthTable[table_id];

    // Exact level match only; the first matching row wins, and a level with no row gives null, as
    // an unknown table id does.
    GrowthTableJSON growthTable = Array.Find(growthTables, inTable => inTable.level == level);

    if (growthTable == null)
      return null;

    return new GrowthTableParam(growthTable);
  }

  public int GetGrowthTableMaxLevel(string table_id)
  {
      if (mGrowthTableMaxLevel.ContainsKey(table_id))
      {
          return mGrowthTableMaxLevel[table_id];
      }
      // Unknown table ids give 0.
      return 0;
  }
}
