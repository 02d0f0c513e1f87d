/// <summary>
/// Why a labyrinth run ended; the continue screen passes GaveUp.
/// </summary>
public enum ExitLabyrinthReason {
	Unknown,
	Cleared,
	Retired,
	GaveUp,
	RaidTurnOver,
}
