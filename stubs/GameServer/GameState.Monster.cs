// Stand-in for the game server's monster, gacha and PvP answers: draws, the monster library, sale and fusion (with their sell points), evolution, the PvP opponent lists, matches and their rewards, and the PvP box gacha, kept on the one user's state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class GameState
	{
		readonly Random mRandom = new Random();
		readonly Dictionary<string, string> mMonsterLibrary = new Dictionary<string, string>();
		readonly Dictionary<string, string> mMaterialLibrary = new Dictionary<string, string>();
		string mPvpProgressID;
		string mPvpOpponentID;
		bool mPvpEntered;
		string mPvpDailyRewardDay;
		JsonArray mLotteries;
		string mMonsterStateUiid;

		public string PageFile(string path)
		{
			string file = Path.Combine(mDataFolder, "api", path.TrimStart('/'));
			return File.Exists(file) ? file : null;
		}

		JsonNode AnswerMonster(ApiRequest request)
		{
			LoginBlock();
			if (mMonsterStateUiid != Uiid)
			{
				mMonsterStateUiid = Uiid;
				mMonsterLibrary.Clear();
				mMaterialLibrary.Clear();
				mPvpProgressID = null;
				mPvpOpponentID = null;
				mPvpEntered = false;
				mPvpDailyRewardDay = null;
				mLotteries = null;
			}
			switch (request.path)
			{
			case "/gacha/draw":
				return DrawGacha(request.Get("gacha_id"), int.Parse(request.Get("count")));
			case "/monster/library/list":
				return ListLibrary();
			case "/monster/sell":
				return SellMonsters(SplitIds(request.Get("monster_ids")), SplitIds(request.Get("material_ids")));
			case "/monster/fuse":
				return FuseMonsters(request.Get("monster_id"), SplitIds(request.Get("monster_ids")));
			case "/monster/evolve":
				return EvolveMonster(request.Get("monster_id"), SplitIds(request.Get("material_ids")));
			case "/pvp/list":
				return ListPvpOpponents(request.Get("progress_id"));
			case "/pvp/enter":
				return EnterPvp(request.Get("progress_id"), request.Get("user_id"));
			case "/pvp/npc/enter":
				mPvpProgressID = request.Get("progress_id") ?? string.Empty;
				mPvpEntered = false;
				return EnterPvp(mPvpProgressID, request.Get("npclv_id"));
			case "/pvp/exit":
			case "/pvp/npc/exit":
				return ExitPvp(request.Get("progress_id"), int.Parse(request.Get("status")), request.path == "/pvp/npc/exit");
			case "/pvp/deck":
				return UpdatePvpDeck(request);
			case "/pvp/lottery/list":
				return ListLotteries(SplitIds(request.Get("isNext")));
			case "/pvp/lottery/draw":
				return DrawLottery(int.Parse(request.Get("level")), int.Parse(request.Get("count")));
			}
			throw new ApiException(404, "API " + request.path + " is not offered by this server.");
		}

		static string[] SplitIds(string joined)
		{
			return string.IsNullOrEmpty(joined) ? new string[0] : joined.Split(',').Where(id => id.Length > 0).ToArray();
		}

		JsonArray BoxOf(string name)
		{
			return (JsonArray)mLogin[name];
		}

		JsonObject MasterRow(string table, string id)
		{
			JsonArray rows = (JsonArray)ReadData("api/master/" + table + "/show.json");
			JsonObject row = rows.Cast<JsonObject>().FirstOrDefault(r => (string)r["id"] == id);
			if (row == null)
			{
				throw new ApiException(400, "No " + table + " has the id " + id + ".");
			}
			return row;
		}

		JsonObject OwnedItem(string box, string uid)
		{
			JsonObject owned = BoxOf(box).Cast<JsonObject>().FirstOrDefault(m => (string)m["id"] == uid);
			if (owned == null)
			{
				throw new ApiException(400, "The user has no " + uid + ".");
			}
			return owned;
		}

		string NewItemUid(string prefix)
		{
			return prefix + Guid.NewGuid().ToString("N").Substring(0, 12);
		}

		int WalletCount(string key)
		{
			if (key == "gold" || key == "stone" || key == "friend_point")
			{
				return (int)mLogin[key];
			}
			JsonObject inventory = BoxOf("inventories").Cast<JsonObject>().FirstOrDefault(i => (string)i["master_id"] == key);
			return inventory == null ? 0 : (int)inventory["count"];
		}

		void PayFrom(string key, int amount)
		{
			if (WalletCount(key) < amount)
			{
				throw new ApiException(400, "Not enough " + key + ".");
			}
			AddToWalletOf(key, -amount);
		}

		void AddToWalletOf(string key, int amount)
		{
			if (key == "gold" || key == "stone" || key == "friend_point")
			{
				mLogin[key] = (int)mLogin[key] + amount;
				return;
			}
			JsonArray inventories = BoxOf("inventories");
			JsonObject inventory = inventories.Cast<JsonObject>().FirstOrDefault(i => (string)i["master_id"] == key);
			if (inventory == null)
			{
				inventory = new JsonObject();
				inventory["master_id"] = key;
				inventory["count"] = 0;
				inventories.Add(inventory);
			}
			inventory["count"] = (int)inventory["count"] + amount;
		}

		// Gives a reward of the shape ContentJSON reads; monsters and materials are named by master id and come back named by their new uids.
		JsonObject GiveReward(JsonNode reward)
		{
			string now = Timestamp(DateTime.UtcNow);
			JsonObject given = new JsonObject();
			JsonArray monsters = new JsonArray();
			foreach (JsonNode masterID in reward?["monsters"]?.AsArray() ?? new JsonArray())
			{
				JsonObject master = MasterRow("monster", (string)masterID);
				JsonObject monster = new JsonObject();
				monster["id"] = NewItemUid("m");
				monster["master_id"] = (string)masterID;
				monster["level"] = 1;
				monster["attack"] = (int)master["min_attack"];
				monster["defence"] = (int)master["min_defence"];
				monster["life"] = (int)master["min_life"];
				monster["exp"] = 0;
				monster["evo"] = 0;
				monster["active_skill_level"] = 1;
				monster["created_at"] = now;
				monster["updated_at"] = now;
				monster["wakeup_count"] = 0;
				BoxOf("monster_box").Add(monster);
				monsters.Add((string)monster["id"]);
			}
			JsonArray materials = new JsonArray();
			foreach (JsonNode masterID in reward?["materials"]?.AsArray() ?? new JsonArray())
			{
				MasterRow("material", (string)masterID);
				JsonObject material = new JsonObject();
				material["id"] = NewItemUid("t");
				material["master_id"] = (string)masterID;
				material["created_at"] = now;
				material["updated_at"] = now;
				BoxOf("material_box").Add(material);
				materials.Add((string)material["id"]);
			}
			JsonArray inventories = new JsonArray();
			foreach (JsonNode inventory in reward?["inventories"]?.AsArray() ?? new JsonArray())
			{
				AddToWalletOf((string)inventory["master_id"], (int)inventory["count"]);
				inventories.Add(inventory.DeepClone());
			}
			given["monsters"] = monsters;
			given["materials"] = materials;
			given["inventories"] = inventories;
			foreach (string key in new[] { "gold", "stone", "friend_point" })
			{
				int amount = reward?[key] == null ? 0 : (int)reward[key];
				AddToWalletOf(key, amount);
				given[key] = amount;
			}
			return given;
		}

		JsonNode DrawGacha(string gachaID, int count)
		{
			JsonNode gacha = ReadData("api/gacha/list.json")["gachas"][gachaID ?? string.Empty];
			JsonArray pool = ReadData("gacha/pools.json")[gachaID ?? string.Empty]?.AsArray();
			if (gacha == null || pool == null || count < 1)
			{
				throw new ApiException(404, "No gacha has the id " + gachaID + ".");
			}
			string currencyKey = (string)gacha["currencyKey"];
			PayFrom(currencyKey, (int)gacha["cost"] * count);
			JsonObject reward = new JsonObject();
			foreach (string key in new[] { "monsters", "materials", "inventories" })
			{
				reward[key] = new JsonArray();
			}
			for (int i = 0; i < count; i++)
			{
				JsonNode drop = pool[mRandom.Next(pool.Count)];
				foreach (string key in new[] { "monsters", "materials", "inventories" })
				{
					foreach (JsonNode item in drop[key]?.AsArray() ?? new JsonArray())
					{
						reward[key].AsArray().Add(item.DeepClone());
					}
				}
				foreach (string key in new[] { "gold", "stone", "friend_point" })
				{
					reward[key] = (reward[key] == null ? 0 : (int)reward[key]) + (drop[key] == null ? 0 : (int)drop[key]);
				}
			}
			JsonObject result = new JsonObject();
			result["content"] = GiveReward(reward);
			result["gachaType"] = currencyKey;
			return result;
		}

		JsonNode ListLibrary()
		{
			foreach (JsonNode monster in BoxOf("monster_box"))
			{
				mMonsterLibrary.TryAdd((string)monster["master_id"], (string)monster["created_at"]);
			}
			foreach (JsonNode material in BoxOf("material_box"))
			{
				mMaterialLibrary.TryAdd((string)material["master_id"], (string)material["created_at"]);
			}
			JsonObject result = new JsonObject();
			result["monsters"] = new JsonArray(mMonsterLibrary.Select(e => (JsonNode)new JsonObject { ["master_id"] = e.Key, ["created_at"] = e.Value }).ToArray());
			result["materials"] = new JsonArray(mMaterialLibrary.Select(e => (JsonNode)new JsonObject { ["master_id"] = e.Key, ["created_at"] = e.Value }).ToArray());
			return result;
		}

		// Takes monsters and materials out of the box; the library keeps what was met.
		void RemoveFromBox(string box, string[] uids)
		{
			ListLibrary();
			foreach (string uid in uids)
			{
				BoxOf(box).Remove(OwnedItem(box, uid));
			}
		}

		JsonNode SellMonsters(string[] monsterUIDs, string[] materialUIDs)
		{
			int gold = 0;
			int points = 0;
			foreach (string uid in monsterUIDs)
			{
				JsonObject monster = OwnedItem("monster_box", uid);
				JsonObject master = MasterRow("monster", (string)monster["master_id"]);
				gold += (int)master["sell_gold_base"] * (int)monster["level"];
				points += (int)master["sell_point"];
			}
			foreach (string uid in materialUIDs)
			{
				JsonObject master = MasterRow("material", (string)OwnedItem("material_box", uid)["master_id"]);
				gold += (int)master["sell_gold_base"];
				points += (int)master["sell_point"];
			}
			RemoveFromBox("monster_box", monsterUIDs);
			RemoveFromBox("material_box", materialUIDs);
			AddToWalletOf("gold", gold);
			JsonObject result = new JsonObject();
			result["gold"] = gold;
			result["sell_points"] = GiveSellPoints(points);
			return result;
		}

		// Credits sell points and answers them as the SellPointJSON list that the sale and the fusion read.
		JsonArray GiveSellPoints(int points)
		{
			string pointInventoryID = (string)ReadData("api/application/settings.json")["settings"]["monster_sell_point_inventory"];
			AddToWalletOf(pointInventoryID, points);
			JsonObject sellPoint = new JsonObject();
			sellPoint["inventory"] = new JsonObject { ["master_id"] = pointInventoryID, ["count"] = points };
			return new JsonArray(sellPoint);
		}

		double SameElementBonus(string key, JsonObject a, JsonObject b)
		{
			return (string)a["element"] == (string)b["element"] ? (double)ReadData("api/application/settings.json")["settings"][key] : 1.0;
		}

		JsonNode FuseMonsters(string baseUID, string[] fuseeUIDs)
		{
			JsonObject baseMonster = OwnedItem("monster_box", baseUID);
			JsonObject baseMaster = MasterRow("monster", (string)baseMonster["master_id"]);
			if (fuseeUIDs.Length < 1 || fuseeUIDs.Contains(baseUID))
			{
				throw new ApiException(400, "Nothing to fuse.");
			}
			int exp = 0;
			int points = 0;
			foreach (string uid in fuseeUIDs)
			{
				JsonObject fusee = OwnedItem("monster_box", uid);
				JsonObject master = MasterRow("monster", (string)fusee["master_id"]);
				exp += (int)Math.Ceiling((int)master["fusion_exp_base"] * (int)fusee["level"] * SameElementBonus("fuse_monster_bonus_same_element", master, baseMaster));
				points += (int)master["fuse_point"];
			}
			PayFrom("gold", 100 * (int)baseMonster["level"] * fuseeUIDs.Length);
			RemoveFromBox("monster_box", fuseeUIDs);

			string table = (string)baseMaster["exp_tnl_table"];
			JsonArray levels = (JsonArray)ReadData("api/master/exptable/show.json");
			int maxLevel = (int)baseMaster["max_level"];
			int maxExp = levels.Where(l => (string)l["table_id"] == table && (int)l["level"] <= maxLevel).Max(l => (int)l["exp"]);
			int newExp = Math.Min((int)baseMonster["exp"] + exp, maxExp);
			baseMonster["exp"] = newExp;
			baseMonster["level"] = levels.Where(l => (string)l["table_id"] == table && (int)l["exp"] <= newExp && (int)l["level"] <= maxLevel).Max(l => (int)l["level"]);
			baseMonster["updated_at"] = Timestamp(DateTime.UtcNow);

			JsonObject result = new JsonObject();
			result["succeed"] = "Normal";
			result["exp"] = exp;
			result["fuse_points"] = GiveSellPoints(points);
			return result;
		}

		JsonNode EvolveMonster(string baseUID, string[] materialUIDs)
		{
			JsonObject baseMonster = OwnedItem("monster_box", baseUID);
			JsonObject baseMaster = MasterRow("monster", (string)baseMonster["master_id"]);
			if (materialUIDs.Length < 1 || baseMaster["evo_monster_id"] == null)
			{
				throw new ApiException(400, "Nothing to evolve.");
			}
			List<string> acceptable = Enumerable.Range(1, 5).Select(i => (string)baseMaster["evo_material" + i + "_id"]).ToList();
			int points = 0;
			int pointsWithoutBonus = 0;
			foreach (string uid in materialUIDs)
			{
				JsonObject master = MasterRow("material", (string)OwnedItem("material_box", uid)["master_id"]);
				if ((int)master["special"] != 0)
				{
					int special = acceptable.Contains((string)master["id"]) ? (int)master["evo"] : 1;
					points += special;
					pointsWithoutBonus += special;
				}
				else
				{
					points += (int)Math.Ceiling((int)master["evo"] * SameElementBonus("evo_material_bonus_same_element", master, baseMaster));
					pointsWithoutBonus += (int)master["evo"];
				}
			}
			int required = (int)baseMaster["evo"];
			int rarityHalf = ((int)baseMaster["rarity"] + 1) / 2;
			int gold = required > 0 ? rarityHalf * 100 * (int)baseMaster["max_level"] / required * pointsWithoutBonus : 0;
			PayFrom("gold", gold);
			RemoveFromBox("material_box", materialUIDs);

			JsonObject result = new JsonObject();
			int evo = (int)baseMonster["evo"] + points;
			string now = Timestamp(DateTime.UtcNow);
			if (evo < required)
			{
				baseMonster["evo"] = evo;
				baseMonster["updated_at"] = now;
				return result;
			}
			JsonObject evolvedMaster = MasterRow("monster", (string)baseMaster["evo_monster_id"]);
			JsonObject evolved = (JsonObject)baseMonster.DeepClone();
			evolved["id"] = NewItemUid("m");
			evolved["master_id"] = (string)evolvedMaster["id"];
			evolved["level"] = 1;
			evolved["exp"] = 0;
			evolved["evo"] = 0;
			evolved["attack"] = (int)evolvedMaster["min_attack"];
			evolved["defence"] = (int)evolvedMaster["min_defence"];
			evolved["life"] = (int)evolvedMaster["min_life"];
			evolved["created_at"] = now;
			evolved["updated_at"] = now;
			RemoveFromBox("monster_box", new[] { baseUID });
			BoxOf("monster_box").Add(evolved);
			foreach (JsonNode team in BoxOf("teams"))
			{
				JsonArray ids = (JsonArray)team["monster_ids"];
				for (int i = 0; i < ids.Count; i++)
				{
					if ((string)ids[i] == baseUID)
					{
						ids[i] = (string)evolved["id"];
					}
				}
				if ((string)team["leader_monster_id"] == baseUID)
				{
					team["leader_monster_id"] = (string)evolved["id"];
				}
			}
			result["evo_monster_id"] = (string)evolved["id"];
			return result;
		}

		static JsonObject PvpRefused(string message)
		{
			return ObjectOf("pvp", new JsonObject { ["succeed"] = false, ["message"] = message });
		}

		// A list costs one entry ticket, unless it is asked for again with the progress id that the last ticket bought.
		JsonNode ListPvpOpponents(string progressID)
		{
			if (string.IsNullOrEmpty(progressID) || progressID != mPvpProgressID || mPvpEntered)
			{
				string ticket = "IN0029";
				if (WalletCount(ticket) < 1)
				{
					mPvpProgressID = null;
					return PvpRefused("対戦チケットがありません。");
				}
				AddToWalletOf(ticket, -1);
				mPvpProgressID = Guid.NewGuid().ToString("N");
				mPvpEntered = false;
				mPvpOpponentID = null;
			}
			JsonObject pvp = new JsonObject();
			pvp["succeed"] = true;
			pvp["progress_id"] = mPvpProgressID;
			pvp["opponents"] = ReadData("pvp/opponents.json");
			return ObjectOf("pvp", pvp);
		}

		JsonNode EnterPvp(string progressID, string opponentID)
		{
			if (progressID == null || progressID != mPvpProgressID || mPvpEntered)
			{
				return PvpRefused("対戦の受付が終わっています。");
			}
			mPvpEntered = true;
			mPvpOpponentID = opponentID;
			return ObjectOf("pvp", new JsonObject { ["succeed"] = true });
		}

		JsonObject PvpRankRow(JsonArray table, int rank)
		{
			return table.Cast<JsonObject>().FirstOrDefault(r => (int)r["rank"] == rank);
		}

		// Status 2 is a win. A win adds the rank's winning points and reward (and a beaten NPC's own reward), a loss takes its losing points; reaching the next rank's points ranks up. The first match of the server day also gives the daily reward.
		JsonNode ExitPvp(string progressID, int status, bool isNpc)
		{
			if ((progressID ?? string.Empty) != mPvpProgressID || !mPvpEntered)
			{
				throw new ApiException(400, "No match has the progress id " + progressID + ".");
			}
			mPvpProgressID = null;
			mPvpEntered = false;

			JsonArray table = (JsonArray)ReadData("api/pvp/ranktable.json");
			JsonObject pvp = (JsonObject)mLogin["pvp"];
			JsonObject row = PvpRankRow(table, (int)pvp["rank"]);
			bool won = status == 2;
			int delta = won ? (int)row["rankpoint_w"] : (int)row["rankpoint_l"];
			int rankpoint = Math.Max(0, (int)pvp["rankpoint"] + delta);
			pvp["rankpoint"] = rankpoint;

			JsonObject rewards = new JsonObject();
			rewards["appearance"] = GiveReward(row["appearance"]);
			rewards["won"] = won ? GiveReward(row["won"]) : null;
			JsonObject next = PvpRankRow(table, (int)pvp["rank"] + 1);
			bool rankup = next != null && rankpoint >= (int)next["rankpoint"];
			if (rankup)
			{
				pvp["rank"] = (int)next["rank"];
			}
			rewards["rankup"] = rankup ? GiveReward(next["rankup"]) : null;
			rewards["is_rankup"] = rankup;
			rewards["rankpoint"] = delta;
			string day = Timestamp(DateTime.UtcNow.AddHours(-(int)ReadData("api/application/settings.json")["settings"]["dateline"])).Substring(0, 10);
			rewards["daily"] = mPvpDailyRewardDay != day ? GiveReward(row["daily"]) : null;
			mPvpDailyRewardDay = day;

			JsonObject ranking = (JsonObject)pvp["dailyranking"];
			JsonNode before = ranking.DeepClone();
			if (won)
			{
				ranking["score"] = (int)ranking["score"] + delta;
			}
			JsonObject result = new JsonObject();
			if (isNpc && won)
			{
				JsonNode npc = ReadData("api/pvp/npc/list.json")["pvp"]["opponents"].AsArray().FirstOrDefault(n => ((int)n["npclv_id"]).ToString() == mPvpOpponentID);
				result["npc_reward"] = npc == null ? null : GiveReward(npc["reward"]);
			}
			result["pvprewards"] = rewards;
			result["pvpdailyranking"] = new JsonObject { ["before"] = before, ["after"] = ranking.DeepClone() };
			return ObjectOf("pvp", result);
		}

		JsonNode UpdatePvpDeck(ApiRequest request)
		{
			JsonArray monsters = new JsonArray();
			for (int i = 1; i <= 8; i++)
			{
				string uid = request.Get("monster_id_" + i);
				if (!string.IsNullOrEmpty(uid))
				{
					monsters.Add(OwnedItem("monster_box", uid).DeepClone());
				}
			}
			JsonObject deck = (JsonObject)mLogin["pvp"]["deck"];
			deck["monsters"] = monsters;
			deck["updated_at"] = Timestamp(DateTime.UtcNow);
			return ObjectOf("pvp", new JsonObject { ["succeed"] = true });
		}

		// Each level is a box of prizes that draws take out; the list fills again the boxes of the levels it names.
		JsonArray PvpLotteries()
		{
			if (mLotteries == null)
			{
				mLotteries = (JsonArray)ReadData("pvp/lottery.json");
			}
			return mLotteries;
		}

		JsonNode ListLotteries(string[] levelsToRefill)
		{
			foreach (JsonNode lottery in PvpLotteries().Where(l => levelsToRefill.Contains(((int)l["level"]).ToString())))
			{
				foreach (JsonNode prize in (JsonArray)lottery["list"])
				{
					prize["number"] = (int)prize["number_max"];
				}
			}
			return ObjectOf("pvp", new JsonObject { ["list_lottery"] = PvpLotteries().DeepClone() });
		}

		JsonNode DrawLottery(int level, int count)
		{
			JsonNode lottery = PvpLotteries().FirstOrDefault(l => (int)l["level"] == level);
			if (lottery == null || count < 1)
			{
				return PvpRefused("このBOXガチャはありません。");
			}
			JsonArray prizes = (JsonArray)lottery["list"];
			if (prizes.Sum(p => (int)p["number"]) < count)
			{
				return PvpRefused("BOXの残りが足りません。");
			}
			string ticket = (string)lottery["inv_id"];
			if (WalletCount(ticket) < (int)lottery["inv_count"] * count)
			{
				return PvpRefused("チケットが足りません。");
			}
			AddToWalletOf(ticket, -(int)lottery["inv_count"] * count);
			JsonArray drawn = new JsonArray();
			for (int i = 0; i < count; i++)
			{
				int at = mRandom.Next(prizes.Sum(p => (int)p["number"]));
				JsonNode prize = prizes.First(p => (at -= (int)p["number"]) < 0);
				prize["number"] = (int)prize["number"] - 1;
				JsonObject got = (JsonObject)prize.DeepClone();
				got["content"] = GiveReward(prize["content"]);
				drawn.Add(got);
			}
			return ObjectOf("pvp", new JsonObject { ["draw_lottery"] = drawn });
		}
	}
}
