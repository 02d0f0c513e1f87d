/// <summary>
/// Result kinds for an incomplete evolution; Normal is the single value.
/// </summary>
public enum IncompleteEvolutionResultType {
	Normal,
}
