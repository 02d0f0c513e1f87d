/*
 * Defines passive skill kinds. Each constructor stamps its PassiveSkillType, and InitializeParams
 * turns a positional list of strings into typed fields. The order of the list differs by class:
 * some read the element first and the value second, others the reverse, so the data for each kind
 * must follow its own class. float.Parse and int.Parse here use the current culture and throw
 * FormatException on text they cannot read. An index past the end of the list throws
 * ArgumentOutOfRangeException, and extra entries are ignored.
 */
using UnityEngine;
using System.Collections.Generic;

public class PSAllCriticalBonus : PassiveSkill
{
    public PSAllCriticalBonus()
    {
        mSkillType = PassiveSkillType.AllCriticalBonus;
    }

    /// <summary>
    /// Reads index 0 only.
    /// </summary>
    public override void InitializeParams( List<string> inParams )
    {
        mCriticalModifier = float.Parse( inParams[ 0 ] );
    }

    public float mCriticalModifier;
}

public class PSBehindElementAttackBonus : PassiveSkill
{
    public PSBehindElementAttackBonus()
    {
        mSkillType = PassiveSkillType.BehindElementAttackBonus;
    }

    /// <summary>
    /// The element comes first and the modifier second, the reverse of PSElementAttackBonus.
    /// </summary>
    public override void InitializeParams( List<string> inParams )
    {
        element = MonsterManager.GetElementTypeFromString( inParams[ 0 ] );
        modifier = float.Parse( inParams[ 1 ] );
    }

    public Element element;
    public float modifier;
}

public class PSBehindElementCritBonus : PassiveSkill
{
    public PSBehindElementCritBonus()
    {
        mSkillType = PassiveSkillType.BehindElementCritBonus;
    }

    /// <summary>
    /// Same layout as PSBehindElementAttackBonus: element at index 0, value at index 1.
    /// </summary>
    public override void InitializeParams( List<string> inParams )
    {
        element = MonsterManager.GetElementTypeFromString( inParams[ 0 ] );
        critValue = float.Parse( inParams[ 1 ] );
    }

    public Element element;
    public float critValue;
}

public class PSBerserk : PassiveSkill
{
    public PSBerserk()
    {
        mSkillType = PassiveSkillType.Berserk;
    }

    /// <summary>
    /// Two values in order: health threshold, then attack modifier. Swapping them in the data would
    /// swap their meanings.
    /// </summary>
    public override void InitializeParams( List<string> inParams )
    {
        mHealthThreshold = float.Parse( inParams[ 0 ] );
        mAttackModifier = float.Parse( inParams[ 1 ] );
    }

    public float mHealthThreshold;
    public float mAttackModifier;
}

public class PSCounter : PassiveSkill
{
    public PSCounter()
    {
        mSkillType = PassiveSkillType.Counter;
    }

    public override void InitializeParams( List<string> inParams )
    {
        mDamageCounterModifier = float.Parse( inParams[ 0 ] );
    }

    public float mDamageCounterModifier;
}

public class PSDefenseBonus : PassiveSkill
{
    public PSDefenseBonus()
    {
        mSkillType = PassiveSkillType.DefenseBonus;
    }

    public override void InitializeParams( List<string> inParams )
    {
        mDefenseModifier = float.Parse( inParams[ 0 ] );
    }

    public float mDefenseModifier;
}

public class PSElementAttackBonus : PassiveSkill
{
    public PSElementAttackBonus()
    {
        mSkillType = PassiveSkillType.ElementAttackBonus;
    }

    /// <summary>
    /// The bonus comes first and the element second. PSElementCounter, PSElementalHealthBonus and
    /// PSElementalResistance use the same layout.
    /// </summary>
    public override void InitializeParams( List<string> inParams )
    {
        mAttackBonus = float.Parse( inParams[ 0 ] );
        mElement = MonsterManager.GetElementTypeFromString( inParams[ 1 ] );
    }

    public Element mElement;
    public float mAttackBonus;
}

public class PSElementCounter : PassiveSkill
{
    public PSElementCounter()
    {
        mSkillType = PassiveSkillType.ElementCounter;
    }

    public override void InitializeParams( List<string> inParams )
    {
        mDamageCounterModifier = float.Parse( inParams[ 0 ] );
        mElement = MonsterManager.GetElementTypeFromString( inParams[ 1 ] );
    }

    public float mDamageCounterModifier;
    public Element mElement;
}

public class PSElementalHealthBonus : PassiveSkill
{
    public PSElementalHealthBonus()
    {
        mSkillType = PassiveSkillType.ElementalHealthBonus;
    }

    public override void InitializeParams( List<string> inParams )
    {
        mHealthBonus = float.Parse( inParams[ 0 ] );
        mElement = MonsterManager.GetElementTypeFromString( inParams[ 1 ] );
    }

    public float mHealthBonus;
    public Element mElement;
}

public class PSElementalResistance : PassiveSkill
{
    public PSElementalResistance()
    {
        mSkillType = PassiveSkillType.ElementalResistance;
    }

    public override void InitializeParams( List<string> inParams )
    {
        mResistanceModifier = float.Parse( inParams[ 0 ] );
        mElement = MonsterManager.GetElementTypeFromString( inParams[ 1 ] );
    }

    public Element mElement;
    public float mResistanceModifier;
}

public class PSEnemyAttackDebuff : PassiveSkill
{
    public PSEnemyAttackDebuff()
    {
        mSkillType = PassiveSkillType.EnemyAttackDebuff;
    }

    public override void InitializeParams( List<string> inParams )
    {
        modifier = float.Parse( inParams[ 0 ] );
    }

    public float modifier;
}

public class PSEnemyElementAttackDebuff : PassiveSkill
{
    public PSEnemyElementAttackDebuff()
    {
        mSkillType = PassiveSkillType.EnemyElementAttackDebuff;
    }

    /// <summary>
    /// The element is at index 0 and the modifier at index 1, as in the other Behind classes.
    /// </summary>
    public override void InitializeParams( List<string> inParams )
    {
        element = MonsterManager.GetElementTypeFromString( inParams[ 0 ] );
        modifier = float.Parse( inParams[ 1 ] );
    }

    public Element element;
    public float modifier;
}

public class PSEvasionBonus : PassiveSkill
{
    public PSEvasionBonus()
    {
        mSkillType = PassiveSkillType.EvasionBonus;
    }

    public override void InitializeParams( List<string> inParams )
    {
        mEvasionBonus = float.Parse( inParams[ 0 ] );
    }

    public float mEvasionBonus;
}

public class PSExperienceBonus : PassiveSkill
{
    public PSExperienceBonus()
    {
        mSkillType = PassiveSkillType.ExperienceBonus;
    }

    public override void InitializeParams( List<string> inParams )
    {
        mExperienceModifier = float.Parse( inParams[ 0 ] );
    }

    public float mExperienceModifier;
}

public class PSFogCreator : PassiveSkill
{
    public PSFogCreator()
    {
        mSkillType = PassiveSkillType.FogCreator;
    }

    /// <summary>
    /// Parsed as an int, so a value such as "2.5" throws FormatException rather than being rounded.
    /// </summary>
    public override void InitializeParams( List<string> inParams )
    {
        numberOfFogs = int.Parse( inParams[ 0 ] );
    }

    public int numberOfFogs;
}

public class PSFogRecovery : PassiveSkill
{
    public PSFogRecovery()
    {
        mSkillType = PassiveSkillType.FogRecovery;
    }

    /// <summary>
    /// Integer parse like PSFogCreator: the recovery value must be a whole number.
    /// </summary>
    public override void InitializeParams( List<string> inParams )
    {
        mRecoveryValue = int.Parse( inParams[ 0 ] );
    }

    public int mRecoveryValue;
}

public class PSFuseBonus : PassiveSkill
{
    public PSFuseBonus()
    {
        mSkillType = PassiveSkillType.FuseBonus;
    }

    public override void InitializeParams( List<string> inParams )
    {
        mFuseBonus = float.Parse( inParams[ 0 ] );
    }

    public float mFuseBonus;
}

public class PSGoldBonus : PassiveSkill
{
    public PSGoldBonus()
    {
        mSkillType = PassiveSkillType.GoldBonus;
    }

    public override void InitializeParams( List<string> inParams )
    {
        mGoldBonus = float.Parse( inParams[ 0 ] );
    }

    public float mGoldBonus;
}

public class PSGuts : PassiveSkill
{
    public PSGuts()
    {
        mSkillType = PassiveSkillType.Guts;
    }

    /// <summary>
    /// Threshold at index 0 and trigger percentage at index 1, the same order as PSBerserk.
    /// </summary>
    public override void InitializeParams( List<string> inParams )
    {
        mHealthThreshold = float.Parse( inParams[ 0 ] );
        mTriggerPercentage = float.Parse( inParams[ 1 ] );
    }

    public float mHealthThreshold;
    public float mTriggerPercentage;
}

public class PSHealthBonus : PassiveSkill
{
    public PSHealthBonus()
    {
        mSkillType = PassiveSkillType.HealthBonus;
    }

    public override void InitializeParams( List<string> inParams )
    {
        mHealthBonus = float.Parse( inParams[ 0 ] );
    }

    public float mHealthBonus;
}

public class PSInitialBoostBonus : PassiveSkill
{
    public PSInitialBoostBonus()
    {
        mSkillType = PassiveSkillType.InitialBoostBonus;
    }

    /// <summary>
    /// Integer parse: the boost bonus must be a whole number, or FormatException is thrown.
    /// </summary>
    public override void InitializeParams( List<string> inParams )
    {
        mInitialBoostBonus = int.Parse( inParams[ 0 ] );
    }

    public int mInitialBoostBonus;
}
