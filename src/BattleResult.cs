/*
 * Computes the damage one player monster attack deals to an enemy when constructed, then exposes
 * the result through read-only properties. The player constructor takes the monster at the current
 * attack index and rolls a critical from buffs, health and passive skills. It then scales the
 * monster's attack and applies the enemy's best defense buff, the element matchup and flat
 * defense. After that come the critical multiplier, a floor of 1 and finally element absorption,
 * which can make the result negative. The enemy-to-player constructor sets nothing, leaving the
 * defaults.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BattleResult {
	public const float kAttackVarianceSigma = 0.035355f;

	private bool mbCritical = false;
	private int mFinalAttack = 0;
	private int mAbsorptionAttack = 0;
	private Element mElement;
	private List<int> mFinalAttacks = new List<int>();
	private string mAttackingMonsterID = string.Empty;
	private string mAttackingMonsterName = string.Empty;

	public BattleResult(Player inAttacker, Enemy inTarget) 
	{
		List<GameObject> monsters = inAttacker.monsters;
		Monster hostMon = monsters[Player.GetInstance().mCurrentMonsterAttackElementIndex].GetComponent<Monster>();
		PassiveSkill ps = hostMon.mPassiveSkill;
		mAttackingMonsterID = hostMon.monsterArchetype.mID;
		mAttackingMonsterName = hostMon.monsterArchetype.mName;
		mAbsorptionAttack = 0;
		
		// Check player buffs for attack increases
		List<Buff> playerActiveBuffs = inAttacker.buffs;
		// Tracks the highest critical chance among all buffs; critical chance uses the same 0 to
		// 100 scale as critRand.
		int maxAIndex = -1;
		float mcritCount = 0;
		for (int i = 0; i < playerActiveBuffs.Count; i++) 
		{
			if(playerActiveBuffs[i].mAOEType == AOEType.Normal 
				&& playerActiveBuffs[i].mAttack > 0
				&& playerActiveBuffs[i].mCriticalChance == 0)
			{
				if (maxAIndex == -1 || playerActiveBuffs[maxAIndex].mAttack < playerActiveBuffs[i].mAttack)
					maxAIndex = i;
			}
			
			if(playerActiveBuffs[i].mCriticalChance > mcritCount)
			{
				mcritCount = playerActiveBuffs[i].mCriticalChance;
			}
		}
		
		// critical attack chance based on the attacker's HP left
		float critRand = UnityEngine.Random.Range(0f, 100f);
		// Health-based crit chance rises as health falls: at full health it is 0, at half 0.2, at
		// 10% 1.8. Results above 10, reached below about 2% health, reset to 0 rather than
		// capping, as do negatives.
		float healthRatio = (float)(inAttacker.health/(float)inAttacker.startingHealth);
		float critChanceFromHealth = (1/(50*healthRatio)-0.02f)*10f;

		if ( critChanceFromHealth > 10)
		{
			critChanceFromHealth = 0;
		}
		else if ( critChanceFromHealth < 0)
		{
			critChanceFromHealth = 0;
		}

		// Every monster with AllCriticalBonus adds its fraction, times 100, to the chance; only
		// the attacker's own SingleCriticalBonus counts.
		for(int i = 0; i < monsters.Count; i++) {
			if(monsters[i].GetComponent<Monster>().mPassiveSkill != null
				&& monsters[i].GetComponent<Monster>().mPassiveSkill.skillType == PassiveSkillType.AllCriticalBonus) {
				critChanceFromHealth += ((PSAllCriticalBonus)monsters[i].GetComponent<Monster>().mPassiveSkill).mCriticalModifier*100;
			}
		}
		if(hostMon.mPassiveSkill != null
			&& hostMon.mPassiveSkill.skillType == PassiveSkillType.SingleCriticalBonus) {
			critChanceFromHealth += ((PSSingleCriticalBonus)hostMon.mPassiveSkill).mCriticalBonus*100;
		}

		if(Labyrinth.GetInstance().mbCriticalsEnabled)
		{
			float criticalThreshold = (inAttacker.criticalChance + mcritCount + critChanceFromHealth);
			// When the attacker last attacked with the skill's element, this replaces the whole
			// summed threshold with the skill's value instead of adding to it.
			if(ps != null && ps.skillType == PassiveSkillType.BehindElementCritBonus) {
				PSBehindElementCritBonus bEB = (PSBehindElementCritBonus)ps;
				if(inAttacker.mLastAttackedElement == bEB.element) {
					criticalThreshold = bEB.critValue;
					hostMon.PlayPassiveCriticalUp();
				}
			}
			if (critRand <= criticalThreshold )
			{
				mbCritical = true;
			}
			else
			{
				mbCritical = false;
			}
		}
		else
		{
			mbCritical = false;
		}
		
		// get attacker's base attack
		mFinalAttack += monsters[Player.GetInstance().mCurrentMonsterAttackElementIndex].GetComponent<Monster>().attack;
		
		// Slowing down to boost the next
		if(monsters[Player.GetInstance().mCurrentMonsterAttackElementIndex].GetComponent<Monster>().lastAttackRatio>1)
		{
			// A stored ratio above 1 boosts this attack once and is then reset to 1; otherwise the
			// calculator's ratio applies. Example: attack 100 with ratio 1.25 gives 125.
			mFinalAttack = Mathf.CeilToInt(mFinalAttack*monsters[Player.GetInstance().mCurrentMonsterAttackElementIndex].GetComponent<Monster>().lastAttackRatio);
			monsters[Player.GetInstance().mCurrentMonsterAttackElementIndex].GetComponent<Monster>().lastAttackRatio = 1f;
		}
		else
		{
			mFinalAttack = Mathf.CeilToInt(mFinalAttack*Player.GetInstance().attackCalculator.CalculateDamageRatio(0, true));
		}
		
		// Check enemy buffs for defense
		float totalEBUpgradeAmount = 0f;
		int maxDIndex = -1;
		// Only the enemy buff with the highest mDefense counts; its mDefense applies when its
		// resist element equals the attack element, otherwise its mOtherDefense.
		for (int i = 0; i < inTarget.buffs.Count; i++) 
		{
			if (inTarget.buffs[i].mDefense > 0)
			{
				if (maxDIndex == -1 || inTarget.buffs[maxDIndex].mDefense < inTarget.buffs[i].mDefense)
					maxDIndex = i;
			}
		}
		
		Element aElement = monsters[Player.GetInstance().mCurrentMonsterAttackElementIndex].GetComponent<Monster>().mElement;
		aElement = inAttacker.GetAttackElement(aElement);
		mElement = aElement;
		
		if (maxDIndex != -1)
		{
			if(inTarget.buffs[maxDIndex].mElementResistBonus == aElement) {
				totalEBUpgradeAmount += inTarget.buffs[maxDIndex].mDefense;
			} else {
				totalEBUpgradeAmount += inTarget.buffs[maxDIndex].mOtherDefense;
			}
		}
		
		// Buff defense removes a fraction of the attack: 200 with 0.25 leaves 150.
		mFinalAttack = mFinalAttack - (int)(mFinalAttack*totalEBUpgradeAmount);
		Element dElement = inTarget.GetComponent<Enemy>().mElement;
		// Dark and Light get 1.5 when strong and 0.9 otherwise. Other elements get 1.5 when
		// strong, 0.5 when the defender is strong against them, and no change when neither holds.
		if(aElement == Element.Dark || aElement == Element.Light) {
			if(MonsterManager.ElementStrongAgainst(aElement, dElement)) {
				mFinalAttack = (int)(mFinalAttack*1.5f);
			} else {
				mFinalAttack = (int)(mFinalAttack*0.9f);
			}
		} else {
			if(MonsterManager.ElementStrongAgainst(aElement, dElement)) {
				mFinalAttack = (int)(mFinalAttack*1.5f);
			} else if(MonsterManager.ElementStrongAgainst(dElement, aElement)) {
				mFinalAttack = (int)(mFinalAttack*0.5f);
			}
		}
		
		// Flat defense comes after all multipliers, so the critical multiplier below applies to
		// the reduced value.
		mFinalAttack -= inTarget.defense;
		
		if (mbCritical)
		{
			float maxCDValue = 0;
			for (int i = playerActiveBuffs.Count - 1; i >= 0; i--)
			{
				if (playerActiveBuffs[i].mCriticalDamage > maxCDValue)
				{
					maxCDValue = playerActiveBuffs[i].mCriticalDamage;
				}
			}
			
			// Critical multiplier is 1.5 plus the largest critical damage buff; a 0.5 buff doubles
			// the damage.
			mFinalAttack = (int)(mFinalAttack*(1.5f + maxCDValue));
		}
		
		// The floor of 1 keeps the result positive before absorption.
		if (mFinalAttack < 1)
		{
			mFinalAttack = 1;
		}
		
		for(int i = 0; i < inTarget.buffs.Count; i++) {
			Buff b = inTarget.buffs[i];
			
			// Absorption matches the monster's own element, not the element returned by
			// GetAttackElement, and turns the damage into a negative amount: 100 damage with 0.5
			// gives -50.
			if(b.buffType == "GBElementDamageAbsorption"
				&& b.mElementDamageAbsorption == monsters[Player.GetInstance().mCurrentMonsterAttackElementIndex].GetComponent<Monster>().mElement) {
				int damage = (int)(mFinalAttack * b.mElementDamageAbsorptionAmount);
				mFinalAttack = -damage;
			}
		}
	}

	public BattleResult(Enemy inAttacker, Player inTarget) 
	{}
	
	public bool isCritical {
		get { return mbCritical; }
    }
    public int finalAttack {
    	get { return mFinalAttack; }
    }
    public int absorptionAttack {
    	get { return mAbsorptionAttack; }
    }
	public Element element {
		get { return mElement; }
	}
	public List<int> finalAttacks {
		get { return mFinalAttacks; }
	}
	public string attackingMonsterID {
		get { return mAttackingMonsterID; }
	}
	public string attackingMonsterName {
		get { return mAttackingMonsterName; }
	}
}
