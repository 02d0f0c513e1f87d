using System;
using System.Collections.Generic;
using System.Globalization;
using LitJson;
using UnityEngine;
using Xunit;
using static GameSession;

// Entering a labyrinth, what runs of it without its scene, the pause menu and in-run shop, finishing or resuming a run, raids, and the cloud backup of preferences and Lua flags.
public class LabyrinthTests : IDisposable
{
	readonly GameSession mSession = new GameSession();

	public void Dispose()
	{
		mSession.Dispose();
	}

	static void Run(Action<Action> request, string what)
	{
		bool done = false;
		request(() => done = true);
		GameSession.Await(() => done, what);
	}

	// The helper list of ChooseBotListViewController (BotManager), as LabyrinthTabUIController.DidChooseBot receives it.
	internal static Bot ChooseBot()
	{
		Run(done => BotManager.GetInstance().UpdateBotListRequest(done, null), "/bot/list");
		return BotManager.GetInstance().GetBot(0);
	}

	// LabyrinthTabUIController.UpdateMonsterTeam: every deck to /monster/team/update, then the login again.
	static void UpdateMonsterTeam()
	{
		Profile profile = CurrentProfile;
		List<TeamJSON> teams = new List<TeamJSON>();
		foreach (Deck deck in profile.monsterDeckList)
		{
			TeamJSON team = new TeamJSON();
			team.number = deck.number;
			team.monster_ids = deck.monsterIDs.ToArray();
			team.leader_monster_id = deck.leaderMonster;
			team.friend_index = deck.friendIndex;
			teams.Add(team);
		}
		NetworkRequest request = PLNetworkManager.Instance.UpdateMonsterTeam(JsonMapper.ToJson(teams.ToArray()), profile.monsterDeck.number);
		Run(done => request.Send(response => ProfileManager.GetInstance().UpdateProfile(done), response => Assert.Fail(response.text)), "/monster/team/update");
	}

	// LabyrinthTabUIController.EnterLabyrinth: /labyrinth/enter, then the data to load, the chosen helper and the level-only save (the preferences are saved while the transition fog plays).
	internal static void EnterLabyrinth(string labyrinthID, Bot bot)
	{
		UpdateMonsterTeam();
		NetworkRequest request = PLNetworkManager.Instance.EnterLabyrinth(labyrinthID, bot.user.id, bot.leader_monster.id, CurrentProfile.monsterDeck.number);
		Run(done => request.Send(response => done(), response => Assert.Fail(response.text)), "/labyrinth/enter");
		Run(done => PreferencesManager.GetInstance().SavePreferences(done), "/warehouse/set");
		PLLuaManager.GetInstance().RaiseEvent("OnEnterLabyrinth", labyrinthID);
		JSONLabyrinthData labyrinthData = JsonMapper.ToObject<JSONLabyrinthData>(JsonMapper.ToObject(request.response.result)["labyrinth"].ToJson());
		ProfileManager.GetInstance().mJSONToLoad = JsonMapper.ToJson(labyrinthData);
		CurrentProfile.chosenBot = bot;
		ProfileManager.GetInstance().Save();
		SerializeManager.GetInstance().SaveGame(true);
	}

	// The lobby's LobbyUIController (under its UI root, as in the scene) loads the level; its own Start, which builds the lobby's screens, is not run.
	internal static void LoadLabyrinthLevel()
	{
		GameObject uiRoot = new GameObject("UI Root");
		uiRoot.AddComponent<UIRoot>();
		GameObject lobbyObject = new GameObject("LobbyUIController");
		lobbyObject.transform.parent = uiRoot.transform;
		LobbyUIController lobby = lobbyObject.AddComponent<LobbyUIController>();
		lobby.enabled = false;
		LobbyUIController.GetInstance().EnterLabyrinth();
		GameSession.Await(() => Application.loadedLevelName == "InGameLabyrinth", "the level InGameLabyrinth");
	}

	// What Labyrinth.Initialize starts the run's log with, then a turn: a tile opened, an enemy met, hit and defeated (BattleLog of Player/Enemy), and a chest with its drop.
	internal static void PlayFirstTurn(JSONLabyrinthData labyrinth, string enemyID, int damage)
	{
		Profile profile = CurrentProfile;
		InGameLogManager log = InGameLogManager.GetInstance();
		log.Initialize(labyrinth.id, profile.monsterDeck, new int[6], labyrinth.stages.Count);
		log.AddStageActionTurn();
		log.AddOpenTile(0, 1);
		int enemy = log.AddAppearMonsterAndDrop(enemyID, labyrinth.monsters[0].life, 0, 1, null, null, null, 0);
		log.AddBattle(profile.monsterDeck.leaderMonster, enemyID, null, null, BattleLogTarget.P_T_E, BattleLogResult.HIT, damage, 0, null);
		log.UpdateAppearMonster(enemy, -1);
		int chest = log.AddAppearTreasureAndDrop(1, 1, null, "MT0002", null, 30);
		log.UpdateAppearTreasure(chest);
	}

	// What the lobby scene holds for an entry: the lobby under its UI root with the fog prefab and the top anchor (its Start, which builds the lobby's screens, is not run), the social bar, the dialog controller with its dialog, hidden (the dialog's Awake and Start, which build its layers, are not run), and the home tab with its root view, the hidden raid list and the map detail view's enter and booster buttons and booster count (the view's Start, which wires its decks, is not run).
	static LabyrinthTabUIController PlaceLabyrinthTab()
	{
		GameObject uiRoot = new GameObject("UI Root");
		uiRoot.AddComponent<UIRoot>();
		new GameObject("TopAnchor").transform.parent = uiRoot.transform;
		LobbyUIController lobby = Widget<LobbyUIController>(uiRoot, "LobbyUIController");
		lobby.enabled = false;
		lobby.mLobbyButtons = new GameObject[0];
		lobby.mFogTransitionPrefab = new GameObject("FogTransition");
		lobby.mFogTransitionPrefab.AddComponent<SsSprite>();
		MonsterTests.SocialBar();

		GameObject dialogObject = new GameObject("DialogController");
		dialogObject.SetActive(false);
		DialogUIController dialogUI = Widget<DialogUIController>(dialogObject, "DialogUI");
		dialogUI.gameObject.SetActive(false);
		Camera dialogCamera = Widget<Camera>(dialogUI.gameObject, "DialogCamera");
		dialogCamera.gameObject.SetActive(false);
		SetField(dialogUI, "dialogCamera", dialogCamera);
		SetField(dialogObject.AddComponent<DialogController>(), "dialogUI", dialogUI);
		dialogObject.SetActive(true);

		LabyrinthTabUIController tab = Widget<LabyrinthTabUIController>(lobby.gameObject, "LabyrinthTab");
		lobby.mLabyrinthTabGroup = tab;
		SetField(tab, "rootUI", Widget<GameUIController>(tab.gameObject, "RegionView"));
		RaidListViewController raidList = Widget<RaidListViewController>(tab.gameObject, "RaidListView");
		raidList.gameObject.SetActive(false);
		SetField(tab, "raidListView", raidList);
		MapDetailViewController view = Widget<MapDetailViewController>(tab.gameObject, "MapDetailView");
		view.enabled = false;
		tab.mMapDetailViewGroup = view;
		Func<string, string, GameUIButton> button = (name, message) => {
			GameUIButton placed = Widget<GameUIButton>(view.gameObject, name);
			placed.gameObject.AddComponent<BoxCollider>();
			placed.SetCallback(tab.gameObject, message);
			return placed;
		};
		SetField(view, "enterLabyrinthButton", button("EnterLabyrinthButton", "OnPressEnterMapButton").gameObject);
		SetField(view, "useSkillBoosterButton", button("UseSkillBoosterButton", "OnPressEnterMapWithSkillBoosterButton"));
		SetField(view, "skillBoosterCountLabel", Widget<UILabel>(view.gameObject, "SkillBoosterCount"));
		return tab;
	}

	// The entry as the player makes it in the lobby scene: LabyrinthListContainer's button of the region's first labyrinth (with the labels its prefab holds) pressed, ChooseBotListViewController's first helper chosen, the map detail view's button tapped, then the buttons of the alerts it raises, until the level is loaded.
	static void EnterFromTheLabyrinthTab(string mapDetailButton, params string[] alertButtons)
	{
		LabyrinthTabUIController tab = PlaceLabyrinthTab();
		RegionJSON region = null;
		Run(done => RegionManager.GetInstance().ShowRegionRequest("region_1", r => { region = r; done(); }), "/region/show");
		MapButtonUIController button = Widget<MapButtonUIController>(tab.gameObject, "MapButton");
		SetField(button, "titleLabel", Widget<UISysFontLabel>(button.gameObject, "Title"));
		SetField(button, "staminaCostLabel", Widget<UISysFontLabel>(button.gameObject, "StaminaCost"));
		SetField(button, "labyrinthLevelLabel", Widget<UISysFontLabel>(button.gameObject, "Level"));
		button.labyrinthData = region.labyrinths[0];
		button.labyrinthID = region.labyrinths[0].id;
		button.title = region.labyrinths[0].name;
		button.staminaCost = region.labyrinths[0].stamina_cost;
		button.labyrinthLevel = region.labyrinths[0].level;
		tab.OnPressMapButton(button);
		tab.DidChooseBot(ChooseBot());
		Tap(tab.mMapDetailViewGroup.transform.Find(mapDetailButton).gameObject);
		foreach (string title in alertButtons)
		{
			PressAlertButton(title);
		}
		GameSession.Await(() => Application.loadedLevelName == "InGameLabyrinth", "the level InGameLabyrinth");
	}

	[Fact]
	public void EnteringALabyrinthWithAHelperAndTheSkillBoosterPaysItsStaminaAndLoadsTheLevel()
	{
		mSession.BootToLobby();
		ProfileManager profiles = ProfileManager.GetInstance();
		Assert.Equal(20, profiles.CalculateCurrentStaminaPoint());
		Assert.Equal(1, CurrentProfile.GetSkillBoosterCount());

		// The booster button, its confirmation, then the notice that UseSkillBooster shows after /monster/team/update, /login/user and /inventory/use.
		EnterFromTheLabyrinthTab("UseSkillBoosterButton", "使用する", "OK");
		Assert.True(CurrentProfile.skillBoosted);
		Assert.Equal(0, CurrentProfile.GetSkillBoosterCount());
		Assert.Equal("200001", CurrentProfile.chosenBot.user.id);
		Assert.Equal("PL0015", CurrentProfile.chosenBot.leader_monster.master_id);
		Assert.Equal("101", LabyrinthManager.GetInstance().GetLabyrinthFromJSON(profiles.mJSONToLoad).id);
		Assert.Equal(1, PlayerPrefs.GetInt("LoadOnStart"));
		Assert.Equal(1, PlayerPrefs.GetInt("LoadLevelFromJSON"));
		Run(done => profiles.UpdateProfile(done), "/login/user");
		Assert.Equal(15, profiles.CalculateCurrentStaminaPoint());

		// ConfirmToRestoreStaminaByUsingPhilosophersStones
		Run(done => profiles.RecoverStaminaRequest(done, null), "/login/user/recover_stamina");
		Assert.Equal(20, profiles.CalculateCurrentStaminaPoint());
		Assert.Equal(4, CurrentProfile.premiumCurrency);
	}

	[Fact]
	public void AStaminaPotionRefillsTheStaminaThatEnteringCost()
	{
		mSession.BootToLobby();
		EnterLabyrinth("101", ChooseBot());
		Run(done => ProfileManager.GetInstance().UpdateProfile(done), "/login/user");
		Assert.Equal(15, ProfileManager.GetInstance().CalculateCurrentStaminaPoint());

		// ConfirmToRestoreStaminaByUsingInventories: one potion of InventoryManager.staminaRestoration (20), up to the maximum
		InventoryJSON potion = new InventoryJSON();
		potion.master_id = "IN0001";
		potion.count = 1;
		Run(done => InventoryManager.GetInstance().UseInventoriesRequest(new InventoryJSON[] { potion }, done, null), "/inventory/use");
		Assert.Equal(CurrentProfile.maxStamina, ProfileManager.GetInstance().CalculateCurrentStaminaPoint());
	}

	[Fact]
	public void TheEnteredLabyrinthIsLoggedAndAnItemOfBattleLuaRunsThroughGambitPlayer()
	{
		mSession.BootToLobby();
		EnterLabyrinth("101", ChooseBot());
		LoadLabyrinthLevel();
		JSONLabyrinthData labyrinth = LabyrinthManager.GetInstance().GetLabyrinthFromJSON(ProfileManager.GetInstance().mJSONToLoad);
		Assert.Single(labyrinth.stages);
		Assert.Equal("PL0012", labyrinth.monsters[0].monsterID);

		// The deck's elements against the enemy's (Fire): the attack ratios of PlayerAttackCalculator.
		MonsterManager monsters = MonsterManager.GetInstance();
		Element enemyElement = monsters.GetMonsterArchetypeFromID(labyrinth.monsters[0].monsterID).mElement;
		List<float> ratios = new List<float>();
		foreach (string uid in CurrentProfile.monsterDeck.monsterIDs)
		{
			if (!string.IsNullOrEmpty(uid))
			{
				string masterID = CurrentProfile.GetMonsterDataForUID(uid).mID;
				ratios.Add(MonsterManager.GetAttackElementBonusRatio(enemyElement, monsters.GetMonsterArchetypeFromID(masterID).mElement));
			}
		}
		Assert.Equal(new float[] { 1.0f, 1.5f, 0.5f, 0.9f }, ratios);

		PlayFirstTurn(labyrinth, "PL0012", 50);
		LabyrinthActionJSON action = JsonMapper.ToObject<LabyrinthActionJSON>(InGameLogManager.GetInstance().GetLabyrinthActionJSON());
		Assert.Equal("101", action.labyrinth_id);
		Assert.Equal(1, action.GetTurnCount());
		Assert.Equal(1, action.GetNumDefeatedEnemies());
		Assert.Equal("MT0002", action.GetDropList()[0].material);
		Assert.Equal("b1", action.initial_party.monster_5.id);
		Assert.Equal("pte", action.stages[0].battles[0].target);

		// TileItem.OnCreate and OnClick: the item's commands from Items.IT0001.OnActive, played, then Items.IT0001.OnFinish.
		GambitPlayer gambit = new GameObject("Item").AddComponent<GambitPlayer>();
		gambit.InitCommandWithLua("Items.IT0001.OnActive", "IT0001");
		Assert.Equal(new string[] { "GBPlaySE", "GBWaitTime", "GBRunLuaScript" }, Array.ConvertAll(gambit.commands, c => c.GetType().Name));
		Assert.Equal("回復薬", gambit.GetLuaString("Items.IT0001.Label"));
		gambit.StartGambitSequence();
		gambit.gambitEndActionDelegate = () => { PLLuaManager.GetInstance().CallFunction("Items.IT0001.OnFinish"); };
		FrameLoop.RunFrame();
		Assert.True(gambit.Running);
		GameSession.Await(() => !gambit.Running, "the item's commands");
		Assert.Equal(1, PLLuaManager.GetInstance().GetIntValue("Flag.usedPotionCount", 0));
		Assert.Equal("IT0001", PLLuaManager.GetInstance().GetStringValue("Flag.lastUsedItem"));
	}

	[Fact]
	public void AContinuedRunPaysItsStoneAndOnceClearedItsRewardsAndTraversalStepThroughTheExitChainAndReturnsToTheLobby()
	{
		mSession.BootToLobby();
		int materials = CurrentProfile.materials.Count;
		EnterLabyrinth("101", ChooseBot());
		LoadLabyrinthLevel();
		PlayFirstTurn(LabyrinthManager.GetInstance().GetLabyrinthFromJSON(ProfileManager.GetInstance().mJSONToLoad), "PL0012", 50);

		// A death's continue (ContinueUIController.DidPressContinueButton, then Labyrinth.ContinueLabyrinthRequest), with the InGameNetworkManager that Labyrinth.Start adds.
		InGameNetworkManager network = new GameObject("Labyrinth").AddComponent<InGameNetworkManager>();
		int stones = CurrentProfile.premiumCurrency;
		InGameLogManager.GetInstance().UpdateStageAction(0, false);
		InGameLogManager.GetInstance().UpdateLabyrinthAction(0, false);
		int continues = 0;
		network.ContinueLabyrinth(count => continues = count, () => Assert.Fail("the continue failed"), InGameLogManager.GetInstance().GetLabyrinthActionJSON());
		GameSession.Await(() => continues > 0, "/labyrinth/continue");
		Assert.Equal(1, continues);
		Assert.Equal(stones - ApplicationManager.GetInstance().GetContinuePrice(), CurrentProfile.premiumCurrency);

		// Labyrinth.ExitLabyrinthRequest.
		InGameLogManager.GetInstance().UpdateStageAction(CurrentProfile.GetHealth(), true);
		InGameLogManager.GetInstance().UpdateLabyrinthAction(continues, true, ExitLabyrinthReason.Cleared);
		// The first of the labyrinth's two missions is accomplished.
		InGameLogManager.GetInstance().UpdateAccomplishedLabyrinthMissions(new string[] { "101_1" });
		LabyrinthResult result = null;
		network.ExitLabyrinth(r => result = r, true, InGameLogManager.GetInstance().GetLabyrinthActionJSON());
		GameSession.Await(() => result != null, "/labyrinth/exit");
		PLLuaManager.GetInstance().RaiseEvent("OnExitLabyrinth", true);
		SerializeManager.GetInstance().ClearData();

		Assert.Equal(40, result.goldBase);
		Assert.Equal(5, result.expBase);
		Assert.Single(result.drops);
		LabyrinthMissionRewardJSON missionReward = Assert.Single(result.labyrinthMissionRewards);
		Assert.Equal("101_1", missionReward.id);
		Assert.Equal(100, missionReward.content.gold);
		Assert.Equal(1140, CurrentProfile.money);
		Assert.Equal(materials + 1, CurrentProfile.materials.Count);
		Assert.Contains(result.drops[0].materials[0], CurrentProfile.preferences.newReceivedMaterials);
		Assert.Equal(string.Empty, PlayerPrefs.GetString("ExitLabyrinthResponse"));
		Assert.Equal(0, PlayerPrefs.GetInt("LoadOnStart"));
		// The labyrinth was the traversal event's current step: the step's stone is paid and the event moves on.
		Assert.Equal(stones - ApplicationManager.GetInstance().GetContinuePrice() + 1, CurrentProfile.premiumCurrency);
		TraversalEventStatusJSON status = null;
		ContinentManager.GetInstance().GetTraversalEventStatus("continent_1", s => status = s, () => { });
		GameSession.Await(() => status != null, "/labyrinth/traverse/status");
		Assert.Equal(2, status.step);
		// The region's first clear (the update read by the exit chain), then the world map: the region, its mission and the continent are cleared.
		Assert.Equal("region_1", CurrentProfile.lastClearedRegionID);
		RegionJSON region = null;
		Run(done => RegionManager.GetInstance().ShowRegionRequest("region_1", r => { region = r; done(); }), "/region/show");
		Assert.True(region.cleared);
		Assert.Equal(1, region.labyrinths[0].clear_count);
		Assert.Equal(new[] { true, false }, Array.ConvertAll(region.labyrinths[0].missions, m => m.cleared));
		ContinentJSON[] continents = null;
		Run(done => ContinentManager.GetInstance().GetContinentListRequest(c => { continents = c; done(); }), "/continent/list");
		Assert.True(continents[0].cleared);
		Assert.Equal(1, continents[0].spots[0].region_cleared_count);

		// InGameUIController.CheckReturnToLobby once the fog of ReturnToLobby has stopped; the fog and content are the prefab's.
		GameObject uiObject = new GameObject("InGameUIController");
		InGameUIController ui = uiObject.AddComponent<InGameUIController>();
		GameObject fog = new GameObject("TransitionFog");
		fog.transform.parent = uiObject.transform;
		GameObject content = new GameObject("Content");
		content.transform.parent = uiObject.transform;
		SetField(ui, "transitionFog", fog.AddComponent<SsSprite>());
		SetField(ui, "inGameUIContent", content);
		ui.CallBackToLobby(null);
		GameSession.Await(() => Application.loadedLevelName == "Lobby", "the level Lobby");
	}

	// The pause menu and the in-run shop, from the menu button's handler (Labyrinth.ShowMenuWindow) and the in-run item shop's (InGameShopUIController.ShowWithItemShopView).
	[Fact]
	public void TheInRunShopSellsAndThePauseMenuSavesTheVolumeAndItsRetireEndsTheRunWithoutItsRewards()
	{
		mSession.BootToLobby();
		int materials = CurrentProfile.materials.Count;
		int stones = CurrentProfile.premiumCurrency;
		int potions = CurrentProfile.GetInventoryCount("IN0001");
		EnterLabyrinth("101", ChooseBot());
		LoadLabyrinthLevel();

		// What the level holds (InGameScene.Place), with the gameplay input's background, the dying effect, the hidden continue screen and the in-game UI's fog and content; Labyrinth.Start builds the run's first floor, then a turn is played.
		Labyrinth labyrinth = InGameScene.Place();
		GameObject gameplayUI = new GameObject("GameplayUI");
		SetField(gameplayUI.AddComponent<GameplayUIController>(), "editorBackground", Widget<BoxCollider>(gameplayUI, "EditorBackground").gameObject);
		labyrinth.mDyingEffect = new GameObject("DyingEffect");
		GameObject continueScreen = Widget<Transform>(labyrinth.gameObject, "ContinueScreen").gameObject;
		continueScreen.SetActive(false);
		SetField(labyrinth, "mContinueScreen", continueScreen);
		InGameUIController ui = InGameUIController.GetInstance();
		SetField(ui, "transitionFog", Widget<SsSprite>(ui.gameObject, "TransitionFog"));
		SetField(ui, "inGameUIContent", Widget<Transform>(ui.gameObject, "Content").gameObject);
		GameSession.Await(() => Labyrinth.GetInstance() == labyrinth, "Labyrinth.Start");
		PlayFirstTurn(labyrinth.mJSONLabyrinthData, "PL0012", 50);

		// The in-run shop as InGameUIController.CreateShopUIIfNeeded makes it under the UI root: the item view's web page sends its purchase links to PurchaseShopItem.
		GameObject uiRoot = new GameObject("UI Root");
		uiRoot.AddComponent<UIRoot>();
		InGameShopUIController shop = Widget<InGameShopUIController>(uiRoot, "InGameShopUI");
		ItemShopViewController itemShop = Widget<ItemShopViewController>(shop.gameObject, "ItemShopView");
		itemShop.gameObject.AddComponent<GameUILayout>();
		ShopWebViewController webView = Widget<ShopWebViewController>(itemShop.gameObject, "ItemShopWebView");
		UIPanel scrollView = Widget<UIPanel>(itemShop.gameObject, "ScrollView");
		scrollView.gameObject.AddComponent<UIDraggablePanel>();
		SetField(itemShop, "navigationUI", shop);
		SetField(itemShop, "itemShopWebView", webView);
		SetField(itemShop, "scrollView", scrollView);
		SetField(itemShop, "contentsGrid", Widget<UIGrid>(scrollView.gameObject, "Grid"));
		SetField(itemShop, "scrollCollider", Widget<BoxCollider>(scrollView.gameObject, "Collider"));
		foreach (string part in new[] { "frame", "background", "clipTopLeft", "clipBottomRight", "scrollBottomInset" })
		{
			SetField(itemShop, part, Widget<Transform>(itemShop.gameObject, part).gameObject);
		}
		SetField(shop, "itemShopView", itemShop);
		SetField(shop, "premiumCurrencyShopView", Widget<PremiumCurrencyShopViewController>(shop.gameObject, "PremiumCurrencyShopView"));
		SetField(shop, "overlay", Widget<Transform>(shop.gameObject, "Overlay").gameObject);
		SetField(shop, "title", Widget<Transform>(shop.gameObject, "Title").gameObject);
		shop.Init();
		shop.ShowWithItemShopView(false);
		GameSession.Await(() => webView.IsVisible() && !webView.IsLoading, "/shop/item/view.html");
		webView.GetComponent<NativeWebView>().LoadURL(AppInfo.customURLScheme + "://shop/item/purchase?shop_id=stamina_potion_1");
		PressAlertButton("OK");
		Assert.Equal(stones - 1, CurrentProfile.premiumCurrency);
		Assert.Equal(potions + 1, CurrentProfile.GetInventoryCount("IN0001"));

		PauseMenuUIController menu = labyrinth.mMenuGroup.AddComponent<PauseMenuUIController>();
		PauseMenuMissionListViewController missionList = Widget<PauseMenuMissionListViewController>(menu.gameObject, "MissionList");
		SetField(missionList, "listItems", new PauseMenuMissionListItem[0]);
		SetField(menu, "missionListView", missionList);
		UISlider bgmSlider = Widget<UISlider>(menu.gameObject, "BGMVolumeSlider");
		SetField(menu, "bgmVolumeSlider", bgmSlider);
		SetField(menu, "seVolumeSlider", Widget<UISlider>(menu.gameObject, "SEVolumeSlider"));
		SetField(menu, "skillCutinButtonLabel", Widget<UISysFontLabel>(menu.gameObject, "SkillCutinLabel"));
		SetField(menu, "storyReplayButtonLabel", Widget<UISysFontLabel>(menu.gameObject, "StoryReplayLabel"));
		foreach (string part in new[] { "overlay", "window", "windowBackground", "retireButtonGroup", "bingoInfoButtonGroup" })
		{
			SetField(menu, part, Widget<Transform>(menu.gameObject, part).gameObject);
		}
		menu.gameObject.SetActive(true);
		FrameLoop.RunFrame();
		Assert.False(menu.gameObject.activeSelf);

		// The volume, saved when the menu closes.
		labyrinth.ShowMenuWindow();
		Assert.True(menu.gameObject.activeSelf);
		bgmSlider.sliderValue = 0.3f;
		menu.gameObject.SendMessage("DidBGMVolumeSliderChange");
		menu.gameObject.SendMessage("DidPressCloseButton");
		GameSession.Await(() => (int)mSession.server.State.Settings["volume_bgm"] == 3 && !menu.gameObject.activeSelf, "/login/user/edit_settings");

		// Retire, cancelled: the menu hides under the alert, then is back, and the run goes on.
		labyrinth.ShowMenuWindow();
		menu.gameObject.SendMessage("DidPressRetireButton");
		GameSession.Await(() => !menu.gameObject.activeSelf, "the pause menu hidden");
		PressAlertButton("メニューに戻る");
		Assert.True(menu.gameObject.activeSelf);
		Assert.Equal(1, PlayerPrefs.GetInt("LoadOnStart"));

		// Retire, confirmed: the run is logged as retired, the exit chain pays no drop and no gold, and the lobby is loaded.
		menu.gameObject.SendMessage("DidPressRetireButton");
		PressAlertButton("リタイアする");
		Assert.Equal("retire", InGameLogManager.GetInstance().GetLabyrinthAction().status);
		GameSession.Await(() => Application.loadedLevelName == "Lobby", "the level Lobby");
		Assert.Equal(1000, CurrentProfile.money);
		Assert.Equal(materials, CurrentProfile.materials.Count);
		Assert.Equal(0, PlayerPrefs.GetInt("LoadOnStart"));
	}

	[Fact]
	public void AnInterruptedRunIsResumedByTheTitle()
	{
		mSession.BootToLobby();
		EnterFromTheLabyrinthTab("EnterLabyrinthButton");

		// A new process holds no labyrinth to load but the save: SerializeManager.LoadGame has to read it.
		ProfileManager.GetInstance().mJSONToLoad = null;
		Application.LoadLevel("TitleScreen");
		GameSession.Await(() => Application.loadedLevelName == "TitleScreen", "the title");
		GameSession.Await(() => Application.loadedLevelName != "TitleScreen", "the boot");
		Assert.Equal("InGameLabyrinth", Application.loadedLevelName);

		// Labyrinth.Start: the player, then the level-only save's run on its first floor, the player placed on an open tile.
		Labyrinth labyrinth = InGameScene.Place();
		FrameLoop.RunUntil(() => false, 2f);
		Assert.Equal("101", labyrinth.labyrinthID);
		Assert.Equal(0, PlayerPrefs.GetInt("LoadLevelFromJSON"));
		Assert.Equal(0, QUABERENAlertView.GetCountOfAlertViews());
		Assert.Equal("InGameLabyrinth", Application.loadedLevelName);
		Assert.Equal(1, Player.GetInstance().floorNumber);
		Assert.True(Player.GetInstance().GetCurrentTile().open);

		// A save with an enemy out on the floor (as a cleared stage makes it), on a device whose language writes 0,5: its Lua table and buffs come back as they were.
		Tile tile = labyrinth.mTiles[2, 3].GetComponent<Tile>();
		tile.OpenTile(false, true);
		FrameLoop.RunUntil(() => false, 1f);
		Enemy enemy = tile.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>();
		PLLuaManager.GetInstance().luaContext.DoString(enemy.enemyLuaTableName + ".mood = \"angry\" " + enemy.enemyLuaTableName + ".warned = true " + enemy.enemyLuaTableName + ".rate = 0.5");
		Buff buff = new Buff("GBBuffAttack");
		buff.mAttack = 0.5f;
		enemy.AddBuff(buff);
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			SerializeManager.GetInstance().SaveGame(false);
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
		ProfileManager.GetInstance().mJSONToLoad = null;
		Application.LoadLevel("TitleScreen");
		GameSession.Await(() => Application.loadedLevelName == "TitleScreen", "the title");
		GameSession.Await(() => Application.loadedLevelName != "TitleScreen", "the boot");
		labyrinth = InGameScene.Place();
		FrameLoop.RunUntil(() => false, 2f);
		enemy = labyrinth.mTiles[2, 3].GetComponent<Tile>().GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>();
		LuaInterface.LuaTable table = PLLuaManager.GetInstance().luaContext.GetTable(enemy.enemyLuaTableName);
		Assert.Equal(new object[] { "angry", true, 0.5 }, new[] { table["mood"], table["warned"], table["rate"] });
		Assert.Equal(0.5f, enemy.buffs.Find(b => b.mSkillID == "GBBuffAttack").mAttack);
	}

	[Fact]
	public void ARaidBossLeftAliveLetsFriendsBeAskedForRescueAndItsDefeatPaysTheRaidResult()
	{
		mSession.BootToLobby();
		ProfileManager profiles = ProfileManager.GetInstance();

		// LobbyUIController.CheckRaidEvent, then the raid list of the event's region.
		RaidEvent raidEvent = null;
		Run(done => RaidManager.GetInstance().ShowRaidEventRequest(e => { raidEvent = e; done(); }, null), "/raid/event");
		RegionJSON region = null;
		Run(done => RegionManager.GetInstance().ShowRegionRequest(raidEvent.region_id, r => { region = r; done(); }), "/region/show");
		Raid raid = new Raid(region.raids[0]);
		Assert.Equal(500, raid.GetAdjustedBossMaxLife());

		// DidPressRaidUseTPButton, then PrepareToEnterRaid and EnterRaid; Labyrinth.ExitRaidRequest: the boss takes the hits of the run.
		Assert.Equal(3, profiles.CalculateCurrentBattlePoint());
		Bot bot = ChooseBot();
		UpdateMonsterTeam();
		Func<int, LabyrinthResult> runRaid = damage => {
			int bossLife = 0;
			int turns = 0;
			string labyrinthData = null;
			Run(done => RaidManager.GetInstance().EnterRaidRequest(raid.id, bot.user.id, bot.leader_monster.id, CurrentProfile.monsterDeck.number, 1, (data, life, turnCount) => {
				labyrinthData = data;
				bossLife = life;
				turns = turnCount;
				done();
			}, null, message => Assert.Fail(message)), "/raid/enter");
			// The turns of the 1 BP paid, as the raid list's button promises (RaidAttendeeListViewController).
			Assert.Equal(raidEvent.bp1_turn, turns);
			JSONLabyrinthData labyrinth = LabyrinthManager.GetInstance().GetLabyrinthFromJSON(labyrinthData);
			Assert.Equal(raid.id, labyrinth.raid_id);
			PlayFirstTurn(labyrinth, raid.boss.master_id, Math.Min(damage, bossLife));
			InGameLogManager.GetInstance().UpdateStageAction(CurrentProfile.GetHealth(), true);
			InGameLogManager.GetInstance().UpdateLabyrinthAction(0, true, ExitLabyrinthReason.Cleared);
			LabyrinthResult exited = null;
			RaidManager.GetInstance().ExitRaidRequest(labyrinth.raid_id, true, InGameLogManager.GetInstance().GetLabyrinthActionJSON(), r => exited = r);
			GameSession.Await(() => exited != null, "/raid/exit");
			return exited;
		};

		// A boss left alive lets the player ask friends for rescue (RaidRescueRequestUIController.Show and DidPressSendButton).
		LabyrinthResult result = runRaid(100);
		Assert.False(result.killed);
		Assert.True(result.canRequestRescue);
		Run(done => profiles.UpdateProfile(done), "/login/user");
		Assert.Equal(2, profiles.CalculateCurrentBattlePoint());
		RaidPlayer[] helpers = null;
		Run(done => RaidManager.GetInstance().ShowRaidHelpListRequest(h => { helpers = h; done(); }), "/raid/help/list");
		Assert.Equal("アカネ", Assert.Single(helpers).user.user.nickname);
		Run(done => RaidManager.GetInstance().RaidHelpRequest(raid.id, new[] { helpers[0].user.user.id }, done, () => Assert.Fail("the rescue request failed")), "/raid/help/request");

		result = runRaid(500);
		Assert.True(result.killed);
		Assert.False(result.canRequestRescue);
		string killedMessage = null;
		Run(done => RaidManager.GetInstance().EnterRaidRequest(raid.id, bot.user.id, bot.leader_monster.id, CurrentProfile.monsterDeck.number, 1, (data, life, turnCount) => Assert.Fail("entered a defeated raid"), null, message => {
			killedMessage = message;
			done();
		}), "/raid/enter of the defeated boss");
		Assert.Equal("すでに討伐されています。", killedMessage);

		// LobbyUIController.CheckRaidResult and ShowRaidResultUI.
		RaidResultJSON[] results = null;
		Run(done => RaidManager.GetInstance().GetRaidResultList(r => { results = r; done(); }, null), "/raid/result/list");
		Assert.False(results[0].received || results[0].under_holding);
		int gold = CurrentProfile.money;
		int stones = CurrentProfile.premiumCurrency;
		ReceivedRaidResultJSON received = null;
		Run(done => RaidManager.GetInstance().ReceiveRaidResult(results[0].raid_id, r => { received = r; profiles.UpdateProfile(done); }, null), "/raid/result/receive");
		Assert.Equal(0, received.raid.boss.life);
		Assert.Equal(gold + 150, CurrentProfile.money);
		Assert.Equal(stones + 1, CurrentProfile.premiumCurrency);

		// The raid chosen (DidPressRaidListItem) for 3 points with the helper; its entry button (DidPressEnterRaidButton) without the points suggests a stone (SuggestToRestoreBP) and goes on to the entry, which the defeated boss refuses.
		MonsterTests.SocialBar();
		LabyrinthTabUIController tab = new GameObject("LabyrinthTabUIController").AddComponent<LabyrinthTabUIController>();
		SetField(tab, "selectedRaid", raid);
		SetField(tab, "raidTPAmount", 3);
		tab.chosenBot = bot;
		Assert.True(profiles.CalculateCurrentBattlePoint() < 3);
		tab.DidPressEnterRaidButton();
		Func<string, QUABERENAlertViewButton> alertButton = title => Array.Find(UnityEngine.Object.FindObjectsOfType<QUABERENAlertViewButton>(), b => b.name == title);
		alertButton("回復する").gameObject.SendMessage("OnClick");
		GameSession.Await(() => alertButton("OK") != null, "/login/user/recover_bp");
		Assert.Equal(3, profiles.CalculateCurrentBattlePoint());
		Assert.Equal(stones, CurrentProfile.premiumCurrency);
		alertButton("OK").gameObject.SendMessage("OnClick");
		GameSession.Await(() => alertButton("close") != null, "/monster/team/update, /raid/enter");
		Assert.Equal(3, profiles.CalculateCurrentBattlePoint());
	}

	[Fact]
	public void PreferencesAndLuaFlagsSavedToTheWarehouseAreRestored()
	{
		mSession.BootToLobby();
		Profile profile = CurrentProfile;
		PLLuaManager lua = PLLuaManager.GetInstance();
		lua.luaContext.DoString("Flag.metSage = true");
		lua.SaveLuaFlag();
		profile.AddFavoriteMonster("m2");
		profile.preferences.pvpProgressID = "progress-1";
		Run(done => PreferencesManager.GetInstance().SavePreferences(done), "/warehouse/set");

		// What this device loses (ProfileManager.ClearCache marks the keys to clear on the next load).
		lua.luaContext.DoString("Flag.metSage = nil");
		PlayerPrefs.DeleteKey("advertizemental");
		profile.preferences = new PreferencesJSON();
		PlayerPrefs.SetString("preferenceKeysWillBeCleared", "pvpProgressID");

		Run(done => PreferencesManager.GetInstance().LoadPreferences(done, () => Assert.Fail("/warehouse/get")), "/warehouse/get");
		Assert.True(lua.GetBoolValue("Flag.metSage", false));
		Assert.Contains("metSage", PlayerPrefs.GetString("advertizemental"));
		Assert.Equal(new string[] { "m2" }, CurrentProfile.preferences.favoriteMonsters);
		Assert.Null(CurrentProfile.preferences.pvpProgressID);
	}
}
