/*
 * Holds one monster's battle state: its data, archetype, attack, element, passive skill, and an
 * active skill whose charge is kept in boostValue. InitializeWithMonsterData must run first,
 * because it looks up the archetype, finds the MonsterCage above this object and the MonsterCard
 * on it, and builds the active skill's GambitPlayer from Lua. SetBoostValue is where charge
 * changes take effect: it clamps boostValue, derives skillStockCount from it, and then refreshes
 * the cage gauge followed by the stock display. On a click, UseSkill checks player, buff and turn
 * state, rebuilds the gambit without resetting stock, starts it and opens the skill window.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Monster : MonoBehaviour
{
#region Members
	#region API variables
	public BattleResult mLastBattleResult;
	
	/// <summary>
	/// モンスターの基本データクラス
	/// </summary>
	public MonsterArchetype mMonsterArchetype;
	
	public MonsterData mMonsterData;
	
	// Monster data index from 0 to number of monsters in the Monster info (catlog).
	public int mMonsterDataIndex;

	public int mLevel;
	#endregion

	public int mAttack;
	
	public float mCriticalChance;
	
	public float mCriticalDamageMultiplier;
	
	/// <summary>
	/// Also used for the "SkillCounter_" indicator name and as the player's last selected monster
	/// index, so set it before InitializeWithMonsterData.
	/// </summary>
	private int _deckIndex; // for monster of player (To which deck index in cage)

	public int deckIndex { get { return _deckIndex; } set { _deckIndex = value; } }

	
	public float lastAttackRatio {
		get { return mLastAttackRatio; }
		set { mLastAttackRatio = value; }
	}
    /// <summary>
    /// Starts at 1, so the ratio reads as a plain multiplier until something assigns it.
    /// </summary>
    private float mLastAttackRatio = 1.0f;
	
	public Element mElement;
	
	/// <summary>
	/// Null when the object has no MonsterCage parent, which is why every cage call below is
	/// guarded, except in the passive effect methods.
	/// </summary>
	private MonsterCage monsterCage;	// Right now, only valid for monster of player
	private MonsterCard monsterCard;	// プレイヤーのモンスターか敵のモンスター
	
	public List<PassiveSkillType> mActivatedPassiveBonuses = new List<PassiveSkillType>();
	
	public MonsterArchetype monsterArchetype { get { return mMonsterArchetype; } set { mMonsterArchetype = value; }}
	
	public PassiveSkill mPassiveSkill;
	
	public int attack { get { return mAttack; } set { mAttack = value; } }

	#region Gambit variables
	public GambitPlayer gambitPlayer;
	#endregion

	// スキル能力
	private int boostValue; // Current value
    /// <summary>
    /// Only a starting value; CreateActiveSkill overwrites it from the monster data and forces it
    /// to at least 1.
    /// </summary>
    public int mSkillBoostRequirement = 15; // Max value

	/// <summary>
	/// The skill stock count.
	/// </summary>
	public int skillStockCount;

	/// <summary>
	/// The max skill stock count.
	/// </summary>
	private int maxSkillStockCount;

#endregion
	
	public void SetMonsterData(MonsterData inMonsterData)
	{
		mMonsterData      = inMonsterData;
	}
	
	public bool AllowOpenDialogue() {
		if (!GameplayUIController.GetInstance().IsInputEnabled() ||
		    !DialogController.GetInstance().IsDialogHidden()) return false;
		
		Labyrinth labyrinth = Labyrinth.GetInstance();
		if (labyrinth.gameState != GameState.PlayerWait ||
			labyrinth.mbVictory) return false;
		return true;
	}

	public void UpdateTurn()
	{
	}
	
	/// <summary>
	/// Init the  by the specified inMonsterData and isWandererBot.
	/// </summary>
	/// <param name='inMonsterData'>
	/// If enabled, the monster data.
	/// </param>
	/// <param name='isWandererBot'>
	/// Is wanderer bot?
	/// </param>
	public void InitializeWithMonsterData(MonsterData inMonsterData, bool isWandererBot = false)
	{		
		mMonsterData      = inMonsterData;
		// Everything after this reads the archetype, so an unknown ID would fail here before any
		// skill or indicator setup.
		mMonsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(inMonsterData.mID);
		
		monsterCage = GameUIUtility.FindComponentInParents<MonsterCage>(gameObject);
		
		monsterCard = GetComponent<MonsterCard>();
		
		mLevel  = inMonsterData.mLevel;
		mAttack = inMonsterData.GetAttack();

		mElement                = mMonsterArchetype.mElement;

		if (!isWandererBot && !string.IsNullOrEmpty(mMonsterArchetype.mActiveSkillID)) {
			if (ProfileManager.GetInstance().currentProfile.skillBoosted) {
				// CreateActiveSkill copies mActiveSkillLevel into maxSkillStockCount, so a boosted
				// profile gets one more stock slot, e.g. level 2 gives 3. Because the passed data
				// object itself is changed, each call adds another 1.
				mMonsterData.mActiveSkillLevel = mMonsterData.mActiveSkillLevel + 1;	// Set here for avoiding skill boosting reset
			}
			CreateActiveSkill(mMonsterArchetype.mActiveSkillID, false);
		}
		if (!isWandererBot && !string.IsNullOrEmpty(mMonsterArchetype.mPassiveSkillID)) {
			mPassiveSkill = SkillManager.GetInstance().GetPassiveSkillForID(mMonsterArchetype.mPassiveSkillID);
		}

		// Right now, only valid for monster of player
		if (monsterCage != null) {
			monsterCage.CreateAdditionalAttackIndicator();

			if (HasActiveSkill()) {
				MonsterSlotBoostIndicator boostIndicator = monsterCage.CreateBoostIndicator();
				// Indicator names are one-based, so deckIndex 0 gives "SkillCounter_1".
				boostIndicator.SetSkillCounterName(string.Format("SkillCounter_{0}", deckIndex + 1));

				// Draws the starting gauge and stock count with no animation or effect, before any
				// boost is added.
				UpdateBoostIndicator(false, null);
				UpdateSkillStockCount(false);
			}

			monsterCage.CreatePopupContainer();
		}
	}

	/// <summary>
	/// Replaces any GambitPlayer with a fresh one built from the Lua path
	/// "ActiveSkills.&lt;id&gt;.OnActive". When inbShowOnly is true, the stored skillStockCount is
	/// kept, so UseSkill can rebuild the gambit without losing charge.
	/// </summary>
	private void CreateActiveSkill(string inSkillID, bool inbShowOnly = false) {
		string targetPath = "ActiveSkills." + inSkillID + ".OnActive";

		gambitPlayer = gameObject.GetComponent(typeof(GambitPlayer)) as GambitPlayer;
		if(gambitPlayer) {
			// DestroyImmediate removes the old component at once, so the AddComponent below leaves
			// a single GambitPlayer on the object.
			DestroyImmediate(gambitPlayer);
		}
		gambitPlayer = gameObject.AddComponent<GambitPlayer>();
		gambitPlayer.InitCommandWithLua(targetPath, inSkillID);
		// With no Lua commands the gambit is dropped, and HasActiveSkill then reports false for
		// this monster.
		if (gambitPlayer.commandArray == null || gambitPlayer.commandArray.Length == 0) {
			gambitPlayer = null;
		}

		LuaInterface.Lua luaContext = PLLuaManager.GetInstance().luaContext;
		if (luaContext == null) {
			return;
		}

		// Looks up the archetype's skill ID rather than the inSkillID parameter; when no skill
		// JSON is found, the gambit is dropped as well.
		ActiveSkillJSONContainer activeSkill = SkillManager.GetInstance ().GetActiveSkillForID (mMonsterArchetype.mActiveSkillID);
		if(activeSkill != null) {
			mSkillBoostRequirement = mMonsterData.GetSkillBoostRequirement();

			if(!inbShowOnly) {
				skillStockCount = 0;
			}
			maxSkillStockCount = mMonsterData.mActiveSkillLevel;
		}
		else {
			gambitPlayer = null;
		}

		// SetBoostValue divides boostValue by this requirement and UpdateBoostIndicator takes it
		// modulo, so zero would throw; it is clamped to 1.
		if(mSkillBoostRequirement <= 0) {
			mSkillBoostRequirement = 1;
		}
	}

	/// <summary>
	/// Refreshes the skill boost requirement from the monster data.
	/// </summary>
	public void CheckCostBonusPassiveSkill() {
		if (SkillManager.GetInstance().GetActiveSkillForID(mMonsterArchetype.mActiveSkillID) != null) {
			mSkillBoostRequirement = mMonsterData.GetSkillBoostRequirement();
		}
	}

	private void FinishAnimation()
	{
		// Flags are set on the labyrinth before PassTurn and ActivateQueue are called.
		Labyrinth labyrinth = Labyrinth.GetInstance();

		if (labyrinth.IsCancelTurnConsumption()) {
			labyrinth.SetCancelUpdateEnemies(true);
		}
		labyrinth.SetSkipRaidTurnCount(true);
		labyrinth.PassTurn();
		labyrinth.ActivateQueue();
	}

	private void OnClick() {
		UseSkill();
	}
	
	// パッシブスキルの発動演出
	public void PlayPassiveBlock() {
		// Spawns two copies of the player's buff effect, one over this monster's cage and one over
		// the player sprite. Each shows the "Buff_Block" sprite on its grandchild UISprite and is
		// destroyed after 3 seconds. This needs a MonsterCage.
		GameObject bufPassiveSkillBuff = Instantiate(Player.GetInstance().mPassiveSkillBuffEffect) as GameObject;
		bufPassiveSkillBuff.transform.parent = InGameUIController.GetInstance().transform;
		bufPassiveSkillBuff.transform.localScale = new Vector3(1, 1, 1);
		bufPassiveSkillBuff.transform.position = monsterCage.transform.position;
		bufPassiveSkillBuff.transform.GetChild(0).GetChild(0).GetComponent<UISprite>().spriteName = "Buff_Block";
		Destroy(bufPassiveSkillBuff, 3f);
		bufPassiveSkillBuff = Instantiate(Player.GetInstance().mPassiveSkillBuffEffect) as GameObject;
		bufPassiveSkillBuff.transform.parent = InGameUIController.GetInstance().transform;
		bufPassiveSkillBuff.transform.localScale = new Vector3(1, 1, 1);
		bufPassiveSkillBuff.transform.position = Player.GetInstance().playerSprite.transform.position;
		bufPassiveSkillBuff.transform.GetChild(0).GetChild(0).GetComponent<UISprite>().spriteName = "Buff_Block";
		Destroy(bufPassiveSkillBuff, 3f);
	}
	public void PlayPassiveCriticalUp() {
		// Same two-effect pattern as PlayPassiveBlock, using the "Buff_Critical_Up" sprite.
		GameObject bufPassiveSkillBuff = Instantiate(Player.GetInstance().mPassiveSkillBuffEffect) as GameObject;
		bufPassiveSkillBuff.transform.parent = InGameUIController.GetInstance().transform;
		bufPassiveSkillBuff.transform.localScale = new Vector3(1, 1, 1);
		bufPassiveSkillBuff.transform.position = monsterCage.transform.position;
		bufPassiveSkillBuff.transform.GetChild(0).GetChild(0).GetComponent<UISprite>().spriteName = "Buff_Critical_Up";
		Destroy(bufPassiveSkillBuff, 3f);
		bufPassiveSkillBuff = Instantiate(Player.GetInstance().mPassiveSkillBuffEffect) as GameObject;
		bufPassiveSkillBuff.transform.parent = InGameUIController.GetInstance().transform;
		bufPassiveSkillBuff.transform.localScale = new Vector3(1, 1, 1);
		bufPassiveSkillBuff.transform.position = Player.GetInstance().playerSprite.transform.position;
		bufPassiveSkillBuff.transform.GetChild(0).GetChild(0).GetComponent<UISprite>().spriteName = "Buff_Critical_Up";
		Destroy(bufPassiveSkillBuff, 3f);
	}
	
	#region Popup
	public void ShowPopup(MonsterSlotPopup.Type type, object parameter = null, float delay = 0)
	{
		if (monsterCage != null) {
			// Monsters without a cage get no popup at all.
			monsterCage.ShowPopup(type, parameter, delay);
		}
	}
	
	public void ShowPopupForAbility(float delay = 0)
	{
		ShowPopup(MonsterSlotPopup.Type.Ability, mPassiveSkill, delay);
	}
	#endregion
	
	#region Skill
	/// <summary>
	/// Uses the skill.
	/// </summary>
	public void UseSkill()
	{
		if (Player.GetInstance().MonstersGambiting())
			return;

		// Checks run from cheapest to most state-dependent. A gambit in progress, a dead player,
		// any buff with mbMute, or an open dialogue each block the skill.
		if (Player.GetInstance().health <= 0) {
			return;
		}

		bool muted = false;
		for (int i=0; i<Player.GetInstance().buffs.Count; i++) {
			if (Player.GetInstance().buffs[i].mbMute) {
				muted = true;
				break;
			}
		}
		if (muted)
			return;

		if (!AllowOpenDialogue())
			return;
		
		// Right now, we assume this method is called when only from click event.
		if (monsterCard != null && !monsterCard.IsClicked())
			return;
		
		// The selecting flag is set below, so a second click does not start another gambit while
		// one is being chosen.
		if (IsActiveSkillReady() && !Player.GetInstance().selecting) {
			if (AudioManager.GetInstance() != null) {
                AudioManager.GetInstance().PlaySE("MenuConfirm");
            }
			Player.GetInstance().mSkillReadyMonster = this;
			CreateActiveSkill (mMonsterArchetype.mActiveSkillID, true);	// Gambit with no resources consumption.
			Player.GetInstance().mLastSelectedMonsterIndex = deckIndex;
			gambitPlayer.StartGambitSequence();
			// When the gambit ends, it calls the Lua "ActiveSkills.<id>.OnFinish" function for
			// this archetype's skill.
			gambitPlayer.gambitEndActionDelegate = delegate {
				PLLuaManager.GetInstance().CallFunction(string.Format("ActiveSkills.{0}.OnFinish", mMonsterArchetype.mActiveSkillID));
				};

			Player.GetInstance().selecting = true;
			
			Labyrinth.GetInstance().ShowSkillWindow(true, gameObject, false);
		}
	}
	
	public bool HasActiveSkill()
	{
		// gambitPlayer is part of the test, so a skill ID whose Lua or JSON failed to load counts
		// as no active skill.
		return (monsterArchetype != null) &&
			!string.IsNullOrEmpty(monsterArchetype.mActiveSkillID) &&
			gambitPlayer != null;
	}
	
	public bool IsActiveSkillReady()
	{
		return HasActiveSkill() && skillStockCount >= 1;
	}

	public bool CanStockSkill()
	{
		// Before CreateActiveSkill sets maxSkillStockCount it is 0, so nothing can be stocked.
		return HasActiveSkill() && (skillStockCount < maxSkillStockCount);
	}

	public void ConsumeSkillStock()
	{
		if (IsActiveSkillReady()) {
			// Removes one requirement's worth of boost. For example, with requirement 15, 30
			// becomes 15, stock drops from 2 to 1, and no gain effect plays.
			SetBoostValue(boostValue - mSkillBoostRequirement, false);
		}
	}
	
	// skillStockCount is only valid if the monster has active skill.
	public int GetSkillStockCount() {
		return skillStockCount;
	}
	
	// maxSkillStockCount is only valid if the monster has active skill.
	public int GetMaxSkillStockCount() {
		return maxSkillStockCount;
	}

	public bool HasPassiveSkill()
	{
		return (monsterArchetype != null) && !string.IsNullOrEmpty(monsterArchetype.mPassiveSkillID) && mPassiveSkill != null;
	}

	public void SetBoostValue(int value, bool animated)
	{
		if (HasActiveSkill()) {
			// Charge is capped at a full set of stocks. With requirement 15 and max stock 2, a
			// value of 40 is stored as 30, giving stock 30/15 = 2, and a value of 20 gives stock
			// 1. The division is integer division, so the Floor does not change the result.
			boostValue = (int)Mathf.Min(value, mSkillBoostRequirement*maxSkillStockCount);
			int oldSkillStockCount = skillStockCount;
			skillStockCount = (int)Mathf.Min(Mathf.Floor((float)(boostValue/mSkillBoostRequirement)), maxSkillStockCount);

			// Don't play an effect if the consumed stock
			bool shouldPlayEffect = (skillStockCount > oldSkillStockCount);

			// The stock count is refreshed only after the gauge animation finishes, through the
			// delegate.
			UpdateBoostIndicator(animated, () => {
				UpdateSkillStockCount(shouldPlayEffect);
			});
		}
	}
	
	public int GetBoostValue() {
		return boostValue;
	}
	
	public void AddBoostValue(int delta, bool animated = true)
	{
		SetBoostValue(boostValue + delta, animated);
	}

	public void UpdateBoostIndicator(bool animated, System.Action didFinishDelegate = null)
	{
		if (HasActiveSkill() && !Player.GetInstance().mute) {
			// Always show it no matter what.
			int modBoostValue = (int)Mathf.Min((boostValue) % mSkillBoostRequirement, mSkillBoostRequirement);
			int maxBoostValue = (mSkillBoostRequirement);

			if (monsterCage != null) {
				monsterCage.EnableBoostIndicator();
				// When every stock slot is full, -1 is sent in place of the partial value.
				monsterCage.SetBoostValue(CanStockSkill() ? modBoostValue : -1, maxBoostValue, animated, didFinishDelegate);
			}
		}
		else if (monsterCage != null) {
			// Even if we don't have a skill, still turn off the gauge if it's on.
			monsterCage.StopBoostGaugeGlowing();
			
			// Covers both a monster without an active skill and a muted player.
			monsterCage.DisableBoostIndicator();
		}
	}
	
	public void UpdateSkillStockCount(bool withEffect)
	{
		if (HasActiveSkill() && !Player.GetInstance().mute) {
			if (monsterCage != null) {
				monsterCage.SetSkillStockCount(skillStockCount, maxSkillStockCount, withEffect);

				// Start/stop the gauge based on if there's a full stock.
				if (skillStockCount >= 1) {
					monsterCage.StartBoostGaugeGlowing();
				}
				else {
					monsterCage.StopBoostGaugeGlowing();
				}
			}
		}
		else if (monsterCage != null) {
			monsterCage.StopBoostGaugeGlowing();
		}
	}	
#endregion
}
