/// <summary>
/// Profile version numbers; MonsterDecks, equal to 1, is the only entry.
/// </summary>
public enum ProfileVersioning {
	MonsterDecks = 1,
}
