/*
 * Drives one enemy on the labyrinth grid from spawn to defeat. OnCreate links it to its tile, and
 * InitializeEnemy loads its stats from the labyrinth JSON monster list, builds a stats UI group
 * parented elsewhere in the scene and may wake it; Update lays out the image once the remote
 * texture has loaded. Each turn UpdateWaitTime counts the wait timer down, ticks buffs and queues
 * the enemy with Labyrinth. ExecuteAction then attacks directly or through a Lua-built
 * GambitPlayer, and the action closes through FinishAnimation and a short Update delay. AddHealth
 * applies element, armor and buff rules and, after the health bar animates, runs rewards, drops,
 * the floor key roll and boss victory, with a static list shared by all enemies holding defeated
 * bosses until their chests are handled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Enemy : TileObject
{
	private const float kAttackAnimationDelay = 0.3f;
	/// <summary>
	/// Used as the delay before the hit shake in AddHealth.
	/// </summary>
	private const float kMaxWaitScaleTime = 0.25f;
	private const float kMinWaitScale = 0.85f;
	private const float kMaxWaitScale = 1.15f;
	private const float kHitChance = 80f;
	private const bool isSkipManaFogUpdate = true;

	public GameObject mEnemyStatsPrefab;
	/// <summary>
	/// PlayBossIndicator picks mBossPrefab2 for tiles in columns 0 to 2 and places it below the
	/// stats group; other columns use mBossPrefab placed above.
	/// </summary>
	public GameObject mBossPrefab;
	public GameObject mBossPrefab2;
	/// <summary>
	/// Spawned as the defeat smoke when the last boss or sub-boss falls; deadSmokePrefab is used
	/// for every other defeat.
	/// </summary>
	public GameObject mBossSmokePrefab;
	[SerializeField]
	protected GameObject deadSmokePrefab;

	[SerializeField]
	protected UITextureWithURL monsterTexture;
	[SerializeField]
	protected GameObject monsterShadow;
	[SerializeField]
	protected ParticleSystem bubbleParticle;
	[SerializeField]
	protected GameObject enemyBubble;
	[SerializeField]
	protected GameObject[] enemyBubblePrefabs;
	/// <summary>
	/// Rebuilt before each action by CreateGambitPlayerForAction or CreateGambitConfuseAttack; set
	/// to null when the Lua script yields no commands, which makes ExecuteAction fall back to
	/// AttackPlayer.
	/// </summary>
	public GambitPlayer gambitPlayer;
	public Element mElement;

	[SerializeField]
	protected string mMonsterID;

	/// <summary>
	/// Name of a global Lua table holding this enemy's script state; InitializeLuaTable creates it
	/// and OnDestroy sets it to nil so the table does not outlive the enemy.
	/// </summary>
	public string enemyLuaTableName = string.Empty;

	protected string mName;
	protected int mHealth;
	protected int mMaxHealth = 3;
	protected int mAttack = 1;
	protected int mDefense = 1;
	/// <summary>
	/// Turns left before the enemy attacks; UpdateWaitTime decrements it and resets it to
	/// mMaxWaitTime when it reaches zero, and the value is shown on the active label.
	/// </summary>
	protected int mCurrentWaitTime = 3;
	protected int mMaxWaitTime = 3;
	/// <summary>
	/// Set when the countdown reaches zero and kept until the action ends in FinishAnimation, the
	/// Update delay or AddWaitTime; while set the enemy stays queued and its label shows an
	/// exclamation mark instead of the count.
	/// </summary>
	public bool mbAttacking;

	/// <summary>
	/// Holds the Buff objects returned by Clone in AddBuff; loops that remove entries walk it
	/// backwards so RemoveAt does not shift unvisited indexes.
	/// </summary>
	private List<Buff> mBuffs = new List<Buff>();
	/// <summary>
	/// True only while UpdateWaitTime applies buff heal and damage, so AddHealth neither adds the
	/// wake bonus turn nor calls UpdateWaitTime again from inside it.
	/// </summary>
	private bool mbUpdatingWaitTime;

	/// <summary>
	/// -1 means the appearance is not yet logged; Start registers it with InGameLogManager and the
	/// death path reports the drop against it.
	/// </summary>
	protected int mAppearMonsterID = -1;

	public GameObject mStatsGroup;

	protected EnemyHealthIndicator healthIndicator;
	protected BuffIndicator buffIndicator;

	/// <summary>
	/// These four label groups sit under WaitPivot in the stats group and are found in
	/// InitializeEnemy; UpdateLabels does nothing while mWaitLabelGroup is still null.
	/// </summary>
	protected GameObject mWaitLabelGroup;
	protected GameObject mActiveLabelGroup;
	protected GameObject mWakeUpLabelGroup;
	protected GameObject mCautionLabelGroup;

	protected GameObject mEnemyParent;
	
	protected Vector3 mPosition;
	/// <summary>
	/// Height of the stats group above the enemy, recomputed in ResetStatsGroupPosition from the
	/// archetype height and texture scale.
	/// </summary>
	protected float mStatsGroupOffset;

	/// <summary>
	/// Enemies start asleep; awake means the Sleep bit is clear. WakeEnemy clears it, SleepEnemy
	/// sets it, and a sleeping enemy never counts down its wait time.
	/// </summary>
	StatusEffect mStatusEffects = StatusEffect.Sleep;

	protected float mHitChanceModifier;
	
	protected float mDropChance = 0.5f;

	/// <summary>
	/// -1 makes InitializeEnemy take the monster index from the tile's createTileData; any other
	/// value overrides it.
	/// </summary>
	public int mIndexToUse = -1;

	protected bool mbIsBoss;
	protected bool mbIsSubBoss;
	public bool mbSpawnedVanish;

	/// <summary>
	/// If assigned before OnCreate, InitializeEnemy uses this data as is and skips the index
	/// lookup.
	/// </summary>
	public EnemyData mEnemyData;

	/// <summary>
	/// One use counter per entry in mEnemyData.enemySkills, appended as zeros by InitializeEnemy so
	/// TriggerSkill can index both lists with the same i.
	/// </summary>
	public List<int> mSkillUsage;
	/// <summary>
	/// True from WakeEnemy until FinishWake; while set UpdateLabels leaves the labels to the wake
	/// animation and ExecuteAction ends the turn without acting.
	/// </summary>
	public bool mbWaking;
	/// <summary>
	/// Store the last damage taken and dealt, both as negative numbers.
	/// </summary>
	public int mLastDamage;
	public int mLastAttack;
	public GameObject mDamageUpObject;
	public GameObject mDamageDownObject;
	private GameObject mNewBossItem;
	/// <summary>
	/// Seconds left before Update closes the current action; FinishAnimation sets it to 0.1 when
	/// the enemy is not being destroyed.
	/// </summary>
	private float finishActiveStateDelay;
	/// <summary>
	/// Set by AttackPlayer and cleared on a miss; when still set at the end of the action, Update
	/// asks the player to counterattack.
	/// </summary>
	public bool attacked;
	/// <summary>
	/// Clones skip building the OnTurn gambit in ExecuteAction.
	/// </summary>
	public bool mbIsClone;
	/// <summary>
	/// Guards ExecuteAction against running twice for one action; cleared with mbAttacking when the
	/// action finishes.
	/// </summary>
	public bool mbActioning;

	/// <summary>
	/// Duration of the label pop and pulse tweens, and the delay between the grow and shrink halves
	/// of each pop.
	/// </summary>
	private const float kCautionTime = 0.2f;
	private const float kCautionTimeHang = 0.3f;
	private const float kCautionSize = 1.15f;



	/// <summary>
	/// Used by FinishWakeStart: the wake badge grows over kWakeTime and starts fading after
	/// kWakeTimeHang plus kWakeTime, 0.45 seconds.
	/// </summary>
	private const float kWakeTime = 0.15f;
	private const float kWakeTimeHang = 0.3f;

	public Enemy()
	{
		mTileObjectType = TileObjectType.Enemy;
	}



	/// <summary>
	/// Shared by all enemies: a defeated boss with drops adds itself when no other boss remains,
	/// and FinishLabyrinth removes it, finishing the labyrinth only once the list is empty.
	/// </summary>
	private static List<Enemy> showBossChestList = new List<Enemy>();


	public List<Buff> buffs { get { return mBuffs; } }
	public bool isBoss { get { return mbIsBoss; } }
	public bool isSubBoss { get { return mbIsSubBoss; } }

	protected Vector3 GetMonsterTextureScale()
	{
		return loadedMonsterTexture.gameObject.transform.localScale;
	}

	/// <summary>
	/// Empties the shared list by removing from the front until none remain.
	/// </summary>
	public static void ClearBossChestList()
	{
		while( showBossChestList.Count != 0 )
		{
			showBossChestList.RemoveAt( 0 );
		}
	}


	public int appearMonsterID		{ get{return mAppearMonsterID;} set{ mAppearMonsterID = value; } }
	public string monsterID			{ get{return mMonsterID;} }
	public int health				{ get{return mHealth;} set{mHealth=value;} }
	public int maxHealth			{ get{return mMaxHealth;} set{mMaxHealth=value;} }
	/// <summary>
	/// Scales base armor by buffs. GBBuffDefenseBonus values multiply; any other non-zero mDefense
	/// without an element resist bonus adds to a modifier starting at 1; element-specific buffs are
	/// skipped. Example: armor 10, a bonus of 1.5 and a plain buff of 0.2 give 10 × 1.2 × 1.5 = 18,
	/// truncated toward zero. AddHealth adds this to incoming negative damage, so higher defense
	/// means less damage taken.
	/// </summary>
	public int defense
	{
		get
		{
			float modifier = 1f;
			float scale = 1f;
			int total = mDefense;
			for( int i = 0; i < mBuffs.Count; i++ )
			{
				Buff buff = mBuffs[i];
				if( buff.buffType == "GBBuffDefenseBonus" )
				{
					scale *= buff.mDefense;
				}
				else if( buff.mDefense > 0f || buff.mDefense < 0f )
				{
					if( buff.mElementResistBonus == Element.None )
					{
						modifier += buff.mDefense;
					}
				}
			}
			total = (int)( total * modifier * scale );
			return total;
		}
	}
	
	public UITextureWithURL loadedMonsterTexture
	{
		get{ return monsterTexture; }
	}

	public MonsterArchetype GetArchetype()
	{
		return MonsterManager.GetInstance().GetMonsterArchetypeFromID(mMonsterID);
	}

	/// <summary>
	/// While attacking the count is replaced outright. Otherwise cancelled turn consumption takes
	/// one off a positive amount, a non-negative amount is added, and a negative one applies only
	/// when the count is non-zero. Results below one become one: count 3 with -5 gives 1. Any
	/// positive result while attacking also cancels the pending attack.
	/// </summary>
	public void AddWaitTime(int inWaitTime)
	{
		if (mbAttacking) {
			mCurrentWaitTime = inWaitTime;
		}
		else {
			if( Labyrinth.GetInstance().IsCancelTurnConsumption() && inWaitTime >= 1 ) 
			{
				inWaitTime -= 1;
			}

			if( inWaitTime >= 0 )
			{
				mCurrentWaitTime += inWaitTime;
				if( mCurrentWaitTime < 1 )
				{
					mCurrentWaitTime = 1;
				}
			}
			else
			{
				if( mCurrentWaitTime != 0 )
				{
					mCurrentWaitTime += inWaitTime;
					if( mCurrentWaitTime < 1 )
					{
						mCurrentWaitTime = 1;
					}
				}
			}
		}

		if (mCurrentWaitTime > 0 && mbAttacking) {
			mbAttacking = false;
			mbActioning = false;
		}
		UpdateLabels();
	}

	public UITextureWithURL texture
	{
		get{return monsterTexture;}
	}

    /// <summary>
    /// True once the Sleep bit is clear, which already holds during the wake animation.
    /// </summary>
    public bool awake
    {
        get { return (mStatusEffects & StatusEffect.Sleep) == 0; }
    }

    public int waitTime
	{
		get{return mCurrentWaitTime;}
		set{mCurrentWaitTime = value;}
	}

	/// <summary>
	/// Adds a Clone of the buff after letting it check the current list for a double registration,
	/// then refreshes the buff icons.
	/// </summary>
	public void AddBuff( Buff inBuff )
	{
		Buff buffClone = inBuff.Clone();
		buffClone.CheckDoubleRegistration( mBuffs );
		mBuffs.Add( buffClone );
		UpdateBuffIcons();
	}

	public bool HasBuffOfType( string buffType, System.Predicate<Buff> comparison = null )
	{
		return FindBuffOfType( buffType, comparison ) != null;
	}
	/// <summary>
	/// Returns the first buff of the type that also passes the optional extra test, or null.
	/// </summary>
	public Buff FindBuffOfType( string buffType, System.Predicate<Buff> comparison = null )
	{
		return mBuffs.Find(a => (a.buffType == buffType) && (comparison == null || comparison(a)) );
	}

	public bool HasDisablementBuff( string disablementBuffType, System.Predicate<Buff> comparison = null )
	{
		return FindDisablementBuff( disablementBuffType, comparison ) != null;
	}
	/// <summary>
	/// Disablement buffs share the type GBDisablementBuff and are told apart by
	/// disablementBuffType, which this matches before the optional extra test.
	/// </summary>
	public Buff FindDisablementBuff( string disablementBuffType, System.Predicate<Buff> comparison = null )
	{
		return FindBuffOfType( "GBDisablementBuff", a => (a.disablementBuffType == disablementBuffType && (comparison == null || comparison(a)) ));
	}

    /// <summary>
    /// The base call links the enemy to its tile first, then the attack controller is cached and
    /// the z depth set before InitializeEnemy reads the tile. A tile that also holds stairs gets
    /// StairsDown recorded as its create type.
    /// </summary>
    public override void OnCreate( Tile inParentTileObject )
	{
		base.OnCreate( inParentTileObject );

        enemyAttackAnimationController = GetComponent<EnemyAttackAnimationController>();

		transform.localScale = new Vector3(64f, 64f, 1f);

		UpdateZDepth();
        InitializeEnemy(mIndexToUse);

		if( mParentTile.GetObjectsOfType( TileObjectType.StairsDown ).Count > 0 )
		{
			mParentTile.createTileObjectType = TileObjectType.StairsDown;
		}
	}
	
	public override void UpdateZDepth()
	{
		// Maps local y to z: z = -30 + 10 × (y + 301) / 696, so y = -301 gives -30 and y = 395
		// gives -20. The x and y are copied from the parent tile in both world and local space.
		float z = -30f - -10f * ((this.transform.localPosition.y - 47f + 348f) / 696f);
		this.transform.position = new Vector3(mParentTile.transform.position.x, mParentTile.transform.position.y, z);
		this.transform.localPosition = new Vector3(mParentTile.transform.localPosition.x, mParentTile.transform.localPosition.y, z);
	}

	/// <summary>
	/// Moves the enemy to another tile through the base attach without rerunning InitializeEnemy,
	/// so stats, buffs and UI stay as they are.
	/// </summary>
	public void Reposition(Tile targetTile)
	{
		base.OnCreate(targetTile);
		UpdateZDepth();
	}

    /// <summary>
    /// Logs the appearance once, passing the tile's drop data only when hasDropItem is true and
    /// nulls with zero gold otherwise.
    /// </summary>
    void Start()
    {
        if (mAppearMonsterID == -1)
        {
			if( !hasDropItem )
			{
				mAppearMonsterID = InGameLogManager.GetInstance().AddAppearMonsterAndDrop( mMonsterID, mMaxHealth, mParentTile.row, mParentTile.col, null, null, null, 0 );
			}
			else
			{
				mAppearMonsterID = InGameLogManager.GetInstance().AddAppearMonsterAndDrop(mMonsterID, mMaxHealth, mParentTile.row, mParentTile.col, mParentTile.mTileData.dS, mParentTile.mTileData.dM, mParentTile.mTileData.dI, mParentTile.mTileData.dG);
			}
        }
    }

    /// <summary>
    /// Replaces the bubble under enemyBubble with the prefab for the archetype's element; an
    /// unknown monster or an element outside the prefab array leaves the old bubble.
    /// </summary>
    public void CreateEnemyBubble(string monsterID)
    {
        MonsterArchetype monster = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterID);

        if (monster != null)
        {
            int index = (int)monster.mElement;

            if (index >= 0 && index <= enemyBubblePrefabs.Length - 1)
            {
                foreach (Transform child in enemyBubble.transform)
                {
                    Destroy(child.gameObject);
                }

                GameObject enemy_bubble = Instantiate(enemyBubblePrefabs[(int)monster.mElement]) as GameObject;
                enemy_bubble.transform.parent = enemyBubble.transform;
                enemy_bubble.transform.localScale = Vector3.one;
                enemy_bubble.transform.localPosition = Vector3.zero;
            }
        }
    }

	public void SetMonsterTexture(string id, System.Action<GameObject> didFinishLoadingImageDelegate = null)
	{
		SetMonsterTexture(monsterTexture, id, didFinishLoadingImageDelegate);
	}

	/// <summary>
	/// Does nothing without a target texture. Otherwise starts an asynchronous load from a URL
	/// built from monsterID; when it completes the texture gets a new material with the monster
	/// shader, the loaded image is kept by saving mainTexture before the swap and assigning it
	/// back, and the optional callback receives this enemy's GameObject.
	/// </summary>
	void SetMonsterTexture(UITextureWithURL texture, string id, System.Action<GameObject> didFinishLoadingImageDelegate = null)
    {
		if( texture == null )
		{
			return;
		}
		
		string url = FileUtility.MonsterTextureURL(monsterID);
		texture.gameObject.SetActive(true);
		texture.BeginLoadingImage(url, delegate {
			Texture defaultTexture = texture.mainTexture;
			texture.material = new Material(Shader.Find("Unlit/Transparent Colored (for Monster)"));
			texture.mainTexture = defaultTexture;

			if (didFinishLoadingImageDelegate != null) {
				didFinishLoadingImageDelegate(this.gameObject);
			}
		});
    }

    /// <summary>
    /// Needs the tile link made in OnCreate. Sets stats, layout, UI and wake state in one pass; a
    /// bad index destroys the enemy and returns before anything else is set.
    /// </summary>
    public void InitializeEnemy(int inEnemyDataIndex = -1)
    {
        int tiledataindex = 0;

        if (mEnemyData == null)
        {
            // createTileData is parsed as the monster index, leaving 0 when it is not a number; a
            // caller index other than -1 wins. Example: "2" selects monsters[2].
            int.TryParse(parentTile.createTileData, out tiledataindex);

            if (inEnemyDataIndex != -1)
            {
                tiledataindex = inEnemyDataIndex;
            }

            // An index past the end of the floor's monster list destroys this enemy and stops
            // initialization.
            if (tiledataindex >= Labyrinth.GetInstance().mJSONLabyrinthData.monsters.Count)
            {
                Destroy(this.gameObject);
                return;
            }

            if (mEnemyData == null)
            {
                mEnemyData = Labyrinth.GetInstance().mJSONLabyrinthData.monsters[tiledataindex];
            }
        }

        mDefense = mEnemyData.armor;
		
		for( int i = 0; i < mEnemyData.enemySkills.Count; i++ )
		{
			mSkillUsage.Add( 0 );
		}
		

		mbIsBoss = mEnemyData.isBoss;
		mbIsSubBoss = mEnemyData.isBossParts;
        mMonsterID = mEnemyData.monsterID;
        mAttack = mEnemyData.damage;
        mMaxHealth = mEnemyData.maxLife;
		if( mbIsBoss )
		{
			// Lua test multipliers default to 1.0; maxLife 100 with a multiplier of 1.5 gives 150,
			// truncated to int.
			mMaxHealth = (int)( mMaxHealth * PLLuaManager.GetInstance().GetFloatFunctionValue("_testBossEnemyHPMultiplier", 1.0f) );
		}
		else
		{
			mMaxHealth = (int)( mMaxHealth * PLLuaManager.GetInstance().GetFloatFunctionValue("_testZakoEnemyHPMultiplier", 1.0f) );
		}
        mMaxWaitTime = mEnemyData.waitTurn;
        // Picks one of initialWaitTurns at random and adds one; entries {0, 2} start the count at
        // 1 or 3, and anything below 1 becomes 1.
        int waitTurnsIndex = Random.Range(0, mEnemyData.initialWaitTurns.Length);
        mCurrentWaitTime = mEnemyData.initialWaitTurns[waitTurnsIndex] + 1;
        if (mCurrentWaitTime < 1)
        {
            mCurrentWaitTime = 1;
        }

        mElement = MonsterManager.GetInstance().GetMonsterArchetypeFromID(mMonsterID).mElement;

        SetMonsterTexture(monsterTexture, mMonsterID, null);
        CreateEnemyBubble(mMonsterID);

        MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(mMonsterID);
        // Drops the enemy 58 units below the tile origin; multi-tile monsters move right 78 per
        // extra width unit and down 131 per extra height unit, so a 2 × 2 monster shifts by (+78,
        // -131).
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y - 58f, transform.localPosition.z);
        if (monsterArchetype.mWidth > 1 || monsterArchetype.mHeight > 1)
        {
            var pos = transform.localPosition;
            pos.x += 78f * (monsterArchetype.mWidth - 1);
            pos.y -= 131f * (monsterArchetype.mHeight - 1);
            transform.localPosition = pos;
        }
        

        // Places body, bubble and shadow from per-archetype offsets and scales, keeping each
        // child's own z.
        monsterTexture.transform.parent.localPosition = new Vector3(monsterArchetype.bodyPos.x, monsterArchetype.bodyPos.y, monsterTexture.transform.parent.localPosition.z);
        enemyBubble.transform.localPosition = new Vector3(monsterArchetype.bubblePos.x, monsterArchetype.bubblePos.y, enemyBubble.transform.localPosition.z);
        enemyBubble.transform.localScale = new Vector3(monsterArchetype.bubbleScale.x, monsterArchetype.bubbleScale.y, enemyBubble.transform.localScale.z);
        monsterShadow.transform.localPosition = new Vector3(monsterArchetype.shadowPos.x, monsterArchetype.shadowPos.y, monsterShadow.transform.localPosition.z);
        monsterShadow.transform.localScale = new Vector3(monsterArchetype.shadowScale.x, monsterArchetype.shadowScale.y, monsterShadow.transform.localScale.z);

        mTileObjectType = TileObjectType.Enemy;

        // The stats group is made once and parented to the scene object named EnemyStatsGroup, not
        // to the enemy, so OnDestroy has to destroy it separately.
        if (mStatsGroup == null)
        {
            mStatsGroup = Instantiate(mEnemyStatsPrefab) as GameObject;
            mStatsGroup.transform.parent = GameObject.Find("EnemyStatsGroup").transform;
            mStatsGroup.transform.localScale = new Vector3(1f, 1f, 1f);
        }

        if (buffIndicator == null)
        {
            buffIndicator = mStatsGroup.GetComponentInChildren<BuffIndicator>();
        }
        buffIndicator.gameObject.SetActive(false);

        // Multi-tile monsters get a 1.5× stats group with its wait and health pieces moved
        // outward.
        if (monsterArchetype.mWidth > 1 || monsterArchetype.mHeight > 1)
        {
            mStatsGroup.transform.localScale = new Vector3(1.5f, 1.5f, 1f);
            mStatsGroup.transform.Find("WaitPivot").transform.localPosition = new Vector3(30f, 30f, 0f);
            mStatsGroup.transform.Find("EnemyHealthGroup").transform.localPosition = new Vector3(-43f, -50f, 0f);
        }

        // The damage up and down markers start hidden; UpdateElementBonus shows them later.
        mDamageUpObject = mStatsGroup.transform.Find("EnemyHealthGroup").Find("DmageUpDown_Parent").Find("DamageUp").gameObject;
        mDamageDownObject = mStatsGroup.transform.Find("EnemyHealthGroup").Find("DmageUpDown_Parent").Find("DamageDown").gameObject;
        mDamageUpObject.SetActive(false);
        mDamageDownObject.SetActive(false);

        UISprite attribute_image = mStatsGroup.transform.Find("EnemyHealthGroup/AttributeIcon_Parent/AttributeIcon").GetComponent<UISprite>();
        attribute_image.spriteName = MonsterInfoUIController.GetMonsterAttributeIconName(mElement);

        // Snaps the stats group to the enemy in world space, then in local space flattens z to 0
        // and lifts it 58 units.
        Vector3 iconpos = this.transform.position;
        mStatsGroup.transform.position = this.transform.position;

        iconpos = mStatsGroup.transform.localPosition;
        iconpos.z = 0.0f;
        iconpos.y += 58f;
        mStatsGroup.transform.localPosition = iconpos;

        // Bosses and sub-bosses in raids start at the stored life value instead of full health;
        // every other enemy starts at mMaxHealth.
        if (mbIsBoss || mbIsSubBoss)
        {
            if (Labyrinth.GetInstance().IsRaid())
            {
                mHealth = mEnemyData.life;
            }
            else
            {
                mHealth = mMaxHealth;
            }
        }
        else
        {
            mHealth = mMaxHealth;
        }

        // A spawn pop: the enemy starts at half scale and bounces to full over 0.5 seconds.
        Hashtable arg = new Hashtable();
        arg.Add("x", 1f);
        arg.Add("y", 1f);
        arg.Add("time", 0.5f);
        arg.Add("easetype", iTween.EaseType.easeOutBounce);
        this.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
        iTween.ScaleTo(this.gameObject, arg);

        mPosition = this.transform.position;

        UpdateLabels();

        mWaitLabelGroup = mStatsGroup.transform.Find("WaitPivot").Find("WaitLabelGroup").gameObject;
        mActiveLabelGroup = mStatsGroup.transform.Find("WaitPivot").Find("ActiveLabelGroup").gameObject;
        // The active label is renamed EnemyCounter_ plus the one-based monster index, which
        // GetEnemyCounterName returns.
        mActiveLabelGroup.name = string.Format("EnemyCounter_{0}", tiledataindex + 1);
        mActiveLabelGroup.SetActive(false);

        mWakeUpLabelGroup = mStatsGroup.transform.Find("WaitPivot").Find("WakeUpLabelGroup").gameObject;
        mWakeUpLabelGroup.SetActive(false);

        mCautionLabelGroup = mStatsGroup.transform.Find("WaitPivot").Find("CautionLabelGroup").gameObject;
        mCautionLabelGroup.SetActive(false);

        UpdateHealthIndicator(mHealth, false);

        // The Lua table has to exist before OnEnterStage skills fire and before later gambits read
        // it.
        InitializeLuaTable();

        TriggerSkill("OnEnterStage");

        UpdateElementBonus();

        string log = string.Format("*{0}* があらわれた！", monsterArchetype.mName);
        // Random.Range(0, 100) yields 0 to 99, so wakeupPercent 30 wakes about 30 percent of
        // spawns and 100 wakes every one. Wakes during floor setup skip the animation; an enemy
        // that stays asleep adds a second line to the appear log.
        int randomNumber = Random.Range(0, 100);
        if (randomNumber < mEnemyData.wakeupPercent)
        {
            if (Labyrinth.GetInstance().mbInitializingFloor)
            {
                WakeEnemy(false, false);
            }
            else
            {
                WakeEnemy(false, true);
            }
        }
        else
        {
            log += "\nしかしまだこちらに気づいていない";
        }

        // Tiles with the o data flag, bosses and sub-bosses appear silently; all others play the
        // appear sound and show the log popup.
        if (mParentTile.mTileData.o || mbIsBoss || mbIsSubBoss)
        {
        }
        else
        {
            AudioManager.GetInstance().PlaySE("EnemyAppear", 1f, 1f, 0f, 0f);
            InGameUIController.GetInstance().ShowPopup(string.Empty, log);
        }
    }

    /// <summary>
    /// Looks the indicator up again on each call and sizes its bars from mMaxHealth before setting
    /// the value; AddHealth only updates the bar once healthIndicator has been found here.
    /// </summary>
    public void UpdateHealthIndicator(int inHelth, bool animated)
    {
        healthIndicator = mStatsGroup.transform.Find("EnemyHealthGroup").GetComponent<EnemyHealthIndicator>();

        if (healthIndicator != null)
        {
            healthIndicator.SetHealthValuePerBar(mMaxHealth);
            healthIndicator.SetHealthValue(inHelth, animated, false, null);
        }
    }

    /// <summary>
    /// Only bosses and sub-bosses get the marker. Its y offset is 29 × height - 1, so a one-tile
    /// boss gets ±28: below the stats group in columns 0 to 2, above it elsewhere.
    /// </summary>
    public void PlayBossIndicator()
    {
        if (mbIsBoss || mbIsSubBoss)
        {
            if (mParentTile.col <= 2)
            {
                GameObject stars = Instantiate(mBossPrefab2) as GameObject;
                stars.transform.parent = mStatsGroup.transform;
                stars.transform.localScale = new Vector3(1f, 1f, 1f);
                stars.transform.localPosition = new Vector3(0f, 0f - (29f * GetArchetype().mHeight - 1f), 1f);
            }
            else
            {
                GameObject stars = Instantiate(mBossPrefab) as GameObject;
                stars.transform.parent = mStatsGroup.transform;
                stars.transform.localScale = new Vector3(1f, 1f, 1f);
                stars.transform.localPosition = new Vector3(0f, 0f + (29f * GetArchetype().mHeight - 1f), 1f);
            }
        }
    }

    /// <summary>
    /// Pulls the enemy forward to z -420 while the skill menu is open and back to -50 when closed;
    /// the stats group z stays at 0.
    /// </summary>
    public void ActivateSkillMenu(bool inbOpen)
    {
        Vector3 iconpos = mStatsGroup.transform.localPosition;
        Vector3 pos = this.transform.localPosition;
        
        if (inbOpen)
        {
            iconpos.z = 0f;
            pos.z = -420f;
        }
        else
        {
            iconpos.z = 0f;
            pos.z = -50f;
        }

        mStatsGroup.transform.localPosition = iconpos;
        this.transform.localPosition = pos;
    }

    /// <summary>
    /// Clears the Lua global, unlinks any child tiles of a multi-tile monster and destroys the
    /// stats group, which lives under another parent and would otherwise remain.
    /// </summary>
    void OnDestroy()
    {
        if (!string.IsNullOrEmpty(enemyLuaTableName))
        {
            PLLuaManager.GetInstance().luaContext.DoString(enemyLuaTableName + " = nil");
        }

        if (mParentTile.mChildTiles.Count > 0)
        {
            for (int i = 0; i < mParentTile.mChildTiles.Count; i++)
            {
                mParentTile.mChildTiles[i].GetComponent<Tile>().referenceTile = null;
            }
            mParentTile.mChildTiles.Clear();
        }

        Destroy(mStatsGroup);
    }

    /// <summary>
    /// Refreshes the wait badge; skipped until the label groups exist and while waking. Awake
    /// enemies show the active badge with the count and sleeping ones the wait badge. Counts of two
    /// or less get a ping-pong alpha pulse, slow (0.4 s) at exactly two and fast otherwise; larger
    /// counts drop the pulse unless attacking. Each non-attacking call adds a grow and shrink pop;
    /// attacking swaps the count for an exclamation mark. A dead enemy hides the whole badge.
    /// </summary>
    public void UpdateLabels()
    {
        if (mStatsGroup != null && mWaitLabelGroup != null && !mbWaking)
        {
            if( (mStatusEffects & StatusEffect.Sleep) == 0 )
            {
				if( !mbWaking )
				{
	                mWaitLabelGroup.SetActive(false);
	                mActiveLabelGroup.SetActive(true);
					mActiveLabelGroup.transform.parent.GetComponent<TweenRotation>().enabled = false;
					mActiveLabelGroup.transform.parent.localRotation = new Quaternion( 0f, 0f, 0f, 0f );
				}
            }
            else
            {
                mWaitLabelGroup.SetActive(true);
                mActiveLabelGroup.SetActive(false);
            }
			
			TweenAlpha ta = mActiveLabelGroup.transform.Find("ActiveLabel").gameObject.GetComponent<TweenAlpha>();
			Transform ttf = mActiveLabelGroup.transform.Find("ActiveLabel");
            // The pulse component is added once and reused; later calls only change its duration.
            if( mCurrentWaitTime <= 2 )
            {
				if( ta == null )
				{
					ta = mActiveLabelGroup.transform.Find("ActiveLabel").gameObject.AddComponent<TweenAlpha>();
					ta.from = 0.001f;
					ta.to = 1.0f;
					ta.style = UITweener.Style.PingPong;
				}
				
				if( mCurrentWaitTime == 2 && !mbAttacking )
				{
	                ta.duration = 0.4f;
				}
				else
				{
	                ta.duration = kCautionTime;
				}
            }
            else
            {
				if( ta != null )
				{
					if( mbAttacking )
					{
		                ta.duration = kCautionTime;
					}
					else
					{
	                    UnityEngine.Object.Destroy( ta );
	                    ttf.GetComponent<UILabel>().alpha = 1f;
					}
				}
            }

            // The text check makes the exclamation pop play once per attack instead of on every
            // refresh.
            if (mbAttacking)
            {
                if (!mActiveLabelGroup.transform.Find("ActiveLabel").GetComponent<UILabel>().text.Equals("!"))
                {
                    mActiveLabelGroup.transform.Find("ActiveLabelBadge").GetComponent<UISprite>().spriteName = "InGame_MonsterBalloon_WakeUp";
                    mActiveLabelGroup.transform.Find("ActiveLabel").GetComponent<UILabel>().text = "!";
					mActiveLabelGroup.transform.Find("NextTap").GetComponent<UISprite>().alpha = 0.001f;

                    TweenScale ts = mActiveLabelGroup.AddComponent<TweenScale>();
                    ts.from = new Vector3(1f, 1f, 1f);
                    ts.to = new Vector3(1.5f, 1.5f, 1f);
                    ts.duration = kCautionTime;

                    ts = mActiveLabelGroup.AddComponent<TweenScale>();
                    ts.from = new Vector3(1.5f, 1.5f, 1f);
                    ts.to = new Vector3(1f, 1f, 1f);
                    ts.delay = kCautionTime;
                    ts.duration = kCautionTime;
                }
            }
            else
            {
                mActiveLabelGroup.transform.Find("ActiveLabelBadge").GetComponent<UISprite>().spriteName = "InGame_MonsterBalloon_Active";
                mActiveLabelGroup.transform.Find("ActiveLabel").GetComponent<UILabel>().text = mCurrentWaitTime.ToString();

                TweenScale ts = mActiveLabelGroup.AddComponent<TweenScale>();
                ts.from = new Vector3(1f, 1f, 1f);
                ts.to = new Vector3(1.5f, 1.5f, 1f);
                ts.duration = kCautionTime;

                ts = mActiveLabelGroup.AddComponent<TweenScale>();
                ts.from = new Vector3(1.5f, 1.5f, 1f);
                ts.to = new Vector3(1f, 1f, 1f);
                ts.delay = kCautionTime;
                ts.duration = kCautionTime;

				mActiveLabelGroup.transform.Find("NextTap").GetComponent<UISprite>().alpha = 1f;
            }


            if( IsDead() )
            {
                mWaitLabelGroup.transform.parent.gameObject.SetActive(false);
            }
        }
	}

	/// <summary>
	/// Checks the tiles at row + 1, col + 1 and both for a 2 × 2 footprint; any tile that is
	/// missing, not walkable or occupied gives false, and an index past the grid edge throws, is
	/// logged and also gives false.
	/// </summary>
	bool CheckSubTilesEmpty(Tile baseTile)
	{
		int row = baseTile.row;
		int col = baseTile.col;
		
		try
		{
			Tile tile = Labyrinth.GetInstance().mTiles[row + 1, col].GetComponent<Tile>();
			if( tile == null || !tile.walkable || !tile.empty ) return false;
			
			tile = Labyrinth.GetInstance().mTiles[row, col + 1].GetComponent<Tile>();
			if( tile == null || !tile.walkable || !tile.empty ) return false;
			
			tile = Labyrinth.GetInstance().mTiles[row + 1, col + 1].GetComponent<Tile>();
			if( tile == null || !tile.walkable || !tile.empty ) return false;
		}
		catch( System.Exception e )
		{
			Debug.LogError(e.Message);
			return false;
		}
		
		return true;
	}

	public void CloseTile()
	{
		mStatsGroup.SetActive(false);
		monsterTexture.gameObject.SetActive(false);
		enemyBubble.gameObject.SetActive(false);
	}

	/// <summary>
	/// Shows the enemy again and clears mbImageAdjusted so Update reruns the image layout.
	/// </summary>
	public void OpenTile()
	{
		mStatsGroup.SetActive(true);
		monsterTexture.GetComponent<UITextureWithURL>().alpha = 1f;
		monsterTexture.gameObject.SetActive(true);
		enemyBubble.gameObject.SetActive(true);

		mbImageAdjusted = false;
	}

	/// <summary>
	/// True while any GBBuffInactive with a non-zero recoverType is present; UpdateWaitTime freezes
	/// the countdown during that time.
	/// </summary>
	public bool IsInactiveBuff()
	{
		foreach( Buff buff2 in mBuffs )
		{
			if( buff2.buffType == "GBBuffInactive" && buff2.recoverType != 0 )
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Drops recovered inactive buffs of recoverType 2, walking backwards so RemoveAt does not skip
	/// entries.
	/// </summary>
	public void CheckInactiveSleep()
	{	
		for( int i = mBuffs.Count - 1; i >= 0; i-- )
		{
			if( mBuffs[i].buffType == "GBBuffInactive" && (mBuffs[i].recoverType) == 2 && mBuffs[i].IsRecover() )
			{
				mBuffs.RemoveAt( i );
			}
		}
	}

	/// <summary>
	/// The per-turn tick. It does nothing after victory, while the texture is hidden by CloseTile
	/// or when dead. Only awake enemies count down, and an inactive buff stops everything but the
	/// UI refresh. Buff health effects and durations follow in the same call.
	/// </summary>
	public void UpdateWaitTime(bool inbFromWake = false)
	{
		if (Labyrinth.GetInstance().mbVictory || !monsterTexture.gameObject.activeSelf || IsDead()) {
			return;
		}
		
		// After a wake, each inactive buff either advances its recovery count or, once recovered,
		// is removed.
		if( inbFromWake )
		{
			for( int i = mBuffs.Count - 1; i >= 0; i-- )
			{
				Buff iBuff = mBuffs[i];
				if( iBuff.buffType == "GBBuffInactive" && iBuff.recoverType != 0 )
				{
					if( !iBuff.IsRecover() )
					{
						iBuff.recoverTurnCount++;
					}
					else
					{
						mBuffs.RemoveAt( i );
					}
				}
			}
		}

		if(IsInactiveBuff() )
		{
			UpdateBuffIcons();
			UpdateLabels();
			return;
		}

		// Example: max wait 3 and count 1 go to 0, the enemy turns attacking, is queued once and
		// the count resets to 3 for after the attack.
		if( (mStatusEffects & StatusEffect.Sleep) == 0 && !mbAttacking ) 
		{
			mCurrentWaitTime--;
			if( mCurrentWaitTime <= 0 )
			{
				mbAttacking = true;
				if( !Labyrinth.GetInstance().mActorQueue.Contains( gameObject ) )
				{
					Labyrinth.GetInstance().QueueActor( gameObject );
				}
				mCurrentWaitTime = mMaxWaitTime;
			}
		}
		else if( (mStatusEffects & StatusEffect.Sleep) == 0 && mbAttacking )
		{
			// An enemy already due to attack is queued again unless it is still in the queue.
			if( !Labyrinth.GetInstance().mActorQueue.Contains( gameObject ) )
			{
				Labyrinth.GetInstance().QueueActor( gameObject );
			}
		}
		
		// Set so AddHealth calls made below do not add a wake turn or reenter this method.
		mbUpdatingWaitTime = true;
		for( int i= mBuffs.Count - 1; i >= 0; i-- ) 
		{
			// Flat or percentage health change per tick; a negative GBBuffHeal applies only while
			// mbPassingTurn. Example: maxHealth 200 and a percentage of -0.1 deal 20.
			if( mBuffs[i].mHealthAdd > 0f || mBuffs[i].mHealthAdd < 0f )
			{
				bool negativeHealCancelFlag = false;
				if( !Labyrinth.GetInstance().mbPassingTurn && mBuffs[i].buffType == "GBBuffHeal" && mBuffs[i].mHealthAdd < 0.0f )
				{
					negativeHealCancelFlag = true;
				}

				if( !negativeHealCancelFlag )
				{
					int healthAdd = (int)mBuffs[i].mHealthAdd;
					if( mBuffs[i].mbPercentage )
					{
						healthAdd = (int)(maxHealth * mBuffs[i].mHealthAdd);
					}
					AddHealth(healthAdd, true, Element.None, true, 0, null, false, true, true, null);
				}
			}

			// Delta heal grows each tick: starting at -5 with a delta of -2 it deals 5, 7, then 9;
			// negative values again apply only while passing a turn.
			if( mBuffs[i].buffType == "GBBuffDeltaHeal" )
			{
				bool negativeHealCancelFlag = false;
				if( !Labyrinth.GetInstance().mbPassingTurn && mBuffs[i].deltaHealInitialDamage < 0 )
				{
					negativeHealCancelFlag = true;
				}

				if( !negativeHealCancelFlag )
				{
					AddHealth(mBuffs[i].deltaHealInitialDamage, true, Element.None, true, 0, null, false, true, true, null);
					mBuffs[i].deltaHealInitialDamage += mBuffs[i].deltaHealDeltaDamage;
				}
			}
			
			// Timed buffs tick down only while passing a turn, and a suspended buff skips one
			// tick. Removal happens when the count drops below zero, so a buff with 1 remaining
			// survives one tick at 0 and goes on the next.
			if( !mBuffs[i].mbStageOnly && !mBuffs[i].mbAttackUse && Labyrinth.GetInstance().mbPassingTurn && !mBuffs[i].mIsIndefinitePeriod )
			{
				if( mBuffs[i].isSuspended )
				{
					mBuffs[i].isSuspended = false;
				}
				else
				{
					mBuffs[i].mRemainingTurnDuration--;
					if( mBuffs[i].mRemainingTurnDuration < 0 )
					{
						mBuffs.RemoveAt(i);
					}
				}
			}
		}

		// Cleared before the UI refresh; TrimExcess only shrinks the list's capacity.
		mbUpdatingWaitTime = false;
		mBuffs.TrimExcess();
		UpdateBuffIcons();
		UpdateLabels();
	}
	
	/// <summary>
	/// Removes by index when it is below Count and the entry is not null; the icons refresh either
	/// way.
	/// </summary>
	public void RemoveBuff( int inBuffIndex )
	{
		if( inBuffIndex < mBuffs.Count )
		{
			if( mBuffs[inBuffIndex] != null )
			{
				mBuffs.RemoveAt( inBuffIndex );
				mBuffs.TrimExcess();
			}
		}
		UpdateBuffIcons();
	}

	/// <summary>
	/// Finds the indicator lazily from the stats group, then shows the list or hides it when empty.
	/// </summary>
	public virtual void UpdateBuffIcons()
	{
		if (this.buffIndicator == null && this.mStatsGroup != null) {
			this.buffIndicator = mStatsGroup.GetComponentInChildren<BuffIndicator> ();
		}
		if( this.buffIndicator != null )
		{
			if( mBuffs.Count > 0 )
			{
				buffIndicator.Show( mBuffs );
			}
			else
			{
				buffIndicator.Hide();
			}
		}
	}

	public Vector3 GetAttackPoint()
	{
		return transform.position;
	}

	public Vector3 GetCenterOfSpriteInWorldPosition()
	{
		return GetCenterPositionInWorld();
	}
	
	/// <summary>
	/// Offsets the texture position upward by half its world-space height.
	/// </summary>
	public Vector3 GetCenterPositionInWorld()
	{
		return loadedMonsterTexture.transform.position + new Vector3(0f, loadedMonsterTexture.transform.lossyScale.y / 2f, 0f);
	}

	/// <summary>
	/// Multiplies all positive attack factors; zero or negative ones are ignored. Buffs of 1.2 and
	/// 1.5 give 1.8.
	/// </summary>
	float GetBuffAttackRatio()
	{
		float attackRatio = 1f;
		foreach( Buff buff in mBuffs )
		{
			if( buff.mAttack > 0f )
			{
				attackRatio *= buff.mAttack;
			}
		}
		return attackRatio;
	}

	/// <summary>
	/// Base attack only; buff ratios are applied in DidEndAttackPlayerAnimation.
	/// </summary>
	public float GetAttack()
	{
		return mAttack;
	}
	
	/// <summary>
	/// Resolves an attack once its animation ends. A roll from 0 to 100 hits when at or below
	/// accuracy plus buff hit modifiers minus player evasion: accuracy 90, a -20 buff and evasion
	/// 10 hit on rolls up to 60.
	/// </summary>
	public void DidEndAttackPlayerAnimation()
	{
		float hitRoll = Random.Range( 0f, 100f );
		float playerEvasionBonus = Player.GetInstance().GetEvasionBonus();

		float buffHitChanceModifier = 0f;
		
		for( int i = 0; i < mBuffs.Count; i++ )
		{
			if( mBuffs[i].mHitChance > 0f || mBuffs[i].mHitChance < 0f )
			{
				buffHitChanceModifier += mBuffs[i].mHitChance;
			}
		}

		if( hitRoll <= (mEnemyData.accuracyPercent + buffHitChanceModifier) - playerEvasionBonus )
		{
			if( AudioManager.GetInstance() != null )
			{
				AudioManager.GetInstance().PlaySE("Damage", 1f, 1f, 0f, 0f);
			}
	        // Damage is attack times buff ratio, then each caged monster's matching passive debuff
	        // multiplies it and plays the block animation. Example: attack 10, ratio 1.5 and one
	        // 0.8 debuff give 12.
	        float damage = this.mAttack * GetBuffAttackRatio();

            Player player = Player.GetInstance();

            foreach (MonsterCage mc in player.GetMonsterCage().MonsterCageArray)
            {
                Monster m = mc.GetMonsterCard().GetComponent<Monster>();

                if (m.mPassiveSkill != null)
                {
                    bool isBlock = false;
                    PassiveSkill ps = m.mPassiveSkill;
                    if (ps != null && ps.skillType == PassiveSkillType.EnemyAttackDebuff)
                    {
                        damage *= ((PSEnemyAttackDebuff)ps).modifier;
                        isBlock = true;
                    }

                    if (ps != null && ps.skillType == PassiveSkillType.EnemyElementAttackDebuff && ((PSEnemyElementAttackDebuff)ps).element == this.mElement)
                    {
                        damage *= ((PSEnemyElementAttackDebuff)ps).modifier;
                        isBlock = true;
                    }

                    if (isBlock)
                    {
                        m.PlayPassiveBlock();
                    }
                }
            }

			// A Lua test multiplier for bosses or normal enemies, default 1.0, is applied and the
			// result truncated before it is sent to the player as negative health.
			if( mbIsBoss )
			{
				damage = (int)( damage * PLLuaManager.GetInstance().GetFloatFunctionValue("_testBossEnemyAttackDamageMultiplier", 1.0f) );
			}
			else
			{
				damage = (int)( damage * PLLuaManager.GetInstance().GetFloatFunctionValue("_testZakoEnemyAttackDamageMultiplier", 1.0f) );
			}

			mLastAttack = -(int)damage;
            Player.GetInstance().AddHealth(-(int)damage, true, mElement, null, this, 0, null, false, false);
		}
		else
		{
			// A miss clones the scene object named DamageLabel and shows a red MISS that floats
			// upward and is destroyed after 1.5 seconds.
			Vector3 playerPos = Player.GetInstance().CurrentPosition();
			playerPos.z = -60f;
			
			GameObject DamageLabel = Instantiate(GameObject.Find("DamageLabel"), playerPos, Quaternion.identity) as GameObject;
			DamageLabel.transform.parent = GameObject.Find("DamageLabel").transform.parent;
			DamageLabel.transform.position = new Vector3(playerPos.x, playerPos.y, -110f);
			DamageLabel.transform.localPosition = new Vector3(DamageLabel.transform.localPosition.x, DamageLabel.transform.localPosition.y, -110);
			DamageLabel.transform.localScale = new Vector2( 50f, 50f );
			playerPos.y += 0.1f;
			DamageLabel.GetComponent<UISysFontLabel>().FontSize = 32;
			DamageLabel.GetComponent<UISysFontLabel>().Text = "MISS";
			DamageLabel.GetComponent<UISysFontLabel>().color = Color.red;
			iTween.MoveTo(DamageLabel, iTween.Hash("y", playerPos.y, "time", 2.0f));
			Destroy(DamageLabel, 1.5f);

			if( AudioManager.GetInstance() != null )
			{
				AudioManager.GetInstance().PlaySE("Miss", 1f, 1f, 0f, 0f);
			}

			// OnAttack skills fire here on a miss; the miss logs zero damage and clears attacked
			// so no counterattack follows.
			TriggerSkill("OnAttack");

            Player.GetInstance().UpdateBattleLog(this, 0, 0, null, false);

			attacked = false;
		}
	}
	
	/// <summary>
	/// Starts a direct attack: sets the attack state, registers this enemy with the player, makes
	/// sure it is queued and starts the attack animation sequence.
	/// </summary>
	void AttackPlayer()
	{
		attacked = true;
        Labyrinth.GetInstance().gameState = GameState.EnemyAttack;
		Player.GetInstance().SetAttackingEnemy( this );
        if (!Labyrinth.GetInstance().mActorQueue.Contains(gameObject))
        {
            Labyrinth.GetInstance().QueueActor(gameObject);
        }
        enemyAttackAnimationController.StartAttackSequence();
	}

	/// <summary>
	/// Plays an element effect on the player's tile.
	/// </summary>
	void ShowParticle(Element e)
	{
	    TopUIEffectController topUIEffectController = (TopUIEffectController)FindObjectOfType(typeof(TopUIEffectController));
		topUIEffectController.ShowEffect(Player.GetInstance().row, Player.GetInstance().col, e);
	}

	/// <summary>
	/// Rolls every skill bound to the trigger. A skill qualifies when health over max health is at
	/// or below its requirement (0.5 means half health or less, 1.0 any time), a roll from 0 to
	/// 1.01 is at or below its chance, and its use count is 0 (unlimited) or above the uses so far.
	/// A qualifying skill counts one use and starts the invocation animation.
	/// </summary>
	void TriggerSkill( string inTrigger )
	{
		for( int i = 0; i < mEnemyData.enemySkills.Count; i++ )
		{
			if( mEnemyData.enemySkills[i].enemySkillTrigger.Equals( inTrigger ) )
			{
				if( (float)mHealth/(float)mMaxHealth <= mEnemyData.enemySkills[i].enemySkillHealthRequirement )
				{
					float randomNumber = UnityEngine.Random.Range( 0f, 1.01f );
					if( randomNumber <= mEnemyData.enemySkills[i].enemySkillChance )
					{
						if( mEnemyData.enemySkills[i].enemySkillUseCount == 0 
						|| mEnemyData.enemySkills[i].enemySkillUseCount > mSkillUsage[i] )
						{
							// Grows the enemy 10 percent over 0.5 seconds, then iTween calls
							// PlayInvocationEffect.
							Vector3 scale = gameObject.transform.localScale;
							scale.x *= 1.1f;
							scale.y *= 1.1f;
							iTween.ScaleTo(gameObject, iTween.Hash("x", scale.x, "y", scale.y, "isLocal", true, "time", 0.5f, "OnCompleteTarget", gameObject, "OnComplete", "PlayInvocationEffect"));
							mSkillUsage[i] += 1;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Spawns the invocation effect beside the enemy at z -300, destroys it when it ends and then
	/// shrinks the enemy back.
	/// </summary>
	void PlayInvocationEffect()
	{
		GameObject invocation = Instantiate(Labyrinth.GetInstance().invocationEffect) as GameObject;
		invocation.transform.parent = transform.parent;
		invocation.transform.localScale = new Vector3(1f, 1f, 1f);
		Vector3 pos = transform.localPosition;
		pos.z = -300f;
		invocation.transform.localPosition = pos;
		invocation.GetComponent<SsSprite>().DestroyAtEnd = true;
		invocation.GetComponent<SsSprite>().AnimationFinished = new SsSprite.AnimationCallback( 
         delegate( SsSprite sender )
         {
         	FinishMonsterAnimation();
         } );
	}

	/// <summary>
	/// Shrinks by 0.9 over 0.5 seconds after a 2 second delay.
	/// </summary>
	void FinishMonsterAnimation()
	{
		Vector3 scale = gameObject.transform.localScale;
		scale.x *= 0.9f;
		scale.y *= 0.9f;
		iTween.ScaleTo(gameObject, iTween.Hash("x", scale.x, "y", scale.y, "isLocal", true, "time", 0.5f, "delay", 2.0f));
	}

	/// <summary>
	/// Ends an action. An enemy marked for destruction releases the actor queue at once; otherwise
	/// Update does it 0.1 seconds later, also refreshing the labyrinth and triggering the player's
	/// counter.
	/// </summary>
	public void FinishAnimation()
	{
		mbImageAdjusted = false;

		if(Player.GetInstance() != null )
			Player.GetInstance().SetAttackingEnemy( null );

		UpdateLabels();
		
		if( mbSetDestroy )
		{
			mbAttacking = false;
			mbActioning = false;

			UpdateLabels();
			Labyrinth.GetInstance().FinishActorAction( gameObject );
		}
		else
		{
			finishActiveStateDelay = 0.1f;
		}
	}

	/// <summary>
	/// Computes the position Update gives the enemy once its image is loaded, without moving it.
	/// Extra size only shifts it when the texture is wider than 170 or taller than 100: width 2
	/// with x scale 194 adds 68 - 2 = 66, and height 2 with y scale 156 subtracts 119 + 2 = 121.
	/// </summary>
	public Vector3 GetMonsterCenterPosition()
	{
		MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(mMonsterID);

		Vector3 pos = mParentTile.transform.localPosition;
		pos.y -= 58f;

		if( monsterTexture.transform.localScale.x > 170.0f )
		{
			pos.x += 68f * (monsterArchetype.mWidth - 1) - (monsterTexture.transform.localScale.x - 170.0f)/12.0f;
		}
		if( monsterTexture.transform.localScale.y > 100.0f )
		{
			pos.y -= 119f * (monsterArchetype.mHeight - 1) + (monsterTexture.transform.localScale.y - 100.0f)/28.0f;
		}

		float z = -30f - -10f * ((this.transform.localPosition.y - 47f + 348f) / 696f);
		pos.z = z;
		
		return pos;
	}

	/// <summary>
	/// Places the stats group on the enemy with local z 0 and, unless inbMoved, raises it by 58 ×
	/// height plus (y scale - 100) / 20; height 1 and y scale 140 give 60. The wait pivot and
	/// health group then follow texture size, so an x scale of 200 puts the pivot at x 32.
	/// </summary>
	public void ResetStatsGroupPosition(bool inbMoved = false)
	{
		MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(mMonsterID);

		Vector3 pos = transform.position;
		mStatsGroup.transform.position = transform.position;
		pos = mStatsGroup.transform.localPosition;
		pos.z = 0f;
		mStatsGroupOffset = 58f * monsterArchetype.mHeight + (this.monsterTexture.transform.localScale.y - 100.0f) / 20f;

		if( !inbMoved )
		{
			pos.y += mStatsGroupOffset;
		}
		
		mStatsGroup.transform.localPosition = pos;
		
		mStatsGroup.transform.Find("WaitPivot").transform.localPosition = new Vector3( 
			30 + (this.monsterTexture.transform.localScale.x - 170.0f)/15f, 
			20 + (this.monsterTexture.transform.localScale.y - 100.0f)/28f, 
			0f );
		
		mStatsGroup.transform.Find("EnemyHealthGroup").transform.localPosition = new Vector3( -43f, -60 - (this.monsterTexture.transform.localScale.y - 100f) / 28f, 0f );
	}

	/// <summary>
	/// iTween completion for the hit shake; clearing the flag makes Update lay the image out again
	/// after the shake moved it.
	/// </summary>
	void FinishShake()
	{
		mbImageAdjusted = false;
	}

    EnemyAttackAnimationController enemyAttackAnimationController;

    /// <summary>
    /// False until Update has laid out the loaded image; OpenTile, FinishAnimation and FinishShake
    /// clear it to redo the layout.
    /// </summary>
    public bool mbImageAdjusted = false;

	/// <summary>
	/// Runs the one-time image layout once the texture has loaded, then counts down the end of an
	/// action.
	/// </summary>
	void Update()
	{
		if(mbImageAdjusted == false && monsterTexture.IsLoaded() == true)
		{
			MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(mMonsterID);

			mbImageAdjusted = true;

			this.transform.localScale = new Vector3(1f, 1f, 1f);
			// The z below is taken from the y after this 58 unit drop; x and y themselves are then
			// replaced from the parent tile.
			transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y - 58f, transform.localPosition.z);

			
			Vector3 pos = mParentTile.transform.localPosition;
			pos.y -= 58f;

			if( monsterTexture.transform.localScale.x > 170 )
			{
				pos.x += 68f * (monsterArchetype.mWidth - 1) - (monsterTexture.transform.localScale.x - 170.0f)/12.0f;
			}
			if( monsterTexture.transform.localScale.y > 100.0f )
			{
				pos.y -= 119f * (monsterArchetype.mHeight - 1) + (monsterTexture.transform.localScale.y - 100.0f)/28.0f;
			}
			
			float z = -30f - -10f * ((this.transform.localPosition.y - 47f + 348f) / 696f);
			pos.z = z;
			transform.localPosition = pos;

			// The shadow height follows the texture: a y scale of 160 puts it 20 units up.
			Vector3 shadowPos = monsterShadow.transform.localPosition;
			shadowPos.y = 0;
			shadowPos.y += monsterTexture.transform.localScale.y/8f;
			monsterShadow.transform.localPosition = shadowPos;
			
			ResetStatsGroupPosition(false);
		}
		
		
		// When the delay from FinishAnimation runs out, the action is closed and the labyrinth
		// refreshed, and if attacked is still set (a direct attack that hit) the player's counter
		// runs.
		if( finishActiveStateDelay > 0f )
		{
			finishActiveStateDelay -= Time.deltaTime;
			if( finishActiveStateDelay <= 0f )
			{
				mbAttacking = false;
				mbActioning = false;
				UpdateLabels();
				Labyrinth.GetInstance().FinishActorAction(gameObject);
				Labyrinth.GetInstance().UpdateLabyrinth(true);

				if(attacked == true)
				{
					Player.GetInstance().CalculateCounter(this);
				}

				attacked = false;
			}
		}
	}
	
	/// <summary>
	/// Names the table enemy_, the monster ID and a random number below 99999999 on first use; a
	/// later call sets the existing global to nil and creates an empty table, which drops any
	/// stored script state.
	/// </summary>
	void InitializeLuaTable()
	{
		if( string.IsNullOrEmpty(enemyLuaTableName) )
		{
			enemyLuaTableName = "enemy_" + mEnemyData.monsterID + "_" + Random.Range(0, 99999999);
		}
		else
		{
			PLLuaManager.GetInstance().luaContext.DoString(enemyLuaTableName + " = nil");
		}

		PLLuaManager.GetInstance().luaContext.DoString(enemyLuaTableName + " = {}");
	}

    /// <summary>
    /// Builds the gambit from the Lua path EnemySkills.&lt;skill ID&gt;.&lt;event&gt;. Nothing
    /// changes when battle scripts are not loaded or the current gambit is still running; otherwise
    /// the old component is destroyed immediately so only the new one is on the object.
    /// </summary>
    internal void CreateGambitPlayerForAction(string eventName)
	{
		string enemySkillID = mEnemyData.enemySkillID;
		string luaTableName = "EnemySkills." + enemySkillID + "." + eventName;
		if( !PLLuaManager.GetInstance().GetBoolValue("isLoadedBattleScripts", false) ){
			return;
		}
		gambitPlayer = gameObject.GetComponent(typeof(GambitPlayer)) as GambitPlayer;
		if( gambitPlayer )
		{
			if( gambitPlayer.Running )
			{
				return;
			}
			
			DestroyImmediate(gambitPlayer);
		}

		gambitPlayer = gameObject.AddComponent<GambitPlayer>();

		if( PLLuaManager.GetInstance().luaContext.GetTable(enemyLuaTableName) == null )
		{
			InitializeLuaTable();
		}
		
		gambitPlayer.InitCommandWithLua(luaTableName, enemySkillID, enemyLuaTableName);

		// An empty command list leaves gambitPlayer null so ExecuteAction uses AttackPlayer.
		if( gambitPlayer != null && gambitPlayer.commands != null && gambitPlayer.commands.Length == 0 )
		{
			gambitPlayer = null;
		}
	}
	
	/// <summary>
	/// Same as CreateGambitPlayerForAction but always reads EnemySkills.ConfuseAttack.&lt;event&gt;
	/// and does not check that battle scripts are loaded.
	/// </summary>
	internal void CreateGambitConfuseAttack(string eventName)
    {
   		string enemySkillID = mEnemyData.enemySkillID;
		string luaTableName = "EnemySkills.ConfuseAttack" + "." + eventName;
		
		gambitPlayer = gameObject.GetComponent(typeof(GambitPlayer)) as GambitPlayer;
		if( gambitPlayer )
		{
			if( gambitPlayer.Running )
			{
				return;
			}
			
			DestroyImmediate(gambitPlayer);
		}

		gambitPlayer = gameObject.AddComponent<GambitPlayer>();
		
		if( PLLuaManager.GetInstance().luaContext.GetTable(enemyLuaTableName) == null )
		{
			InitializeLuaTable();
		}
		
		gambitPlayer.InitCommandWithLua(luaTableName, enemySkillID, enemyLuaTableName);

		if( gambitPlayer != null && gambitPlayer.commands != null && gambitPlayer.commands.Length == 0 ) 
		{
			gambitPlayer = null;
		}
    }

	/// <summary>
	/// Removes the enemy without rewards or logging: it is hidden and marked for destruction, and
	/// drops still spawn. The last boss starts the boss chest sequence; other drops become a chest
	/// on the tile, or on a random child tile when the tile also holds stairs, and the stairs type
	/// is restored.
	/// </summary>
	public void DestroyWithoutJSON()
	{
		setDestroy = true;
		mStatsGroup.SetActive(false);
		monsterTexture.gameObject.SetActive(false);
					
		if( hasDropItem )
		{
			if (mbIsBoss && !Labyrinth.GetInstance().HasOtherBosses()) 
			{
				StartCoroutine ("ShowBossChest");
			}
			else 
			{
				Tile dropTile = mParentTile;
				if (mParentTile.GetObjectsOfType (TileObjectType.StairsDown).Count > 0) {
					if (mParentTile.mChildTiles.Count > 0) {
						dropTile = mParentTile.mChildTiles [Random.Range (0, mParentTile.mChildTiles.Count)].GetComponent<Tile> ();
					}				
				}

				dropTile.createTileObjectType = TileObjectType.Chest;
				GameObject newTileObject = TileObjectFactory.GetInstance ().CreateTileObjectFromType (dropTile, TileObjectType.Chest, false);
				TileChest tileChest = newTileObject.GetComponent<TileChest> ();
				
				if (tileChest != null) {
					tileChest.SetupAppearTreasureID (false);
				}
			}
			
			if (mParentTile.GetObjectsOfType (TileObjectType.StairsDown).Count > 0) {
				mParentTile.createTileObjectType = TileObjectType.StairsDown;
			}
		}
	}

	/// <summary>
	/// Runs this enemy's turn. Returns at once while already acting, ends the turn on raid turn
	/// over, and ends it without acting while waking, while the player changes floor or when dead.
	/// </summary>
	public void ExecuteAction()
	{
		if( mbActioning )
		{
			return;
		}

		if( Labyrinth.GetInstance().IsRaidTurnOver() ) 
		{
			Labyrinth.GetInstance().FinishActorAction( gameObject );
			return;
		}
		
		if( !mbWaking && !Player.GetInstance().movingNextFloor && !IsDead() )
		{
			if(!mbIsClone)
				CreateGambitPlayerForAction("OnTurn");

			bool isKillMove = false;
			// A kill move means the player's current target is this enemy and the first battle
			// result would take its health below zero, which holds back a pending attack: health
			// 10 against a final attack of 12 suppresses it.
			if(Player.GetInstance().mCurrentTarget == this && Player.GetInstance().mLastBattleResults.Count > 0 &&  health - Player.GetInstance().mLastBattleResults[0].finalAttack < 0)
				isKillMove = true;
			
			Buff confuseBuff = null;
			foreach(Buff iBuff in mBuffs)
			{
				if(iBuff.buffType == "GBBuffConfuse")
				{
					confuseBuff = iBuff;
					break;
				}
			}

			// A confused enemy with sanity of 1 or more attacks normally. Below that, a roll from
			// 0.01 to 1 at or above sanity runs the OnPlayrAttack gambit, else OnEnemyAttack;
			// sanity 0.3 picks the first about 70 percent of the time.
			if(null != confuseBuff)
			{
				// 混乱
				mbActioning = true;

				if(confuseBuff.confuseSanity >= 1)
				{
					AttackPlayer();
					return;
				}
				else
				{
					if(Random.Range(0.01f, 1) >= confuseBuff.confuseSanity)
					{
						CreateGambitConfuseAttack("OnPlayrAttack");
					}
					else
					{
						CreateGambitConfuseAttack("OnEnemyAttack");
					}
					gambitPlayer.StartGambitSequence();
					gambitPlayer.gambitEndActionDelegate = delegate() {
						PLLuaManager.GetInstance().CallFunction(string.Format("EnemySkills.ConfuseAttack.OnFinish", mEnemyData.enemySkillID));
					};
				}
			}
			else if( mbAttacking && !isKillMove)
	        {
				// If the player is already dead the action just finishes so the queue moves on.
				if( Player.GetInstance().health <= 0 )
				{
					FinishAnimation();
				}
				else
				{

					Labyrinth.GetInstance().gameState = GameState.EnemyAttack;
					
					// A gambit with commands plays the Lua action; otherwise a plain attack runs.
					if( gambitPlayer != null && gambitPlayer.commandArray != null)
					{
						mbActioning = true;
	                    gambitPlayer.StartGambitSequence();
						gambitPlayer.gambitEndActionDelegate = delegate() {
							PLLuaManager.GetInstance().CallFunction(string.Format("EnemySkills.{0}.OnFinish", mEnemyData.enemySkillID));
						};
					}
					else
					{
						mbActioning = true;
						AttackPlayer();
					}
				}
	        }

            // An enemy still counting down ends its turn at once.
            if (mCurrentWaitTime > 0 && !mbAttacking)
            {
                Labyrinth.GetInstance().FinishActorAction(gameObject);
            }
		}
		else
		{
			Labyrinth.GetInstance().FinishActorAction(gameObject);
		}
	}
	
	/// <summary>
	/// True when any buff mutes the enemy.
	/// </summary>
	public bool IsMute()
	{
		bool mute = false;
		for( int i = 0; i < mBuffs.Count; i++ )
		{
			if( mBuffs[i].mbMute )
			{
				mute = true;
				break;
			}
		}
		return mute;
	}
	
	public bool IsConfused()
	{
		return FindBuffOfType( "GBBuffConfuse" ) != null;
	}

    public virtual bool IsDead()
    {
        return mHealth <= 0;
    }

    /// <summary>
    /// Returns false when already awake or waking. Otherwise clears Sleep, fires OnAwake skills
    /// unless the wake came from an enemy skill, and sets mbWaking. The animated path shows an
    /// exclamation caution, removes leftover fades so their callbacks cannot fire, and calls
    /// FinishWakeStart after 0.6 seconds; the quick path calls FinishWake directly.
    /// </summary>
    public bool WakeEnemy(bool inbFromEnemySkill = false, bool inbAnimated = true)
    {
        if (mbWaking || (mStatusEffects & StatusEffect.Sleep) == 0)
        {
            return false;
        }

        if ((mStatusEffects & StatusEffect.Sleep) != 0)
        {
            mStatusEffects &= ~StatusEffect.Sleep;

            if (!inbFromEnemySkill)
            {
                TriggerSkill("OnAwake");
            }

            mbWaking = true;
            if (inbAnimated)
            {
                mWaitLabelGroup.transform.localScale = new Vector3(1f, 1f, 1f);
                mWaitLabelGroup.transform.Find("StatusBalloon").GetComponent<UISprite>().spriteName = "InGame_MonsterBalloon_ExclamationMark";
                mWaitLabelGroup.transform.Find("StatusBalloon").GetComponent<UISprite>().MakePixelPerfect();
                mActiveLabelGroup.SetActive(false);
                mCautionLabelGroup.SetActive(true);


                TweenScale ts = mCautionLabelGroup.AddComponent<TweenScale>();
                ts.from = new Vector3(1f, 1f, 1f);
                ts.to = new Vector3(1.15f, 1.15f, 1f);
                ts.duration = kCautionTime;
                ts.eventReceiver = this.gameObject;

                while (mCautionLabelGroup.transform.Find("WakeUpLabelBadge").GetComponent<TweenAlpha>())
                {
                    Object.DestroyImmediate(mCautionLabelGroup.transform.Find("WakeUpLabelBadge").GetComponent<TweenAlpha>());
                }
                TweenAlpha ta = mCautionLabelGroup.transform.Find("WakeUpLabelBadge").gameObject.AddComponent<TweenAlpha>();
                ta.from = 0.001f;
                ta.to = 1f;
                ta.duration = kCautionTime;

                ta = mCautionLabelGroup.transform.Find("WakeUpLabelBadge").gameObject.AddComponent<TweenAlpha>();
                ta.from = 1f;
                ta.to = 0.001f;
                ta.duration = 0.1f;

                ta.delay = 0.5f;
                ta.callWhenFinished = "FinishWakeStart";
                ta.eventReceiver = this.gameObject;
            }
            else
            {
                FinishWake();
            }

			UpdateLabels();
            return true;
        }
		else {
        return false;
		}
    }

    /// <summary>
    /// Swaps the caution for the wake-up badge with a pop; the fade-in end calls FinishWakeFading
    /// to show the active label, and the fade-out after 0.45 seconds calls FinishWake.
    /// </summary>
    public void FinishWakeStart()
    {
        mCautionLabelGroup.SetActive(false);
        mActiveLabelGroup.transform.parent.GetComponent<TweenRotation>().enabled = false;
        mActiveLabelGroup.transform.parent.localRotation = new Quaternion(0f, 0f, 0f, 0f);

        mWaitLabelGroup.SetActive(false);
        mWakeUpLabelGroup.SetActive(true);

		TweenScale ts = mWakeUpLabelGroup.AddComponent<TweenScale>();
		ts.from = new Vector3(1f, 1f, 1f);
		ts.to = new Vector3(1.5f, 1.5f, 1f);
        ts.duration = kWakeTime;

		TweenAlpha ta = mWakeUpLabelGroup.transform.Find("WakeUpLabelBadge").gameObject.AddComponent<TweenAlpha>();
		ta.from = 0.5f;
		ta.to = 1f;
		ta.duration = 0.075f;
		ta.callWhenFinished = "FinishWakeFading";
		ta.eventReceiver = this.gameObject;

		ta = mWakeUpLabelGroup.transform.Find("WakeUpLabelBadge").gameObject.AddComponent<TweenAlpha>();
		ta.from = 1f;
        ta.to = 0.001f;
		ta.duration = 0.1f;
		ta.delay = kWakeTimeHang + kWakeTime;
		ta.callWhenFinished = "FinishWake";
		ta.eventReceiver = this.gameObject;

        UpdateLabels();
    }

	void FinishWakeFading()
    {
        mActiveLabelGroup.SetActive(true);
    }

    /// <summary>
    /// Adds the idle animation to the first child, clears mbWaking and refreshes labels. An attack
    /// that became due during the wake is queued, and the queue resumes only when the player is not
    /// attacking and the boss UI has finished.
    /// </summary>
    void FinishWake()
    {
        transform.GetChild(0).gameObject.AddComponent<EnemyWaitingAnimation>();

        mbWaking = false;

        mWakeUpLabelGroup.SetActive(false);

        UpdateLabels();

        if (mbAttacking)
        {
            if (!Labyrinth.GetInstance().mActorQueue.Contains(gameObject))
            {
                Labyrinth.GetInstance().QueueActor(gameObject);
            }
        }

        if (Labyrinth.GetInstance().gameState != GameState.PlayerAttacking
        && Labyrinth.GetInstance().mBossUIGroup.GetComponent<BossUIController>().mbFinished == true)
        {
            Labyrinth.GetInstance().ActivateQueue();
        }
    }

	/// <summary>
	/// Plays the same caution pop as a wake while the enemy stays asleep; FinishSafe then shows the
	/// question mark balloon. Both do nothing once the enemy is awake or waking.
	/// </summary>
	public void PlaySafe()
	{
	    if (mbWaking || (mStatusEffects & StatusEffect.Sleep) == 0)
	    {
	        return;
	    }
		
		mWaitLabelGroup.transform.localScale = new Vector3(1f, 1f, 1f);
		mWaitLabelGroup.transform.Find("StatusBalloon").GetComponent<UISprite>().spriteName = "InGame_MonsterBalloon_ExclamationMark";
		mWaitLabelGroup.transform.Find("StatusBalloon").GetComponent<UISprite>().MakePixelPerfect();
		mActiveLabelGroup.SetActive(false);
		mCautionLabelGroup.SetActive(true);
		
		
		TweenScale ts = mCautionLabelGroup.AddComponent<TweenScale>();
		ts.from = new Vector3(1f, 1f, 1f);
		ts.to = new Vector3(1.15f, 1.15f, 1f);
		ts.duration = kCautionTime;
		ts.eventReceiver = this.gameObject;

		TweenAlpha ta = mCautionLabelGroup.transform.Find("WakeUpLabelBadge").gameObject.AddComponent<TweenAlpha>();
		ta.from = 0.001f;
		ta.to = 1f;
		ta.duration = kCautionTime;
		
		ta = mCautionLabelGroup.transform.Find("WakeUpLabelBadge").gameObject.AddComponent<TweenAlpha>();
		ta.from = 1f;
		ta.to = 0.001f;
		ta.duration = 0.1f;
		
		ta.delay = 0.5f;
		ta.callWhenFinished = "FinishSafe";
		ta.eventReceiver = this.gameObject;
    }

	void FinishSafe()
	{
	    if (mbWaking || (mStatusEffects & StatusEffect.Sleep) == 0)
	    {
	        return;
	    }
		
		mWaitLabelGroup.transform.Find("StatusBalloon").GetComponent<UISprite>().spriteName = "InGame_MonsterBalloon_QuestionMark";
		mWaitLabelGroup.transform.Find("StatusBalloon").GetComponent<UISprite>().MakePixelPerfect();
		mActiveLabelGroup.transform.parent.gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
		mWaitLabelGroup.SetActive(true);
		mCautionLabelGroup.SetActive(false);
	}

    /// <summary>
    /// Returns true only when an awake enemy was put to sleep.
    /// </summary>
    public bool SleepEnemy()
    {
        if ((mStatusEffects & StatusEffect.Sleep) == 0)
        {
            mStatusEffects |= StatusEffect.Sleep;
			UpdateLabels();
            return true;
        }
        return false;
    }

	/// <summary>
	/// Decides whether this defeat gives the player the floor key. A tile that holds the key always
	/// gives it. Otherwise the key is refused when a key tile turns up in the scan, and granted
	/// when no enemies remain, when battles equal the enemy tile count, when that count is zero, or
	/// by a random roll.
	/// </summary>
	public void CalculateKey()
	{
		if( !Player.GetInstance().mbHasKey )
		{
			Debug.Log("Player does not have key.");
			bool getKey = mParentTile.mbHasKey;
			
			if( !getKey )
			{
				Labyrinth labyrinthInstance = Labyrinth.GetInstance();
				bool mHasKeyFound = false;
                int num_keys = 0;
                // Defeats already logged on this floor plus this one.
                int num_battles = InGameLogManager.GetInstance().GetLabyrinthAction().GetNumDefeatedEnemies(Player.GetInstance().floorNumber - 1) + 1;
                int enemy_existed = 0;

				// This scans the whole 5 x 6 board. enemy_existed counts unopened enemy tiles and
				// live enemies. num_keys counts enemy tiles, and the scan stops once a key tile is
				// seen.
				for(int x = 0; x < Labyrinth.kNumRows; x++)
				{
					for(int y = 0; y < Labyrinth.kNumCols; y++)
					{
						Tile tile = labyrinthInstance.mTiles[x, y].GetComponent<Tile>();

						if(tile.mTileData.m > -1 && !tile.open)
						{
							enemy_existed += 1;
						}
						else if (tile.GetObjectsOfType(TileObjectType.Enemy).Count > 0 && tile.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>().health > 0)
						{
							enemy_existed += 1;
						}

						if(tile.mTileData.m > -1)
						{
                            num_keys += 1;
                            if (tile.mbHasKey)
                            {
                                mHasKeyFound = true;
                                break;
                            }
						}
					}

                    if (mHasKeyFound)
                    {
                        break;
                    }
				}
                // Example: 3 battles and 5 enemy tiles; the count becomes 4, the ratio 0.75, and
                // with a Lua threshold of 0.5 a roll between 0.5 and 1 grants the key about half
                // the time.
                if (num_keys > 2)
                {
                    num_keys -= 1;
                }

				if(!mHasKeyFound)
				{
					if ( enemy_existed == 0 
						|| num_battles == num_keys 
						|| num_keys <= 0 
						|| UnityEngine.Random.Range((float)PLLuaManager.GetInstance().luaContext.GetNumber("_testGateKeeperThreshold"), 1.0f) <= (float)num_battles / (float)num_keys 
						)
					{
						getKey = true;
					}
				}
				Debug.Log (num_battles.ToString () + "/" + num_keys.ToString());
			}
			
			// Granting sets the player's key flag, removes the boss fog marker and plays the gate
			// effect on the first stairs tile.
			if( getKey )
			{
				Debug.Log ("Player given key.");
				parentTile.DestroyBossFogIndicator();

				Player.GetInstance().mbHasKey = true;
				
				List<GameObject> stairsTiles = Labyrinth.GetInstance().GetTilesWithTileDataType(">"); 
				if(stairsTiles.Count > 0) {
					stairsTiles[0].GetComponent<Tile>().GetComponent<GateKeeperEffectController>().ShowGateEffectAnimation(mParentTile.gameObject);
				}
				else {
					Debug.Log ("Could not find stairs.");
				}
			}
			else 
			{
				Debug.Log ("Player not given key.");
			}
		}
	}
	
	/// <summary>
	/// Compares the player's current attacking monster with this enemy's element and shows the
	/// damage up marker, the damage down marker or neither; tweens are reset so the marker animates
	/// again. Skipped with no player monsters or when dead.
	/// </summary>
	public void UpdateElementBonus()
	{
		if (Player.GetInstance().monsters.Count == 0 || IsDead()) {
			return;
		}
		
		Monster playerMonster = Player.GetInstance().monsters[Player.GetInstance().mCurrentMonsterAttackElementIndex].GetComponent<Monster>();
		
		if (MonsterManager.ElementStrongAgainst(playerMonster.mElement, this.mElement))
		{
			mDamageUpObject.GetComponent<TweenAlpha>().Reset();
			mDamageUpObject.GetComponent<TweenPosition>().Reset();
			mDamageUpObject.gameObject.SetActive(true);
			mDamageDownObject.gameObject.SetActive(false);
		}
		else if (MonsterManager.ElementStrongAgainst(this.mElement, playerMonster.mElement))
		{
			mDamageDownObject.GetComponent<TweenAlpha>().Reset();
			mDamageDownObject.GetComponent<TweenPosition>().Reset();
			mDamageDownObject.gameObject.SetActive(true);
			mDamageUpObject.gameObject.SetActive(false);
		}
		else
		{
			mDamageDownObject.gameObject.SetActive(false);
			mDamageUpObject.gameObject.SetActive(false);
		}
	}
	
	
	
	/// <summary>
	/// Linear search of the labyrinth's enemy objects; null or an enemy not in that list gives
	/// false.
	/// </summary>
	public static bool IsValidInstance(Enemy enemyPointer)
	{
		if (enemyPointer == null) {
			Debug.Log("Enemy.sc : IsValidPointer() : null pointer");
			return false;
		}
		
		List<GameObject> enemies = Labyrinth.GetInstance().GetTileObjectsOfType(TileObjectType.Enemy);
		for (int i = 0; i < enemies.Count; ++i)
		{
			Enemy enemy = enemies[i].GetComponent<Enemy>();
			if (enemy == enemyPointer)
			{
				return true;
			}
		}
		Debug.Log("Enemy.sc : IsValidPointer() : invalid pointer");
		return false;
	}
	
	/// <summary>
	/// Applies damage (negative) or healing (positive), ignored for stale instances or at zero
	/// health. Any change while the player is visible wakes the enemy; a fresh wake adds one turn
	/// and the UpdateWaitTime call at the end takes it off again for an enemy not yet attacking, so
	/// 3 goes to 4 and back to 3.
	/// </summary>
	public virtual void AddHealth(int inHealth, bool inbManualDamageCounter = false, Element inElement = Element.None, bool isPlayerAttack = true, int inPlayerHealth = 0, string inSkillID = null, bool isCritical = false, bool inbIgnoreArmor = false, bool inbPlayShake = true, GameObject sender = null)
	{
		if (!IsValidInstance(this))
		{
			return;
		}
		
		if( mHealth <= 0 ) 
		{
			return;
		}

		bool isWake = false;
		if( !Player.GetInstance().invisible )
		{
        	isWake = WakeEnemy();

            if (isWake && !mbUpdatingWaitTime)
            {
                mCurrentWaitTime += 1;
            }
		}
		
		int d = inHealth;
		
		if( d < 0 ){
            // Removes running iTweens first so shakes do not stack.
            if (inbPlayShake)
            {
                while (this.GetComponent<iTween>() != null)
                {
                    DestroyImmediate(this.GetComponent<iTween>());
                }
                Hashtable hash = new Hashtable();
                hash.Add("x", Player.GetInstance().shakeEnemyScale.x);
                hash.Add("y", Player.GetInstance().shakeEnemyScale.y);
                hash.Add("time", 0.5f);
                hash.Add("delay", kMaxWaitScaleTime);
                hash.Add("OnComplete", "FinishShake");
                iTween.ShakePosition(gameObject, hash);
            }
            
			// Manual damage applies element rules. Light and Dark deal 1.5× when strong, 1×
			// against the same element and 0.9× otherwise; other elements deal 1.5× when strong
			// and 0.5× when weak. Armor is then added unless ignored and the result capped at -1.
			// Example: -20 when strong gives -30, and defense 8 leaves -22.
			if( inbManualDamageCounter )
			{
				if( inElement == Element.Dark || inElement == Element.Light )
				{
					if (MonsterManager.ElementStrongAgainst(inElement, mElement)) 
					{
						d = (int)(d * 1.5f);
					} 
					else if (inElement == mElement) 
					{
						d = (int)(d * 1.0f);
					}
					else
					{
						d = (int)(d * 0.9f);
					}
				}
				else if (MonsterManager.ElementStrongAgainst(inElement, mElement)) 
				{
					d = (int)(d * 1.5f); 
				} 
				else if (MonsterManager.ElementStrongAgainst(mElement, inElement)) 
				{
					d = (int)(d * 0.5f); 
				}

				if(!inbIgnoreArmor)
				{
					d += defense;
				}

				if( d > -1 ) d = -1;

				DamageInfo damageInfo = new DamageInfo();
				damageInfo.x = mParentTile.row;
				damageInfo.y = mParentTile.col;
				damageInfo.damage = -d;
				damageInfo.element = inElement;
				if (MonsterManager.ElementStrongAgainst(inElement, mElement)) 
				{
					damageInfo.affinity = 1; 
				} 
				else if (MonsterManager.ElementStrongAgainst(mElement, inElement)) 
				{
					damageInfo.affinity = -1; 
				}

				// Light or Dark hitting any other element is shown with affinity -1.
				if(inElement == Element.Light || inElement == Element.Dark)
				{
					if(mElement != Element.Light && mElement != Element.Dark)
					{
						damageInfo.affinity = -1; 
					}
				}
				Player.GetInstance().ShowAttackDamage(damageInfo);
			}
			// Every hit deals at least 1, and damage beyond the remaining health is cut: 5 health
			// against -22 records -22 as the last damage but applies -5.
			if( d > -1 ) d = -1;

			TriggerSkill("OnTakeDamage");

			mLastDamage = d;
			if( mHealth + d < 0 ) d = -mHealth;
		}
		else{
			TopUIEffectController.GetInstance().ShowHealEffect(mParentTile.row, mParentTile.col, d);
		}
		
		mHealth += d;
		mHealth = Mathf.Clamp(mHealth, 0, mMaxHealth);

		// A change of zero or less that leaves the enemy alive removes the first recoverType 2
		// inactive buff found from the end.
		if (mHealth > 0 && d <= 0)
		{
				for(int i = mBuffs.Count - 1; i >= 0; i--)
				{
					Buff buff = mBuffs[i];
					if(buff.buffType == "GBBuffInactive" && buff.recoverType == 2){
						mBuffs.Remove(buff);
						break;
					}
				}
		}

	    // Killing the last boss disables input at once; the rest of the defeat runs in the health
	    // bar's completion callback after the bar animates.
	    if (this.healthIndicator != null) {
			if( mHealth <= 0 && mbIsBoss && !Labyrinth.GetInstance().HasOtherBosses() && GameplayUIController.GetInstance() != null )
			{
				Labyrinth.GetInstance().mbVictory = true;
				GameplayUIController.GetInstance().EnableInput(false);
			}

			this.healthIndicator.SetHealthValue(mHealth, true, (Player.GetInstance().attackCounter >= 1), new System.Action(
	            delegate
	            {
	                // Defeat: hide and retype the enemy, fire the Lua event and OnKill skills,
	                // then pay out exp and gold. The coin effect shows gold / 10 coins rounded up,
	                // at most 30: 45 gold shows 5 and 500 shows 30.
	                if (mHealth <= 0)
	                {
	                    mbAttacking = false;
	                    monsterShadow.SetActive(false);
	                    this.mTileObjectType = TileObjectType.None;
	                    mStatsGroup.SetActive(false);
	                    enemyBubble.gameObject.SetActive(false);

	                    mWaitLabelGroup.transform.parent.gameObject.SetActive(false);

	                    mHealth = 0;

	                    PLLuaManager.GetInstance().RaiseEvent("OnEnemyDefeated", monsterID);
	                    TriggerSkill("OnKill");

	                    parentTile.GetComponent<Tile>().createTileObjectType = TileObjectType.None;
	                    Labyrinth.GetInstance().UpdateLabyrinth();

	                    if (mEnemyData.exp > 0)
	                    {
	                        Player.GetInstance().exp += mEnemyData.exp;
	                        Vector3 iconpos = new Vector3(mStatsGroup.transform.position.x, mStatsGroup.transform.Find("WaitPivot").transform.position.y, 0f);
	                        TopUIEffectController.GetInstance().ShowExperienceEffect(iconpos, mEnemyData.exp);
	                    }

	                    if (mEnemyData.gold > 0)
	                    {
	                        Player.GetInstance().AddMoney(mEnemyData.gold, true);
							
							FiveRocksUnity.FiveRocks.TrackEvent("アセット", "ゴールド獲得", 
							                                    Labyrinth.GetInstance().mJSONLabyrinthData.region_id + ":" +
							                                    Labyrinth.GetInstance().mJSONLabyrinthData.name + ":" +
							                                    Labyrinth.GetInstance().mJSONLabyrinthData.id
							                                    , "", (long)mEnemyData.gold);
	                        GameObject coinEffect = TopUIEffectController.GetInstance().ShowCoinEffect(mParentTile.row, mParentTile.col, Mathf.Min(Mathf.Ceil(mEnemyData.gold / 10f), 30f));
	                        MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(mMonsterID);
	                        var pos = coinEffect.transform.localPosition;
	                        pos.x += (monsterArchetype.mWidth - 1) * 58f;
	                        pos.y -= (monsterArchetype.mHeight - 1) * 58f;
	                        coinEffect.transform.localPosition = pos;
	                        if (AudioManager.GetInstance() != null)
	                        {
	                            AudioManager.GetInstance().PlaySE("PickupCoin", 1f, 1f, 0f, 0f);
	                        }
	                    }
	                    
	                    // Stairs under the enemy are enabled if the player holds the key,
	                    // otherwise recorded to appear later.
	                    if( mParentTile.GetObjectsOfType(TileObjectType.StairsDown).Count > 0 )
	                    {
	                        if (Player.GetInstance().mbHasKey)
	                        {
	                            mParentTile.GetObjectsOfType(TileObjectType.StairsDown)[0].GetComponent<StairsDown>().EnableStairs(false);
	                        }
	                        else
	                        {
	                            mParentTile.createTileObjectType = TileObjectType.StairsDown;
	                        }
	                    }

                        int appearDropItemId = -1;
	                    // The last boss with drops waits in the shared list for the boss chest
	                    // sequence; other drops become a chest, moved to a random child tile when
	                    // the main tile holds stairs.
	                    if (hasDropItem)
	                    {
	                        if (mbIsBoss && !Labyrinth.GetInstance().HasOtherBosses())
	                        {
	                            showBossChestList.Add(this);
	                            StartCoroutine("ShowBossChest");
	                        }
	                        else
	                        {
	                            Tile dropTile = mParentTile;
	                            if (mParentTile.GetObjectsOfType(TileObjectType.StairsDown).Count > 0)
	                            {
	                                if (mParentTile.mChildTiles.Count > 0)
	                                {
	                                    dropTile = mParentTile.mChildTiles[Random.Range(0, mParentTile.mChildTiles.Count)].GetComponent<Tile>();
	                                }
	                            }

	                            dropTile.createTileObjectType = TileObjectType.Chest;
	                            GameObject newTileObject = TileObjectFactory.GetInstance().CreateTileObjectFromType(dropTile, TileObjectType.Chest);
	                            TileChest tileChest = newTileObject.GetComponent<TileChest>();
	                            if (tileChest != null)
	                            {
	                                tileChest.SetupAppearTreasureID(false);
                                    appearDropItemId = tileChest.appearTreasureID;
	                            }
	                        }
	                        if (mParentTile.GetObjectsOfType(TileObjectType.StairsDown).Count > 0)
	                        {
	                            mParentTile.createTileObjectType = TileObjectType.StairsDown;
	                        }
	                    }
						
		                    // The key roll is skipped on the last stage.
		                    if (Player.GetInstance().floorNumber != Labyrinth.GetInstance().mJSONLabyrinthData.stages.Count)
		                    {
		                        CalculateKey();
		                    }

		                    if (mParentTile.mChildTiles.Count > 0)
		                    {
		                        for (int i = 0; i < mParentTile.mChildTiles.Count; i++)
		                        {
		                            mParentTile.mChildTiles[i].GetComponent<Tile>().referenceTile = null;
		                        }
		                        mParentTile.mChildTiles.Clear();
		                    }

                            InGameLogManager.GetInstance().UpdateAppearMonster(mAppearMonsterID, appearDropItemId);

	                        // The final boss or sub-boss tints, shakes and smokes, then
	                        // FinishBossColor and FinishBossAnimation finish the sequence. A true
	                        // boss also hides the pause menu, fades every other enemy and opens
	                        // all closed tiles.
	                        if ((mbIsBoss || mbIsSubBoss) && !Labyrinth.GetInstance().HasOtherBosses())
	                        {
		                            // Boss Win
									Player.GetInstance().PlayVictoryAnimation( null );
		                            mStatsGroup.SetActive(false);

		                            BossUIController bc = Labyrinth.GetInstance().mBossUIGroup.GetComponent<BossUIController>();
		                            TweenColor tc = monsterTexture.gameObject.AddComponent<TweenColor>();
		                            tc.from = bc.kBossFromColor;
		                            tc.to = bc.kBossToColor;
                                    tc.duration = bc.kBossKillColorDuration;
		                            tc.callWhenFinished = "FinishBossColor";
		                            tc.eventReceiver = this.gameObject;

		                            Hashtable hashtable = new Hashtable();
		                            hashtable.Add("x", bc.kBossShakeAmount);
		                            hashtable.Add("y", bc.kBossShakeAmount);
		                            hashtable.Add("time", bc.kBossKillScaleDuration + bc.kBossKillColorDuration);
		                            iTween.ShakePosition(monsterTexture.gameObject, hashtable);

		                            GameObject smoke = Instantiate(mBossSmokePrefab) as GameObject;
		                            smoke.transform.parent = transform.parent;
		                            smoke.transform.localScale = new Vector3(1f, 1f, 1f);
		                            var pos = transform.localPosition;
		                            pos.y += 87f;
		                            pos.z = -1000.94f;
		                            smoke.transform.localPosition = pos;

		                            if (AudioManager.GetInstance() != null)
		                            {
		                                AudioManager.GetInstance().PlaySE("BossBeaten", 1f, 1f, 0f, 0f);
		                            }
		                            Labyrinth.GetInstance().mDyingEffect.SetActive(false);

		                            if (mbIsBoss)
		                            {
		                                PauseMenuUIController pc = Labyrinth.GetInstance().mMenuGroup.GetComponent<PauseMenuUIController>();
		                                if (pc != null)
		                                {
		                                    pc.Hide( false );
		                                }

		                                List<GameObject> enemyObjects = Labyrinth.GetInstance().GetTileObjectsOfType(TileObjectType.Enemy);
		                                for (int i = 0; i < enemyObjects.Count; i++)
		                                {
		                                    if (!enemyObjects[i].GetComponent<Enemy>().mbIsBoss)
		                                    {
		                                        enemyObjects[i].GetComponent<Enemy>().FadeOut();
		                                    }
		                                }

		                                List<GameObject> closedTiles = Labyrinth.GetInstance().GetClosedTiles();
		                                for (int i = 0; i < closedTiles.Count; i++)
		                                {
		                                    closedTiles[i].GetComponent<Tile>().OpenTile(false, true, false, false);
		                                }
		                            }
	                        }
	                        else
	                        {
	                            // Any other defeat puts smoke over the enemy, plays the player's
	                            // victory animation and fades the enemy out.
	                            GameObject smoke = Instantiate(deadSmokePrefab) as GameObject;
	                            smoke.transform.parent = transform.parent;
	                            smoke.transform.localScale = new Vector3(1f, 1f, 1f);
	                            var pos = transform.localPosition;
	                            pos.y += 87f;
	                            pos.z = -1000.94f;
	                            smoke.transform.localPosition = pos;

								Player.GetInstance().PlayVictoryAnimation( delegate(SsSprite SsSprite ) {
									Player.GetInstance().FaceCurrentDirection();
								} );
								
	                            FadeOut();
	                        }

	                        // The defeat popup lists gold and exp when each is positive, followed
	                        // by an analytics event.
	                        MonsterArchetype currentMonster = MonsterManager.GetInstance().GetMonsterArchetypeFromID(mMonsterID);
	                        string log = string.Format("*{0}* を倒した！", currentMonster.mName);
	                        if (mEnemyData.gold > 0 && mEnemyData.exp > 0)
	                        {
	                            log += string.Format("\n{0:#,0} ゴールドと {1:#,0} EXPを獲得した", mEnemyData.gold, mEnemyData.exp);
	                        }
	                        else if (mEnemyData.gold > 0)
	                        {
	                            log += string.Format("\n{0:#,0} ゴールドを獲得した", mEnemyData.gold);
	                        }
	                        else if (mEnemyData.exp > 0)
	                        {
	                            log += string.Format("\n{0:#,0} EXPを獲得した", mEnemyData.exp);
	                        }
	                        InGameUIController.GetInstance().ShowPopup(string.Empty, log);
							
							FiveRocksUnity.FiveRocks.TrackEvent("バトル", "討伐", 
							                                    Labyrinth.GetInstance().mJSONLabyrinthData.region_id + ":" +
							                                    Labyrinth.GetInstance().mJSONLabyrinthData.name + ":" +
							                                    Labyrinth.GetInstance().mJSONLabyrinthData.id
							                                    , mMonsterID + ":" + currentMonster.mName, (long)0);
	                }
	            })
	        );
		}

        // A surviving enemy woken by this hit ticks its wait time now, unless this call came from
        // UpdateWaitTime.
        if (this.mHealth > 0)
        {
            if (isWake && !mbUpdatingWaitTime)
            {
                UpdateWaitTime();
            }
        }


        // The player is the log source only for player attacks; the applied change d is logged as
        // the enemy's health change.
        Player sender_player = isPlayerAttack ? Player.GetInstance() : null;
        UpdateBattleLog(sender_player, inPlayerHealth, d, inSkillID, isCritical);

		UpdateLabels ();
	}

    /// <summary>
    /// Two seconds after the defeat a chest is made on the boss tile, its treasure logged, and it
    /// is moved over the centre of the boss sprite as an overlay; ClickBossChest then opens it.
    /// </summary>
    private IEnumerator ShowBossChest()
    {
		yield return new WaitForSeconds(2f);
		
		mParentTile.createTileObjectType = TileObjectType.Chest;
        GameObject newTileObject = TileObjectFactory.GetInstance().CreateTileObjectFromType(mParentTile, TileObjectType.Chest);
        TileChest tileChest = newTileObject.GetComponent<TileChest>();
		int treasure_id = -1;
        if (tileChest != null)
        {
            tileChest.SetupAppearTreasureID(true);
			treasure_id = tileChest.appearTreasureID;
            InGameLogManager.GetInstance().UpdateAppearTreasure( treasure_id );
        }

		Vector3 pos = new Vector3(GetCenterOfSpriteInWorldPosition().x, GetCenterOfSpriteInWorldPosition().y, tileChest.transform.position.z);
		tileChest.transform.position = pos;
		tileChest.isOverlay = true;

        StartCoroutine("ClickBossChest");
    }

    /// <summary>
    /// One second later the chest is opened automatically and FinishLabyrinth runs when opening
    /// finishes; with no chest it runs directly.
    /// </summary>
    private IEnumerator ClickBossChest()
    {
        yield return new WaitForSeconds(1f);
        if (mParentTile.GetComponent<Tile>().GetObjectsOfType(TileObjectType.Chest).Count > 0)
        {
            TileChest tileChest = mParentTile.GetComponent<Tile>().GetObjectsOfType(TileObjectType.Chest)[0].GetComponent<TileChest>();
            tileChest.didFinishOpenChestDelegate = delegate() {
                FinishLabyrinth();
            };
            tileChest.OnClick();
        }
        else
        {
            FinishLabyrinth();
        }
    }

	/// <summary>
	/// With a player source the result is MISS for zero change, CRITICAL or HIT; without one the
	/// target type is MONSTER with no result and no source monster, tile or buffs.
	/// </summary>
	public void UpdateBattleLog( Player inPlayer, int inPlayerHealth = 0, int inEnemyHealth = 0, string inSkillID = null, bool isCritical = false )
	{
		string sourceMonsterID = inPlayer != null ? inPlayer.monsters[inPlayer.mCurrentMonsterAttackElementIndex].GetComponent<Monster>().mMonsterData.mID : null;
		Tile sourceTilePos = inPlayer != null ? inPlayer.GetCurrentTile() : null;
		BattleLogTarget targetType = inPlayer != null ? BattleLogTarget.PLAYER : BattleLogTarget.MONSTER;
		BattleLogResult result = BattleLogResult.NONE;

		if(inPlayer != null)
		{
			if(inEnemyHealth == 0)
			{
				result = BattleLogResult.MISS; 
			}
			else
			{
				if(isCritical)
				{
					result = BattleLogResult.CRITICAL; 
				}
				else
				{
					result = BattleLogResult.HIT; 
				}
			}
		}
		
		List<Buff> sourceBuffs = inPlayer != null ? inPlayer.buffs : null;


		InGameLogManager.GetInstance().AddBattle(sourceMonsterID, appearMonsterID.ToString()
		                                         , sourceTilePos, parentTile, targetType, result
		                                         , inPlayerHealth, inEnemyHealth, inSkillID
		                                         , sourceBuffs, buffs);
	}

	/// <summary>
	/// In parallel, fades the enemy and its children to alpha 0 over 0.5 seconds and after 0.05
	/// seconds sends ShowVanishEffect.
	/// </summary>
	public void FadeOut()
	{
		if( AudioManager.GetInstance() != null )
		{
			AudioManager.GetInstance().PlaySE("EnemyBeaten", 1f, 1f, 0f, 0f);
		}

		float fadeDuration = 0.5f;
		var action = QUABERENActionSet.Action(
			QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(gameObject, fadeDuration, 0f),
			QUABERENActionSequential.Action(
				QUABERENActionDelay.Action(fadeDuration * 0.1f),
				QUABERENActionMessage.Action(gameObject, "ShowVanishEffect")
			)
		);
		action.Play();
	}

	/// <summary>
	/// Plays the one-shot vanish effect at the enemy, marks it for destruction, hides it and hands
	/// the effect to the fog colour controller.
	/// </summary>
	public void ShowVanishEffect()
    {
        GameObject vanishEffect = Instantiate(FileUtility.LoadResource("EnemyVanishing_Small_ssa")) as GameObject;
        vanishEffect.GetComponent<SsSprite>().PlayCount = 1;
        vanishEffect.GetComponent<SsSprite>().DestroyAtEnd = true;
        vanishEffect.transform.parent = transform.parent;
        Vector3 iconpos = transform.localPosition;
        iconpos.z = -200f;
        vanishEffect.transform.localPosition = iconpos;
        vanishEffect.transform.localScale = new Vector3(0.7f, 0.7f, 1f);

        setDestroy = true;
        mStatsGroup.SetActive(false);
        monsterTexture.gameObject.SetActive(false);

        FogColorController.GetInstance().AddTargetSprite(vanishEffect);
        FogColorController.GetInstance().UpdateColor();
    }
	
	/// <summary>
	/// True when the tile data has a soul, item or material string, or positive gold.
	/// </summary>
	public bool hasDropItem
	{
		get
		{
			if ((mParentTile.mTileData.dS != null) && (mParentTile.mTileData.dS.Length > 0)) {
				return true;
			}
			else if (mParentTile.mTileData.dG > 0) {
				return true;
			}
			else if ((mParentTile.mTileData.dI != null) && (mParentTile.mTileData.dI.Length > 0)) {
				return true;
			}
			else if ((mParentTile.mTileData.dM != null) && (mParentTile.mTileData.dM.Length > 0))
			{
				return true;
			}
			return false;
		}
	}
	
    /// <summary>
    /// Creates one drop in priority soul, item, material, then coin; unless inbDontClick it logs
    /// the appearance with no treasure and collects the drop through OnClick.
    /// </summary>
    private GameObject DropItem(bool inbDontClick = false)
    {
        GameObject result = null;
        if ((mParentTile.mTileData.dS != null) && (mParentTile.mTileData.dS.Length > 0))
        {
            mParentTile.createTileData = mParentTile.mTileData.dS;
            result = TileObjectFactory.GetInstance().CreateTileObjectFromType(mParentTile, TileObjectType.Soul);
            TileSoul tileSoul = result.GetComponent<TileSoul>();
            tileSoul.SetRarity(mParentTile.mTileData.dS);
        }
        else if ((mParentTile.mTileData.dI != null) && (mParentTile.mTileData.dI.Length > 0))
        {
            mParentTile.createTileData = mParentTile.mTileData.dI;
            result = TileObjectFactory.GetInstance().CreateTileObjectFromType(mParentTile, TileObjectType.Item);
        }
		else if( ( mParentTile.mTileData.dM != null ) && ( mParentTile.mTileData.dM.Length > 0 ) )
        {
            mParentTile.createTileData = mParentTile.mTileData.dM;
            result = TileObjectFactory.GetInstance().CreateTileObjectFromType(mParentTile, TileObjectType.Material);
            TileMaterial tileMaterial = result.GetComponent<TileMaterial>();
            tileMaterial.SetRarity(mParentTile.mTileData.dM);
        }
		else if (mParentTile.mTileData.dG > 0)
		{
			result = TileObjectFactory.GetInstance().CreateTileObjectFromType(mParentTile, TileObjectType.Coin, false);
		}
		
		if (result != null && !inbDontClick)
		{
			InGameLogManager.GetInstance().UpdateAppearMonster(mAppearMonsterID, -1);
			result.GetComponent<TileObject>().OnClick();
		}
        return result;
    }

    /// <summary>
    /// After the boss colour tween, scales the texture by kBossKillScale, calling
    /// FinishBossAnimation at the end, and fades it out in parallel after kBossAlphaDelay.
    /// </summary>
    void FinishBossColor()
    {
        BossUIController bc = Labyrinth.GetInstance().mBossUIGroup.GetComponent<BossUIController>();
        TweenScale ts = monsterTexture.gameObject.AddComponent<TweenScale>();
        ts.from = monsterTexture.transform.localScale;

        Vector3 to = monsterTexture.transform.localScale;
        to.x = to.x * bc.kBossKillScale;
        to.y = to.y * bc.kBossKillScale;

        ts.to = to;
        ts.duration = bc.kBossKillScaleDuration;
        ts.callWhenFinished = "FinishBossAnimation";
        ts.eventReceiver = this.gameObject;

        TweenAlpha ta = monsterTexture.gameObject.AddComponent<TweenAlpha>();
        ta.from = 1f;
        ta.to = 0f;
        ta.delay = bc.kBossAlphaDelay;
        ta.duration = bc.kBossAlphaDuration;
    }

    /// <summary>
    /// A sub-boss raises its Lua event, is marked for destruction and brings the theme music back
    /// 0.5 seconds into a fade. The last boss with drops does nothing here because the chest
    /// sequence finishes the labyrinth; anything else finishes after 1.5 seconds.
    /// </summary>
    void FinishBossAnimation()
    {
		if(mbIsSubBoss == true)
		{
			PLLuaManager.GetInstance().RaiseEvent("OnSubBossDefeated");
			
			setDestroy = true;
			Player.GetInstance().FaceCurrentDirection();
			AudioManager.GetInstance().FadeOutBGM(0.7f);
			
			QUABERENActionDelay.Action(0.5f).Play(delegate {
				Labyrinth.GetInstance().PlayBGMForCurrentTheme();
			});
		}
		else if (hasDropItem && mbIsBoss && !Labyrinth.GetInstance().HasOtherBosses())
        {
        }
        else
        {
            StartCoroutine("StartFinishLabyrinth");
        }
    }

    private IEnumerator StartFinishLabyrinth()
    {
        yield return new WaitForSeconds(1.5f);

        FinishLabyrinth();
    }

    /// <summary>
    /// Collects mNewBossItem as an overlay, then finishes.
    /// </summary>
    private void FinishItemAnimation()
    {
        mNewBossItem.GetComponent<TileObject>().isOverlay = true;
        mNewBossItem.GetComponent<TileObject>().OnClick();
        FinishLabyrinth();
    }

    /// <summary>
    /// Saves, marks for destruction and leaves the shared boss list. Only the last boss to leave
    /// re-enables input and finishes the labyrinth, either when the OnBossDefeated dialog ends or
    /// at once when RaiseEvent reports false.
    /// </summary>
    private void FinishLabyrinth()
    {
        SerializeManager.GetInstance().SaveGame();

		Debug.LogWarning("FinishLabyrinth");

        setDestroy = true;
        showBossChestList.Remove(this);
        if (showBossChestList.Count == 0)
        {
			if( GameplayUIController.GetInstance() != null )
			{
				GameplayUIController.GetInstance().EnableInput( true );
			}

            System.Action finishCallback = delegate() {
                Labyrinth.GetInstance().FinishLabyrinth(); 
            };
            
            PLLuaManager.GetInstance().SetDidFinishDialogDelegate(finishCallback);
            if (!PLLuaManager.GetInstance().RaiseEvent("OnBossDefeated")) {
                PLLuaManager.GetInstance().SetDidFinishDialogDelegate(null);
                finishCallback();
            }
        }
    }

	/// <summary>
	/// Ignored when dead or while the player acts. In selection mode the enemy becomes the selected
	/// object; otherwise, if the player may act and the tile is pathable, it becomes the target and
	/// flashes grey for 0.5 seconds and back.
	/// </summary>
	public override bool OnClick()
	{
		Player player = Player.GetInstance();
		if( IsDead() || Labyrinth.GetInstance().PlayerActioning() ) return false;

		if (player.selecting) {
			Labyrinth.GetInstance().selectedObject = gameObject;
			return false;
		}
		
		if( player.mbAllowAction && mParentTile.pathable)
		{
			player.SetTargetTile(mParentTile.gameObject, true);
			
			TweenColor re = gameObject.AddComponent<TweenColor>();
			re.from = UnityEngine.Color.white;
			re.to = UnityEngine.Color.gray;
			re.duration = 0.5f;
			re = gameObject.AddComponent<TweenColor>();
			re.from = UnityEngine.Color.gray;
			re.to = UnityEngine.Color.white;
			re.duration = 0.5f;
			re.delay = 0.5f;
		}
		return true;
	}

	/// <summary>
	/// True when the player's tile lies in the box one tile around the footprint, minus its four
	/// corners: row offset from -1 to mWidth, column offset from -1 to mHeight. For a 1 × 1 enemy
	/// at (r, c), (r - 1, c) touches and (r - 1, c - 1) does not.
	/// </summary>
	public bool IsContactPlayer()
	{
		Tile playerTile = Player.GetInstance().GetCurrentTile();
		if (playerTile != null)
		{
			Tile enemyTile = parentTile;
			MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterID);
			int distRow = playerTile.row - enemyTile.row;
			int distCol = playerTile.col - enemyTile.col;
			if (distRow <= 1 + (monsterArchetype.mWidth - 1) 
			    && distRow >= -1 
			    && distCol <= 1 + (monsterArchetype.mHeight - 1) 
			    && distCol >= -1)
			{
				bool cornerFlag = false;
				if( ( playerTile.row == enemyTile.row - 1 && playerTile.col == enemyTile.col - 1 ) 
				    || ( playerTile.row == enemyTile.row - 1 && playerTile.col == enemyTile.col + (1 + (monsterArchetype.mHeight - 1))  ) 
				    || ( playerTile.row == enemyTile.row + (1 + (monsterArchetype.mWidth - 1))  && playerTile.col == enemyTile.col - 1 ) 
				    || ( playerTile.row == enemyTile.row + (1 + (monsterArchetype.mWidth - 1))  && playerTile.col == enemyTile.col + (1 + (monsterArchetype.mHeight - 1))  ) )
				{
					cornerFlag = false;
				}
				else
				{	
					cornerFlag = true;
				}
				
				if(cornerFlag)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the name set in InitializeEnemy, or empty before it ran.
	/// </summary>
	public string GetEnemyCounterName()
	{
		if( mActiveLabelGroup != null )
			return mActiveLabelGroup.name;

		return string.Empty;
	}
	
	/// <summary>
	/// The first GBSwitchAttackElement buff with an element overrides the monster's own element.
	/// </summary>
	public Element GetAttackElement()
	{
		foreach( Buff iBuff in buffs )
		{
			if( iBuff.buffType == "GBSwitchAttackElement" && iBuff.mSwitchAttackElement != Element.None )
			{
				return iBuff.mSwitchAttackElement;
			}
		}
		
		return mElement;
	}
}
