/// <summary>
/// Two team IDs: PlayerTeamId is zero, OpponentTeamId is one.
/// </summary>
public enum PvPTeamId {
	PlayerTeamId,
	OpponentTeamId,
}
