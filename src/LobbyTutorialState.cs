/*
 * Base lobby tutorial state. Entering it raises the Lua event named by luaFunctionName, and
 * EndTutorial returns to LobbyWaitingInputState.
 */
using UnityEngine;

public class LobbyTutorialState : StateMachine {
	public string luaFunctionName;
	
	protected override void EvStateEnter() {
		StartLua();				
	}

	#region public
	
	public void StartLua()
	{
		// A missing name logs an error and switches straight back to the waiting state.
		if (string.IsNullOrEmpty(luaFunctionName))
		{
			Debug.LogError("FunctionName isn't Initialized");
			EndTutorial();
			return;
		}

		PLLuaManager.GetInstance().RaiseEvent(luaFunctionName);
	}

	public void EndTutorial()
	{
		this.ChangeState<LobbyWaitingInputState>();
	}

	#endregion

}
