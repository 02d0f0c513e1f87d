/*
 * Root lobby state machine that starts in the waiting-for-input substate and is reachable through
 * a static instance while it exists.
 */
using UnityEngine;

public class LobbyState : StateMachine {
	
	#region singleton
	
	private static LobbyState sharedInstance;
	public static LobbyState GetInstance() {
		return sharedInstance;
	}
	
	#endregion


	private void Awake() {
		// initialize
		ChangeSubState<LobbyWaitingInputState>();

		// set singleton
		sharedInstance = this;
	}

	/// <summary>
	/// Clears the static reference, so GetInstance returns null after destruction.
	/// </summary>
	private void OnDestroy() {
		sharedInstance = null;
	}
}
