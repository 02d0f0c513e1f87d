// Stand-in for the game server's bingo cards (data/bingo.json: bundles and the user's progress), campaign registrations and the debug menu's template users.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class GameState
	{
		const int kBingoSize = 5;

		string mBingoUiid;
		JsonObject mBingo;
		readonly Dictionary<string, JsonObject> mBingoProgress = new Dictionary<string, JsonObject>();
		readonly List<string> mCampaignRegistrations = new List<string>();

		// Each campaign code that the client registered, as "cid:serial".
		public IReadOnlyList<string> CampaignRegistrations { get { return mCampaignRegistrations; } }

		JsonNode AnswerMisc(ApiRequest request)
		{
			switch (request.path)
			{
			case "/bingo/list":
				return BingoList();
			case "/bingo/show":
				return BingoShow(request.Get("bundle_id"), request.Get("card_id"));
			case "/bingo/open":
				return BingoOpen(request.Get("bundle_id"), request.Get("card_id"), request.Get("coords"));
			case "/dorbetor/register_check":
				return RegisterCampaign(request.Get("cid"), request.Get("serial"));
			default:
				return SetDebugUser(request.Get("template_id"));
			}
		}

		// The bingo state belongs to the user: a new user starts from the progress seeded in data/bingo.json.
		void LoadBingo()
		{
			if (mBingo != null && mBingoUiid == Uiid)
			{
				return;
			}
			mBingoUiid = Uiid;
			mBingo = (JsonObject)ReadData("bingo.json");
			mBingoProgress.Clear();
			foreach (JsonNode seed in (JsonArray)mBingo["progresses"])
			{
				JsonObject progress = StartBingoCard((string)seed["bundle_id"], (string)seed["card_id"], (string)seed["created_at"]);
				foreach (JsonNode coord in (JsonArray)seed["opened"])
				{
					progress["cells"][(int)coord[0] - 1][(int)coord[1] - 1] = 1;
				}
				ScoreBingoLines(progress);
			}
		}

		JsonObject FindBingoBundle(string bundleID)
		{
			return ((JsonArray)mBingo["bundles"]).OfType<JsonObject>().FirstOrDefault(b => (string)b["id"] == bundleID);
		}

		JsonObject StartBingoCard(string bundleID, string cardID, string createdAt)
		{
			JsonObject bundle = FindBingoBundle(bundleID);
			JsonObject card = bundle == null ? null : ((JsonArray)bundle["cards"]).OfType<JsonObject>().FirstOrDefault(c => (string)c["id"] == cardID);
			if (card == null)
			{
				throw new ApiException(404, "No bingo card " + bundleID + ":" + cardID + ".");
			}
			DateTime created = DateTime.ParseExact(createdAt, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			JsonArray cells = new JsonArray();
			for (int x = 0; x < kBingoSize; ++x)
			{
				cells.Add(new JsonArray(Enumerable.Range(0, kBingoSize).Select(y => (JsonNode)0).ToArray()));
			}
			JsonObject bundleOnly = (JsonObject)bundle.DeepClone();
			bundleOnly.Remove("cards");

			JsonObject progress = new JsonObject();
			progress["created_at"] = createdAt;
			progress["expired_at"] = created.AddDays((int)mBingo["expire_days"]).ToString("yyyy-MM-dd HH:mm:ss");
			progress["bundle"] = bundleOnly;
			progress["card"] = card.DeepClone();
			progress["cells"] = cells;
			progress["lines"] = new JsonArray();
			ScoreBingoLines(progress);
			mBingoProgress[bundleID + ":" + cardID] = progress;
			return progress;
		}

		// Lines 1-5 are the rows, 6-10 the columns, 11 and 12 the diagonals; a line's score counts its opened cells.
		static void ScoreBingoLines(JsonObject progress)
		{
			List<int[][]> maps = new List<int[][]>();
			for (int y = 1; y <= kBingoSize; ++y)
			{
				maps.Add(Enumerable.Range(1, kBingoSize).Select(x => new[] { x, y }).ToArray());
			}
			for (int x = 1; x <= kBingoSize; ++x)
			{
				maps.Add(Enumerable.Range(1, kBingoSize).Select(y => new[] { x, y }).ToArray());
			}
			maps.Add(Enumerable.Range(1, kBingoSize).Select(i => new[] { i, i }).ToArray());
			maps.Add(Enumerable.Range(1, kBingoSize).Select(i => new[] { i, kBingoSize + 1 - i }).ToArray());

			JsonArray lines = new JsonArray();
			int reaches = 0;
			int bingos = 0;
			for (int i = 0; i < maps.Count; ++i)
			{
				int score = maps[i].Count(c => (int)progress["cells"][c[0] - 1][c[1] - 1] != 0);
				JsonObject line = new JsonObject();
				line["line"] = i + 1;
				line["map"] = new JsonArray(maps[i].Select(c => (JsonNode)new JsonArray(c[0], c[1])).ToArray());
				line["score"] = score;
				lines.Add(line);
				reaches += score == kBingoSize - 1 ? 1 : 0;
				bingos += score == kBingoSize ? 1 : 0;
			}
			progress["lines"] = lines;
			progress["reaches"] = reaches;
			progress["bingos"] = bingos;
		}

		JsonNode BingoList()
		{
			LoginBlock();
			LoadBingo();
			JsonArray bundles = new JsonArray();
			foreach (JsonObject bundle in ((JsonArray)mBingo["bundles"]).OfType<JsonObject>())
			{
				bundles.Add(bundle.DeepClone());
			}
			JsonArray progresses = new JsonArray();
			foreach (string id in mBingoProgress.Keys)
			{
				JsonObject component = new JsonObject();
				component["bundle_id"] = id.Split(':')[0];
				component["card_id"] = id.Split(':')[1];
				progresses.Add(component);
			}
			JsonObject bingo = new JsonObject();
			bingo["bundles"] = bundles;
			bingo["progresss"] = progresses;
			return ObjectOf("bingo", bingo);
		}

		// Showing a card that the user has not started starts it.
		JsonNode BingoShow(string bundleID, string cardID)
		{
			LoginBlock();
			LoadBingo();
			JsonObject progress;
			if (!mBingoProgress.TryGetValue(bundleID + ":" + cardID, out progress))
			{
				progress = StartBingoCard(bundleID, cardID, Timestamp(DateTime.UtcNow));
			}
			JsonObject bingo = new JsonObject();
			bingo["progress"] = progress.DeepClone();
			return ObjectOf("bingo", bingo);
		}

		// Opens the cells and answers the progress before, with the line rewards (paid here) of the lines that this opening completed.
		JsonNode BingoOpen(string bundleID, string cardID, string coords)
		{
			LoginBlock();
			LoadBingo();
			JsonObject progress;
			if (!mBingoProgress.TryGetValue(bundleID + ":" + cardID, out progress))
			{
				throw new ApiException(404, "The bingo card " + bundleID + ":" + cardID + " is not started.");
			}
			JsonObject before = (JsonObject)progress.DeepClone();
			foreach (JsonNode coord in JsonNode.Parse(coords).AsArray())
			{
				progress["cells"][(int)coord["x"] - 1][(int)coord["y"] - 1] = 1;
			}
			ScoreBingoLines(progress);

			JsonArray rewards = new JsonArray();
			JsonArray lineRewards = (JsonArray)progress["card"]["linerewards"];
			for (int i = 0; i < ((JsonArray)progress["lines"]).Count; ++i)
			{
				if ((int)before["lines"][i]["score"] < kBingoSize && (int)progress["lines"][i]["score"] == kBingoSize)
				{
					int line = (int)progress["lines"][i]["line"];
					JsonNode reward = lineRewards.FirstOrDefault(r => (int)r["line"] == line);
					if (reward != null)
					{
						AddContent(reward["content"]);
						rewards.Add(reward.DeepClone());
					}
				}
			}
			JsonObject bingo = new JsonObject();
			bingo["progress_before"] = before;
			bingo["rewards"] = rewards;
			return ObjectOf("bingo", bingo);
		}

		// The debug menu's "clone user": the user's login data becomes the template's (data/debug_users/<template_id>.json).
		JsonNode SetDebugUser(string templateID)
		{
			LoginBlock();
			string now = Timestamp(DateTime.UtcNow);
			mLogin = (JsonObject)ReadData("debug_users/" + templateID + ".json");
			mLogin["stamina_start"] = now;
			mLogin["battle_start"] = now;
			return LoginBlock();
		}

		JsonNode RegisterCampaign(string campaignID, string serial)
		{
			mCampaignRegistrations.Add(campaignID + ":" + serial);
			return new JsonObject();
		}
	}
}
