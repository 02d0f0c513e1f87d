/// <summary>
/// Status keys for ShowCardStatus: Index cycles through level, health, attack and cost; Cost shows
/// the cost only.
/// </summary>
public static class MonsterCardStatus {
	public const int Index = 15;
	public const int Cost = 8;
}
