/*
 * These tests boot a GameSession to the lobby, start manager requests whose replies come back
 * through callbacks, and block in GameSession.Await on a predicate before asserting on manager
 * state, the session's server state or CurrentProfile. The string given to Await names the
 * endpoints or widget being waited for. Scene tests build their GameObjects by hand: Widget adds a
 * child, Part also stores it in its owner's serialized field, and Prefab with Asset turn a
 * hierarchy into an asset loaded through FrameLoop.loadResource. Dialog, LoginBonusPrefab,
 * PvpRankingRewardPrefab and PlaceLobbyScene compose these into the lobby's prefabs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using Xunit;
using static GameSession;

// The lobby's start-up checks, the world map, locked event regions and traversal events, news and announcements, helper rewards and the login bonus.
public class LobbyTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance of the class for each Fact, so every test gets its own session,
	/// and Dispose ends it after that test.
	/// </summary>
	readonly GameSession mSession = new GameSession();

	public void Dispose()
	{
		mSession.Dispose();
	}

	// The lobby's controller without its screen: Start (InitLobbyUI) needs the scene's widgets, so it is kept from running.
	static LobbyUIController PlaceLobbyController()
	{
		LobbyUIController lobby = new GameObject("LobbyUIController").AddComponent<LobbyUIController>();
		lobby.enabled = false;
		return lobby;
	}

	/// <summary>
	/// Reloads the profile and waits for its callback; tests call it after changing server state
	/// directly, so that CurrentProfile reads the new values.
	/// </summary>
	static void UpdateProfile()
	{
		bool updated = false;
		ProfileManager.GetInstance().UpdateProfile(() => updated = true);
		GameSession.Await(() => updated, "/login/user");
	}

	/// <summary>
	/// Await keeps waiting while the result is null, so a request that answers with null never
	/// counts as done.
	/// </summary>
	static RegionJSON ShowRegion(string regionID)
	{
		RegionJSON region = null;
		RegionManager.GetInstance().ShowRegionRequest(regionID, result => region = result);
		GameSession.Await(() => region != null, "/region/show " + regionID);
		return region;
	}

	static LockedRegionJSON[] LockedRegions()
	{
		LockedRegionJSON[] locked = null;
		// The failure callback substitutes an empty array, so Await ends on either outcome and a
		// failed request reads as no locked regions.
		RegionManager.GetInstance().GetLockedRegionList(list => locked = list, () => locked = new LockedRegionJSON[0]);
		GameSession.Await(() => locked != null, "/locked/region/list");
		return locked;
	}

	/// <summary>
	/// Asserting a single alert first keeps FindObjectOfType from returning one of several.
	/// </summary>
	static QUABERENAlertView OnlyAlert()
	{
		Assert.Equal(1, QUABERENAlertView.GetCountOfAlertViews());
		return UnityEngine.Object.FindObjectOfType<QUABERENAlertView>();
	}

	/// <summary>
	/// Runs the lobby's start-up calls one by one on a disabled controller: continents, the raid
	/// check, the login bonus that gates raids, and the refresh-cache check.
	/// </summary>
	[Fact]
	public void LobbyStartupChecksRunInTheirOrderAndStaleMasterDataSendsBackToTheTitle()
	{
		mSession.BootToLobby();
		LobbyUIController lobby = PlaceLobbyController();

		bool loaded = false;
		bool failed = false;
		lobby.GetContinents(() => loaded = true, () => failed = true);
		// Either callback ends the wait, so a failure shows up as the assertion on loaded rather
		// than as an endless wait.
		GameSession.Await(() => loaded || failed, "/labyrinth/traverse/list, /continent/list");
		Assert.True(loaded);
		ContinentManager continents = ContinentManager.GetInstance();
		Assert.Equal(1, continents.GetContinentCount());
		Assert.Equal("トキの大陸", continents.GetContinent("continent_1").name);
		Assert.True(continents.IsContinentForTraversalEvent("continent_1"));

		bool checkedRaid = false;
		lobby.CheckRaidEvent(() => checkedRaid = true);
		// The callback alone is not enough; the raids list, which the label ties to the
		// /region/show reply, must also have arrived.
		GameSession.Await(() => checkedRaid && lobby.GetCurrentRaids() != null, "/raid/event, /region/show");
		Assert.NotNull(lobby.GetCurrentRaidEvent());
		Assert.NotEmpty(lobby.GetCurrentRaids());
		// The raid results wait for the login bonus check of the day.
		Assert.False(lobby.IsRaidAvailable());
		bool received = false;
		// The failure callback is empty, so a failed receive would leave received false and Await
		// waiting.
		LoginBonusManager.GetInstance().ReceiveLoginBonusRequest((bonus, expired) => received = true, () => { });
		GameSession.Await(() => received, "/login/user, /loginbonus/receive");
		Assert.True(lobby.IsRaidAvailable());

		// A kept reply of a master table that the server has marked stale.
		string masterURL = NetworkRequest.GenerateUrl("/master/monster/show", Format.JSON);
		// The cached reply is stored under the request's full generated URL, the same string the
		// Refresh entry names, which is how the check matches the two.
		PlayerPrefs.SetString(masterURL, "[]");
		Refresh refresh = new Refresh();
		refresh.uri = masterURL;
		PlayerPrefs.SetString("Refresh", JsonMapper.ToJson(new Refresh[] { refresh }));
		bool continued = false;
		// The check stops instead of continuing: it removes the stale cache key and shows one
		// alert whose first button loads TitleScreen.
		lobby.CheckRefreshResponseCache(() => continued = true);
		Assert.False(continued);
		Assert.False(PlayerPrefs.HasKey(masterURL));
		OnlyAlert().DidPressButton(0);
		Assert.Equal("TitleScreen", Application.loadedLevelName);
	}

	[Fact]
	public void WorldMapFindsTheSpotOfARegionAndItsLabyrinths()
	{
		mSession.BootToLobby();
		ContinentManager continents = ContinentManager.GetInstance();

		bool listed = false;
		// The IDs must be listed first, because GetContinentRequest takes an index into that list;
		// index 0 resolves to continent_1.
		continents.UpdateContinentIdsRequest(() => listed = true, () => { });
		GameSession.Await(() => listed, "/continent/ids");
		Assert.Equal("continent_1", continents.GetContinentIDWithIndex(0));
		ContinentJSON continent = null;
		continents.GetContinentRequest(0, result => continent = result, () => { });
		GameSession.Await(() => continent != null, "/continent/show");

		// Assert.Same shows that the lookups return the object the request cached, not a new one.
		Assert.Same(continent, continents.FindContinentIncludesRegion("region_1"));
		SpotJSON spot = continents.FindSpotIncludesRegion("region_1");
		Assert.Equal("spot_1", spot.id);
		Assert.Same(spot, continents.FindSpot("spot_1"));
		// Follows the spot to its first region and checks that the region points back to the same
		// spot.
		RegionJSON region = ShowRegion(spot.region_ids[0]);
		Assert.Equal("spot_1", region.spot_id);
		Assert.Equal("101", region.labyrinths[0].id);
		Assert.Equal(5, region.labyrinths[0].stamina_cost);
	}

	[Fact]
	public void UnlockingAnEventRegionPaysItsKeyOnceAndTraversalEventsShowTheirSteps()
	{
		mSession.BootToLobby();
		bool loaded = false;
		PlaceLobbyController().GetContinents(() => loaded = true, () => { });
		GameSession.Await(() => loaded, "/labyrinth/traverse/list, /continent/list");
		// The event list (EventListViewController.Show builds its items): the traversal event's region, then the locked region with its key.
		EventListViewController events = PlaceEventList();
		bool listed = false;
		events.CreateListItems(() => listed = true, () => { });
		GameSession.Await(() => listed, "/region/show, /locked/region/list");
		// Single fails unless exactly one item carries locked-region data, so the traversal
		// event's item must have none.
		EventListItem item = events.GetComponentsInChildren<EventListItem>(true).Single(i => i.GetLockedRegionData() != null);
		LockedRegionJSON locked = item.GetLockedRegionData();
		RegionJSON region = item.GetRegionData();
		// The player holds exactly as many keys as the unlock costs, which is why the count drops
		// to zero once it is paid.
		Assert.Equal(locked.number, CurrentProfile.GetInventoryCount(locked.key));
		Assert.True(item.transform.Find("lockedContents").gameObject.activeSelf);

		// Its unlock button, then the alert's アンロック: the key is paid and the item shows the time the unlock lasts.
		item.SendMessage("DidPressUnlockButton");
		OnlyAlert().DidPressButton(0);
		UISysFontLabel remaining = item.transform.Find("remainingTimeLabel").GetComponent<UISysFontLabel>();
		// The label fills only after the unlock, the profile reload and the list refresh, so
		// waiting on its text covers all three replies.
		GameSession.Await(() => !string.IsNullOrEmpty(remaining.Text), "/locked/region/unlock, /login/user, /locked/region/list");
		Assert.Equal("あと 2時間59分", remaining.Text);
		Assert.False(item.transform.Find("lockedContents").gameObject.activeSelf);
		Assert.Equal(0, CurrentProfile.GetInventoryCount(locked.key));
		// Set to true here and cleared only by the success callback below; its staying true shows
		// the second unlock never succeeded.
		bool unlocked = true;

		// Without a key the server refuses: its message is shown, and OK cancels.
		bool cancelled = false;
		RegionManager.GetInstance().UnlockLockedRegion(region.id, () => unlocked = false, () => cancelled = true);
		// The server's refusal arrives as an alert, so the wait ends when one exists.
		GameSession.Await(() => QUABERENAlertView.GetCountOfAlertViews() > 0, "/locked/region/unlock");
		OnlyAlert().DidPressButton(0);
		Assert.True(cancelled);
		Assert.True(unlocked);

		ContinentManager continents = ContinentManager.GetInstance();
		string[] traversal = null;
		continents.GetTraversalEventContinentList(ids => traversal = ids, () => { });
		GameSession.Await(() => traversal != null, "/labyrinth/traverse/list");
		TraversalEventStatusJSON status = null;
		// Assumes at least one continent ID came back; an empty list would throw here.
		continents.GetTraversalEventStatus(traversal[0], result => status = result, () => { });
		GameSession.Await(() => status != null, "/labyrinth/traverse/status");
		Assert.Same(status, continents.GetCurrentTraversalEventStatus());
		// step counts from 1, so step 1 reads steps[0].
		Assert.Equal("region_1", status.steps[status.step - 1].region_id);
		TraversalEventRewardJSON[] rewards = null;
		continents.GetTraversalEventRewards(result => rewards = result, () => { });
		GameSession.Await(() => rewards != null, "/labyrinth/traverse/reward");
	}

	// The event list of the labyrinth tab, with its scroll view and the prefab of its items.
	static EventListViewController PlaceEventList()
	{
		GameObject list = new GameObject("EventListView");
		list.AddComponent<EventListViewController>();
		// The draggable panel goes on the scroll view's own GameObject, beside its UIPanel.
		Part<UIPanel>(list, "scrollView").gameObject.AddComponent<UIDraggablePanel>();
		Part<BoxCollider>(list, "scrollCollider");
		Part<UISprite>(list, "scrollBottomInset");
		Part<UISprite>(list, "frame");
		Part<UISprite>(list, "background");
		Part<UIGrid>(list, "contentsGrid");
		GameObject item = Prefab("EventListItem");
		item.AddComponent<EventListItem>();
		Part<GameUIButton>(item, "button");
		foreach (string label in new[] { "nameLabel", "remainingTimeLabel", "unlockButtonLabel" })
		{
			Part<UISysFontLabel>(item, label);
		}
		foreach (string part in new[] { "remainingTimeIndicator", "content", "lockedContents" })
		{
			Part<UISprite>(item, part);
		}
		Part<UITextureWithURL>(item, "texture");
		Part<CommonIcon>(item, "unlockInventoryIcon");
		Part<UILabel>(item, "unlockInventoryLabel");
		// The item hierarchy becomes an asset before the list receives it as the prefab it
		// instantiates.
		SetField(list.GetComponent<EventListViewController>(), "listItemPrefab", Asset(item));
		return list.GetComponent<EventListViewController>();
	}

	[Fact]
	public void NewsAndAnnouncementsShowOnlyThoseOfTheirTime()
	{
		mSession.BootToLobby();

		NewsManager news = NewsManager.GetInstance();
		bool listed = false;
		news.UpdateNewsListRequest(() => listed = true);
		GameSession.Await(() => listed, "/news/list");
		// The lists are filtered by the time passed in, so the expected IDs hold for the current
		// time; the count call applies the same filter.
		Assert.Equal(new[] { "news_1", "news_4" }, news.GetNewsList(DateTime.Now).Select(item => item.id));
		Assert.Equal(2, news.GetNewsListCount(DateTime.Now));

		AnnouncementManager announcements = AnnouncementManager.GetInstance();
		listed = false;
		announcements.UpdateAnnouncementListRequest(() => listed = true, () => { });
		GameSession.Await(() => listed, "/announcement/list");
		Assert.Equal(new[] { "announcement_1" }, announcements.GetAnnouncementList(DateTime.Now).Select(item => item.id));
	}

	[Fact]
	public void HelperRewardsAreClaimedOnce()
	{
		mSession.BootToLobby();
		// One helper with the flag set and one without, so both kinds of reward are paid.
		mSession.server.State.UseLeaderAsHelper("フレンド", true);
		mSession.server.State.UseLeaderAsHelper("通りすがり", false);
		UpdateProfile();
		int points = CurrentProfile.friendPoints;

		BotReward[] rewards = null;
		BotManager.GetInstance().UpdateRewardRequest((received, exp) => rewards = received, () => { });
		GameSession.Await(() => rewards != null, "/bot/reward/receive");
		Assert.Equal(new[] { "フレンド", "通りすがり" }, rewards.Select(reward => reward.bot.user.nickname));
		// The two rewards together add 15 to the points read before the request.
		Assert.Equal(points + 10 + 5, CurrentProfile.friendPoints);
		// The server clears its pending helper reward IDs once they are paid.
		Assert.Empty(mSession.server.State.HelperRewardIds);

		bool answered = false;
		// No Await: a second request answers before returning, and with null rewards, since
		// nothing is pending.
		BotManager.GetInstance().UpdateRewardRequest((received, exp) => { rewards = received; answered = true; }, () => { });
		Assert.True(answered);
		Assert.Null(rewards);
	}

	// A prefab's root: kept inactive while its widgets are added, then made an asset (out of the scene, stored active) as the engine stand-in's loader makes one.
	static GameObject Prefab(string name)
	{
		GameObject root = new GameObject(name);
		root.SetActive(false);
		return root;
	}

	static GameObject Asset(GameObject root)
	{
		// The current loader is kept so it can be restored in finally, even if Load throws.
		Func<string, Type, UnityEngine.Object> loader = FrameLoop.loadResource;
		FrameLoop.loadResource = (path, type) => root;
		try
		{
			// A fresh GUID path matches nothing else, and the swapped loader returns root for it
			// whatever the path.
			return (GameObject)Resources.Load("prefab " + Guid.NewGuid());
		}
		finally
		{
			FrameLoop.loadResource = loader;
		}
	}

	// A widget under its owner, set to the owner's serialized field of its name (its GameObject for a GameObject field).
	static T Part<T>(GameObject owner, string field) where T : Component
	{
		T widget = Widget<T>(owner, field);
		// The last MonoBehaviour is taken as the owner, which is why callers add a controller just
		// before its parts.
		MonoBehaviour target = owner.GetComponents<MonoBehaviour>().Last();
		// The field's declared type decides what is stored: the widget's GameObject for a
		// GameObject field, otherwise the widget component.
		SetField(target, field, FieldOf(target, field).FieldType == typeof(GameObject) ? (object)widget.gameObject : widget);
		return widget;
	}

	/// <summary>
	/// An asset holding a single CommonIcon, for the iconPrefab fields of slots and reward
	/// containers.
	/// </summary>
	static GameObject IconPrefab()
	{
		return Asset(Prefab("Icon").AddComponent<CommonIcon>().gameObject);
	}

	// A dialog's prefab with its overlay and content.
	static T Dialog<T>() where T : MonoBehaviour
	{
		// The root is named after the dialog type and stays inactive until Asset loads it.
		T dialog = Prefab(typeof(T).Name).AddComponent<T>();
		Part<UISprite>(dialog.gameObject, "overlay");
		Part<UISprite>(dialog.gameObject, "content");
		return dialog;
	}

	// The chests of the login bonus card, and the reward dialog that opening one shows (the Resources prefab RewardDialogUIRoot).
	static LoginBonusUIController LoginBonusPrefab()
	{
		LoginBonusUIController ui = Dialog<LoginBonusUIController>();
		GameObject root = ui.gameObject;
		Part<SysFontText>(root, "periodLabel");
		GameUIButton close = Part<GameUIButton>(root, "closeButton");
		// The collider lets the button receive taps, and the callback sends them to
		// DidPressCloseButton on the dialog's root.
		close.gameObject.AddComponent<BoxCollider>();
		close.SetCallback(root, "DidPressCloseButton");
		// Range(1, 7) gives days 1 to 7, so the pivots are the widgets Day1 to Day7 in order.
		SetField(ui, "slotPivots", Enumerable.Range(1, 7).Select(day => Widget<UISprite>(root, "Day" + day).gameObject).ToArray());
		GameObject slot = Prefab("LoginBonusSlot");
		slot.AddComponent<LoginBonusSlot>();
		foreach (string part in new[] { "content", "unopenedChest", "unopenedChestSprite", "openingChest", "openingChestFrontSprite", "openingChestBackSprite", "openingChestIconPivot", "openedChest", "openedChestIconPivot", "openedChestSprite", "openChestEffect", "nextLoginBonusBalloon" })
		{
			Part<UISprite>(slot, part);
		}
		Part<UISysFontLabel>(slot, "dayLabel");
		SetField(slot.GetComponent<LoginBonusSlot>(), "iconPrefab", IconPrefab());
		SetField(ui, "slotPrefab", Asset(slot));

		Func<string, Type, UnityEngine.Object> title = FrameLoop.loadResource;
		// The loader stays replaced after this returns: each later load of RewardDialogUIRoot
		// builds a new reward dialog, and every other path goes to the loader that was in place
		// before.
		FrameLoop.loadResource = (path, type) => path != "RewardDialogUIRoot" ? title(path, type) : RewardDialogPrefab();
		return Asset(root).GetComponent<LoginBonusUIController>();
	}

	static PvpStartupRankingRewardDialogController PvpRankingRewardPrefab()
	{
		GameObject root = Dialog<PvpStartupRankingRewardDialogController>().gameObject;
		Part<UISysFontLabel>(root, "rankingClassLabel");
		Part<UILabel>(root, "rankingLabel");
		Part<UISysFontLabel>(root, "rewardLabel");
		Part<UISysFontLabel>(root, "messageLabel");
		RewardContainer icon = Part<RewardContainer>(root, "rewardIcon");
		// The grid is stored on the RewardContainer, the last MonoBehaviour on the icon's
		// GameObject.
		Part<UIGrid>(icon.gameObject, "contentsGrid");
		SetField(icon, "iconPrefab", IconPrefab());
		return Asset(root).GetComponent<PvpStartupRankingRewardDialogController>();
	}

	// What the Lobby scene holds for its start-up sequence: the social bar, and under the anchor the lobby with its tab buttons, badges, web view and dialog prefabs.
	static LobbyUIController PlaceLobbyScene()
	{
		// The social bar is built by the monster tests' helper.
		MonsterTests.SocialBar();

		GameObject anchor = new GameObject("Anchor");
		anchor.AddComponent<UIAnchor>();
		GameObject lobbyObject = new GameObject("LobbyUIController");
		// The lobby sits under the anchor object, and it stays enabled, so Start runs its start-up
		// sequence.
		lobbyObject.transform.parent = anchor.transform;
		LobbyUIController lobby = lobbyObject.AddComponent<LobbyUIController>();
		Part<LobbyWebViewController>(lobbyObject, "webView");
		// Six tabs, Tab0 to Tab5, each with both sprites and a collider, assigned in order to
		// mLobbyButtons.
		GameObject[] tabs = new GameObject[6];
		for (int i = 0; i < tabs.Length; ++i)
		{
			LobbyTabButton tab = Widget<LobbyTabButton>(lobbyObject, "Tab" + i);
			Part<UISprite>(tab.gameObject, "activeSprite");
			Part<UISprite>(tab.gameObject, "inactiveSprite");
			tab.gameObject.AddComponent<BoxCollider>();
			tabs[i] = tab.gameObject;
		}
		lobby.mLobbyButtons = tabs;
		foreach (string badge in new[] { "friendGachaBadgeUI", "friendRequestBadgeUI" })
		{
			Part<UISysFontLabel>(Part<BadgeUIController>(lobbyObject, badge).gameObject, "badgeLabel");
		}
		// Both dialog prefabs are fully built before the lobby starts, since its sequence shows
		// the login bonus and then the ranking reward.
		SetField(lobby, "loginBonusUIPrefab", LoginBonusPrefab());
		SetField(lobby, "pvpStartupRankingRewardDialogPrefab", PvpRankingRewardPrefab());
		return lobby;
	}

	[Fact]
	public void AnExpAndGoldRewardNamesEachInItsOwnUnit()
	{
		// Each amount carries its own unit, joined into a single name.
		Assert.Equal("EXP 50ポイント、ゴールド 100ゴールド", Content.GetContentName(new ContentJSON { exp = 50, gold = 100 }));
	}

	[Fact]
	public void ALoginBonusThatTheCardDoesNotHoldStillLetsTheCardClose()
	{
		mSession.BootToLobby();
		LoginBonusCard card = null;
		LoginBonusManager.GetInstance().UpdateLoginBonusCardRequest((current, next) => card = current, () => { });
		GameSession.Await(() => card != null, "/loginbonus/card, /loginbonus/ids");

		// LobbyUIController.CheckLoginBonus with a received bonus of another card.
		LoginBonusUIController bonusUI = UnityEngine.Object.Instantiate(LoginBonusPrefab()) as LoginBonusUIController;
		// The dialog is hidden before its card and received ID are set, so Show starts from the
		// hidden state.
		bonusUI.Hide(false);
		bonusUI.SetLoginBonusCard(card);
		// This ID matches no cell of the card, the case where no chest opens.
		bonusUI.SetReceivedLoginBonusID("lb_of_another_card");
		bool shown = false;
		bonusUI.Show(true, () => shown = true);
		GameSession.Await(() => shown, "the card's close button");
		// The close button must still become enabled, or the player could not leave the card.
		Assert.True(bonusUI.GetComponentsInChildren<GameUIButton>().Single(button => button.name == "closeButton").IsEnabled());
	}

	[Fact]
	public void TheLobbyOfANewGameDayShowsItsLoginBonusThenThePvpDailyRankingRewardOnce()
	{
		mSession.BootToLobby();
		// Yesterday's won match (PvpManager's list, enter and exit), then the dateline's totaling.
		PvpManager pvp = PvpManager.GetInstance();
		PvpOpponentJSON[] opponents = null;
		// Null failure callbacks: the test relies on these replies succeeding.
		pvp.GetOpponentList(false, false, list => opponents = list, null);
		GameSession.Await(() => opponents != null, "/pvp/list");
		string entered = null;
		pvp.EnterLabyrinth(opponents[0].user_id, false, id => entered = id, null);
		GameSession.Await(() => entered != null, "/pvp/enter");
		bool exited = false;
		PLNetworkManager.Instance.PvpExitRequest(entered, (int)PvpResultType.Won, 1200).Send(response => exited = true, response => Assert.Fail(response.text));
		GameSession.Await(() => exited, "/pvp/exit");
		// Totals the daily ranking on the server, so the match just played counts as yesterday's.
		mSession.server.State.TotalPvpDailyRanking();
		UpdateProfile();
		// The baseline for the login bonus and ranking rewards added later.
		int money = CurrentProfile.money;

		// A player past the gacha tutorial who has seen the day's announcement enters the lobby.
		PLLuaManager.GetInstance().luaContext["Flag.isGachaTutorialEnded"] = true;
		PlayerPrefs.SetString("SeenAnnouncementURLs", "[\"http://www.publisher.example/announcements/1\"]");
		LobbyUIController lobby = PlaceLobbyScene();
		LoginBonusUIController bonusUI = null;
		// The assignment inside the predicate keeps the dialog found, and the wait also requires
		// that day 1's bonus was received.
		GameSession.Await(() => (bonusUI = UnityEngine.Object.FindObjectOfType<LoginBonusUIController>()) != null && bonusUI.GetReceivedLoginBonusDay() == 1, "the login bonus dialog");
		Assert.Equal(money + 100, CurrentProfile.money);
		Assert.Equal(new[] { "lb_1" }, mSession.server.State.ReceivedLoginBonusIds);
		// The opened chest's reward dialog, then the card's close button.
		RewardDialogController rewardDialog = null;
		GameSession.Await(() => (rewardDialog = UnityEngine.Object.FindObjectOfType<RewardDialogController>()) != null && rewardDialog.gameObject.activeSelf, "the reward dialog");
		Assert.Equal("ゴールド 100ゴールド を獲得！", rewardDialog.transform.Find("Balloon/Message").GetComponent<UISysFontLabel>().Text);
		// The overlay press is resent on each poll until the dialog reports itself closed.
		GameSession.Await(() => { rewardDialog.SendMessage("DidPressOverlay"); return !rewardDialog.gameObject.activeSelf; }, "the reward dialog closed");
		GameUIButton close = bonusUI.GetComponentsInChildren<GameUIButton>().Single(button => button.name == "closeButton");
		GameSession.Await(() => close.IsEnabled(), "the card's close button");
		// Closing the card lets the start-up sequence go on.
		Tap(close.gameObject);

		// The sequence goes on to yesterday's ranking: the class reward, paid once.
		PvpStartupRankingRewardDialogController rankingDialog = null;
		GameSession.Await(() => (rankingDialog = UnityEngine.Object.FindObjectOfType<PvpStartupRankingRewardDialogController>()) != null && rankingDialog.gameObject.activeSelf, "the PvP daily ranking reward");
		Assert.Equal("その他入賞", rankingDialog.transform.Find("rankingClassLabel").GetComponent<UISysFontLabel>().Text);
		// The ranking reward of 300 comes on top of the 100 from the login bonus.
		Assert.Equal(money + 100 + 300, CurrentProfile.money);
		List<PvpDailyRankingRewardJSON> rewards = null;
		pvp.GetDailyRankingRewards(list => rewards = list, () => { });
		GameSession.Await(() => rewards != null, "/pvp/dr/receive");
		// Empty because the lobby has already received the reward, so it is paid once.
		Assert.Empty(rewards);
		PvpDailyRankingListJSON ranking = null;
		pvp.GetDailyRankingList(false, list => ranking = list, () => { });
		GameSession.Await(() => ranking != null, "/pvp/dr/list");
		Assert.Equal(4, ranking.list_dr.Single(player => player.user_id == CurrentProfile.profileID).pvp.dailyranking.rank);

		LoginBonusManager manager = LoginBonusManager.GetInstance();
		LoginBonusCard card = null;
		LoginBonus bonus = null;
		bool answered = false;
		manager.UpdateLoginBonusCardRequest((current, next) => card = current, () => { });
		GameSession.Await(() => card != null, "/loginbonus/card, /loginbonus/ids");
		// Only the first cell is marked as received; the second is still to come.
		Assert.Equal(new[] { true, false }, card.cells.Take(2).Select(cell => cell.is_get_bonus));

		answered = false;
		manager.ReceiveLoginBonusRequest((received, isExpired) => { bonus = received; answered = true; }, () => { });
		GameSession.Await(() => answered, "the second lobby of the day");
		// A second receive on the same day gives no bonus and leaves the server's received list
		// unchanged.
		Assert.Null(bonus);
		Assert.Equal(new[] { "lb_1" }, mSession.server.State.ReceivedLoginBonusIds);
	}
}
