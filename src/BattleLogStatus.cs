/// <summary>
/// The status recorded for a battle log entry: none, poison or regeneration.
/// </summary>
public enum BattleLogStatus {
	none,
	poison,
	regeneration,
}
