/// <summary>
/// Values naming what a selection aims at: player, self, enemies, tiles or fog.
/// </summary>
public enum SelectTarget {
	UNDEFINED,
	None,
	Player,
	Self,
	SelectedActor,
	Enemy,
	RandomEnemy,
	AllEnemies,
	Tile,
	EmptyOpenTile,
	Fog,
}
