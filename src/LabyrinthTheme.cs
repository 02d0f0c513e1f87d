/// <summary>
/// Labyrinth themes, Forest or Dungeon, with Forest as the zero default.
/// </summary>
public enum LabyrinthTheme {
	Forest,
	Dungeon,
}
