/// <summary>
/// Three interaction kinds, Attack, Miss and Cricical; Attack is zero.
/// </summary>
public enum PvPInteractType {
	Attack,
	Miss,
	Cricical,
}
