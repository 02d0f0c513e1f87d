using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static GameSession;

// Bingo, labyrinth missions and achievements, the tutorial, EldaRix links, deep links and campaigns, analytics, the debug menu and the ad-tracking test panels.
public class MiscTests : IDisposable
{
	/// <summary>
	/// Disposed last in Dispose, after the console and the static bingo and social state are reset.
	/// </summary>
	readonly GameSession mSession = new GameSession();
	/// <summary>
	/// Field initializers run before the constructor body, so this holds the real console before it
	/// is swapped.
	/// </summary>
	readonly TextWriter mConsole = Console.Out;
	readonly StringWriter mLog = new StringWriter();

	/// <summary>
	/// The Synchronized wrapper keeps writes whole if they arrive from more than one thread.
	/// </summary>
	public MiscTests()
	{
		// The plug-in stand-ins and Application.OpenURL only log their calls.
		Console.SetOut(TextWriter.Synchronized(mLog));
	}

	public void Dispose()
	{
		// Restored first so that output during the rest of cleanup no longer goes into this test's
		// log.
		Console.SetOut(mConsole);
		// Clears any social platform a test activated, such as the Play Games sign-in in the
		// tutorial test.
		Social.Active = null;
		// A new process starts with no bingo card in memory.
		BingoManager.GetInstance().activeCardData = null;
		mSession.Dispose();
	}

	string Log
	{
		// Returns the whole log so far, so a check also sees lines written by earlier steps of the
		// same test.
		get { return mLog.ToString(); }
	}

	/// <summary>
	/// Turns the callback-based list request into a blocking call: the success callback stores the
	/// array, and the wait ends once it is non-null.
	/// </summary>
	static BingoCardData[] ListBingoCards()
	{
		BingoCardData[] cards = null;
		BingoManager.GetInstance().GetBingoCardList(list => cards = list, () => { });
		GameSession.Await(() => cards != null, "/bingo/list");
		return cards;
	}

	/// <summary>
	/// Uses a separate answered flag because the callback may deliver null for a card that cannot
	/// be chosen, which a null check alone would never end on. It is internal so other test classes
	/// can reuse it.
	/// </summary>
	internal static BingoCardData SelectBingoCard(string id)
	{
		BingoCardData chosen = null;
		bool answered = false;
		BingoManager.GetInstance().SelectBingoCard(id, card => { chosen = card; answered = true; }, () => { });
		GameSession.Await(() => answered, "/bingo/show");
		return chosen;
	}

	[Fact]
	public void ChosenBingoCardOpensCellsAndPaysTheCompletedLine()
	{
		mSession.BootToLobby();
		BingoManager bingo = BingoManager.GetInstance();

		// A fresh profile is offered exactly one card, and it has not been started yet.
		BingoCardData offered = Assert.Single(ListBingoCards());
		Assert.Equal("bundle_1:card_1", offered.id);
		Assert.False(offered.isStarted);

		BingoCardData chosen = SelectBingoCard(offered.id);
		Assert.True(chosen.isStarted);
		Assert.True(chosen.expireDateTime > DateTime.Now);
		Assert.Equal(offered.id, CurrentProfile.preferences.activeBingoCardID);
		Assert.Same(chosen, bingo.activeCardData);
		// The card has 25 cells, so a 5 by 5 grid.
		Assert.Equal(25, chosen.cells.Length);

		// A run of labyrinth 101 breaks five fogs (Tile.OpenTile counts them in the level's LabyrinthMissionManager): the cells of five fogs are accomplished, among them the whole rising diagonal.
		int stones = CurrentProfile.premiumCurrency;
		LabyrinthTests.EnterLabyrinth("101", LabyrinthTests.ChooseBot());
		LabyrinthTests.LoadLabyrinthLevel();
		LabyrinthTests.PlayFirstTurn(LabyrinthManager.GetInstance().GetLabyrinthFromJSON(ProfileManager.GetInstance().mJSONToLoad), "PL0012", 50);
		// The mission manager is built and initialised by hand so the five broken fogs are counted
		// before the exit request reads them.
		LabyrinthMissionManager missions = new GameObject("LabyrinthMissionManager").AddComponent<LabyrinthMissionManager>();
		missions.Init();
		missions.AddBrokenFogCount(5);

		// Labyrinth.ExitLabyrinthRequest of the cleared run: InGameNetworkManager's exit chain opens the accomplished cells, then logs in again.
		InGameLogManager.GetInstance().UpdateStageAction(CurrentProfile.GetHealth(), true);
		InGameLogManager.GetInstance().UpdateLabyrinthAction(0, true, ExitLabyrinthReason.Cleared);
		LabyrinthResult result = null;
		// The exit result arrives only through the callback, which is why result starts null and
		// the wait watches it.
		new GameObject("Labyrinth").AddComponent<InGameNetworkManager>().ExitLabyrinth(r => result = r, true, InGameLogManager.GetInstance().GetLabyrinthActionJSON());
		GameSession.Await(() => result != null, "/labyrinth/exit, /bingo/open, /login/user");
		BingoCardData after = result.newBingoCardData;
		// Yields only the cells whose state differs between the card before and after the exit.
		BingoCellData[] opened = after.CompareCellsTo(result.prevBingoCardData);
		// All nine cells that opened are "count 5" fog missions and are now Cleared.
		Assert.Equal(9, opened.Length);
		Assert.All(opened, cell => { Assert.Equal("{\"count\":5}", cell.mission.param_json); Assert.Equal(BingoCellStatus.Cleared, cell.status); });
		BingoLineRewardJSON reward = Assert.Single(result.receivedBingoRewards);
		Assert.Equal(12, reward.line);
		Assert.Equal(1, reward.content.stone);
		// The line's reward is credited: the chain's login shows it, with the stone of the traversal event's step that labyrinth 101 is.
		Assert.Equal(stones + 2, CurrentProfile.premiumCurrency);
		Assert.Single(after.GetLinesIncludeCellAt(5, 1), line => line.isBingo);

		// The next list shows the card from its progress.
		BingoCardData listed = Assert.Single(ListBingoCards());
		Assert.True(listed.isStarted);
		// The nine cleared cells are still present when the card is listed again.
		Assert.Equal(9, listed.cells.Count(cell => cell.status == BingoCellStatus.Cleared));
	}

	[Fact]
	public void AnExpiredBingoCardIsNeitherShownNorChosen()
	{
		mSession.BootToLobby();
		BingoManager bingo = BingoManager.GetInstance();

		BingoCardData shown = new BingoCardData();
		// shown starts non-null so the wait ends only when the callback sets it to null.
		bingo.GetBingoCard("bundle_0:card_1", card => shown = card, () => { }, true);
		GameSession.Await(() => shown == null, "/bingo/show");

		Assert.Null(SelectBingoCard("bundle_0:card_1"));
		// The ?? treats a null card ID the same as an empty one, so both mean that no card is
		// active.
		Assert.Equal(string.Empty, bingo.activeCardID ?? string.Empty);
	}

	[Fact]
	public void FinishingTheTutorialUnlocksItsAchievementOnceSignedIn()
	{
		GameObject handler = new GameObject("DialogEventHandler");
		handler.AddComponent<DialogEventHandler>();

		handler.SendMessage("OnFinishTutorial");
		// Before sign-in the tracking event is still sent, but no achievement progress is
		// reported.
		Assert.Contains("Partytrack: sendEvent 18697", Log);
		Assert.DoesNotContain("ReportProgress", Log);

		GPGinterface.GooglePlayGamesActivate();
		bool signedIn = false;
		GPGinterface.GooglePlayGamesSignIn(ok => signedIn = ok);
		Assert.True(signedIn);
		handler.SendMessage("OnFinishTutorial");
		// Once signed in, the same message reports progress on the tutorial achievement.
		Assert.Contains("PlayGamesPlatform: ReportProgress " + AppInfo.TutorialClearAchievementID + " 30", Log);
	}

	[Fact]
	public void FirstMonsterChoiceAddsItAndTheNextBootReachesTheLobby()
	{
		// With this progress the title's boot continues into the labyrinth and not into the lobby.
		AppInfo.tutorialProgress = (int)AppInfo.TutorialProgress.ENTER_LABYRINTH;
		Application.LoadLevel("TitleScreen");
		Assert.True(FrameLoop.RunUntil(() => Application.loadedLevelName != "TitleScreen", 120f), "still on the title");
		Assert.Equal("InGameLabyrinth", Application.loadedLevelName);
		// The tutorial labyrinth was cleared (Labyrinth.cs raises the progress to 1).
		AppInfo.tutorialProgress = (int)AppInfo.TutorialProgress.EXIT_LABYRINTH;

		GameObject root = new GameObject("OpeningSelectMonster");
		// In Unity, components added to an inactive object are not woken until it is activated, so
		// the fields set below are in place before Awake runs.
		root.SetActive(false);
		OpeningSelectMonsterUIController screen = root.AddComponent<OpeningSelectMonsterUIController>();
		screen.fireMonster = Widget<UISprite>(root, "Fire");
		screen.waterMonster = Widget<UISprite>(root, "Water");
		screen.grassMonster = Widget<UISprite>(root, "Grass");
		screen.blackBack = Widget<UISprite>(root, "BlackBack");
		screen.bg = Widget<UISprite>(root, "BG");
		// Private serialized fields are filled by reflection because the scene that would normally
		// hold them is not loaded.
		SetField(screen, "content", new GameObject("Content"));
		SetField(screen, "monsterIDs", new[] { "PL0013", "PL0015", "PL0017" });
		SetField(screen, "monsterContainers", new[] { screen.fireMonster.gameObject, screen.waterMonster.gameObject, screen.grassMonster.gameObject });
		root.SetActive(true);

		screen.Open();
		// Sends the same message the water button would, choosing the second ID, PL0015.
		root.SendMessage("DidPressWaterMonsterButton");
		Assert.Equal("PL0015", CurrentProfile.chosenMonsterID);
		screen.DecideFirstMonster();
		// The screen hides its root once the server accepts the new monster, which ends the wait.
		GameSession.Await(() => !root.activeSelf, "/login/user/monster_add");

		Assert.Contains(CurrentProfile.monsterBox, monster => monster.mID == "PL0015");
		Assert.Contains("FiveRocks: TrackEvent 進行度, 御三家選択, PL0015", Log);
		Assert.Equal((int)AppInfo.TutorialProgress.GET_MONSTER, AppInfo.tutorialProgress);
		Assert.Equal("2", File.ReadAllText(FileUtility.applicationFolder + "cache.0"));

		Application.LoadLevel("TitleScreen");
		Assert.True(FrameLoop.RunUntil(() => Application.loadedLevelName != "TitleScreen", 120f), "still on the title");
		// With the monster chosen, the next boot goes to the lobby instead of the labyrinth.
		Assert.Equal("Lobby", Application.loadedLevelName);
	}

	[Fact]
	public void NameEntryRefusesAnNGWordAndSavesTheTrimmedNameCutToTwentyCharacters()
	{
		mSession.BootToLobby();
		GameObject root = new GameObject("NameEntryField");
		root.SetActive(false);
		NameEntryFieldController entry = root.AddComponent<NameEntryFieldController>();
		entry.labelInput = Widget<UISysFontLabelInput>(root, "Input");
		entry.overlay = Widget<UISprite>(root, "Overlay");
		entry.bg = Widget<UISprite>(root, "BG");
		entry.content = new GameObject("Content");
		root.SetActive(true);
		entry.Open();
		// Waits until the input field has focus, so submitting behaves as it does for a player.
		FrameLoop.RunUntil(() => entry.labelInput.selected, 5f);

		// The NG words come from the Lua getNGWord.
		entry.labelInput.text = "運営";
		root.SendMessage("OnSubmit", entry.labelInput.text);
		Assert.Contains("AlertView:  / 入力できない名前です。", Log);
		// One more frame gives the screen the chance to close; it must stay open with the name
		// unchanged.
		FrameLoop.RunFrame();
		Assert.True(root.activeSelf);
		Assert.Equal(string.Empty, CurrentProfile.name);

		string name = "アイウエオカキクケコサシスセソタチツテトナニヌネノ";
		// Worked example: the name has 25 characters with two leading spaces and one trailing
		// space; after trimming, only the first 20 characters are saved and tracked.
		entry.labelInput.text = "  " + name + " ";
		root.SendMessage("OnSubmit", entry.labelInput.text);
		GameSession.Await(() => !root.activeSelf, "/login/user/update");

		Assert.Equal(name.Substring(0, 20), CurrentProfile.name);
		Assert.Contains("FiveRocks: TrackEvent 進行度, 名前入力, " + name.Substring(0, 20) + ",", Log);
	}

	[Fact]
	public void TipsShowATipOfTheTipsScript()
	{
		mSession.BootToLobby();
		TipsUIController tips = new GameObject("Tips").AddComponent<TipsUIController>();
		UISysFontLabel label = Widget<UISysFontLabel>(tips.gameObject, "TipsLabel");
		SetField(tips, "tipsLabel", label);
		// One frame lets the controller fill its label.
		FrameLoop.RunFrame();

		Assert.False(string.IsNullOrEmpty(label.Text));
		// The shown text must appear as a quoted string in Tips.lua, so it comes from that script.
		Assert.Contains("\"" + label.Text + "\"", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "assets", "LuaScripts", "Tips.lua")));
	}

	[Fact]
	public void EldaRixOfficialSiteButtonOpensTheSiteInTheBrowser()
	{
		GameObject menu = new GameObject("EldaRixMenu");
		menu.AddComponent<EldaRixMenuViewController>();

		menu.SendMessage("DidPressOfficialSiteButton");

		// Matching up to the line break checks the whole URL, not just a prefix of it.
		Assert.Contains("OpenURL: http://game.example" + Environment.NewLine, Log);
		Assert.Contains("FiveRocks: TrackEvent ソーシャル, EldaRixメニュー, 公式サイト,", Log);
	}

	[Fact]
	public void DeepLinkToAnOutsidePageOpensItInTheBrowserOnce()
	{
		mSession.BootToLobby();
		GameObject root = new GameObject("LobbyUIController");
		root.SetActive(false);
		LobbyUIController lobby = root.AddComponent<LobbyUIController>();

		// The link is passed with its leading "o" and opens as the https address that follows it.
		lobby.OpenURL("ohttps://game.example/event?id=3");

		Assert.Contains("OpenURL: https://game.example/event?id=3" + Environment.NewLine, Log);
		// No UrlScheme key is stored, so the link is not handled a second time later.
		Assert.False(PlayerPrefs.HasKey("UrlScheme"));
	}

	[Fact]
	public void CampaignLinkIsRegisteredWithTheServerOnce()
	{
		mSession.BootToLobby();
		// Setting the URL is enough to classify it as a campaign link.
		CustomURLScheme.url = AppInfo.customURLScheme + "://campaign?cid=spring&serial=AB12";
		Assert.Equal(CustomURLScheme.Type.Campaign, CustomURLScheme.type);
		CampaignHandler handler = new GameObject("CampaignHandler").AddComponent<CampaignHandler>();
		FrameLoop.RunFrame();
		// The handler's first frame has cleared the stored link.
		Assert.False(PlayerPrefs.HasKey("UrlScheme"));

		bool registered = false;
		// The first check returns true and starts registration, and the callback marks it as done.
		Assert.True(handler.CheckCampaign(() => registered = true));
		GameSession.Await(() => registered, "/dorbetor/register_check");

		Assert.Equal(new[] { "spring:AB12" }, mSession.server.State.CampaignRegistrations);
		// The second check returns false and sends nothing.
		Assert.False(handler.CheckCampaign());
	}

	[Fact]
	public void AdPlacementRewardReceivesItsPresentOnce()
	{
		mSession.BootToLobby();
		GameObject root = new GameObject("LobbyUIController");
		root.SetActive(false);
		LobbyUIController lobby = root.AddComponent<LobbyUIController>();
		int before = CurrentProfile.GetInventoryCount("IN0027");
		FiveRocksUnity.FiveRocksActionRequest reward = new FiveRocksUnity.FiveRocksActionRequest("reward_1", "campaign_booster", 1, "token");

		reward.DispatchTo(lobby);
		// Receiving the present adds two of IN0027.
		GameSession.Await(() => CurrentProfile.GetInventoryCount("IN0027") == before + 2, "/present/receive");

		// Shown again, the placement's reward is already received.
		reward.DispatchTo(lobby);
		// Splitting on the text yields three parts once it has appeared twice, meaning the second
		// dispatch also got its present list.
		GameSession.Await(() => Log.Split("/present/ids -> 0").Length == 3, "/present/ids");
		FrameLoop.RunFrame();
		// Occurrences are the split length minus one: exactly one receive, so the reward was not
		// paid twice.
		Assert.Equal(1, Log.Split("/present/receive ->").Length - 1);
		Assert.Equal(before + 2, CurrentProfile.GetInventoryCount("IN0027"));
	}

	[Fact]
	public void DebugMenuClonesATemplateUserAddsTheChosenMonsterAndLogsInWithATypedToken()
	{
		mSession.BootToLobby();
		new GameObject("PLServerAPI").AddComponent<OnDeviceDebugItem_PLServerAPI>();
		// The panel asks for the template list when it is first drawn: the user taps the template, then "clone user".
		GUI.tappedButton = "unittest";
		GameSession.Await(() => GUI.tappedButton == null, "/debug/user/template_list");
		GUI.tappedButton = "clone user";
		GameSession.Await(() => CurrentProfile.name == "unittest", "/debug/user/set");
		Assert.Equal(10000, CurrentProfile.premiumCurrency);

		// The second monster of its grid, then "add monster": the login of the answer's updates is loaded.
		int monsters = CurrentProfile.monsterBox.Count;
		string second = MonsterManager.GetInstance().mMonsterArchetypes.Keys.ElementAt(1);
		GUI.tappedButton = second;
		// A frame lets the panel take the monster choice before the add button is pressed.
		FrameLoop.RunFrame();
		GUI.tappedButton = "add monster";
		GameSession.Await(() => CurrentProfile.monsterBox.Count == monsters + 1, "/debug/monster_add");
		Assert.Equal(second, CurrentProfile.monsterBox.Last().mID);

		// A token typed into its empty field, then "Login user": the login goes out with it.
		Profile before = CurrentProfile;
		string token = "0123456789abcdef0123456789abcdef";
		// An empty button name targets the panel's empty text field, which receives typedText.
		GUI.tappedButton = string.Empty;
		GUI.typedText = token;
		FrameLoop.RunFrame();
		GUI.tappedButton = "Login user";
		// The login swaps in a new profile object, so the reference check ends the wait.
		GameSession.Await(() => CurrentProfile != before, "/login/user");
		Assert.Equal(token, PLNetworkManager.Instance.accessToken);
		// The added monster is still there in the profile loaded by the new login.
		Assert.Equal(monsters + 1, CurrentProfile.monsterBox.Count);
	}

	[Fact]
	public void DebugMenuEntersALabyrinthOfTheServersList()
	{
		mSession.BootToLobby();
		GameObject menu = new GameObject("OnDeviceDebugItem_Menu");
		OnDeviceDebugItem_Labyrinth panel = new GameObject("Labyrinth").AddComponent<OnDeviceDebugItem_Labyrinth>();
		panel.transform.parent = menu.transform;
		// The container is private, so reflection reads it; it is non-null once the server's list
		// has arrived.
		FieldInfo listed = typeof(OnDeviceDebugItem_Labyrinth).GetField("mLabyrinthsContainer", BindingFlags.Instance | BindingFlags.NonPublic);
		GameSession.Await(() => listed.GetValue(panel) != null, "/debug/labyrinth/list");

		GUI.tappedButton = "101 森の入口";
		GameSession.Await(() => Application.loadedLevelName == "InGameLabyrinth", "/debug/labyrinth/enter");
		Assert.Equal("101", LabyrinthManager.GetInstance().GetLabyrinthFromJSON(ProfileManager.GetInstance().mJSONToLoad).id);
		// The flag makes the level load from the stored labyrinth JSON.
		Assert.Equal(1, PlayerPrefs.GetInt("LoadLevelFromJSON"));
	}

	[Fact]
	public void AdTrackingTestPanelsSendWhatTheTappedButtonNames()
	{
		GameObject panels = new GameObject("touchPanel");
		panels.AddComponent<touchPanel>();
		panels.AddComponent<touchPanelAnalytics>();
		FrameLoop.RunFrame();
		GUI.tappedButton = "sendLtv";
		FrameLoop.RunFrame();
		GUI.tappedButton = "sendEventPurchaseB";
		FrameLoop.RunFrame();
		// The second of the two "sendLtv parm add" buttons.
		GUI.tappedButton = "sendLtv parm add";
		// Two buttons share this label, so the index picks the second of them.
		GUI.tappedIndex = 1;
		FrameLoop.RunFrame();

		Assert.Contains("FoxPlugin: sendLtv 207 ad43721890", Log);
		// No parameter is added for these taps.
		Assert.DoesNotContain("FoxPlugin: addParameter parmsample=", Log);
		Assert.Contains("FoxPlugin: sendLtv 207 5734829", Log);
		Assert.Contains("FoxPlugin: sendEventPurchase eventName, action, label, orderId, sku, itemName, 1.99, 1, JPY", Log);
	}
}
