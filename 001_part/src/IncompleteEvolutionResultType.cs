public enum IncompleteEvolutionResultType {
	Normal,
}
