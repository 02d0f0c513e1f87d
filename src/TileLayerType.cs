/// <summary>
/// Layer kinds of the stage map; None is the default value 0.
/// </summary>
public enum TileLayerType {
	None,
	BackgroundLayer,
	LowerPropsLayer,
	YSortedLayer,
	UpperPropsLayer,
}
