/// <summary>
/// Plain field holders for PvP data: a result grouping rewards, daily ranking, opponent detail and
/// NPC reward, and reward entries GetDailyRankingRewards deserializes.
/// </summary>
public class PvpResultJSON
{
	public PvpRewardsJSON pvprewards;
	public PvpDailyRankingResultJSON pvpdailyranking;
	public BotDetailJSONContainer pvpopponent_detail;
	public ContentJSON npc_reward;
}
/**
 * /pvp/dr_receive
 */
public class PvpDailyRankingRewardJSON
{
	public int rank_old;
	public string rank_old_name;
	public int rank;
	public string rank_name;
	public string totaled_at;
	public ContentJSON content;
}
