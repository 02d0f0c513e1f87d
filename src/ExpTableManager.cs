/*
 * Stores experience values by table ID and level, filled from ExpTableJSON arrays; a lookup
 * returns 0 when the table or level is missing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ExpTableJSON
{
    public string table_id;
    public int level;
    public int exp;
}

public class ExpTableManager
{
    private static ExpTableManager instance = null;

	/// <summary>
	/// The outer key is table_id, the inner key is the level as text, and the value is exp; {table
	/// "a", level 3, exp 120} is stored as ["a"]["3"] = 120.
	/// </summary>
	private Dictionary<string, Dictionary<string, int> > mExpTable = new Dictionary<string, Dictionary<string, int> >();

    public static ExpTableManager GetInstance()
    {
		if (instance == null)
		{
			instance = new ExpTableManager();
		}
		
		return instance;
    }

    /// <summary>
	/// ExpTable格納
	/// </summary>
	public void PopulateExpTable(ExpTableJSON [] inContainers)
	{
		// Replaces the whole table with the new array's contents.
		mExpTable.Clear();
        Array.ForEach( inContainers , container => UpdateExpTable( container ) );
    }

    /// <summary>
    /// TableIDの経験値情報を更新
    /// </summary>
    private void UpdateExpTable(ExpTableJSON inContainer)
    {
        // TableIDに対応したレベルリストを取得
        Dictionary<string, int> levels;
        if(mExpTable.ContainsKey(inContainer.table_id))
        {
            levels = mExpTable[inContainer.table_id];
        }
        else
        {
            levels = new Dictionary<string, int>();
            mExpTable.Add(inContainer.table_id, levels);
        }

        // 既にあった場合は上書きする
		levels[inContainer.level.ToString()] = inContainer.exp;
    }

    /// <summary>
    /// レベルに対応した経験値
    /// </summary>
    public int GetExpWithLevel(string table_id, int level)
	{
        if (string.IsNullOrEmpty(table_id) || !mExpTable.ContainsKey(table_id))
        {
            return 0;
        }

		Dictionary<string, int> levels = mExpTable[table_id];
		if(!levels.ContainsKey(level.ToString()))
		    return 0;
		
		return levels[level.ToString()];
	}
	
	/// <summary>
    /// テーブルの要素数
    /// </summary>
	public int GetExpTableCount(string table_id)
	{
        // The table ID must exist; the dictionary indexer throws otherwise.
        return mExpTable[table_id].Count;
	}
}
