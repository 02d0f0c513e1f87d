/*
 * Serializable containers hold raid data as strings and plain values, and runtime classes are
 * built from them by copying fields. Raid, RaidEvent, RaidPlayer and RaidHistory constructors turn
 * non-empty time strings into local DateTime values through ApplicationManager and wrap nested
 * player and history containers in their runtime types. Raid adds a boss life figure derived from
 * its histories, and RaidEvent picks the next single-level reward. The result and reward
 * containers carry data only and have no logic.
 */
using System;

using UnityEngine;

/// <summary>
/// Raidの情報を含んだ json のコンテナ
/// </summary>
[Serializable]
public class RaidJSON
{
	/// <summary>
	/// ID
	/// </summary>
	public string id;

	/// <summary>
	/// 名称
	/// </summary>
	public string name;

	/// <summary>
	/// 説明
	/// </summary>
	public string description;

	/// <summary>
	/// ターンの最大数
	/// </summary>
	public int turn_count;

	/// <summary>
	/// 戦闘ステージの数
	/// </summary>
	public int stage_count;

	/// <summary>
	/// リージョンのID
	/// </summary>
	public string region_id;

	/// <summary>
	/// ボス
	/// </summary>
	public RaidMonsterJSON boss;

	/// <summary>
	/// 発見したプレイヤー
	/// </summary>
	public RaidPlayerJSONContainer finder;

	public string open_time;

	public string close_time;

	public RaidHistoryJSON[] histories;
}

[Serializable]
public class Raid
{
	/// <summary>
	/// ID
	/// </summary>
	public string id;

	/// <summary>
	/// 名称
	/// </summary>
	public string name;

	/// <summary>
	/// 説明
	/// </summary>
	public string description;

	/// <summary>
	/// ターンの最大数
	/// </summary>
	public int turn_count;

	/// <summary>
	/// 戦闘ステージの数
	/// </summary>
	public int stage_count;

	/// <summary>
	/// リージョンのID
	/// </summary>
	public string region_id;

	/// <summary>
	/// ボス
	/// </summary>
	public RaidMonsterJSON boss;

	/// <summary>
	/// 発見したプレイヤー
	/// </summary>
	public RaidPlayer finder;

	/// <summary>
	/// Both times keep these extreme defaults unless the constructor finds a non-empty string to
	/// convert.
	/// </summary>
	public DateTime open_time = DateTime.MinValue;

	public DateTime close_time = DateTime.MaxValue;

	public RaidHistory[] histories;

	/// <summary>
	/// Leaves every field at its default, so histories and finder stay null.
	/// </summary>
	public Raid()
	{
	}

	public Raid(RaidJSON inContainer)
	{
		id = inContainer.id;
		name = inContainer.name;
		description = inContainer.description;
		turn_count = inContainer.turn_count;
		stage_count = inContainer.stage_count;
		region_id = inContainer.region_id;
		// Assigns the same boss object as the container rather than a copy.
		boss = inContainer.boss;
		// Requires inContainer.finder to be non-null, because RaidPlayer reads its fields
		// directly.
		finder = new RaidPlayer(inContainer.finder);

		if (!string.IsNullOrEmpty(inContainer.open_time))
		{
			open_time = ApplicationManager.GetInstance().GetLocalDateTime(inContainer.open_time);
		}
		if (!string.IsNullOrEmpty(inContainer.close_time))
		{
			close_time = ApplicationManager.GetInstance().GetLocalDateTime(inContainer.close_time);
		}

		// A missing array and an empty array both end as null, so readers such as
		// GetAdjustedBossMaxLife only need a null check.
		if (inContainer.histories != null &&
			inContainer.histories.Length > 0)
		{
			histories = new RaidHistory[inContainer.histories.Length];
			for (int i = 0; i < inContainer.histories.Length; i++)
			{
				histories[i] = new RaidHistory(inContainer.histories[i]);
			}
		}
		else
		{
			histories = null;
		}
	}

	/// <summary>
	/// Requires boss to be set. Returns boss.max_life unless the summed history damage reaches it,
	/// in which case it returns that damage plus the boss's remaining life. For example, with
	/// max_life 1000, damages 600 and 500 and life 200, the total is 1100, which is at least 1000,
	/// so the result is 1300. With a total of 900 the result stays 1000.
	/// </summary>
	public int GetAdjustedBossMaxLife()
	{
		int maxLife = boss.max_life;

		if (histories != null)
		{
			int totalDamage = 0;
			foreach (var history in histories)
			{
				totalDamage += history.damage;
			}

			if (totalDamage >= maxLife)
			{
				maxLife = totalDamage + boss.life;
			}
		}

		return maxLife;
	}
}

[Serializable]
public class RaidMonsterJSON
{
	public string master_id;

	public int level;

	public int max_life;

	public int life;
}

[Serializable]
public class RaidPlayerJSONContainer
{
	public int raid_level;

	public BotJSONContainer user;
}

[Serializable]
public class RaidHistoryJSON
{
	public RaidPlayerJSONContainer player;

	public int hunt_count;

	/// <summary>
	/// 討伐日時
	/// </summary>
	public string hunt_time;

	public int damage;
}

[Serializable]
public class RewardJSON
{
	public string name;

	public string description;

	public ContentJSON content;

	public BotJSONContainer user;

	public int hunt_count;

	public string hunt_time;

	public int damage;
}

public class RaidEvent
{
	/// <summary>
	/// 名称
	/// </summary>
	public string name;

	/// <summary>
	/// レイドレベル
	/// </summary>
	public int raidLevel;

	/// <summary>
	/// 大陸ID
	/// </summary>
	public string continent_id;

	/// <summary>
	/// スポットID
	/// </summary>
	public string spot_id;

	/// <summary>
	/// リージョンのID
	/// </summary>
	public string region_id;

	public int turn_count;

	public int bp1_turn;

	public int bp3_turn;

	public int stage_count;

	public DateTime open_time = DateTime.MinValue;

	public DateTime close_time = DateTime.MaxValue;

	/// <summary>
	/// ハント報酬
	/// </summary>
	public RaidRewardJSON[] rewards;

	/// <summary>
	/// Copies the reward array reference, so this event and the container share the same array.
	/// </summary>
	public RaidEvent(RaidEventJSON inContainer)
	{
		name = inContainer.name;
		raidLevel = inContainer.raid_level;
		continent_id = inContainer.continent_id;
		spot_id = inContainer.spot_id;
		region_id = inContainer.region_id;
		turn_count = inContainer.turn_count;
		bp1_turn = inContainer.bp1_turn;
		bp3_turn = inContainer.bp3_turn;
		stage_count = inContainer.stage_count;

		if (!string.IsNullOrEmpty(inContainer.open_time))
		{
			open_time = ApplicationManager.GetInstance().GetLocalDateTime(inContainer.open_time);
		}
		if (!string.IsNullOrEmpty(inContainer.close_time))
		{
			close_time = ApplicationManager.GetInstance().GetLocalDateTime(inContainer.close_time);
		}

		rewards = inContainer.rewards;
	}

	/// <summary>
	/// 次のレベル特別報酬の報酬
	/// </summary>
	public RaidRewardJSON NextSpecialReward()
	{
		RaidRewardJSON ret = null;

		if (rewards != null)
		{
			foreach (var reward in rewards)
			{
				// A reward counts as special when its level range is one level. The first such
				// reward above raidLevel in array order wins, so the array order decides the
				// result. For example, with raidLevel 5 and rewards 1–10, 10–10 and 7–7, this
				// returns 10–10. The method returns null when rewards is null or no reward
				// matches.
				if (reward.min_level == reward.max_level &&
				reward.min_level > raidLevel)
				{
					ret = reward;
					break;
				}
			}
		}

		return ret;
	}
}

public class RaidPlayer
{
	public int raidLevel;

	public Bot user;

	/// <summary>
	/// Requires a non-null container and builds the Bot from its user field.
	/// </summary>
	public RaidPlayer(RaidPlayerJSONContainer inContainer)
	{
		raidLevel = inContainer.raid_level;
		user = new Bot(inContainer.user);
	}
}

public class RaidHistory
{
	public RaidPlayer player;

	public int hunt_count;

	public DateTime hunt_time;

	public int damage;

	public RaidHistory()
	{
	}

	public RaidHistory(RaidHistoryJSON inContainer)
	{
		// A null container gives a null player, zero count and damage, and hunt_time left at
		// default(DateTime).
		player = inContainer != null ? new RaidPlayer(inContainer.player) : null;
		hunt_count = inContainer != null ? inContainer.hunt_count : 0;

		if (inContainer != null &&
		!string.IsNullOrEmpty(inContainer.hunt_time))
		{
			hunt_time = ApplicationManager.GetInstance().GetLocalDateTime(inContainer.hunt_time);
		}

		damage = inContainer != null ? inContainer.damage : 0;
	}
}

[Serializable]
public class RaidRewardJSON
{
	public int min_level;

	public int max_level;

	public ContentJSON clear_content;

	public ContentJSON killed_content;

	public ContentJSON attend_content;

	public ContentJSON mvp_content;
}

[Serializable]
public class RaidResultRewardJSON
{
	public int id;

	public ContentJSON content;
}

/// <summary>
/// 報酬情報の json のコンテナ
/// </summary>
[Serializable]
public class RaidResultJSON
{
	public RaidResultRewardJSON attend;

	public RaidResultRewardJSON clear;

	public RaidResultRewardJSON killed;

	public RaidResultRewardJSON mvp;

	public string raid_id;

	public bool received;

	public bool under_holding;
}

/// <summary>
/// Holds the rewards already received, one content per category, without the id that
/// RaidResultRewardJSON carries.
/// </summary>
[Serializable]
public class ReceivedRaidResultRewardsJSON
{
	public ContentJSON attend;

	public ContentJSON clear;

	public ContentJSON killed;

	public ContentJSON mvp;
}

[Serializable]
public class ReceivedRaidResultJSON
{
	public int bp1_turn;

	public int bp3_turn;

	public string close_time;

	public string continent_id;

	public string name;

	public string open_time;

	/// <summary>
	/// The nested raid keeps its string times here; they become DateTime values only when passed to
	/// the Raid constructor.
	/// </summary>
	public RaidJSON raid;

	public int raid_level;

	public string region_id;

	public ReceivedRaidResultRewardsJSON rewards;

	public string spot_id;

	public int stage_count;
}
