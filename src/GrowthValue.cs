/// <summary>
/// Which stat grows: none, attack, defence or health.
/// </summary>
public enum GrowthValue {
	None,
	Attack,
	Defence,
	Health,
}
