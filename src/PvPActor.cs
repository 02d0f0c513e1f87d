/*
 * Runs one monster in a two-team turn-based fight. It covers setup, stats, turn actions, damage
 * resolution and the visuals that go with them. InitPlayer or InitOpponent builds a stat record
 * and passes it to InitImpl, which sets health, attack and defense, the texture and the skill
 * runner; SetupActorState binds the stats indicator, and InitPassiveSkillAndStadiumBuff runs once
 * every team member exists. Each turn a command is reserved through a popup selector. Attack then
 * hands off to PvPAttackController, and the target's ApplyDamageByEnemy chains offensive power,
 * debuffs, element ratio, resistance, critical and defense before DamageAnimation and
 * DeadAnimation play. Much of the math reads the whole team through myTeam, so teammates' passive
 * skills and buffs change this actor's numbers; skill points are also pooled on the team.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PvPActor : Enemy
{
	/// <summary>
	/// Vertical anchor for GetFieldPosition: Top adds the full scaled texture height, Center adds
	/// half of it, and Bottom adds nothing.
	/// </summary>
	public enum Pivot : int
	{
		Top,
		Center,
		Bottom
	}

	/// <summary>
	/// Actors that GetSkillTargets leaves out. The skillTarget setter clears this list, so
	/// exclusions only ever apply to the current target.
	/// </summary>
	private List<PvPActor> removedSkillTargets = new List<PvPActor>();
	
	/// <summary>
	/// Slot index within the team. GetAnotherLiveTeamMember compares it, it is the range origin in
	/// GetTeamMemberInRange, 0 enables HeadAttackBonus, and its string form is the owner key for
	/// killup buffs. Counter dummies take numbers from numberInTeamCounter instead.
	/// </summary>
	public int numberInTeam;
	public PvPTeam myTeam;
	public PvPActor attackTarget;
	private PvPActor _skillTarget;
	
	/// <summary>
	/// DamageAnimation snaps back here before each shake, so offsets left by an interrupted shake
	/// never pile up between hits.
	/// </summary>
	public Vector3 defaultPosition;
	
	public MonsterArchetype monsterArchetype;
	
	/// <summary>
	/// Written only by SetActionCommand; ToggleActionCommand and ShowTargetScope read it back.
	/// </summary>
	public PvPActionSelectorContoller.ActionCommand reservedActionCommand;
	public bool hasCommandReserved;
	
	/// <summary>
	/// Stays null until SetupActorState runs. InitImpl and InitPassiveSkillAndStadiumBuff check it
	/// for null, but DamageAnimation, AddHealth healing and PvPFadeOut use it directly, so
	/// SetupActorState must run before any combat.
	/// </summary>
	private PvPEnemyIndicator indicator;
	/// <summary>
	/// Max health before any passive or stadium bonus. InitPassiveSkillAndStadiumBuff always
	/// rebuilds mMaxHealth from this value, so calling it again does not stack the bonuses.
	/// </summary>
	private int baseMaxHealth;
	
	/// <summary>
	/// The setter is private; outside code goes through SetSkillTarget, which first checks that the
	/// target is on the side the skill type allows.
	/// </summary>
	public PvPActor skillTarget
	{
		get
		{
			return _skillTarget;
		}
		
		private set
		{
			removedSkillTargets.Clear();
			_skillTarget = value;
		}
	}

	public PvPSkillData activeSkillData;
	// this ID defines what kind of action will be performed when active skill gauge is full.
	private string _activeSkillID;
	/// <summary>
	/// True between PrepareToUseSkill and the next CancelToUseSkill or UseSkill;
	/// ToggleActionCommand reads it.
	/// </summary>
	private bool _willUseSkill;

	public PassiveSkill passiveSkill;
	private string _passiveSkillID;
	
	public float selectorPosition = 250.0f; 
	/// <summary>
	/// Set only on the dummy actors made by CalculateCounter. Such an actor cannot miss or crit in
	/// ApplyDamageByEnemy, does not retarget when its target is dead, and triggers no counter of
	/// its own, so counters never chain.
	/// </summary>
	public bool isCounter = false;
	
	/// <summary>
	/// For a counter dummy, the actor that countered. IsDead forwards to it, so the dummy counts as
	/// dead once its owner dies.
	/// </summary>
	public PvPActor originalActor = null;
	/// <summary>
	/// Product of MonsterTextureScale.GetScaleForMonsterID and monsterTextureScaleFactor, e.g. 1.0
	/// × 1.6 = 1.6. It scales EnemyBody and the height offsets in GetFieldPosition.
	/// </summary>
	public float sizeScaling;
	private float monsterTextureScaleFactor = 1.6f;
	
	private int monsterLevel = 1;			// モンスターのレベル
	private int skillLevel   = 1;			// モンスターのスキルレベル

	[SerializeField]
	private GameObject actionCommandPrefab;
	private PvPActionSelectorContoller actionCommandObject;
	[SerializeField]
	private GameObject poisonEffectPrefab;
	private GameObject poisonEffect;
	[SerializeField]
	private GameObject sleepEffectPrefab;
	private GameObject sleepEffect;
	[SerializeField]
	private GameObject burnEffectPrefab;
	private GameObject burnEffect;
	
	public int SkillLevel()
	{
		return this.skillLevel;
	}

	/// <summary>
	/// Shared by every PvPActor instance and assigned only in CalculateCounter, so numbering keeps
	/// rising for as long as the process runs.
	/// </summary>
	private static int numberInTeamCounter = 0;

	public string activeSkillID
	{
		get
		{
			return _activeSkillID;
		}

		set
		{
			_activeSkillID = value;
		}
	}
	
	public bool willUseSkill 
	{
		get 
		{
			return _willUseSkill;
		}
	}
	
	/// <summary>
	/// Requires a living, unconfused actor with a skill runner and enough actual team skill points.
	/// Mute blocks only the player team; a muted opponent can still use its skill.
	/// </summary>
	public bool canUseSkill
	{
		get
		{
			if(IsDead() || IsConfused())return false;
			
			if(gambitPlayer == null || myTeam.actualSkillPoints < requiredSkillPoints)
				return false;
			else if(IsMute() && myTeam.teamId == PvPTeamId.PlayerTeamId)
				return false;
			else
				return true;
		}
	}
	
	public bool hasGambit
	{
		get
		{
			return (gambitPlayer != null);
		}
	}
	
	/// <summary>
	/// Each skill level above 1 cuts the cost by 0.5, with a floor of 1. For example, base 5 at
	/// level 3 gives 5 − 1.0 = 4, while level 10 gives 0.5, which is raised to 1. With no skill
	/// data the cost is 1.
	/// </summary>
	public float requiredSkillPoints
	{
		get
		{
			if(this.activeSkillData != null)
			{
				return Mathf.Max(this.activeSkillData.requiredSkillPoints_ - (skillLevel - 1) * 0.5f, 1.0f);
			}
			else
			{
				return 1.0f;
			}
		}
	}
	
	/// <summary>
	/// A percentage compared against a 0–100 roll in ApplyDamageByEnemy. It starts at 3 and adds
	/// the largest positive mCriticalChance among all buffs on living teammates, self included. It
	/// also adds a low-health term, each living teammate's AllCriticalBonus × 100 and this actor's
	/// own SingleCriticalBonus × 100.
	/// </summary>
	public float currentCriticalChance
	{
		get {
			List<PvPActor> pvpActorList = myTeam.GetLivePvPActors();
			
			float criticalChance = 3.0f;	// default 
			
			List<Buff> bufflist = new List<Buff>();
			foreach(PvPActor pvpActor in pvpActorList) {
				bufflist.AddRange(pvpActor.buffs);
			}
			
			int criticalBuffIndex = -1;
			float other_cb_value = 0f;
			for(int i=0; i<bufflist.Count; ++i) {
				if( bufflist[i].mAOEType==AOEType.Normal && 0 < bufflist[i].mAttack && 0==bufflist[i].mCriticalChance) {
					if(criticalBuffIndex==-1 || bufflist[criticalBuffIndex].mAttack < bufflist[i].mAttack) {
						criticalBuffIndex = i;
					}
				}
				
				if(0 < bufflist[i].mCriticalChance) {
					if(0==other_cb_value || other_cb_value < bufflist[i].mCriticalChance) {
						other_cb_value = bufflist[i].mCriticalChance;
					}
				}
			}
			
			// Zero at full health (1/50 − 0.02 = 0), 0.2 at half health and 1.8 at 10% health. The
			// term reaches the cap of 10 below about 2% health; at 0 health the float division
			// gives infinity, which the cap also turns into 10.
			float hp_rate = (float)health/mMaxHealth;
			float hp_cb_value = Mathf.Max(0.0f, 1.0f/(50.0f*hp_rate) - 0.02f) * 10.0f;
			if(10.0f < hp_cb_value){
				hp_cb_value = 10.0f;
			}else if(hp_cb_value < 0.0f){
				hp_cb_value = 0.0f;
			}
			
			for(int i=0; i<pvpActorList.Count; ++i) {
				if(pvpActorList[i].GetComponent<PvPActor>().passiveSkill != null &&
					 pvpActorList[i].GetComponent<PvPActor>().passiveSkill.skillType == PassiveSkillType.AllCriticalBonus){
					hp_cb_value += ((PSAllCriticalBonus)pvpActorList[i].GetComponent<PvPActor>().passiveSkill).mCriticalModifier * 100f;	// +に変更要望があったので。
				}
			}
			
			if(null != passiveSkill && passiveSkill.skillType == PassiveSkillType.SingleCriticalBonus) {
				hp_cb_value += ((PSSingleCriticalBonus)passiveSkill).mCriticalBonus * 100f;
			}
			
			criticalChance += other_cb_value + hp_cb_value;
			
			// lastAttacked
			if (null != passiveSkill 
			    && passiveSkill.skillType == PassiveSkillType.BehindElementCritBonus) {
				PSBehindElementCritBonus behindElementCritBonus = (PSBehindElementCritBonus)passiveSkill;
				// This is an assignment, so a matching last-attacked element replaces the whole
				// total (base, buffs and health term) with critValue.
				if(myTeam.LastAttackedElement == behindElementCritBonus.element){
					criticalChance = behindElementCritBonus.critValue;
				}
			}

			return criticalChance;
		}
	}
	
	/// <summary>
	/// Lets a counter dummy share its owner's life state.
	/// </summary>
	public override bool IsDead ()
	{
		if(originalActor != null) {
			return originalActor.IsDead();
		} else {
			return base.IsDead ();
		}
	}

	/// <summary>
	/// Calls the callback stored by Attack. It runs on each early exit of Attack, and later through
	/// BattleEndDelegate once the attack controller finishes.
	/// </summary>
	void DidAttackFinishDelegate()
	{
		if(null != attackFinishDelegate)
		{
			attackFinishDelegate();
		}
	}
	
	/// <summary>
	/// Registers with a Tile only when one is attached to the same object.
	/// </summary>
	void Start()
	{
		Tile tile = GetComponent<Tile>();
		if(tile != null)
		{
			tile.AddObjectStack(new List<GameObject>(){gameObject});
		}
	}
	
	void Update () 
	{
	}
	
	/// <summary>
	/// The selector popup is parented under the UI pivot rather than under this actor, so without
	/// this explicit Destroy it would outlive the actor.
	/// </summary>
	void OnDestroy()
	{
		if(fadingOutAnimation != null)
		{
			fadingOutAnimation.Stop();
			fadingOutAnimation = null;
		}
		if(actionCommandObject != null)
		{
			Destroy(actionCommandObject.gameObject);
		}
	}

	public GameObject GetDeadSmoke()
	{
		return Instantiate(deadSmokePrefab) as GameObject;
	}

	/// <summary>
	/// The three Lua multipliers default to 1 when the function value is absent. Health also gets
	/// the labyrinth's ConsecutiveWinBonus when a labyrinth exists, e.g. 1000 × 1 × 1.2 = 1200.
	/// Current life starts equal to max life.
	/// </summary>
	public void InitPlayer(MonsterData monsterData, GameObject teamObject, System.Action<GameObject> didFinishLoadingImageDelegate = null)
	{
		PvPMonsterData enemyData = new PvPMonsterData();
		enemyData.monsterID = monsterData.mID;
		
		baseEvasionBonus = PLLuaManager.GetInstance().GetFloatFunctionValue("_testBaseEvasionBonus", 1f);
		
		float testAttackMultiplier = PLLuaManager.GetInstance().GetFloatFunctionValue("_testPvpAttackMultiplier", 1f);
		float testDefenceMultiplier = PLLuaManager.GetInstance().GetFloatFunctionValue("_testPvpDefenceMultiplier", 1f);
		float testHealthMultiplier = PLLuaManager.GetInstance().GetFloatFunctionValue("_testPvpHealthMultiplier", 1f);

		enemyData.maxLife = Mathf.RoundToInt(monsterData.GetHealth(-1, true) * testHealthMultiplier * ((PvPLabyrinth.GetInstance() != null) ? PvPLabyrinth.GetInstance().ConsecutiveWinBonus : 1.0f)); // maxHealth
		enemyData.damage = Mathf.RoundToInt(monsterData.GetAttack(-1, true) * testAttackMultiplier);
		enemyData.armor = Mathf.RoundToInt(monsterData.GetDefence(-1, true) * testDefenceMultiplier);
		enemyData.life = enemyData.maxLife;
		enemyData.monsterLevel = monsterData.mLevel;
		enemyData.skillLevel = monsterData.mActiveSkillLevel;
		InitImpl(enemyData, teamObject, didFinishLoadingImageDelegate);
	}
	
	
	/// <summary>
	/// Like InitPlayer, but the JSON is first wrapped in MonsterData and exp is copied. Health gets
	/// no win-streak bonus here; CalcOffensivePowerOfThisTurn applies that bonus to the player
	/// team's attacks instead.
	/// </summary>
	public void InitOpponent(MonsterJSON monsterData, GameObject teamObject, System.Action<GameObject> didFinishLoadingImageDelegate = null)
	{
		PvPMonsterData enemyData = new PvPMonsterData();
		enemyData.monsterID = monsterData.master_id;
		
		MonsterData testData = new MonsterData(monsterData);

		baseEvasionBonus = PLLuaManager.GetInstance().GetFloatFunctionValue("_testBaseEvasionBonus", 1f);
		
		float testAttackMultiplier = PLLuaManager.GetInstance().GetFloatFunctionValue("_testPvpAttackMultiplier", 1f);
		float testDefenceMultiplier = PLLuaManager.GetInstance().GetFloatFunctionValue("_testPvpDefenceMultiplier", 1f);
		float testHealthMultiplier = PLLuaManager.GetInstance().GetFloatFunctionValue("_testPvpHealthMultiplier", 1f);

		enemyData.maxLife = Mathf.RoundToInt(testData.GetHealth(-1, true) * testHealthMultiplier); // maxHealth
		enemyData.damage = Mathf.RoundToInt(testData.GetAttack(-1, true) * testAttackMultiplier);
		enemyData.armor = Mathf.RoundToInt(testData.GetDefence(-1, true) * testDefenceMultiplier);
		enemyData.life = enemyData.maxLife;
		enemyData.monsterLevel = monsterData.level;
		enemyData.skillLevel = monsterData.active_skill_level;
		enemyData.exp = monsterData.exp;
		InitImpl(enemyData, teamObject, didFinishLoadingImageDelegate);
	}

	
	/// <summary>
	/// myTeam must be read first because the object name depends on teamId, and numberInTeam must
	/// already be set because it goes into the name. monsterTexture has to exist before the
	/// archetype offsets are applied.
	/// </summary>
	public void InitImpl(PvPMonsterData enemyData, GameObject teamObject, System.Action<GameObject> didFinishLoadingImageDelegate = null)
	{
		myTeam = teamObject.GetComponent<PvPTeam>();
		
		string teamName = (myTeam.teamId == PvPTeamId.PlayerTeamId ? "Player" : "Opponent");
		this.gameObject.name = "PvPEnemy_" + teamName + numberInTeam.ToString();

		// This places this actor under the team object.
		this.gameObject.transform.parent = teamObject.transform;
		
		this.gambitPlayer = null;

		UpdateBuffIcons();
		
		mDefense = enemyData.armor;
		mbIsBoss = false;// Defaultly false ( false , 0  )  
		mbIsSubBoss = false;// Defaultly false ( false , 0  )  
		mMonsterID = enemyData.monsterID;//Monster 의 ID 
		mAttack = enemyData.damage;
		mDefense = enemyData.armor;
		mMaxHealth = enemyData.maxLife;
		// Snapshot that InitPassiveSkillAndStadiumBuff later scales from.
		baseMaxHealth = mMaxHealth;
		mMaxWaitTime = enemyData.waitTurn;
		mHealth = enemyData.life;
		monsterLevel = enemyData.monsterLevel;
		skillLevel = enemyData.skillLevel;
		
		// スキルレベルには0はないので、1に強制します。
		if (skillLevel < 1) {
			skillLevel = 1;
		}

		SetMonsterTexture(enemyData.monsterID, didFinishLoadingImageDelegate);
		
		monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(mMonsterID);

		// Archetype offsets replace x and y but keep each object's existing z, so the draw order
		// stays the same.
		monsterTexture.transform.parent.localPosition = new Vector3(monsterArchetype.bodyPos.x, monsterArchetype.bodyPos.y, monsterTexture.transform.parent.localPosition.z);
		enemyBubble.transform.localPosition = new Vector3(monsterArchetype.bubblePos.x, monsterArchetype.bubblePos.y, enemyBubble.transform.localPosition.z);
		enemyBubble.transform.localScale = new Vector3(monsterArchetype.bubbleScale.x, monsterArchetype.bubbleScale.y, enemyBubble.transform.localScale.z);
		monsterShadow.transform.localPosition = new Vector3(monsterArchetype.shadowPos.x, monsterArchetype.shadowPos.y, monsterShadow.transform.localPosition.z);
		monsterShadow.transform.localScale = new Vector3(monsterArchetype.shadowScale.x, monsterArchetype.shadowScale.y, monsterShadow.transform.localScale.z);

		mElement = monsterArchetype.mElement;
		
		// An empty ID is used when there is no labyrinth or skills are disabled. CreateActiveSkill
		// then usually ends with no gambitPlayer, which keeps canUseSkill false.
		if (PvPLabyrinth.GetInstance() != null && !PvPLabyrinth.GetInstance().IsSkillDisabled())
		this._activeSkillID		= monsterArchetype.mActiveSkillID;
		else
		{
			this._activeSkillID = string.Empty;
		}
		
		CreateActiveSkill(_activeSkillID);
		
		// passiveSkill is only assigned on this branch; an empty ID leaves whatever value it
		// already had.
		if(!string.IsNullOrEmpty(monsterArchetype.mPassiveSkillID))
		{
			passiveSkill = SkillManager.GetInstance().GetPassiveSkillForID(monsterArchetype.mPassiveSkillID);
			Debug.Log("Read passive skill : id=" + passiveSkill.mID);
		}
		else
			Debug.Log("No passive skill");
		
		// The skill gauge starts at 0/0; the health bar starts at the freshly set max.
		if(indicator != null)
		{
			indicator.InitHealthIndicator(maxHealth, mHealth);
			indicator.InitSkillIndicator(0, 0);
			indicator.SetAttributeIconElement(mElement);
			indicator.SetMonsterLevel(monsterLevel);
		}
		
		// Scale is multiplied in place and a waiting animation component is added, so InitImpl
		// should run once per actor or the body grows again.
		this.sizeScaling = MonsterTextureScale.GetScaleForMonsterID(this.mMonsterID) * monsterTextureScaleFactor;
		this.transform.Find("EnemyBody").localScale *= sizeScaling;

		this.transform.Find("EnemyBody").gameObject.AddComponent<EnemyWaitingAnimation>();
		
		this.fadingOutAnimation = null;
	}
	
	/// <summary>
	/// Binds the stats UI group. Call it before combat, because the indicator is used unguarded
	/// later.
	/// </summary>
	public void SetupActorState(GameObject inStatsGroup){
		mStatsGroup = inStatsGroup;
		this.indicator = mStatsGroup.GetComponent<PvPEnemyIndicator>();
		indicator.Init();
	}
	
	// This function must be called after all the PvP actors are initialized.
	public void InitPassiveSkillAndStadiumBuff(bool initialize=true)
	{
		// An unknown or empty Lua string maps through GetElementTypeFromString to whatever that
		// function returns for it.
		Element stadiumBuffElement = MonsterManager.GetElementTypeFromString(PLLuaManager.GetInstance().GetStringValue("PvP.stadiumBuffElement", string.Empty));
		
		List<PvPActor> aliveActors = myTeam.GetActors();
		
		int sumHealthBonus = 0;
		for(int i=0; i<aliveActors.Count; ++i)
		{
			PassiveSkill pSkill = aliveActors[i].passiveSkill;
			if(null != pSkill && pSkill.skillType == PassiveSkillType.HealthBonus)
			{
				// Each bonus is a fraction of baseMaxHealth cut down to an int. Two HealthBonus
				// skills of 0.1 on a base of 1000 add 200.
				sumHealthBonus += (int)(baseMaxHealth * ((PSHealthBonus)pSkill).mHealthBonus);
			}
		}
		
		if(this.mElement == stadiumBuffElement)
		{
			sumHealthBonus += (int)(baseMaxHealth * PLLuaManager.GetInstance().GetFloatValue("PvP.stadiumElementHPBonusAmount", 0));
		}
		
		for(int i=0; i<aliveActors.Count; ++i)
		{
			PassiveSkill pSkill = aliveActors[i].passiveSkill;
			if(null != pSkill && pSkill.skillType == PassiveSkillType.ElementalHealthBonus)
			{
				PSElementalHealthBonus pElemHealth = (PSElementalHealthBonus)pSkill;
				if(pElemHealth.mElement == this.mElement)
				{
					sumHealthBonus += (int)(baseMaxHealth * pElemHealth.mHealthBonus);
				}
			}
		}
		
		// Example: base 1000 plus 250 in bonuses gives 1250. With initialize false, health 500 out
		// of a previous 1000 becomes 500/1000 × 1250 = 625. If current health is already above the
		// new max, it is set to the max.
		int prevHealth = mMaxHealth;
		mMaxHealth = baseMaxHealth + sumHealthBonus;

		if(initialize || mHealth > mMaxHealth)
		{
			mHealth = mMaxHealth;
		}
		else
		{
			mHealth = Mathf.RoundToInt((float)mHealth/(float)prevHealth*mMaxHealth);
		}

		if(indicator != null)
		{
			indicator.InitHealthIndicator(mMaxHealth, mHealth);
		}
	}

	/// <summary>
	/// Returns a field-space point: local position plus the team's field offset plus a height for
	/// the pivot. For example, texture height 100, EnemyScale y 1, sizeScaling 1.6 and offset 10
	/// give Top +170 and Center +90.
	/// </summary>
	public Vector3 GetFieldPosition(Pivot pivot = Pivot.Center)
	{
		// A counter dummy was already placed at its owner's field position in CalculateCounter, so
		// its local position is returned unchanged.
		if(isCounter)
		{
			// ターゲットと重なって表示させたいため、こちらでは位置を変更しません。
			Vector3 fieldPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z);
			return fieldPosition;
		}
		GameObject masterObject = transform.Find("EnemyBody/EnemyScale").gameObject;

		Vector3 newFieldPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z);

		newFieldPosition += myTeam.GetFieldPosition();

		switch(pivot)
		{
		case Pivot.Top:
			newFieldPosition.y += GetMonsterTextureScale().y    * masterObject.transform.localScale.y * this.sizeScaling + masterObject.transform.localPosition.y;
			break;
		case Pivot.Center:
			newFieldPosition.y += GetMonsterTextureScale().y / 2.0f * masterObject.transform.localScale.y * this.sizeScaling+ masterObject.transform.localPosition.y;
			break;	
		case Pivot.Bottom:
			break;
		}
		
		return newFieldPosition;
	}
	

	/// <summary>
	/// Started by PvPFadeOut; stopped on a new fade or on destroy.
	/// </summary>
	private ABGAction fadingOutAnimation;
	
	private Action attackFinishDelegate;
	
	/// <summary>
	/// Returns false and calls finishDelegate at once in three cases: this actor is dead; the
	/// target is missing or dead and this is a counter; or the target is missing or dead and the
	/// opposing team has no one alive. Otherwise the attack controller runs and finishDelegate
	/// fires later through BattleEndDelegate.
	/// </summary>
	public bool Attack(Action finishDelegate)
	{
		// Recorded before any early return, so even a cancelled attack updates the element that
		// teammates' BehindElementCritBonus checks.
		myTeam.LastAttackedElement = GetAttackElement();
		
		attackFinishDelegate = finishDelegate;
		
		if(IsDead())
		{
			DidAttackFinishDelegate();
			return false;
		}
		
		bool bTargetDead = false;
		
		if (null == attackTarget) {
			bTargetDead = true;
			Debug.Log ("Error !");
		} else {
			bTargetDead = attackTarget.IsDead();
		}
		
		if (bTargetDead) {
			if (isCounter) {
				DidAttackFinishDelegate();
				return false;
			}
			if (MakeAttackTargetInSameTeam () == null) {
				DidAttackFinishDelegate();
				return false;
			}
		}
			
		PvPAttackController.GetInstance().StartAttak(this, attackTarget, BattleEndDelegate);
		return true;
	}

	/// <summary>
	/// First living actor in GetActors order, or null.
	/// </summary>
	public PvPActor GetLiveTeamMember()
	{
		List<PvPActor> aliveTeamMembers = myTeam.GetActors();
		foreach(PvPActor actor in aliveTeamMembers)
		{
			if(actor.IsDead() == false)
			{
				return actor;
			}
		}
		
		return null;
	}

	/// <summary>
	/// First living actor in list order with a higher numberInTeam; this is not necessarily the
	/// next number up.
	/// </summary>
	public PvPActor GetAnotherLiveTeamMember()
	{
		List<PvPActor> aliveTeamMembers = myTeam.GetActors();
		foreach(PvPActor actor in aliveTeamMembers)
		{
			if(actor.IsDead() == false && actor.numberInTeam > this.numberInTeam)
			{
				return actor;
			}
		}
		return null;
	}

	/// <summary>
	/// Picks uniformly among the living actors of the team GetTargetTeam returns and stores the
	/// pick in attackTarget. When none are alive it returns null and leaves attackTarget unchanged.
	/// Random.Range with ints excludes the upper bound.
	/// </summary>
	public PvPActor MakeAttackTargetInSameTeam()
	{
		PvPTeam attackTeam = PvPLabyrinth.GetInstance().GetTargetTeam(myTeam.teamId);
		
		List<PvPActor> enemys = new List<PvPActor>();
		
		foreach(PvPActor enemy in attackTeam.GetActors()){
			if(!enemy.IsDead()){
				enemys.Add(enemy);
			}
		}
		
		if (enemys.Count == 0) {
			enemys = null;
			return null;
		}
		
		int randomTarget = UnityEngine.Random.Range (0, enemys.Count);
		
		attackTarget = enemys[randomTarget];
		
		enemys = null;
		
		return attackTarget;
	}

	/// <summary>
	/// Two tweens make a 0.4 s pulse: 1 → 1.5 over 0.2 s, then back after a 0.2 s delay. The
	/// callback fires after the full 0.4 s.
	/// </summary>
	public void AttackAnimation(PvPAttackRecorder vsController, Action<PvPAttackRecorder> animEndDelegate)
	{
		float animTime = 0.4f;
		
		TweenScale tweenScale = gameObject.AddComponent<TweenScale>();
		tweenScale.from = new Vector3(1.0f, 1.0f, 1.0f);
		tweenScale.to = new Vector3(1.5f, 1.5f, 1.0f);
		tweenScale.duration = animTime/2.0f;

		tweenScale = gameObject.AddComponent<TweenScale>();
		tweenScale.from = new Vector3(1.5f, 1.5f, 1.0f);
		tweenScale.to = new Vector3(1.0f, 1.0f, 1.0f);
		tweenScale.delay = animTime/2.0f;
		tweenScale.duration = animTime/2.0f;

		ABGActionDelay.Action(animTime).Play(delegate(){animEndDelegate(vsController);});
		if(AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("AttackSwing3");
		}
	}
	
	/// <summary>
	/// The callback waits for however long the controller reports the effect will last.
	/// </summary>
	public void AttackEffectAnimation(PvPAttackRecorder vsController, Action<PvPAttackRecorder> animEndDelegate)
	{
		float animTime = PvPAttackController.GetInstance().ShowSingleAttackEffect(vsController.attacker, vsController.target);
		
		ABGActionDelay.Action(animTime).Play(delegate(){animEndDelegate(vsController);});
	}
	
	/// <summary>
	/// Index by reference equality, or −1 if absent.
	/// </summary>
	public int GetPositionFromList(List<PvPActor> list)
	{
		for(int i = 0; i < list.Count; ++i) {
			if(list[i] == this) {
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Builds one multiplicative ratio from this actor's buffs, its own passive skill and every
	/// living teammate's passive skill. Factors that are zero or below are skipped by the &gt; 0
	/// checks.
	/// </summary>
	private float CalcPassiveSkillAndBuffEffectForAttack()
	{
		float buffEffect = 1.0f;
		
		//	Buff	
		foreach(Buff buf in this.buffs)
		{
			if(buf.mAttack > 0f)
			{
				buffEffect *= buf.mAttack;
			}
			// Each buff contributes at most one of three bonuses. Killup applies only when the
			// buff's owner key equals this actor's slot; otherwise the element bonus applies on a
			// matching element or element value 0, and the other-element bonus applies in every
			// remaining case. Example: mAttack 1.2 with element bonus 1.1 gives 1.32.
			if( buf.mMonsterId == numberInTeam.ToString() && buf.mKillupAttackBonus > 0f) {
				buffEffect *= buf.mKillupAttackBonus;
			//	主属性攻撃ボーナス
			} else if (buf.mElementAttackBonus == GetAttackElement() || (int)buf.mElementAttackBonus == 0) {
				//	モンスターのelementだけが収得可能。
				if(buf.mElementAttackBonusAmount > 0f)
				{
					buffEffect *= buf.mElementAttackBonusAmount;
				}
			//	副
			} else {
				if(buf.mOtherAttackBonusAmount > 0f)
				{
					buffEffect *= buf.mOtherAttackBonusAmount;
				}
			}
		}
		
		//	パッシブスキル
		if(passiveSkill != null && passiveSkill.skillType == PassiveSkillType.SameElementAttackBonus)
		{
			//	同じ属性の攻撃力アップ
			float powerDelta = 1f;
			
			PSSameElementAttackBonus psSEAB = (PSSameElementAttackBonus)passiveSkill;
			
			foreach (PvPActor pa in myTeam.GetLivePvPActors())
			{
				if(psSEAB.element == pa.GetAttackElement()) {
					powerDelta += psSEAB.delta;
				}
			}
			buffEffect *= powerDelta;
		}
		if(this.passiveSkill != null && this.passiveSkill.skillType == PassiveSkillType.BehindElementAttackBonus) {
			PSBehindElementAttackBonus behindSkill = (PSBehindElementAttackBonus) this.passiveSkill;
			// 自分より位置が後に居る仲間の元素が、スキルの発動に必要な元素の時
			List<PvPActor> pvpActorList = myTeam.GetLivePvPActors();
			int actorPosition = this.GetPositionFromList(pvpActorList);
			// Checks the actor one index earlier in the live list, so the first actor in that list
			// never gets this bonus.
			if (actorPosition >= 1 && pvpActorList[actorPosition - 1].GetAttackElement() == behindSkill.element) {
				buffEffect *= behindSkill.modifier;
			}
		}
		
		// Each living teammate's passive applies to this actor. If two teammates hold the same
		// skill type, both factors multiply in.
		List<PvPActor> actors = myTeam.GetLivePvPActors();

		for(int i=0; i<actors.Count; ++i)
		{
			PassiveSkill skill = actors[i].passiveSkill;
			if(null == skill) continue;

			if(skill.skillType == PassiveSkillType.MatchingElementAttackBonus)
			{
				PSMatchingElementAttackBonus skillForUnknown = (PSMatchingElementAttackBonus)skill;
				// Every listed element must appear among living teammates. An empty list leaves
				// valid true, so the modifier applies.
				bool valid = true;
				for(int j=0; j<skillForUnknown.elementList.Count; ++j)
				{
					valid = IsElementContains(actors, skillForUnknown.elementList[j]);
					if(valid == false)
					{
						break;
					}
				}

				if(valid)
				{
					buffEffect *= skillForUnknown.modifier;
				}
			}
			
			if(skill.skillType == PassiveSkillType.NumElementAttackBonus)
			{
				PSNumElementAttackBonus skillForUnknown = (PSNumElementAttackBonus)skill;
				// Counts distinct attack elements among living teammates, e.g. fire, fire and
				// water make 2.
				List<Element> elementList = new List<Element>();
				for(int j=0; j<actors.Count; ++j)
				{
					Element element = actors[j].GetAttackElement();
					if(!elementList.Contains(element))
					{
						elementList.Add(element);
					}
				}

				if(elementList.Count >= skillForUnknown.numElements)
				{
					buffEffect *= skillForUnknown.modifier;
				}
			}
			
			if(skill.skillType == PassiveSkillType.NumComboAttackBonus)
			{
			}
			
			if(skill.skillType == PassiveSkillType.PartyAttackBonus)
			{
				PSPartyAttackBonus skillForUnknown = (PSPartyAttackBonus)skill;
				buffEffect *= skillForUnknown.mAttackBonus;
			}

			if(skill.skillType == PassiveSkillType.ElementAttackBonus)
			{
				PSElementAttackBonus skillForUnknown = (PSElementAttackBonus)skill;
				if(skillForUnknown.mElement == GetAttackElement())
				{
					buffEffect *= skillForUnknown.mAttackBonus;
				}
			}

			if(skill.skillType == PassiveSkillType.HealthMoreAttackBonus)
			{
				// The health-rate bonuses compare this actor's own health share, not the
				// teammate's, and also require this actor's attack element to match.
				if(this.maxHealth > 0)
				{
					float rate = (float)this.mHealth / (float)this.maxHealth;
					PSHealthMoreAttackBonus healthMoreAttackBonus = (PSHealthMoreAttackBonus)skill;
					if(rate >= healthMoreAttackBonus.mThreshold && GetAttackElement() == healthMoreAttackBonus.mElement)
					{
						buffEffect *= healthMoreAttackBonus.mAttackBonus;
					}
				}
			}

			if(skill.skillType == PassiveSkillType.HealthLessAttackBonus)
			{
				if(this.maxHealth > 0)
				{
					float rate = (float)this.mHealth / (float)this.maxHealth;
					PSHealthLessAttackBonus healthLessAttackBonus = (PSHealthLessAttackBonus)skill;
					if(rate <= healthLessAttackBonus.mThreshold && GetAttackElement() == healthLessAttackBonus.mElement)
					{
						buffEffect *= healthLessAttackBonus.mAttackBonus;
					}
				}
			}
		}

		// 先頭のパーティーのみ　攻撃倍率
		if(numberInTeam == 0 && passiveSkill != null && passiveSkill.skillType == PassiveSkillType.HeadAttackBonus)
		{
			buffEffect *= ((PSHeadAttackBonus)passiveSkill).modifier;
		}

		return buffEffect;
	}
	
	public bool IsElementContains(List<PvPActor> list, Element element)
	{
		for(int i = 0; i < list.Count; ++i) {
			if(list[i].GetAttackElement() == element) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Rounds mAttack times the ratio, with the win-streak bonus for the player team; for example
	/// 200 × 1.32 × 1.1 = 290.4 gives 290. The player-team path needs a PvPLabyrinth instance.
	/// </summary>
	public int CalcOffensivePowerOfThisTurn()
	{

		float bonusRatio = CalcPassiveSkillAndBuffEffectForAttack();
		
		bonusRatio *= this.myTeam.teamId == PvPTeamId.PlayerTeamId ? PvPLabyrinth.GetInstance().ConsecutiveWinBonus : 1.0f;

		return (int)Mathf.Round(this.mAttack * bonusRatio);
	}
	
	
	/// <summary>
	/// Needs activeSkillData to be set. aiSimMode skips the canUseSkill check so simulations can
	/// price a skill that cannot be used yet. Example: mAttack 200 with a relative param of 1.5 and
	/// an element ratio of 2 gives 600.
	/// </summary>
	public int CalcSkillOffensivePower(Element targetElement, bool aiSimMode=false)
	{
		if(this.activeSkillData.skillType_ != PvPActiveSkillType.Attack) {
			return 0;
		}
		
		if(this.canUseSkill == false && aiSimMode==false) {
			return 0;
		}
		
		float damage = (this.activeSkillData.paramType_ == MonsterSkill.ParamType.Absolute) ? this.activeSkillData.param_ : this.mAttack * this.activeSkillData.param_;
		
		float ratio = MonsterManager.GetAttackElementBonusRatio(targetElement, GetAttackElement());
		
		float totalDamage = damage * ratio;
		
		return (int)Mathf.Round(totalDamage);
	}
	

	/// <summary>
	/// Multiplies the attack-debuff modifiers of living teammates, e.g. 0.9 × 0.8 for a matching
	/// element = 0.72.
	/// </summary>
	public float CalcResistOffensivePowerRatioOfPassiveSkills(Element attackerElement)
	{
		float ratio = 1.0f;
		List<PvPActor> teammates = myTeam.GetLivePvPActors();
		foreach (PvPActor actor in teammates)
		{
			PassiveSkill skill = actor.passiveSkill;
			if (skill != null)
			{
				if(skill.skillType == PassiveSkillType.EnemyAttackDebuff)
				{
					ratio *= ((PSEnemyAttackDebuff)skill).modifier;
				}
				
				if(skill.skillType == PassiveSkillType.EnemyElementAttackDebuff &&
				   ((PSEnemyElementAttackDebuff)skill).element == attackerElement)
				{
					ratio *= ((PSEnemyElementAttackDebuff)skill).modifier;
				}
			}
		}
		return ratio;
	}
	/// <summary>
	/// Returns an additive fraction that ApplyDamageByEnemy and AddHealth subtract from damage. It
	/// takes only the single best buff from this actor's and the team's buffs, then adds teammates'
	/// resistance and defense passives and the head teammate's element resistance. Example: best
	/// buff 0.2 plus DefenseBonus 0.1 gives 0.3, so damage drops by 30%.
	/// </summary>
	public float CalcDamageResistRatioOfBuffs(Element inElement)
	{
		float ratio = 0f;
		
		float targetDefense = 0;
		float maxDefense = 0;
		int maxDefenseBuffId = -1;

		List<Buff> buffList = new List<Buff>();
		buffList.AddRange(buffs);
		buffList.AddRange(myTeam.buffs);
		{
			int i=0;
			foreach(Buff buf in buffList)
			{
				// An element-tied buff is taken even when its value is zero or below, while an
				// untied buff must be positive. The first tied buff therefore sets the baseline,
				// and later buffs replace it only if they are larger.
				if(Element.None != buf.mElementResistBonus) {
					float checkDef = buf.mElementResistBonus==inElement ? buf.mDefense : buf.mOtherDefense;
					
					if(maxDefenseBuffId == -1 || maxDefense < checkDef) {
						maxDefenseBuffId = i;
						maxDefense = checkDef;
					}
				}else{
					float checkDef = buf.mOtherDefense;
					
					if(0 < checkDef) {
						if(maxDefenseBuffId == -1 || maxDefense < checkDef) {
							maxDefenseBuffId = i;
							maxDefense = checkDef;
						}
					}
				
				}
				i++;
			}
		}
		
		// Buff
		if(maxDefenseBuffId != -1) {
			ratio += maxDefense;
		}
		
		List<PvPActor> teammates = myTeam.GetLivePvPActors();
		foreach (PvPActor actor in teammates)
		{
			PassiveSkill skill = actor.passiveSkill;
			if (skill != null)
			{
				if (skill.skillType == PassiveSkillType.ElementalResistance)
				{
					if (((PSElementalResistance)skill).mElement == inElement)
					{
						ratio += ((PSElementalResistance)skill).mResistanceModifier;
					}
				}
				else if (skill.skillType == PassiveSkillType.DefenseBonus)
				{
					ratio += ((PSDefenseBonus)skill).mDefenseModifier;
				}
			}
		}
		// Only index 0 of the live list, the current front actor, can supply the head resistance.
		if (teammates.Count > 0)
		{
			PvPActor actor = teammates[0];
			if (actor.passiveSkill != null)
			{
				if (actor.passiveSkill.skillType == PassiveSkillType.HeadElementalResistance)
				{
					if (((PSHeadElementalResistance)actor.passiveSkill).mElement == inElement)
					{
						ratio += ((PSHeadElementalResistance)actor.passiveSkill).mResistanceModifier;
					}
				}
			}
			else
			{
				Debug.Log("MonsterCage == null");
				
			}
		}
	
		return ratio;
	}

	// 回避
	public float GetEvasionBonus()
	{
		float hitChance = 0.0f;
		
		List<PvPActor> actors = myTeam.GetLivePvPActors();
		for(int i = 0; i < actors.Count; ++i)
		{
			if(actors[i].GetComponent<PvPActor>().passiveSkill != null && actors[i].GetComponent<PvPActor>().passiveSkill.skillType == PassiveSkillType.EvasionBonus){
				hitChance += ((PSEvasionBonus)actors[i].GetComponent<PvPActor>().passiveSkill).mEvasionBonus * 100f;
			}
		}

		// バフ
		for (int i=buffs.Count - 1; i >= 0; i--) {
			if( 0 < buffs[i].mEvasion || 0 > buffs[i].mEvasion) {	// 勇敢な雄牛は-10％
				hitChance += buffs[i].mEvasion * 100.0f;
			}
		}
		
		return hitChance;
	}
	
	/// <summary>
	/// Rolls hit or miss, computes damage, applies it to mHealth, fills the recorder and may queue
	/// a counter. Damage passes through these steps in order: offensive power, × passive debuff
	/// ratio, × element ratio, × (1 − resist), an optional crit, round, then − defense.
	/// </summary>
	public void ApplyDamageByEnemy(PvPAttackRecorder attackRecorder)
	{
		float hitChance = UnityEngine.Random.Range(0.0f, 100.0f);
		float evasionBonus = this.GetEvasionBonus() + this.baseEvasionBonus;
		float deltaHitChance=0f;

		attackRecorder.interactType = PvPInteractType.Attack;
		
		for(int i = 0; i < attackRecorder.attacker.buffs.Count; ++i)
		{
			if(attackRecorder.attacker.buffs[i].mHitChance > 0 || attackRecorder.attacker.buffs[i].mHitChance < 0){
				deltaHitChance += attackRecorder.attacker.buffs[i].mHitChance;
			}
		}

		// The attacker's hit buffs raise the roll. For example, evasion 15 with a roll of 10 and
		// +8 gives 18, which is not below 15, so the attack hits.
		if(hitChance + deltaHitChance < evasionBonus && attackRecorder.attacker.isCounter == false)
		{
			attackRecorder.interactType = PvPInteractType.Miss;
			mLastDamage = 0;
			
		}
		else
		{
			
			//	攻撃力
			float attack = attackRecorder.attacker.CalcOffensivePowerOfThisTurn();
			
			if(attack <= 0){
				Debug.LogError("Error ! Attack damage = " + attack );
			}
			
			// 相手の攻撃に対する自分の防御実験---
			
			float customOffensivePower = attack;
			
			// オフェンシブパワーから受ける動的デバフの計算
			
			float deltaDamageRatio = CalcResistOffensivePowerRatioOfPassiveSkills(attackRecorder.attacker.GetAttackElement());
			customOffensivePower *= deltaDamageRatio;
			
			//	属性ボーナス相性計算
			float damageRatio = MonsterManager.GetAttackElementBonusRatio(mElement, attackRecorder.attacker.GetAttackElement());
			//静的デバフの計算
			customOffensivePower *= damageRatio;
			
			//動的デバフの計算
			{
				//	属性毎の体力保護
				float deltaDamageRatio2 = CalcDamageResistRatioOfBuffs(attackRecorder.attacker.GetAttackElement());					
				// Example: 290 × 0.9 = 261, × 1.5 element = 391.5, × (1 − 0.3) = 274.05, rounding
				// to 274 and, after 50 defense, 224.
				customOffensivePower -= customOffensivePower * deltaDamageRatio2;
			}
			
			// 相手の攻撃に対する自分の防御実験---
			
			//	クリティカル判定
			float crt	 = UnityEngine.Random.Range(0.0f, 100.0f);
			float currentCC = attackRecorder.attacker.currentCriticalChance;
			bool	doCrt = crt <= currentCC && attackRecorder.attacker.isCounter == false;
			if( doCrt)
			{
				//	クリティカルのダメージを適用	
				float add = 0;
				// The extra critical damage comes from this target's own buffs and uses the
				// largest mCriticalDamage. The product is cast, so fractions are cut: 200 × 1.5 =
				// 300.
				for(int i=buffs.Count-1; i>=0; --i) {
					if(add < buffs[i].mCriticalDamage) {
						add = buffs[i].mCriticalDamage;
					}
				}
				
				attackRecorder.interactType = PvPInteractType.Cricical ;
				
				customOffensivePower = (int)(customOffensivePower * (1.5f + add));
			}
			
			//	ダメージ値表示
			int finalDamage = (int)Mathf.Round(customOffensivePower) - this.defense;

			// Credited to the opposing team's running damage total.
			PvPLabyrinth.GetInstance().GetTargetTeam(this.myTeam.teamId).TotalDamage += finalDamage;
			mHealth -= finalDamage;
			mLastDamage = finalDamage;
		}
			
		// ability to counter
		attackRecorder.targetHealth = mHealth;
		attackRecorder.targetDamage = mLastDamage;

		// Requiring a non-counter attacker stops counters from answering counters.
		if( mLastDamage > 0 && attackRecorder.attacker.isCounter == false) {
			CalculateCounter(attackRecorder.attacker, mLastDamage);
		}
	
	}
	
	

	/// <summary>
	/// Plays sound, hit and damage effects and a shake. It updates the health bar, and on death
	/// chains into DeadAnimation after the bar finishes. Either way animEndDelegate runs after 0.25
	/// s.
	/// </summary>
	public void DamageAnimation(PvPAttackRecorder vsController, Action<PvPAttackRecorder> animEndDelegate)
	{
		if(AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("Damage");
		}
		
		PvPAttackController.GetInstance().ShowHitEffect(vsController.attacker, vsController.target, vsController.mbCritical);
		int i_atrr = TopUIEffectController.GetElementAffinity(vsController.target.mElement, vsController.attacker.GetAttackElement());
		PvPAttackController.GetInstance().ShowDamageEffect(vsController, vsController.attacker.GetAttackElement(), i_atrr);
				
		float animTime = 0.5f;
		
		// この行以降には複数行のコメントを入れないようにしてください
		while(GetComponent<iTween>() != null)
		{
			// Removes every iTween and resets position first, so a new shake starts from
			// defaultPosition instead of from a half-shaken offset.
			DestroyImmediate(GetComponent<iTween>());
		}
		
		transform.localPosition = Vector3.zero + this.defaultPosition;
		
		Hashtable scaleHt = new Hashtable();
		
		scaleHt.Add("x", 0.1f);
		scaleHt.Add("y", 0.1f);
		scaleHt.Add("time", animTime);
		
		iTween.ShakePosition(this.gameObject, scaleHt);
		
		if(this.mHealth > 0)
		{
            // On surviving a hit, removes the first GBBuffInactive buff with recoverType 2. That
            // is the same buff UpdateBuffIcons shows the sleep effect for, so taking damage ends
            // it.
            for (int index = buffs.Count - 1; index >= 0; --index)
            {
                Buff curbuff = buffs[index];
                if (curbuff.buffType == "GBBuffInactive" && curbuff.recoverType == 2)
                {
                    buffs.Remove(curbuff);
                    break;
                }
            }
            UpdateBuffIcons();
		}
		
		if(IsDead())
		{
			// A death runs animEndDelegate once, from the delayed call. The health bar then starts
			// the dead animation when it finishes.
			indicator.SetHealthIndicator(0, true, delegate(){

				DeadAnimation(vsController, null);
                
			});

			ABGActionDelay.Action(animTime / 2f).Play(delegate(){animEndDelegate(vsController);});
		}
		else
		{
			indicator.SetHealthIndicator(vsController.targetHealth, true, null);
			ABGActionDelay.Action(animTime / 2f).Play(delegate(){animEndDelegate(vsController);});
		}
	}

	/// <summary>
	/// animEndDelegate is optional; DamageAnimation passes null.
	/// </summary>
	public void DeadAnimation(PvPAttackRecorder vsController, Action<PvPAttackRecorder> animEndDelegate)
	{
		PvPAttackController.GetInstance().DeadSmokeEffect(this);

		PvPFadeOut();

		if(animEndDelegate!=null) {
			animEndDelegate(vsController);
		}
	}
	
	public void BattleEndDelegate()
	{
		DidAttackFinishDelegate();
	}
	
	/// <summary>
	/// Fades this actor and its indicator to alpha 0 over 0.5 s. HideEnemy runs after 0.51 s, so it
	/// fires once both fades are done; any earlier fade is stopped first.
	/// </summary>
	public void PvPFadeOut()
	{
		if(AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("EnemyBeaten");
		}
		
		if(fadingOutAnimation != null)
		{
			fadingOutAnimation.Stop();
		}
		
		float duration = 0.5f;
		fadingOutAnimation = ABGActionSet.Action(new ABGAction[]{
			ABGActionNGUITweenColorAlphaRecursive.ActionTo(this.gameObject, duration, 0.0f),
			ABGActionNGUITweenColorAlphaRecursive.ActionTo(this.indicator.gameObject, duration, 0.0f),
			ABGActionDelay.Action(duration + 0.01f)
		}).Play(HideEnemy);
		
	}

	private void HideEnemy()
	{
		this.gameObject.SetActive(false);
		
		if(this.indicator != null)
			this.indicator.gameObject.SetActive(false);
	}

	/// <summary>
	/// Sends EvFinishAttack when this team has no attackers left, or as soon as the opposing team
	/// is wiped out.
	/// </summary>
	public void FinishAttack()
	{
		this.myTeam.RemoveAttacker(this);

		if( myTeam.IsAttacking() == false || PvPLabyrinth.GetInstance().GetTargetTeam(myTeam.teamId).IsAnnihilation() == true)
		{
			PvPLabyrinth.GetInstance().CallEvent(this.gameObject, "EvFinishAttack");
		}
	}
	
	/// <summary>
	/// Only ElementCounter and Counter passives respond. The counter strength is a negative
	/// fraction of the damage taken, cut to an int, and any result of 0 or above is forced to −1.
	/// For example, 100 × 0.3 gives −30, so the dummy attacks for 30, while 2 × 0.3 truncates to 0
	/// and becomes −1, an attack of 1. A plain Counter keeps Element.None.
	/// </summary>
	public void CalculateCounter(PvPActor targetAttacker, int lastDamage)
	{
		if(targetAttacker != null && targetAttacker.IsDead() == false && this.passiveSkill != null) {
			Element attackElement = Element.None;
			int attackValue = 0;
			
			if( passiveSkill.skillType == PassiveSkillType.ElementCounter ) {
				attackElement = ((PSElementCounter)passiveSkill).mElement;
				
				attackValue = (int)((float)-lastDamage * ((PSElementCounter)passiveSkill).mDamageCounterModifier);
				if(attackValue >= 0) {
					attackValue = -1;
				}
			} else if (passiveSkill.skillType == PassiveSkillType.Counter) {
				attackValue = (int)((float)-lastDamage * ((PSCounter)passiveSkill).mDamageCounterModifier);
				if(attackValue >= 0) {
					attackValue = -1;
				}
			}

			if(attackValue<0) {
				// The dummy is positioned at this actor's field spot but joins the attacker's team
				// order and attacker list, with the attacker as its target. It dies with this
				// actor through originalActor.
				PvPActor dummyAttacker = new GameObject("DummyAttacker").AddComponent<PvPActor>();
				dummyAttacker.transform.parent = this.transform.parent;
				dummyAttacker.transform.localScale = this.transform.localScale;
				dummyAttacker.transform.localPosition = this.GetFieldPosition();
				
				dummyAttacker.mElement = attackElement;
				dummyAttacker.mAttack = -attackValue;
				dummyAttacker.myTeam = targetAttacker.myTeam;
				dummyAttacker.isCounter = true;
				dummyAttacker.attackTarget = targetAttacker;
				dummyAttacker.originalActor = this;
				
				// The first counter starts at the attacker team's actor count, e.g. 4, and each
				// later counter takes the next number, 5 and so on, so these slots are not shared
				// with regular members.
				PvPActor.numberInTeamCounter = PvPActor.numberInTeamCounter > 0 ? PvPActor.numberInTeamCounter + 1 : targetAttacker.myTeam.GetActors().Count;
				dummyAttacker.numberInTeam = PvPActor.numberInTeamCounter;
				
				targetAttacker.myTeam.actionOrder.Add(dummyAttacker);
				targetAttacker.myTeam.AddAttacker(dummyAttacker);
			}
		}
	}
	
	/// <summary>
	/// The team buff is keyed by this actor's slot string, which the killup branch in
	/// CalcPassiveSkillAndBuffEffectForAttack matches against mMonsterId.
	/// </summary>
	public void CheckKillupPassiveSkill() {
		if(null != passiveSkill && passiveSkill.skillType == PassiveSkillType.KillupAttackBonus) {
			PSKillupAttackBonus psks = (PSKillupAttackBonus)passiveSkill;
			myTeam.AddKillupAttackBonusBuff(numberInTeam.ToString(), psks.mAttackBonus, passiveSkill.mID);
		}
	}
	
	
	/// <summary>
	/// Read from Lua in both init paths and added to GetEvasionBonus during hit rolls.
	/// </summary>
	public float baseEvasionBonus;
	/// <summary>
	/// Consulted by CanExecuteAction; set and cleared by ScheduleToPassTurn and
	/// UnscheduleToPassTurn.
	/// </summary>
	public bool passesTurn;

	
	public void ShowActionSelector(float duration)
	{
		ShowActionSelector(PvPActionSelectorContoller.ActionCommand.Attack, duration);
	}
	
	
	/// <summary>
	/// The popup is created once and reused. It sits one lossy-scale height above the texture with
	/// its local z zeroed, and is hidden without animation before the first show so that Show
	/// animates from a hidden state.
	/// </summary>
	public void ShowActionSelector(PvPActionSelectorContoller.ActionCommand command, 
	                               float delay = 0f, System.Action didFinishDelegate = null)
	{
		if(actionCommandObject == null)
		{
			GameObject newActionCommandPopup = Instantiate(actionCommandPrefab) as GameObject;
			newActionCommandPopup.transform.parent = PvpInGameUIController.GetInstance().GetActionSelectorPivot().transform;
			newActionCommandPopup.transform.position = monsterTexture.transform.position + new Vector3(0, monsterTexture.transform.lossyScale.y, 0);
			newActionCommandPopup.transform.localPosition = new Vector3(newActionCommandPopup.transform.localPosition.x, newActionCommandPopup.transform.localPosition.y, 0);
			
			actionCommandObject = newActionCommandPopup.GetComponent<PvPActionSelectorContoller>();
			actionCommandObject.Hide(false);
		}

		actionCommandObject.SetActionCommand(command, 0);
		UpdateActionSelector();
		actionCommandObject.Show(true, delay, didFinishDelegate);
	}
	
	public void HideActionSelector(System.Action didFinishDelegate = null)
	{
		if(actionCommandObject != null)
		{
			actionCommandObject.StopSelectAnimation();
			actionCommandObject.Hide(true, didFinishDelegate);
		}
	}
	
	public void UpdateActionSelector()
	{
		if(actionCommandObject != null)
		{
			actionCommandObject.SetUp(this);
		}
	}

	public void AutoActionSelector()
	{
	}
	
	public void ReserveActionToAttack(PvPActor target, int numBlink=1, System.Action endDelegate = null)
	{
		attackTarget = target;
		SetActionCommand(PvPActionSelectorContoller.ActionCommand.Attack, numBlink, endDelegate);
	}
	
	/// <summary>
	/// Falls back to self when the simulator's pick is on the wrong side. Self passes only for
	/// ally-side skill types; otherwise SetSkillTarget stores null.
	/// </summary>
	public void ReserveActionToUseSkill(PvPActor bestAttackTargetBySimulator, int numBlink=1, System.Action endDelegate = null)
	{
		if(DoseMatchToMySkillTarget(bestAttackTargetBySimulator))
		{
			SetSkillTarget(bestAttackTargetBySimulator);
		}
		else
		{
			SetSkillTarget(this);
		}
	
		SetActionCommand(PvPActionSelectorContoller.ActionCommand.Skill, numBlink, endDelegate);
	}
	
	public void SetSkillTarget(PvPActor target)
	{
		if(target != null && DoseMatchToMySkillTarget(target))
		{
			skillTarget = target;
		}
		else
		{
			skillTarget = null;
		}
	}
	
	/// <summary>
	/// Needs activeSkillData. Enemy-side types match only other teams, ally-side types match only
	/// this team, and any other type matches nothing.
	/// </summary>
	public bool DoseMatchToMySkillTarget(PvPActor target)
	{
		bool result = false;
		switch(activeSkillData.skillType_)
		{
		case PvPActiveSkillType.Attack:
		case PvPActiveSkillType.StatusDown:
		case PvPActiveSkillType.Snooze:
			if(target.myTeam != this.myTeam)
			{
				result = true;
			}
			break;
		case PvPActiveSkillType.AttackUp:
		case PvPActiveSkillType.DefenceUp:
		case PvPActiveSkillType.MeatShield:
		case PvPActiveSkillType.Health:
		case PvPActiveSkillType.Status:
		case PvPActiveSkillType.StatusUp:
		case PvPActiveSkillType.Invisible:
			if(target.myTeam == this.myTeam)
			{
				result = true;
			}
			break;
		default:
			break;
		}
		return result;
	}
	
	/// <summary>
	/// Switches Attack to Skill only when no skill is flagged and one can be used. Any other state
	/// goes back to Attack, so repeated calls alternate.
	/// </summary>
	public void ToggleActionCommand()
	{
		PvPActionSelectorContoller.ActionCommand command = PvPActionSelectorContoller.ActionCommand.Attack;
		if(command == reservedActionCommand && willUseSkill == false && this.canUseSkill)
		{
			command = PvPActionSelectorContoller.ActionCommand.Skill;
		}
		SetActionCommand(command, 1);
	}
	
	/// <summary>
	/// Sets or clears the skill flag and refreshes team skill points before storing the command.
	/// The selector update is skipped when no popup exists.
	/// </summary>
	public void SetActionCommand(PvPActionSelectorContoller.ActionCommand command, int numBlink=1, System.Action endDelegate = null)
	{
		if(command == PvPActionSelectorContoller.ActionCommand.Skill)
		{
			PrepareToUseSkill();
		}
		else
		{
			CancelToUseSkill();
		}

		reservedActionCommand = command;
		if(actionCommandObject != null)
		{
			actionCommandObject.SetActionCommand(reservedActionCommand, numBlink, endDelegate);
		}
	}
	
	public void HilightActionSelector(bool isHilight, int numBlink=1, System.Action endDelegate = null, bool animated = true, bool autoHideTargetScope=true)
	{
		if(actionCommandObject == null)
		{
			return;
		}
		
		if(isHilight)
		{
			actionCommandObject.Highlight(animated);
			
			// Unhighlights the other living, unconfused teammates so that only one selector stays
			// highlighted; dead or confused ones are left untouched.
			List<PvPActor> teamActors = myTeam.GetActors();
			for(int i=0; i<teamActors.Count; ++i)
			{
				if(teamActors[i].IsDead() || teamActors[i].IsConfused()) { continue; }
				                      
				if(teamActors[i] != this)
				{
					teamActors[i].HilightActionSelector(false, 0, null, animated, autoHideTargetScope);
				}
			}
			
			// Re-applying the current command restarts its blink with the given count.
			SetActionCommand(reservedActionCommand, numBlink, endDelegate);
			
			if(animated || autoHideTargetScope == false)
			{
				if(AudioManager.GetInstance() != null)
				{	
					AudioManager.GetInstance().PlaySE("CriticalStrike");
				}
				ShowTargetScope(animated, autoHideTargetScope);
			}
		}
		else
		{
			actionCommandObject.Unhighlight(animated);
			actionCommandObject.StopSelectAnimation();
		}
	}
	
	public bool IsHighlighted()
	{
		if(actionCommandObject != null)
		{
			return actionCommandObject.IsHighlighted();
		}
		else
		{
			return false;
		}
	}

	public void StopSelectAnimation()
	{
		if(this.actionCommandObject != null)
		{
			this.actionCommandObject.StopSelectAnimation();
		}
	}
	
	/// <summary>
	/// A reserved skill with a target shows that target's in-range teammates. Otherwise the
	/// command, range and attackTarget are passed through, and activeSkillData must be set either
	/// way.
	/// </summary>
	public void ShowTargetScope(bool isAnim=true, bool autoHide=true)
	{
		HideTargetScope();
		
		if(reservedActionCommand == PvPActionSelectorContoller.ActionCommand.Skill && skillTarget != null)
		{
			List<PvPActor> targets = skillTarget.myTeam.GetTeamMemberInRange(skillTarget.numberInTeam, activeSkillData.range_, false, PvPBuffState.None);
			PvPAttackController.GetInstance().ShowTargetScope(targets, isAnim, autoHide, this);
		}
		else
		{
			PvPAttackController.GetInstance().ShowTargetScope(reservedActionCommand, 
			                                                  activeSkillData.range_,
			                                                  attackTarget, isAnim, autoHide, this);
		}
	}
	
	public void HideTargetScope()
	{
		PvPAttackController.GetInstance().HideTargetScope();
	}

	
	// this function must be called at init time to use this actor.
	// this function reads active skill ID and create. if the ID is none, gambit player will be destroyed.
	private void CreateActiveSkill(string inSkillID, bool inbShowOnly = false)
	{
		// Any existing runner is destroyed immediately and a fresh one added, so skill data always
		// reads from a clean GambitPlayer. On None only the reference is dropped, which makes
		// canUseSkill false.
		this.gambitPlayer = this.gameObject.GetComponent(typeof(GambitPlayer)) as GambitPlayer;
		if (this.gambitPlayer)
		{
			GameObject.DestroyImmediate(this.gambitPlayer);
		}
		this.gambitPlayer = this.gameObject.AddComponent<GambitPlayer>();
		
		this.activeSkillData = new PvPSkillData();
		this.activeSkillData.ReadSkillData(this.gambitPlayer, inSkillID);
		
		if(this.activeSkillData.skillType_ == PvPActiveSkillType.None)
		{
			this.gambitPlayer = null;
		}
		 
	}
	
	/// <summary>
	/// Runs the Lua entry ActiveSkills.&lt;id&gt;.OnActive. It drops gambitPlayer when that yields
	/// no commands, or when the skill has no JSON entry; if the Lua context is null, the JSON check
	/// is skipped. CreateActiveSkill runs only from InitImpl, so a dropped runner stays gone.
	/// </summary>
	private void ActivateActiveSkill(string inSkillID, bool inbShowOnly = false)
	{
		if(gambitPlayer == null)
		{
			return;
		}

		if(AppInfo.isDebugMode)
		{
			PvPLabyrinth.GetInstance().AddTurnMessage("["+inSkillID+"]");
		}
		
		string callFunc = "ActiveSkills." + inSkillID + ".OnActive";
		
		gambitPlayer.InitCommandWithLua(callFunc, inSkillID);
		
		if (gambitPlayer.commandArray == null || gambitPlayer.commandArray.Length == 0)
		{
			this.gambitPlayer = null;
		}
		
		LuaInterface.Lua context = PLLuaManager.GetInstance().luaContext;
		if(context == null)
		{
			return;
		}
		
		ActiveSkillJSONContainer json = SkillManager.GetInstance().GetActiveSkillForID(inSkillID);
		if (json == null)
		{
			this.gambitPlayer = null;
		}
	}
	
	/// <summary>
	/// Team skill points are spent before anything else, so they are lost even on the early false
	/// returns: when this actor is dead, has no skill ID, or loses its runner. On success the
	/// gambit's end delegate runs Lua OnFinish and then ends the attack if the opposing team is
	/// wiped out, or else calls didFinishDelegate.
	/// </summary>
	public bool UseSkill(Action didFinishDelegate = null)
	{
		this._willUseSkill = false;
		
		this.myTeam.skillPoints -= this.requiredSkillPoints;
		this.myTeam.UpdateSkillPoints(false);
		
		if(IsDead())
		{
			if(didFinishDelegate != null)
			{
				didFinishDelegate();
			}
			
			return false;
		}
		
		if(string.IsNullOrEmpty(this.activeSkillID))
		{
			if(didFinishDelegate != null)
			{
				didFinishDelegate();
			}
			
			return false;
		}
		
		this.ActivateActiveSkill(this.activeSkillID);
		
		if (this.gambitPlayer == null)
		{
			if(didFinishDelegate != null)
			{
				didFinishDelegate();
			}
			
			return false;
		}
		
		this.gambitPlayer.gambitEndActionDelegate = delegate()
		{
			PLLuaManager.GetInstance().CallFunction(string.Format("ActiveSkills.{0}.OnFinish", this.activeSkillID));
			
			if(PvPLabyrinth.GetInstance().GetTargetTeam(this.myTeam.teamId).IsAnnihilation() == true)
			{
				PvPLabyrinth.GetInstance().CallEvent(this.gameObject, "EvFinishAttack");
			}
			else
			if(null != didFinishDelegate)
			{
				didFinishDelegate();
			}
		};
		
		
		
		try
		{
			this.gambitPlayer.StartGambitSequence();
		}
		catch(Exception e)
		{
			Debug.LogException(e, this);
			this.gambitPlayer.gambitEndActionDelegate();
		}
		
		return true;
	}
	
	/// <summary>
	/// No effect once health is 0. A negative inHealth is damage: skill damage is cut by the resist
	/// ratio, and manual counter damage also gets element factors and defense. Damage is capped at
	/// 0 and at the remaining health. Heals are capped at max health by the clamp.
	/// </summary>
	public override void AddHealth(int inHealth, bool inbManualDamageCounter = false, Element inElement = Element.None, bool isPlayerAttack = true, int inPlayerHealth = 0, string inSkillID = null, bool isCritical = false, bool inbIgnoreArmor = false, bool inbPlayShake = true, GameObject sender = null)
	{
		if(this.mHealth <= 0)
		{
			return;
		}

		int deltaHealth = inHealth;
		if(deltaHealth < 0)
		{
			if(!string.IsNullOrEmpty(inSkillID))
			{
				// Example: −100 with resist 0.3 gives −100 − (−30) = −70.
				deltaHealth -= (int)(deltaHealth * CalcDamageResistRatioOfBuffs(inElement));
			}
			
			if(inbManualDamageCounter)
			{
				if(inElement == Element.Dark || inElement == Element.Light)
				{
					//	属性ボーナス相性計算
					if(MonsterManager.ElementStrongAgainst(inElement, this.mElement))
					{
						deltaHealth = (int)((float)deltaHealth * 1.5f);
					}
					else if(inElement == mElement)
					{
						deltaHealth = (int)((float)deltaHealth * 1f);
					}
					else
					{
						deltaHealth = (int)((float)deltaHealth * 0.9f);
					}
				}
				else
				{
					//	属性ボーナス相性計算
					if(MonsterManager.ElementStrongAgainst(inElement, this.mElement))
					{
						deltaHealth = (int)((float)deltaHealth * 1.5f);
					}
					else if(MonsterManager.ElementStrongAgainst(this.mElement, inElement))
					{
						deltaHealth = (int)((float)deltaHealth * 0.5f);
					}
				}
				
				if(!inbIgnoreArmor)
				{
					deltaHealth += this.defense;
				}
				
				if(deltaHealth > 0)
				{
					deltaHealth = 0;
				}
			}
			
			if(deltaHealth > 0)
			{
				deltaHealth = 0;
			}
			
			// Recorded before the remaining-health cap, so overkill shows its full value; 50
			// health hit for 70 reports 70.
			this.mLastDamage = -deltaHealth;
			
			if(this.mHealth + deltaHealth < 0)
			{
				deltaHealth = -this.mHealth;
			}
		}
		else
		{
			TopUIEffectController.GetInstance().ShowHealEffect(transform.position, inHealth);
		}
		

		this.mHealth += deltaHealth;

		this.mHealth = Mathf.Clamp(this.mHealth, 0, this.mMaxHealth);

		// A zero result still counts as a hit. A short-lived dummy attacker carries the element so
		// DamageAnimation can show it, and its object is destroyed after 0.01 s.
		if(deltaHealth <= 0){
			PvPLabyrinth.GetInstance().GetTargetTeam(this.myTeam.teamId).TotalDamage += -deltaHealth;

			PvPActor dummyAttacker = new GameObject("DummyAttacker").AddComponent<PvPActor>();
			dummyAttacker.mElement = inElement;
			Destroy(dummyAttacker.gameObject, .01f);

			PvPAttackRecorder record = new PvPAttackRecorder(PvPInteractType.Attack, dummyAttacker, this);
			record.targetDamage = -deltaHealth;
			this.DamageAnimation(record, delegate(PvPAttackRecorder versusController) { });
		}
		else
		{
			float animTime = 0.5f;
			indicator.SetHealthIndicator(mHealth, true, null);
			ABGActionDelay.Action(animTime / 2.0f).Play(delegate(){});
		}

		UpdateLabels();
	}
	
	
	/// <summary>
	/// Returns living actors in range of skillTarget in its own team, minus those passed to
	/// RemoveSkillTarget. The list is empty when no skill or no target is set.
	/// </summary>
	public List<Enemy> GetSkillTargets()
	{
		List<Enemy> ret = new List<Enemy>();
		if(activeSkillData != null && this.activeSkillData.skillType_ != PvPActiveSkillType.None
		   && this.skillTarget != null)
		{
			List<PvPActor> targets = this.skillTarget.myTeam.GetTeamMemberInRange(this.skillTarget.numberInTeam, activeSkillData.range_, false, PvPBuffState.None);
			
			foreach(PvPActor target in targets)
			{
				if(target.IsDead() == false && this.removedSkillTargets.Contains(target) == false)
				{
					ret.Add(target);
				}
			}
		}
		return ret;
	}
	
	/// <summary>
	/// Ignores duplicates; the list is cleared on the next skillTarget assignment.
	/// </summary>
	public void RemoveSkillTarget(PvPActor actor)
	{
		if(false == this.removedSkillTargets.Contains(actor))
		{
			this.removedSkillTargets.Add(actor);
		}
	}
	
	public void PrepareToUseSkill()
	{
		_willUseSkill = true;
		myTeam.UpdateSkillPoints(true);
	}
	
	public void CancelToUseSkill()
	{
		this._willUseSkill = false;
		myTeam.UpdateSkillPoints(true);
	}
	
	/// <summary>
	/// Blocked by a GBBuffSleep buff, by IsInactiveBuff, or by a scheduled pass.
	/// </summary>
	public bool CanExecuteAction()
	{
		foreach(Buff curBuff in buffs)
		{
			if(curBuff.buffType == "GBBuffSleep")
			{
				return false;
			}
		}
		
		if(IsInactiveBuff())
		{
			return false;
		}
		
		// Skip turn condition
		if(passesTurn)
		{
			return false;
		}

		return true;
	}
	
	/// <summary>
	/// First buff whose type matches, or null.
	/// </summary>
	public Buff GetBuffByType(string buffType)
	{
		foreach(Buff curBuff in buffs)
		{
			if(curBuff.buffType == buffType)
			{
				return curBuff;
			}
		}
		return null;
	}

	private void ChangeSkillTargetToAnother()
	{
	}
	
	private void TapMonster()
	{
		if(PvPLabyrinth.GetInstance() != null)
		{
			PvPLabyrinth.GetInstance().CallEvent(this.gameObject, "EvTapMonster");
		}
	}
	
	/// <summary>
	/// Parents the effect beside the texture, at two thirds of its world height, with local z −9.
	/// Its x and y scale are divided by the parent's, so the monster's scaling does not enlarge the
	/// effect.
	/// </summary>
	GameObject AddEffect(GameObject prefab)
  {
		GameObject obj = Instantiate(prefab) as GameObject;
		obj.transform.parent = this.monsterTexture.transform.parent;
		obj.transform.position = this.monsterTexture.transform.position + new Vector3(0, this.monsterTexture.transform.lossyScale.y * 0.66f, 0);
		obj.transform.localPosition = new Vector3(obj.transform.localPosition.x, obj.transform.localPosition.y, -9);

		obj.transform.localScale = new Vector3(1/obj.transform.parent.localScale.x, 1/obj.transform.parent.localScale.y, 0);

		return obj;
	}
	
	void RemoveEffect(GameObject obj)
	{
		if(obj != null)
		{
			Destroy(obj);
		}
	}
	
	/// <summary>
	/// Each effect object is created once and destroyed when its buff is gone. Unity's null check
	/// treats a destroyed object as null, so the effect is recreated if the buff returns. An
	/// invisible buff halves the texture alpha.
	/// </summary>
	public override void UpdateBuffIcons()
	{
		base.UpdateBuffIcons();
		
		// 毒状態 -> 血が染み出る
		if(this.HasBuffOfType("GBBuffHeal", delegate (Buff a) {
			return a.mHealthAdd < 0;
		}))
		{
			if(this.poisonEffect == null)
			{
				this.poisonEffect = AddEffect(this.poisonEffectPrefab);
			}
		}
		else
		{
			this.RemoveEffect(this.poisonEffect);
		}

		// 睡眠状態 -> Zzzz・・・
		if(this.HasBuffOfType("GBBuffInactive", delegate (Buff a) {
			return a.recoverType == 2;
		}))
		{
			if(this.sleepEffect == null)
			{
				this.sleepEffect = AddEffect(this.sleepEffectPrefab);
			}
		}
		else
		{
			this.RemoveEffect(this.sleepEffect);
		}

		
		// 継続ダメージ
		if(this.HasBuffOfType("GBBuffDeltaHeal", delegate (Buff a) {
			return a.deltaHealInitialDamage < 0;
		}))
		{
			if(this.burnEffect == null)
			{
				this.burnEffect = AddEffect(this.burnEffectPrefab);
			}
		}
		else
		{
			this.RemoveEffect(this.burnEffect);
		}

		if(this.HasBuffOfType("GBBuffInvisible", null))
		{
			GameUIUtility.SetAlphaRecursively(this.monsterTexture.gameObject, 0.5f);
		}
		else 
		{
			GameUIUtility.SetAlphaRecursively(this.monsterTexture.gameObject, 1.0f);
		}
	}

    /// <summary>
    /// The flag stays set until UnscheduleToPassTurn, and CanExecuteAction refuses every action
    /// meanwhile.
    /// </summary>
    public void ScheduleToPassTurn()
    {
        this.passesTurn = true;
    }

    public void UnscheduleToPassTurn()
    {
        this.passesTurn = false;
    }
}
