/*
 * Plain data classes with public fields and no behaviour, nested to describe PvP state. PvpJSON
 * holds rank data together with a PvpDailyRankingJSON and a PvpDeckJSON. PvpOpponentJSON embeds a
 * full PvpJSON of its own, and PvpDailyRankingListJSON gathers opponents into a list. Reward slots
 * throughout reuse ContentJSON, and lottery lists nest PvpLotteryJSON entries.
 */
using System.Collections.Generic;

public class PvpDeckJSON
{
	public string updated_at;

	public List<MonsterJSON> monsters;
}

public class PvpJSON
{
	public int rank;

	public int rankpoint;

	public PvpDailyRankingJSON dailyranking;

	public int[] status;

	public PvpDeckJSON deck;
}

public class PvpOpponentJSON
{
	public string user_id;

	public int npc_id;

	public int npclv_id;

	public string nickname;

	public string bio;

	public int rank;

	public MonsterJSON[] monsters;

	/// <summary>
	/// The opponent's own PvP state, in the same shape as the player's.
	/// </summary>
	public PvpJSON pvp;

	public ContentJSON reward;
}

public class PvpRewardsJSON
{
	public ContentJSON appearance;

	public ContentJSON daily;

	public ContentJSON won;

	public ContentJSON rankup;

	public bool is_rankup;

	public int rankpoint;
}

public class PvpLotteryListJSON
{
	public string id;

	public int level;

	public string inv_id;

	public string inv_name;

	public int inv_count;

	public List<PvpLotteryJSON> list;
}

public class PvpLotteryJSON
{
	public int rank_id;

	public string rank_name;

	public ContentJSON content;

	public int number_max;

	public int number;
}

public class PvpDailyRankingJSON
{
	public int score;

	public int rank;

	public string rank_name;

	public int rank_tmp;

	public string rank_tmp_name;
}

public class PvpDailyRankingListJSON
{
	public string list_dr_dt;

	/// <summary>
	/// Each entry reuses the opponent shape, so ranking rows carry the same nested fields as
	/// opponents.
	/// </summary>
	public List<PvpOpponentJSON> list_dr;
}

public class PvpDailyRankingResultJSON
{
	/// <summary>
	/// Before and after share one type, so the two snapshots can be compared field by field.
	/// </summary>
	public PvpDailyRankingJSON before;

	public PvpDailyRankingJSON after;

	public ContentJSON reward;
}
