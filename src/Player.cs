/*
 * Runs the player in a labyrinth run. It holds party health, combo, buffs, money and the Monster
 * components that Start builds from the profile deck, and it turns tile taps into walks, fog
 * openings, pickups and attacks. A move starts in SetTargetTile, which queues the player as an
 * actor and hands off to WalkPath; the iTween walk ends in ActivateTargetTile, which either starts
 * an attack or opens or clicks the tile and then calls FinishActorAction. An attack starts in
 * StartAttackSequence and runs through the cage's CalculateAttack callback into Attack. When
 * FinishAttackAnimation is called at the end of a hit's effect, it schedules DealDamage and,
 * through DidEndEnemyHitDamage, either repeats Attack while hits remain or schedules EndAttack to
 * pass the turn. Each hit appends a BattleResult to mLastBattleResults and DealDamage consumes the
 * front entry a moment later, while combo changes go through attackCalculator.UpdateAttackRatio so
 * the damage ratio follows the combo.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using FiveRocksUnity;

public class Player : MonoBehaviour {
	/// <summary>
	/// WalkPath shortens each 0.15 s step by up to kMovementSpeedTime/3 (0.05 s); the full
	/// reduction applies from 16 steps upward.
	/// </summary>
	private const float kMovementSpeedTime = 0.15f;
	public const int kComboBonusBase = -1;
	private const float kMaxHealthBarSize = 574f;
	/// <summary>
	/// Seconds the heart objects take to fly back to the player in FinishHeartsAnimation, and the
	/// length of the timer tween that follows them.
	/// </summary>
	private const float kHeartsAnimationDelay = 0.15f;
	public const int kMinLV1Experience = 100;
	public const int kMinLV2Experience = 250;
	public const int kMinLV3Experience = 500;
	/// <summary>
	/// DidEndEnemyHitDamage also uses this value as the base delay, in seconds, before EndAttack
	/// runs.
	/// </summary>
	public const float kBaseCriticalDamageMultiplier = 1.5f;
	/// <summary>
	/// A 0.1 s spacing: StartAttackSequence waits this long when combo is 1, the damage label rises
	/// by it, and DealDamage waits 4.4 times it (0.44 s).
	/// </summary>
	private const float kAttackAnimationSpacing = 0.1f;
	/// <summary>
	/// SerializeBoostValues allocates kNumMonsters + 1 slots, which is five.
	/// </summary>
	private const int kNumMonsters = 4;
	private const float showElementEffectDelay = 0.5f;

	public GameObject mHealParticle;
	public GameObject mBoostParticle;
	private AttackEffectController attackEffectController;
	public GameObject mCriticalEffectPrefab;
	public GameObject mAttackEffectPrefab;
	public GameObject mMonsterAttackEffectPrefab;
	private GameObject mDamageText;

	/// <summary>
	/// Start sums every monster's attack into this. Reset then overwrites it with 60 when the run
	/// is not restored from a save.
	/// </summary>
	private int mAttack = 1;
	/// <summary>
	/// Captured from mAttack in Start before Reset runs, so it keeps the summed monster attack.
	/// </summary>
	private int mOriginalAttack = 1;
	/// <summary>
	/// Maximum health. Reset recomputes it from the cards and passives, and the health setter only
	/// refreshes the bar while it is positive.
	/// </summary>
	private int mStartingHealth = 180;
	private int mHealth = 100;
	
	private int mMoney;
	private int mExp;
	private int mMaterials;
	
	private int mFloorNumber = 1;

	private float mCriticalChance = 3f;

	private bool mbWalking;
	private bool mbSelecting;
	/// <summary>
	/// Index into mMonsters of the monster whose element and passive skill drive the next hit.
	/// UpdateNextMonster advances it round robin.
	/// </summary>
	public int mCurrentMonsterAttackElementIndex;
	public int mContinueCount;
	/// <summary>
	/// Damage summed over the hits of one attack sequence by CheckCurrentAttackCount.
	/// turnDamageResult copies the running total, and EndAttack zeroes it.
	/// </summary>
	public int previusDamageResult;
	public int turnDamageResult;
	/// <summary>
	/// Turns the player is held in place. UpdateTurn counts it down, and SetTargetTile rejects
	/// paths longer than two tiles while it is above zero.
	/// </summary>
	public int mNonMovementTurns;
	/// <summary>
	/// Attack does nothing while this is false. InitDamageToEnemy sets it back to true once no
	/// second double-attack hit is pending.
	/// </summary>
	public bool mbAllowAction = true;
	/// <summary>
	/// Index into mMonsters of the monster whose skill is being aimed. SelectObject indexes with it
	/// directly, so it must be valid before a skill target is picked.
	/// </summary>
	public int mLastSelectedMonsterIndex = -1;
	/// <summary>
	/// FIFO of pending hits. Attack and CheckCurrentAttackCount append, and InitDamageToEnemy
	/// removes index 0 after applying it, so readers of [0] see the hit being resolved.
	/// </summary>
	public List<BattleResult> mLastBattleResults = new List<BattleResult>();
	private List<Buff> mBuffs = new List<Buff>();

	private List<GameObject> mMonsters = new List<GameObject>();
	/// <summary>
	/// Drop IDs collected this run. UpdateLabels shows the counts, and DropObjects spawns one soul
	/// or material sprite per entry on death.
	/// </summary>
	private List<string> mReceivedMonsters = new List<string>();
	private List<string> mReceivedMaterials = new List<string>();
	/// <summary>
	/// Idle animation name that the one-shot animations switch to from their AnimationFinished
	/// callbacks.
	/// </summary>
	private string mQueuedAnimationName = string.Empty;
	private PlayerBuffIndicator playerBuffIndicator;
	/// <summary>
	/// Set by SelectObject. The next _UpdateNormalBuffs skips its whole tick and clears the flag,
	/// so using a skill does not age normal buffs.
	/// </summary>
	private bool isUseSkillTurn;

	/// <summary>
	/// Non-null while a move is pending. SetTargetTile refuses new targets until
	/// ActivateTargetTile, MoveNextFloor or MoveToNextLabyrinth clears it.
	/// </summary>
	public GameObject mTargetTile;
	private bool mbMovingNextFloor;
	/// <summary>
	/// Grid position, -1 until set from outside. WalkPath assigns the destination as soon as the
	/// tweens are queued, before the walk finishes.
	/// </summary>
	private int mRow = -1;
	private int mCol = -1;
	/// <summary>
	/// Last position seen by Update; a difference from the group's current position is what
	/// triggers the walk animation.
	/// </summary>
	private Vector2 mLastPosition;
	private int mCurrentCombo;
	/// <summary>
	/// Hits left in the current attack sequence. StartAttackSequence sets it to the cage count, and
	/// DidEndEnemyHitDamage decrements it once per hit.
	/// </summary>
	private int mAttackCounter;
	public Enemy mCurrentTarget;
	private DirectionEnum mCurrentDirection;
	private Enemy attackingEnemy;
	
	private List<GameObject> mDroppedObjects = new List<GameObject>();
	private List<GameObject> mHealthBonusObjects = new List<GameObject>();
	
	public List<GameObject> mMeatShields = new List<GameObject>();
	public GameObject mPlayerSprite;
	public GameObject mPlayerCollider;
	public GameObject mPlayerGroup;
	public List<GameObject> mMonsterAttackEffects = new List<GameObject>();
	/// <summary>
	/// Position in mMonsterAttackEffects. Attack resets it to 0 and FinishSingleEffectAnimation
	/// advances it.
	/// </summary>
	private int mCurrentAttackAnimationIndex;
	private Enemy mAttackEnemy;
	public Vector3[] mAttackPath;
	/// <summary>
	/// Countdown set by Attack. Update subtracts frame time and plays the attack animation on the
	/// frame it crosses zero.
	/// </summary>
	private float mAttackAnimationDelay;
	
	[SerializeField]
	private HealthIndicator playerHealthIndicator;
	
	[SerializeField]
	private EnemyHealthIndicator enemyHealthIndicator;

	[SerializeField]
	private InGameMonsterDeck monsterDeck;
	
	[SerializeField]
	private MonsterCageController monsterCage;

	/// <summary>
	/// Set when the death animation finishes. Update turns it into a single StartGameOver once the
	/// labyrinth is back in PlayerWait.
	/// </summary>
	private bool mbShowDeath;

	/// <summary>
	/// In a raid, SetTargetTile and ActivateTargetTile do nothing while currentRaidTurnCount is 0.
	/// </summary>
	private int mStartRaidTurnCount;

	private int mCurrentRaidTurnCount;

	/// <summary>
	/// Set by SelectObject. The next AddBoostValueForCurrentDeck call is swallowed and clears it.
	/// </summary>
	private bool mbIgnoreExperience;
	
	/// <summary>
	/// Animations keyed by resource name. CacheAnimation always reloads an entry, while
	/// SetSpriteAnimation loads only missing ones.
	/// </summary>
	private Dictionary<string, SsAnimation> mCachedSpriteAnimations = new Dictionary<string, SsAnimation>();
	
	public GameObject mPassiveSkillAttackEffect;
	public GameObject mPassiveSkillBuffEffect;
	/// <summary>
	/// Monster that dealt the latest hit. InitDamageInfo sets it, and CheckKillupPassiveSkill reads
	/// it once and clears it.
	/// </summary>
	private Monster lastAttackMonster;
	/// <summary>
	/// Combo restored by DeserializeDeckValues. It defaults to 1, the combo's base value.
	/// </summary>
	public int serializedCombo = 1;
	
	public Monster mSkillReadyMonster;
	
	private UIAnchor mAnchor;
	private GameObject mGameplayCamera;

	public Vector2 shakeEnemyScale = Vector3.left;
	public float shakeEnemyTime = 0.5f;
	public float showDamageCountDelayFromStartShake = 0.5f;

	/// <summary>
	/// Cleared by RemoveStageBuffs along with stage-only buffs.
	/// </summary>
	public bool mbHasKey;
	/// <summary>
	/// When true, Reset keeps the restored health and stats and only caps health at the new
	/// maximum.
	/// </summary>
	public bool mbLoaded;
	/// <summary>
	/// Zeroed by StartAttackSequence and incremented for each queued damage popup in
	/// InitDamageInfo.
	/// </summary>
	private int currentAttackIndex;
	/// <summary>
	/// Element of the last applied hit. currentCriticalChance compares it with the
	/// BehindElementCritBonus passive.
	/// </summary>
	public Element mLastAttackedElement;
	/// <summary>
	/// Counts InitDamageToEnemy calls in a sequence. Each one adds 0.25 s to the EndAttack delay,
	/// and DidEndEnemyHitDamage resets it.
	/// </summary>
	private int numAttacks;
	/// <summary>
	/// 0 or 1 while a double-attack buff is active. At 0 CheckCurrentAttackCount queues one extra
	/// hit, and the end animation resets it to 0.
	/// </summary>
	public int mCurrentAttack;
	/// <summary>
	/// Small health bar under PlayerBuffIndicator. Reset and UpdateHealthIndicator look it up
	/// through playerBuffIndicator, so UpdateBuffIcons must have found that object first.
	/// </summary>
	private EnemyHealthIndicator healthIndicator;
	public bool isVictoryAnimation;
	/// <summary>
	/// Target of a skill. While it is non-null SelectObject ignores further calls, and
	/// FinishMonsterAnimation hands it to the labyrinth and clears it.
	/// </summary>
	private GameObject mSelectObject;
	public int mSkillUsedMonsterIndex = -1;

	/// <summary>
	/// Set only by CreateInstance. A Player created any other way is not returned by GetInstance.
	/// </summary>
	private static Player instance = null;
	
	public void SetAttackingEnemy(Enemy enemy) {
		attackingEnemy = enemy;
	}
	
	public int GetCurrentPositionRow() {
		return mRow;
	}
	
	public int GetCurrentPositionCol() {
		return mCol;
	}

	public void ResetIgnoreExperience() {
		mbIgnoreExperience = false;
	}

	private PlayerAttackCalculator _attackCalculator;
	public PlayerAttackCalculator attackCalculator {
		get {
			return this._attackCalculator;
		}
	}
	
	public List<string> receivedMonsters {
		get {
			return this.mReceivedMonsters;
		}
		set {
			this.mReceivedMonsters = value;
		}
	}
	
	public List<string> receivedMaterials {
		get {
			return this.mReceivedMaterials;
		}
		set {
			this.mReceivedMaterials = value;
		}
	}
	
	public List<GameObject> monsters {
		get {
			return this.mMonsters;
		}
	}
	
	public List<Buff> buffs {
		get {
			return this.mBuffs;
		}
		// Replacing the whole list refreshes the poison icon and the cage's buff icons
		// immediately.
		set {
			this.mBuffs = value;
			this.UpdateBuffIcons();
		}
	}
	
	public DirectionEnum currentDirection {
		get {
			return this.mCurrentDirection;
		}
		set {
			this.mCurrentDirection = value;
		}
	}
	
	public int health {
		get {
			return this.mHealth;
		}
		// Plain assignment: no clamp to the maximum and no damage handling, unlike AddHealth. The
		// bar is refreshed only once a maximum exists.
		set {
			this.mHealth = value;
			if (this.mStartingHealth > 0)
			{
				this.UpdateHealthBars(this.mStartingHealth, this.mHealth, null);
			}
		}
	}
	
	public int[] serializedBoostValues = null;
	public List<string> serializedReadyValues = null;
	public List<string> serializedDeckValues = null;
	
	// serialize monster progression
	public int[] SerializeBoostValues() {
		int[] boostValues = new int[Player.kNumMonsters+1];
		
		for (int i = 0; i < this.mMonsters.Count; i++) {
			if (i >= boostValues.Length) {
				break;
			}
			
			Monster monster = this.mMonsters[i].GetComponent<Monster>();
			boostValues[i] = monster.GetBoostValue();
		}
		
		return boostValues;
	}
	
	// deserialize monster progression
	public void DeserializeBoostValues() {
		if (this.serializedBoostValues != null) {
			for (int i = 0; i < this.mMonsters.Count; i++) {
				if (i >= this.serializedBoostValues.Length) {
					break;
				}
				
				Monster monster = this.mMonsters[i].GetComponent<Monster>();
				monster.SetBoostValue(this.serializedBoostValues[i], false);
			}
		}
	}
	
	public void DeserializeDeckValues() {
		// Restores the combo before the cage update below, so the cage computes attack with the
		// restored ratio.
		this.mCurrentCombo = serializedCombo;
		attackCalculator.UpdateAttackRatio(this.mCurrentCombo);
		
		// Reloads the cage only when both saved lists exist and hold at least one entry. Otherwise
		// the layout built by monsterCage.Initialize in Start stays.
		if (this.serializedReadyValues != null && this.serializedDeckValues != null 
			&& serializedReadyValues.Count + serializedDeckValues.Count > 0) {
			monsterCage.LoadMonsterCage(serializedReadyValues, serializedDeckValues);
		}
		monsterCage.UpdateAttack(false, true, 0f, 0f, Element.None, true);
		monsterCage.UpdateDeck(false, 0f);
	}
	
	/// <summary>
	/// Adds the money.
	/// </summary>
	/// <param name='inMoney'>
	/// Adds money.
	/// </param>
	/// <param name='animated'>
	/// This property decides whether the score or coins gained will show animated.
	/// </param>
	public void AddMoney(int inMoney, bool animated = false) {
		this.mMoney += inMoney;
		this.UpdateLabels(animated);
	}
	
	/// <summary>
	/// The count grows by inMaterial, but exactly one random material ID is recorded per call;
	/// AddMaterial(3) adds 3 to mMaterials and a single entry to mReceivedMaterials.
	/// </summary>
	public void AddMaterial(int inMaterial) {
		this.mMaterials += inMaterial;
		this.mReceivedMaterials.Add(MonsterManager.GetInstance().GetRandomMaterial().mID);
		this.UpdateLabels();
	}
	
	public int startingHealth {
		get {
			return this.mStartingHealth;
		}
		set {
			this.mStartingHealth = value;
		}
	}
	
	public int attack {
		get {
			return this.mAttack;
		}
		set {
			this.mAttack = value;
		}
	}
	
	public int startingAttack {
		get {
			return this.mOriginalAttack;
		}
		set {
			this.mOriginalAttack = value;
		}
	}
	
	public float criticalChance {
		get {
			return this.mCriticalChance;
		}
	}
	
	/// <summary>
	/// Sums several critical sources into one value: the hit-point bonus, the strongest critical
	/// buff, and all-party and current-monster passives scaled by 100. It returns 0 whenever
	/// criticals are disabled in the labyrinth.
	/// </summary>
	public float currentCriticalChance {
		get {
			float criticalChance = 0;

			// Throws if mCurrentMonsterAttackElementIndex is outside mMonsters. Reads the
			// attacking monster, whose passive is used further down.
			Monster inCurrentMonsterObj = monsters[GetInstance().mCurrentMonsterAttackElementIndex].GetComponent<Monster>();
			PassiveSkill passiveSkill = inCurrentMonsterObj.mPassiveSkill;

			List<Buff> buffs = this.mBuffs;
			int targetIndex = -1;
			for (int i = 0; i < buffs.Count; i ++)
			{
				if (buffs[i].mAOEType == AOEType.Normal && buffs[i].mAttack > 0 && buffs[i].mCriticalChance == 0)
				{
					if (targetIndex == -1 || Mathf.Abs (buffs[targetIndex].mAttack) < Mathf.Abs(buffs[i].mAttack))
					{
						targetIndex = i;
					}
				}
			}

			// Only the single largest positive buff critical chance counts; several critical buffs
			// do not stack, and negative ones are ignored.
			float maxCriticalChance = 0;
			for (int i = 0; i < buffs.Count; i ++)
			{
				if (buffs[i].mCriticalChance > maxCriticalChance)
				{
					maxCriticalChance = buffs[i].mCriticalChance;
				}
			}

			// Bonus grows as health falls: at full health r = 1 gives (0.02 - 0.02) * 10 = 0, r =
			// 0.5 gives 0.2, r = 0.1 gives 1.8. From about r = 0.0167 down the result passes 10
			// and is clamped, and health 0 gives infinity, which also clamps to 10.
			float ratio = ((float)this.health / this.startingHealth);
			float hitPointBonus = (1f / (50f * ratio) - 0.02f) * 10f;

			if (hitPointBonus > 10)
			{
				hitPointBonus = 10;
			}
			else if (hitPointBonus < 0)
			{
				hitPointBonus = 0;
			}

			// Every monster with AllCriticalBonus adds its modifier times 100, so a 0.05 modifier
			// adds 5 and two such monsters add 10.
			float allCriticalPassiveSkillBonus = 0;
			for (int i = 0; i < this.monsters.Count; i ++)
			{
				if (this.monsters[i].GetComponent<Monster>().mPassiveSkill != null && this.monsters[i].GetComponent<Monster>().mPassiveSkill.skillType == PassiveSkillType.AllCriticalBonus)
				{
					allCriticalPassiveSkillBonus += (this.monsters[i].GetComponent<Monster>().mPassiveSkill as PSAllCriticalBonus).mCriticalModifier * 100;
				}						
			}

			// Only the current attacker's SingleCriticalBonus counts, also scaled by 100.
			float singleCriticalPassiveSkillBonus = 0;
			if (inCurrentMonsterObj.mPassiveSkill != null && inCurrentMonsterObj.mPassiveSkill.skillType == PassiveSkillType.SingleCriticalBonus)
			{
				singleCriticalPassiveSkillBonus += (inCurrentMonsterObj.mPassiveSkill as PSSingleCriticalBonus).mCriticalBonus * 100;
			}

			if (Labyrinth.GetInstance().mbCriticalsEnabled)
			{
				criticalChance += hitPointBonus;
				criticalChance += maxCriticalChance;
				criticalChance += allCriticalPassiveSkillBonus;
				criticalChance += singleCriticalPassiveSkillBonus;

				// When the attacker has BehindElementCritBonus and the last hit's element matches
				// it, its critValue replaces the whole sum instead of adding to it.
				if (passiveSkill != null && passiveSkill.skillType == PassiveSkillType.BehindElementCritBonus)
				{
					PSBehindElementCritBonus behindPassive = passiveSkill as PSBehindElementCritBonus;
					if (mLastAttackedElement == behindPassive.element)
					{
						criticalChance = behindPassive.critValue;
					}
				}
			}

			return criticalChance;
		}
	}
	
	public int money {
		get {
			return this.mMoney;
		}
		set {
			this.mMoney = value;
		}
	}
	
	public int exp {
		get {
			return this.mExp;
		}
		set {
			this.mExp = value;
		}
	}
	
	public int materials {
		get {
			return this.mMaterials;
		}
		set {
			this.mMaterials = value;
		}
	}
	
	public bool selecting {
		get {
			return this.mbSelecting;
		}
		set {
			this.mbSelecting = value;
		}
	}
	
	public bool movingNextFloor {
		get {
			return this.mbMovingNextFloor;
		}
		set {
			this.mbMovingNextFloor = value;
		}
	}
	
	public int row {
		get {
			return this.mRow;
		}
		set {
			this.mRow = value;
		}
	}
	
	public int col {
		get {
			return this.mCol;
		}
		set {
			this.mCol = value;
		}
	}
	
	/// <summary>
	/// Returns null when the tile grid, the tile, or its Tile component is missing. Otherwise it
	/// looks up the same coordinates through GetTileForCoordinates.
	/// </summary>
	public Tile GetCurrentTile() {
		if (Labyrinth.GetInstance().mTiles != null && Labyrinth.GetInstance().mTiles[this.mRow, this.mCol] != null && 
			Labyrinth.GetInstance().mTiles[this.mRow, this.mCol].GetComponent<Tile>() != null) {
			return Labyrinth.GetInstance().GetTileForCoordinates(this.mRow, this.mCol).GetComponent<Tile>();	
		}
		else {
			return null;	
		}
	}
	
	public bool walking {
		get {
			return this.mbWalking;
		}
		set {
			this.mbWalking = value;
		}
	}
	
	public int currentCombo {
		get {
			return this.mCurrentCombo;
		}
		set {
			this.mCurrentCombo = value;
			// The calculator is fetched in Start after the Lua manager is ready, so an earlier
			// combo assignment only stores the value.
			if (this.attackCalculator != null)
			{
				this.attackCalculator.UpdateAttackRatio(this.mCurrentCombo);
			}
		}
	}
	
	public int attackCounter {
		get {
			return this.mAttackCounter;
		}
		set {
			this.mAttackCounter = value;
		}
	}
	
	/// <summary>
	/// True while any monster's gambit player is running. MonstersGambiting performs the same test.
	/// </summary>
	public bool skillExecuting {
		get {
			for (int i = 0; i < this.mMonsters.Count; i++) {
				if (this.mMonsters[i].GetComponent<Monster>().gambitPlayer != null && this.mMonsters[i].GetComponent<Monster>().gambitPlayer.Running) {
					return true;
				}
			}
			
			return false;
		}
	}
	
	/// <summary>
	/// invisible, mute and doubleAttack are each true as soon as any single buff carries the flag,
	/// so one expiring buff does not clear it while another remains.
	/// </summary>
	public bool invisible {
		get {
			for (int i = 0; i < this.mBuffs.Count; i++) {
				if (this.mBuffs[i].mbInvisible) {
					return true;
				}
			}
			
			return false;
		}
	}
	
	public bool mute {
		get {
			for (int i = 0; i < this.mBuffs.Count; i++) {
				if (this.mBuffs[i].mbMute) {
					return true;
				}
			}
			
			return false;
		}
	}
	
	public bool doubleAttack {
		get {
			for (int i = 0; i < this.mBuffs.Count; i++) {
				if (this.mBuffs[i].mbDoubleAttack) {
					return true;
				}
			}
			
			return false;
		}
	}
	
	/// <summary>
	/// Returns the group object that WalkPath tweens and that positions effects, not mPlayerSprite.
	/// </summary>
	public GameObject playerSprite {
		get {
			return this.mPlayerGroup;
		}
	}
	
	public GameObject PlayerCollider
	{
		get {
			return this.mPlayerCollider;
		}
	}
	
	public int floorNumber {
		get {
			return this.mFloorNumber;
		}
		set {
			this.mFloorNumber = value;
		}
	}
	
	public Enemy AttackTargetEnemy {
		get {
			return this.mAttackEnemy;
		}
	}
	
	public int CurrentMonsterAttackElementIndex {
		get {
			return mCurrentMonsterAttackElementIndex;
		}
	}
	
	public int CurrentAttackAnimationIndex {
		get {
			return this.mCurrentAttackAnimationIndex;
		}
	}
	
	public int continueCount {
		get {
			return this.mContinueCount;
		}
		set {
			this.mContinueCount = value;
		}
	}

	public int startRaidTurnCount {
		get {
			return mStartRaidTurnCount;
		}
		set {
			mStartRaidTurnCount = value;
		}
	}

	public int currentRaidTurnCount {
		get {
			return mCurrentRaidTurnCount;
		}
		set {
			mCurrentRaidTurnCount = value;
		}
	}
	
	/// <summary>
	/// Linear search over mMonsters by component identity; -1 when the monster is not in the party.
	/// </summary>
	public int GetIndexOfMonster(Monster target) {
		for (int i = 0; i < this.mMonsters.Count; i ++)
		{
			if (this.mMonsters[i].GetComponent<Monster>() == target)
			{
				return i;
			}
		}
		
		return -1;
	}

	/// <summary>
	/// Numbers ready cages first and deck cages after them. With NumReady = 2, a monster in deck
	/// slot 1 gets index 1 + 2 = 3, and -1 means it is in neither.
	/// </summary>
	public int GetAttackIndexOfMonster(Monster target) {
		if (target == null) {
			return -1;
		}

		int deckIndex = GetAttackDeckIndexOfMonster(target);
		if (deckIndex >= 0) {
			return deckIndex;
		}

		for (int i = 0; i < monsterCage.NumDeck; i++) {
			Monster monster = monsterCage.GetDeckMonsterCageAtIndex(i).GetMonsterCard().GetComponent<Monster>();
			if (monster == target) {
				return i + monsterCage.NumReady;
			}
		}

		return -1;
	}

	public int GetAttackDeckIndexOfMonster(Monster target) {
		if (target == null) {
			return -1;
		}

		for (int i = 0; i < monsterCage.NumReady; i++) {
			Monster monster = monsterCage.GetReadyMonsterCageAtIndex(i).GetMonsterCard().GetComponent<Monster>();
			if (monster == target) {
				return i;
			}
		}

		return -1;
	}
	
	/// <summary>
	/// Adds EvasionBonus passives times 100 and every non-zero buff evasion times 100. Negative
	/// buff evasion lowers the total, which can end below zero.
	/// </summary>
	public float GetEvasionBonus()
	{
		float evasionBonus = 0;
		if (evasionBonus > 10)
		{
			evasionBonus = 10;
		}
		else if (evasionBonus < 0)
		{
			evasionBonus = 0;
		}
		
		for (int i = 0; i < this.mMonsters.Count; i ++)
		{
			if (this.mMonsters[i].GetComponent<Monster>().mPassiveSkill != null && this.mMonsters[i].GetComponent<Monster>().mPassiveSkill.skillType == PassiveSkillType.EvasionBonus)
			{
				evasionBonus += (this.mMonsters[i].GetComponent<Monster>().mPassiveSkill as PSEvasionBonus).mEvasionBonus * 100;
			}						
		}
		
		for (int i = this.mBuffs.Count - 1; i >= 0; i --)
		{
			if (mBuffs[i].mEvasion > 0 || mBuffs[i].mEvasion < 0)
			{
				evasionBonus += this.mBuffs[i].mEvasion * 100;
			}
		}
		
		return evasionBonus;
	}
	
	/// <summary>
	/// Tries to merge inBuff into an existing buff of the same property. True means the existing
	/// buff absorbed it and the caller must not add it; false means the caller adds it.
	/// </summary>
	private bool UpdateBuffIfNecessary(Buff buff)
	{
		// Stage-only buffs never merge, and existing stage-only buffs are never merge targets.
		if (buff.mbStageOnly) return false;

		foreach (Buff existingBuff in this.mBuffs)
		{			
			if (existingBuff.mbStageOnly) continue;
			string propertyName = buff.PropertyName();
			if (string.IsNullOrEmpty(propertyName)) continue;
			
			// Buffs match only when PropertyName names the same Buff property. Element attack
			// bonuses must also target the same element, so fire and water bonuses stay separate.
			if (propertyName != existingBuff.PropertyName()) continue;
			
			if (propertyName == "mElementAttackBonusAmount" && buff.mElementAttackBonus != existingBuff.mElementAttackBonus) continue;
			
			// The property is read by reflection. A name without a matching public property is
			// skipped rather than merged.
			PropertyInfo property = typeof(Buff).GetProperty(propertyName);
			if ( property == null )
				continue;
			
			if (property.PropertyType == typeof(float) || property.PropertyType == typeof(int) || property.PropertyType == typeof(double)) {
				float inValue = (float)property.GetValue(buff, null);
				float existingValue = (float)property.GetValue(existingBuff, null);

				// Equal values extend the existing duration: +0.2 for 2 turns plus +0.2 for 3
				// turns leaves one buff with 5. Same sign but a different value (+0.2 vs +0.3)
				// removes the old buff so the new one is added, and the immediate return stops the
				// enumeration after that removal. Opposite signs keep scanning, so a buff and a
				// debuff of one stat coexist.
				if (Mathf.Approximately(inValue, existingValue))
				{
					existingBuff.mRemainingTurnDuration += buff.mRemainingTurnDuration;
					return true;
				}
				else if (Mathf.Sign(inValue) == Mathf.Sign(existingValue))
				{
					// don't change the potency of existing buffs
					this.mBuffs.Remove(existingBuff);
					return false;
				}
				else
				{
					continue;
				}
			}
			else if (property.PropertyType == typeof(Element))
			{
				// Element and bool properties merge only on equal values by extending the
				// duration; unequal values keep scanning, so both buffs end up in the list.
				Element inValue = (Element)property.GetValue(buff, null);
				Element existingValue = (Element)property.GetValue(existingBuff, null);
				if (inValue == existingValue)
				{
					existingBuff.mRemainingTurnDuration += buff.mRemainingTurnDuration;
					return true;
				}
			}
			else if (property.PropertyType == typeof(bool))
			{
				bool inValue = (bool)property.GetValue(buff, null);
				bool existingValue = (bool)property.GetValue(existingBuff, null);

				if (inValue == existingValue)
				{
					existingBuff.mRemainingTurnDuration += buff.mRemainingTurnDuration;
					return true;
				}
			}
			
		}
		
		return false;
	}
	
	public bool HasMeatShieldOnTile(Tile inTile) {
		for (int i = 0; i < this.mMeatShields.Count; i++) {
			if (inTile.row == this.mMeatShields[i].GetComponent<PlayerMeatShield>().parentTile.row
				&& inTile.col == this.mMeatShields[i].GetComponent<PlayerMeatShield>().parentTile.col) {
				return true;
			}	
		}
		return false;
	}
	
	/// <summary>
	/// Central entry for new buffs: it merges or appends, then updates whatever the buff affects
	/// (sprite, skill indicators, cage attack).
	/// </summary>
	public void AddBuff(Buff inBuff) {
		// While any meat shield exists, buffs with negative health change (poison-type) are
		// dropped outright.
		if (this.mMeatShields.Count > 0 && inBuff.mHealthAdd < 0)
		{
			return;
		}

		inBuff.CheckDoubleRegistration(this.mBuffs);
		if (UpdateBuffIfNecessary(inBuff))
		{
			this.UpdateBuffIcons();
			return;
		}
		
		this.mBuffs.Add(inBuff);
		// SetInvisible re-faces the sprite after the buff is in the list, so SetSpriteAnimation
		// sees invisible as true and shows the shadow.
		if (inBuff.mbInvisible) {
			this.SetInvisible();
		}
		// Mute changes what boost and skill-stock indicators may show, so every monster refreshes
		// both.
		if (inBuff.mbMute)
		{
			for (int  i =0; i < mMonsters.Count; i++ )
			{
				mMonsters[i].GetComponent<Monster>().UpdateBoostIndicator(false);
				mMonsters[i].GetComponent<Monster>().UpdateSkillStockCount(false);
			}
		}

		this.UpdateBuffIcons();
		
		// Only attack-changing buffs need the cage's attack numbers recomputed.
		if (inBuff.mAttack > 0 || inBuff.mAttack < 0) {
			this.monsterCage.UpdateAttack(true, true, 0, 0, Element.None, true);
		}
	}
	
	public bool HasBuffOfType(string buffType, System.Predicate<Buff> comparison = null) {
		return this.FindBuffOfType(buffType, comparison) != null;
	}
	
	/// <summary>
	/// Returns the first buff in list order with the given buffType that also passes the optional
	/// predicate, or null.
	/// </summary>
	public Buff FindBuffOfType(string buffType, System.Predicate<Buff> comparison = null) {
		return mBuffs.Find(delegate (Buff a)
			{
				return (a.buffType == buffType && (comparison == null || comparison(a)));
		});
	}
	
	public bool HasDisablementBuff(string disablementBuffType, System.Predicate<Buff> comparison = null) {
		return this.FindDisablementBuff(disablementBuffType, comparison) != null;
	}
	
	/// <summary>
	/// Disablement buffs all share buffType "GBDisablementBuff" and are told apart by
	/// disablementBuffType.
	/// </summary>
	public Buff FindDisablementBuff(string disablementBuffType, System.Predicate<Buff> comparison = null) {
		return FindBuffOfType("GBDisablementBuff", 
			delegate (Buff a) {
				return a.disablementBuffType == disablementBuffType && (comparison == null || comparison(a));
			}
		);
	}
	
	/// <summary>
	/// Re-facing goes through SetSpriteAnimation, which swaps in the shadow animation while
	/// invisible. The combo particle is also turned off.
	/// </summary>
	public void SetInvisible() {
		this.FaceCurrentDirection();
		this.mPlayerCollider.GetComponent<PlayerSprite>().SetComboParticle(false);
	}
	
	public void SetVisible() {
		this.FaceCurrentDirection();
	}
	
	/// <summary>
	/// An out-of-range index changes nothing, but the icons are refreshed either way.
	/// </summary>
	public void RemoveBuff(int inBuffIndex) {
		if (inBuffIndex < mBuffs.Count && mBuffs[inBuffIndex] != null) {
			if (mBuffs[inBuffIndex].mbInvisible) {
				this.SetVisible();
			}
			mBuffs.RemoveAt(inBuffIndex);
			mBuffs.TrimExcess();
		}
		
		this.UpdateBuffIcons();
	}
	
	/// <summary>
	/// Increments the combo and pushes it into the attack ratio and cage. It always returns 0, and
	/// it does nothing when combos are disabled for the labyrinth.
	/// </summary>
	public int AddCombo(bool animated = true) {
		if (!Labyrinth.GetInstance().mbCombosEnabled)
		{
			return 0;
		}
		this.mCurrentCombo++;
		
		this.attackCalculator.UpdateAttackRatio(this.mCurrentCombo);
		
		// The cage attack is refreshed here only while at most one deck entry exists.
		if (monsterCage.MonsterDeckArray.Count <= 1) {
			this.monsterCage.UpdateAttack(animated, true, 0, 0, Element.None, true);
		}

		this.ReadyAddtionalAttack(Mathf.Min(this.mCurrentCombo, 5)); // 5 stands for the max number of monster cages at one time.
		
		for (int i = 0; i < this.monsters.Count; i ++)
		{
			PassiveSkill passiveSkill = this.monsters[i].GetComponent<Monster>().mPassiveSkill;
			// The NumComboFogAttackBonus popup appears once the previous combo reached the
			// threshold; with threshold 3 it first shows when the combo becomes 4.
			if (passiveSkill != null && passiveSkill.skillType == PassiveSkillType.NumComboFogAttackBonus && mCurrentCombo - 1 >= (passiveSkill as PSNumComboFogAttackBonus).comboThreshold)
			{
				this.monsters[i].GetComponent<Monster>().ShowPopupForAbility(0);
			}
		}

		if (LabyrinthMissionManager.GetInstance() != null)
		{
			LabyrinthMissionManager.GetInstance().UpdateMaxComboCount(mCurrentCombo);
		}
		
		return 0;
	}
	
	/// <summary>
	/// The combo's base value is 1, not 0. Every reset also resets the damage ratio.
	/// </summary>
	public void ResetCombo() {
		this.mCurrentCombo = 1;
		
		this.attackCalculator.UpdateAttackRatio(this.mCurrentCombo);
	}

	void ClearAdditionalAttackIndicators()
	{
		this.monsterCage.RemoveCardFromDeck(-1);
	}
	
	/// <summary>
	/// Builds the player from the "Player" resource only when none exists.
	/// </summary>
	public static void CreateInstance() {
		if (instance == null) {
			GameObject playerGO = MonoBehaviour.Instantiate(FileUtility.LoadResource("Player")) as GameObject;
			instance = playerGO.GetComponent<Player>();
		}
	}
	
	public static Player GetInstance() {
		return instance;
	}
	
	public Vector3 DamageHitCurrentPosition ()
	{
		return CurrentPosition();
	}
	
	/// <summary>
	/// Hits land on the first meat shield while one exists; otherwise they land on the player
	/// group.
	/// </summary>
	public Vector3 CurrentPosition()
	{
		if (this.mMeatShields.Count > 0 && this.mMeatShields[0] != null)
		{
			return this.mMeatShields[0].transform.position;	
		}
		else
		{
			return this.mPlayerGroup.transform.position;
		}
	}

	/// <summary>
	/// The first GBSwitchAttackElement buff with a real element overrides the monster's element for
	/// all hits; otherwise the monster's own element is used.
	/// </summary>
	public Element GetAttackElement(Element monsterElement) {
		List<Buff> buffs = GetInstance().buffs;
		for (int i = 0; i < buffs.Count; i++)
		{
			if (buffs[i].buffType == "GBSwitchAttackElement" && buffs[i].mSwitchAttackElement != Element.None)
			{
				return buffs[i].mSwitchAttackElement;
			}
		}

		return monsterElement;
	}
	
	/// <summary>
	/// The static field is not cleared, but Unity's overloaded equality makes a destroyed object
	/// compare equal to null, so CreateInstance can build a new player afterwards.
	/// </summary>
	public static void DestroyInstance() {
		if (instance != null) {
			DestroyImmediate(instance.gameObject);
		}
	}

	/// <summary>
	/// The sprite object is destroyed explicitly here and the animation cache is emptied.
	/// </summary>
	void OnDestroy() {
		DestroyImmediate(mPlayerSprite);
		mPlayerSprite = null;
		mCachedSpriteAnimations.Clear();
	}

	/// <summary>
	/// Rebinds scene objects by name and recomputes maximum health. It needs the cage cards that
	/// Start creates and a PlayerHealthIndicator object in the scene; EnemyHealthIndicator is
	/// optional.
	/// </summary>
	public void Reset() {
		this.mPlayerGroup = GameObject.Find("PlayerGroup");
		this.mPlayerSprite = GameObject.Find("PlayerSprite");
		this.mPlayerCollider = GameObject.Find("PlayerCollider");
		this.playerHealthIndicator = GameObject.Find("PlayerHealthIndicator").GetComponent<HealthIndicator>();
		if (GameObject.Find("EnemyHealthIndicator")) {
			this.enemyHealthIndicator = GameObject.Find("EnemyHealthIndicator").GetComponent<EnemyHealthIndicator>();
		}
		this.monsterCage = FindObjectOfType<MonsterCageController>();
		
		// Base maximum is the sum of the first mMonsters.Count cards' health taken from the cage.
		this.mStartingHealth = 0;
		for (int i = 0; i < this.mMonsters.Count; i ++) {
			mStartingHealth += this.monsterCage.GetMonsterCardByIndex(i).GetMonsterData().GetHealth(-1, true);
		}
		
		// Passive bonuses are all computed against the base sum before any is added, so they do
		// not compound: base 3000 with two 0.1 HealthBonus passives gives 300 + 300, for 3600.
		int passiveSkillHealthBonus = 0;
		for (int i = 0; i < this.mMonsters.Count; i ++)
		{	
			// Every monster's boost is zeroed here. Start restores saved boosts or stocks skills
			// only after calling Reset.
			this.mMonsters[i].GetComponent<Monster>().SetBoostValue(0, false);
			if (this.mMonsters[i].GetComponent<Monster>().mPassiveSkill != null)
			{
				PassiveSkill passiveSkill = this.mMonsters[i].GetComponent<Monster>().mPassiveSkill;
				
				if (passiveSkill.skillType == PassiveSkillType.HealthBonus)
				{
					passiveSkillHealthBonus += (int)((passiveSkill as PSHealthBonus).mHealthBonus * this.mStartingHealth);
				}
				else if (passiveSkill.skillType == PassiveSkillType.ElementalHealthBonus)
				{
					// ElementalHealthBonus scales only the summed base health of party members of
					// its element, including the owner if it matches.
					PSElementalHealthBonus elementHPBonus = passiveSkill as PSElementalHealthBonus;
					int totalHPOfElement = 0;
					for (int j = 0; j < this.mMonsters.Count; j ++)
					{
						if (this.mMonsters[j].GetComponent<Monster>().mElement == elementHPBonus.mElement)
						{
							totalHPOfElement += this.mMonsters[j].GetComponent<Monster>().mMonsterData.GetHealth(-1, true);
						}
					}
					
					passiveSkillHealthBonus += (int)((elementHPBonus.mHealthBonus * totalHPOfElement));
				}
			}			
		}

		this.mStartingHealth += passiveSkillHealthBonus;
		
		// A fresh run starts at full health with 60 attack, no money or experience and floor 1. A
		// restored run keeps its values, with health capped at the new maximum.
		if (!this.mbLoaded) {
			this.mHealth = this.mStartingHealth;
			InGameUIController.GetInstance().ShowPlayerStatus(false);
			this.mAttack = 60;
			this.mMoney = 0;
			this.mExp = 0;
			this.mFloorNumber = 1;
			
			this.UpdateLabels();
			this.UpdateBuffIcons();
		}
		else if (this.mHealth > this.mStartingHealth) {
			this.mHealth = this.mStartingHealth;	
		}
		
		this.playerHealthIndicator.SetHealthValuePerBar(this.mStartingHealth);
		this.playerHealthIndicator.SetHealthValue(this.mHealth, false, false, null);
		
		// playerBuffIndicator must already be set, which Start ensures by calling UpdateBuffIcons
		// before Reset.
		healthIndicator = playerBuffIndicator.transform.Find("PlayerHealthGroup").GetComponent<EnemyHealthIndicator>();
		healthIndicator.fadeOnFinish = true;
		healthIndicator.Reset();
		healthIndicator.SetHealthValuePerBar(this.mStartingHealth);
		
		this.UpdateHealthBars(this.mStartingHealth, this.mHealth, null);
		
		lastAttackMonster = null;
		isUseSkillTurn = false;
	}
	
	/// <summary>
	/// Always loads from resources, replacing any cached entry with the same name.
	/// </summary>
	private void CacheAnimation(string inAnimationName) {
		if (!this.mCachedSpriteAnimations.ContainsKey(inAnimationName)) {
			this.mCachedSpriteAnimations.Add(inAnimationName, FileUtility.LoadResource(inAnimationName, typeof(SsAnimation)) as SsAnimation);
		}
		else {
			this.mCachedSpriteAnimations[inAnimationName] = FileUtility.LoadResource(inAnimationName, typeof(SsAnimation)) as SsAnimation;
		}
	}
	
	/// <summary>
	/// Preloads the directional animations. All loads happen synchronously before the single
	/// zero-length yield.
	/// </summary>
	private IEnumerator LoadAnimations() {
		// summon
		this.CacheAnimation("B_Summon_S_start_ssa");
		this.CacheAnimation("B_Summon_F_start_ssa");
		this.CacheAnimation("B_Summon_B_start_ssa");
		
		this.CacheAnimation("B_Summon_S_loop_ssa");
		this.CacheAnimation("B_Summon_F_loop_ssa");
		this.CacheAnimation("B_Summon_B_loop_ssa");
		
		// walk
		this.CacheAnimation("Walk_S_ssa");
		this.CacheAnimation("Walk_F_ssa");
		this.CacheAnimation("Walk_B_ssa");
		
		// damage
		this.CacheAnimation("B_Dmg_S_ssa");
		this.CacheAnimation("B_Dmg_F_ssa");
		this.CacheAnimation("B_Dmg_B_ssa");
		
		this.CacheAnimation("B_Down_S_ssa");
		this.CacheAnimation("B_Down_F_ssa");
		this.CacheAnimation("B_Down_B_ssa");
		
		// idle
		this.CacheAnimation("Idle_S_ssa");
		this.CacheAnimation("Idle_F_ssa");
		this.CacheAnimation("Idle_B_ssa");
		
		// open
		this.CacheAnimation("Banish_S_ssa");
		this.CacheAnimation("Banish_F_ssa");
		this.CacheAnimation("Banish_B_ssa");
		
		// item
		this.CacheAnimation("ItemPickUp_S_ssa");
		this.CacheAnimation("ItemPickUp_F_ssa");
		this.CacheAnimation("ItemPickUp_B_ssa");
		
		// win
		this.CacheAnimation("Win01_ssa");

		yield return new WaitForSeconds(0);
	}
	
	/// <summary>
	/// Coroutine: polls each frame until the Lua manager is initialized, then builds the party and
	/// initializes the cage, combo, health and saved progress in that order.
	/// </summary>
	private IEnumerator Start() {
		while (!ABGLuaManager.IsInitialized()) {
			yield return new WaitForSeconds(0f);
		}
		
		this.attackEffectController = GetComponent<AttackEffectController>();

		_attackCalculator = GetComponent<PlayerAttackCalculator>();
		
		this.mCriticalEffectPrefab = FileUtility.LoadResource("CriticalAttack_Attack_ssa") as GameObject;
		this.mAttackEffectPrefab = FileUtility.LoadResource("AttackEffect") as GameObject;

		this.StartCoroutine("LoadAnimations");
		
		Profile currentProfile = ProfileManager.GetInstance().currentProfile;

		FindObjectOfType<RemainingTurnsController>().InitUI();

		// create a host gameobject to put the MonsterTextures in
		GameObject texturesGroup = new GameObject("MonsterTextures");
		// Hidden holder for the texture preloaders, placed far away and scaled to zero so the
		// downloaded images never appear.
		texturesGroup.transform.position = new Vector3(99999f, 99999f, 999999f);
		texturesGroup.transform.localScale = new Vector3(0f, 0f, 0f);
		// Reset to zero so the loop can sum every created monster's attack.
		this.mAttack = 0;
		// Load monsters
		if (this.monsterCage == null) {
			// Bail early if no monster cage
			yield break;
		}
		// deckAt counts only created cards, so deckIndex stays compact while mMonsterDataIndex
		// keeps the profile slot. Slots [A, empty, C] without a bot give A deckIndex 0 / slot 0
		// and C deckIndex 1 / slot 2.
		int deckAt = 0;
		for (int i = 0; i < currentProfile.monsterDeck.monsterIDs.Count; i++) {
			MonsterCard card = null;
			bool isWandererBot = false;
			string monsterUID = currentProfile.monsterDeck.monsterIDs[i];
			if (!string.IsNullOrEmpty(monsterUID)) {
				card = monsterCage.CreateMonsterCardAtIndex(i, currentProfile.GetMonsterDataForUID(monsterUID));
			}
			else if (i == currentProfile.monsterDeck.friendIndex) {
				Bot chosenBot = ProfileManager.GetInstance().currentProfile.chosenBot;
				if (chosenBot != null) {
					card = monsterCage.CreateMonsterCardAtIndex(i, new MonsterData(chosenBot.leader_monster));

					// If this bot id is not my friend, it's a Wanderer
					isWandererBot = !chosenBot.is_friend;
				}
			}
			if (card == null) {
				continue;
			}
			card.SetHighlightable();
			
			// Tap, long press and release on a card open or close the monster detail popup.
			card.didPressLongDelegate = delegate(MonsterCard sender) {
				MonsterCardDidPressLong(sender);
			};
			card.didPressDelegate = delegate(MonsterCard sender) {
				MonsterCardDidPress(sender);
			};
			card.didReleaseDelegate = delegate(MonsterCard sender) {
				MonsterCardDidRelease(sender);
			};
			
			card.EnableRarityIcon(false);
			
			// The Monster component is added to the card's own GameObject, so mMonsters holds the
			// card objects themselves.
			Monster monster = ((Component)card).gameObject.AddComponent<Monster>();
			monster.name = string.Format("MonsterCard_{0}", deckAt + 1);
			monster.mMonsterDataIndex = i;
			monster.deckIndex = deckAt;
			monster.InitializeWithMonsterData(card.GetMonsterData(), isWandererBot);
			this.mAttack += monster.attack;
			this.mMonsters.Add(monster.gameObject);
			
			// Starts downloading each monster's texture early under the hidden holder.
			UITextureWithURL texture = new GameObject().AddComponent<UITextureWithURL>();
			texture.transform.parent = texturesGroup.transform;
			string url = FileUtility.MonsterTextureURL(monster.monsterArchetype.mID);
			texture.BeginLoadingImage(url);
			texture.gameObject.name = monster.monsterArchetype.mID + " Texture";
			
			if (monster.mPassiveSkill != null && monster.mPassiveSkill.skillType == PassiveSkillType.InitialBoostBonus)
			{
				AddExperience((monster.mPassiveSkill as PSInitialBoostBonus).mInitialBoostBonus, false);
			}
			
			deckAt++;
		}

		// The cage is initialized only after every card exists.
		monsterCage.Initialize();

		for (int i = 0; i < this.mMonsters.Count; i ++)
		{
			Monster monster = this.mMonsters[i].GetComponent<Monster>();
			monster.CheckCostBonusPassiveSkill();

	        string playerMonsterID = monster.mMonsterData.mID;
			string playerMonsterName = monster.monsterArchetype.mName;
			// Analytics level bucket in steps of ten: level 37 gives 37 / 10 * 10 = 30 and the
			// label "Lv30~39".
			int tmpLv = monster.mLevel / 10;
			tmpLv = tmpLv*10;
	        
	        FiveRocksUnity.FiveRocks.TrackEvent("バトル", "モンスター使用",playerMonsterID+":"+playerMonsterName,"Lv"+tmpLv+"~"+(tmpLv+9),0);
		}

		texturesGroup.transform.localScale = Vector3.zero;
		
		// true makes the search include the current index, so the first card with a UID becomes
		// the attacker.
		this.UpdateNextMonster(true);
		
		this.UpdateBuffIcons();

		this.ResetCombo();
		
		// Taken before Reset, so it keeps the summed attack even when Reset sets mAttack to 60.
		this.mOriginalAttack = this.mAttack;
		
		if (this.mPlayerGroup != null) {
			this.mLastPosition = this.mPlayerGroup.transform.position;
		}

		monsterCage.ReadyNextCard(false, false);

		// Runs after the cage is ready because it reads card health from the cage.
		Reset ();

		
		JSONLabyrinthData mJSONLabyrinthData = Labyrinth.GetInstance().mJSONLabyrinthData;
		if (mJSONLabyrinthData != null &&
		    mJSONLabyrinthData.region_id != null &&
		    mJSONLabyrinthData.name != null &&
		    mJSONLabyrinthData.id != null) {
		        
	        int tmpHP = GetInstance().startingHealth;
			// Health bucket in steps of 1000: 12345 gives 12000 and the label "HP12000~12999".
			tmpHP = tmpHP/1000;
			tmpHP = tmpHP*1000;
	        FiveRocksUnity.FiveRocks.TrackEvent("進行度", "ラビリンス突入",mJSONLabyrinthData.region_id+":"+mJSONLabyrinthData.name+":"+mJSONLabyrinthData.id,"HP"+tmpHP+"~"+(tmpHP+999),0);
	    }


		// A saved boost array wins. Otherwise a skill-boosted profile starts with every monster
		// holding one full skill charge.
		if (serializedBoostValues != null && serializedBoostValues.Length >= 1)
		{
			DeserializeBoostValues();
		}
		else if (ProfileManager.GetInstance().currentProfile.skillBoosted)
		{
			StockSkills(1, true);
		}

		DeserializeDeckValues();
		
		GetInstance().GetMonsterCage().UpdateAttack(false, false, 0, 0, Element.None, true);
	}
	
	private void LateStart() {
		this.monsterCage.ReturnFirstCard();
		this.monsterCage.ReadyNextCard(true, true);
	}
	
	/// <summary>
	/// Lazily finds the indicator by name. It shows the poison icon if any buff has a negative
	/// health change, then always passes the buff list to the cage.
	/// </summary>
	public void UpdateBuffIcons() {
		if (this.playerBuffIndicator == null) {
			GameObject buffIndicatorGO = GameObject.Find("PlayerBuffIndicator");
			if (buffIndicatorGO != null) {
				this.playerBuffIndicator = buffIndicatorGO.GetComponent<PlayerBuffIndicator>();	
			}

		}
		
		if (this.playerBuffIndicator != null) {
			playerBuffIndicator.ShowPoison(false);
			
			// Scans from the end and stops at the first poison buff, since one is enough to show
			// the icon.
			for (int i = this.mBuffs.Count - 1; i >= 0; i--) {
				if (i < mBuffs.Count && mBuffs[i] != null) {
					Buff buff = mBuffs[i];
					if (buff.mHealthAdd < 0) {
						// This is a poison buff!
						playerBuffIndicator.ShowPoison(true);
						break;
					}
				}
			}
		}
		
		this.monsterCage.UpdateBuffIcons(this.mBuffs);
	}
	
	public void Update() {
		if (mAnchor == null)
		{
			mAnchor = GameObject.Find("GameplayAnchor").GetComponent<UIAnchor>();
		}
		
		if (mGameplayCamera == null)
		{
			mGameplayCamera = GameObject.Find("GameplayCamera");
		}
		
		// Keeps the UI anchor offset equal to the gameplay camera position every frame.
		mAnchor.relativeOffset = mGameplayCamera.transform.position;
		
		// Walking animation only runs in PlayerMoving, while the group has moved since the last
		// frame and a target exists, and not during stage clear or boss transitions.
		if (Labyrinth.GetInstance() != null && 
			Labyrinth.GetInstance().gameState == GameState.PlayerMoving &&
			this.mLastPosition.Equals(this.mPlayerGroup.transform.position) == false &&
			this.mTargetTile != null && 
			!Labyrinth.GetInstance().mbPlayingStageClear && 
			!Labyrinth.GetInstance().mbPlayingBossTransition) {
			// only play walking animation while we're in PlayerMoving state and our position is changing
			string walkAnimationName = string.Empty;
			
			SsSprite spriteScript = this.mPlayerSprite.GetComponent<SsSprite>();
			Vector2 deltaPosition = new Vector2(this.mPlayerGroup.transform.position.x - this.mLastPosition.x, this.mPlayerGroup.transform.position.y - this.mLastPosition.y);
			
			// The dominant axis decides, with a 0.01 dead zone. A move of (0.3, 0.1) counts as
			// horizontal and (0.005, 0.2) as vertical.
			if (Mathf.Abs(deltaPosition.x) >= 0.01f && Mathf.Abs(deltaPosition.x) > Mathf.Abs(deltaPosition.y)) {
				// horizontal movement
				if (deltaPosition.x > 0) {
					walkAnimationName = "Walk_S_ssa";
					this.mCurrentDirection = DirectionEnum.Right;
				}
				else if (deltaPosition.x < 0) {
					walkAnimationName = "Walk_S_ssa";
					this.mCurrentDirection = DirectionEnum.Left;
				}
			}
			else if (Mathf.Abs(deltaPosition.y) >= 0.01f && Mathf.Abs(deltaPosition.y) > Mathf.Abs(deltaPosition.x)) {
				// vertical movement
				if (deltaPosition.y > 0) {
					walkAnimationName = "Walk_B_ssa";
					this.mCurrentDirection = DirectionEnum.Up;
				}
				else if (deltaPosition.y < 0) {
					walkAnimationName = "Walk_F_ssa";
					this.mCurrentDirection = DirectionEnum.Down;
				}
			}
			
			// flip sprite if necessary
			if (deltaPosition.x > 0 && walkAnimationName.Equals("Walk_S_ssa")) {
				this.mPlayerSprite.GetComponent<SsSprite>().hFlip = true;
			}
			else if (deltaPosition.x < 0 && walkAnimationName.Equals("Walk_S_ssa")) {
				this.mPlayerSprite.GetComponent<SsSprite>().hFlip = false;
			}
			
			// Switches only when the name differs, so the walk cycle is not restarted every frame.
			if (!walkAnimationName.Equals(string.Empty) && !spriteScript.Animation.name.Equals(walkAnimationName)) {
				this.SetSpriteAnimation(walkAnimationName);
			}
			
			// Updated only inside this branch, so movement outside PlayerMoving is picked up as a
			// delta once the state returns.
			this.mLastPosition = this.mPlayerGroup.transform.position; 
		}
		
		// Fires once: the call happens only on the frame the countdown goes from positive to zero
		// or below.
		if (mAttackAnimationDelay > 0)
		{
			mAttackAnimationDelay -= Time.deltaTime;
			if (mAttackAnimationDelay <= 0)
			{
				this.attackEffectController.PlaySingleAttackAnimation();
			}
		}
		
		// The death flag becomes a game over only when the labyrinth is idle, and is cleared so it
		// happens once.
		if (Labyrinth.GetInstance().gameState == GameState.PlayerWait && mbShowDeath)
		{
			Labyrinth.GetInstance().StartGameOver();
			this.mbShowDeath = false;
		}
	}
	
	/// <summary>
	/// Rebuilds the received-card strip from the logged drops. Names follow
	/// "CardBack{rarity:00}_{deck}", so a rare Beast gives "CardBack03_2".
	/// </summary>
	public void ReloadLogUI()
	{
		InGameUIController.GetInstance ().ResetCards ();
		List<DropJSON> dropList = InGameLogManager.GetInstance().GetLabyrinthAction().GetDropList();
		for (int i = 0; i < dropList.Count; i++)
		{
			string cardName = string.Empty;
			if (!string.IsNullOrEmpty(dropList[i].monster))
			{
				MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(dropList[i].monster);
				// Rarity maps to 3 at Rare or above, else 2 at Super or above, else 0.
				int rarity = 0;
				if (monsterArchetype.mRarity >= Rarity.Rare)
				{
					rarity = 3;
				}
				else if (monsterArchetype.mRarity >= Rarity.Super)
				{
					rarity = 2;
				}
				// Races outside the switch keep deck -1 and add no card.
				int deck = -1;
				
				switch(monsterArchetype.mRace)
				{
				case Race.DemiHuman:
					deck = 0;
					break;
				case Race.Beast:
					deck = 2;
					break;
				case Race.Elemental:
					deck = 1;
					break;
				case Race.Celestial:
					deck = 4;
					break;
				case Race.Magical:
					deck = 3;
					break;
				case Race.Dragon:
					deck = 5;
					break;
				}
				
				if (deck != -1)
				{
					cardName = string.Format("CardBack{0:00}_{1}", rarity, deck);
					InGameUIController.GetInstance ().AddReceivedCard (cardName);
				}
			}
			else if (!string.IsNullOrEmpty(dropList[i].material))
			{
				MaterialArchetype materialArchetype = MonsterManager.GetInstance().GetMaterialArchetypeFromID(dropList[i].material);
				// Materials use the same rarity steps and always deck 6.
				int rarity = materialArchetype.mRarity >= Rarity.Rare ? 3 : (materialArchetype.mRarity >= Rarity.Super ? 2 : 0);
				
				int deck = 6;
				
				cardName = string.Format("CardBack{0:00}_{1}", rarity, deck);
				InGameUIController.GetInstance ().AddReceivedCard (cardName);
			}
		}
	}
	
	/// <summary>
	/// While the player is invisible and alive, every request shows the shadow animation. Otherwise
	/// the named animation is loaded on first use and cached.
	/// </summary>
	public void SetSpriteAnimation(string inSpriteAnimation)
	{
		if (this.mPlayerSprite != null)
		{
			if (this.invisible && this.health > 0)
			{
				if (!this.mCachedSpriteAnimations.ContainsKey("Shadow_ssa")) {
					this.mCachedSpriteAnimations.Add("Shadow_ssa", FileUtility.LoadResource("Shadow_ssa", typeof(SsAnimation)) as SsAnimation);
				}
				
				this.mPlayerSprite.GetComponent<SsSprite>().Animation = this.mCachedSpriteAnimations["Shadow_ssa"];
			}
			else
			{
				if (!this.mCachedSpriteAnimations.ContainsKey(inSpriteAnimation)) {
					this.mCachedSpriteAnimations.Add(inSpriteAnimation, FileUtility.LoadResource(inSpriteAnimation, typeof(SsAnimation)) as SsAnimation);
				}
				
				this.mPlayerSprite.GetComponent<SsSprite>().Animation = this.mCachedSpriteAnimations[inSpriteAnimation];
			}
		}
	}
	
	/// <summary>
	/// Clears everything scoped to one stage: meat shields, stage-only buffs (removed back to
	/// front) and the key.
	/// </summary>
	public void RemoveStageBuffs() {
		for (int i = 0; i < this.mMeatShields.Count; i++) {
			DestroyImmediate(this.mMeatShields[i]);
		}
		this.mMeatShields.Clear();
		
		for (int i = this.mBuffs.Count - 1; i >= 0; i--) {
			if (this.mBuffs[i].mbStageOnly) {
				this.mBuffs.RemoveAt(i);
			}
		}		
		
		this.UpdateBuffIcons();
		this.mbHasKey = false;
	}
	
	/// <summary>
	/// Ticks every monster's turn and counts down the movement hold.
	/// </summary>
	public void UpdateTurn() {
		for (int i = 0; i < this.mMonsters.Count; i ++) {
			this.mMonsters[i].GetComponent<Monster>().UpdateTurn();
		}
		
		if (this.mNonMovementTurns > 0)
		{
			this.mNonMovementTurns --;
		}
	}
	
	/// <summary>
	/// Starts the delayed buff tick unless the labyrinth is already won.
	/// </summary>
	public void UpdateNormalBuffs() {
		if (!Labyrinth.GetInstance().mbVictory)
		{
			StartCoroutine(this._UpdateNormalBuffs());
		}
	}
	
	public IEnumerator _UpdateNormalBuffs() {
		
		// Waits 0.5 s, then until the labyrinth stops actioning, so buff effects apply after the
		// current action. A dead player skips the tick.
		yield return new WaitForSeconds(0.5f);
		while (Labyrinth.GetInstance ().mbActioning) {
			yield return null;
		}
				
		if (this.mHealth <= 0)
		{
			yield break;
		}

		bool updateInvisible = false;
		bool updateMute = false;
		
		// On a skill turn nothing ticks: no health effects, no duration loss.
		if (!isUseSkillTurn)
		{
			for (int i = this.mBuffs.Count - 1; i >= 0; i--) {
				if (i < mBuffs.Count && mBuffs[i] != null) {
					Buff buff = mBuffs[i];
					if (buff == null) continue;
					if (buff.mHealthAdd > 0 || buff.mHealthAdd < 0) {
						// Health change is flat or, with mbPercentage, a fraction of maximum:
						// -0.05 with 2000 maximum gives -100. inbFromBuff = true keeps the combo
						// from dropping.
						int healthValue = (int)buff.mHealthAdd;
						if (mBuffs[i].mbPercentage)
						{
							healthValue = (int)(mStartingHealth * buff.mHealthAdd);
						}
						this.AddHealth(healthValue, true, Element.None, null, null, 0, null, false, true);
						if (buff.mHealthAdd < 0)
						{
							if (AudioManager.GetInstance() != null)
							{
								AudioManager.GetInstance().PlaySE("Damage", 1.0f, 1.0f, 0);
							}
							
							InGameUIController.GetInstance().ShowPopup(string.Empty, "毒ダメージ！");
						}
					}
					
					// Delta-heal buffs apply a changing amount: initial -10 with delta -5 deals
					// 10, 15 and 20 on successive ticks, and a positive amount heals.
					if (buff.buffType == "GBBuffDeltaHeal") {
						this.AddHealth(buff.deltaHealInitialDamage, true, Element.None, null, null, 0, null, false, true);
						if (buff.deltaHealInitialDamage < 0)
						{
							if (AudioManager.GetInstance() != null)
							{
								AudioManager.GetInstance().PlaySE("Damage", 1.0f, 1.0f, 0);
							}
							
							InGameUIController.GetInstance().ShowPopup(string.Empty, "火傷ダメージ！");
						}
						else
						{
							InGameUIController.GetInstance().ShowPopup(string.Empty, "回復！");
						}
						buff.deltaHealInitialDamage += buff.deltaHealDeltaDamage;
					}
						
					// Only normal buffs age here. Attack, critical and element buffs age in
					// UpdateAttackBuffs, single-attack buffs are removed by EndAttack, and
					// stage-only and indefinite ones never age.
					if (!buff.mbStageOnly && !buff.mbAttackUse && buff.mAttack == 0 && buff.mCriticalChance == 0 && 
						buff.mCriticalDamage == 0 && buff.mElementAttackBonusAmount == 0 && buff.mSwitchAttackElement == Element.None
						&& !isUseSkillTurn && !buff.mIsIndefinitePeriod) {
						buff.mRemainingTurnDuration --;
						// Removal happens when the duration drops below zero, so duration 2
						// survives ticks to 1 and 0 and is removed on the third tick.
						if (buff.mRemainingTurnDuration < 0) {
							if (buff.mbInvisible) {
								updateInvisible = true;
							}
							if (buff.mbMute) {
								updateMute = true;
							}
							mBuffs.Remove(buff);
						}
					}
				}
			}
		}

		isUseSkillTurn = false;
		
		mBuffs.TrimExcess();
		
		this.UpdateBuffIcons();
		
		// Visibility and skill indicators are restored only if no other buff still grants the
		// effect.
		if (updateInvisible && !this.invisible) {
			this.SetVisible();
		}
		
		if (updateMute && !this.mute)
		{
			for (int  i =0; i < mMonsters.Count; i++ )
			{
				mMonsters[i].GetComponent<Monster>().UpdateBoostIndicator(false);
				mMonsters[i].GetComponent<Monster>().UpdateSkillStockCount(false);
			}
		}
	}
	
	/// <summary>
	/// Ages attack, critical and element buffs. EndAttack calls it once per attack sequence, so
	/// these buffs count attacks rather than turns.
	/// </summary>
	public void UpdateAttackBuffs() {
		for (int i = this.mBuffs.Count - 1; i >= 0; i--) {
			Buff buff = mBuffs[i];
			if (buff == null) continue;
			if (!buff.mbStageOnly && (buff.mAttack != 0 || buff.mCriticalChance != 0 || buff.mCriticalDamage != 0 || buff.mElementAttackBonusAmount != 0 || buff.mSwitchAttackElement != Element.None) && !buff.mIsIndefinitePeriod) {
				buff.mRemainingTurnDuration--;
				if (buff.mRemainingTurnDuration < 0) {
					mBuffs.Remove(buff);
				}
			}
		}
		
		mBuffs.TrimExcess();
		
		this.UpdateBuffIcons();
	}
	
	/// <summary>
	/// Ages defense buffs the same way, with removal below zero.
	/// </summary>
	public void UpdateDefenseBuffs() {
		for (int i = this.mBuffs.Count - 1; i >= 0; i --) {
			Buff buff = mBuffs[i];
			if (buff == null) continue;
			if (!buff.mbStageOnly && buff.mDefense != 0 && !buff.mIsIndefinitePeriod) {
				buff.mRemainingTurnDuration--;
				if (buff.mRemainingTurnDuration < 0) {
					mBuffs.Remove(buff);
				}
			}
		}
		
		mBuffs.TrimExcess();
		
		this.UpdateBuffIcons();
	}
	
	public void UpdateLabels(bool animated = false)
	{
		InGameUIController.GetInstance().SetGold(this.mMoney, animated);
		InGameUIController.GetInstance().SetReceivedMonstersCount(this.mReceivedMonsters.Count);
		InGameUIController.GetInstance().SetReceivedMaterialsCount(this.mReceivedMaterials.Count);
	}
	
	/// <summary>
	/// Coroutine that prepares an attack sequence. The number of hits is the current cage count, so
	/// three cages give up to three hits unless the enemy dies first.
	/// </summary>
	public IEnumerator StartAttackSequence(Enemy inEnemyScript)
	{
		this.lastAttackMonster = null;

		this.mAttackCounter = this.monsterCage.MonsterCageArray.Count;
		
		//Wait each count when Combo value is 1 or less.
		float delayCountValue = kAttackAnimationSpacing;
		if (mCurrentCombo > 1) {
			delayCountValue = 0.25f;
		}

		yield return new WaitForSeconds(delayCountValue);

		// Records each ready monster's damage ratio before any hit, so every monster keeps the
		// ratio it had when the sequence began.
		for (int i = 0; i < this.monsterCage.NumReady; i ++)
		{
			Monster monster = this.monsterCage.GetReadyMonsterCageAtIndex(i).GetMonsterCard().GetComponent<Monster>();
			if (monster != null)
			{
				monster.lastAttackRatio = this.attackCalculator.CalculateDamageRatio(i, true);
			}
		}

		PlayerMonsterSummoner.GetInstance().speed = 1.1f;
		this.currentAttackIndex = 0;

		InGameUIController.GetInstance ().BeginCountingCombo ();

		// The first hit starts only after the cage finishes its attack calculation.
		this.monsterCage.CalculateAttack(() =>
		{
			Attack(inEnemyScript);
		});
	}

	/// <summary>
	/// Starts one hit on the enemy: it records a BattleResult, queues its popup, spawns the damage
	/// label and, on the first hit of a sequence, plays the summon animation.
	/// </summary>
	void Attack(Enemy inEnemyScript, bool inbPlayAnimation = true) {
		// A dead target or a blocked action ends the chain here, with no result queued.
		if (inEnemyScript.IsDead() || !this.mbAllowAction)
		{
			if (!this.mbAllowAction)
			{
				UnityEngine.Debug.Log("Don't allow action");
			}
			return;
		}
		this.mCurrentTarget = inEnemyScript;
		
		Labyrinth labyrinth = Labyrinth.GetInstance();
		
		labyrinth.gameState = GameState.PlayerAttacking;
		
		this.mCurrentAttackAnimationIndex = 0;
		this.mMonsterAttackEffects.Clear();
		this.mAttackEnemy = inEnemyScript;
		// The result is appended, not applied. DealDamage later applies the front entry, so this
		// can be the second entry while the previous hit resolves.
		BattleResult battleResult = new BattleResult(this, this.mAttackEnemy);
		this.mLastBattleResults.Add(battleResult);
		
		InitDamageInfo(battleResult);
		
		Vector3 damageTextPosition = this.mAttackEnemy.gameObject.transform.position;
		// Clones the scene's DamageLabel at the enemy, in front at z -270, and floats it up by
		// kAttackAnimationSpacing over 1.5 s.
		this.mDamageText = MonoBehaviour.Instantiate(GameObject.Find("DamageLabel"), damageTextPosition, Quaternion.identity) as GameObject;
		this.mDamageText.transform.parent = GameObject.Find("DamageLabel").transform.parent;
		this.mDamageText.transform.position = new Vector3(damageTextPosition.x, damageTextPosition.y, -270f);
		this.mDamageText.transform.localPosition = new Vector3(this.mDamageText.transform.localPosition.x, this.mDamageText.transform.localPosition.y, -270f);
		this.mDamageText.transform.localScale = new Vector2(50f, 50f);
		
		damageTextPosition.y = damageTextPosition.y + Player.kAttackAnimationSpacing;
		this.mDamageText.GetComponent<UISysFontLabel>().FontSize = 32;
		this.mDamageText.GetComponent<UISysFontLabel>().Text = string.Empty;
		
		iTween.MoveTo(this.mDamageText, iTween.Hash("y", damageTextPosition.y, "time", 1.5f));
		
		// Repeated hits from DidEndEnemyHitDamage pass false, so the summon start plays once and
		// its loop continues.
		if (inbPlayAnimation)
		{		
			string summonAnimation = string.Empty;
			string nextAnimation = string.Empty;
			this.mQueuedAnimationName = "Idle";
			switch (this.mCurrentDirection) {
			case DirectionEnum.Left:
				summonAnimation = "B_Summon_S_start_ssa";
				nextAnimation = "B_Summon_S_loop_ssa";
				this.mQueuedAnimationName += "_S_ssa";
				break;
				
			case DirectionEnum.Right:
				summonAnimation = "B_Summon_S_start_ssa";
				nextAnimation = "B_Summon_S_loop_ssa";
				this.mQueuedAnimationName += "_S_ssa";
				break;
				
			case DirectionEnum.Down:
				summonAnimation = "B_Summon_F_start_ssa";
				nextAnimation = "B_Summon_F_loop_ssa";
				this.mQueuedAnimationName += "_F_ssa";
				break;
				
			case DirectionEnum.Up:
				summonAnimation = "B_Summon_B_start_ssa";
				nextAnimation = "B_Summon_B_loop_ssa";
				this.mQueuedAnimationName += "_B_ssa";
				break;
			}
			
			this.SetSpriteAnimation(summonAnimation);
			if (this.mCurrentDirection == DirectionEnum.Right) {
				this.mPlayerSprite.GetComponent<SsSprite>().hFlip = true;
			}
			else {
				this.mPlayerSprite.GetComponent<SsSprite>().hFlip = false;
			}
			
			// The switch to the summon loop is set only while alive, so a dead player's sprite is
			// not overridden.
			if (mHealth > 0) {
				this.mPlayerSprite.GetComponent<SsSprite>().AnimationFinished = delegate(SsSprite SsSprite) {
					this.SetSpriteAnimation(nextAnimation);
					this.mPlayerSprite.GetComponent<SsSprite>().PlayCount = 0;
				};
			}
			
			this.mPlayerSprite.GetComponent<SsSprite>().PlayCount = 1;
			
			PLLuaManager.GetInstance().RaiseEvent("OnEnemyAttacked", this.mAttackEnemy.monsterID);
		}
		
		// The effect waits 1 s after a critical previous hit and 0.01 s otherwise, plus 0.5 s if
		// this hit is critical; two criticals in a row wait 1.5 s.
		if (this.mLastBattleResults.Count > 1 && this.mLastBattleResults[this.mLastBattleResults.Count - 2].isCritical) {
			this.mAttackAnimationDelay = 1f;
		}
		else {
			this.mAttackAnimationDelay = 0.01f;
		}
		
		if (this.mLastBattleResults.Count > 0 && this.mLastBattleResults[this.mLastBattleResults.Count - 1].isCritical) {
			this.mAttackAnimationDelay += 0.5f;
		}
		
		// Bosses and sub-bosses get the large enemy health bar.
		if (this.mAttackEnemy.isBoss || this.mAttackEnemy.isSubBoss) {
			this.ShowEnemyHealthIndicator(this.mAttackEnemy.monsterID, this.mAttackEnemy.health, this.mAttackEnemy.maxHealth);
		}
		
		// An idle enemy's wait time is zeroed, but only while the player is visible.
		if (!inEnemyScript.mbAttacking && !invisible) {
			inEnemyScript.waitTime = 0;
			inEnemyScript.UpdateWaitTime(false);
		}
	}
	
	/// <summary>
	/// Reads the front result before yielding. DealDamage starts this and then calls
	/// InitDamageToEnemy in the same frame, which removes that entry.
	/// </summary>
	private IEnumerator PlayElementEffect() {
		if (this.mCurrentTarget != null)
		{
			Vector3 targetPositon = this.mCurrentTarget.GetCenterOfSpriteInWorldPosition();

			bool bCritical = mLastBattleResults[0].isCritical;
			Element element = mLastBattleResults[0].element;

			yield return new WaitForSeconds(0.5f);

			TopUIEffectController.GetInstance().ShowEffect(targetPositon, element, bCritical);
		}
	}
	
	/// <summary>
	/// Hides the finished effect texture and moves on to resolving the hit. It expects an effect at
	/// the current index.
	/// </summary>
	public void FinishSingleEffectAnimation() {
		((Behaviour)mMonsterAttackEffects[mCurrentAttackAnimationIndex].GetComponent<UITextureWithURL>()).enabled = false;
		
		this.mCurrentAttackAnimationIndex ++;
		this.FinishAttackAnimation();
	}
	
	/// <summary>
	/// Coroutine that shows the damage number after showDamageCountDelayFromStartShake seconds.
	/// </summary>
	private IEnumerator ShowCurrentAttackDamage(DamageInfo info) {
		yield return new WaitForSeconds(showDamageCountDelayFromStartShake);
		
		TopUIEffectController.GetInstance().ShowDamageEffect(info.x, info.y,
			info.damage, info.isCritical, info.element, info.affinity, null, string.Empty, false);
	}

	/// <summary>
	/// FIFO of damage popups: InitDamageInfo appends, and StartDamageAnimation shows and removes
	/// the oldest.
	/// </summary>
	List<DamageInfo> infoList = new List<DamageInfo>();
	public float showDamageCountAndShakeMonsterDelay = 0.5f;
	/// <summary>
	/// Queues a popup for the result. A negative final attack queues nothing, and its grid position
	/// comes from the enemy's tile.
	/// </summary>
	private void InitDamageInfo(BattleResult inBattleResult)
	{
		if (inBattleResult.finalAttack < 0) {
			return;
		}
		
		DamageInfo info = new DamageInfo();
		info.x = this.mAttackEnemy.parentTile.row;
		info.y = this.mAttackEnemy.parentTile.col;
		this.currentAttackIndex ++;
		
		int affinity = 0;
		Monster monster = this.mMonsters[this.mCurrentMonsterAttackElementIndex].GetComponent<Monster>();
		// Remembered for the kill-up passive, which applies only if this hit kills.
		lastAttackMonster = monster;

		info.element = GetAttackElement(monster.mElement);
		// Affinity compares the enemy element with the final attack element, after any
		// switch-element buff.
		affinity = TopUIEffectController.GetElementAffinity(mAttackEnemy.mElement, info.element);
		info.affinity = affinity;
		info.damage = inBattleResult.finalAttack;
		info.isCritical = inBattleResult.isCritical;
		this.infoList.Add(info);
	}

	public void ShowAttackDamage(DamageInfo inInfo)
	{
		StartCoroutine("ShowCurrentAttackDamage", inInfo);
	}

	/// <summary>
	/// Invoked by name from DealDamage. It shows at most one popup per call and does nothing on an
	/// empty queue.
	/// </summary>
	private void StartDamageAnimation ()
	{
		if (this.infoList.Count == 0) {
			return;
		}

		DamageInfo info = infoList[0];
		infoList.RemoveAt(0);
		StartCoroutine("ShowCurrentAttackDamage", info);
	}
	
	/// <summary>
	/// Applies the front BattleResult: fog passive, enemy damage, any absorption amount, area
	/// splash, health bar, then removes the entry.
	/// </summary>
	private void InitDamageToEnemy() {
		this.numAttacks ++;
		
		mLastAttackedElement = mLastBattleResults[0].element;
		
		this.mAttackEnemy = this.mCurrentTarget;

		PassiveSkill passiveSkill = monsters[mCurrentMonsterAttackElementIndex].GetComponent<Monster>().mPassiveSkill;

		// FogCreator closes numberOfFogs random empty open tiles, skipping tiles that refuse fog.
		// The same tile can be drawn twice, so fewer may close.
		if (passiveSkill != null && passiveSkill.skillType == PassiveSkillType.FogCreator)
		{
			PSFogCreator foggyPassiveSkill = passiveSkill as PSFogCreator;

			for (int i = 0; i < foggyPassiveSkill.numberOfFogs; i ++)
			{

				List<GameObject> emptyTiles = Labyrinth.GetInstance().GetEmptyOpenTiles();
				if (emptyTiles.Count > 0)
				{
					GameObject tileObject = emptyTiles[Random.Range(0, emptyTiles.Count)];
					Tile tile = tileObject.GetComponent<Tile>();
					if (tile != null)
					{
						if (tile.CanPlaceFog())
						{
							tile.CloseTile();
						}
					}
				}
			}
		}

		if (mAttackEnemy != null) {
			// Enemy damage is the negated final attack, with the hit's element and critical flag.
			mAttackEnemy.AddHealth(-mLastBattleResults[0].finalAttack, false, mLastBattleResults[0].element, true, 0, null, mLastBattleResults[0].isCritical, false, true, null);
			// A positive absorptionAttack goes to AddHealth negated, which is the damage branch
			// with this enemy as the source. It is skipped while invisible.
			if (mLastBattleResults[0].absorptionAttack > 0 && !GetInstance().invisible)
			{
				AddHealth(-mLastBattleResults[0].absorptionAttack, true, mLastBattleResults[0].element, null, mAttackEnemy, 0, null, false, true);
			}
		}
		
		// Only the first buff with a non-Normal area type splashes; the break below stops after
		// it.
		for (int i = 0; i < this.mBuffs.Count; i ++)
		{
			if (mBuffs[i].mAOEType != AOEType.Normal)
			{
				Labyrinth labyrinth = Labyrinth.GetInstance();
				AOEType aoeType = mBuffs[i].mAOEType;
				List<GameObject> targetObjects = new List<GameObject>();
				switch (aoeType)
				{
				// Area hits the first enemy on each of the eight tiles around the target.
				case AOEType.Area:
					if (this.mAttackEnemy != null)
					{
						int aoeRow = this.mAttackEnemy.parentTile.row;
						int aoeCol = this.mAttackEnemy.parentTile.col;
						
						for (int row = aoeRow - 1; row <= aoeRow + 1; row ++) {
							for (int col = aoeCol - 1; col <= aoeCol + 1; col ++)
							{
								GameObject tileObject = labyrinth.GetTileForCoordinates(row, col);
								if (tileObject != null && tileObject.GetComponent<Tile>().GetObjectsOfType(TileObjectType.Enemy).Count > 0 && (row != aoeRow || col != aoeCol))
								{
									targetObjects.Add(tileObject.GetComponent<Tile>().GetObjectsOfType(TileObjectType.Enemy)[0]);
								}
							}
						}
					}
					break;
				// Line hits the target's column over rows 0-4 and its row over columns 0-5,
				// excluding the target tile itself.
				case AOEType.Line:
					if (this.mAttackEnemy != null)
					{
						int aoeRow = this.mAttackEnemy.parentTile.row;
						int aoeCol = this.mAttackEnemy.parentTile.col;
						
						for (int row = 0; row < 5; row ++) {
							GameObject tileObject = labyrinth.GetTileForCoordinates(row, aoeCol);
							if (tileObject != null && tileObject.GetComponent<Tile>().GetObjectsOfType(TileObjectType.Enemy).Count > 0 && row != aoeRow)
							{
								targetObjects.Add(tileObject.GetComponent<Tile>().GetObjectsOfType(TileObjectType.Enemy)[0]);
							}
						}
						
						for (int col = 0; col < 6; col++)
						{
							GameObject tileObject = labyrinth.GetTileForCoordinates(aoeRow, col);
							if (tileObject != null && tileObject.GetComponent<Tile>().GetObjectsOfType(TileObjectType.Enemy).Count > 0 && col != aoeCol)
							{
								targetObjects.Add(tileObject.GetComponent<Tile>().GetObjectsOfType(TileObjectType.Enemy)[0]);
							}
						}
					}
					break;
				case AOEType.All:
					targetObjects = labyrinth.GetTileObjectsOfType(TileObjectType.Enemy);
					break;
				}
				
				// Splash is the final attack times the buff's attack, truncated: 1000 * 0.3 deals
				// 300 to each other enemy. The target itself is skipped.
				int damageValue = (int)(-this.mLastBattleResults[0].finalAttack * this.mBuffs[i].mAttack);
				for (int j = 0; j < targetObjects.Count; j ++)
				{
					Enemy enemyObject = targetObjects[j].GetComponent<Enemy>();
					if (this.mAttackEnemy != null && enemyObject != mAttackEnemy)
					{
						enemyObject.AddHealth(damageValue, true, Element.None, true, 0, null, false, false, true, null);
					}
				}
				
				break;
			}
		}
		
		
		if (mAttackEnemy != null)
		{
			this.UpdateEnemyHealthBars(mAttackEnemy.health);
			if (mAttackEnemy.IsDead())
			{
				// A killed enemy waits 1.301 s before destruction, and the kill-up passive may
				// apply.
				mAttackEnemy.destroyDelay = 1.3f + 0.001f;
				
				CheckKillupPassiveSkill();
			}
		}

		for (int i = 0; i < mMonsterAttackEffects.Count; i ++) {
			Destroy(mMonsterAttackEffects[i], 1);
		}
		mMonsterAttackEffects.Clear();
		
		Destroy(this.mDamageText, 1.0f);
		this.mDamageText = null;
		
		Destroy(this.mDamageText, 1.0f);
		this.mDamageText = null;
		
		// With a second double-attack hit pending, the target and element are kept for it.
		if (!(doubleAttack && this.mCurrentAttack < 1))
		{
			this.mbAllowAction = true;
			this.mAttackEnemy = null;
			this.mLastAttackedElement = Element.None;
		}

		this.mLastBattleResults.RemoveAt(0);
		
	}
	
	/// <summary>
	/// Decides after each hit whether the sequence continues. When it ends, it resets combo from
	/// the unused hits, schedules EndAttack and regenerates fog.
	/// </summary>
	public void DidEndEnemyHitDamage() {
		InGameUIController.GetInstance ().CountUpCombo ();
		bool isEnemyDead = false;
		// Death is predicted from the unapplied front result, since DealDamage has not subtracted
		// it yet.
		if (this.mLastBattleResults.Count > 0 && mCurrentTarget.health - this.mLastBattleResults[0].finalAttack <= 0)
		{
			isEnemyDead = true;
		}
		// Post-decrement compares the old value: 3 continues and leaves 2, 2 continues and leaves
		// 1, 1 stops and leaves 0, so a count of 3 gives three hits.
		if (mAttackCounter-- > 1 && !mCurrentTarget.IsDead() && !isEnemyDead) {
			this.Attack(this.mCurrentTarget, false);
		}
		else {
			// Read before the combo is reset below: combo up to 3 regenerates at least three fogs,
			// higher combos at least one.
			int minFogRegenerateNum = mCurrentCombo <= 3 ? 3 : 1;
			int exceptFogGenerateRatio = Labyrinth.GetInstance().HasOtherBosses() ? (int)PLLuaManager.GetInstance().GetFloatValue ("_testBossSceneFogReganerateRatio", 1) : (int)PLLuaManager.GetInstance().GetFloatValue ("_testZakoSceneFogReganerateRatio", 1);
			
			// MEMO: やばい処理だけど、コンボIN時のフロアが６枚めくれるようになってしまっていたので、５枚に固定して設定できるようにするためにこのような処理に。
			if ( exceptFogGenerateRatio < 1 ) {
				// The Lua ratio defaults to 1, and any value below 1 is replaced by 5.
				exceptFogGenerateRatio = 5;
			}
			
			// Combo becomes the unused hits, at least 1: a three-hit sequence ending in a kill on
			// the first hit leaves 2, and an exhausted one leaves 1.
			mCurrentCombo = Mathf.Max(mAttackCounter, 1);
			attackCalculator.UpdateAttackRatio(mCurrentCombo);
			
			mAttackCounter = 0;

			if (mCurrentTarget.IsDead()) {
				// EndAttack runs 1.5 s plus 0.25 s per applied hit later; three hits give 2.25 s.
				Invoke("EndAttack", Player.kBaseCriticalDamageMultiplier + numAttacks * 0.25f);	
			}
			else {
				Invoke("EndAttack", Player.kBaseCriticalDamageMultiplier + numAttacks * 0.25f);	
			}

			mCurrentTarget.parentTile.GetComponent<Tile>().WakeChanceEnemies();
			
			numAttacks = 0;
			
			bool otherBosses = Labyrinth.GetInstance().HasOtherBosses();
			if (!Labyrinth.GetInstance().mbVictory)
			{
				// No fog after victory, or when the last stage's boss is killed.
				if (!(PLLuaManager.GetInstance().IsLastStage() && mCurrentTarget.isBoss && (mCurrentTarget.IsDead() || isEnemyDead)))
				{
					// Integer Random.Range excludes the maximum: with minimum 3 this gives 3-4
					// normally and 3-5 when other bosses remain.
					int fogQuantity = UnityEngine.Random.Range(minFogRegenerateNum, otherBosses ? 4 + minFogRegenerateNum - 1 : 3 + minFogRegenerateNum - 1);
					
					int count = Labyrinth.GetInstance().GetClosedTiles().Count;
					// Unless the stairs are open, fog is topped up to the ratio: ratio 5 with one
					// closed tile and 3 rolled raises the amount to 5 - 1 = 4.
					if ( fogQuantity + count < exceptFogGenerateRatio && !Labyrinth.GetInstance().IsStairsDownOpened() )
					{
						fogQuantity = exceptFogGenerateRatio - count;
					}
					
					for (int i = 0; i < fogQuantity; i++) {
						Labyrinth.GetInstance().GenerateFog();
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Closes a sequence: resets per-sequence state, passes the turn, drops single-attack buffs,
	/// ages attack buffs and lets the cage finish.
	/// </summary>
	private void EndAttack()
	{
		this.previusDamageResult = 0;
		for (int i = 0; i < mMonsters.Count; i ++)
		{
			this.mMonsters[i].GetComponent<Monster>().lastAttackRatio = 1;
		}
		Labyrinth.GetInstance().PassTurn();
		this.attackCalculator.ResetElementalBuff();
		
		// Remove buffs that only last for single attack
		for (int i = this.mBuffs.Count - 1; i >= 0; i--) {
			if (i < mBuffs.Count && mBuffs[i] != null) {
				Buff buff = mBuffs[i];
				if (buff.mbAttackUse) {
					mBuffs.RemoveAt(i);
				}
			}
		}
		
		this.mPlayerCollider.GetComponent<PlayerSprite>().DeactivateDeckEffect();
		
		this.UpdateAttackBuffs();

		this.monsterCage.EndAttack();
		this.lastAttackMonster = null;
	}
	
	//Critical Effect
	private void ShowCriticalEffect() {
		if (this.mAttackEnemy == null) {
			return;
		}
		
		Vector3 targetPosition = mAttackEnemy.transform.position;
		targetPosition.y += kAttackAnimationSpacing;
		
		MonsterArchetype enemyArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(this.mAttackEnemy.monsterID);
		// Offsets the top-UI effect for large enemies: a 2x2 enemy gets (58, -58), a 1x1 enemy (0,
		// 0).
		Vector3 offset = new Vector3((enemyArchetype.mWidth - 1) * 58, (enemyArchetype.mHeight - 1) * -58, 0);
		TopUIEffectController.GetInstance().ShowCriticalEffect(this.mAttackEnemy.parentTile.row, this.mAttackEnemy.parentTile.col, offset);
		GameObject criticalObject = MonoBehaviour.Instantiate(mCriticalEffectPrefab) as GameObject;
		criticalObject.transform.parent = GameObject.Find("DamageLabel").transform.parent;
		criticalObject.transform.localScale = new Vector3(1, 1, 1);
		criticalObject.transform.position = this.mAttackEnemy.transform.position;
		Vector3 criticalPosition = criticalObject.transform.localPosition;
		criticalPosition.z = -200;
		criticalObject.transform.localPosition = criticalPosition;
		// The critical sprite plays once and destroys itself.
		criticalObject.GetComponent<SsSprite>().PlayCount = 1;
		criticalObject.GetComponent<SsSprite>().DestroyAtEnd = true;
		
		if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("CriticalStrike", 1.0f, 1.0f, 0);
		}
	}

	/// <summary>
	/// Moves the attacker to the next monster whose card has a UID. With 4 monsters and current
	/// index 3 it checks 0, 1, 2 and keeps 3 if none qualify.
	/// </summary>
	public void UpdateNextMonster (bool initialize = false)
	{
		for (int i = initialize ? 0 : 1; i < monsters.Count; i ++)
		{
			int targetIndex = (mCurrentMonsterAttackElementIndex + i) % monsters.Count;
			MonsterCard targetCard = monsterCage.GetMonsterCardByIndex(targetIndex);
			if (targetCard != null && ! string.IsNullOrEmpty(targetCard.GetMonsterUID ())) {
				mCurrentMonsterAttackElementIndex = targetIndex;
				break;
			}
		}
		
		// Every enemy recomputes its element bonus after the attacker changes.
		List<GameObject> enemyObjects = Labyrinth.GetInstance().GetTileObjectsOfType(TileObjectType.Enemy);
		for (int i = 0; i < enemyObjects.Count; i ++)
		{
			Enemy enemyScript = enemyObjects[i].GetComponent<Enemy>();
			enemyScript.UpdateElementBonus();
		}
	}
	
	public void CheckCurrentAttackCount() {
		
		//-- 多段反撃 -- //
		if (doubleAttack && mCurrentAttack < 1) {
			// With double attack active, one extra result is queued and animated right away, for
			// two hits per attack turn.
			this.mCurrentAttack++;
			
			BattleResult battleResult = new BattleResult(this, this.mAttackEnemy);
			mLastBattleResults.Add(battleResult);
			
			InitDamageInfo(battleResult);
			
			attackEffectController.PlaySingleAttackAnimation();
		}
		
		//-- 標準反撃 -- //
		else {
			// Accumulates the current hit's damage whether or not it kills.
			bool isEnemyDead = false;
			
			if (this.mLastBattleResults.Count > 0) {
				if(this.mCurrentTarget.health - this.mLastBattleResults[0].finalAttack <= 0){
					isEnemyDead = true;
					previusDamageResult += this.mLastBattleResults[0].finalAttack;
					turnDamageResult = previusDamageResult;
				}
				else {
					previusDamageResult += this.mLastBattleResults[0].finalAttack;
					turnDamageResult = previusDamageResult;
				}
			}
			
			// When no further hit follows, the summon-end animation plays once, then the queued
			// idle; mCurrentAttack returns to 0.
			if (!(mAttackCounter - 1 > 1 && !mCurrentTarget.IsDead() && !isEnemyDead)) {
				string showCardbackAnimation = string.Empty;
				this.mQueuedAnimationName = "Idle";
				switch (this.mCurrentDirection) {
				case DirectionEnum.Left:
					showCardbackAnimation = "B_Summon_S_end_ssa";
					this.mQueuedAnimationName += "_S_ssa";
					break;
					
				case DirectionEnum.Right:
					showCardbackAnimation = "B_Summon_S_end_ssa";
					this.mQueuedAnimationName += "_S_ssa";
					break;
					
				case DirectionEnum.Down:
					showCardbackAnimation = "B_Summon_F_end_ssa";
					this.mQueuedAnimationName += "_F_ssa";
					break;
					
				case DirectionEnum.Up:
					showCardbackAnimation = "B_Summon_B_end_ssa";
					this.mQueuedAnimationName += "_B_ssa";
					break;
					
				}
				
				this.SetSpriteAnimation(showCardbackAnimation);
				if (this.mCurrentDirection == DirectionEnum.Right) {
					this.mPlayerSprite.GetComponent<SsSprite>().hFlip = true;
				}
				else {
					this.mPlayerSprite.GetComponent<SsSprite>().hFlip = false;
				}
				
				
				this.mPlayerSprite.GetComponent<SsSprite>().PlayCount = 1;
				
				if (mHealth > 0) {
					this.mPlayerSprite.GetComponent<SsSprite>().AnimationFinished = delegate(SsSprite SsSprite) {
						this.SetSpriteAnimation(this.mQueuedAnimationName);
						this.mPlayerSprite.GetComponent<SsSprite>().PlayCount = 0;
					};
				}
				
				this.mCurrentAttack = 0;
			}
		}
	}
	
	/// <summary>
	/// Resolves a finished hit effect. The order matters: choose the next attacker, start
	/// DealDamage, which waits 0.44 s before consuming the front result, then decide on the next
	/// hit and the double-attack extra.
	/// </summary>
	public void FinishAttackAnimation() {
		if (!(doubleAttack && mCurrentAttack < 1))
		{
			// While the double-attack extra is pending, the attacker stays the same for it.
			this.UpdateNextMonster();
		}
		
		if (this.monsterCage == null) {
			this.monsterCage = FindObjectOfType<MonsterCageController>();
		}
		this.monsterCage.ReturnFirstCard();
		
		Labyrinth.GetInstance().gameState = GameState.EnemyHitDamage;
		this.StartCoroutine("DealDamage");
		
		mLastAttackedElement = mLastBattleResults[0].element;
		
		if (!(doubleAttack && mCurrentAttack < 1))
		{
			// Skipped for the first of two double-attack hits, so the hit counter drops once per
			// monster.
			this.DidEndEnemyHitDamage();
		}
		
		CheckCurrentAttackCount();
		
	}
	
	/// <summary>
	/// Coroutine that waits 0.44 s, then shows critical and element effects, schedules the popup
	/// and applies the front result.
	/// </summary>
	private IEnumerator DealDamage() {
		yield return new WaitForSeconds(Player.kAttackAnimationSpacing * 4.4f);
		
		this.mAttackEnemy = this.mCurrentTarget; // Hacky fix because enemy may get destroyed by now.
		
		// Damage done here
		if (mLastBattleResults[0].isCritical) {
			this.ShowCriticalEffect();
		}
		
		// Started before InitDamageToEnemy so PlayElementEffect reads the front result before it
		// is removed.
		this.StartCoroutine(this.PlayElementEffect());
		
		Invoke("StartDamageAnimation", showDamageCountAndShakeMonsterDelay);
		
		this.InitDamageToEnemy();
	}
	
	/// <summary>
	/// Needs the enemy indicator found in Reset; without it nothing is shown.
	/// </summary>
	private void ShowEnemyHealthIndicator(string monsterID, int healthValue, int maxHealthValue) {
		if (this.enemyHealthIndicator != null) {
			this.enemyHealthIndicator.SetMonster(monsterID);
			this.enemyHealthIndicator.SetHealthValuePerBar(maxHealthValue);
			this.enemyHealthIndicator.SetHealthValue(healthValue, false, false, null);
			
			InGameUIController.GetInstance().ShowEnemyStatus(true);
		}
	}
	
	/// <summary>
	/// Animates the enemy bar, then switches the status panel back to the player.
	/// </summary>
	private void UpdateEnemyHealthBars(int healthValue) {
		if (this.enemyHealthIndicator != null) {
			this.enemyHealthIndicator.SetHealthValue(healthValue, true, false, delegate() {
				InGameUIController.GetInstance().ShowPlayerStatus(true);
			});
		}
	}
	
	/// <summary>
	/// Animates the main bar to inNewHealth, passing the callback along.
	/// </summary>
	public void UpdateHealthBars(int inOriginalHealth, int inNewHealth, System.Action didFinishDelegate = null) {
		playerHealthIndicator.SetHealthValue(inNewHealth, true, false, didFinishDelegate);
	}
	
	/// <summary>
	/// Adds inHealth to an existing shield on the given tile, or creates a new shield there. A row
	/// or col of -1 puts the new shield on the player's tile.
	/// </summary>
	public void CreateMeatShield(int inHealth, Element element, int row = -1, int col = -1) {
		for (int i = 0; i < this.mMeatShields.Count; i ++) {
			if (this.mMeatShields[i] != null && this.mMeatShields[i].GetComponent<TileObject>().parentTile.row == row
				&& this.mMeatShields[i].GetComponent<TileObject>().parentTile.col == col) {
				this.mMeatShields[i].GetComponent<PlayerMeatShield>().mHealth += inHealth;
				TopUIEffectController.GetInstance().ShowHealEffect(row, col, inHealth);
				return;
			}
		}
		
		string [] meatShieldPrefabNames = new string [] {
			"PlayerMeatShieldPrefab", "PlayerMeatShieldFirePrefab", "PlayerMeatShieldWaterPrefab", "PlayerMeatShieldGreenPrefab",
			"PlayerMeatShieldLightPrefab", "PlayerMeatShieldDarkPrefab"
		};
		// The six prefab names are indexed by the Element value, so only values 0-5 have a prefab.
		GameObject meatShieldPrefab = FileUtility.LoadResource(meatShieldPrefabNames[(int)element]) as GameObject;
		
		GameObject meatShield = MonoBehaviour.Instantiate(meatShieldPrefab) as GameObject;
		if (row != -1 && col != -1)
		{
			meatShield.GetComponent<TileObject>().OnCreate(Labyrinth.GetInstance().GetTileForCoordinates(row, col).GetComponent<Tile>());
		}
		else
			meatShield.GetComponent<TileObject>().OnCreate(this.GetCurrentTile());

		Vector3 localPosition = meatShield.transform.localPosition;
		// Depth matches the player sprite so the shield draws on the same layer.
		localPosition.z = mPlayerSprite.transform.localPosition.z;
		meatShield.transform.localPosition = localPosition;
		meatShield.transform.localScale = new Vector3(1, 1, 1);
		meatShield.GetComponent<PlayerMeatShield>().mHealth = inHealth;
		meatShield.GetComponent<PlayerMeatShield>().element = element;
		
		this.mMeatShields.Add(meatShield);
		
	}
	
	/// <summary>
	/// True when any shield's tile has the same row and column.
	/// </summary>
	public bool IsPlayerMeatShieldOnTile (Tile tile)
	{
		foreach (GameObject meatShield in mMeatShields)
		{
			PlayerMeatShield meatShieldComponent = meatShield.GetComponent<PlayerMeatShield>();
			
			if (tile.row == meatShieldComponent.parentTile.row && tile.col == meatShieldComponent.parentTile.col)
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Only the first shield is used, and only for damage from an enemy; inElement does not affect
	/// the choice.
	/// </summary>
	private PlayerMeatShield GetPlayerMeatShield(
		Element inElement = Element.None, Enemy inFromEnemy = null)
	{
		if (mMeatShields.Count > 0 && mMeatShields[0] != null 
			&& inFromEnemy != null) {
			return mMeatShields[0].GetComponent<PlayerMeatShield>();
		}
		return null;
	}
	
	/// <summary>
	/// Single path for health changes. Negative values are damage, absorbed by a meat shield or
	/// reduced by resistances. Zero or positive values heal, capped at maximum. Both paths end by
	/// updating bars and the battle log.
	/// </summary>
	public void AddHealth(int inHealth, bool inbPlaySE = true,
		Element inElement = Element.None, System.Action didFinishDelegate = null,
		Enemy inFromEnemy = null, int inEnemyHealth = 0, string inSkillID = null, 
		bool isCritical = false, bool inbFromBuff = false)
	{
		int delta = inHealth;
		if (delta < 0)
		{
			// A dead player takes no further damage, and nothing else in this call runs.
			if (mHealth <= 0)
			{
				return;
			}
			
			this.mPlayerCollider.GetComponent<PlayerSprite>().SetComboParticle(false);
			
			if ( mHealth > 0 ) {
				PlayerMeatShield meatShield = GetPlayerMeatShield(inElement, inFromEnemy);
				if (meatShield != null)
				{
					float bonus = MonsterManager.GetAttackElementBonusRatio(meatShield.element, inElement);
					// The shield takes damage scaled by element: delta -100 with bonus 1.5 removes
					// 150. The player's health, combo and mission damage are untouched.
					meatShield.mHealth += (int)(delta * bonus);

					TileObject tObject = meatShield.GetComponent<TileObject>();
					int elementAffinity = TopUIEffectController.GetElementAffinity(
						meatShield.element, inElement);

					TopUIEffectController.GetInstance().ShowDamageEffect(
						tObject.parentTile.row, tObject.parentTile.col,
						-delta, false, inElement, elementAffinity, null
						, string.Empty, true);

					// At zero or below, the first shield is destroyed and later hits reach the
					// next shield or the player.
					if (meatShield.mHealth <= 0)
					{
						Destroy(mMeatShields[0]);
						mMeatShields.RemoveAt(0);
						mMeatShields.TrimExcess();
					}
				}
				else
				{
					float totalResistance = 0.0f;
					
					int maxBuffIndex = -1;
					float maxBuffResistance = 0;
					for (int i = 0; i < this.mBuffs.Count; i ++)
					{
						if (this.mBuffs[i].mElementResistBonus != Element.None)
						{
							// Only the single strongest defense buff counts. An element-resist
							// buff gives mDefense against its element and mOtherDefense otherwise;
							// other buffs with positive mDefense contribute their mOtherDefense.
							float maxBuffValue = this.mBuffs[i].mElementResistBonus == inElement ? this.mBuffs[i].mDefense : this.mBuffs[i].mOtherDefense;
							if (maxBuffIndex == -1 || maxBuffResistance < maxBuffValue)
							{
								maxBuffIndex = i;
								maxBuffResistance = maxBuffValue;
							}
						}
						else
						{
							float buffValue = this.mBuffs[i].mOtherDefense;
							
							if (this.mBuffs[i].mDefense > 0)
							{
								if (maxBuffIndex == -1 || maxBuffResistance < buffValue)
								{
									maxBuffIndex = i;
									maxBuffResistance = buffValue;
								}
							}
						}
					}
					
					if (maxBuffIndex != -1)
					{
						totalResistance += maxBuffResistance;
					}
					
					// Resistance passives stack on the buff: ElementalResistance only against its
					// element, DefenseBonus always, and each plays its block effect.
					for (int i = 0; i < mMonsters.Count; i ++)
					{
						if (this.mMonsters[i].GetComponent<Monster>().mPassiveSkill != null)
						{
							if (this.mMonsters[i].GetComponent<Monster>().mPassiveSkill.skillType == PassiveSkillType.ElementalResistance)
							{
								if ((this.mMonsters[i].GetComponent<Monster>().mPassiveSkill as PSElementalResistance).mElement == inElement)
								{
									totalResistance += (this.mMonsters[i].GetComponent<Monster>().mPassiveSkill as PSElementalResistance).mResistanceModifier;
									this.mMonsters[i].GetComponent<Monster>().PlayPassiveBlock();
								}
							}
							else if (this.mMonsters[i].GetComponent<Monster>().mPassiveSkill.skillType == PassiveSkillType.DefenseBonus)
							{
								totalResistance += (this.mMonsters[i].GetComponent<Monster>().mPassiveSkill as PSDefenseBonus).mDefenseModifier;
								this.mMonsters[i].GetComponent<Monster>().PlayPassiveBlock();
							}
						}
					}
					
					// The monster in the first ready cage also adds its HeadElementalResistance
					// against its element.
					MonsterCage topCage = GetMonsterCage().GetReadyMonsterCageAtIndex(0);
					if (topCage != null)
					{
						Monster monster = topCage.GetMonsterCard().GetComponent<Monster>();
						if (monster != null)
						{
							if (monster.mPassiveSkill != null && monster.mPassiveSkill.skillType == PassiveSkillType.HeadElementalResistance
								&& (monster.mPassiveSkill as PSHeadElementalResistance).mElement == inElement)
							{
								totalResistance += (monster.mPassiveSkill as PSHeadElementalResistance).mResistanceModifier;
							}
						}
					}
					else
					{
						UnityEngine.Debug.Log("MonsterCage == null");
					}
	
					// Damage shrinks by the total fraction, truncated: delta -200 with 0.25 gives
					// -200 - (-50) = -150.
					delta -= (int)(delta * totalResistance);
					
					TopUIEffectController.GetInstance().ShowDamageEffect(row, col, -delta, false, inElement, 0, null, string.Empty, true);
					Hashtable hashArgs = new Hashtable();
					hashArgs.Add("x", 0.01f);
					hashArgs.Add("y", 0.01f);
					hashArgs.Add("time", 0.5f);
					iTween.ShakePosition(GameObject.Find("GameplayCamera"), hashArgs);
					
					// Fraction of maximum health lost, capped by what was left: maximum 1000,
					// health 300, damage 500 give 0.3.
					float ratioShakeEnemyTile = Mathf.Abs(delta) / (float)mStartingHealth;
					if (Mathf.Abs(delta) > mHealth)
					{
						ratioShakeEnemyTile = (float)mHealth / (float)mStartingHealth;
					}
					
					mHealth += delta;
					// Guts revives at 1 health when the fraction lost meets its threshold and a
					// random roll is below its trigger chance. With death disabled, health is
					// always set back to 1.
					if (mHealth <= 0)
					{
						mHealth = 0;
						for (int i = 0; i < mMonsters.Count; i ++)
						{
							if (mMonsters[i].GetComponent<Monster>().mPassiveSkill != null &&
								mMonsters[i].GetComponent<Monster>().mPassiveSkill.skillType == PassiveSkillType.Guts)
							{
								PSGuts guts = mMonsters[i].GetComponent<Monster>().mPassiveSkill as PSGuts;
								
								float healthThreshold = guts.mHealthThreshold;
								
								if (ratioShakeEnemyTile >= healthThreshold)
								{
									if (UnityEngine.Random.Range(0.0f, 1.0f) < guts.mTriggerPercentage)
									{
										mHealth = 1;
										mMonsters[i].GetComponent<Monster>().ShowPopupForAbility(0);
									}
								}
							}
						}
						
						if (Labyrinth.GetInstance().mbDeathEnabled == false)
						{
							mHealth = 1;
						}
					}
					
					// only play the damage animation once on this turn, so we
					// don't play the animation while animating the first one
					if (!mbShowDeath) {
						this.PlayDamageAnimation(ratioShakeEnemyTile >= 0.5f || !(mHealth > 0), inFromEnemy);
					}
					
					// Damage without an enemy source (poison, burns, absorption) never kills;
					// health is set back to 1 after the animation choice.
					if (inFromEnemy == null && mHealth <= 0) {
						mHealth = 1;
					}
					
					// Death stops the sprite at frame 30 and scatters coins and drops.
					if (mHealth <= 0)
					{
						this.mPlayerSprite.GetComponent<SsSprite>().EndFrame = 30;
						
						//animate coins and cards
						this.DropObjects();
						
						this.mPlayerCollider.GetComponent<PlayerSprite>().SetComboParticle(false);
					}
					
					// When the damage animation ends, death sets mbShowDeath, which Update turns
					// into game over. Otherwise the player returns to idle.
					this.mPlayerSprite.GetComponent<SsSprite>().AnimationFinished = delegate(SsSprite SsSprite) {
						// only play the defeat animation once on this turn
						if (mHealth <= 0) {
							mbShowDeath = true;
							JSONLabyrinthData mJSONLabyrinthData = Labyrinth.GetInstance().mJSONLabyrinthData;
							// Analytics event recording the stage as floor number minus one.
							int tmpFloorNumber = GetInstance().floorNumber-1;
							FiveRocksUnity.FiveRocks.TrackEvent("バトル", "死亡",mJSONLabyrinthData.region_id+":"+mJSONLabyrinthData.name+":"+mJSONLabyrinthData.id,"ステージ"+tmpFloorNumber, 0);
						}
						else
						{
						    FaceCurrentDirection();
						}
					};
					
					this.mPlayerSprite.GetComponent<SsSprite>().Play();
					
					// Hits not caused by buffs cost one combo, never below 1, and clear the extra
					// attack indicators.
					if ( !inbFromBuff ) {
						mCurrentCombo--;
						mCurrentCombo = Mathf.Max(mCurrentCombo, 1);
						attackCalculator.UpdateAttackRatio(mCurrentCombo);
					
						ClearAdditionalAttackIndicators();
					}
					if (LabyrinthMissionManager.GetInstance() != null)
					{
						LabyrinthMissionManager.GetInstance().AddReceivedDamage(-delta);
					}
				}
				
				System.Action finishCalled = delegate () {
					UnityEngine.Debug.Log("eEvent.PlayerTakesDamage finished.");
				};
				
				PLLuaManager.GetInstance().SetDidFinishDialogDelegate(finishCalled);
				
				// If no Lua handler takes OnPlayerTakesDamage, the finish callback is cleared and
				// run directly.
				if (!PLLuaManager.GetInstance().RaiseEvent("OnPlayerTakesDamage", delta))
				{
					PLLuaManager.GetInstance().SetDidFinishDialogDelegate(null);
					finishCalled.Invoke();
				}
			}
		}
		else
		{
			this.mHealth += delta;
			
			// Heals are capped at maximum, so healing 500 at 1800 of 2000 leaves 2000.
			if (this.mHealth > this.mStartingHealth)
			{
				this.mHealth = this.mStartingHealth;
			}

			if (inbPlaySE) {
				AudioManager.GetInstance ().PlaySE ("Heal", transform.position);
			}
			
			if (mHealParticle == null)
			{
				mHealParticle = FileUtility.LoadResource("MonsterUnlockParticle") as GameObject;
			}
			GameObject healEffect = (GameObject)GameObject.Instantiate(mHealParticle);
			healEffect.transform.parent = this.mPlayerGroup.transform.parent;
			healEffect.transform.localScale = new Vector3(1f, 1f, 1f);
			healEffect.transform.position = this.mPlayerGroup.transform.position;
			// The heal particle is removed after 1 s.
			Destroy(healEffect, 1);
			
			TopUIEffectController.GetInstance().ShowHealEffect(GetInstance().row, GetInstance().col, delta);
			CheckPassiveSkillBonus();
		}
		
		// Refreshes both bars and logs the requested amount, inHealth, before resistance.
		UpdateHealthBars(mHealth - delta, mHealth, didFinishDelegate);

		this.UpdateHealthIndicator(this.mHealth, true);
		UpdateBattleLog(inFromEnemy, inHealth, inEnemyHealth, inSkillID, isCritical);
	}
	
	/// <summary>
	/// After a heal, the cage attack is refreshed unless a monster has the FogRecovery passive.
	/// </summary>
	public void CheckPassiveSkillBonus() {
		bool hasFogSkill = false;
		for (int i = 0; i < this.mMonsters.Count; i ++) {
			Monster monster = this.mMonsters[i].GetComponent<Monster>();
			if (monster.mPassiveSkill != null && monster.mPassiveSkill.skillType == PassiveSkillType.FogRecovery) {
				hasFogSkill = true;
			}
		}
		
		if (!hasFogSkill) {
			this.monsterCage.UpdateAttack(true, false, 0, 0, Element.None, true);
		}
	}
	
	/// <summary>
	/// Each Counter or ElementCounter passive strikes back. Strikes are staggered by 0.3 s and only
	/// the first shakes the enemy.
	/// </summary>
	public void CalculateCounter(Enemy inFromEnemy)
	{
		if (inFromEnemy != null && mHealth > 0) {
			float counterDelay = 0.0f;
			bool bFirstPlayShake = true;
			for (int i = 0; i < mMonsters.Count; i ++)
			{
				if (this.mMonsters[i].GetComponent<Monster>().mPassiveSkill != null)
				{
					if (this.mMonsters[i].GetComponent<Monster>().mPassiveSkill.skillType == PassiveSkillType.ElementCounter) {
						// The product of the enemy's last attack and the modifier is used only
						// when negative: -400 * 0.5 deals 200, while any result of 0 or above
						// becomes -1, one point of damage.
						int damageCounterModifier = (int)(inFromEnemy.mLastAttack * (this.mMonsters[i].GetComponent<Monster>().mPassiveSkill as PSElementCounter).mDamageCounterModifier);
						if (damageCounterModifier >= 0) {
							damageCounterModifier = -1;
						}
						StartCoroutine(PlayCounter(inFromEnemy, damageCounterModifier, (this.mMonsters[i].GetComponent<Monster>().mPassiveSkill as PSElementCounter).mElement, counterDelay, bFirstPlayShake));
						this.mMonsters[i].GetComponent<Monster>().ShowPopupForAbility(0);
						counterDelay += 0.3f;
						bFirstPlayShake = false;
					}
					else if (this.mMonsters[i].GetComponent<Monster>().mPassiveSkill.skillType == PassiveSkillType.Counter) {
						int damageCounterModifier = (int)(inFromEnemy.mLastAttack * (this.mMonsters[i].GetComponent<Monster>().mPassiveSkill as PSCounter).mDamageCounterModifier);
						if (damageCounterModifier >= 0) {
							damageCounterModifier = -1;
						}
						StartCoroutine(PlayCounter(inFromEnemy, damageCounterModifier, Element.None, counterDelay, bFirstPlayShake));
						this.mMonsters[i].GetComponent<Monster>().ShowPopupForAbility(0);
						counterDelay += 0.3f;
						bFirstPlayShake = false;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Coroutine: after the delay, the enemy may already be gone, so damage is applied only to a
	/// valid instance.
	/// </summary>
	private IEnumerator PlayCounter(Enemy inEnemy, int inDamage, Element inElement, float inSeconds = 0, bool inbPlayShake = false) {
		yield return new WaitForSeconds(inSeconds);
		
		if (Enemy.IsValidInstance(inEnemy)) {
			if (AudioManager.GetInstance() != null)
			{
				AudioManager.GetInstance().PlaySE("Damage", 1.0f, 1.0f, 0);
			}
			
			inEnemy.AddHealth(inDamage, true, inElement, true, 0, null, false, false, inbPlayShake);
		}
	}
	
	/// <summary>
	/// Plays B_Dmg, or B_Down for large hits, in the facing direction. It flips the sprite toward
	/// an attacker on the other side.
	/// </summary>
	public void PlayDamageAnimation(bool inbLarge, Enemy inFromEnemy = null) {
		string damageAnimation = "B_Dmg";
		if (inbLarge) {
			damageAnimation = "B_Down";
		}
		
		switch (mCurrentDirection) {
		case DirectionEnum.Left:
			damageAnimation += "_S_ssa";
			break;
			
		case DirectionEnum.Right:
			damageAnimation += "_S_ssa";
			break;
			
		case DirectionEnum.Down:
			damageAnimation += "_F_ssa";
			break;
			
		case DirectionEnum.Up:
			damageAnimation += "_B_ssa";
			break;
		}
		
		
		this.SetSpriteAnimation(damageAnimation);
		if (this.mCurrentDirection == DirectionEnum.Right)
		{
			this.mPlayerSprite.GetComponent<SsSprite>().hFlip = true;
		}
		else
		{
			this.mPlayerSprite.GetComponent<SsSprite>().hFlip = false;
		}
		// Facing right with the attacker on a lower row, or left with it on a higher row, turns
		// the sprite around.
		if (inFromEnemy != null)
		{
			if (this.mCurrentDirection == DirectionEnum.Right && inFromEnemy.parentTile.row < this.GetCurrentTile().row)
			{
				this.mPlayerSprite.GetComponent<SsSprite>().hFlip = false;
			}
			else if (this.mCurrentDirection == DirectionEnum.Left && inFromEnemy.parentTile.row > this.GetCurrentTile().row)
			{
				this.mPlayerSprite.GetComponent<SsSprite>().hFlip = true;
			}
		}
		mPlayerSprite.GetComponent<SsSprite>().ResetAnimationStatus();
		this.mPlayerSprite.GetComponent<SsSprite>().PlayCount = 1;
	}
	
	/// <summary>
	/// Looks the small bar up again on every call, so playerBuffIndicator must be set.
	/// </summary>
	public void UpdateHealthIndicator(int inHealth, bool animated) {
		healthIndicator = playerBuffIndicator.transform.Find ("PlayerHealthGroup").GetComponent<EnemyHealthIndicator>();
		
		if (healthIndicator != null)
		{
			healthIndicator.SetHealthValue(inHealth, animated, false, null);
		}
	}
	
	/// <summary>
	/// Logs MISS for a zero player health change from an enemy, else CRITICAL or HIT. Without an
	/// enemy the entry targets the player with NONE.
	/// </summary>
	public void UpdateBattleLog(Enemy inEnemy = null, int inPlayerHealth = 0, int inEnemyHealth = 0, string inSkillID = null, bool isCritical = false) {
		string monsterID = inEnemy != null ? inEnemy.appearMonsterID.ToString() : null;
		Tile tileObject = inEnemy != null ? inEnemy.parentTile : null;
		
		BattleLogTarget target = inEnemy != null ? BattleLogTarget.ENEMY : BattleLogTarget.PLAYER;
		BattleLogResult result = BattleLogResult.NONE;
		if (inEnemy != null) {
			if (inPlayerHealth == 0) {
				result = BattleLogResult.MISS;
			}
			else {
				if (isCritical) {
					result = BattleLogResult.CRITICAL;
				}
				else {
					result = BattleLogResult.HIT;
				}
			}
		}
		
		List<Buff> targetBuffs = inEnemy != null ? inEnemy.buffs : null;
		
		MonsterData playerMonster = this.monsters[mCurrentMonsterAttackElementIndex].GetComponent<Monster>().mMonsterData;
		
		InGameLogManager.GetInstance().AddBattle(playerMonster.mUID, monsterID, this.GetCurrentTile(), tileObject, target, result, inPlayerHealth, inEnemyHealth,
			inSkillID, this.mBuffs, targetBuffs);	
	}
	
	/// <summary>
	/// Revives the player: adds one combo per deck entry, heals to full, removes bad-effect buffs,
	/// charges every active skill, restarts music and pulls dropped objects back.
	/// </summary>
	public void Continue() {
		int numChances = this.monsterCage.MonsterDeckArray.Count;
		for(var i=0; i<numChances; i++) {
			AddCombo(false);
		}
		attackCalculator.UpdateAttackRatio(mCurrentCombo);
		// Input is re-enabled from the heal's finish callback, once the bar animation completes.
		this.AddHealth(mStartingHealth, true, Element.None, delegate() {
			if ( GameplayUIController.GetInstance () != null ) {
				GameplayUIController.GetInstance ().EnableInput (true);
			}
		});
		
		// Back to front, so RemoveAt does not skip the next buff.
		for (var i = this.mBuffs.Count - 1; i >= 0; i--) {
			if (i < mBuffs.Count && mBuffs[i] != null) {
				Buff buff = mBuffs [i];
				if (buff.IsBadEffect()) {
					mBuffs.RemoveAt(i);
				}
			}
		}
		
		mBuffs.TrimExcess();
		
		this.UpdateBuffIcons();		
		
		// Refill all skill bars so the players can use the abilities after the revival.
		for (int i = 0; i < this.monsterCage.MonsterCageArray.Count; i ++)
		{
			MonsterCard deckCard = this.monsterCage.MonsterCageArray[i].GetMonsterCard();
			if (deckCard != null)
			{
				Monster deckCardMonsterComponent = deckCard.GetComponent<Monster>();
				if (deckCardMonsterComponent != null && deckCardMonsterComponent.HasActiveSkill())
				{
					// Adds one full skill requirement to every card with an active skill.
					deckCardMonsterComponent.AddBoostValue(deckCardMonsterComponent.mSkillBoostRequirement, true);
				}
			}
		}

		if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().StopBGM();
		}
		Labyrinth.GetInstance().PlayBGMForCurrentTheme();
		
		PlayVictoryAnimation(delegate(SsSprite SsSpriteInput) {
			GetInstance().FaceCurrentDirection();
		});
		
		this.OnCompleteContinueAnimation();
	}

	/// <summary>
	/// Scatters ten coins plus one sprite per received monster and material around the player. The
	/// list is cleared only by OnCompleteContinueAnimation.
	/// </summary>
	public void DropObjects() {
		// coins
		for (int i = 0; i < 10; i++)
		{
			GameObject coin = MonoBehaviour.Instantiate(FileUtility.LoadResource("CoinPrefab_Gameover") as GameObject) as GameObject;
			
			coin.transform.parent = GameObject.Find("GameplayAnchor").transform;
			coin.GetComponent<UISprite>().MakePixelPerfect();
			
			mDroppedObjects.Add(coin);
		}
		
		// souls
		for (int i = 0; i < mReceivedMonsters.Count; i++) {
			GameObject soul = MonoBehaviour.Instantiate(FileUtility.LoadResource("SoulPrefab") as GameObject) as GameObject;
			
			soul.transform.parent = GameObject.Find("GameplayAnchor").transform;
			soul.transform.localScale = new Vector3(0.4f, 0.4f, 1f);
			
			mDroppedObjects.Add(soul);
		}
		
		// materials
		for (int i = 0; i < mReceivedMaterials.Count; i++) {
			GameObject material = MonoBehaviour.Instantiate(FileUtility.LoadResource("MaterialPrefab") as GameObject) as GameObject;
			
			material.transform.parent = GameObject.Find("GameplayAnchor").transform;
			material.transform.localScale = new Vector3(0.4f, 0.4f, 1f);
			
			mDroppedObjects.Add(material);
		}
		
		for (int i = 0; i < mDroppedObjects.Count; i++) {
			GameObject droppedObject = mDroppedObjects[i];
			
			droppedObject.transform.position = this.mPlayerGroup.transform.position;
			
			float targetX = 30.0f;
			// x is drawn in [-90, 90] and values inside (-30, 30) are pushed out by 30 (10 to 40,
			// -5 to -35), so nothing lands on the player.
			float currentPositionX = UnityEngine.Random.Range(-90f, 90f);
			if (currentPositionX < targetX && currentPositionX > -targetX) {
				if (currentPositionX < 0) {
					currentPositionX -= targetX;
				}
				else {
					currentPositionX += targetX;
				}
			}
			currentPositionX += mPlayerGroup.transform.localPosition.x;
			
			// y is drawn in [-100, 30]; values in (-40, 20) move 30 down if negative, else 20 up
			// (-10 to -40, 5 to 25).
			float currentPositionY = UnityEngine.Random.Range(-100f, 30f);
			if (currentPositionY > -40f && currentPositionY < 20f) {
				if (currentPositionY < 0) {
					currentPositionY -= 30f;
				}
				else {
					currentPositionY += 20f;
				}
			}
			currentPositionY += mPlayerGroup.transform.localPosition.y;
			
			// Depth follows the landing height, offset by 58, and z is fixed at 150.
			droppedObject.GetComponent<TileObject>().ForceUpdateZDepth (currentPositionY - 58);
			Vector3 pos = droppedObject.transform.localPosition;
			pos.z = 150;
			droppedObject.transform.localPosition = pos;
			
			Hashtable hashArgs = new Hashtable();
			hashArgs.Add("x", currentPositionX);
			hashArgs.Add("y", currentPositionY);
			hashArgs.Add("isLocal", true);
			hashArgs.Add("time", 1f);
			hashArgs.Add("easetype", "easeOutQuint");
			iTween.MoveTo(droppedObject, hashArgs);
		}
	}

	/// <summary>
	/// Tweens every dropped object back to the player over 0.25 s after 0.25 s and destroys it at
	/// 0.5 s.
	/// </summary>
	public void OnCompleteContinueAnimation() {
		for (int i = 0; i < mDroppedObjects.Count; i++) {
			GameObject droppedObject = mDroppedObjects[i];
			
			Hashtable hashArgs = new Hashtable();
			hashArgs.Add("x", mPlayerGroup.transform.localPosition.x);
			hashArgs.Add("y", mPlayerGroup.transform.localPosition.y);
			hashArgs.Add("isLocal", true);
			hashArgs.Add("delay", 0.25f);
			hashArgs.Add("time", 0.25f);
			hashArgs.Add("easetype", "linear");
			iTween.MoveTo(droppedObject, hashArgs);
			
			Destroy(droppedObject, 0.5f);
			
			// The state reset sits inside the loop, so with an empty list the game state is left
			// unchanged.
			Labyrinth.GetInstance().gameState = GameState.PlayerWait;
			Labyrinth.GetInstance().mbActioning= false;
		}
		
		mDroppedObjects.Clear();
	}
	
	/// <summary>
	/// PlayFogOpenAnimation and PlayItemPickupAnimation play their animation once in the facing
	/// direction, then the queued idle, but only when alive.
	/// </summary>
	public void PlayFogOpenAnimation() {
		
		string fogAnimation = string.Empty;
		this.mQueuedAnimationName = "Idle";
		switch (this.mCurrentDirection) {
		case DirectionEnum.Left:
			fogAnimation = "Banish_S_ssa";
			this.mQueuedAnimationName += "_S_ssa";
			break;
			
		case DirectionEnum.Right:
			fogAnimation = "Banish_S_ssa";
			this.mQueuedAnimationName += "_S_ssa";
			break;
			
		case DirectionEnum.Down:
			fogAnimation = "Banish_F_ssa";
			this.mQueuedAnimationName += "_F_ssa";
			break;
			
		case DirectionEnum.Up:
			fogAnimation = "Banish_B_ssa";
			this.mQueuedAnimationName += "_B_ssa";
			break;
			
		}
		
		this.SetSpriteAnimation(fogAnimation);
		if (this.mCurrentDirection == DirectionEnum.Right) {
			this.mPlayerSprite.GetComponent<SsSprite>().hFlip = true;
		}
		else
		{
			this.mPlayerSprite.GetComponent<SsSprite>().hFlip = false;
		}
		this.mPlayerSprite.GetComponent<SsSprite>().PlayCount = 1;
		
		if (mHealth > 0) {
			this.mPlayerSprite.GetComponent<SsSprite>().AnimationFinished = delegate(SsSprite SsSprite) {
				this.SetSpriteAnimation(this.mQueuedAnimationName);
				this.mPlayerSprite.GetComponent<SsSprite>().PlayCount = 0;
			};
		}
	}

	public void PlayItemPickupAnimation() {

		string fogAnimation = string.Empty;
		this.mQueuedAnimationName = "Idle";
		switch (this.mCurrentDirection) {
		case DirectionEnum.Left:
			fogAnimation = "ItemPickUp_S_ssa";
			this.mQueuedAnimationName += "_S_ssa";
			break;

		case DirectionEnum.Right:
			fogAnimation = "ItemPickUp_S_ssa";
			this.mQueuedAnimationName += "_S_ssa";
			break;

		case DirectionEnum.Down:
			fogAnimation = "ItemPickUp_F_ssa";
			this.mQueuedAnimationName += "_F_ssa";
			break;

		case DirectionEnum.Up:
			fogAnimation = "ItemPickUp_B_ssa";
			this.mQueuedAnimationName += "_B_ssa";
			break;

		}

		this.SetSpriteAnimation(fogAnimation);
		if (this.mCurrentDirection == DirectionEnum.Right) {
			this.mPlayerSprite.GetComponent<SsSprite>().hFlip = true;
		}
		else
		{
			this.mPlayerSprite.GetComponent<SsSprite>().hFlip = false;
		}
		this.mPlayerSprite.GetComponent<SsSprite>().PlayCount = 1;
		
		if (mHealth > 0) {
			this.mPlayerSprite.GetComponent<SsSprite>().AnimationFinished = delegate(SsSprite SsSprite) {
				this.SetSpriteAnimation(this.mQueuedAnimationName);
				this.mPlayerSprite.GetComponent<SsSprite>().PlayCount = 0;
			};
		}
	}
	
	/// <summary>
	/// Skipped without a sprite or animation, when dead, or when a Win animation is already
	/// playing, so the kill-up check runs once.
	/// </summary>
	public void PlayVictoryAnimation(SsSprite.AnimationCallback inCallback = null) {
		if (this.mPlayerSprite == null) {
			return;
		}
		SsSprite ssSprite = this.mPlayerSprite.GetComponent<SsSprite>();
		if (ssSprite == null || ssSprite.Animation == null) {
			return;
		}
		if (mHealth <= 0 || ssSprite.Animation.name.Contains ("Win")) {
			return;
		}
		
		SetSpriteAnimation("Win01_ssa");
		ssSprite.PlayCount = 1;
		
		if (mHealth > 0) {
			this.CheckKillupPassiveSkill();
			
			if (!invisible) {
				isVictoryAnimation = true;
			}
			
			// Replaces any earlier finish callback; a null callback removes it.
			ssSprite.AnimationFinished = inCallback;
		}
	}

	/// <summary>
	/// Grants the kill-up attack bonus for the last attacker, then clears it so one kill grants it
	/// once.
	/// </summary>
	public void CheckKillupPassiveSkill() {
		if (this.lastAttackMonster != null && this.lastAttackMonster.mPassiveSkill != null && this.lastAttackMonster.mPassiveSkill.skillType == PassiveSkillType.KillupAttackBonus)
		{
			PSKillupAttackBonus bonusPassiveSkill = this.lastAttackMonster.mPassiveSkill as PSKillupAttackBonus;
			attackCalculator.AddKillupAttackBonusBuff(this.lastAttackMonster, bonusPassiveSkill.mAttackBonus, this.lastAttackMonster.mPassiveSkill.mID);
		}

		this.lastAttackMonster = null;
	}
	
	/// <summary>
	/// True only after victory while a Win animation is shown.
	/// </summary>
	public bool PlayingVictory() {
		if (Labyrinth.GetInstance().mbVictory) {
			SsSprite ssSprite = this.mPlayerSprite.GetComponent<SsSprite>();
			return ssSprite.Animation.name.Contains("Win");
		}
		
		return false;
	}
	
	/// <summary>
	/// Starts a move or action toward a tile. It returns false when the move is rejected and true
	/// when it is ignored because the player is busy, or when WalkPath reports completion.
	/// </summary>
	public bool SetTargetTile(GameObject inTargetTile, bool inbWalkOnly = false, bool inbWalkToEmpty = false) {
		// In a raid with no turns left, taps are rejected.
		if (Labyrinth.GetInstance().IsRaid() && currentRaidTurnCount == 0) {
			return false;
		}

		// Only one target at a time, only in PlayerWait, and only with no actors queued.
		if ((inTargetTile != null) && (mTargetTile == null) && (Labyrinth.GetInstance().gameState == GameState.PlayerWait) && Labyrinth.GetInstance().mActorQueue.Count == 0) {
			Tile targetTile = inTargetTile.GetComponent<Tile>();
			
			// Tapping your own empty tile does nothing unless walk-only or walk-to-empty was asked
			// for.
			if (GetCurrentTile() == targetTile && targetTile.objectStack.Count == 0 && !inbWalkOnly && !inbWalkToEmpty) {
				return false;
			}
			
			// Preview of the current combo, capped at 5, when tapping an open enemy tile.
			if (targetTile.open && targetTile.GetObjectsOfType(TileObjectType.Enemy).Count > 0 && mCurrentCombo > 1) {
				float showAttackRatio = PlayerAttackCalculator.GetShowAttackRatio(mCurrentCombo);
				TopUIEffectController.GetInstance().PlayComboDisplayEffect(mCurrentCombo > 5 ? 5 : mCurrentCombo,
					showAttackRatio, inTargetTile.transform.localPosition.y);
			}
			
			GameObject playerTile = Labyrinth.GetInstance().GetTileForCoordinates(mRow, mCol);
			List<GameObject> pathList = Labyrinth.GetInstance().GetClosestPath(playerTile, inTargetTile);

			// Walk-to-empty appends the target so the walk ends on the tile instead of next to it.
			if (pathList != null && pathList.Count > 0 && inbWalkToEmpty)
			{
				pathList.Add(inTargetTile);
			}
			
			// A null path also proceeds; only an empty list is treated as unreachable.
			if (pathList == null || pathList.Count > 0) {
				// Under a hold, paths longer than two entries are refused.
				if (GetInstance().mNonMovementTurns > 0 && pathList != null && pathList.Count > 2)
				{
					InGameUIController.GetInstance().ShowSkillWindow("Can't move, under hold for " + GetInstance().mNonMovementTurns + " turns.", 1.0f);
					return false;
				}
				
				Labyrinth.GetInstance().gameState = GameState.PlayerMoving;
				
				Labyrinth.GetInstance().QueueActor(this.gameObject);
				Labyrinth.GetInstance().ActivateQueue();
				
				mTargetTile = inTargetTile;
				
				Debug.Log("Target Tile Added");
				// Closed tiles get a tap frame: the challenge frame and slow fog next to enemies,
				// otherwise the OK frame and normal fog.
				if (!targetTile.open) {
					GameObject tapFrame = null;
					if (targetTile.EnemyNear()) {
						tapFrame = MonoBehaviour.Instantiate(Labyrinth.GetInstance().mTapFrameChallenge) as GameObject;
						((FogController)FindObjectOfType(typeof(FogController))).mbNextFogSlow = true;
					}
					else {
						tapFrame = MonoBehaviour.Instantiate(Labyrinth.GetInstance().mTapFrameOK) as GameObject;
						((FogController)FindObjectOfType(typeof(FogController))).mbNextFogSlow = false;
					}
					tapFrame.transform.parent = inTargetTile.transform.parent;
					tapFrame.transform.localPosition = new Vector3(inTargetTile.transform.localPosition.x, inTargetTile.transform.localPosition.y, -200);
					tapFrame.transform.localScale = new Vector3(1, 1, 1);
					tapFrame.GetComponent<SsSprite>().DestroyAtEnd = true;
				}
				
				// Non-enemy objects on the tile that are not already tweening pulse to 1.3x over
				// 0.15 s and back.
				for (int i = 0; i < targetTile.objectStack.Count; i++) {
					if (targetTile.objectStack[i] != null && targetTile.objectStack[i].GetComponent<iTween>() == null && targetTile.objectStack[i].GetComponent<Enemy>() == null) {
						Vector3 zoomedSize = targetTile.objectStack[i].transform.localScale;
						zoomedSize.y *= 1.3f;
						zoomedSize.x *= 1.3f;
						
						Hashtable hashArgs = new Hashtable();
						hashArgs.Add("isLocal", true);
						hashArgs.Add("time", 0.15f);
						hashArgs.Add("x", zoomedSize.x);
						hashArgs.Add("y", zoomedSize.y);
						hashArgs.Add("easeType", iTween.EaseType.easeOutSine);
						iTween.ScaleTo(targetTile.objectStack[i], hashArgs);
						
						// Read back before the first tween has progressed, so the second tween
						// returns to the original scale.
						zoomedSize = targetTile.objectStack[i].transform.localScale;
						zoomedSize.y = targetTile.objectStack[i].transform.localScale.y;
						zoomedSize.x = targetTile.objectStack[i].transform.localScale.x;
						
						hashArgs = new Hashtable();
						hashArgs.Add("isLocal", true);
						hashArgs.Add("time", 0.15f);
						hashArgs.Add("delay", 0.15f);
						hashArgs.Add("x", zoomedSize.x);
						hashArgs.Add("y", zoomedSize.y);
						hashArgs.Add("easeType", iTween.EaseType.easeInSine);
						iTween.ScaleTo(targetTile.objectStack[i], hashArgs);
					}
				}

				return WalkPath(inbWalkOnly, inbWalkToEmpty);
			}
			else {
				if (!targetTile.open) {
					GameObject tapFrame = null;
					tapFrame = MonoBehaviour.Instantiate(Labyrinth.GetInstance().mTapFrameNG) as GameObject;
					tapFrame.transform.parent = inTargetTile.transform.parent;
					tapFrame.transform.localPosition = new Vector3(inTargetTile.transform.localPosition.x, inTargetTile.transform.localPosition.y, -200);
					tapFrame.transform.localScale = new Vector3(1, 1, 1);
					tapFrame.GetComponent<SsSprite>().DestroyAtEnd = true;
				}
				
				return false;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Tweens the player group along the path and sets the grid position to the final tile. It
	/// returns true only when the target is activated right away.
	/// </summary>
	public bool WalkPath(bool inbWalkOnly, bool inbWalkToEmpty = false) {
		GameObject playerTile = Labyrinth.GetInstance().GetTileForCoordinates(this.mRow, this.mCol);
		
		// if the target tile and player tile are the same then we don't need to walk
		if (playerTile == mTargetTile) {
			this.ActivateTargetTile(inbWalkOnly);
			
			if (!this.mbMovingNextFloor)
			{
				return true;
			}
		}
		
		AudioManager.GetInstance().PlaySE("footstep", mPlayerGroup.transform.position);
		
		List<GameObject> pathList = Labyrinth.GetInstance().GetClosestPath(playerTile, mTargetTile);
		
		if (inbWalkToEmpty && pathList != null && pathList.Count > 0)
		{
			pathList.Add(mTargetTile);
		}
		
		if (pathList == null) {
			return false;
		}
		
		float delay = 0f;
		
		float timeForEachStep = 0.15f;
		
		// Normally the walk stops one tile short of the target; when moving to the next floor it
		// walks onto it.
		int lastIteration = pathList.Count - 2;
		
		if (mbMovingNextFloor) {
			lastIteration = pathList.Count -1;
		}
		
		// Steps shorten on long walks: 8 steps gives 0.15 - (8/16) * 0.05 = 0.125 s, and 16 or
		// more gives 0.10 s.
		if (lastIteration > 1)
		{	
			int step = lastIteration;
			if (step > 16)
			{
				step = 16;
			}
			timeForEachStep -= ((float)step / 16) * kMovementSpeedTime/3;
		}
		
		for (int i = 1; i < lastIteration + 1; i++) {
			Hashtable hashArgs = new Hashtable();
			GameObject path = pathList[i] as GameObject;
			hashArgs.Add("x", path.transform.position.x);
			hashArgs.Add("y", path.transform.position.y);
			hashArgs.Add("time", timeForEachStep);
			hashArgs.Add("easetype", "linear");
			hashArgs.Add("delay", delay);
			
			// Only the last step calls ActivateTargetTile with inbWalkOnly when it completes.
			if (i == lastIteration) {
				hashArgs.Add("oncomplete", "ActivateTargetTile");
				hashArgs.Add("onCompleteTarget", this.gameObject);
				hashArgs.Add("onCompleteParams", inbWalkOnly);
			}
			
			delay += timeForEachStep;
			
			iTween.MoveTo(this.mPlayerGroup, hashArgs);
		}
		
		bool finalReturn = false;
		
		// An adjacent target gives lastIteration 0: no tweens are queued, lastTile is the start
		// tile, and activation happens immediately.
		Tile lastTile = pathList[lastIteration].GetComponent<Tile>();
		
		if (mRow == lastTile.row && mCol == lastTile.col)
		{
			this.ActivateTargetTile(inbWalkOnly);
			finalReturn = true;
		}
		
		// Set before the tweens run, so the grid position leads the visible sprite during the
		// walk.
		this.mRow = lastTile.row;
		this.mCol = lastTile.col;
		
		return finalReturn;
	}
	
	/// <summary>
	/// Moves the group to z -500 while the skill menu is open and back to 0 when it closes.
	/// </summary>
	public void ActivateSkillMenu(bool inbOpen) {
		Vector3 pos = mPlayerGroup.transform.localPosition;
		if (inbOpen) {
			pos.z = -500;	
		} else {
			pos.z = 0;
		}
		mPlayerGroup.transform.localPosition = pos;
	}
	
	private void ExecuteAction() {
		
	}
	
	/// <summary>
	/// Arrival handler. It faces the target, then attacks a live enemy, clicks objects on an open
	/// tile, or opens a closed tile, and finally reports the action finished.
	/// </summary>
	public void ActivateTargetTile(bool inbWalkOnly) {

		if (Labyrinth.GetInstance().IsRaid() && currentRaidTurnCount == 0) {
			return;
		}

		if (mTargetTile != null) {
			Labyrinth labyrinth = Labyrinth.GetInstance();

			Tile targetTile = mTargetTile.GetComponent<Tile>();

			// The Lua event gets the position before facing and any opening.
			PLLuaManager.GetInstance().RaiseEvent("OnPlayerMoved", this.mRow, this.mCol);
			
			// Row changes turn the player left or right and column changes turn it up or down;
			// rows are checked first.
			if (mRow > targetTile.row) {
				this.mCurrentDirection = DirectionEnum.Left;
			}
			else if (mRow < targetTile.row) {
				this.mCurrentDirection = DirectionEnum.Right;
			}
			else if (mCol < targetTile.col) {
				this.mCurrentDirection = DirectionEnum.Down;
			}
			else if (mCol > targetTile.col) {
				this.mCurrentDirection = DirectionEnum.Up;
			}
			
			this.FaceCurrentDirection();
			
			FogController fog = Labyrinth.GetInstance().mFogController;
			
			if (targetTile.open && !mbMovingNextFloor &&
				(targetTile.objectStack.Count > 0 || (targetTile.referenceTile != null && targetTile.referenceTile.GetComponent<Tile>().objectStack.Count > 0))) {
				// stepping onto already open tile activates it
				if (targetTile.referenceTile != null) {
					// objects such as enemy, chests, exit only exist on reference tiles
					if (targetTile.referenceTile.GetComponent<Tile>().GetObjectsOfType(TileObjectType.Enemy).Count > 0
						&& !targetTile.referenceTile.GetComponent<Tile>().GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>().IsDead()) {
						labyrinth.gameState = GameState.PlayerAttacking;
						GameObject targetEnemy = targetTile.referenceTile.GetComponent<Tile> ().GetObjectsOfType (TileObjectType.Enemy) [0];
						StartCoroutine( StartAttackSequence( targetEnemy.GetComponent<Enemy>()));
					}
					else if (!inbWalkOnly) {
						targetTile.referenceTile.GetComponent<Tile>().ClickObjects();
					}
				}
				else if (targetTile.GetObjectsOfType(TileObjectType.Enemy).Count > 0
					&& !targetTile.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>().IsDead()) {
					labyrinth.gameState = GameState.PlayerAttacking;
					GameObject _targetEnemy = targetTile.GetObjectsOfType (TileObjectType.Enemy)[0];
					StartCoroutine (StartAttackSequence ( _targetEnemy.GetComponent<Enemy>()));
				}
				else if (!inbWalkOnly)
				{
					if (targetTile.GetObjectsOfType(TileObjectType.Chest).Count > 0
						|| targetTile.GetObjectsOfType(TileObjectType.Item).Count > 0
						|| targetTile.GetObjectsOfType(TileObjectType.Coin).Count > 0)
					{
						this.PlayItemPickupAnimation();
					}
					else
					{
						this.PlayFogOpenAnimation();
					}
					targetTile.ClickObjects();
					if (!mbMovingNextFloor) {
						Debug.Log("SetTarget Tile Null");
						this.mTargetTile = null;
					}
					Labyrinth.GetInstance().FinishActorAction(this.gameObject);
				}
				else {
					FaceCurrentDirection();
				}
			}
			else if (fog.FogOpened(targetTile.row, targetTile.col) && targetTile.empty) {
				FaceCurrentDirection();
			}
			else {
				//play anim
				PlayFogOpenAnimation();
				
				// The healing cloud effect plays only for normal-speed fog and outside floor
				// changes and floor setup.
				bool bPlayHealingCloudEffect = !fog.mbNextFogSlow && !this.mbMovingNextFloor && !Labyrinth.GetInstance().mbInitializingFloor;
				
				//open tile
				if (targetTile.referenceTile != null) {
					Tile referenceTile = targetTile.referenceTile.GetComponent<Tile>();
					referenceTile.breakable = true;
					referenceTile.OpenTile(true, false, false, bPlayHealingCloudEffect, false, false, true);
				}
				else {
					// Slow fog is opened through the fog controller before the tile opens.
					if (fog.mbNextFogSlow) {
						fog.Open(targetTile.row, targetTile.col, false, true);
						targetTile.OpenTile(true, false, true, bPlayHealingCloudEffect, false, false, true);
					}
					else {
						targetTile.OpenTile(true, false, false, bPlayHealingCloudEffect, false, false, true);
					}
				}
				
				// Past the last floor, the move is no longer a floor change.
				if (GetInstance().floorNumber > labyrinth.maxFloor) {
					mbMovingNextFloor = false;
				}
				
				if (mbMovingNextFloor) {
					mCurrentDirection = (DirectionEnum)(targetTile.direction);
					this.FaceCurrentDirection();
					
					Labyrinth.GetInstance().PlayStageClear();
				}
				else {
					GameObject _openEffect = (GameObject)Instantiate(labyrinth.mOpenParticle);
					_openEffect.transform.position = mTargetTile.transform.position;
					Destroy(_openEffect, 1);
					
					PLLuaManager.GetInstance().RaiseEvent("OnFogOpened", targetTile.row, targetTile.col, false);
				}
			}
			
			// During a floor change the target is kept for MoveNextFloor or MoveToNextLabyrinth.
			if (!mbMovingNextFloor) {
				this.mTargetTile = null;
			}
		}
		
		Labyrinth.GetInstance().FinishActorAction(this.gameObject);
	}
	
	/// <summary>
	/// Needs mTargetTile set. It moves the labyrinth through that tile's direction, then clears the
	/// target.
	/// </summary>
	public void MoveNextFloor() {
		Debug.Log("Move next floor");
		Tile targetTile = mTargetTile.GetComponent<Tile>();
		
		Labyrinth.GetInstance().MoveLabyrinth(targetTile.row, targetTile.col, targetTile.direction);
		
		this.mTargetTile = null;
		Labyrinth.GetInstance().FinishActorAction(this.gameObject);
	}
	
	/// <summary>
	/// After the hearts return, an empty tween on this object acts as a timer that calls
	/// FinishHeartsTween.
	/// </summary>
	public void FinishHeartsAnimation() {
		// retreat hearts back towards player
		for (int i = 0; i < mHealthBonusObjects.Count; i++) {
			Hashtable hashArgs = new Hashtable();
			
			hashArgs.Add("x", mPlayerGroup.transform.localPosition.x);
			hashArgs.Add("y", mPlayerGroup.transform.localPosition.y);
			hashArgs.Add("isLocal", true);
			hashArgs.Add("time", kHeartsAnimationDelay);
			
			iTween.MoveTo(mHealthBonusObjects[i], hashArgs);
		}
		
		Hashtable args = new Hashtable();
		args.Add("time", kHeartsAnimationDelay);
		args.Add("onComplete", "FinishHeartsTween");
		args.Add("onCompleteTarget", this.gameObject);
		
		iTween.MoveTo(this.gameObject, args);
	}
	
	public void FinishHeartsTween() {
		for (int i = 0; i < mHealthBonusObjects.Count; i++) {
			Destroy(mHealthBonusObjects[i]);
		}
		mHealthBonusObjects.Clear();
		
		//Add some HP for remaining fog.
		int closedFogs = 30 - Labyrinth.GetInstance().GetNumOpenTiles();
		// Heals up to half the maximum in proportion to closed tiles out of 30: maximum 2000 with
		// 12 open gives 2000 * 0.5 * 18/30 = 600.
		int hpVal = (int)(this.mStartingHealth * (0.5f * (closedFogs/30.0f)));
		AddHealth(hpVal);
		
		Hashtable args = new Hashtable();
		args.Add("time", 1F);
		args.Add("onComplete", "MoveToNextLabyrinth");
		args.Add("onCompleteTarget", this.gameObject);
		
		iTween.MoveTo(this.gameObject, args);
	}
	
	/// <summary>
	/// Needs mTargetTile. Moves through its direction, then returns the labyrinth to PlayerWait.
	/// </summary>
	public void MoveToNextLabyrinth() {
		Tile targetTile = mTargetTile.GetComponent<Tile>();
		
		Labyrinth.GetInstance().MoveLabyrinth(targetTile.row, targetTile.col, targetTile.direction);
		
		this.mbMovingNextFloor = false;
		this.mTargetTile = null;
		Labyrinth.GetInstance().mbActioning = false;
		Labyrinth.GetInstance().gameState = GameState.PlayerWait;
	}
	
	/// <summary>
	/// Sets the looping idle animation for the facing direction and clears the victory flag. It
	/// leaves the sprite alone during victory.
	/// </summary>
	public void FaceCurrentDirection() {
		this.isVictoryAnimation = false;

		if (this.mPlayerSprite == null) {
			return;
		}
		SsSprite ssSprite = this.mPlayerSprite.GetComponent<SsSprite>();
		if (ssSprite == null) {
			return;
		}
		if (ssSprite.Animation != null &&
		    Labyrinth.GetInstance().mbVictory) {
			return;
		}

		this.mQueuedAnimationName = "Idle";
		switch (this.mCurrentDirection) {
			case DirectionEnum.Left:
				this.mQueuedAnimationName += "_S_ssa";
				break;
			
			case DirectionEnum.Right:
				this.mQueuedAnimationName += "_S_ssa";
				break;
			
			case DirectionEnum.Down:
				this.mQueuedAnimationName += "_F_ssa";
				break;
			
			case DirectionEnum.Up:
				this.mQueuedAnimationName += "_B_ssa";
				break;
			
		}

		SetSpriteAnimation(mQueuedAnimationName);
		if (this.mCurrentDirection == DirectionEnum.Right) {
			ssSprite.hFlip = true;
		}
		else {
			ssSprite.hFlip = false;
		}

		// PlayCount 0 is the value the one-shot callbacks switch to for looping idle.
		ssSprite.PlayCount = 0;
	}
	
	/// <summary>
	/// Uses a selected item on the target, or else fires the selected monster's active skill after
	/// checking the target fits its target type.
	/// </summary>
	public void SelectObject(GameObject inGameObject) {
		if ( null != mSelectObject ){
			return;
		}
		
		if ( Labyrinth.GetInstance().mLastSelectedItem != null ) {
			Labyrinth.GetInstance().mLastSelectedItem.GetComponent<TileItem>().UseItem(inGameObject);
		}else {
		
			mbIgnoreExperience = true;
			
			Monster monster = mMonsters[mLastSelectedMonsterIndex].GetComponent<Monster>();
			ActiveSkillJSONContainer skillData = SkillManager.GetInstance().GetActiveSkillForID(monster.monsterArchetype.mActiveSkillID);
			// A target of the wrong kind returns without consuming anything, so the player can
			// pick again.
			if (skillData.target_type != null && inGameObject != null) {
				if (skillData.target_type.Equals("VisibleSingleEnemy") && inGameObject.GetComponent<Enemy>() == null) {
					return;
				}
				if (skillData.target_type.Equals("AnyTile") && inGameObject.GetComponent<Tile>() == null) {
					return;
				}
				if (skillData.target_type.Equals("VisibleAllEnemy") && Labyrinth.GetInstance().GetTileObjectsOfType(TileObjectType.Enemy).Count == 0) {
					return;
				} else if (skillData.target_type.Equals("Self") && inGameObject.GetComponent<PlayerSprite>() == null) {
					return;
				}
			}
			mSkillUsedMonsterIndex = mLastSelectedMonsterIndex;
			this.mSelectObject = inGameObject;
			monster.ConsumeSkillStock();
			Labyrinth.GetInstance().ShowSkillWindow(false, null, true);
			
			PLLuaManager.GetInstance().RaiseEvent("OnPlayerUsesSkill", skillData.id);

			if (LabyrinthMissionManager.GetInstance() != null)
			{
				LabyrinthMissionManager.GetInstance().AddUsedSkill(skillData.id);
			}
			
			// Hands the target to the labyrinth and clears mSelectObject immediately.
			FinishMonsterAnimation();
			
			JSONLabyrinthData mJSONLabyrinthData = Labyrinth.GetInstance().mJSONLabyrinthData;
			FiveRocksUnity.FiveRocks.TrackEvent("バトル","スキル発動",mJSONLabyrinthData.region_id+":"+mJSONLabyrinthData.name+":"+mJSONLabyrinthData.id,monster.monsterArchetype.mID+":"+monster.monsterArchetype.mName,0);
			this.lastAttackMonster = null;
			
			// Makes the next buff tick skip, so using a skill does not age buffs.
			isUseSkillTurn = true;
		}
	}
	
	private void PlayInvocationEffect() {
		GameObject invocationTargetSprite = (GameObject)GameObject.Instantiate(Labyrinth.GetInstance().invocationEffect);
		invocationTargetSprite.transform.parent = this.mPlayerSprite.transform.parent;
		invocationTargetSprite.transform.localScale = new Vector3(1f, 1f, 1f);
		Vector3 pos = mPlayerSprite.transform.localPosition;
		pos.z = -600;
		invocationTargetSprite.transform.localPosition = pos;
		invocationTargetSprite.GetComponent<SsSprite>().DestroyAtEnd = true;
		
		invocationTargetSprite.GetComponent<SsSprite>().AnimationFinished = delegate(SsSprite sender) {
			iTween.MoveTo(this.gameObject, iTween.Hash("time", 0F, "delay", 0.4F, "OnCompleteTarget", this.gameObject, "OnComplete", "FinishMonsterAnimation"));
		};
	}
	
	private void FinishMonsterAnimation() {
		Labyrinth.GetInstance().selectedObject = mSelectObject;
		mSelectObject = null;
		mSkillUsedMonsterIndex = -1;
	}
	
	public bool MonstersGambiting() {
		for (int i = 0; i < this.mMonsters.Count; i++) {
			if (this.mMonsters[i].GetComponent<Monster>().gambitPlayer != null && this.mMonsters[i].GetComponent<Monster>().gambitPlayer.Running) {
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// When the combo count reaches the cage count, another card is readied. AddCombo caps the
	/// count at 5.
	/// </summary>
	public void ReadyAddtionalAttack(int count){
		if ( mCurrentCombo != 0 ) {
			if ( count >= monsterCage.MonsterCageArray.Count ) {
				this.monsterCage.ReadyNextCard(true, true);
			}
		}
	}
	
	/// <summary>
	/// Adds boost to the given monster, or to the current attacker when the target is not in the
	/// party.
	/// </summary>
	public void AddExperience(int inExperience, bool inbPlaySE = true, Monster target = null) {
		int targetIndex = GetIndexOfMonster(target);
		if (targetIndex < 0) targetIndex = mCurrentMonsterAttackElementIndex;
		if ( targetIndex < mMonsters.Count ) {
			mMonsters[targetIndex].GetComponent<Monster>().AddBoostValue(inExperience, false);
		}
	}
	
	/// <summary>
	/// Adds to every monster, passing true as AddBoostValue's second flag.
	/// </summary>
	public void AddSkillAll(int inExperience) {
		for (int i = 0; i < mMonsters.Count; i ++) {
			mMonsters[i].GetComponent<Monster>().AddBoostValue(inExperience, true);
		}
	}

	/// <summary>
	/// Gives every monster the same boost. The first call after a skill is swallowed, and a
	/// GBBuffDisableSkillCharge buff blocks charging entirely.
	/// </summary>
	public void AddBoostValueForCurrentDeck(int inExperience, bool inbPlaySE = true) {
		if (mbIgnoreExperience) {
			mbIgnoreExperience = false;
			return;
		}

		foreach (var buff  in GetInstance().buffs) {
			if ( buff.buffType == "GBBuffDisableSkillCharge" ) {
				return;
			}
		}
		
		for (int i = 0; i < monsters.Count; i++) {
			Monster monster = monsters[i].GetComponent<Monster>();
			if ( monster != null )
			{
				AddExperience(inExperience, inbPlaySE, monster);
			}
		}
	}
	
	/// <summary>
	/// Sets rather than adds: every monster's boost becomes count full skill requirements.
	/// </summary>
	public void StockSkills(int count, bool animated) {
		for (int i = 0; i < mMonsters.Count; i++) {
			Monster monster = mMonsters[i].GetComponent<Monster>();
			monster.SetBoostValue(monster.mSkillBoostRequirement * count, animated);
		}
	}
	
#region Deck
	
	public void ShowMonsterDeck(bool animated) {
	}
	
	public void HideMonsterDeck(bool animated) {
	}
	
	public InGameMonsterDeck GetMonsterDeck() {
		return this.monsterDeck;
	}

	public MonsterCageController GetMonsterCage() {
		return this.monsterCage;
	}
#endregion

	/// <summary>
	/// A tap opens the detail popup when the card has no ready active skill, the same as a long
	/// press.
	/// </summary>
	private void MonsterCardDidPress(MonsterCard targetCard) {
		var monster = targetCard.GetComponent<Monster>();
		if ( null != monster ) {
			if ( false == monster.HasActiveSkill() || false == monster.IsActiveSkillReady() ) {
				MonsterCardDidPressLong( targetCard );
			}
		}
	}

	/// <summary>
	/// The popup opens only when dialogs are allowed, no monster gambit is running, and it is not
	/// already shown.
	/// </summary>
	private void MonsterCardDidPressLong(MonsterCard targetCard) {
		if (AllowOpenDialogue () == false || MonstersGambiting ()) {
			return;
		}

		if (!InGameUIController.GetInstance().IsMonsterDetailPopupUIShown()) {
			if (AudioManager.GetInstance() != null) {
				AudioManager.GetInstance().PlaySE("MenuConfirm");
			}

			InGameUIController.GetInstance().ShowMonsterDetailPopupUI(targetCard);
		}
	}

	private void MonsterCardDidRelease(MonsterCard targetCard) {
		if (InGameUIController.GetInstance().IsMonsterDetailPopupUIShown()) {
			InGameUIController.GetInstance().HideMonsterDetailPopupUI();
		}
	}

	/// <summary>
	/// Dialogs need input enabled, no open dialog, the PlayerWait state, no victory and no floor
	/// change.
	/// </summary>
	public bool AllowOpenDialogue() {
		if ( false == GameplayUIController.GetInstance().IsInputEnabled() || false == DialogController.GetInstance().IsDialogHidden() ) {
			return false;
		}
		if ( Labyrinth.GetInstance().gameState != GameState.PlayerWait || Labyrinth.GetInstance().mbVictory || this.mbMovingNextFloor ) {
			return false;
		}
		return true;
	}
}
