/*
 * Owns one Lua interpreter and wraps it with helpers that load script files, call global Lua
 * functions and read global values. Creating the context adds the LuaScripts folder to the Lua
 * module search path, runs RegisterFunctions, sets LANGUAGE and then runs any saved Lua text from
 * PlayerPrefs. InitLuaContext then runs Main.lua and marks the manager initialized. SaveLuaFlag
 * stores the string returned by serializeFlag under the same PlayerPrefs key, so the next context
 * creation executes it as code.
 */
using UnityEngine;

using System.Collections.Generic;

public class QUABERENLuaManager {
	
	/// <summary>
	/// Not assigned anywhere in this class, so GetInstance returns null and IsInitialized returns
	/// false until something else sets it.
	/// </summary>
	protected static QUABERENLuaManager instance;
	
	
	private static string kLuaSaveData = "advertizemental";
	
	protected static QUABERENLuaManager	GetInstance () {
		return instance;
	}
	
	public static bool IsInitialized()
	{
		if (instance != null)
			return instance.mbInitialized;
		
		return false;
	}
	
	/// <summary>
	/// Treats each char as one byte, truncating it to its low 8 bits, and decodes the bytes as
	/// UTF-8; the two chars 0xC3 and 0xA9 become the single char é.
	/// </summary>
	public static string LuaToCSharpStringConverter(string inLuaString)
	{
		var converter = new List<byte>();
		for (int i = 0; i < inLuaString.Length; i++)
		{
			converter.Add((byte)inLuaString[i]);
		}
		
		string result = new string (System.Text.Encoding.UTF8.GetChars(converter.ToArray()));
		
		return result;
	}
	
	/// <summary>
	/// Inverse of LuaToCSharpStringConverter: encodes to UTF-8 and widens each byte into its own
	/// char, so é becomes the two chars 0xC3 and 0xA9.
	/// </summary>
	public static string CSharpToLuaStringConverter(string inCSharpString)
	{
		byte[] utf8Bytes = System.Text.Encoding.UTF8.GetBytes(inCSharpString);
		
		var converter = new List<char>();
		foreach (var value in utf8Bytes)
			converter.Add((char)value);
		
		string result = new string(converter.ToArray());
		
		return result;
	}
	
	protected QUABERENLuaManager()
	{
		// The interpreter exists from construction, but the manager only counts as initialized
		// once InitLuaContext has run Main.lua.
		CreateLuaContext();
	}
	
	public void	ResetInit()
	{
		mbInitialized	= false;
	}
	
	
	protected LuaInterface.Lua	mLuaContext;
	
	public LuaInterface.Lua	luaContext
	{
		get
		{
			return mLuaContext;
		}
	}
	
	protected bool		mbInitialized;
	
	protected	string	luaScriptPath;
	
	
	
	public string currentState {
		get {
			
			if(mLuaContext == null) {
				return null;
			}
			
			return mLuaContext.GetString("App.currentStateName");
		}
		set {
			
			mLuaContext["App.currentStateName"] = value;
			
		}
	}
	
	public string fullStatePath {
		get {
			
			if(mLuaContext == null) {
				return null;
			}
			
			var function = mLuaContext.GetFunction("getFullStatePath");
			object[] result = function.Call();
			string fullPath = (string)result[0];
			// Drops the first character of the returned path, so "/top/sub" becomes "top/sub".
			fullPath = fullPath.Substring(1);
	
			return fullPath;
		}
		
	}
	
	
	
	
	
	protected void CreateLuaContext() {
		
		// The guard makes repeated calls keep the same interpreter; ResetLuaContext clears the
		// field first so that a fresh one is built.
		if(mLuaContext != null) {
			return;
		}
		
		mLuaContext = new LuaInterface.Lua();
		
		luaScriptPath = FileUtility.GetContentsPath() + "LuaScripts/";
		
		// With this suffix, require "foo" also tries luaScriptPath + "foo.lua".
		string path = mLuaContext["package.path"] + ";" + luaScriptPath + "?.lua";
		
		mLuaContext["package.path"] = path;
		
		
		
		RegisterFunctions(mLuaContext);
		
		mLuaContext.DoString("LANGUAGE=\"jp\"");
		
		
		
		
		
		// Saved data runs after RegisterFunctions and LANGUAGE, so it can use both, and before
		// Main.lua, which InitLuaContext loads afterwards.
		string savedLuaData = UnityEngine.PlayerPrefs.GetString(kLuaSaveData);
		
		if((savedLuaData != null) && (savedLuaData.GetType() == typeof(System.String))) {
			mLuaContext.DoString(savedLuaData);
		}
		
		
		
		
	}
	
	public void LoadMainLua() {
		mLuaContext.DoFile((luaScriptPath + "Main.lua"));
	}
	
	public void ResetLuaContext() {
		// Dropping the reference forces CreateLuaContext to build a new interpreter, which replays
		// the saved data and then reloads Main.lua.
		mLuaContext = null;
		
		InitLuaContext();
	}
	public void InitLuaContext() {
		
		CreateLuaContext();
		LoadMainLua();
		
		// Set only after Main.lua has run without throwing.
		mbInitialized	= true;
	}
	
	/// <summary>
	/// Hook for subclasses to expose C# functions to Lua before any script or saved data runs.
	/// </summary>
	protected virtual void RegisterFunctions(LuaInterface.Lua inLuaContext)
	{
		
	}
	
	public void LoadLuaScript(string inLuaScriptName) {
		LoadLuaScript(FileUtility.GetContentsPath() + "LuaScripts/", inLuaScriptName);
	}
	
	public void LoadLuaScript(string inLuaScriptPath, string inLuaScriptName) {
		
		// A null path falls back to the folder chosen in CreateLuaContext; the ".lua" extension is
		// always appended.
		if(inLuaScriptPath == null) {
			inLuaScriptPath = luaScriptPath;
		}
		
		string fullpath = inLuaScriptPath + inLuaScriptName + ".lua";
		
		mLuaContext.DoFile(fullpath);
	}
	
	public object DoFunction(string inFunc)
	{
		LuaInterface.LuaFunction function = mLuaContext.GetFunction(inFunc);
		object[] ret = function.Call();
		// Only the first Lua return value is kept.
		object retVal = ret[0];
	
		return retVal;
	}
	
	public float GetFunctionValue(string inFunc)
	{
		LuaInterface.LuaFunction function = mLuaContext.GetFunction(inFunc);
		object[] ret = function.Call();
		object retVal = ret[0];
		
		// Convert.ToSingle narrows the numeric value Lua returns to a float.
		return System.Convert.ToSingle(retVal);
	}
	
	/// <summary>
	/// This is the one overload that returns null, instead of throwing, when the context or the
	/// function is missing.
	/// </summary>
	public object[] CallFunction(string inFunc) {
		if(mLuaContext != null) {
			LuaInterface.LuaFunction function = mLuaContext.GetFunction(inFunc);
			
			if(function != null) {
				return function.Call();
			}
			return null;
		}
		return null;
	}
	
	public object[] CallFunction(string inFunc, string inArg1) {
		LuaInterface.LuaFunction function = mLuaContext.GetFunction(inFunc);
		
		if(function != null) {
			object[] ret = function.Call(inArg1);
			
			return ret;
		}
		
		return null;
	}
	
	public object[] CallFunction(string inFunc, string inArg1, string inArg2) {
		LuaInterface.LuaFunction function = mLuaContext.GetFunction(inFunc);
		
		return function.Call(inArg1, inArg2);
	}
	
	public object[] CallFunction(string inFunc, string inArg1, string inArg2, string inArg3) {
		LuaInterface.LuaFunction function = mLuaContext.GetFunction(inFunc);
		
		return function.Call(inArg1, inArg2, inArg3);
	}
	
	/// <summary>
	/// Forwards the event name and up to five arguments to the Lua function callEvent and returns
	/// its first result cast to bool. With six or more arguments it logs an error and returns false
	/// without calling Lua.
	/// </summary>
	public bool RaiseEvent(string inEvent, params object[] args) {
		
		if(mLuaContext == null) {
			return false;
		}
		
		
		
		LuaInterface.LuaFunction function = mLuaContext.GetFunction("callEvent");
		
		object[] ret = null;
		
		if(args.Length == 0)
		{
			ret = function.Call(inEvent);
		}

		else if(args.Length == 1) {
			ret = function.Call(inEvent, args[0]);
		}
		
		else if(args.Length == 2) {
			ret = function.Call(inEvent, args[0], args[1]);
		}
		
		else if(args.Length == 3) {
			ret = function.Call(inEvent, args[0], args[1], args[2]);
		}
		
		else if(args.Length == 4) {
			ret = function.Call(inEvent, args[0], args[1], args[2], args[3]);
		}
		
		else if(args.Length == 5) {
			ret = function.Call(inEvent, args[0], args[1], args[2], args[3], args[4]);
		}
		
		else {
			Debug.LogError("arguments is too many.");
		}
		
		return ret != null ? (bool)ret[0] : false;
	}
	
	public void SaveLuaFlag() {
		object[] saveData = CallFunction("serializeFlag");
		// Only a string result is stored; anything else logs an error and leaves the previously
		// saved data in place.
		if(saveData == null || saveData.Length == 0 || saveData[0] == null || saveData[0].GetType() != typeof(System.String))
		{
			Debug.LogError("Lua Save Data is broken");
		}
		else
		{
			string saveString = saveData[0] as System.String;
			UnityEngine.PlayerPrefs.SetString(kLuaSaveData, saveString);
		}
	}

	public static void ClearLuaFlag()
	{
		UnityEngine.PlayerPrefs.DeleteKey(kLuaSaveData);
	}
	
	public bool GetBoolValue(string expression, bool defaultValue = false)
	{
		bool result = defaultValue;
		// The indexer is evaluated twice: once for the null test and once for the value.
		if(mLuaContext[expression] != null)
			result = (bool)mLuaContext[expression];
		return result;
	}
	
	public int GetIntValue(string expression, int defaultValue = 0)
	{
		int result = defaultValue;
		if(mLuaContext[expression] != null)
			int.TryParse(mLuaContext[expression].ToString(), out result);
		return result;
	}
	
	public float GetFloatValue(string expression, float defaultValue = 0.0f)
	{
		float result = defaultValue;
		if(mLuaContext[expression] != null)
			float.TryParse(mLuaContext[expression].ToString(), out result);
		return result;
	}
	
	public string GetStringValue(string expression, string defaultValue = "")
	{
		string result = defaultValue;
		if(mLuaContext[expression] != null)
			result = mLuaContext[expression].ToString();
		return result;
	}
	
	public bool GetBoolFunctionValue(string functionName, bool defaultValue = false)
	{
		bool result = defaultValue;
		object[] objects = CallFunction(functionName);
		// Lua true arrives as a bool whose ToString is "True", which bool.TryParse accepts.
		if(objects != null)
			bool.TryParse(objects[0].ToString(), out result);
		return result;
	}
	
	public int GetIntFunctionValue(string functionName, int defaultValue = 0)
	{
		int result = defaultValue;
		object[] objects = CallFunction(functionName);
		if(objects != null)
			int.TryParse(objects[0].ToString(), out result);
		return result;
	}
	
	public float GetFloatFunctionValue(string functionName, float defaultValue = 0.0f)
	{
		float result = defaultValue;
		object[] objects = CallFunction(functionName);
		if(objects != null)
			float.TryParse(objects[0].ToString(), out result);
		return result;
	}
	
	public string GetStringFunctionValue(string functionName, string defaultValue = "")
	{
		string result = defaultValue;
		object[] objects =CallFunction(functionName);
		if(objects != null)
			result = objects[0].ToString();
		return result;
	}
}
