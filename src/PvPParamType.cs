/// <summary>
/// Two parameter kinds: Static is value zero, Modifier is one.
/// </summary>
public enum PvPParamType {
	Static,
	Modifier,
}
