/// <summary>
/// Seven races, with None as value zero.
/// </summary>
public enum Race {
	None,
	DemiHuman,
	Beast,
	Elemental,
	Celestial,
	Magical,
	Dragon,
}
