/*
 * Passive skill that parses its first parameter as an integer into value.
 */
using UnityEngine;

public class PSSkillCostBonus : PassiveSkill
{
	public int value;

	public PSSkillCostBonus()
	{
		mSkillType = PassiveSkillType.SkillCostBonus;
	}
	
	public override void InitializeParams(System.Collections.Generic.List<string> inParams)
	{
		value = int.Parse(inParams[0]);
	}
}
