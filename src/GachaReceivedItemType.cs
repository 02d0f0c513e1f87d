/// <summary>
/// What a gacha draw can hand out, from monsters to gold.
/// </summary>
public enum GachaReceivedItemType {
	Monster,
	Material,
	Inventory,
	PhilosophersStones,
	FriendPoints,
	Gold,
}
