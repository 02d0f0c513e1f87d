/// <summary>
/// Left or right placement for a popup's icon.
/// </summary>
public enum PopupUIIconPosition {
	Left,
	Right,
}
