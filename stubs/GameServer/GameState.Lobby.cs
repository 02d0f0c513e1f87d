// Stand-in for the game server's lobby answers: the daily login bonus (one cell of the card a game day), the rewards earned when other players took the user's leader as their helper, and the event regions that an item unlocks for a while (seeded from data/locked_regions.json).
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
			DateTime now = ServerNow();
			JsonArray list = new JsonArray();
			foreach (JsonNode region in mLockedRegions)
			{
				DateTime until;
				if (!mUnlockedUntil.TryGetValue((string)region["region_id"], out until) || until <= now)
				{
					list.Add(region.DeepClone());
				}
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
			mUnlockedUntil[regionID] = ServerNow().AddMinutes((int)region["duration"]);
			locked["succeed"] = true;
			return result;
		}
	}
}
