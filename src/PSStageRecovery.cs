/*
 * Passive skill that parses its first parameter as an integer into mRecoveryValue.
 */
using UnityEngine;

public class PSStageRecovery : PassiveSkill
{
	public int mRecoveryValue;

	public PSStageRecovery()
	{
		mSkillType = PassiveSkillType.StageRecovery;
	}
	
	public override void InitializeParams(System.Collections.Generic.List<string> inParams)
	{
		mRecoveryValue = int.Parse(inParams[0]);
	}
}
