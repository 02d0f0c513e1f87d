// Stand-in for the game server's lobby answers: the daily login bonus (one cell of the card a game day), the rewards earned when other players took the user's leader as their helper, the event regions that an item unlocks for a while (seeded from data/locked_regions.json), and the PvP daily ranking (the day's points of the user and of the rivals in data/api/pvp/dr/list.json, totaled at the next game day; the classes' rewards are data/pvp/daily_rewards.json).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class GameState
	{
		string mLobbyUiid;
		readonly List<string> mReceivedLoginBonusIds = new List<string>();
		string mPendingLoginBonusId;
		DateTime mLoginBonusDay;
		readonly List<JsonObject> mHelperRewards = new List<JsonObject>();
		JsonArray mLockedRegions;
		readonly Dictionary<string, DateTime> mUnlockedUntil = new Dictionary<string, DateTime>();
		JsonArray mPvpRanking;
		string mPvpTotaledAt;
		readonly List<JsonObject> mPvpDailyRewards = new List<JsonObject>();

		JsonNode AnswerLobby(ApiRequest request)
		{
			LoadLobby();
			switch (request.path)
			{
			case "/login/user":
				return LoginUser(request);
			case "/loginbonus/ids":
				return LoginBonusIds();
			case "/loginbonus/receive":
				return ReceiveLoginBonus(request, request.Get("loginbonus_id"));
			case "/bot/reward/receive":
				return ReceiveHelperRewards(request.Get("reward_ids"));
			case "/locked/region/list":
				return LockedRegionList();
			case "/pvp/dr/list":
				return PvpDailyRankingList();
			case "/pvp/dr/receive":
				return ReceivePvpDailyRewards();
			default:
				return UnlockRegion(request.Get("region_id"));
			}
		}

		// Another player took the user's leader as the helper of a run: the reward of the settings (friend_bot_reward or not_friend_bot_reward) waits for the user.
		public void UseLeaderAsHelper(string nickname, bool isFriend)
		{
			lock (mLock)
			{
				LoginBlock();
				LoadLobby();
				JsonObject settings = (JsonObject)ReadData("api/application/settings.json")["settings"];
				JsonObject helper = new JsonObject();
				helper["id"] = (300001 + mHelperRewards.Count).ToString();
				helper["rank"] = 1;
				helper["bio"] = string.Empty;
				helper["group"] = 0;
				helper["nickname"] = nickname;
				helper["privilege"] = string.Empty;
				helper["icon"] = string.Empty;
				helper["updated_at"] = Timestamp(DateTime.UtcNow);
				JsonObject bot = new JsonObject();
				bot["user"] = helper;
				JsonNode leader = mLogin["monster_box"][0].DeepClone();
				leader["id"] = "h" + (mHelperRewards.Count + 1);
				bot["leader_monster"] = leader;
				bot["is_friend"] = isFriend;
				JsonObject reward = new JsonObject();
				reward["id"] = "botreward_" + (mHelperRewards.Count + 1);
				reward["bot"] = bot;
				reward["type"] = "lead";
				reward["content"] = settings[isFriend ? "friend_bot_reward" : "not_friend_bot_reward"].DeepClone();
				mHelperRewards.Add(reward);
			}
		}

		// The ids of the helper rewards that wait for the user.
		public IReadOnlyList<string> HelperRewardIds
		{
			get { return mHelperRewards.Select(reward => (string)reward["id"]).ToList(); }
		}

		public IReadOnlyList<string> ReceivedLoginBonusIds
		{
			get { return mReceivedLoginBonusIds; }
		}

		// The state belongs to the user: a new user starts with no bonus received, no reward waiting and the seeded locked regions.
		void LoadLobby()
		{
			if (mLockedRegions != null && mLobbyUiid == Uiid)
			{
				return;
			}
			mLobbyUiid = Uiid;
			mReceivedLoginBonusIds.Clear();
			mPendingLoginBonusId = null;
			mLoginBonusDay = DateTime.MinValue;
			mHelperRewards.Clear();
			mLockedRegions = (JsonArray)ReadData("locked_regions.json");
			mUnlockedUntil.Clear();
			mPvpRanking = null;
			mPvpTotaledAt = null;
			mPvpDailyRewards.Clear();
		}

		DateTime ServerNow()
		{
			return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, mTimeZone);
		}

		// The login of a new game day (it starts at the settings' dateline hour) grants the next cell of the card. The reply carries what the client keeps of the notices: the bonus to receive and the helper rewards to claim.
		JsonNode LoginUser(ApiRequest request)
		{
			JsonObject result = LoginBlock();
			int dateline = (int)ReadData("api/application/settings.json")["settings"]["dateline"];
			DateTime gameDay = ServerNow().AddHours(-dateline).Date;
			if (gameDay > mLoginBonusDay)
			{
				if (mLoginBonusDay != DateTime.MinValue)
				{
					TotalPvpDailyRanking();
				}
				mLoginBonusDay = gameDay;
				mPendingLoginBonusId = LoginBonusCells().Select(cell => (string)cell["loginbonus_id"]).FirstOrDefault(id => !mReceivedLoginBonusIds.Contains(id));
			}
			JsonObject notify = new JsonObject();
			notify["id"] = mPendingLoginBonusId;
			AddUpdate(request, "/loginbonus/notify.json", notify);

			JsonObject rewardNotify = IdsOf(mHelperRewards.Select(reward => (string)reward["id"]));
			rewardNotify["exp_ids"] = new JsonArray();
			AddUpdate(request, "/bot/reward/notify.json", rewardNotify);
			return result;
		}

		IEnumerable<JsonNode> LoginBonusCells()
		{
			JsonNode card = ReadData("api/loginbonus/card.json");
			return ((JsonArray)card["card"]["cells"]).Concat((JsonArray)card["nextcard"]["cells"]);
		}

		JsonNode LoginBonusIds()
		{
			return IdsOf(mReceivedLoginBonusIds);
		}

		// Only the bonus granted to this game day can be received; any other is expired.
		JsonNode ReceiveLoginBonus(ApiRequest request, string loginBonusID)
		{
			JsonObject result = new JsonObject();
			if (loginBonusID == null || loginBonusID != mPendingLoginBonusId)
			{
				result["expired"] = true;
				return result;
			}
			string contentID = (string)LoginBonusCells().First(cell => (string)cell["loginbonus_id"] == loginBonusID)["content_id"];
			JsonNode content = ((JsonArray)ReadData("api/loginbonus/card.json")["contents"]).First(item => (string)item["id"] == contentID)["content"];
			AddContent(content);
			mReceivedLoginBonusIds.Add(loginBonusID);
			mPendingLoginBonusId = null;

			JsonObject loginBonus = new JsonObject();
			loginBonus["id"] = loginBonusID;
			loginBonus["content"] = content.DeepClone();
			FillContent(loginBonus["content"]);
			loginBonus["created_at"] = Timestamp(DateTime.UtcNow);
			JsonObject show = new JsonObject();
			show["loginbonus"] = loginBonus;
			AddUpdate(request, "/loginbonus/show.json?loginbonus_id=" + loginBonusID, show);
			result["expired"] = false;
			return result;
		}

		JsonNode ReceiveHelperRewards(string rewardIDs)
		{
			string[] ids = (rewardIDs ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries);
			JsonArray received = new JsonArray();
			foreach (JsonObject reward in mHelperRewards.Where(reward => ids.Contains((string)reward["id"])).ToList())
			{
				AddContent(reward["content"]);
				mHelperRewards.Remove(reward);
				received.Add(reward);
			}
			return ObjectOf("rewards", received);
		}

		JsonNode LockedRegionList()
		{
			DateTime now = DateTime.UtcNow;
			JsonArray list = new JsonArray();
			foreach (JsonNode region in mLockedRegions)
			{
				DateTime until;
				JsonNode item = region.DeepClone();
				// An unlocked region stays listed with the time its unlock ends.
				if (mUnlockedUntil.TryGetValue((string)region["region_id"], out until) && until > now)
				{
					item["duration_dt"] = Timestamp(until);
				}
				list.Add(item);
			}
			JsonObject locked = new JsonObject();
			locked["succeed"] = true;
			locked["list_regions"] = list;
			return ObjectOf("locked", locked);
		}

		// Pays "number" of the item "key" and opens the region for "duration" minutes.
		JsonNode UnlockRegion(string regionID)
		{
			JsonObject locked = new JsonObject();
			JsonObject result = ObjectOf("locked", locked);
			JsonNode region = mLockedRegions.FirstOrDefault(item => (string)item["region_id"] == regionID);
			JsonNode inventory = region == null ? null : ((JsonArray)mLogin["inventories"]).FirstOrDefault(item => (string)item["master_id"] == (string)region["key"]);
			if (region == null || inventory == null || (int)inventory["count"] < (int)region["number"])
			{
				locked["succeed"] = false;
				locked["message"] = "アイテムが足りません。";
				return result;
			}
			inventory["count"] = (int)inventory["count"] - (int)region["number"];
			mUnlockedUntil[regionID] = DateTime.UtcNow.AddMinutes((int)region["duration"]);
			locked["succeed"] = true;
			return result;
		}
	
		// The day's totaling: the user (with the day's points) and the rivals are ranked by their points, each rank falls in the first class (data/api/pvp/dr/class.json) that holds it, and the user's class reward waits to be received. The user's points start again.
		public void TotalPvpDailyRanking()
		{
			lock (mLock)
			{
				LoginBlock();
				LoadLobby();
				JsonObject user = new JsonObject();
				user["user_id"] = (string)mLogin["user"]["id"];
				user["npc_id"] = 0;
				user["npclv_id"] = 0;
				user["nickname"] = (string)mLogin["user"]["nickname"];
				user["bio"] = (string)mLogin["user"]["bio"];
				user["rank"] = (int)mLogin["user"]["rank"];
				user["pvp"] = mLogin["pvp"].DeepClone();
				user["reward"] = null;
				user["monsters"] = mLogin["pvp"]["deck"]["monsters"].DeepClone();
				List<JsonNode> players = ((JsonArray)ReadData("api/pvp/dr/list.json")["pvp"]["list_dr"]).Select(player => player.DeepClone()).ToList();
				if ((int)user["pvp"]["dailyranking"]["score"] > 0)
				{
					players.Add(user);
				}
				players = players.OrderByDescending(player => (int)player["pvp"]["dailyranking"]["score"]).ToList();
				List<JsonNode> classes = ((JsonArray)ReadData("api/pvp/dr/class.json")).OrderBy(c => (int)c["sortorder"]).ToList();
				for (int i = 0; i < players.Count; ++i)
				{
					int rank = i + 1;
					JsonNode rankClass = classes.FirstOrDefault(c => (int)c["basepos"] == 0 && rank <= ((bool)c["is_percent"] ? Math.Ceiling(players.Count * (double)c["number"] / 100) : (double)c["number"])) ?? classes.Last();
					players[i]["pvp"]["dailyranking"]["rank"] = rank;
					players[i]["pvp"]["dailyranking"]["rank_name"] = (string)rankClass["name"];
				}
				mPvpRanking = new JsonArray(players.ToArray());
				mPvpTotaledAt = Timestamp(DateTime.UtcNow);
				JsonObject ranking = (JsonObject)mLogin["pvp"]["dailyranking"];
				if (players.Contains(user))
				{
					JsonObject reward = new JsonObject();
					reward["rank_old"] = (int)ranking["rank"];
					reward["rank_old_name"] = (string)ranking["rank_name"];
					reward["rank"] = (int)user["pvp"]["dailyranking"]["rank"];
					reward["rank_name"] = (string)user["pvp"]["dailyranking"]["rank_name"];
					reward["totaled_at"] = mPvpTotaledAt;
					reward["content"] = ReadData("pvp/daily_rewards.json")[(string)reward["rank_name"]].DeepClone();
					FillContent(reward["content"]);
					mPvpDailyRewards.Add(reward);
					ranking["rank"] = (int)reward["rank"];
					ranking["rank_name"] = (string)reward["rank_name"];
				}
				ranking["score"] = 0;
			}
		}

		// The last totaling's ranking; before any, the rivals' as seeded.
		JsonNode PvpDailyRankingList()
		{
			JsonNode seeded = ReadData("api/pvp/dr/list.json");
			JsonObject pvp = new JsonObject();
			pvp["list_dr_dt"] = mPvpTotaledAt ?? (string)seeded["pvp"]["list_dr_dt"];
			pvp["list_dr"] = mPvpRanking == null ? seeded["pvp"]["list_dr"].DeepClone() : mPvpRanking.DeepClone();
			return ObjectOf("pvp", pvp);
		}

		// Each waiting class reward is paid once.
		JsonNode ReceivePvpDailyRewards()
		{
			JsonArray received = new JsonArray();
			foreach (JsonObject reward in mPvpDailyRewards)
			{
				AddContent(reward["content"]);
				received.Add(reward);
			}
			mPvpDailyRewards.Clear();
			return ObjectOf("pvp", ObjectOf("dr_receive", received));
		}
	}
}
