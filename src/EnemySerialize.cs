/*
 * Plain data holder for one enemy's saved battle state, reached from TileSerialize.mEnemy. It has
 * no logic: values sit in public fields or behind pass-through properties over private backing
 * fields.
 */
using System.Collections.Generic;

public class EnemySerialize
{
	public bool mAwake;

	public int mHealth;

	public int mWaitTurn;

	public int mAppearMonsterID;

	public List<BuffSerialize> buffArray
	{
		get
		{
			return mBuffArray;
		}
		set
		{
			mBuffArray = value;
		}
	}

	public bool bAttacking
	{
		get
		{
			return mbAttacking;
		}
		set
		{
			mbAttacking = value;
		}
	}

	public string enemyLuaTableName
	{
		get
		{
			return mEnemyLuaTableName;
		}
		set
		{
			mEnemyLuaTableName = value;
		}
	}

	public Dictionary<string, string> enemyLuaDictionary
	{
		get
		{
			return mLuaDictionary;
		}
		set
		{
			mLuaDictionary = value;
		}
	}

	public EnemyData enemyData
	{
		get
		{
			return mEnemyData;
		}
		set
		{
			mEnemyData = value;
		}
	}

	private EnemyData mEnemyData;

	private bool mbAttacking;

	private string mEnemyLuaTableName = string.Empty;

	/// <summary>
	/// Starts null, unlike the Lua dictionary below, which starts as an empty instance, so callers
	/// must set or null-check it.
	/// </summary>
	private List<BuffSerialize> mBuffArray;

	private Dictionary<string, string> mLuaDictionary = new Dictionary<string, string>();
}
