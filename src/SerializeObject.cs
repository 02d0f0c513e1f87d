/*
 * Plain data classes that hold a saved labyrinth run: player position, floor and stats, the tiles
 * with their enemies, treasures and items, buffs, mana-fog settings and raid counters.
 * SerializeObject is the root. It keeps a list of TileSerialize entries and, separately, an older
 * StageState snapshot with its own tile list. None of the classes has logic, but several fields
 * start at non-zero defaults, so a fresh instance starts from those values rather than from zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class TileSerialize
{
	public EnemySerialize mEnemy;

	public int mRow;

	public int mCol;

	public bool mbEmpty;

	public TreasureSerialize mTreasure;

	public TileItemSerialize mTileItem;

	public bool createdObjects
	{
		get
		{
			return mbCreatedObjects;
		}
		set
		{
			mbCreatedObjects = value;
		}
	}

	public bool opened
	{
		get
		{
			return mbOpened;
		}
		set
		{
			mbOpened = value;
		}
	}

	public bool hasKey
	{
		get
		{
			return mbHasKey;
		}
		set
		{
			mbHasKey = value;
		}
	}

	private bool mbCreatedObjects;

	/// <summary>
	/// A new tile reads as opened until set otherwise.
	/// </summary>
	private bool mbOpened = true;

	private bool mbHasKey;
}

public class SerializeObject
{
	public string mLabyrinthJSONFull = string.Empty;

	public string mLabyrinthJSONName = "JSONLabyrinthData";

	public int mPlayerRow;

	public int mPlayerCol;

	public DirectionEnum mPlayerDirection;

	public int mPlayerFloor;

	public int[] mPlayerExperience;

	/// <summary>
	/// Starts at 100 rather than 0 on a fresh object.
	/// </summary>
	public int mPlayerHealth = 100;

	public string mLastLabyrinthFloorJSON = string.Empty;

	public List<TileSerialize> mTiles = new List<TileSerialize>();

	public int mCurrentMonsterAttackElementIndex;

	public int mCurrentCombo;

	public bool mbInMonsterHouse;

	/// <summary>
	/// A second copy of position, direction, floor and tiles; null until assigned.
	/// </summary>
	public StageState mOldStageState;

	public int mContinueCount;

	public bool mbVictory;

	public int mRaidBossLife;

	public int mRaidBossMaxLife;

	public int mPlayerStartRaidTurnCount;

	public int mPlayerCurrentRaidTurnCount;

	public string labyrinthMissionValues;

	public bool hasKey
	{
		get
		{
			return mbHasKey;
		}
		set
		{
			mbHasKey = value;
		}
	}

	public bool levelOnly
	{
		get
		{
			return mbLevelOnly;
		}
		set
		{
			mbLevelOnly = value;
		}
	}

	public List<string> deckArray
	{
		get
		{
			return mDeckArray;
		}
		set
		{
			mDeckArray = value;
		}
	}

	public List<string> readyArray
	{
		get
		{
			return mReadyArray;
		}
		set
		{
			mReadyArray = value;
		}
	}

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

	public string labyrinthActionJSON
	{
		get
		{
			return mLabyrinthActionJSON;
		}
		set
		{
			mLabyrinthActionJSON = value;
		}
	}

	public int gold
	{
		get
		{
			return mGold;
		}
		set
		{
			mGold = value;
		}
	}

	public List<MeatShieldSerialize> meatShieldSerialize
	{
		get
		{
			return mMeatshieldSerialize;
		}
		set
		{
			mMeatshieldSerialize = value;
		}
	}

	public bool movingNextFloor
	{
		get
		{
			return mbMovingNextFloor;
		}
		set
		{
			mbMovingNextFloor = value;
		}
	}

	public bool bossUIShown
	{
		get
		{
			return mbBossUIShown;
		}
		set
		{
			mbBossUIShown = value;
		}
	}

	public bool isEnableManaFogSystem;

	public bool isGetManaFog;

	public bool isOnManFog = true;

	public int addManaFogSkillBoost = 1;

	/// <summary>
	/// Both default to -1 rather than 0, while addManaFogSkillBoost defaults to 1.
	/// </summary>
	public int manaFogRow = -1;

	public int manaFogCol = -1;

	public bool isDisableGBGenerateFog;

	private bool mbHasKey;

	private bool mbLevelOnly;

	/// <summary>
	/// These lists start null, unlike mTiles, which starts as an empty list.
	/// </summary>
	private List<string> mDeckArray;

	private List<string> mReadyArray;

	private List<BuffSerialize> mBuffArray;

	private string mLabyrinthActionJSON;

	private int mGold;

	private List<MeatShieldSerialize> mMeatshieldSerialize;

	private bool mbMovingNextFloor;

	private bool mbBossUIShown;
}

/// <summary>
/// One saved meat shield. Position defaults to -1, health to 100 and element to the text None.
/// </summary>
public class MeatShieldSerialize
{
	public int row = -1;

	public int col = -1;

	public int health = 100;

	public string element = "None";
}

/// <summary>
/// One saved buff. Numeric amounts are kept as decimal text defaulting to 0.0, and element or area
/// fields as names defaulting to None or Normal. Turn counts and flags are plain ints and bools.
/// </summary>
public class BuffSerialize
{
	public string mSkillID = string.Empty;

	public string buffType = string.Empty;

	public string mItemID = string.Empty;

	public int mRemainingTurnDuration;

	public bool mbSleepAttackBonus;

	public bool mbSleep;

	public bool mbPercentage;

	public bool mbStageOnly;

	public bool mbAttackUse;

	public bool mbInvisible;

	public string mAttack = "0.0";

	public string mDefense = "0.0";

	public string mOtherDefense = "0.0";

	public string mCriticalChance = "0.0";

	public string mCriticalDamage = "0.0";

	public string mHitChance = "0.0";

	public string mHealthAdd = "0.0";

	public string mElementResistBonus = "None";

	public string mAOEType = "Normal";

	public string mEffectPrefabName = string.Empty;

	public bool mIsHideStateIconLabel;

	public bool mbIsPassiveBonus;

	public bool mbIsKey;

	public string mElementAttackBonus = "None";

	public string mElementAttackBonusAmount = "0.0";

	public string mOtherAttackBonusAmount = "0.0";

	public string mEvasion = "0.0";

	public string mMonsterId = string.Empty;

	public bool mbMute;

	public bool mbDoubleAttack;

	public string mKillupAttackBonus = "0.0";

	public string mElementDamageAbsorption = "None";

	public string mElementDamageAbsorptionAmount = "0.0";

	public string mSwitchAttackElement = "None";

	public string disablementBuffType = string.Empty;

	public string disablementBuffElement = "None";

	public string disablementBuffParam1 = "0.0";

	public string disablementBuffParam2 = "0.0";

	public string confuseBoost = "0.0";

	public string confuseSanity = "0.0";

	public bool mIsIndefinitePeriod;

	public bool mIsHideStateIcon;

	public int deltaHealInitialDamage;

	public int deltaHealDeltaDamage;

	public int recoverType;

	public int recoverTurnCount;

	public string recoverMinTurn = "0.0";

	public string recoverMaxTurn = "0.0";
}

/// <summary>
/// Holds the same position, direction, floor and tile fields that SerializeObject keeps at its top
/// level; it is the type of mOldStageState.
/// </summary>
public class StageState
{
	public int mPlayerRow;

	public int mPlayerCol;

	public DirectionEnum mPlayerDirection;

	public int mPlayerFloor;

	public List<TileSerialize> mTiles = new List<TileSerialize>();
}
