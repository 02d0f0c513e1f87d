/*
 * Passive skill holding an element, a required element count and a float modifier, read in that
 * order from the parameters.
 */
using UnityEngine;

public class PSNumElementAttackBonus : PassiveSkill
{
	public Element element;
	public int numElements;
	public float modifier;

	public PSNumElementAttackBonus()
	{
		mSkillType = PassiveSkillType.NumElementAttackBonus;
	}
	
	public override void InitializeParams(System.Collections.Generic.List<string> inParams)
	{
		// Each field is set only when the list is long enough; a null entry still reaches the
		// parse calls.
		if(inParams.Count > 0)
			element = MonsterManager.GetElementTypeFromString(inParams[0]);
		if(inParams.Count > 1)
			numElements = int.Parse(inParams[1]);
		if(inParams.Count > 2)
			modifier = float.Parse(inParams[2]);
	}
}
