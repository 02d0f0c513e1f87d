// Stand-in for the game server's account side, seeded from data/account.json: premium-stone purchases, the item shop, inventory use, friends and player search, invite codes, presents, the message box, the user's settings and account migration.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class GameState
	{
		// The error status of NetworkStatus that a wrong access token gets.
		const int kInvalidAccessTokenStatus = 401;

		// A request that carries a token is the user's only with the user's current one (a transfer in gives a new one). A server without a user yet takes the caller as its seeded user.
		public void CheckAccessToken(string accessToken)
		{
			lock (mLock)
			{
				if (string.IsNullOrEmpty(accessToken))
				{
					return;
				}
				if (mLogin == null)
				{
					CreateUser();
					AccessToken = accessToken;
				}
				if (accessToken != AccessToken)
				{
					throw new ApiException(kInvalidAccessTokenStatus, "ユーザー情報を確認できませんでした。\nこの端末のデータは別の端末に移行されたか、無効になっています。");
				}
			}
		}

		// The reply fields of a content ("stone", "monsterbox"...) and the login fields they add to.
		static readonly Dictionary<string, string> kLoginFieldOfContent = new Dictionary<string, string> {
			{ "stone", "stone" },
			{ "gold", "gold" },
			{ "friend_point", "friend_point" },
			{ "exp", "exp" },
			{ "monsterbox", "monsterbox_max" },
			{ "materialbox", "materialbox_max" },
		};

		JsonObject mAccountLogin;
		JsonObject mAccount;
		readonly Dictionary<string, JsonObject> mPlayers = new Dictionary<string, JsonObject>();
		readonly List<string> mFriendIds = new List<string>();
		readonly List<JsonObject> mPendings = new List<JsonObject>();
		readonly List<string> mReceivedPresentIds = new List<string>();
		readonly List<JsonObject> mMessages = new List<JsonObject>();
		readonly HashSet<string> mPaidOrders = new HashSet<string>();
		JsonObject mSettings;
		string mMigrationID;
		string mMigrationPassword;

		// The user's settings as the server keeps them.
		public JsonObject Settings { get { return mSettings; } }

		JsonNode AnswerAccount(ApiRequest request)
		{
			LoadAccount();
			switch (request.path)
			{
			case "/shop/iab/purchase":
				return PurchaseStones(request.Get("purchase_data"), request.Get("purchased_stone"));
			case "/shop/item/purchase":
				return PurchaseShopItem(request.Get("shop_id"), int.Parse(request.Get("count")));
			case "/inventory/use":
				return UseInventories(request.Get("inventories"));
			case "/friend/ids":
				return IdsOf(mFriendIds);
			case "/friend/show":
				return ObjectOf("friendship", Friendship(request.Get("user_id")));
			case "/friend/list":
				return ObjectOf("friendships", new JsonArray(mFriendIds.Select(id => Friendship(id)).ToArray()));
			case "/friend/request":
				return RequestFriend(request, request.Get("user_id"));
			case "/friend/delete":
				return DeleteFriend(request, request.Get("user_id"));
			case "/friend/pending/ids":
				return IdsOf(mPendings.Select(p => (string)p["user_id"]));
			case "/friend/pending/show":
				return ObjectOf("pending", Pending(FindPending(request.Get("user_id"))));
			case "/friend/pending/list":
				return ObjectOf("pendings", new JsonArray(mPendings.Select(p => Pending(p)).ToArray()));
			case "/friend/pending/answer":
				return AnswerPending(request, request.Get("user_id"), request.Get("action") == "accept");
			case "/bot/search":
				return SearchPlayers(request.Get("user_id"), request.Get("nickname"));
			case "/bot/show":
				return ObjectOf("bot", BotDetail(request.Get("user_id")));
			case "/dorbetor/invite_create":
				return CreateInvite();
			case "/present/ids":
				return IdsOf(mReceivedPresentIds);
			case "/present/receive":
				return ReceivePresent(request.Get("present_id"));
			case "/message/ids":
				return MessageIds();
			case "/message/show":
				return ObjectOf("message", FindMessage(request.Get("message_id")).DeepClone());
			case "/message/read":
				return ReadMessages(request, new List<JsonObject> { FindMessage(request.Get("message_id")) }, false);
			case "/message/readall":
				return ReadMessages(request, mMessages.Where(m => !(bool)m["is_read"] && (string)m["container"] != "trash").ToList(), true);
			case "/message/delete":
				return DeleteMessage(request, FindMessage(request.Get("message_id")));
			case "/login/user/settings":
				return ObjectOf("settings", mSettings.DeepClone());
			case "/login/user/edit_settings":
				return EditSettings(request.Get("settings"));
			case "/login/user/migration":
				return MigrationIDReply();
			case "/login/user/migration/out":
				return MigrateOut(request.Get("migration_id"), request.Get("password"));
			default:
				return MigrateIn(request.Get("migration_id"), request.Get("password"));
			}
		}

		// The account belongs to the user: a new user starts from data/account.json.
		void LoadAccount()
		{
			LoginBlock();
			if (mAccountLogin == mLogin)
			{
				return;
			}
			mAccountLogin = mLogin;
			mAccount = (JsonObject)ReadData("account.json");
			foreach (JsonNode item in ((JsonObject)mAccount["shop_items"]).Select(i => i.Value).Concat(((JsonObject)mAccount["presents"]).Select(p => p.Value)).Concat((JsonArray)mAccount["messages"]))
			{
				FillContent(item["content"]);
			}
			mPlayers.Clear();
			foreach (JsonNode player in (JsonArray)mAccount["players"])
			{
				mPlayers[(string)player["user"]["id"]] = (JsonObject)player;
			}
			mFriendIds.Clear();
			mFriendIds.AddRange(((JsonArray)mAccount["friends"]).Select(id => (string)id));
			mPendings.Clear();
			mPendings.AddRange(((JsonArray)mAccount["pendings"]).Select(p => (JsonObject)p.DeepClone()));
			mReceivedPresentIds.Clear();
			mMessages.Clear();
			mMessages.AddRange(((JsonArray)mAccount["messages"]).Select(m => (JsonObject)m.DeepClone()));
			mPaidOrders.Clear();
			mSettings = (JsonObject)mAccount["settings"].DeepClone();
			mMigrationID = null;
			mMigrationPassword = null;
		}

		// The client reads every list of a content, so an empty one is sent as [].
		static void FillContent(JsonNode content)
		{
			foreach (string list in new[] { "inventories", "monsters", "materials" })
			{
				if (content != null && content[list] == null)
				{
					content[list] = new JsonArray();
				}
			}
		}

		// What the client keeps of a reply, under the URL it asks it with.
		void AddUpdate(ApiRequest request, string pathAndQuery, JsonNode content)
		{
			JsonObject update = new JsonObject();
			update["uri"] = Root + "1.0" + pathAndQuery;
			update["content"] = content;
			// The client reads all three times; a null expiry keeps the reply until the next update.
			update["created_at"] = Timestamp(DateTime.UtcNow);
			update["updated_at"] = Timestamp(DateTime.UtcNow);
			update["expire_at"] = null;
			request.updates.Add(update);
		}

		void AddContent(JsonNode content)
		{
			if (content == null)
			{
				return;
			}
			foreach (KeyValuePair<string, string> field in kLoginFieldOfContent)
			{
				if (content[field.Key] != null)
				{
					mLogin[field.Value] = (int)mLogin[field.Value] + (int)content[field.Key];
				}
			}
			if (content["inventories"] != null)
			{
				foreach (JsonNode inventory in (JsonArray)content["inventories"])
				{
					AddInventory((string)inventory["master_id"], (int)inventory["count"]);
				}
			}
		}

		void AddInventory(string masterID, int count)
		{
			JsonArray inventories = (JsonArray)mLogin["inventories"];
			JsonNode owned = inventories.FirstOrDefault(i => (string)i["master_id"] == masterID);
			if (owned == null)
			{
				owned = new JsonObject { ["master_id"] = masterID, ["count"] = 0 };
				inventories.Add(owned);
			}
			if ((int)owned["count"] + count < 0)
			{
				throw new ApiException(400, "The user has not enough " + masterID + ".");
			}
			owned["count"] = (int)owned["count"] + count;
		}

		// A paid store order adds its stones once.
		JsonNode PurchaseStones(string purchaseData, string purchasedStone)
		{
			string orderID = (string)JsonNode.Parse(purchaseData)["orderId"];
			if (!mPaidOrders.Add(orderID))
			{
				throw new ApiException(400, "The order " + orderID + " is already paid.");
			}
			mLogin["stone"] = (int)mLogin["stone"] + int.Parse(purchasedStone);
			return new JsonObject();
		}

		JsonNode PurchaseShopItem(string shopID, int count)
		{
			JsonNode item = mAccount["shop_items"][shopID];
			if (item == null)
			{
				throw new ApiException(404, "No shop item " + shopID + ".");
			}
			int price = (int)item["price"] * count;
			if ((int)mLogin["stone"] < price)
			{
				throw new ApiException(400, "The user has not enough stones.");
			}
			mLogin["stone"] = (int)mLogin["stone"] - price;
			JsonObject content = new JsonObject();
			foreach (KeyValuePair<string, JsonNode> field in (JsonObject)item["content"])
			{
				content[field.Key] = field.Value is JsonArray ? field.Value.DeepClone() : (int)field.Value * count;
			}
			if (content["inventories"] != null)
			{
				foreach (JsonNode inventory in (JsonArray)content["inventories"])
				{
					inventory["count"] = (int)inventory["count"] * count;
				}
			}
			AddContent(content);
			return ObjectOf("content", content);
		}

		// What one restoring item gives back, as the client's InventoryManager counts it.
		static readonly Dictionary<string, int> kStaminaOfItem = new Dictionary<string, int> { { "IN0001", 20 }, { "IN0002", 40 }, { "IN0003", 60 } };
		static readonly Dictionary<string, int> kBattlePointsOfItem = new Dictionary<string, int> { { "IN0004", 1 }, { "IN0006", 3 } };

		JsonNode UseInventories(string inventories)
		{
			foreach (JsonNode inventory in (JsonArray)JsonNode.Parse(inventories))
			{
				string masterID = (string)inventory["master_id"];
				int count = (int)inventory["count"];
				AddInventory(masterID, -count);
				if (kStaminaOfItem.ContainsKey(masterID))
				{
					PayPoints("stamina_point", "stamina_start", "stamina_max", "stamina_interval", -kStaminaOfItem[masterID] * count);
				}
				if (kBattlePointsOfItem.ContainsKey(masterID))
				{
					PayPoints("battle_point", "battle_start", "battle_max", "battle_interval", -kBattlePointsOfItem[masterID] * count);
				}
			}
			return new JsonObject();
		}

		JsonObject Player(string userID)
		{
			JsonObject player;
			if (userID == null || !mPlayers.TryGetValue(userID, out player))
			{
				throw new ApiException(404, "No user has the id " + userID + ".");
			}
			return player;
		}

		JsonNode Friendship(string userID)
		{
			if (!mFriendIds.Contains(userID))
			{
				throw new ApiException(404, userID + " is not a friend.");
			}
			return Player(userID).DeepClone();
		}

		JsonObject FindPending(string userID)
		{
			JsonObject pending = mPendings.FirstOrDefault(p => (string)p["user_id"] == userID);
			if (pending == null)
			{
				throw new ApiException(404, "No friend request with " + userID + ".");
			}
			return pending;
		}

		JsonNode Pending(JsonObject pending)
		{
			JsonObject player = Player((string)pending["user_id"]);
			JsonObject result = new JsonObject();
			result["request"] = (string)pending["request"];
			result["user"] = player["user"].DeepClone();
			result["leader_monster"] = player["leader_monster"].DeepClone();
			return result;
		}

		// The friend list and the request list that an answer changed go back as updates; a refused request has none.
		void AddFriendUpdates(ApiRequest request)
		{
			AddUpdate(request, "/friend/ids.json", IdsOf(mFriendIds));
			AddUpdate(request, "/friend/pending/ids.json", IdsOf(mPendings.Select(p => (string)p["user_id"])));
		}

		JsonNode RequestFriend(ApiRequest request, string userID)
		{
			Player(userID);
			if (mFriendIds.Contains(userID) || mPendings.Any(p => (string)p["user_id"] == userID) || mFriendIds.Count >= (int)mLogin["friend_max"])
			{
				return ObjectOf("succeed", false);
			}
			mPendings.Add(new JsonObject { ["user_id"] = userID, ["request"] = "sent" });
			AddFriendUpdates(request);
			return ObjectOf("succeed", true);
		}

		JsonNode DeleteFriend(ApiRequest request, string userID)
		{
			Friendship(userID);
			mFriendIds.Remove(userID);
			AddFriendUpdates(request);
			return new JsonObject();
		}

		JsonNode AnswerPending(ApiRequest request, string userID, bool accepts)
		{
			JsonObject pending = FindPending(userID);
			if ((string)pending["request"] != "received")
			{
				throw new ApiException(400, "The request to " + userID + " is the user's own.");
			}
			if (accepts && mFriendIds.Count >= (int)mLogin["friend_max"])
			{
				return ObjectOf("succeed", false);
			}
			mPendings.Remove(pending);
			if (accepts)
			{
				mFriendIds.Add(userID);
			}
			AddFriendUpdates(request);
			return ObjectOf("succeed", true);
		}

		JsonNode SearchPlayers(string userID, string nickname)
		{
			JsonArray bots = new JsonArray();
			foreach (JsonObject player in mPlayers.Values)
			{
				if ((userID != null && (string)player["user"]["id"] == userID) || (nickname != null && ((string)player["user"]["nickname"]).Contains(nickname)))
				{
					bots.Add(Bot(player));
				}
			}
			return ObjectOf("bots", bots);
		}

		// A player as the user sees it: its leader, and whether it is a friend or has a request with the user.
		JsonObject Bot(JsonObject player)
		{
			string id = (string)player["user"]["id"];
			JsonObject pending = mPendings.FirstOrDefault(p => (string)p["user_id"] == id);
			JsonObject bot = new JsonObject();
			bot["user"] = player["user"].DeepClone();
			bot["leader_monster"] = player["leader_monster"].DeepClone();
			bot["is_friend"] = mFriendIds.Contains(id);
			bot["pending"] = pending == null ? null : (string)pending["request"];
			return bot;
		}

		// A player's detail: its team is its leader alone.
		JsonNode BotDetail(string userID)
		{
			JsonObject bot = Bot(Player(userID));
			string leaderID = (string)bot["leader_monster"]["id"];
			bot["team"] = new JsonObject { ["number"] = 1, ["friend_index"] = 0, ["leader_monster_id"] = leaderID, ["monster_ids"] = new JsonArray(leaderID) };
			bot["monsters"] = new JsonArray(bot["leader_monster"].DeepClone());
			return bot;
		}

		JsonNode CreateInvite()
		{
			JsonObject result = (JsonObject)mAccount["invite"].DeepClone();
			result["invite_code"] = mLogin["invitation_code"].ToString();
			return result;
		}

		// The ids of the presents that the user has received; a present is received once.
		JsonNode ReceivePresent(string presentID)
		{
			JsonNode present = presentID == null ? null : mAccount["presents"][presentID];
			if (present == null)
			{
				throw new ApiException(404, "No present " + presentID + ".");
			}
			if (mReceivedPresentIds.Contains(presentID))
			{
				throw new ApiException(400, "The present " + presentID + " is already received.");
			}
			mReceivedPresentIds.Add(presentID);
			AddContent(present["content"]);
			return present.DeepClone();
		}

		JsonObject FindMessage(string messageID)
		{
			JsonObject message = mMessages.FirstOrDefault(m => (string)m["id"] == messageID);
			if (message == null)
			{
				throw new ApiException(404, "No message " + messageID + ".");
			}
			return message;
		}

		JsonNode MessageIds()
		{
			List<JsonObject> inbox = mMessages.Where(m => (string)m["container"] != "trash").ToList();
			JsonObject result = IdsOf(inbox.Select(m => (string)m["id"]));
			result["unread_ids"] = IdsOf(inbox.Where(m => !(bool)m["is_read"]).Select(m => (string)m["id"]))["ids"].DeepClone();
			return result;
		}

		void AddMessageUpdate(ApiRequest request, JsonObject message)
		{
			AddUpdate(request, "/message/show.json?message_id=" + (string)message["id"], ObjectOf("message", message.DeepClone()));
		}

		// Reading a message gives its content the first time.
		JsonNode ReadMessages(ApiRequest request, List<JsonObject> messages, bool all)
		{
			JsonArray contents = new JsonArray();
			foreach (JsonObject message in messages)
			{
				if (!(bool)message["is_read"] && message["content"] != null)
				{
					AddContent(message["content"]);
					contents.Add(message["content"].DeepClone());
				}
				message["is_read"] = true;
				AddMessageUpdate(request, message);
			}
			if (all)
			{
				return ObjectOf("contents", contents);
			}
			return ObjectOf("content", contents.Count > 0 ? contents[0].DeepClone() : null);
		}

		JsonNode DeleteMessage(ApiRequest request, JsonObject message)
		{
			message["container"] = "trash";
			message["is_trash"] = true;
			AddMessageUpdate(request, message);
			return new JsonObject();
		}

		JsonNode EditSettings(string settings)
		{
			JsonObject edited = (JsonObject)JsonNode.Parse(settings);
			foreach (KeyValuePair<string, JsonNode> field in edited)
			{
				if (field.Key != "updated_at")
				{
					mSettings[field.Key] = field.Value == null ? null : field.Value.DeepClone();
				}
			}
			mSettings["updated_at"] = Timestamp(DateTime.UtcNow);
			return ObjectOf("settings", mSettings.DeepClone());
		}

		JsonNode MigrationIDReply()
		{
			if (mMigrationID == null)
			{
				mMigrationID = (string)mLogin["user"]["id"] + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant();
			}
			return ObjectOf("migration_id", mMigrationID);
		}

		JsonNode MigrateOut(string migrationID, string password)
		{
			if (mMigrationID == null || migrationID != mMigrationID || string.IsNullOrEmpty(password))
			{
				throw new ApiException(400, "No migration ID " + migrationID + ".");
			}
			mMigrationPassword = password;
			return new JsonObject();
		}

		// The user moves to the device that asked: a new uiid and token, so the old device's ones no longer log in.
		JsonNode MigrateIn(string migrationID, string password)
		{
			if (mMigrationPassword == null || migrationID != mMigrationID || password != mMigrationPassword)
			{
				throw new ApiException(400, "The migration ID or password is wrong.");
			}
			mMigrationID = null;
			mMigrationPassword = null;
			Uiid = Guid.NewGuid().ToString("N");
			AccessToken = Guid.NewGuid().ToString("N");
			JsonObject result = LoginBlock();
			result["uiid"] = Uiid;
			result["access_token"] = AccessToken;
			return result;
		}
	}
}
