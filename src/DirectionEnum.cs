/// <summary>
/// Four directions numbered clockwise from Up (0) to Left (3).
/// </summary>
public enum DirectionEnum {
	Up = 0,
	Right = 1,
	Down = 2,
	Left = 3,
}
