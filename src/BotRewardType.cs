/// <summary>
/// Names the two kinds of bot reward: Lead and Support.
/// </summary>
public enum BotRewardType {
	Lead,
	Support,
}
