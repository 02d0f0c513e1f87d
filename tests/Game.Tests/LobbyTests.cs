using System;
using System.Linq;
using LitJson;
using UnityEngine;
using Xunit;
using static GameSession;

// Jobs 2 (the lobby's start-up checks), 3 (world map), 4 (locked event regions, traversal events), 5 (news, announcements), 23 (helper rewards), 25 (login bonus).
public class LobbyTests : IDisposable
{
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

	static void UpdateProfile()
	{
		bool updated = false;
		ProfileManager.GetInstance().UpdateProfile(() => updated = true);
		GameSession.Await(() => updated, "/login/user");
	}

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
		RegionManager.GetInstance().GetLockedRegionList(list => locked = list, () => locked = new LockedRegionJSON[0]);
		GameSession.Await(() => locked != null, "/locked/region/list");
		return locked;
	}

	static QUABERENAlertView OnlyAlert()
	{
		Assert.Equal(1, QUABERENAlertView.GetCountOfAlertViews());
		return UnityEngine.Object.FindObjectOfType<QUABERENAlertView>();
	}

	[Fact]
	public void LobbyStartupChecksRunInTheirOrderAndStaleMasterDataSendsBackToTheTitle()
	{
		mSession.BootToLobby();
		LobbyUIController lobby = PlaceLobbyController();

		bool loaded = false;
		bool failed = false;
		lobby.GetContinents(() => loaded = true, () => failed = true);
		GameSession.Await(() => loaded || failed, "/labyrinth/traverse/list, /continent/list");
		Assert.True(loaded);
		ContinentManager continents = ContinentManager.GetInstance();
		Assert.Equal(1, continents.GetContinentCount());
		Assert.Equal("トキの大陸", continents.GetContinent("continent_1").name);
		Assert.True(continents.IsContinentForTraversalEvent("continent_1"));

		bool checkedRaid = false;
		lobby.CheckRaidEvent(() => checkedRaid = true);
		GameSession.Await(() => checkedRaid && lobby.GetCurrentRaids() != null, "/raid/event, /region/show");
		Assert.NotNull(lobby.GetCurrentRaidEvent());
		Assert.NotEmpty(lobby.GetCurrentRaids());
		// The raid results wait for the login bonus check of the day.
		Assert.False(lobby.IsRaidAvailable());
		bool received = false;
		LoginBonusManager.GetInstance().ReceiveLoginBonusRequest((bonus, expired) => received = true, () => { });
		GameSession.Await(() => received, "/login/user, /loginbonus/receive");
		Assert.True(lobby.IsRaidAvailable());

		// A kept reply of a master table that the server has marked stale.
		string masterURL = NetworkRequest.GenerateUrl("/master/monster/show", Format.JSON);
		PlayerPrefs.SetString(masterURL, "[]");
		Refresh refresh = new Refresh();
		refresh.uri = masterURL;
		PlayerPrefs.SetString("Refresh", JsonMapper.ToJson(new Refresh[] { refresh }));
		bool continued = false;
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
		continents.UpdateContinentIdsRequest(() => listed = true, () => { });
		GameSession.Await(() => listed, "/continent/ids");
		Assert.Equal("continent_1", continents.GetContinentIDWithIndex(0));
		ContinentJSON continent = null;
		continents.GetContinentRequest(0, result => continent = result, () => { });
		GameSession.Await(() => continent != null, "/continent/show");

		Assert.Same(continent, continents.FindContinentIncludesRegion("region_1"));
		SpotJSON spot = continents.FindSpotIncludesRegion("region_1");
		Assert.Equal("spot_1", spot.id);
		Assert.Same(spot, continents.FindSpot("spot_1"));
		RegionJSON region = ShowRegion(spot.region_ids[0]);
		Assert.Equal("spot_1", region.spot_id);
		Assert.Equal("101", region.labyrinths[0].id);
		Assert.Equal(5, region.labyrinths[0].stamina_cost);
	}

	[Fact]
	public void UnlockingAnEventRegionPaysItsKeyOnceAndTraversalEventsShowTheirSteps()
	{
		mSession.BootToLobby();
		LockedRegionJSON locked = Assert.Single(LockedRegions());
		RegionJSON region = ShowRegion(locked.region_id);
		int keys = CurrentProfile.GetInventoryCount(locked.key);
		Assert.Equal(locked.number, keys);

		bool unlocked = false;
		RegionManager.GetInstance().UnlockLockedRegion(region.id, () => unlocked = true, () => { });
		GameSession.Await(() => unlocked, "/locked/region/unlock");
		UpdateProfile();
		Assert.Equal(0, CurrentProfile.GetInventoryCount(locked.key));
		Assert.Empty(LockedRegions());

		// Without a key the server refuses: its message is shown, and OK cancels.
		bool cancelled = false;
		RegionManager.GetInstance().UnlockLockedRegion(region.id, () => unlocked = false, () => cancelled = true);
		GameSession.Await(() => QUABERENAlertView.GetCountOfAlertViews() > 0, "/locked/region/unlock");
		OnlyAlert().DidPressButton(0);
		Assert.True(cancelled);
		Assert.True(unlocked);

		ContinentManager continents = ContinentManager.GetInstance();
		string[] traversal = null;
		continents.GetTraversalEventContinentList(ids => traversal = ids, () => { });
		GameSession.Await(() => traversal != null, "/labyrinth/traverse/list");
		TraversalEventStatusJSON status = null;
		continents.GetTraversalEventStatus(traversal[0], result => status = result, () => { });
		GameSession.Await(() => status != null, "/labyrinth/traverse/status");
		Assert.Same(status, continents.GetCurrentTraversalEventStatus());
		Assert.Equal("region_1", status.steps[status.step - 1].region_id);
		TraversalEventRewardJSON[] rewards = null;
		continents.GetTraversalEventRewards(result => rewards = result, () => { });
		GameSession.Await(() => rewards != null, "/labyrinth/traverse/reward");
	}

	[Fact]
	public void NewsAndAnnouncementsShowOnlyThoseOfTheirTime()
	{
		mSession.BootToLobby();

		NewsManager news = NewsManager.GetInstance();
		bool listed = false;
		news.UpdateNewsListRequest(() => listed = true);
		GameSession.Await(() => listed, "/news/list");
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
		mSession.server.State.UseLeaderAsHelper("フレンド", true);
		mSession.server.State.UseLeaderAsHelper("通りすがり", false);
		UpdateProfile();
		int points = CurrentProfile.friendPoints;

		BotReward[] rewards = null;
		BotManager.GetInstance().UpdateRewardRequest((received, exp) => rewards = received, () => { });
		GameSession.Await(() => rewards != null, "/bot/reward/receive");
		Assert.Equal(new[] { "フレンド", "通りすがり" }, rewards.Select(reward => reward.bot.user.nickname));
		Assert.Equal(points + 10 + 5, CurrentProfile.friendPoints);
		Assert.Empty(mSession.server.State.HelperRewardIds);

		bool answered = false;
		BotManager.GetInstance().UpdateRewardRequest((received, exp) => { rewards = received; answered = true; }, () => { });
		Assert.True(answered);
		Assert.Null(rewards);
	}

	[Fact]
	public void LoginBonusGivesTheNextCellOnceAGameDay()
	{
		mSession.BootToLobby();
		int money = CurrentProfile.money;
		LoginBonusManager manager = LoginBonusManager.GetInstance();
		LoginBonusCard card = null;
		manager.UpdateLoginBonusCardRequest((current, next) => card = current, () => { });
		GameSession.Await(() => card != null, "/loginbonus/card, /loginbonus/ids");
		Assert.Equal(7, card.cells.Length);
		Assert.DoesNotContain(card.cells, cell => cell.is_get_bonus);

		LoginBonus bonus = null;
		bool answered = false;
		bool expired = true;
		manager.ReceiveLoginBonusRequest((received, isExpired) => { bonus = received; expired = isExpired; answered = true; }, () => { });
		GameSession.Await(() => answered, "/login/user, /loginbonus/receive");
		Assert.False(expired);
		Assert.Equal("lb_1", bonus.id);
		Assert.Equal(money + bonus.content.gold, CurrentProfile.money);
		Assert.Equal(new[] { "lb_1" }, mSession.server.State.ReceivedLoginBonusIds);

		card = null;
		manager.UpdateLoginBonusCardRequest((current, next) => card = current, () => { });
		GameSession.Await(() => card != null, "/loginbonus/card, /loginbonus/ids");
		Assert.Equal(new[] { true, false }, card.cells.Take(2).Select(cell => cell.is_get_bonus));

		answered = false;
		manager.ReceiveLoginBonusRequest((received, isExpired) => { bonus = received; answered = true; }, () => { });
		GameSession.Await(() => answered, "the second lobby of the day");
		Assert.Null(bonus);
		Assert.Equal(new[] { "lb_1" }, mSession.server.State.ReceivedLoginBonusIds);
	}
}
