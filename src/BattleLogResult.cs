/// <summary>
/// The result recorded for a battle log entry: NONE, HIT, CRITICAL or MISS.
/// </summary>
public enum BattleLogResult {
	NONE,
	HIT,
	CRITICAL,
	MISS,
}
