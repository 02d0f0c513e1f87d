// Stand-in for the game server's labyrinth and raid answers: stamina and battle points paid and recovered, labyrinth entry (also the debug menu's), continue and exit with the run's rewards, missions and the traversal event's steps, the user's clears on the world map (regions and continents), raid entry and exit against the raid boss's life, friends asked for help, and the raid results to receive.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class GameState
	{
		string mEnteredLabyrinthID;
		readonly Dictionary<string, int> mRaidBossLife = new Dictionary<string, int>();
		readonly List<JsonObject> mRaidResults = new List<JsonObject>();
		string mTraversalUiid;
		readonly Dictionary<string, JsonObject> mTraversalStatus = new Dictionary<string, JsonObject>();
		readonly List<JsonNode> mTraversalRewards = new List<JsonNode>();
		JsonObject mClearsLogin;
		readonly Dictionary<string, int> mClearCounts = new Dictionary<string, int>();
		readonly HashSet<string> mClearedMissions = new HashSet<string>();

		JsonNode AnswerLabyrinth(ApiRequest request)
		{
			LoginBlock();
			switch (request.path)
			{
			case "/login/user/recover_stamina":
				return RecoverPoints("stamina_point", "stamina_start", "stamina_max", "stamina_interval");
			case "/login/user/recover_bp":
				return RecoverPoints("battle_point", "battle_start", "battle_max", "battle_interval");
			case "/labyrinth/enter":
				return EnterLabyrinth(request.Get("labyrinth_id"), true);
			case "/labyrinth/exit":
				return ExitLabyrinth(request, request.Get("labyrinth_action"));
			case "/labyrinth/traverse/status":
				return ObjectOf("traverse_status", TraversalStatus(request.Get("continent_id")).DeepClone());
			case "/labyrinth/traverse/reward":
				JsonArray rewards = new JsonArray(mTraversalRewards.ToArray());
				mTraversalRewards.Clear();
				return ObjectOf("traverse_rewards", rewards);
			case "/raid/enter":
				return EnterRaid(request.Get("raid_id"), int.Parse(request.Get("bp_point") ?? "0"));
			case "/raid/exit":
				return ExitRaid(request.Get("raid_id"), request.Get("labyrinth_action"));
			case "/raid/result/list":
				return ObjectOf("RaidResults", new JsonArray(mRaidResults.Select(r => r.DeepClone()).ToArray()));
			case "/debug/labyrinth/list":
				return DebugLabyrinthList(int.Parse(request.Get("start")), int.Parse(request.Get("end")));
			case "/debug/labyrinth/enter":
				return EnterLabyrinth(request.Get("labyrinth_id"), false);
			case "/labyrinth/continue":
				return ContinueLabyrinth(request.Get("labyrinth_action"));
			case "/raid/help/list":
				return RaidHelpers();
			case "/raid/help/request":
				return RequestRaidHelp(request.Get("raid_id"), request.Get("helpers"));
			case "/region/show":
				return ObjectOf("region", Region(request.Get("region_id")));
			case "/continent/show":
				return ObjectOf("continent", Continent(ReadApi("continent/show/" + request.Get("continent_id"), "No continent/show/" + request.Get("continent_id") + " is in the data.")["continent"]));
			case "/continent/list":
				return ObjectOf("continents", new JsonArray(((JsonArray)ReadData("api/continent/list.json")["continents"]).Select(Continent).ToArray()));
			default:
				return ReceiveRaidResult(request.Get("raid_id"));
			}
		}

		// Points (stamina or BP) are kept as their value at the start time; one comes back every interval of the settings, up to the maximum.
		int CurrentPoints(string pointKey, string startKey, string maxKey, string intervalKey, out DateTime start)
		{
			int points = (int)mLogin[pointKey];
			int max = (int)mLogin[maxKey];
			int interval = (int)ReadData("api/application/settings.json")["settings"][intervalKey];
			DateTime now = ServerNow();
			string startText = (string)mLogin[startKey];
			if (string.IsNullOrEmpty(startText) || interval <= 0)
			{
				start = now;
				return points;
			}
			start = DateTime.ParseExact(startText, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			int recovered = Math.Max(0, (int)((now - start).TotalSeconds / interval));
			if (points + recovered >= max)
			{
				start = now;
				return Math.Max(points, max);
			}
			start = start.AddSeconds(recovered * interval);
			return points + recovered;
		}

		void PayPoints(string pointKey, string startKey, string maxKey, string intervalKey, int cost)
		{
			DateTime start;
			int current = CurrentPoints(pointKey, startKey, maxKey, intervalKey, out start);
			if (current < cost)
			{
				throw new ApiException(400, "Not enough " + pointKey + ".");
			}
			mLogin[pointKey] = current - cost;
			mLogin[startKey] = start.ToString("yyyy-MM-dd HH:mm:ss");
		}

		// One premium stone fills the points up to the maximum.
		JsonNode RecoverPoints(string pointKey, string startKey, string maxKey, string intervalKey)
		{
			PayFrom("stone", 1);
			mLogin[pointKey] = (int)mLogin[maxKey];
			mLogin[startKey] = Timestamp(DateTime.UtcNow);
			return LoginBlock();
		}

		// The debug menu enters without paying the stamina.
		JsonNode EnterLabyrinth(string labyrinthID, bool paysStamina)
		{
			JsonNode entered = ReadApi("labyrinth/enter/" + labyrinthID, "No labyrinth has the id " + labyrinthID + ".");
			JsonNode region = FindApi("region/show/" + (string)entered["labyrinth"]["region_id"]);
			int cost = 0;
			if (region != null)
			{
				JsonNode listed = ((JsonArray)region["region"]["labyrinths"]).FirstOrDefault(l => (string)l["id"] == labyrinthID);
				cost = listed == null ? 0 : (int)listed["stamina_cost"];
			}
			if (paysStamina)
			{
				PayPoints("stamina_point", "stamina_start", "stamina_max", "stamina_interval", cost);
			}
			mEnteredLabyrinthID = labyrinthID;
			entered["labyrinth"]["missions"] = Missions(entered);
			return entered;
		}

		// The debug menu lists every labyrinth whose id lies in the range.
		JsonNode DebugLabyrinthList(int start, int end)
		{
			JsonArray labyrinths = new JsonArray();
			foreach (string file in Directory.GetFiles(Path.Combine(mDataFolder, "api", "labyrinth", "enter"), "*.json"))
			{
				JsonNode labyrinth = JsonNode.Parse(File.ReadAllText(file))["labyrinth"];
				int id;
				if (int.TryParse((string)labyrinth["id"], out id) && start <= id && id <= end)
				{
					labyrinths.Add(new JsonObject { ["id"] = id.ToString(), ["name"] = (string)labyrinth["name"], ["region_id"] = (string)labyrinth["region_id"], ["theme"] = (string)labyrinth["theme"], ["stage_count"] = ((JsonArray)labyrinth["stages"]).Count });
				}
			}
			return ObjectOf("labyrinths", labyrinths);
		}

		// The run's log names what the player took: the drops of its stages and the enemies it defeated, whose gold and exp the entered labyrinth lists.
		// A run retired or given up loses its cards and gold, as the pause menu and the continue screen warn; its exp is kept.
		JsonObject RunRewards(JsonNode labyrinth, JsonNode action, out int goldBase, out int expBase)
		{
			bool lost = (string)action["status"] == "retire" || (string)action["status"] == "giveup";
			JsonArray enemies = (JsonArray)labyrinth["monsters"];
			JsonArray drops = new JsonArray();
			goldBase = 0;
			expBase = 0;
			foreach (JsonNode stage in action["stages"]?.AsArray() ?? new JsonArray())
			{
				if (stage == null)
				{
					continue;
				}
				foreach (JsonNode drop in lost ? new JsonArray() : stage["drops"]?.AsArray() ?? new JsonArray())
				{
					JsonObject reward = new JsonObject();
					reward["monsters"] = new JsonArray();
					reward["materials"] = new JsonArray();
					if ((string)drop["monster"] != null)
					{
						reward["monsters"].AsArray().Add((string)drop["monster"]);
					}
					if ((string)drop["material"] != null)
					{
						reward["materials"].AsArray().Add((string)drop["material"]);
					}
					JsonObject given = GiveReward(reward);
					given["gold"] = (int)drop["gold"];
					goldBase += (int)drop["gold"];
					drops.Add(given);
				}
				foreach (JsonNode enemy in stage["enemies"]?.AsArray() ?? new JsonArray())
				{
					JsonNode listed = enemies.FirstOrDefault(m => (string)m["monsterID"] == (string)enemy["master_id"]);
					if (listed != null && (int)enemy["died_turn"] > -1)
					{
						goldBase += lost ? 0 : (int)listed["gold"];
						expBase += (int)listed["exp"];
					}
				}
			}
			mLogin["gold"] = (int)mLogin["gold"] + goldBase;
			mLogin["exp"] = (int)mLogin["exp"] + expBase;
			JsonObject result = new JsonObject();
			result["drops"] = drops;
			result["gold_base"] = goldBase;
			result["exp_base"] = expBase;
			result["percent_gold_bonus"] = 0;
			result["percent_exp_bonus"] = 0;
			return result;
		}

		// Each continent of the traversal event starts at the status seeded in data/api/labyrinth/traverse/status.json.
		void LoadTraversal()
		{
			if (mTraversalUiid == Uiid)
			{
				return;
			}
			mTraversalUiid = Uiid;
			mTraversalStatus.Clear();
			mTraversalRewards.Clear();
			JsonNode seed = ReadData("api/labyrinth/traverse/status.json")["traverse_status"];
			foreach (JsonNode id in (JsonArray)ReadData("api/labyrinth/traverse/list.json")["traverse_list"])
			{
				mTraversalStatus[(string)id] = (JsonObject)seed.DeepClone();
			}
		}

		JsonObject TraversalStatus(string continentID)
		{
			LoadTraversal();
			if (continentID == null || !mTraversalStatus.ContainsKey(continentID))
			{
				throw new ApiException(404, "No traversal event on the continent " + continentID + ".");
			}
			return mTraversalStatus[continentID];
		}

		// Clearing the labyrinth of a continent's current step pays the step's reward, to be listed once, and moves on to the next step (after the last, the first).
		void ClearTraversalSteps(ApiRequest request, string labyrinthID)
		{
			LoadTraversal();
			foreach (KeyValuePair<string, JsonObject> continent in mTraversalStatus)
			{
				int step = (int)continent.Value["step"];
				JsonArray steps = (JsonArray)continent.Value["steps"];
				if ((string)steps[step - 1]["labyrinth_id"] != labyrinthID)
				{
					continue;
				}
				mTraversalRewards.Add(new JsonObject { ["continent_id"] = continent.Key, ["reward"] = GiveReward(steps[step - 1]["reward"]), ["step"] = step });
				continent.Value["step"] = step % steps.Count + 1;
				AddUpdate(request, "/labyrinth/traverse/status.json?continent_id=" + continent.Key, ObjectOf("traverse_status", continent.Value.DeepClone()));
			}
		}

		JsonNode ExitLabyrinth(ApiRequest request, string labyrinthAction)
		{
			if (mEnteredLabyrinthID == null)
			{
				throw new ApiException(400, "The user is in no labyrinth.");
			}
			JsonNode labyrinth = ReadData("api/labyrinth/enter/" + mEnteredLabyrinthID + ".json")["labyrinth"];
			int goldBase, expBase;
			JsonNode action = JsonNode.Parse(labyrinthAction);
			JsonObject result = RunRewards(labyrinth, action, out goldBase, out expBase);
			result["missions"] = RewardMissions(labyrinth, action);
			if ((bool?)action["cleared"] == true)
			{
				ClearTraversalSteps(request, mEnteredLabyrinthID);
				ClearLabyrinth(request, mEnteredLabyrinthID, (string)labyrinth["region_id"]);
			}
			result["labyrinth_id"] = mEnteredLabyrinthID;
			mEnteredLabyrinthID = null;
			return result;
		}

		// The clears belong to the user: a new user has cleared no labyrinth and no mission.
		void LoadClears()
		{
			if (mClearsLogin == mLogin)
			{
				return;
			}
			mClearsLogin = mLogin;
			mClearCounts.Clear();
			mClearedMissions.Clear();
		}

		int ClearCount(string labyrinthID)
		{
			LoadClears();
			int count;
			return mClearCounts.TryGetValue(labyrinthID, out count) ? count : 0;
		}

		// A labyrinth's missions come from its data (data/api/labyrinth/enter), each marked cleared once the user has been rewarded for it.
		JsonArray Missions(JsonNode entered)
		{
			LoadClears();
			JsonArray missions = (JsonArray)(entered != null ? entered["labyrinth"]["missions"].DeepClone() : new JsonArray());
			foreach (JsonNode mission in missions)
			{
				mission["cleared"] = mClearedMissions.Contains((string)mission["id"]);
				FillContent(mission["reward"]);
			}
			return missions;
		}

		// A region as the user sees it: each labyrinth's clears and missions; the region is cleared once each of its labyrinths is.
		JsonObject Region(string regionID)
		{
			JsonObject region = (JsonObject)ReadApi("region/show/" + regionID, "No region/show/" + regionID + " is in the data.")["region"].DeepClone();
			JsonArray labyrinths = (JsonArray)region["labyrinths"];
			foreach (JsonNode labyrinth in labyrinths)
			{
				labyrinth["clear_count"] = ClearCount((string)labyrinth["id"]);
				labyrinth["missions"] = Missions(FindApi("labyrinth/enter/" + (string)labyrinth["id"]));
			}
			region["cleared"] = labyrinths.Count > 0 && labyrinths.All(l => (int)l["clear_count"] > 0);
			return region;
		}

		// A continent counts the cleared regions of each spot; it is cleared once all its regions are.
		JsonNode Continent(JsonNode continent)
		{
			int cleared = 0;
			foreach (JsonNode spot in (JsonArray)continent["spots"])
			{
				spot["region_cleared_count"] = ((JsonArray)spot["region_ids"]).Count(id => (bool)Region((string)id)["cleared"]);
				cleared += (int)spot["region_cleared_count"];
			}
			continent["region_cleared_count"] = cleared;
			continent["cleared"] = cleared >= (int)continent["region_count"];
			return continent.DeepClone();
		}

		// A cleared run counts for its labyrinth; the client reads the region's new clears from the update.
		void ClearLabyrinth(ApiRequest request, string labyrinthID, string regionID)
		{
			mClearCounts[labyrinthID] = ClearCount(labyrinthID) + 1;
			if (File.Exists(Path.Combine(mDataFolder, "api", "region", "show", regionID + ".json")))
			{
				AddUpdate(request, "/region/show.json?region_id=" + regionID, ObjectOf("region", Region(regionID)));
			}
		}

		// Each mission of the labyrinth that the run reports accomplished pays its reward once.
		JsonArray RewardMissions(JsonNode labyrinth, JsonNode action)
		{
			LoadClears();
			JsonArray rewards = new JsonArray();
			foreach (JsonNode reported in action["missions"]?.AsArray() ?? new JsonArray())
			{
				JsonNode mission = ((JsonArray)labyrinth["missions"] ?? new JsonArray()).FirstOrDefault(m => (string)m["id"] == (string)reported["id"]);
				if (mission != null && (bool?)reported["cleared"] == true && mClearedMissions.Add((string)mission["id"]))
				{
					rewards.Add(new JsonObject { ["id"] = (string)mission["id"], ["content"] = GiveReward(mission["reward"]) });
				}
			}
			return rewards;
		}

		// A continue costs the settings' continue price in stones; the answer counts the run's continues.
		JsonNode ContinueLabyrinth(string labyrinthAction)
		{
			if (mEnteredLabyrinthID == null)
			{
				throw new ApiException(400, "The user is in no labyrinth.");
			}
			PayFrom("stone", (int)ReadData("api/application/settings.json")["settings"]["continue_price"]);
			return ObjectOf("count", (int)JsonNode.Parse(labyrinthAction)["continue_count"] + 1);
		}

		// The user's friends can be asked for help, at the raid level of the event.
		JsonNode RaidHelpers()
		{
			LoadAccount();
			int raidLevel = (int)RaidEvent()["raid_level"];
			JsonArray helpers = new JsonArray();
			foreach (string id in mFriendIds)
			{
				helpers.Add(new JsonObject { ["raid_level"] = raidLevel, ["user"] = Bot(Player(id)) });
			}
			return ObjectOf("helpers", helpers);
		}

		// Help is asked of friends, for a boss that is still alive.
		JsonNode RequestRaidHelp(string raidID, string helperIDs)
		{
			LoadAccount();
			FindRaid(raidID);
			if (mRaidBossLife[raidID] <= 0)
			{
				throw new ApiException(400, "The boss of " + raidID + " is already defeated.");
			}
			foreach (string id in (helperIDs ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries))
			{
				Friendship(id);
			}
			return new JsonObject();
		}

		JsonNode RaidEvent()
		{
			return ReadData("api/raid/event.json")["event"];
		}

		JsonNode FindRaid(string raidID)
		{
			JsonNode raidEvent = RaidEvent();
			JsonNode raid = raidEvent == null ? null : ((JsonArray)ReadData("api/region/show/" + (string)raidEvent["region_id"] + ".json")["region"]["raids"]).FirstOrDefault(r => (string)r["id"] == raidID);
			if (raid == null)
			{
				throw new ApiException(404, "No raid has the id " + raidID + ".");
			}
			if (!mRaidBossLife.ContainsKey(raidID))
			{
				mRaidBossLife[raidID] = (int)raid["boss"]["life"];
			}
			return raid;
		}

		// Entering pays the battle points chosen; a boss already defeated is answered as killed.
		JsonNode EnterRaid(string raidID, int battlePoints)
		{
			JsonNode raid = FindRaid(raidID);
			JsonObject result = new JsonObject();
			if (mRaidBossLife[raidID] <= 0)
			{
				result["killed"] = true;
				return result;
			}
			// The event gives the turns of the battle points paid (the raid list's 1 and 3 BP buttons).
			JsonNode turns = battlePoints == 1 ? RaidEvent()["bp1_turn"] : battlePoints == 3 ? RaidEvent()["bp3_turn"] : null;
			if (turns == null)
			{
				throw new ApiException(400, "A raid is entered with 1 or 3 battle points.");
			}
			PayPoints("battle_point", "battle_start", "battle_max", "battle_interval", battlePoints);
			result["labyrinth"] = ReadData("api/raid/enter/" + raidID + ".json")["labyrinth"].DeepClone();
			result["boss_life"] = mRaidBossLife[raidID];
			result["turn_count"] = (int)turns;
			result["killed"] = false;
			return result;
		}

		// The boss loses the points of the player's hits in the run's battles; the run's result waits to be received.
		JsonNode ExitRaid(string raidID, string labyrinthAction)
		{
			JsonNode raid = FindRaid(raidID);
			int damage = 0;
			JsonNode action = JsonNode.Parse(labyrinthAction);
			foreach (JsonNode stage in action["stages"]?.AsArray() ?? new JsonArray())
			{
				foreach (JsonNode battle in stage?["battles"]?.AsArray() ?? new JsonArray())
				{
					if ((string)battle["target"] == "pte" && (string)battle["enemy_monster_id"] == (string)raid["boss"]["master_id"])
					{
						damage += (int)battle["player_point"];
					}
				}
			}
			bool wasAlive = mRaidBossLife[raidID] > 0;
			mRaidBossLife[raidID] = Math.Max(0, mRaidBossLife[raidID] - damage);
			bool killed = wasAlive && mRaidBossLife[raidID] == 0;

			int goldBase, expBase;
			JsonObject result = RunRewards(ReadData("api/raid/enter/" + raidID + ".json")["labyrinth"], action, out goldBase, out expBase);
			result["killed"] = killed;
			result["can_help_request"] = !killed && mRaidBossLife[raidID] > 0;

			mRaidResults.RemoveAll(r => (string)r["raid_id"] == raidID);
			JsonObject raidResult = new JsonObject();
			raidResult["raid_id"] = raidID;
			raidResult["received"] = false;
			raidResult["under_holding"] = mRaidBossLife[raidID] > 0;
			raidResult["killed_by_user"] = killed;
			mRaidResults.Add(raidResult);
			return result;
		}

		// A defeated boss's result gives the event's rewards of its raid level: attending, clearing and, to the player whose hit defeated it, the killing reward.
		JsonNode ReceiveRaidResult(string raidID)
		{
			JsonObject raidResult = mRaidResults.FirstOrDefault(r => (string)r["raid_id"] == raidID && !(bool)r["received"] && !(bool)r["under_holding"]);
			if (raidResult == null)
			{
				throw new ApiException(404, "No result of the raid " + raidID + " is to be received.");
			}
			JsonNode raidEvent = RaidEvent();
			int level = (int)raidEvent["raid_level"];
			JsonNode rewards = ((JsonArray)raidEvent["rewards"]).FirstOrDefault(r => (int)r["min_level"] <= level && level <= (int)r["max_level"]);
			JsonObject given = new JsonObject();
			given["attend"] = rewards == null ? null : GiveReward(rewards["attend_content"]);
			given["clear"] = rewards == null ? null : GiveReward(rewards["clear_content"]);
			given["killed"] = rewards == null || !(bool)raidResult["killed_by_user"] ? null : GiveReward(rewards["killed_content"]);
			given["mvp"] = null;
			raidResult["received"] = true;

			JsonObject received = new JsonObject();
			foreach (string key in new[] { "name", "raid_level", "continent_id", "spot_id", "region_id", "open_time", "close_time", "bp1_turn", "bp3_turn" })
			{
				received[key] = raidEvent[key].DeepClone();
			}
			JsonNode raid = FindRaid(raidID).DeepClone();
			raid["boss"]["life"] = mRaidBossLife[raidID];
			received["raid"] = raid;
			received["rewards"] = given;
			return ObjectOf("RaidResult", received);
		}
	}
}
