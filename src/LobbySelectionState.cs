/// <summary>
/// Lobby sections that can be selected, plus the Others and Unknown values.
/// </summary>
public enum LobbySelectionState {
	Home,
	Monster,
	Gacha,
	Shop,
	EldaRix,
	Others,
	Unknown,
}
