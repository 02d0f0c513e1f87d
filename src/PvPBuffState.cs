/// <summary>
/// Two buff states: None is value zero, StatusDown is one.
/// </summary>
public enum PvPBuffState {
	None,
	StatusDown,
}
