using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// パッシブスキル
/// </summary>
public class PassiveSkill
{
	/// <summary>
	/// Has no public setter; subclasses assign it in their constructors, and the four-argument
	/// constructor takes it directly.
	/// </summary>
	protected PassiveSkillType	mSkillType;

	/// <summary>
	/// Public so SkillManager can assign it after parameters are parsed; it is the key in the
	/// passive skills table.
	/// </summary>
	public string	mID = string.Empty;
	public string	mName = string.Empty;
	public string	mDescription = string.Empty;

	private string _icon;

	/// <summary>
	/// アイコン名
	/// </summary>
	public string icon{
		get{return _icon;}
		set{_icon = value;}
	}
	
	private string _iconText;
	
	/// <summary>
	/// アイコンテキスト
	/// </summary>
	public string iconText{
		get{return _iconText;}
		set{_iconText = value;}
	}

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public PassiveSkill(){}

	/// <summary>
	/// コンストラクタ２
	/// </summary>
	public PassiveSkill(string inID, string inName, string inDescription, PassiveSkillType inSkillType)
	{
		mID = inID;
		mSkillType = inSkillType;
		mName = inName;
		mDescription = inDescription;
	}

	/// <summary>
	/// スキルID
	/// </summary>
	public string ID
	{
		get{ return mID;}
	}

	/// <summary>
	/// スキル名
	/// </summary>
	public string name
	{
		get {return mName;}
	}

	/// <summary>
	/// スキル説明
	/// </summary>
	public string description
	{
		get {return mDescription;}
	}

	/// <summary>
	/// スキル種別
	/// </summary>
	public PassiveSkillType skillType{
		get {return mSkillType;}
	}

	public virtual void UpdateLabels()
	{}

	public virtual void UpdateTurn()
	{}
	
	/// <summary>
	/// The base does nothing, so a subclass that does not override this ignores its parameters.
	/// </summary>
	public virtual void InitializeParams(List<string> inParams)
	{}

}
