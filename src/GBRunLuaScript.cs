/*
 * Runs the whole parameter string as Lua in the shared Lua context, skipping null or empty
 * scripts, then continues the command chain.
 */
using UnityEngine;

public class GBRunLuaScript : GambitCommand
{
	private string script;

	public GBRunLuaScript()
	{
	}

	public override void InitParams(string paramJson)
	{
		this.script = paramJson;
	}

	public override void PlayAction()
	{
		if (!string.IsNullOrEmpty(this.script))
		{
			PLLuaManager.GetInstance().luaContext.DoString(this.script);
		}
		this.PlayNextCommand();
	}
}
