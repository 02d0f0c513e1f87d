/// <summary>
/// Monster sizes; None is zero and therefore the enum's default.
/// </summary>
public enum MonsterSize {
	None,
	Small,
	Medium,
	Large,
}
