using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

// Job 1, the boot: the title scene of the host example (TitleScene) with the real managers, against the game server stand-in run in-process.
public class BootTests : IDisposable
{
	readonly string mDataPath;
	readonly GameServer.Server mServer;

	public BootTests()
	{
		mDataPath = Path.Combine(Path.GetTempPath(), "game-boot-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", mDataPath);
		mServer = new GameServer.Server();
		mServer.Start(FreePort());
		Environment.SetEnvironmentVariable("GAME_SERVER_ROOT", mServer.RootUrl);
		FrameLoop.Reset();
		TitleScene.Install();
		// What a new process would start with: no credentials, no Lua state.
		PLNetworkManager.Instance.uiid = string.Empty;
		PLNetworkManager.Instance.accessToken = string.Empty;
		LuaState.Forget();
	}

	public void Dispose()
	{
		TitleScene.Uninstall();
		FrameLoop.Reset();
		mServer.Stop();
		Environment.SetEnvironmentVariable("GAME_SERVER_ROOT", null);
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
		Directory.Delete(mDataPath, true);
	}

	[Fact]
	public void BootOnANewDataFolderCreatesTheUserAndReachesTheLobby()
	{
		AppInfo.tutorialProgress = 2;

		Application.LoadLevel("TitleScreen");
		Assert.True(FrameLoop.RunUntil(() => Application.loadedLevelName == "Lobby", 120f), "still on " + Application.loadedLevelName);

		Assert.False(string.IsNullOrEmpty(mServer.State.Uiid));
		Assert.Equal(mServer.State.Uiid, PLNetworkManager.Instance.uiid);
		Assert.Equal(mServer.State.AccessToken, PLNetworkManager.Instance.accessToken);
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
	public void FirstBootGoesToTheTutorialLabyrinth()
	{
		AppInfo.tutorialProgress = 0;

		Application.LoadLevel("TitleScreen");
		Assert.True(FrameLoop.RunUntil(() => Application.loadedLevelName != "TitleScreen", 120f), "still on the title");

		Assert.Equal("InGameLabyrinth", Application.loadedLevelName);
		Assert.Equal(mServer.State.Uiid, PLNetworkManager.Instance.uiid);
		JSONLabyrinthData labyrinth = LabyrinthManager.GetInstance().GetLabyrinthFromJSON(ProfileManager.GetInstance().mJSONToLoad);
		Assert.Equal("tutorial_1", labyrinth.id);
		Assert.Equal(AppInfo.tutorialRegionID, labyrinth.region_id);
		Assert.Equal(1, PlayerPrefs.GetInt("LoadLevelFromJSON"));
		Assert.Equal(1, PlayerPrefs.GetInt("UnpackResources"));
		Assert.Equal("1.1", PLLuaManager.GetInstance().GetStringValue("VERSION"));
	}

	static int FreePort()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	class LuaState : QUABERENLuaManager
	{
		public static void Forget()
		{
			instance = null;
		}
	}
}
