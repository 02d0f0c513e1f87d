/*
 * Idle lobby state that offers an entry point for each tutorial. The first-enter tutorial changes
 * state to LobbyFirstEnterTutorialState. The other tutorials only raise a Lua event named by an
 * inspector field and leave this state active.
 */
using UnityEngine;

public class LobbyWaitingInputState : StateMachine {
	public string fustionTutorialFunctionName;
	public string saleMonsterTutorialFunctionName;
	public string gachaTutorialFunctionName;
	public string shopTutorialFunctionName;
	public string recoverItemShopTutorialFunctionName;

	#region public

	public void StartFirstEnterTutorial() {
		ChangeState<LobbyFirstEnterTutorialState>();
	}

	public void StartFusionTutorial() {
		StartTutorial(fustionTutorialFunctionName);
	}

	public void StartSaleMonsterTutorial() {
		StartTutorial(saleMonsterTutorialFunctionName);
	}

	public void StartGachaTutorial() {
		StartTutorial(gachaTutorialFunctionName);
	}

	public void StartShopTutorial() {
		StartTutorial(shopTutorialFunctionName);
	}

	public void StartRecoverItemShopTutorial() {
		StartTutorial(recoverItemShopTutorialFunctionName);
	}
	#endregion

	#region private

	/// <summary>
	/// A null or empty name logs an error and raises nothing. No state change happens either way.
	/// </summary>
	private void StartTutorial(string luaFunctionName) {
		if (string.IsNullOrEmpty(luaFunctionName))
		{
			Debug.LogError("FunctionName isn't Initialized");
			return;
		}
		
		PLLuaManager.GetInstance().RaiseEvent(luaFunctionName);
	}

	#endregion
}
