/// <summary>
/// Rarities numbered 0 to 7; Common, Super and R are aliases of Normal, NormalPlus and Rare.
/// </summary>
public enum Rarity {
	None = 0,
	Normal = 1,
	NormalPlus = 2,
	Rare = 3,
	RarePlus = 4,
	SuperRare = 5,
	SuperRarePlus = 6,
	Legendary = 7,
	Common = Normal,
	Super = NormalPlus,
	R = Rare,
}
