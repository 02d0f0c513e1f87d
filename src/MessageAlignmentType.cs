/// <summary>
/// Message alignment choices, Left or Center, with Left as the zero default.
/// </summary>
public enum MessageAlignmentType {
	Left,
	Center,
}
