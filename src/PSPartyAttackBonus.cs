/*
 * Passive skill that parses its first parameter as a float into mAttackBonus.
 */
using UnityEngine;
using System.Collections.Generic;

public class PSPartyAttackBonus : PassiveSkill
{
	public float mAttackBonus;

	public PSPartyAttackBonus()
	{
		mSkillType = PassiveSkillType.PartyAttackBonus;
	}
	
	public override void InitializeParams(List<string> inParams)
	{
		mAttackBonus = float.Parse(inParams[0]);
	}
}
