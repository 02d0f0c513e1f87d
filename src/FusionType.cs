/// <summary>
/// Kind of fusion: unknown, plain fusion, or evolution.
/// </summary>
public enum FusionType {
	Unknown,
	Fusion,
	Evolution,
}
