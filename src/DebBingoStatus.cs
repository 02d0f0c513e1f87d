/// <summary>
/// Three bingo states: not yet, cleared, and just now cleared.
/// </summary>
public enum DebBingoStatus {
	NotYet,
	Cleared,
	NowClear,
}
