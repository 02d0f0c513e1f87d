/// <summary>
/// A cell status stored as 0 or 1; Hidden shares the value 0 with NotYetCleared.
/// </summary>
public enum BingoCellStatus {
	NotYetCleared = 0,
	Cleared = 1,
	Hidden = NotYetCleared,
}
