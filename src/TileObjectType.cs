/// <summary>
/// Kinds of object on a tile; None is the default value 0.
/// </summary>
public enum TileObjectType {
	None,
	Enemy,
	StairsDown,
	Blocked,
	Chest,
	Item,
	Coin,
	Soul,
	Material,
	Portal,
	NPC,
	PlayerMeatShield,
}
