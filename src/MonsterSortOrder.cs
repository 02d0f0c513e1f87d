/// <summary>
/// Keys for sorting monsters, from Element through to Number.
/// </summary>
public enum MonsterSortOrder {
	Element,
	Rarity,
	Level,
	Health,
	Attack,
	Cost,
	ReceivedDate,
	Race,
	Number,
}
