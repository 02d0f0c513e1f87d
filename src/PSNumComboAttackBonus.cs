/*
 * Passive skill holding a combo threshold, parsed as an int from the first parameter, and a float
 * modifier from the second.
 */
using UnityEngine;

public class PSNumComboAttackBonus : PassiveSkill
{
	public int comboThreshold;
	public float modifier;

	public PSNumComboAttackBonus()
	{
		mSkillType = PassiveSkillType.NumComboAttackBonus;
	}
	
	public override void InitializeParams(System.Collections.Generic.List<string> inParams)
	{
		comboThreshold = int.Parse(inParams[0]);
		modifier = float.Parse(inParams[1]);
	}
}
