/*
 * Five passive skill types each set their PassiveSkillType in the constructor and fill their
 * tuning fields from a list of strings in InitializeParams. Parameters are read by position, so a
 * short list throws ArgumentOutOfRangeException and non-numeric text makes float.Parse throw.
 */
using System.Collections.Generic;

public class PSHeadAttackBonus : PassiveSkill
{
	/// <summary>
	/// Stays 1.0 until InitializeParams overwrites it from the first parameter.
	/// </summary>
	public float modifier = 1.0f;

	public PSHeadAttackBonus()
	{
		mSkillType = PassiveSkillType.HeadAttackBonus;
	}

	public override void InitializeParams(List<string> inParams)
	{
		modifier = float.Parse(inParams[0]);
	}
}

public class PSHeadElementalResistance : PassiveSkill
{
	public Element mElement;
	public float mResistanceModifier = 1.0f;

	public PSHeadElementalResistance()
	{
		mSkillType = PassiveSkillType.HeadElementalResistance;
	}

	public override void InitializeParams(List<string> inParams)
	{
		// Expects the element name first, then a factor such as "0.5".
		mElement = MonsterManager.GetElementTypeFromString(inParams[0]);
		mResistanceModifier = float.Parse(inParams[1]);
	}
}

public class PSHealthLessAttackBonus : PassiveSkill
{
	public float mThreshold;
	public Element mElement;
	public float mAttackBonus = 1.0f;

	public PSHealthLessAttackBonus()
	{
		mSkillType = PassiveSkillType.HealthLessAttackBonus;
	}

	public override void InitializeParams(List<string> inParams)
	{
		// Order is threshold, element name, bonus; PSHealthMoreAttackBonus reads the same layout.
		mThreshold = float.Parse(inParams[0]);
		mElement = MonsterManager.GetElementTypeFromString(inParams[1]);
		mAttackBonus = float.Parse(inParams[2]);
	}
}

public class PSHealthMoreAttackBonus : PassiveSkill
{
	public float mThreshold;
	public Element mElement;
	public float mAttackBonus = 1.0f;

	public PSHealthMoreAttackBonus()
	{
		mSkillType = PassiveSkillType.HealthMoreAttackBonus;
	}

	public override void InitializeParams(List<string> inParams)
	{
		mThreshold = float.Parse(inParams[0]);
		mElement = MonsterManager.GetElementTypeFromString(inParams[1]);
		mAttackBonus = float.Parse(inParams[2]);
	}
}

public class PSKillupAttackBonus : PassiveSkill
{
	public float mAttackBonus;

	public PSKillupAttackBonus()
	{
		mSkillType = PassiveSkillType.KillupAttackBonus;
	}

	public override void InitializeParams(List<string> inParams)
	{
		// Unlike the other bonus fields, mAttackBonus has no 1.0 default, so it stays 0 until this
		// runs.
		mAttackBonus = float.Parse(inParams[0]);
	}
}
