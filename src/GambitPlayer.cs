/*
 * InitCommandWithLua reads skill seeds from a Lua function through GambitManager and adds one
 * GambitCommand component per seed, found by the seed's action name, keeping their order.
 * StartGambitSequence arms playback, and Update plays one command per pending request. Each
 * command after the first plays only once PlayNextCommand has been called. Past the last command,
 * Update calls FinishGambit, which stops playback and invokes gambitEndActionDelegate once. While
 * allowRun is false, a pending request waits rather than being lost.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LuaInterface;

//スキル・アイテムのコマンド(GambitCommand)を順に再生するプレイヤー
public class GambitPlayer : MonoBehaviour
{
	//シーケンス完了時に呼ばれる
	public Action gambitEndActionDelegate;

	//falseの間は次のコマンドへ進まない
	public bool allowRun = true;

	//スクリプト名
	public string scriptName = string.Empty;

	private string mSkillID = string.Empty;

	//Luaのパス("Items.xxx.OnActive"など)とその親テーブルのパス("Items.xxx")
	private string mLuaPath = string.Empty;
	/// <summary>
	/// Empty when the Lua path has no dot; key lookups then use the bare key.
	/// </summary>
	private string mLuaRootPath = string.Empty;

	private GambitCommandSet[] mCommandArray;
	private GambitCommand[] mCommands;

	private int mCurrentIndex = 0;
	private bool mbRunning = false;
	/// <summary>
	/// A pending request to play the next command; Update consumes it once per command played.
	/// </summary>
	private bool mbPlayNext = false;

	public string SkillID
	{
		get { return mSkillID; }
	}

	public bool Running
	{
		get { return mbRunning; }
	}

	//Luaで登録されたスキルシード
	public GambitCommandSet[] commandArray
	{
		get { return mCommandArray; }
	}

	//スキルシードから作ったコマンド
	public GambitCommand[] commands
	{
		get { return mCommands; }
	}

	//Lua関数を呼び、その中で登録されたスキルシードからコマンドを作る
	//inLuaTableNameがあればそのテーブルを関数の引数に渡す
	public void InitCommandWithLua(string inLuaPath, string inSkillID, string inLuaTableName = null)
	{
		// Stops any running sequence without calling its end delegate and removes the previous
		// command components before new ones are built.
		ResetGambit();
		DestroyCommands();

		mLuaPath = inLuaPath;
		mSkillID = inSkillID;
		int lastDot = inLuaPath.LastIndexOf('.');
		// For example "Items.potion.OnActive" gives the root "Items.potion".
		mLuaRootPath = lastDot < 0 ? string.Empty : inLuaPath.Substring(0, lastDot);

		GambitSkill skill = null;
		Lua luaContext = PLLuaManager.GetInstance().luaContext;
		LuaFunction function = luaContext.GetFunction(mLuaPath);
		if(function != null)
		{
			if(string.IsNullOrEmpty(inLuaTableName))
			{
				skill = GambitManager.GetInstance().ReadLuaSkill(function);
			}
			else
			{
				skill = GambitManager.GetInstance().ReadLuaSkill(function, luaContext.GetTable(inLuaTableName));
			}
		}

		// A missing Lua function, or one that registers nothing, leaves both arrays empty rather
		// than null.
		List<GambitCommandSet> commandSets = skill != null ? skill.skillSeedList : new List<GambitCommandSet>();
		List<GambitCommand> commandList = new List<GambitCommand>();
		foreach(GambitCommandSet commandSet in commandSets)
		{
			// A name that is not a GambitCommand type gives null here. That seed is logged and
			// skipped, so commands can be shorter than commandArray and their indexes then differ.
			GambitCommand command = gameObject.AddComponent(commandSet.action) as GambitCommand;
			if(command == null)
			{
				Debug.LogError("Invalid Gambit Command = " + commandSet.action + " (" + mLuaPath + ")");
				continue;
			}
			command.id = commandSet.effectName;
			command.InitParams(commandSet.param);
			commandList.Add(command);
		}

		mCommandArray = commandSets.ToArray();
		mCommands = commandList.ToArray();
	}

	//最初のコマンドから再生する。最初のコマンドは次のフレームで再生される
	public void StartGambitSequence()
	{
		mCurrentIndex = 0;
		// allowRun is forced back to true, so a hold set before starting is dropped.
		allowRun = true;
		mbRunning = true;
		mbPlayNext = true;
	}

	//次のコマンドを再生する
	public void PlayNextCommand()
	{
		// Ignored when not running, so a late call after Interrupt, ResetGambit or finishing
		// cannot restart playback.
		if(!mbRunning)
		{
			return;
		}
		mbPlayNext = true;
	}

	//その場で止める。完了処理は呼ばない
	public void Interrupt()
	{
		mbRunning = false;
		mbPlayNext = false;
	}

	//止めて最初に戻す。完了処理は呼ばない
	public void ResetGambit()
	{
		mbRunning = false;
		mbPlayNext = false;
		mCurrentIndex = 0;
		allowRun = true;
	}

	//完了する
	public void FinishGambit()
	{
		if(!mbRunning)
		{
			return;
		}
		mbRunning = false;
		mbPlayNext = false;

		// Taken and cleared before the call, so it runs at most once and a new delegate set inside
		// it is kept.
		Action endAction = gambitEndActionDelegate;
		gambitEndActionDelegate = null;
		if(endAction != null)
		{
			endAction();
		}
	}

	//文字列はLuaのUTF-8をデコードして返す(呼び出し側はそのまま表示する)
	public string GetLuaString(string inFullPath)
	{
		return QUABERENLuaManager.LuaToCSharpStringConverter(PLLuaManager.GetInstance().GetStringValue(inFullPath, string.Empty));
	}

	//inPathが空ならこのスクリプトのテーブル("Items.xxx"など)のキーを読む
	public string GetLuaStringForKey(string inKey, string inPath, string inDefaultValue = "")
	{
		return QUABERENLuaManager.LuaToCSharpStringConverter(PLLuaManager.GetInstance().GetStringValue(GetLuaKeyPath(inKey, inPath), inDefaultValue));
	}

	public int GetLuaIntForKey(string inKey, string inPath, int inDefaultValue)
	{
		return PLLuaManager.GetInstance().GetIntValue(GetLuaKeyPath(inKey, inPath), inDefaultValue);
	}

	public float GetLuaFloatForKey(string inKey, string inPath, float inDefaultValue)
	{
		return PLLuaManager.GetInstance().GetFloatValue(GetLuaKeyPath(inKey, inPath), inDefaultValue);
	}

	private string GetLuaKeyPath(string inKey, string inPath)
	{
		// An explicit inPath wins over the script's root. Example: key "power" with an empty
		// inPath and root "Items.potion" reads "Items.potion.power".
		string path = string.IsNullOrEmpty(inPath) ? mLuaRootPath : inPath;
		if(string.IsNullOrEmpty(path))
		{
			return inKey;
		}
		return path + "." + inKey;
	}

	void Update()
	{
		// At most one command plays per frame, and only when running, requested and allowed.
		if(!mbRunning || !mbPlayNext || !allowRun)
		{
			return;
		}
		mbPlayNext = false;

		// Reached when the list is null or empty, or when the last command asked for the next one.
		// With 2 commands, the third request finishes the sequence.
		if(mCommands == null || mCurrentIndex >= mCommands.Length)
		{
			FinishGambit();
			return;
		}

		GambitCommand command = mCommands[mCurrentIndex];
		// Advanced before PlayAction, so a ResetGambit called from inside the command keeps its
		// index of 0.
		mCurrentIndex++;
		command.PlayAction();
	}

	void OnDestroy()
	{
		DestroyCommands();
	}

	/// <summary>
	/// Removes the added command components, skipping null entries, then clears both arrays; runs
	/// before a rebuild and on destroy.
	/// </summary>
	private void DestroyCommands()
	{
		if(mCommands == null)
		{
			return;
		}
		foreach(GambitCommand command in mCommands)
		{
			if(command != null)
			{
				Destroy(command);
			}
		}
		mCommands = null;
		mCommandArray = null;
	}
}
