/*
 * Passive skill that parses its first parameter as a float into mCriticalBonus; null or
 * non-numeric text makes float.Parse throw.
 */
using UnityEngine;

/// <summary>
/// モンスター単体の クリティカル率アップ
/// </summary>
public class PSSingleCriticalBonus : PassiveSkill
{
	public float mCriticalBonus;

	public PSSingleCriticalBonus()
	{
		mSkillType = PassiveSkillType.SingleCriticalBonus;
	}
	
	public override void InitializeParams(System.Collections.Generic.List<string> inParams)
	{
		mCriticalBonus = float.Parse(inParams[0]);
	}
}
