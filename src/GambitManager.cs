/*
 * Registration has to run in the order StartRegister, AddLuaSkill once per seed, then Register.
 * AddLuaSkill and Register both use mRegisteringSkill, which is null until StartRegister and again
 * after Register. The singleton keeps the skill being built and the finished one between these
 * calls. ReadLuaSkill picks up whatever was registered while its function ran.
 */
using UnityEngine;
using LuaInterface;

//Luaから登録されるスキルシードの受け口
public class GambitManager
{
	private static GambitManager instance = null;

	private string mRegisteringID = string.Empty;
	private GambitSkill mRegisteringSkill = null;
	private GambitSkill mRegisteredSkill = null;

	public static GambitManager GetInstance()
	{
		if(instance == null)
			instance = new GambitManager();

		return instance;
	}

	//登録開始
	public void StartRegister(string inID)
	{
		mRegisteringID = inID;
		mRegisteringSkill = new GambitSkill();
	}

	//スキルシードを追加
	public void AddLuaSkill(string inAction, string inParams, string inEffectName)
	{
		GambitCommandSet commandSet = new GambitCommandSet();
		commandSet.action = inAction;
		commandSet.param = inParams != null ? inParams : string.Empty;
		commandSet.effectName = inEffectName != null ? inEffectName : string.Empty;
		mRegisteringSkill.skillSeedList.Add(commandSet);
	}

	//登録完了
	public void Register()
	{
		Debug.Log("RegisterSkill " + mRegisteringID + " : " + mRegisteringSkill.skillSeedList.Count);
		mRegisteredSkill = mRegisteringSkill;
		mRegisteringSkill = null;
	}

	//Lua関数を呼び、その中で登録されたスキルを返す。登録がなければnull
	public GambitSkill ReadLuaSkill(LuaFunction inFunction, params object[] inArgs)
	{
		// Cleared first so a function that never calls Register yields null rather than a skill
		// left from an earlier read.
		mRegisteredSkill = null;
		inFunction.Call(inArgs);
		GambitSkill skill = mRegisteredSkill;
		mRegisteredSkill = null;
		return skill;
	}
}
