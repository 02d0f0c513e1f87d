/*
 * Boots the game from its title scene and checks what the managers hold afterwards. Each test gets
 * a new GameSession with a new data folder, the in-process server and the installed title scene,
 * and Dispose tears it down. The first two tests use BootToLobby, which sets the tutorial progress
 * to GET_MONSTER. The third sets ENTER_LABYRINTH and expects the boot to end in InGameLabyrinth
 * instead.
 */
using System;
using UnityEngine;
using Xunit;

// The boot: the title scene of the host example (TitleScene) with the real managers, against the game server stand-in run in-process.
public class BootTests : IDisposable
{
	/// <summary>
	/// xUnit creates a new instance for each test, so no session is shared between tests.
	/// </summary>
	readonly GameSession mSession = new GameSession();

	public void Dispose()
	{
		mSession.Dispose();
	}

	[Fact]
	public void BootOnANewDataFolderCreatesTheUserAndReachesTheLobby()
	{
		mSession.BootToLobby();

		// The data folder starts empty, so the boot must have created a user on the server and
		// handed its credentials to the network manager.
		Assert.False(string.IsNullOrEmpty(mSession.server.State.Uiid));
		Assert.Equal(mSession.server.State.Uiid, PLNetworkManager.Instance.uiid);
		Assert.Equal(mSession.server.State.AccessToken, PLNetworkManager.Instance.accessToken);
		Profile profile = ProfileManager.GetInstance().currentProfile;
		Assert.Equal("100001", profile.profileID);
		Assert.Equal(4, profile.monsterBox.Count);

		Assert.True(MasterDataManager.GetInstance().IsComplete());
		Assert.Equal(300, ApplicationManager.GetInstance().GetStaminaInterval());
		Assert.Equal("ヒノコ", MonsterManager.GetInstance().GetMonsterArchetypeFromID("PL0012").mName);
		Assert.NotNull(SkillManager.GetInstance().GetActiveSkillForID("AS0001"));
		Assert.NotNull(SkillManager.GetInstance().GetPassiveSkillForID("PS0001"));
		Assert.NotNull(InventoryManager.GetInstance().GetInventoryMasterWithID("IN0027"));
		Assert.NotNull(PlayerRankManager.GetInstance().GetPlayerRankTableWithRank(5));
		Assert.NotNull(PvpManager.GetInstance().GetRankTable(1));
		Assert.Equal(3, AssetManager.GetInstance().mAssetList.Count);

		Assert.Equal("1.1", PLLuaManager.GetInstance().GetStringValue("VERSION"));
		Assert.Equal(DateTime.Today, DateTime.Parse(PlayerPrefs.GetString("LastLoginDate")));
		Assert.Equal(0, PlayerPrefs.GetInt("UnpackResources"));
	}

	[Fact]
	public void TheTimesOfAServerOnUtcAreReadWithItsZeroOffset()
	{
		mSession.BootToLobby();
		// FieldOf also searches base classes for the private "application" field. Setting
		// server_timezone to "UTC" makes the server time "09:00" read as 09:00 UTC, which is then
		// shown in local time.
		ApplicationManager settings = ApplicationManager.GetInstance();
		((ApplicationJSON)GameSession.FieldOf(settings, "application").GetValue(settings)).server_timezone = "UTC";

		Assert.Equal("+00:00", settings.GetUtcOffset());
		Assert.Equal(new DateTime(2026, 12, 13, 9, 0, 0, DateTimeKind.Utc).ToLocalTime(), settings.GetLocalDateTime("2026-12-13 09:00:00"));
	}

	[Fact]
	public void FirstBootGoesToTheTutorialLabyrinth()
	{
		AppInfo.tutorialProgress = (int)AppInfo.TutorialProgress.ENTER_LABYRINTH;

		Application.LoadLevel("TitleScreen");
		// Waits for any level other than the title, so a wrong destination still stops the wait
		// and fails the next assertion.
		Assert.True(FrameLoop.RunUntil(() => Application.loadedLevelName != "TitleScreen", 120f), "still on the title");

		Assert.Equal("InGameLabyrinth", Application.loadedLevelName);
		Assert.Equal(mSession.server.State.Uiid, PLNetworkManager.Instance.uiid);
		JSONLabyrinthData labyrinth = LabyrinthManager.GetInstance().GetLabyrinthFromJSON(ProfileManager.GetInstance().mJSONToLoad);
		Assert.Equal("1", labyrinth.id);
		Assert.Equal(AppInfo.tutorialRegionID, labyrinth.region_id);
		// Both flags are 1 here, while the lobby boot leaves UnpackResources at 0.
		Assert.Equal(1, PlayerPrefs.GetInt("LoadLevelFromJSON"));
		Assert.Equal(1, PlayerPrefs.GetInt("UnpackResources"));
		Assert.Equal("1.1", PLLuaManager.GetInstance().GetStringValue("VERSION"));
	}
}
