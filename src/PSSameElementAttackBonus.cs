/*
 * Passive skill pairing an element, converted by MonsterManager from the first parameter, with a
 * float delta taken from the second.
 */
using UnityEngine;

public class PSSameElementAttackBonus : PassiveSkill
{
	public Element element;
	public float delta;
	
	public PSSameElementAttackBonus()
	{
		mSkillType = PassiveSkillType.SameElementAttackBonus;
	}
	
	public override void InitializeParams(System.Collections.Generic.List<string> inParams)
	{
		element = MonsterManager.GetElementTypeFromString(inParams[0]);
		delta = float.Parse(inParams[1]);
	}
}
