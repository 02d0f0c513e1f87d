/// <summary>
/// Grade of a gacha result: NORMAL or RARE.
/// </summary>
public enum GachaResultType {
	NORMAL,
	RARE,
}
