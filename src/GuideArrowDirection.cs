/// <summary>
/// Guide arrow directions, declared clockwise from Up.
/// </summary>
public enum GuideArrowDirection {
	Up,
	Right,
	Down,
	Left,
}
