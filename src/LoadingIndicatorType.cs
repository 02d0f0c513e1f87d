/// <summary>
/// Loading indicator styles: overlay or simple, each with or without progress, plus Pvp.
/// </summary>
public enum LoadingIndicatorType {
	Overlay,
	OverlayWithProgress,
	Simple,
	SimpleWithProgress,
	Pvp,
}
