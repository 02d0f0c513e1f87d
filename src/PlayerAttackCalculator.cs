/*
 * Turns the player's combo count and active buffs into attack multipliers. UpdateAttackRatio maps
 * a combo count onto the template curve and stores the result. CalculateDamageRatio starts from
 * that stored value for the ready monster at a given position. It then multiplies in player buffs,
 * the elemental table and passive skills. AddElementalBuff and AddKillupAttackBonusBuff push buffs
 * onto the player and ask the monster cage to recompute attack, so later damage calculations see
 * them. GetShowAttackRatio gives a display figure from the combo curve and plain attack buffs
 * only.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

public class PlayerAttackCalculator : MonoBehaviour
{
	/// <summary>
	/// This is the the combo count where no combo bonus will be given before it.
	/// </summary>
	public static int comboStartCount = 4;
	/// <summary>
	/// Ratios for adjusted combo counts 1..Length, read at comboCount-1; counts beyond the end
	/// extend the last entry by attackRatioDelta per extra combo.
	/// </summary>
	[SerializeField]
	private float[] attackRatioTemplate;
	[SerializeField]
	private float	attackRatioDelta;
	
	Buff[] buffs;
	/// <summary>
	/// Set only by UpdateAttackRatio and used as the starting value of every CalculateDamageRatio
	/// call.
	/// </summary>
	private float	currentAttackRatio;
	
	// Collection to represent the elemental buff.
	private Hashtable	elementalBuff = new Hashtable();
	
	private void Awake()
	{
		// Fixed five slots, filled through InitBuffToIndex.
		this.buffs = new Buff[5];
		if (PLLuaManager.GetInstance() != null) {
			// The value read from Lua replaces the default of 4, which is passed back as the
			// fallback.
			comboStartCount = PLLuaManager.GetInstance().GetIntValue("_testComboStartCount", comboStartCount); 
		}
	}
	
	/// <summary>
	/// Adds the elemental attack bonus buff given by Player Lead Monster
	/// </summary>
	/// <param name='element'>
	/// the Element to get the attack bonus from
	/// </param>
	/// <param name='elementRatio'>
	/// the attack bonus ratio for the designated element 
	/// </param>
	/// <param name='otherRatio'>
	/// the attack bonus ratio for other elements
	/// </param>
	public void AddElementalBuff(Element element, float elementRatio, float otherRatio, string inSkillID)
	{		
		// Marked as a percentage attack buff; CalculateDamageRatio applies elementRatio when the
		// attacker's element matches and otherRatio otherwise.
		Buff deckAtkBuff = new Buff("GBDeckATKBuff");
		deckAtkBuff.mSkillID = inSkillID;
		deckAtkBuff.buffType = "GBDeckATKBuff";
		deckAtkBuff.mElementAttackBonus = element;
		deckAtkBuff.mElementAttackBonusAmount = elementRatio;
		deckAtkBuff.mOtherAttackBonusAmount = otherRatio;
		deckAtkBuff.mbPercentage = true;
		deckAtkBuff.mbAttackUse = true;
		Player.GetInstance().AddBuff(deckAtkBuff);
		// Asks the cage to recompute attack right away so the new buff shows without waiting for
		// the next attack.
		Player.GetInstance().GetMonsterCage().UpdateAttack(true, true, 0f, 0f, Element.None, true);
	}
	
	/// <summary>
	/// Add the killup attack bonus buff.
	/// </summary>
	public void AddKillupAttackBonusBuff(Monster monster, float ratio, string inSkillID)
	{
		Buff killupAttackBonus = new Buff(inSkillID);
		killupAttackBonus.mRemainingTurnDuration = 10;
		killupAttackBonus.buffType = "KillupAttackBonus";
		killupAttackBonus.mbPercentage = true;
		killupAttackBonus.mbAttackUse = false;
		killupAttackBonus.mbPercentage = true;
		killupAttackBonus.mIsIndefinitePeriod = true;
		killupAttackBonus.mIsHideStateIcon = true;
		// Ties the bonus to one monster's UID; CalculateDamageRatio multiplies by
		// mKillupAttackBonus only for that monster.
		killupAttackBonus.mMonsterId = monster.mMonsterData.mUID;
		killupAttackBonus.mKillupAttackBonus = ratio;
		Player.GetInstance().AddBuff(killupAttackBonus);
		Player.GetInstance().GetMonsterCage().UpdateAttack(true, true, 0f, 0f, Element.None, true);
	}
	
	/// <summary>
	/// Calculates the damage ratio.
	/// </summary>
	/// <returns>
	/// The damage ratio.
	/// </returns>
	/// <param name='index'>
	/// Index.
	/// </param>
	public float CalculateDamageRatio(int index, bool inbPlayPassiveSkillBonus = true)
	{
		// Multipliers compose by product, so order does not change the result: combo ratio 1.5, a
		// 1.2 attack buff and a 1.1 leader buff give 1.98.
		float ratio = currentAttackRatio;
		Player	player = Player.GetInstance();
		MonsterCage refMonsterCage = player.GetMonsterCage().GetReadyMonsterCageAtIndex(index);
		if(refMonsterCage != null) {
			MonsterCard card = refMonsterCage.GetMonsterCard();
			MonsterData monsterData = card.GetMonsterData();
			Monster monster = card.GetComponent<Monster>();
			PassiveSkill	skill = monster.mPassiveSkill;
			List<PassiveSkillType> passiveBonus = new List<PassiveSkillType>() ;
			if(monster != null) {
				// Use Buff-Element calculation.
				Element ActiveElement = player.GetAttackElement(monster.mElement);
				
				foreach(Buff buff in Player.GetInstance().buffs) {
					
					// Zero or negative factors are skipped rather than multiplied, so an unset
					// field leaves the ratio unchanged.
					if (buff.mAttack > 0)
					{ 		
						ratio = ratio * buff.mAttack;											
					}
					
					// KillupAttackBonus skill
					if(buff.mMonsterId == monsterData.mUID && buff.mKillupAttackBonus > 0) {
						ratio *= buff.mKillupAttackBonus;
						monster.ShowPopupForAbility();
					}
					// Leader skill
					else if (buff.mElementAttackBonus == ActiveElement 
						|| (buff.mElementAttackBonus == Element.None)) 
					{						
						if (buff.mElementAttackBonusAmount > 0) 
						{
							ratio = ratio * buff.mElementAttackBonusAmount;						
						}						
					} 
					else
					{						 
						if (buff.mOtherAttackBonusAmount > 0) 
						{				
							ratio = ratio * buff.mOtherAttackBonusAmount;
						}
					}
				}
				
				// Both the active element's entry and the None entry can apply, one after the
				// other.
				if(elementalBuff.Contains(ActiveElement)) 
					ratio = ratio * ((float)elementalBuff[ActiveElement]);
				if(elementalBuff.Contains(Element.None)) 
					ratio = ratio * ((float)elementalBuff[Element.None]);
				
				// PassiveSkill skill
				if(skill != null && inbPlayPassiveSkillBonus)
				{
				
					if(skill.skillType == PassiveSkillType.SameElementAttackBonus) {
						float bonus = 1.0f;
						int cnt = player.GetMonsterCage().NumReady;
						PSSameElementAttackBonus ability = (PSSameElementAttackBonus)skill;
						// Counts from this position to the end of the ready row, including this
						// monster. With delta 0.2 and three matching monsters, bonus is 1.6.
						for(int i=index;i<cnt;i++)
						{
							MonsterCage cage = player.GetMonsterCage().GetReadyMonsterCageAtIndex(i);
							MonsterData otherData = cage.GetMonsterCard().GetMonsterData();
							MonsterArchetype other = MonsterManager.GetInstance().GetMonsterArchetypeFromID(otherData.mID);
							if(ability.element == other.mElement)
								bonus += ability.delta;
						}
						ratio *= bonus;
						// The Contains check looks at the list saved by the previous call, so the
						// popup appears only when this bonus starts applying.
						if(bonus > 1.0f) {
							if(!monster.mActivatedPassiveBonuses.Contains(PassiveSkillType.SameElementAttackBonus))
								monster.ShowPopupForAbility();
							passiveBonus.Add(PassiveSkillType.SameElementAttackBonus);
						}
					}
					else if(skill.skillType == PassiveSkillType.BehindElementAttackBonus) {
						PSBehindElementAttackBonus ability = (PSBehindElementAttackBonus)skill;
						// The front monster has no one ahead of it, so it compares against the
						// element the player last attacked with.
						if(index == 0) {
							if(player.mLastAttackedElement == ability.element) {
								ratio *= ability.modifier;
								passiveBonus.Add(PassiveSkillType.BehindElementAttackBonus);
								if(!monster.mActivatedPassiveBonuses.Contains(PassiveSkillType.BehindElementAttackBonus))
									monster.ShowPopupForAbility();
							}
						}
						else {
							// Compares against the monster one position ahead in the ready row.
							MonsterCage cage = player.GetMonsterCage().GetReadyMonsterCageAtIndex(index - 1);
							MonsterData otherData = cage.GetMonsterCard().GetMonsterData();
							MonsterArchetype other = MonsterManager.GetInstance().GetMonsterArchetypeFromID(otherData.mID);
							if(other.mElement == ability.element) {
								ratio *= ability.modifier;
								passiveBonus.Add(PassiveSkillType.BehindElementAttackBonus);
								if(!monster.mActivatedPassiveBonuses.Contains(PassiveSkillType.BehindElementAttackBonus))
									monster.ShowPopupForAbility();
							}
						}
					}
				}
				
				// Passive skills of every party monster apply to this attacker; the popup is shown
				// only when the owning monster is the attacker itself.
				for(int i=0;i<player.monsters.Count;i++) {
					PassiveSkill otherSkill = player.monsters[i].GetComponent<Monster>().mPassiveSkill;
					if(otherSkill == null || !inbPlayPassiveSkillBonus)
						continue;
					if(otherSkill.skillType == PassiveSkillType.MatchingElementAttackBonus) {
						PSMatchingElementAttackBonus ability = (PSMatchingElementAttackBonus)otherSkill;
						bool hasAllElements = true;
						// Every listed element must appear somewhere in the ready row; the loop
						// stops at the first missing one.
						for(int j=0;j<ability.elementList.Count;j++) {
							bool hasElement = false;
							int cnt = Player.GetInstance().GetMonsterCage().NumReady;
							for(int k=0;k<cnt;k++)
							{
								MonsterCage cage = player.GetMonsterCage().GetReadyMonsterCageAtIndex(k);
								MonsterData data = cage.GetMonsterCard().GetMonsterData();
								MonsterArchetype other = MonsterManager.GetInstance().GetMonsterArchetypeFromID(data.mID);
								if(ability.elementList[j] == other.mElement) {
									hasElement = true;
									break;
								}
							}
							hasAllElements = hasElement;
							if(!hasAllElements)
								break;
						}
						if(hasAllElements) {
							ratio *= ability.modifier;
							passiveBonus.Add(PassiveSkillType.MatchingElementAttackBonus);
							if(monster == player.monsters[i].GetComponent<Monster>() && 
								!monster.mActivatedPassiveBonuses.Contains(PassiveSkillType.MatchingElementAttackBonus))
								monster.ShowPopupForAbility();
						}
					}
					else if(otherSkill.skillType == PassiveSkillType.NumElementAttackBonus) {
						PSNumElementAttackBonus ability = (PSNumElementAttackBonus)otherSkill;
						List<Element> elemList = new List<Element>();
						int cnt = Player.GetInstance().GetMonsterCage().NumReady;
						for(int j=0;j<cnt;j++)
						{
							MonsterCage cage = player.GetMonsterCage().GetReadyMonsterCageAtIndex(j);
							MonsterData data = cage.GetMonsterCard().GetMonsterData();
							MonsterArchetype other = MonsterManager.GetInstance().GetMonsterArchetypeFromID(data.mID);
							// Collects distinct elements, so two fire monsters count once toward
							// numElements.
							if(!elemList.Contains(other.mElement))
								elemList.Add(other.mElement);
						}
						if(elemList.Count >= ability.numElements) {
							ratio *= ability.modifier;
							passiveBonus.Add(PassiveSkillType.NumElementAttackBonus);
							if(monster == player.monsters[i].GetComponent<Monster>() && 
								!monster.mActivatedPassiveBonuses.Contains(PassiveSkillType.NumElementAttackBonus))
								monster.ShowPopupForAbility();
						}
					}
					else if(otherSkill.skillType == PassiveSkillType.NumComboAttackBonus) {
						PSNumComboAttackBonus ability = (PSNumComboAttackBonus)otherSkill;
						// With comboThreshold 3, the bonus starts once currentCombo reaches 4.
						if(player.currentCombo - 1 >= ability.comboThreshold) {
							ratio *= ability.modifier;
							passiveBonus.Add(PassiveSkillType.NumComboAttackBonus);
							if(monster == player.monsters[i].GetComponent<Monster>() &&
								!monster.mActivatedPassiveBonuses.Contains(PassiveSkillType.NumComboAttackBonus))
								monster.ShowPopupForAbility();
						}
					}
					else if(otherSkill.skillType == PassiveSkillType.PartyAttackBonus) {
						PSPartyAttackBonus ability = (PSPartyAttackBonus)otherSkill;
						ratio *= ability.mAttackBonus;
						passiveBonus.Add(PassiveSkillType.MatchingElementAttackBonus);
					}
					else if(otherSkill.skillType == PassiveSkillType.ElementAttackBonus) {
						PSElementAttackBonus ability = (PSElementAttackBonus)otherSkill;
						if(ability.mElement == ActiveElement) {
							ratio *= ability.mAttackBonus;
							passiveBonus.Add(PassiveSkillType.MatchingElementAttackBonus);
						}
					}
					else if(otherSkill.skillType == PassiveSkillType.HealthMoreAttackBonus) {
						PSHealthMoreAttackBonus ability = (PSHealthMoreAttackBonus)otherSkill;
						// Guards the division below; a start health of zero means no health-based
						// bonus.
						if(player.startingHealth > 0) {	
							float perc = (float)player.health / (float)player.startingHealth;
							// At 80 health out of 100, perc is 0.8, so a threshold of 0.5 passes.
							if(perc >= ability.mThreshold)
							{
								if(ActiveElement == ability.mElement)
									ratio *= ability.mAttackBonus;
							}
						}
					}
					else if(otherSkill.skillType == PassiveSkillType.HealthLessAttackBonus) {
						PSHealthLessAttackBonus ability = (PSHealthLessAttackBonus)otherSkill;
						if(player.startingHealth > 0) {
							float perc = (float)player.health / (float)player.startingHealth;
							if(perc <= ability.mThreshold)
							{
								if(ActiveElement == ability.mElement)
									ratio *= ability.mAttackBonus;
							}
						}
					}
				}
				// Applies only at the front position and does not depend on
				// inbPlayPassiveSkillBonus.
				if(index == 0 && monster.mPassiveSkill != null && monster.mPassiveSkill.skillType == PassiveSkillType.HeadAttackBonus) {
					ratio *= ((PSHeadAttackBonus)monster.mPassiveSkill).modifier;
					monster.ShowPopupForAbility();
				}
			}
			// Saves which passive bonuses applied on this call, for the popup checks of the next
			// one.
			monster.mActivatedPassiveBonuses = passiveBonus;
		}
		return ratio;
	}
	
	public void InitBuffToIndex(int index, Buff buff)
	{ 
		this.buffs[index] = buff;
	}
	
	public void ResetElementalBuff() 
	{	
		elementalBuff.Clear();
	}
	
	/// <summary>
	/// Converts a raw combo count with GetCurrentAttackCombo, then applies only buff attack
	/// factors, leaving out element and passive bonuses.
	/// </summary>
	public static float GetShowAttackRatio(int combo)
	{
		int comboCount = GetCurrentAttackCombo(combo);
	
		float ratio = Player.GetInstance().attackCalculator.CalculateAttackRatioForCombo(comboCount);
		
		foreach(Buff buff in Player.GetInstance().buffs)
		{
			if (buff.mAttack > 0)
			{ 		
				ratio = ratio * buff.mAttack;											
			}			
		}	
	
		return ratio;
	}
	
	public float CalculateAttackRatioForCombo(int comboCount)
	{
		float delta = 0;
		// Each party monster's combo bonus grows linearly past its threshold: threshold 2,
		// modifier 0.05 and comboCount 5 add (5-1-2)*0.05 = 0.1.
		if(comboCount > 0) {
			Player	player = Player.GetInstance();
			for(int i=0;i<player.monsters.Count;i++) {
				PassiveSkill skill = player.monsters[i].GetComponent<Monster>().mPassiveSkill;
				if(skill != null && skill.skillType == PassiveSkillType.NumComboFogAttackBonus) {
					if(comboCount - 1 >= ((PSNumComboFogAttackBonus)skill).comboThreshold) {
						delta += (comboCount - 1 - ((PSNumComboFogAttackBonus)skill).comboThreshold) * ((PSNumComboFogAttackBonus)skill).modifier;
					}
				}
			}
		}
		
		// Counts of zero or less give a neutral 1.0 and ignore the combo bonus above.
		if(comboCount < 1) {
			return 1.0f;
		}
		
		// Find the correct attack ratio from data template
		if ( comboCount <= attackRatioTemplate.Length ) {
			return attackRatioTemplate[comboCount-1] + delta;
		} else {
			// calculate the delta
			return attackRatioTemplate[attackRatioTemplate.Length-1] + attackRatioDelta * (comboCount-attackRatioTemplate.Length) + delta;
		}
	}
	
	/// <summary>
	/// With comboStartCount 4, counts up to 4 give 1 and a count of 7 gives 3.
	/// </summary>
	public static int GetCurrentAttackCombo(int comboCount)
	{
		//we don't need the 1.0 addition since the first attack won't go through here
		return (comboCount <= comboStartCount) ? 1 : comboCount - comboStartCount;
	}
	
	public void UpdateAttackRatio(int comboCount)
	{
		// With comboStartCount 4, a count of 3 becomes 1 and 9 becomes 5; exactly 4 becomes 0,
		// which CalculateAttackRatioForCombo turns into 1.0.
		if (comboCount < comboStartCount) {
			comboCount = 1;
		} else {
			comboCount = comboCount - comboStartCount;
		}
		currentAttackRatio = CalculateAttackRatioForCombo(comboCount);
		PlayerSprite card = Player.GetInstance().mPlayerGroup.transform.Find("PlayerCollider").GetComponent<PlayerSprite>();
		// Uses the adjusted count, so with comboStartCount 4 the particle turns on from a raw
		// count of 15.
		card.SetComboParticle(comboCount >= 11);
	}
	
	
	public float GetCurrentAttackRatio()
	{
		return currentAttackRatio;
	}
}
