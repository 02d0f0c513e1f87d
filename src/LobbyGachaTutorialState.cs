/*
 * Lobby tutorial state that inherits its Lua-event behavior unchanged.
 */
using UnityEngine;

public class LobbyGachaTutorialState : LobbyTutorialState {
}
