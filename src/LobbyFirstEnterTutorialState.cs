/*
 * Lobby tutorial state that raises its Lua event on entry.
 */
using UnityEngine;

public class LobbyFirstEnterTutorialState : LobbyTutorialState {
	protected override void EvStateEnter() {
		StartLua();
	}
}
