/// <summary>
/// Placement of a popup window: top, center, bottom or player-relative.
/// </summary>
public enum PopupUIWindowPosition {
	Top,
	Center,
	Bottom,
	PlayerRelative,
}
