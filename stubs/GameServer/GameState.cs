// Stand-in for the game server's data: one user and a key-value warehouse kept in memory, seeded from data/user.json; every other answer is the file data/api/<path>.json (or data/api/<path>/<id>.json for the paths that name one thing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class GameState
	{
		readonly string mDataFolder;
		static readonly Dictionary<string, string> kIdOfPath = new Dictionary<string, string> {
			{ "/labyrinth/enter", "labyrinth_id" },
		};

		readonly object mLock = new object();
		readonly TimeZoneInfo mTimeZone;
		readonly Dictionary<string, JsonObject> mWarehouse = new Dictionary<string, JsonObject>();
		JsonObject mLogin;

		public GameState(string dataFolder)
		{
			mDataFolder = dataFolder;
			JsonNode settings = ReadData("api/application/settings.json");
			mTimeZone = TimeZoneInfo.FindSystemTimeZoneById((string)settings["settings"]["server_timezone"]);
		}

		public string Root { get; set; }

		public string Uiid { get; private set; }

		public string AccessToken { get; private set; }

		public string Timestamp(DateTime utc)
		{
			return TimeZoneInfo.ConvertTimeFromUtc(utc, mTimeZone).ToString("yyyy-MM-dd HH:mm:ss");
		}

		public JsonNode Answer(ApiRequest request)
		{
			lock (mLock)
			{
				switch (request.path)
				{
				case "/login/user/create":
					return CreateUser();
				case "/login/session/start":
					return StartSession(request.Get("uiid"));
				case "/login/user": case "/loginbonus/ids": case "/loginbonus/receive": case "/bot/reward/receive": case "/locked/region/list": case "/locked/region/unlock": case "/pvp/dr/list": case "/pvp/dr/receive": return AnswerLobby(request);
				case "/login/user/update":
					return UpdateUser(request.Get("nickname"), request.Get("bio"));
				case "/login/user/monster_add":
					return AddMonster(request.Get("monster_id"));
				case "/monster/team/update":
					return UpdateTeams(request.Get("teams_data"), request.Get("active_team_number"));
				case "/warehouse/get":
					return GetWarehouse(request.Get("key"));
				case "/warehouse/set":
					return SetWarehouse(request.Get("key"), request.Get("body"), request.Get("hash"));
				case "/master/assets/show":
					return AssetList();
				case "/gacha/draw": case "/monster/library/list": case "/monster/sell": case "/monster/fuse": case "/monster/evolve": case "/pvp/list": case "/pvp/enter": case "/pvp/npc/enter": case "/pvp/exit": case "/pvp/npc/exit": case "/pvp/deck": case "/pvp/lottery/list": case "/pvp/lottery/draw": return AnswerMonster(request);
				case "/shop/iab/purchase": case "/shop/item/purchase": case "/inventory/use": case "/friend/ids": case "/friend/show": case "/friend/list": case "/friend/request": case "/friend/delete": case "/friend/pending/ids": case "/friend/pending/show": case "/friend/pending/list": case "/friend/pending/answer": case "/bot/search": case "/dorbetor/invite_create": case "/present/ids": case "/present/receive": case "/message/ids": case "/message/show": case "/message/read": case "/message/readall": case "/message/delete": case "/login/user/settings": case "/login/user/edit_settings": case "/login/user/migration": case "/login/user/migration/out": case "/login/user/migration/in": case "/bot/show": return AnswerAccount(request);
				case "/login/user/recover_stamina": case "/login/user/recover_bp": case "/labyrinth/enter": case "/labyrinth/exit": case "/raid/enter": case "/raid/exit": case "/raid/result/list": case "/raid/result/receive": case "/raid/help/list": case "/raid/help/request": case "/labyrinth/continue": case "/debug/labyrinth/list": case "/debug/labyrinth/enter": case "/labyrinth/traverse/status": case "/labyrinth/traverse/reward": case "/region/show": case "/continent/show": case "/continent/list": return AnswerLabyrinth(request);
				case "/bingo/list": case "/bingo/show": case "/bingo/open": case "/dorbetor/register_check": case "/debug/user/set": return AnswerMisc(request);
				case "/debug/monster_add":
					AddUpdate(request, "/login/user.json", AddMonster(request.Get("monster_id")));
					return new JsonObject();
				}
				string name = request.path.TrimStart('/');
				if (kIdOfPath.ContainsKey(request.path))
				{
					name += "/" + request.Get(kIdOfPath[request.path]);
				}
				return ReadApi(name, "API " + request.path + " is not offered by this server.");
			}
		}

		JsonNode CreateUser()
		{
			// Only one user is kept: creating one drops the previous user and empties the
			// warehouse, so only the newest uiid can start a session.
			Uiid = Guid.NewGuid().ToString("N");
			AccessToken = Guid.NewGuid().ToString("N");
			mLogin = (JsonObject)ReadData("user.json");
			string now = Timestamp(DateTime.UtcNow);
			mLogin["stamina_start"] = now;
			mLogin["battle_start"] = now;
			mWarehouse.Clear();

			JsonObject result = LoginBlock();
			result["uiid"] = Uiid;
			result["access_token"] = AccessToken;
			return result;
		}

		JsonNode StartSession(string uiid)
		{
			if (mLogin == null || uiid != Uiid)
			{
				throw new ApiException(404, "No user has this uiid.");
			}
			AccessToken = Guid.NewGuid().ToString("N");
			JsonObject result = LoginBlock();
			result["access_token"] = AccessToken;
			return result;
		}

		JsonObject LoginBlock()
		{
			if (mLogin == null)
			{
				CreateUser();
			}
			return ObjectOf("login", mLogin.DeepClone());
		}

		static JsonObject ObjectOf(string key, JsonNode value)
		{
			JsonObject result = new JsonObject();
			result[key] = value;
			return result;
		}

		static JsonObject IdsOf(IEnumerable<string> ids)
		{
			return ObjectOf("ids", new JsonArray(ids.Select(id => (JsonNode)id).ToArray()));
		}

		JsonNode UpdateUser(string nickname, string bio)
		{
			LoginBlock();
			if (nickname != null)
			{
				mLogin["user"]["nickname"] = nickname;
			}
			if (bio != null)
			{
				mLogin["user"]["bio"] = bio;
			}
			mLogin["user"]["updated_at"] = Timestamp(DateTime.UtcNow);
			return LoginBlock();
		}

		JsonNode AddMonster(string masterID)
		{
			LoginBlock();
			JsonArray box = (JsonArray)mLogin["monster_box"];
			string now = Timestamp(DateTime.UtcNow);
			JsonObject monster = (JsonObject)box[0].DeepClone();
			monster["id"] = "m" + (box.Count + 1);
			monster["master_id"] = masterID;
			monster["level"] = 1;
			monster["exp"] = 0;
			monster["evo"] = 0;
			monster["active_skill_level"] = 1;
			monster["wakeup_count"] = 0;
			monster["created_at"] = now;
			monster["updated_at"] = now;
			box.Add(monster);
			return LoginBlock();
		}

		JsonNode UpdateTeams(string teamsData, string activeTeamNumber)
		{
			LoginBlock();
			mLogin["teams"] = JsonNode.Parse(teamsData);
			mLogin["active_team_number"] = int.Parse(activeTeamNumber);
			return LoginBlock();
		}

		JsonNode GetWarehouse(string key)
		{
			JsonObject entry;
			return ObjectOf("warehouse", key != null && mWarehouse.TryGetValue(key, out entry) ? entry.DeepClone() : new JsonObject());
		}

		JsonNode SetWarehouse(string key, string body, string hash)
		{
			JsonObject entry = new JsonObject();
			entry["body"] = body;
			entry["hash"] = hash;
			mWarehouse[key] = entry;
			return ObjectOf("warehouse", entry.DeepClone());
		}

		JsonNode AssetList()
		{
			string assets = Path.Combine(mDataFolder, "assets");
			JsonArray list = new JsonArray();
			foreach (string file in Directory.GetFiles(assets, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
			{
				string relative = Path.GetRelativePath(assets, file).Replace('\\', '/');
				JsonObject asset = new JsonObject();
				asset["url"] = Root + "cdn/" + relative;
				asset["directory"] = Path.GetDirectoryName(relative).Replace('\\', '/');
				asset["updated_at"] = Timestamp(File.GetLastWriteTimeUtc(file));
				asset["size"] = (int)new FileInfo(file).Length;
				list.Add(asset);
			}
			return list;
		}

		public string AssetFile(string relative)
		{
			string file = Path.Combine(mDataFolder, "assets", relative);
			return File.Exists(file) ? file : null;
		}

		JsonNode ReadData(string relative)
		{
			return JsonNode.Parse(File.ReadAllText(Path.Combine(mDataFolder, relative)));
		}

		// The answer that data/api holds under the name, or null.
		JsonNode FindApi(string name)
		{
			string file = Path.Combine(mDataFolder, "api", name + ".json");
			return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) : null;
		}

		// The answer that data/api holds under the name; without one, the request is answered 404 with the message.
		JsonNode ReadApi(string name, string missing)
		{
			JsonNode answer = FindApi(name);
			if (answer == null)
			{
				throw new ApiException(404, missing);
			}
			return answer;
		}
	}
}
