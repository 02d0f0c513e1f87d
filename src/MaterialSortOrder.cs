/// <summary>
/// Material sort keys; GetDate shares ReceivedDate's value, so the two compare equal.
/// </summary>
public enum MaterialSortOrder {
	Element,
	Rarity,
	Evo,
	ReceivedDate,
	GetDate = ReceivedDate,
}
