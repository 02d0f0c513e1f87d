/// <summary>
/// MONSTER and Box are aliases that share the values of Monster and Material.
/// </summary>
public enum MonsterBoxType {
	Monster,
	Material,
	MONSTER = Monster,
	Box = Material,
}
