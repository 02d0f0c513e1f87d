/// <summary>
/// Kind of gacha drawn from: Normal or Rare.
/// </summary>
public enum GachaType {
	Normal,
	Rare,
}
