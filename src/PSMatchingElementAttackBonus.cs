/*
 * Passive skill whose first parameter is a pipe-separated list of element names, converted by
 * MonsterManager, and whose second parameter is a float modifier.
 */
using UnityEngine;
using System.Collections.Generic;

public class PSMatchingElementAttackBonus : PassiveSkill
{
	public float modifier;
	public List<Element> elementList = new List<Element>();

	public PSMatchingElementAttackBonus()
	{
		mSkillType = PassiveSkillType.MatchingElementAttackBonus;
	}
	
	public override void InitializeParams(List<string> inParams)
	{
		// For example "A|B" splits into two names and adds two elements.
		string[] elements = inParams[0].Split('|');
		for (int i = 0; i < elements.Length; i++)
			elementList.Add(MonsterManager.GetElementTypeFromString(elements[i]));
		modifier = float.Parse(inParams[1]);
	}
}
