/// <summary>
/// Three arrival effect kinds; Normal is value zero.
/// </summary>
public enum RaidBossArrivalEffectType {
	Normal,
	Raid,
	Rescue,
}
