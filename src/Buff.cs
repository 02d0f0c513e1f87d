/*
 * Models one timed status effect on a battle unit: its stat changes, flags, element and area
 * settings, and the number of turns left. Effects are saved and restored through BuffSerialize,
 * with every float turned into an invariant-culture string and elements and AOE types turned into
 * names. When a new effect is registered, CheckDoubleRegistration compares it with the active list
 * and may take over an older entry of the same type. The effect type and the stat values then
 * decide the icon name, the signed amount text, whether it counts as harmful, and whether a
 * disabling effect wears off this turn.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.Globalization;

public class Buff
{
    /// <summary>
    /// Sets most stats to a neutral state: flat zero, flags off, elements None and area Normal.
    /// buffType stays empty from its field initializer, so the caller must set the type and the
    /// real values after construction.
    /// </summary>
    public Buff( string inSkillID )
    {
        mSkillID = inSkillID;

        mRemainingTurnDuration = 0;
        mbStageOnly = false;
        mbAttackUse = false;
        mAttack = 0.0f;
        mDefense = 0.0f;
        mOtherDefense = 0.0f;
        mCriticalChance = 0.0f;
        mCriticalDamage = 0.0f;
        mHitChance = 0.0f;
        mbSleepAttackBonus = false;
        mbSleep = false;
        mHealthAdd = 0.0f;
        mbPercentage = false;
        mItemID = string.Empty;
        mbInvisible = false;
        mbIsKey = false;
        mElementAttackBonusAmount = 0.0f;
        mOtherAttackBonusAmount = 0.0f;
        mAOEType = AOEType.Normal;
        mbMute = false;
        mEvasion = 0.0f;
        mbDoubleAttack = false;
        mIsHideStateIconLabel = false;
        mIsIndefinitePeriod = false;
        mIsHideStateIcon = false;
        mMonsterId = string.Empty;
        mKillupAttackBonus = 0.0f;
        mElementDamageAbsorption = Element.None;
        mElementDamageAbsorptionAmount = 0.0f;
        mSwitchAttackElement = Element.None;
        disablementBuffType = string.Empty;
        disablementBuffElement = Element.None;
        disablementBuffParam1 = 0.0f;
        disablementBuffParam2 = 0.0f;
        deltaHealInitialDamage = 0;
        deltaHealDeltaDamage = 0;
        confuseBoost = 0.0f;
        confuseSanity = 0.0f;
        recoverType = 0;
        recoverTurnCount = 0;
        recoverMinTurn = 0.0f;
        recoverMaxTurn = 0.0f;
    }

    /// <summary>
    /// Floats arrive as strings written by Serialize in the invariant culture, and are read back in
    /// it whatever the device's language. A null value throws ArgumentNullException and a
    /// non-numeric one throws FormatException.
    /// </summary>
    public Buff( BuffSerialize inBuffSerialize )
    {
        mSkillID = inBuffSerialize.mSkillID;
        buffType = inBuffSerialize.buffType;
        mItemID = inBuffSerialize.mItemID;

        mRemainingTurnDuration = inBuffSerialize.mRemainingTurnDuration;
        mbStageOnly = inBuffSerialize.mbStageOnly;
        mbAttackUse = inBuffSerialize.mbAttackUse;

        mAttack = float.Parse( inBuffSerialize.mAttack, CultureInfo.InvariantCulture );
        mDefense = float.Parse( inBuffSerialize.mDefense, CultureInfo.InvariantCulture );
        mOtherDefense = float.Parse( inBuffSerialize.mOtherDefense, CultureInfo.InvariantCulture );
        mCriticalChance = float.Parse( inBuffSerialize.mCriticalChance, CultureInfo.InvariantCulture );
        mCriticalDamage = float.Parse( inBuffSerialize.mCriticalDamage, CultureInfo.InvariantCulture );
        mHitChance = float.Parse( inBuffSerialize.mHitChance, CultureInfo.InvariantCulture );
        mbSleepAttackBonus = inBuffSerialize.mbSleepAttackBonus;
        mbSleep = inBuffSerialize.mbSleep;
        mHealthAdd = float.Parse( inBuffSerialize.mHealthAdd, CultureInfo.InvariantCulture );
        mbPercentage = inBuffSerialize.mbPercentage;
        mItemID = inBuffSerialize.mItemID;
        mEffectPrefabName = inBuffSerialize.mEffectPrefabName;
        mbIsPassiveBonus = inBuffSerialize.mbIsPassiveBonus;
        mbInvisible = inBuffSerialize.mbInvisible;
        mIsHideStateIconLabel = inBuffSerialize.mIsHideStateIconLabel;
        mbIsKey = inBuffSerialize.mbIsKey;
        mElementAttackBonusAmount = float.Parse( inBuffSerialize.mElementAttackBonusAmount, CultureInfo.InvariantCulture );
        mOtherAttackBonusAmount = float.Parse( inBuffSerialize.mOtherAttackBonusAmount, CultureInfo.InvariantCulture );
        // The lookup calls Equals on the string, so a null mAOEType throws NullReferenceException,
        // and any unknown name becomes AOEType.Normal.
        mAOEType = Buff.GetAOETypeForString( inBuffSerialize.mAOEType );

        // Element names are converted back by MonsterManager and must match what
        // GetStringFromElementType wrote in Serialize.
        mElementResistBonus = MonsterManager.GetElementTypeFromString( inBuffSerialize.mElementResistBonus );
        mElementAttackBonus = MonsterManager.GetElementTypeFromString( inBuffSerialize.mElementAttackBonus );

        mbMute = inBuffSerialize.mbMute;
        mEvasion = float.Parse( inBuffSerialize.mEvasion, CultureInfo.InvariantCulture );
        mbDoubleAttack = inBuffSerialize.mbDoubleAttack;

        mIsIndefinitePeriod = inBuffSerialize.mIsIndefinitePeriod;
        mIsHideStateIcon = inBuffSerialize.mIsHideStateIcon;
        mMonsterId = inBuffSerialize.mMonsterId;

        mKillupAttackBonus = float.Parse( inBuffSerialize.mKillupAttackBonus, CultureInfo.InvariantCulture );
        mElementDamageAbsorption = MonsterManager.GetElementTypeFromString( inBuffSerialize.mElementDamageAbsorption );
        mElementDamageAbsorptionAmount = float.Parse( inBuffSerialize.mElementDamageAbsorptionAmount, CultureInfo.InvariantCulture );
        mSwitchAttackElement = MonsterManager.GetElementTypeFromString( inBuffSerialize.mSwitchAttackElement );

        disablementBuffType = inBuffSerialize.disablementBuffType;
        disablementBuffElement = MonsterManager.GetElementTypeFromString( inBuffSerialize.disablementBuffElement );
        disablementBuffParam1 = float.Parse( inBuffSerialize.disablementBuffParam1, CultureInfo.InvariantCulture );
        disablementBuffParam2 = float.Parse( inBuffSerialize.disablementBuffParam2, CultureInfo.InvariantCulture );

        deltaHealInitialDamage = inBuffSerialize.deltaHealInitialDamage;
        deltaHealDeltaDamage = inBuffSerialize.deltaHealDeltaDamage;

        confuseBoost = float.Parse( inBuffSerialize.confuseBoost, CultureInfo.InvariantCulture );
        confuseSanity = float.Parse( inBuffSerialize.confuseSanity, CultureInfo.InvariantCulture );

        recoverType = inBuffSerialize.recoverType;
        recoverTurnCount = inBuffSerialize.recoverTurnCount;
        recoverMinTurn = float.Parse( inBuffSerialize.recoverMinTurn, CultureInfo.InvariantCulture );
        recoverMaxTurn = float.Parse( inBuffSerialize.recoverMaxTurn, CultureInfo.InvariantCulture );
    }

    /// <summary>
    /// Normal and any value without its own case both map to "Normal". A new AOEType needs a case
    /// here and in GetAOETypeForString, or it will be saved and loaded back as Normal.
    /// </summary>
    public static string GetStringforAOEType(AOEType inAOEType)
	{
		switch (inAOEType)
		{
		case AOEType.Area:
			return "Area";
		case AOEType.All:
			return "All";
        case AOEType.Line:
            return "Line";
        default:
            return "Normal";
		}
	}

    /// <summary>
    /// Matching is exact and case-sensitive, so "area" becomes Normal.
    /// </summary>
    public static AOEType GetAOETypeForString(string inAOEType)
	{
		if(inAOEType.Equals("Area"))
		{
			return AOEType.Area;
		}
		else if(inAOEType.Equals("All"))
		{
			return AOEType.All;
		}
        else if (inAOEType.Equals("Line"))
        {
            return AOEType.Line;
        }
        else
		{
			return AOEType.Normal;
		}
	}

    /// <summary>
    /// These stats are auto-properties, not fields, because AmountString finds them with
    /// Type.GetProperty using the names from PropertyName. If one became a field, that lookup would
    /// return null and the amount text would be empty.
    /// </summary>
    public float mAttack { get; set; }
    public float mDefense { get; set; }
    public float mOtherDefense { get; set; }
    public float mCriticalChance { get; set; }
    public float mCriticalDamage { get; set; }
    public float mHitChance { get; set; }
    public bool mbSleepAttackBonus { get; set; }
    public bool mbSleep { get; set; }
    public float mHealthAdd { get; set; }
    public bool mbInvisible { get; set; }
    public Element mElementResistBonus { get; set; }
    public Element mOtherResistBonus { get; set; }
    public Element mElementAttackBonus { get; set; }
    public float mElementAttackBonusAmount { get; set; }
    public float mOtherAttackBonusAmount { get; set; }
    public bool mbMute { get; set; }
    public float mEvasion { get; set; }
    public bool mbDoubleAttack { get; set; }
    public float mElementDamageAbsorptionAmount { get; set; }

    /// <summary>
    /// Every float is written with ToString in the invariant culture and read back by the
    /// BuffSerialize constructor with float.Parse, so the two must stay paired field by field.
    /// </summary>
    public BuffSerialize Serialize()
    {
        // In BuffSerialize the float stats are strings, booleans and ints are copied directly, and
        // elements and AOE types are stored by name.
        BuffSerialize result = new BuffSerialize();

        result.mSkillID = mSkillID;
        result.buffType = buffType;
        result.mItemID = mItemID;
        result.mRemainingTurnDuration = mRemainingTurnDuration;

        result.mAttack = mAttack.ToString(CultureInfo.InvariantCulture);
        result.mDefense = mDefense.ToString(CultureInfo.InvariantCulture);
        result.mOtherDefense = mOtherDefense.ToString(CultureInfo.InvariantCulture);
        result.mCriticalChance = mCriticalChance.ToString(CultureInfo.InvariantCulture);
        result.mCriticalDamage = mCriticalDamage.ToString(CultureInfo.InvariantCulture);
        result.mHitChance = mHitChance.ToString(CultureInfo.InvariantCulture);
        result.mbSleepAttackBonus = mbSleepAttackBonus;
        result.mbSleep = mbSleep;
        result.mHealthAdd = mHealthAdd.ToString(CultureInfo.InvariantCulture);
        result.mbPercentage = mbPercentage;
        result.mbStageOnly = mbStageOnly;
        result.mbAttackUse = mbAttackUse;
        result.mbInvisible = mbInvisible;
        result.mIsHideStateIconLabel = mIsHideStateIconLabel;

        // Paired with MonsterManager.GetElementTypeFromString in the BuffSerialize constructor.
        result.mElementResistBonus = MonsterManager.GetStringFromElementType( mElementResistBonus );

        // Stored as the name from GetStringforAOEType, so only Area, All, Line and Normal survive
        // a round trip.
        result.mAOEType = Buff.GetStringforAOEType( mAOEType );
        result.mEffectPrefabName = mEffectPrefabName;
        result.mbIsPassiveBonus = mbIsPassiveBonus;
        result.mbIsKey = mbIsKey;        
            
        result.mElementAttackBonusAmount = mElementAttackBonusAmount.ToString(CultureInfo.InvariantCulture);
        result.mOtherAttackBonusAmount = mOtherAttackBonusAmount.ToString(CultureInfo.InvariantCulture);
        result.mElementAttackBonus = MonsterManager.GetStringFromElementType( mElementAttackBonus );
        result.mbMute = mbMute;
        result.mEvasion = mEvasion.ToString(CultureInfo.InvariantCulture);
        result.mbDoubleAttack = mbDoubleAttack;
        
        result.mIsIndefinitePeriod = mIsIndefinitePeriod;
        result.mIsHideStateIcon = mIsHideStateIcon;
        result.mMonsterId = mMonsterId;
        result.mKillupAttackBonus = mKillupAttackBonus.ToString(CultureInfo.InvariantCulture);
        result.mElementDamageAbsorption = MonsterManager.GetStringFromElementType( mElementDamageAbsorption );
        result.mElementDamageAbsorptionAmount = mElementDamageAbsorptionAmount.ToString(CultureInfo.InvariantCulture);
        result.mSwitchAttackElement = MonsterManager.GetStringFromElementType( mSwitchAttackElement );

        result.disablementBuffType = disablementBuffType;
        result.disablementBuffElement = MonsterManager.GetStringFromElementType( disablementBuffElement );
        result.disablementBuffParam1 = disablementBuffParam1.ToString(CultureInfo.InvariantCulture);
        result.disablementBuffParam2 = disablementBuffParam2.ToString(CultureInfo.InvariantCulture);

        result.deltaHealInitialDamage = deltaHealInitialDamage;
        result.deltaHealDeltaDamage = deltaHealDeltaDamage;

        result.confuseBoost = confuseBoost.ToString(CultureInfo.InvariantCulture);
        result.confuseSanity = confuseSanity.ToString(CultureInfo.InvariantCulture);

        result.recoverType = recoverType;
        result.recoverTurnCount = recoverTurnCount;
        result.recoverMinTurn = recoverMinTurn.ToString(CultureInfo.InvariantCulture);
        result.recoverMaxTurn = recoverMaxTurn.ToString(CultureInfo.InvariantCulture);

        return result;
    }

    /// <summary>
    /// A memberwise copy: each field's value is copied as it stands, so changing a number or a turn
    /// count on the clone leaves the original unchanged.
    /// </summary>
    public Buff Clone()
    {
        return (Buff)this.MemberwiseClone();
    }

    /// <summary>
    /// Turns left before the effect ends. CheckDoubleRegistration adds an existing entry's turns to
    /// this count when the two merge.
    /// </summary>
    public int mRemainingTurnDuration;

    /// <summary>
    /// When set, stats are read as multipliers where 1.0 is neutral, so 1.25 means +25% and 0.8
    /// means -20%. When clear, they are flat amounts where 0 is neutral. AmountString and
    /// IsBadEffect both depend on this switch.
    /// </summary>
    public bool mbPercentage;
    public bool mbStageOnly;
    public bool mbAttackUse;

    public AOEType mAOEType;
    public bool mbIsPassiveBonus;
    public bool mbIsKey;

    /// <summary>
    /// Chance of recovery grows in a straight line from recoverMinTurn to recoverMaxTurn. For
    /// example, with min 1, max 5 and count 3, ratio = (3 - 1) / (5 - 1) = 0.5, so recovery happens
    /// about half the time.
    /// </summary>
    public bool IsRecover()
    {
        // At or below the minimum turn there is no roll and the effect always stays.
        if ( recoverTurnCount <= recoverMinTurn ) return false;
        // Once recoverTurnCount reaches recoverMaxTurn the ratio is at least 1, and every roll
        // succeeds.
        float ratio = ( recoverTurnCount - recoverMinTurn ) / ( recoverMaxTurn - recoverMinTurn );
        // Unity's float Range returns a value from 0 to 1 inclusive, so a ratio of exactly 1
        // always recovers.
        float roll = UnityEngine.Random.Range( 0, 1f );
        bool isRecover = ( roll <= ratio );
        return isRecover;
    }

    /// <summary>
    /// Called on an incoming buff with the active list. It looks at entries in order, and for the
    /// first entry of the same type that it takes over, it removes that entry from the list. Any
    /// turns carried over go onto this buff, not onto the old one, so the caller must add this buff
    /// afterwards.
    /// </summary>
    public void CheckDoubleRegistration( List<Buff> buffList )
    {
        for ( int i = 0; i < buffList.Count; ++i ) {
            Buff exist = buffList[i];
            if ( exist.buffType == buffType ) {
                switch ( buffType ) {
                case "GBBuffDeltaHeal":
                case "GBBuffConfuse":
                case "GBBuffDefenseBonus":
                case "GBDisablementBuff":
                    // Stackable types add durations: an existing 2 turns plus an incoming 3 leaves
                    // this buff at 5, and the old entry is removed.
                    mRemainingTurnDuration += exist.mRemainingTurnDuration;
                    // A suspended buff gets one extra turn. The flag is then cleared so the bonus
                    // is applied only once.
                    if ( isSuspended ) {
                        ++mRemainingTurnDuration;
                        isSuspended = false;
                    }
                    break;
                case "GBBuffInactive":
                    // For disabling effects with the same recoverType, the new buff replaces the
                    // old one without adding its turns. With a different recoverType the old entry
                    // stays.
                    if ( exist.recoverType != recoverType ) exist = null;
                    break;
                case "GBSwitchAttackElement":
                    // The existing element-switch entry is removed whether or not its element
                    // matches. Its remaining turns carry over only when it does.
                    if ( exist.mSwitchAttackElement == mSwitchAttackElement ) {
                        mRemainingTurnDuration += exist.mRemainingTurnDuration;
                    }
                    break;
                default:
                    // Other types keep the existing entry, so several buffs of the same type can
                    // be active together.
                    exist = null;
                    break;
                }

                // The break stops at the first entry removed. Because of it, removing from the
                // list inside the for loop never skips an index.
                if ( exist != null ) {
                    buffList.Remove( exist );
                    break;
                }
            }
        }
    }

    /// <summary>
    /// The checks run in order, so mbSleepAttackBonus or mbSleep win over every type tested after
    /// them. A GBBuffHeal with mbSleep set shows the turn-delay icon. Cases with no match fall
    /// through to an empty name.
    /// </summary>
    public string SpriteName()
    {
        if ( buffType == "GBBuffAttack" ) {
            if ( mAttack >= 1.0f ) return "Buff_Attack_Up";
            else return "Buff_Attack_Down";
        }
        else if ( buffType == "GBBuffDefense" ) {
            if ( mDefense > 0.0f ) return "Buff_Defence_Up";
            else return "Buff_Defence_Down";
        }
        else if ( buffType == "GBBuffCritical" ) {
            if ( mCriticalChance > 0.0f ) return "Buff_Critical_Up";
            else return "Buff_Critical_Down";
        }
        else if ( buffType == "GBBuffAccuracy" ) {
            if ( mHitChance > 0.0f ) return "Buff_Hit_Down";
            else return "Buff_Hit_Down";
        }
        else if ( mbSleepAttackBonus ) {
            return "Buff_Sleep";
        }
        else if ( mbSleep ) {
            return "Buff_Turn_Delay";
        }
        else if ( buffType == "GBBuffHeal" ) {
            if ( mHealthAdd > 0.0f ) return "Buff_HP_Heal";
            else return "Buff_Poison";
        }
        else if ( buffType == "GBBuffInvisible" ) {
            return "Buff_Invisible";
        }
        else if ( buffType == "GBBuffElementAttack" || buffType == "GBDeckATKBuff" ) {
            // This is a side effect of asking for the icon: outside PvP, each call on a deck
            // attack buff starts the deck effect on the player's sprite for this element.
            if ( buffType == "GBDeckATKBuff" && Labyrinth.GetInstance().IsPvp() == false ) {
                Player.GetInstance().PlayerCollider.GetComponent<PlayerSprite>().
                    ActivateDeckEffect( mElementAttackBonus );
            }
            // At or above 1.0 the bonus counts as a raise. The five known elements get their own
            // icons whatever the amount, so the generic up or down icon appears only for other
            // elements.
            if ( mElementAttackBonusAmount >= 1.0f ) {
                if ( mElementAttackBonus == Element.Fire ) return "Buff_Attack_Up_Fire";
                else if ( mElementAttackBonus == Element.Water ) return "Buff_Attack_Up_Water";
                else if ( mElementAttackBonus == Element.Green ) return "Buff_Attack_Up_Green";
                else if ( mElementAttackBonus == Element.Light ) return "Buff_Attack_Up_Light";
                else if ( mElementAttackBonus == Element.Dark ) return "Buff_Attack_Up_Dark";
                return "Buff_Attack_Up";
            }
            if ( mElementAttackBonus == Element.Fire ) return "Buff_Attack_Up_Fire";
            else if ( mElementAttackBonus == Element.Water ) return "Buff_Attack_Up_Water";
            else if ( mElementAttackBonus == Element.Green ) return "Buff_Attack_Up_Green";
            else if ( mElementAttackBonus == Element.Light ) return "Buff_Attack_Up_Light";
            else if ( mElementAttackBonus == Element.Dark ) return "Buff_Attack_Up_Dark";
            return "Buff_Attack_Down";
        }
        else if ( buffType == "GBSwitchAttackElement" ) {
            if ( mSwitchAttackElement == Element.Fire ) return "Buff_Attack_Fire";
            else if ( mSwitchAttackElement == Element.Water ) return "Buff_Attack_Water";
            else if ( mSwitchAttackElement == Element.Green ) return "Buff_Attack_Green";
            else if ( mSwitchAttackElement == Element.Light ) return "Buff_Attack_Light";
            else if ( mSwitchAttackElement == Element.Dark ) return "Buff_Attack_Dark";
        }
        else if ( buffType == "GBBuffElementResistance" ) {
            if ( mElementResistBonus == Element.Fire ) return "Buff_Defence_Up_Fire";
            else if ( mElementResistBonus == Element.Water ) return "Buff_Defence_Up_Water";
            else if ( mElementResistBonus == Element.Green ) return "Buff_Defence_Up_Green";
            else if ( mElementResistBonus == Element.Light ) return "Buff_Defence_Up_Light";
            else if ( mElementResistBonus == Element.Dark ) return "Buff_Defence_Up_Dark";
            else return "Buff_Defence_Up";
        }
        else if ( buffType == "GBBuffMute" ) { return "Buff_Skill_Seal"; }
        else if ( buffType == "GBBuffEvasion" ) { if ( mEvasion >= 1.0f ) return "Buff_Dodge_Up"; else return "Buff_Dodge_Up"; }
        else if ( buffType == "GBBuffDoubleAttack" ) { return "Buff_Attack_Double"; }
        else if ( buffType == "KillupAttackBonus" ) { return string.Empty; }
        else if ( buffType == "GBElementDamageAbsorption" ) { return string.Empty; }
        else if ( buffType == "GBBuffDeltaHeal" ) {
            // A non-negative initial amount has no icon. Below zero the buff shows as a burn.
            return (deltaHealInitialDamage >= 0) ? string.Empty : "Buff_Burn";
        }
        else if ( buffType == "GBBuffInactive" ) {
            // recoverType 1 and 2 choose the icon. Any other value gives no icon.
            if ( recoverType == 1 ) { return "Buff_Palsy"; }
            else if ( recoverType == 2 ) { return "Buff_Sleep"; }
        }
        else if ( buffType == "GBBuffConfuse" ) {
            // A confuse with sanity of 1.0 or more shows the anger icon instead of the confuse
            // icon.
            return (confuseSanity >= 1.0f) ? "Buff_Anger" : "Buff_Confuse";
        }
        else if ( buffType == "GBBuffDisableSkillCharge" ) { return "Buff_Spell"; }
        else if ( buffType == "GBBuffDisableRemoveCard" ) { return "Buff_Endure"; }
        else if ( buffType == "GBDisablementBuff" ) {
            // The icon names the effect that this buff blocks, taken from disablementBuffType. For
            // poison and burn only a negative param1 has an icon, and for disabling and confuse
            // effects param1 picks the variant.
            if ( disablementBuffType == "GBBuffHeal" ) {
                if ( disablementBuffParam1 < 0 ) return "Buff_Invalid_Poison";
            }
            else if ( disablementBuffType == "GBBuffDeltaHeal" ) {
                if ( disablementBuffParam1 < 0 ) return "Buff_Burn_Seal";
            }
            else if ( disablementBuffType == "GBBuffMute" ) { return "Buff_Invalid_Skill_Seal"; }
            else if ( disablementBuffType == "GBBuffDisableSkillCharge" ) { return "Buff_Spell_Seal"; }
            else if ( disablementBuffType == "GBBuffInactive" ) {
                if ( disablementBuffParam1 == 1 ) { return "Buff_Palsy_Seal"; }
                else if ( disablementBuffParam1 == 2 ) { return "Buff_Sleep_Seal"; }
            }
            else if ( disablementBuffType == "GBBuffConfuse" ) {
                if ( disablementBuffParam1 >= 1.0f ) {
                    return "Buff_Anger_Seal";
                }
                return "Buff_Confuse_Seal";
            }
        }
        else if ( buffType == "GBBuffDefenseBonus" ) {
            return (mDefense > 0.0f) ? "Buff_Defence_Up" : "Buff_Defence_Down";
        }

        // Also reached when a type's inner checks match nothing, such as a switch buff whose
        // element is None.
        return string.Empty;
    }

    /// <summary>
    /// Returns the name of the stat property that holds this buff's amount, for AmountString to
    /// read. The mbSleepAttackBonus and mbSleep checks come in the same place as in SpriteName.
    /// </summary>
    public string PropertyName()
    {
        if ( buffType == "GBBuffAttack" ) {
            return "mAttack";
        }
        else if ( buffType == "GBBuffDefense" ) {
            return "mDefense";
        }
        else if ( buffType == "GBBuffCritical" ) {
            return "mCriticalChance";
        }
        else if ( buffType == "GBBuffAccuracy" ) {
            return "mHitChance";
        }
        else if ( mbSleepAttackBonus ) {
            return "mbSleepAttackBonus";
        }
        else if ( mbSleep ) {
            return "mbSleep";
        }
        else if ( buffType == "GBBuffHeal" ) {
            return "mHealthAdd";
        }
        else if ( buffType == "GBBuffInvisible" ) {
            return "mbInvisible";
        }
        else if ( buffType == "GBBuffElementAttack" ) {
            return "mElementAttackBonusAmount";
        }
        else if ( buffType == "GBBuffElementResistance" ) {
            return "mElementResistBonus";
        }
        else if ( buffType == "GBBuffMute" ) { return "mbMute"; }
        else if ( buffType == "GBBuffEvasion" ) { return "mEvasion"; }
        else if ( buffType == "GBBuffDoubleAttack" ) { return "mbDoubleAttack"; }
        else if ( buffType == "KillupAttackBonus" ) { return "mKillupAttackBonus"; }
        else if ( buffType == "GBElementDamageAbsorption" ) { return "mElementDamageAbsorption"; }

        return string.Empty;
    }

    /// <summary>
    /// Builds the signed number shown next to the icon, and only for stat-changing types. Other
    /// types return an empty string.
    /// </summary>
    public string AmountString()
    {
        if ( buffType == "GBBuffAttack" ||
            buffType == "GBBuffDefense" ||
            buffType == "GBBuffCritical" ||
            buffType == "GBBuffAccuracy" ||
            buffType == "GBBuffElementAttack" ||
            buffType == "GBDeckATKBuff" ) {
            string propertyName = PropertyName();
            if ( string.IsNullOrEmpty( propertyName ) ) return string.Empty;
            // GetProperty finds public properties only, which is why the stats it reads are
            // declared with get and set.
            PropertyInfo info = typeof( Buff ).GetProperty( propertyName );
            if ( null != info ) {
                if ( info.PropertyType == typeof( int ) || 
                    info.PropertyType == typeof( float ) ||
                    info.PropertyType == typeof( double ) ) {
                    float tempF = (float)info.GetValue( this, null );
                    // The "0" pattern rounds to a whole number, so 20.4 shows as 20.
                    string format = "{0:0}";
                    if ( mbPercentage ) {
                        format = "{0:0}%";
                        if ( buffType != "GBBuffCritical" ) {
                            // Multipliers become a change relative to 100%. For example, 1.2
                            // becomes 1.2 * 100 - 100 = 20, which shows "+20%", and 0.8 shows
                            // "-20%". Critical chance is shown as stored, so 15 shows "+15%".
                            tempF = tempF * 100.0f - 100.0f;
                        }
                    }
                    // Only positive values get a plus sign. Negatives carry their own minus from
                    // the format, and zero shows as "0".
                    string sign = ( tempF > 0.0f ) ? "+" : string.Empty;
                    return sign + string.Format( format, tempF );
                }
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// True when any stat is set against the holder: flat values below 0, multipliers below 1.0,
    /// healing below 0, a burn, mute, confuse or a disabling effect.
    /// </summary>
    public bool IsBadEffect()
    {
        // && binds tighter than ||, so each "value && mode" pair is tested as a unit. For example,
        // mAttack 0.9 with mbPercentage set counts as harmful.
        if ( mAttack < 0.0f && !mbPercentage || mAttack < 1.0f && mbPercentage
            || mDefense < 0.0f && !mbPercentage || mDefense < 1.0f && mbPercentage
            || mCriticalChance < 0.0f && !mbPercentage || mCriticalChance < 1.0f && mbPercentage
            || mCriticalDamage < 0.0f && !mbPercentage || mCriticalDamage < 1.0f && mbPercentage
            || mHitChance < 0.0f && !mbPercentage || mHitChance < 1.0f && mbPercentage
            || mHealthAdd < 0.0f
            || mElementAttackBonusAmount < 0.0f && !mbPercentage || mElementAttackBonusAmount < 1.0f && mbPercentage
            || mbMute
            || mEvasion < 0.0f && !mbPercentage || mEvasion < 1.0f && mbPercentage
            || deltaHealInitialDamage < 0.0f
            || buffType == "GBBuffConfuse"
            || buffType == "GBBuffInactive" ) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// buffType chooses the branch in SpriteName, PropertyName, AmountString and
    /// CheckDoubleRegistration, and is compared as an exact, case-sensitive string.
    /// </summary>
    public string mSkillID = string.Empty;
    public string buffType = string.Empty;
    public string mItemID = string.Empty;
    public bool mIsHideStateIconLabel;
    public bool mIsIndefinitePeriod;
    public bool mIsHideStateIcon;

    public string mMonsterId;
    public float mKillupAttackBonus;
    public Element mElementDamageAbsorption;
    public Element mSwitchAttackElement;

    public string mEffectPrefabName = string.Empty;

    public string disablementBuffType = string.Empty;
    public Element disablementBuffElement;
    public float disablementBuffParam1;
    public float disablementBuffParam2;

    public int deltaHealInitialDamage;
    public int deltaHealDeltaDamage;

    public float confuseBoost;
    public float confuseSanity;

#region recover related

    /// <summary>
    /// IsRecover compares recoverTurnCount against the min and max turns, and recoverType 1 or 2
    /// picks the icon. Disabling buffs merge only when their recoverType matches.
    /// </summary>
    public int recoverType;
    public int recoverTurnCount;
    public float recoverMinTurn;
    public float recoverMaxTurn;

#endregion
    /// <summary>
    /// Read and cleared by CheckDoubleRegistration, which adds one turn when a suspended buff takes
    /// over an older one.
    /// </summary>
    public bool isSuspended;

#region Battle Text
    static Dictionary<string, int> bvh;
#endregion
}
