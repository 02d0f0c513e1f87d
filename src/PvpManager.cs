/*
 * Lazily created singleton that runs the PvP server calls: opponent and NPC lists, entering a
 * match, box lottery lists and draws, the daily ranking list and rewards, and deck upload. Each
 * reply is parsed with LitJson and its "pvp" object unwrapped; the result goes to success, while a
 * missing object, a failed "succeed" or a network error usually ends in an alert and then cancel.
 * A progress ID and an unused flag live in the current profile's preferences: a player list fetch
 * sets them, EnterLabyrinth clears them on any server reply, and GetEntryTicketCount counts a
 * pending ID as one more entry. The opponent or NPC list must be fetched before EnterLabyrinth,
 * which looks the chosen entry up in those cached arrays. Rank tables and ranking classes are
 * lookup dictionaries rebuilt from server rows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class PvpManager
{
	/// <summary>
	/// Last player list from GetOpponentList; null until a successful fetch, and in that case
	/// GetOpponent returns null.
	/// </summary>
	private PvpOpponentJSON[] cachedOpponents;
	private PvpOpponentJSON[] cachedNpcs;
	private Dictionary<int, PvpRankTableJSON> rankTables = new Dictionary<int, PvpRankTableJSON>();
	private Dictionary<int, PvpDailyRankingClassJSON> rankingClasses = new Dictionary<int, PvpDailyRankingClassJSON>();
	/// <summary>
	/// Assigned only in GetInstance on first use and never reset.
	/// </summary>
	private static PvpManager instance = null;

	public static PvpManager GetInstance()
	{
		if (instance == null)
		{
			instance = new PvpManager();
		}
		return instance;
	}

	/// <summary>
	/// Stored in the current profile's preferences. With no profile it reads as empty and writes
	/// are dropped. The setter keeps the old value in pvpPrevProgressID and does not save, so
	/// callers call Save themselves.
	/// </summary>
	public string progressID
	{
		get
		{
			var profile = ProfileManager.GetInstance().currentProfile;
			if (profile != null)
			{
				return profile.preferences.pvpProgressID;
			}
			return string.Empty;
		}
		private set
		{
			var profile = ProfileManager.GetInstance().currentProfile;
			if (profile != null)
			{
				profile.preferences.pvpPrevProgressID = profile.preferences.pvpProgressID;
				profile.preferences.pvpProgressID = value;
				// Local time shifted by the server offset, stored as a string in
				// DateTime.ToString's current-culture format.
				profile.preferences.pvpProgressIDLastUpdated = (DateTime.Now + PLNetworkManager.serverTimeDifference).ToString();
			}
		}
	}

	/// <summary>
	/// True between a successful player list fetch that issued a progress ID and the EnterLabyrinth
	/// reply that spends it; false when there is no profile.
	/// </summary>
	public bool ticketUnused
	{
		get
		{
			var profile = ProfileManager.GetInstance().currentProfile;
			if (profile != null)
			{
				return profile.preferences.pvpTicketUnused;
			}
			return false;
		}
		private set
		{
			var profile = ProfileManager.GetInstance().currentProfile;
			if (profile != null)
			{
				profile.preferences.pvpTicketUnused = value;
			}
		}
	}

	/// <summary>
	/// Rebuilds the table keyed by rank; when two rows share a rank the later one wins, so ranks 3,
	/// 3 keep the second row.
	/// </summary>
	public void PopulateRankTables(PvpRankTableJSON[] rows)
	{
		rankTables.Clear();
		foreach (var row in rows)
		{
			if (!rankTables.ContainsKey(row.rank))
			{
				rankTables.Add(row.rank, row);
			}
			else
			{
				rankTables[row.rank] = row;
			}
		}
	}

	public PvpRankTableJSON GetRankTable(int rank)
	{
		if (rankTables.ContainsKey(rank))
		{
			return rankTables[rank];
		}
		return null;
	}

	/// <summary>
	/// Same rebuild as PopulateRankTables, keyed by sortorder, later duplicates replacing earlier
	/// ones.
	/// </summary>
	public void PopulateRankingClasses(PvpDailyRankingClassJSON[] rows)
	{
		rankingClasses.Clear();
		foreach (var row in rows)
		{
			if (!rankingClasses.ContainsKey(row.sortorder))
			{
				rankingClasses.Add(row.sortorder, row);
			}
			else
			{
				rankingClasses[row.sortorder] = row;
			}
		}
	}

	public PvpDailyRankingClassJSON GetRankingClass(int sortorder)
	{
		if (rankingClasses.ContainsKey(sortorder))
		{
			return rankingClasses[sortorder];
		}
		return null;
	}

	/// <summary>
	/// Linear scan over the dictionary values returning the first name match, or null if none
	/// matches.
	/// </summary>
	public PvpDailyRankingClassJSON FindRankingClassForName(string name)
	{
		foreach (var rankingClass in rankingClasses.Values)
		{
			if (rankingClass.name == name)
			{
				return rankingClass;
			}
		}
		return null;
	}

	/// <summary>
	/// The response must be a JSON object; its "message" field becomes the alert body, or an empty
	/// body if absent. Pressing the button plays the confirm sound, then runs didFinishDelegate if
	/// given.
	/// </summary>
	public void HandleConnectionError(string response, string buttonText = "OK", Action didFinishDelegate = null)
	{
		var jsonResp = JsonMapper.ToObject(response);
		var jsonText = jsonResp.Keys.Contains("message") ? (string)jsonResp["message"] : string.Empty;
		ABGAlertView.Show("通信エラー",
			string.Format("{0}", jsonText)
			, buttonText, (Action)(() =>
			{
				if (AudioManager.GetInstance() != null)
				{
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				if (didFinishDelegate != null)
				{
					didFinishDelegate();
				}
			}),
			true, 0);
	}

	public void GetOpponentList(bool isNpc, bool useCache, Action<PvpOpponentJSON[]> success, Action cancel)
	{
		NetworkRequest req = null;
		if (isNpc)
		{
			req = PLNetworkManager.Instance.PvpNpcListRequest(useCache);
		}
		else
		{
			// The stored progress ID is sent only while it is still unspent; otherwise null is
			// sent.
			req = PLNetworkManager.Instance.PvpListRequest(ticketUnused ? progressID : null, useCache);
		}
		req.Send((ret) =>
		{
			JsonData resp = JsonMapper.ToObject(ret.result);
			if (resp.Keys.Contains("pvp"))
			{
				// Re-parses the "pvp" member so the checks below work on it as a standalone
				// object.
				resp = JsonMapper.ToObject(resp["pvp"].ToJson());
				if (resp.Keys.Contains("succeed"))
				{
					var succeed = (bool)resp["succeed"];
					if (succeed)
					{
						if (isNpc)
						{
							this.cachedNpcs = JsonMapper.ToObject<PvpOpponentJSON[]>(resp["opponents"].ToJson());
							ProfileManager.GetInstance().UpdateProfile(() =>
							{
								success(this.cachedNpcs);
							});
						}
						else
						{
							// Flag and ID are set and saved before the list is cached and success
							// runs; the progressID setter also moves the old ID into the previous
							// slot.
							this.ticketUnused = true;
							this.progressID = resp["progress_id"].ToString();
							ProfileManager.GetInstance().Save();
							this.cachedOpponents = JsonMapper.ToObject<PvpOpponentJSON[]>(resp["opponents"].ToJson());
							// success runs only after UpdateProfile invokes its completion
							// callback.
							ProfileManager.GetInstance().UpdateProfile(() =>
							{
								success(this.cachedOpponents);
							});

						}
						return;
					}
					else if (!isNpc)
					{
						// An explicit failure for a player list drops the pending ID and saves,
						// then falls through to the error alert; a reply without "succeed" leaves
						// the stored state as it was.
						this.ticketUnused = false;
						this.progressID = null;
						ProfileManager.GetInstance().Save();
					}

				}
				// Reached when "succeed" is false or missing; the alert's button then calls
				// cancel.
				HandleConnectionError(resp.ToJson(), "OK",cancel);
			}
			else
			{
				cancel();
			}
		}, (err) =>
		{
			ABGAlertView.Show("通信エラー",
				"対戦相手を取得できませんでした。", "OK", (Action)(() =>
			 {
				 if (AudioManager.GetInstance() != null)
				 {
					 AudioManager.GetInstance().PlaySE("MenuConfirm");
				 }
				 cancel();
			 }),
				 true, 0);
		}, null);
	}

	public PvpOpponentJSON GetOpponent(string opponentUserID)
	{
		if (cachedOpponents == null)
		{
			return null;
		}
		// Array.Find yields null when no user_id matches.
		return Array.Find(cachedOpponents, a => a.user_id == opponentUserID);
	}

	public PvpOpponentJSON GetNpc(string npcLvID)
	{
		if (cachedNpcs == null)
		{
			return null;
		}
		// npclv_id is compared as a string, so EnterLabyrinth passes the NPC level ID through its
		// opponentUserID argument.
		return Array.Find(cachedNpcs, a => a.npclv_id.ToString() == npcLvID);
	}

	public int GetEntryTicketCount()
	{
		var inventoryID = ApplicationManager.GetInstance().GetPvpEntryTicketInventoryID();
		var inventoryCount = ProfileManager.GetInstance().currentProfile.GetInventoryCount(inventoryID);
		// A pending unspent progress ID counts as one extra entry: 2 in inventory plus a pending
		// ID gives 3.
		if (!string.IsNullOrEmpty(progressID) && ticketUnused)
		{
			inventoryCount++;
		}
		return inventoryCount;
	}

	[Obsolete]
	public int GetGachaTicketCount()
	{
		var inventoryID = ApplicationManager.GetInstance().GetPvpGachaTicketInventoryID();
		var inventoryCount = ProfileManager.GetInstance().currentProfile.GetInventoryCount(inventoryID);
		return inventoryCount;
	}

	public void EnterLabyrinth(string opponentUserID, bool isNpc, Action<string> success, Action cancel)
	{
		PvpOpponentJSON opponet = null;
		if (isNpc)
		{
			opponet = GetNpc(opponentUserID);
		}
		else
		{
			opponet = GetOpponent(opponentUserID);
		}
		if (opponet == null)
		{
			// An unknown opponent sends no request; cancel is handed to ABGActionDelay with delay
			// 0 instead of being called directly.
			ABGActionDelay.Action(0).Play(cancel);
			return;
		}

		NetworkRequest request = null;
		if (isNpc)
		{
			request = PLNetworkManager.Instance.PvpNpcEnterRequest(progressID, opponentUserID);
		}
		else
		{
			// The profile's deck index plus one is sent, so index 0 goes out as deck 1.
			var deckId = ProfileManager.GetInstance().currentProfile.monsterDeckIndex + 1;
			// The eight slots take the opponent's monster IDs in order; slots past the array or
			// null entries send null, so five monsters leave slots 6 to 8 null.
			var player_monster_1 = opponet.monsters.Length >= 1 && opponet.monsters[0] != null ? opponet.monsters[0].id : null;
			var player_monster_2 = opponet.monsters.Length >= 2 && opponet.monsters[1] != null ? opponet.monsters[1].id : null;
			var player_monster_3 = opponet.monsters.Length >= 3 && opponet.monsters[2] != null ? opponet.monsters[2].id : null;
			var player_monster_4 = opponet.monsters.Length >= 4 && opponet.monsters[3] != null ? opponet.monsters[3].id : null;
			var player_monster_5 = opponet.monsters.Length >= 5 && opponet.monsters[4] != null ? opponet.monsters[4].id : null;
			var player_monster_6 = opponet.monsters.Length >= 6 && opponet.monsters[5] != null ? opponet.monsters[5].id : null;
			var player_monster_7 = opponet.monsters.Length >= 7 && opponet.monsters[6] != null ? opponet.monsters[6].id : null;
			var player_monster_8 = opponet.monsters.Length >= 8 && opponet.monsters[7] != null ? opponet.monsters[7].id : null;
			request = PLNetworkManager.Instance.PvpEnterRequest(progressID, deckId, opponentUserID,
				player_monster_1, player_monster_2, player_monster_3, player_monster_4, player_monster_5, player_monster_6, player_monster_7, player_monster_8);
		}
		request.Send((ret) =>
		{
			// The ID is captured before clearing. Any server reply, even a failure, spends the
			// entry and saves, and success receives the captured ID.
			var progressID = this.progressID;
			this.ticketUnused = false;
			this.progressID = null;
			ProfileManager.GetInstance().Save();
			JsonData resp = JsonMapper.ToObject(ret.result);
			if (resp.Keys.Contains("pvp"))
			{
				resp = JsonMapper.ToObject(resp["pvp"].ToJson());
				if (resp.Keys.Contains("succeed") && (bool)resp["succeed"])
				{
					success(progressID);
				}
				else
				{
					HandleConnectionError(resp.ToJson(), "OK", cancel);
				}
			}
			else
			{
				cancel();
			}
		}, (err) =>
		{
			// On a network error the progress ID is kept; the request is recorded with a null
			// response when the lobby's labyrinth tab group exists.
			if (LobbyUIController.GetInstance() != null && LobbyUIController.GetInstance().mLabyrinthTabGroup != null)
			{
				LobbyUIController.GetInstance().mLabyrinthTabGroup.RecordLastEnterLabyrinthResponse(request, null);
			}
			ABGAlertView.Show("通信エラー",
			"闘技場に入れませんでした。", "OK", (Action)(() =>
			{
				if (AudioManager.GetInstance() != null)
				{
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				cancel();
			}),
				true, 0);
		}, null);
	}

	/**
	 * @param levelsToReload 指定したレベルの情報のみサーバーから再取得するIDを指定する
	 */
	public void GetLotteryList(List<string> levelsToReload, bool useCache, Action<List<PvpLotteryListJSON>> success, Action cancel)
	{
		// Null is treated as "no specific levels".
		if(levelsToReload == null){
			levelsToReload = new List<string>();
		}
		NetworkRequest request = PLNetworkManager.Instance.PvpLotteryListRequest(levelsToReload.ToArray(), useCache);
		request.Send((ret) =>
		{
			JsonData resp = JsonMapper.ToObject(ret.result);
			if (resp.Keys.Contains("pvp"))
			{
				resp = JsonMapper.ToObject(resp["pvp"].ToJson());
				if (resp.Keys.Contains("list_lottery"))
				{
					// The same list is cleared and refilled with levels whose prizes total zero
					// items or none with rank_id 1. Level 2 with 5 items but none of rank 1 adds
					// "2". Those levels are requested again without cache, repeating while any
					// level fails the check; the earlier list is dropped and only the final reply
					// reaches success.
					levelsToReload.Clear();
					var lotteryList = JsonMapper.ToObject<List<PvpLotteryListJSON>>(resp["list_lottery"].ToJson());
					foreach (var lottery in lotteryList)
					{
						var inventory = 0;
						var higher = 0;
						foreach (var rank in lottery.list)
						{
							inventory += rank.number;
							if (rank.rank_id == 1)
							{
								higher += rank.number;
							}
						}
						if (inventory < 1 || higher < 1)
						{
							levelsToReload.Add(lottery.level.ToString());
						}
					}
					if (levelsToReload.Count >= 1)
					{
						GetLotteryList(levelsToReload, false, success, cancel);
					}
					else
					{
						success(lotteryList);
					}
					return;
				}
				else
				{
					HandleConnectionError(resp.ToJson(), "OK", cancel);
				}
			}
			else
			{
				cancel();
			}
		}, (err) =>
		{
			ABGAlertView.Show("通信エラー"
				, "BOXガチャの内容を取得できませんでした。", "OK", (Action)(() =>
				{
					if (AudioManager.GetInstance() != null)
					{
						AudioManager.GetInstance().PlaySE("MenuConfirm");
					}
					cancel();
				}),
				true, 0);
		}, null);
	}

	/// <summary>
	/// Asks the server to draw count times from the box at level; success gets the drawn entries
	/// only after the profile update completes.
	/// </summary>
	public void DrawLottery(int level, int count, Action<PvpLotteryJSON[]> success, Action cancel)
	{
		NetworkRequest request = PLNetworkManager.Instance.PvpLotteryDrawRequest(level, count);
		request.Send((ret) =>
		{
			JsonData resp = JsonMapper.ToObject(ret.result);
			if (resp.Keys.Contains("pvp"))
			{
				resp = JsonMapper.ToObject(resp["pvp"].ToJson());
				if (resp.Keys.Contains("draw_lottery"))
				{
					var draw_lottery = JsonMapper.ToObject<PvpLotteryJSON[]>(resp["draw_lottery"].ToJson());
					ProfileManager.GetInstance().UpdateProfile(() =>
					{
						success(draw_lottery);
					});
				}
				else
				{
					HandleConnectionError(resp.ToJson(), "OK", cancel);
				}
			}
			else
			{
				cancel();
			}
		}, (err) =>
		{
			ABGAlertView.Show("通信エラー"
				, "BOXガチャを引けませんでした。", "OK", (Action)(() =>
				{
					if (AudioManager.GetInstance() != null)
					{
						AudioManager.GetInstance().PlaySE("MenuConfirm");
					}
					cancel();
				}),
				true, 0);
		}, null);
	}

	public void GetDailyRankingList(bool useCache, Action<PvpDailyRankingListJSON> success, Action cancel)
	{
		NetworkRequest req = PLNetworkManager.Instance.PvpDrListRequest(useCache);
		req.Send((ret) =>
		{
			JsonData resp = JsonMapper.ToObject(ret.result);
			if (resp.Keys.Contains("pvp"))
			{
				var dailyRankingList = JsonMapper.ToObject<PvpDailyRankingListJSON>(resp["pvp"].ToJson());
				success(dailyRankingList);
			}
			else
			{
				// A reply without "pvp" still calls success, with null rather than cancel, so
				// callers must handle null.
				success(null);
			}
		}, (err) =>
		{
			ABGAlertView.Show("通信エラー"
				, "闘技場のデイリーランキングを取得できませんでした。", "OK", (Action)(() =>
				{
					if (AudioManager.GetInstance() != null)
					{
						AudioManager.GetInstance().PlaySE("MenuConfirm");
					}
					cancel();
				}),
				true, 0);
		}, null);
	}

	/**
	 * デイリーランキング報酬一覧取得API
	 */
	public void GetDailyRankingRewards(Action<List<PvpDailyRankingRewardJSON>> success, Action cancel)
	{
		NetworkRequest req = PLNetworkManager.Instance.PvpDrReceiveRequest();
		req.Send((ret) =>
		{
			JsonData resp = JsonMapper.ToObject(ret.result);
			// Both "pvp" and its "dr_receive" member are required; otherwise success gets null.
			if (resp.Keys.Contains("pvp") && resp["pvp"].Keys.Contains("dr_receive"))
			{
				var pvpDailyRankings = JsonMapper.ToObject<PvpDailyRankingRewardJSON[]>(resp["pvp"]["dr_receive"].ToJson());
				success(new List<PvpDailyRankingRewardJSON>(pvpDailyRankings));
			}
			else
			{
				success(null);
			}
		}, (err) =>
		{
			ABGAlertView.Show("通信エラー"
				, "闘技場のデイリーランキング報酬を取得できませんでした。", "OK", (Action)(() =>
				{
					if (AudioManager.GetInstance() != null)
					{
						AudioManager.GetInstance().PlaySE("MenuConfirm");
					}
					cancel();
				}),
				true, 0);
		}, null);
	}

	public void UpdateDeck(Action success, Action cancel)
	{
		var profile = ProfileManager.GetInstance().currentProfile;
		// Same slot mapping as EnterLabyrinth, read from the profile's PvP deck list: missing or
		// null entries send null.
		var player_monster_1 = profile.pvp.deck.monsters.Count >= 1 && profile.pvp.deck.monsters[0] != null ? profile.pvp.deck.monsters[0].id : null;
		var player_monster_2 = profile.pvp.deck.monsters.Count >= 2 && profile.pvp.deck.monsters[1] != null ? profile.pvp.deck.monsters[1].id : null;
		var player_monster_3 = profile.pvp.deck.monsters.Count >= 3 && profile.pvp.deck.monsters[2] != null ? profile.pvp.deck.monsters[2].id : null;
		var player_monster_4 = profile.pvp.deck.monsters.Count >= 4 && profile.pvp.deck.monsters[3] != null ? profile.pvp.deck.monsters[3].id : null;
		var player_monster_5 = profile.pvp.deck.monsters.Count >= 5 && profile.pvp.deck.monsters[4] != null ? profile.pvp.deck.monsters[4].id : null;
		var player_monster_6 = profile.pvp.deck.monsters.Count >= 6 && profile.pvp.deck.monsters[5] != null ? profile.pvp.deck.monsters[5].id : null;
		var player_monster_7 = profile.pvp.deck.monsters.Count >= 7 && profile.pvp.deck.monsters[6] != null ? profile.pvp.deck.monsters[6].id : null;
		var player_monster_8 = profile.pvp.deck.monsters.Count >= 8 && profile.pvp.deck.monsters[7] != null ? profile.pvp.deck.monsters[7].id : null;
		NetworkRequest request = PLNetworkManager.Instance.PvpDeckRequest(player_monster_1, player_monster_2, player_monster_3, player_monster_4, player_monster_5,
			player_monster_6, player_monster_7, player_monster_8);
		request.Send((ret) =>
		{
			JsonData resp = JsonMapper.ToObject(ret.result);
			if (resp.Keys.Contains("pvp"))
			{
				resp = JsonMapper.ToObject(resp["pvp"].ToJson());
				// The deck counts as saved only when "succeed" is present and true; otherwise the
				// server message is shown and cancel follows.
				if (resp.Keys.Contains("succeed") && (bool)resp["succeed"])
				{
					success();
				}
				else
				{
					HandleConnectionError(resp.ToJson(), "OK", cancel);
				}
			}
			else
			{
				cancel();
			}
		}, (err) =>
		{
			ABGAlertView.Show("通信エラー"
				, "闘技場デッキを更新できませんでした。", "OK", (Action)(() =>
				{
					if (AudioManager.GetInstance() != null)
					{
						AudioManager.GetInstance().PlaySE("MenuConfirm");
					}
					cancel();
				}),
				true, 0);
		}, null);
	}
}
