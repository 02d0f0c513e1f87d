public enum FusionResultType {
	Normal,
}
