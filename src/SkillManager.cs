/*
 * Singleton that holds three tables keyed by skill id: active and enemy records stored as given,
 * and passive skills built into PassiveSkill subclasses. Each Populate method clears its table and
 * refills it from an array, so a later call replaces the earlier data. A passive record's
 * client_class goes through a static name-to-type table, CreatePassiveSkillByType creates the
 * matching subclass and has it parse the three parameters, and then id, name, description and icon
 * fields are copied onto it. A class name that is unknown or has no factory case gives null, and
 * that record is left out of the table.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkillManager
{
	/// <summary>
	/// Stays null until the first GetInstance call creates it.
	/// </summary>
	private static SkillManager			instance = null;
	
	/// <summary>
	/// Active skill records by id, filled by PopulateActiveSkills.
	/// </summary>
	private Dictionary<string, ActiveSkillJSONContainer>	mActiveSkillsTable = new Dictionary<string, ActiveSkillJSONContainer>();
	/// <summary>
	/// Built passive skills keyed by mID; records that produced no skill are absent.
	/// </summary>
	private Dictionary<string, PassiveSkill>	mPassiveSkillsTable = new Dictionary<string, PassiveSkill>();
	
	// ENEMY SKILLS
	private Dictionary<string, EnemySkillJSONContainer>	mEnemySkillsTable = new Dictionary<string, EnemySkillJSONContainer>();
	
	/// <summary>
	/// Maps client_class text to skill types. Both "ElementHealthBonus" and "ElementalHealthBonus"
	/// give ElementalHealthBonus, and names missing from this table become None.
	/// </summary>
	private static Dictionary<string, PassiveSkillType>	mPassiveSkillEnumTable = new Dictionary<string, PassiveSkillType>()
	{
		{"SingleCriticalBonus", 	PassiveSkillType.SingleCriticalBonus},
		{"AllCriticalBonus", 		PassiveSkillType.AllCriticalBonus},
		{"PartyAttackBonus", 		PassiveSkillType.PartyAttackBonus},
		{"Counter", 				PassiveSkillType.Counter},
		{"Berserk", 				PassiveSkillType.Berserk},
		{"ElementalResistance", 	PassiveSkillType.ElementalResistance},
		{"ElementAttackBonus", 		PassiveSkillType.ElementAttackBonus},
		{"DefenseBonus", 			PassiveSkillType.DefenseBonus},
		{"InitialBoostBonus",	 	PassiveSkillType.InitialBoostBonus},
		{"HealthBonus", 			PassiveSkillType.HealthBonus},
		{"EvasionBonus", 			PassiveSkillType.EvasionBonus},
		{"GoldBonus", 				PassiveSkillType.GoldBonus},
		{"ExperienceBonus", 		PassiveSkillType.ExperienceBonus},
		{"FuseBonus", 				PassiveSkillType.FuseBonus},
		{"FogRecovery", 			PassiveSkillType.FogRecovery},
		{"StageRecovery",			PassiveSkillType.StageRecovery},
		{"EnemyElementAttackDebuff",	PassiveSkillType.EnemyElementAttackDebuff},
		{"EnemyAttackDebuff",	PassiveSkillType.EnemyAttackDebuff},
		{"ElementHealthBonus",		PassiveSkillType.ElementalHealthBonus},
		{"ElementalHealthBonus",	PassiveSkillType.ElementalHealthBonus},
		{"ElementCounter", PassiveSkillType.ElementCounter},
		{"Guts", PassiveSkillType.Guts},
		{"SameElementAttackBonus", PassiveSkillType.SameElementAttackBonus},
		{"BehindElementCritBonus", PassiveSkillType.BehindElementCritBonus},
		{"BehindElementAttackBonus", PassiveSkillType.BehindElementAttackBonus},
		{"SkillCostBonus", PassiveSkillType.SkillCostBonus},
		{"MatchingElementAttackBonus", PassiveSkillType.MatchingElementAttackBonus},
		{"NumElementAttackBonus", PassiveSkillType.NumElementAttackBonus},
		{"FogCreator", PassiveSkillType.FogCreator},
		{"NumComboAttackBonus", PassiveSkillType.NumComboAttackBonus},
		{"NumComboFogAttackBonus", PassiveSkillType.NumComboFogAttackBonus},
		{"HeadElementalResistance", PassiveSkillType.HeadElementalResistance},
		{"HeadAttackBonus", PassiveSkillType.HeadAttackBonus},
		{"KillupAttackBonus", PassiveSkillType.KillupAttackBonus},
		{"HealthMoreAttackBonus", PassiveSkillType.HealthMoreAttackBonus},
		{"HealthLessAttackBonus", PassiveSkillType.HealthLessAttackBonus},
	};

	public	static SkillManager		GetInstance()
	{
		// Created on first use; the tables stay empty until the Populate methods run.
		if(instance == null)
			instance = new SkillManager();
		
		return instance;
	}

	/// <summary>
	/// スキル定義ファイルをアプリケーション内部のオブジェクトに反映する
	/// </summary>
	/// <param name="inContainers">In skill master.</param>
	public void	PopulateActiveSkills( ActiveSkillJSONContainer[] inContainers )
	{	
		// Clearing first makes each call a full replacement. A duplicate or null id makes
		// Dictionary.Add throw partway through, leaving only the records before it.
		mActiveSkillsTable.Clear();

		System.Array.ForEach(inContainers, (container) =>
		                             {
			UpdateActiveSkills(container);
			});
	}
	
	/// <summary>
	/// スキル定義ファイルをアプリケーション内部のオブジェクトに反映する
	/// </summary>
	/// <param name="inContainer">In skill master.</param>
	private void	UpdateActiveSkills( ActiveSkillJSONContainer inContainer )
	{
		//	IDとマスターの追加
		mActiveSkillsTable.Add( inContainer.id, inContainer );
	}
	
	/// <summary>
	/// IDからアクティブスキルを取得する
	/// </summary>
	public ActiveSkillJSONContainer GetActiveSkillForID(string masterID)
	{	
		// Null, empty or unknown ids return null instead of throwing.
		if(string.IsNullOrEmpty(masterID) || !mActiveSkillsTable.ContainsKey(masterID))
			return null;
		
		return mActiveSkillsTable[masterID];
	}

	public PassiveSkill GetPassiveSkillForID(string inID)
	{
		// Null, empty or unknown ids return null, matching the active lookup.
		if(!string.IsNullOrEmpty(inID) && mPassiveSkillsTable.ContainsKey(inID))
			return mPassiveSkillsTable[inID];
		
		return null;
	}

	public static PassiveSkillType GetPassiveSkillTypeFromString(string inSkillString)
	{
		// Keys are compared case-sensitively, so "Guts" gives PassiveSkillType.Guts while "guts"
		// gives None. A null name makes ContainsKey throw ArgumentNullException.
		if(mPassiveSkillEnumTable.ContainsKey(inSkillString))
			return mPassiveSkillEnumTable[inSkillString];
		
		return PassiveSkillType.None;
	}

	/// <summary>
	/// スキル定義ファイルをアプリケーション内部のオブジェクトに反映する
	/// </summary>
	/// <param name="inContainers">In skill master.</param>
	public void	PopulatePassiveSkills( PassiveSkillJSONContainer[] inContainers )
	{	
		// The table is emptied before any record is built. If a subclass's InitializeParams
		// throws, the exception leaves ConvertAll and this method, and the table stays empty.
		mPassiveSkillsTable.Clear();

		PassiveSkill[] skills = System.Array.ConvertAll(inContainers,
		                                                (container) => 
		                                                {
			return CreatePassiveSkill(container);
			});
		
		for (int i = 0; i < skills.Length; i++)
		{
			// Records whose class name produced no skill are skipped. Two skills with the same id
			// make Add throw.
			if (skills[i] != null)
				mPassiveSkillsTable.Add(skills[i].mID, skills[i]);
		}
	}
	
	public PassiveSkill CreatePassiveSkillByType(PassiveSkillType inPassiveSkillType, List<string> inParams)
	{
		PassiveSkill passiveSkill = null;
		
		// One subclass per supported type. None, and InitialBoostBonus (which is in the name table
		// but has no case here), fall to default and give null.
		switch(inPassiveSkillType)
		{
		case PassiveSkillType.AllCriticalBonus:
			passiveSkill = new PSAllCriticalBonus();  break;
		case PassiveSkillType.Berserk:
			passiveSkill = new PSBerserk();  break;
		case PassiveSkillType.Counter:
			passiveSkill = new PSCounter();  break;
		case PassiveSkillType.DefenseBonus:
			passiveSkill = new PSDefenseBonus();  break;
		case PassiveSkillType.ElementalResistance:
			passiveSkill = new PSElementalResistance();  break;
		case PassiveSkillType.ElementAttackBonus:
			passiveSkill = new PSElementAttackBonus();  break;
		case PassiveSkillType.EvasionBonus:
			passiveSkill = new PSEvasionBonus();  break;
		case PassiveSkillType.ExperienceBonus:
			passiveSkill = new PSExperienceBonus();  break;
		case PassiveSkillType.FogRecovery:
			passiveSkill = new PSFogRecovery();  break;
		case PassiveSkillType.FuseBonus:
			passiveSkill = new PSFuseBonus();  break;
		case PassiveSkillType.GoldBonus:
			passiveSkill = new PSGoldBonus();  break;
		case PassiveSkillType.HealthBonus:
			passiveSkill = new PSHealthBonus();  break;
		case PassiveSkillType.PartyAttackBonus:
			passiveSkill = new PSPartyAttackBonus();  break;
		case PassiveSkillType.SingleCriticalBonus:
			passiveSkill = new PSSingleCriticalBonus();  break;
		case PassiveSkillType.StageRecovery:
			passiveSkill = new PSStageRecovery();  break;
		case PassiveSkillType.ElementalHealthBonus:
			passiveSkill = new PSElementalHealthBonus();  break;
		case PassiveSkillType.ElementCounter:
			passiveSkill = new PSElementCounter();  break;
		case PassiveSkillType.Guts:
			passiveSkill = new PSGuts();  break;
		case PassiveSkillType.SameElementAttackBonus:
			passiveSkill = new PSSameElementAttackBonus();  break;
		case PassiveSkillType.BehindElementCritBonus:
			passiveSkill = new PSBehindElementCritBonus();  break;
		case PassiveSkillType.BehindElementAttackBonus:
			passiveSkill = new PSBehindElementAttackBonus();  break;
		case PassiveSkillType.SkillCostBonus:
			passiveSkill = new PSSkillCostBonus();  break;
		case PassiveSkillType.EnemyElementAttackDebuff:
			passiveSkill = new PSEnemyElementAttackDebuff();  break;
		case PassiveSkillType.EnemyAttackDebuff:
			passiveSkill = new PSEnemyAttackDebuff();  break;
		case PassiveSkillType.MatchingElementAttackBonus:
			passiveSkill = new PSMatchingElementAttackBonus();  break;
		case PassiveSkillType.NumElementAttackBonus:
			passiveSkill = new PSNumElementAttackBonus();  break;
		case PassiveSkillType.FogCreator:
			passiveSkill = new PSFogCreator();  break;
		case PassiveSkillType.NumComboAttackBonus:
			passiveSkill = new PSNumComboAttackBonus();  break;
		case PassiveSkillType.NumComboFogAttackBonus:
			passiveSkill = new PSNumComboFogAttackBonus();  break;
		case PassiveSkillType.HeadElementalResistance:
			passiveSkill = new PSHeadElementalResistance();  break;
		case PassiveSkillType.HeadAttackBonus:
			passiveSkill = new PSHeadAttackBonus();  break;
		case PassiveSkillType.KillupAttackBonus:
			passiveSkill = new PSKillupAttackBonus();  break;
		case PassiveSkillType.HealthMoreAttackBonus:
			passiveSkill = new PSHealthMoreAttackBonus();  break;
		case PassiveSkillType.HealthLessAttackBonus:
			passiveSkill = new PSHealthLessAttackBonus();  break;
		default:
			break;
		}
		
		// Parameters are parsed only once a subclass exists; parse exceptions from
		// InitializeParams reach the caller.
		if(passiveSkill != null)
			passiveSkill.InitializeParams(inParams);
		
		return passiveSkill;
	}
	
	/// <summary>
	/// Example: client_class "NumComboAttackBonus" with parameter1 "5" and parameter2 "1.5" yields
	/// a PSNumComboAttackBonus with comboThreshold 5 and modifier 1.5.
	/// </summary>
	public static PassiveSkill CreatePassiveSkill(PassiveSkillJSONContainer inContainer)
	{
		// The list always holds three entries in parameter order, including nulls. Subclasses read
		// them by position, so parameter2 is inParams[1].
		List<string> parameters = new List<string>();

		parameters.Add(inContainer.parameter1);
		parameters.Add(inContainer.parameter2);
		parameters.Add(inContainer.parameter3);

		// Arguments are passed in the overload's order (id, class, description, name), not in the
		// record's field order.
		return CreatePassiveSkill(inContainer.id,
		                           inContainer.client_class,
		                           inContainer.description,
		                           inContainer.name,
		                           inContainer.icon,
		                           inContainer.icon_text,
		                           parameters);
	}
	
	/// <summary>
	/// パッシブスキルを生成する
	/// </summary>
	/// <returns></returns>
	public static PassiveSkill CreatePassiveSkill(string inID, string inClass, string inDescription, string inName, 
	                                              string icon, string iconText,
	                                              List<string> inParameters)
	{
		// The static method reaches the instance factory through the singleton.
		PassiveSkillType type = GetPassiveSkillTypeFromString(inClass);
		PassiveSkill skill = SkillManager.GetInstance().CreatePassiveSkillByType(type, inParameters);
		
		// Subclass constructors set only the skill type, so id, name, description and icons are
		// copied here. A null result is returned unchanged.
		if(skill != null)
		{
			skill.mID = inID;
			skill.mName = inName;
			skill.mDescription = inDescription;
			skill.icon = icon;
			skill.iconText = iconText;
		}
		
		return skill;
	}
	
	/// <summary>
	/// スキル定義ファイルをアプリケーション内部のオブジェクトに反映する
	/// </summary>
	/// <param name="inContainers">In skill master.</param>
	public void	PopulateEnemySkills( EnemySkillJSONContainer[] inContainers )
	{	
		// Same clear-then-add pattern as the active table; a duplicate id makes Add throw.
		mEnemySkillsTable.Clear();

		System.Array.ForEach(inContainers, (container) =>
		                     {
			UpdateEnemySkills(container);
		});
	}
	
	/// <summary>
	/// スキル定義ファイルをアプリケーション内部のオブジェクトに反映する
	/// </summary>
	/// <param name="inContainer">In skill master.</param>
	private void	UpdateEnemySkills( EnemySkillJSONContainer inContainer )
	{
		//	IDとマスターの追加
		mEnemySkillsTable.Add( inContainer.id, inContainer);
	}
	
	/// <summary>
	/// IDから敵スキルを取得する
	/// </summary>
	public EnemySkillJSONContainer GetEnemySkillForID(string masterID)
	{
		// Unlike the other lookups, a null id is not checked here and makes ContainsKey throw
		// ArgumentNullException; an unknown id returns null.
		if (!mEnemySkillsTable.ContainsKey(masterID))
			return null;
		
		return mEnemySkillsTable[masterID];
	}
}
