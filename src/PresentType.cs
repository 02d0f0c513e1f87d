/// <summary>
/// Kinds of present; NONE is zero and the enum's default.
/// </summary>
public enum PresentType {
	NONE,
	STAMINA,
	MONSTERBOX,
	ITEM,
	MONSTER,
	MATERIAL,
}
