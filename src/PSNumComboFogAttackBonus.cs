/*
 * Passive skill holding a combo threshold, parsed as an int from the first parameter, and a float
 * modifier from the second.
 */
using UnityEngine;

public class PSNumComboFogAttackBonus : PassiveSkill
{
	public int comboThreshold;
	public float modifier;
	
	public PSNumComboFogAttackBonus()
	{
		mSkillType = PassiveSkillType.NumComboFogAttackBonus;
	}
	
	public override void InitializeParams(System.Collections.Generic.List<string> inParams)
	{
		comboThreshold = int.Parse(inParams[0]);
		modifier = float.Parse(inParams[1]);
	}
}
