/// <summary>
/// Fusion result kinds; Normal is the only one declared.
/// </summary>
public enum FusionResultType {
	Normal,
}
