/// <summary>
/// Element kinds: None plus fire, water, green, light and dark.
/// </summary>
public enum Element {
	None,
	Fire,
	Water,
	Green,
	Light,
	Dark,
}
