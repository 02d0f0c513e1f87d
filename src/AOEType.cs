/// <summary>
/// Four kinds, Normal, Area, All and Line, with the values 0 to 3.
/// </summary>
public enum AOEType {
	Normal,
	Area,
	All,
	Line,
}
