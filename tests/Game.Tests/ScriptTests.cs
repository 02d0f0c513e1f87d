using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static GameSession;

// Jobs 7, 8, 9, 13, 24 and 27 as the server stand-in's Lua scripts drive them: skills, items, the locked chest, the PvP rules and mission counts across runs.
public class ScriptTests : IDisposable
{
	readonly GameSession mSession = new GameSession();

	public void Dispose()
	{
		MonsterTests.RunningLabyrinth.Set(null);
		BingoManager.GetInstance().activeCardData = null;
		mSession.Dispose();
	}

	// From the lobby into labyrinth 101, whose level load requires Battle.lua.
	JSONLabyrinthData EnterLabyrinth101()
	{
		mSession.BootToLobby();
		LabyrinthTests.EnterLabyrinth("101", LabyrinthTests.ChooseBot());
		LabyrinthTests.LoadLabyrinthLevel();
		return LabyrinthManager.GetInstance().GetLabyrinthFromJSON(ProfileManager.GetInstance().mJSONToLoad);
	}

	// The scene's Labyrinth, which a skill's or an item's choice of target goes through; its Start is not run.
	static Labyrinth HeldLabyrinth()
	{
		GameObject scene = new GameObject("Labyrinth");
		scene.SetActive(false);
		Labyrinth labyrinth = scene.AddComponent<Labyrinth>();
		MonsterTests.RunningLabyrinth.Set(labyrinth);
		return labyrinth;
	}

	// What TileItem.OnCreate and Monster.CreateActiveSkill build: a GambitPlayer of the Lua entry's OnActive.
	static GambitPlayer Commands(string table, string id)
	{
		GambitPlayer gambit = new GameObject(id).AddComponent<GambitPlayer>();
		gambit.InitCommandWithLua(table + "." + id + ".OnActive", id);
		return gambit;
	}

	static string[] NamesOf(GambitPlayer gambit)
	{
		return Array.ConvertAll(gambit.commands, c => c.GetType().Name);
	}

	static int KeyCount(string inventoryID)
	{
		InventoryJSON key = CurrentProfile.inventories.Find(i => i.master_id == inventoryID);
		return key == null ? 0 : key.count;
	}

	[Fact]
	public void TheLeadersActiveSkillWaitsForItsTargetAndTheLabyrinthsEnemyTakesItsSkillsAttack()
	{
		JSONLabyrinthData labyrinth = EnterLabyrinth101();

		// The deck leader's skill, tapped: it waits for the enemy it hits until the skill window is closed.
		string skillID = MonsterManager.GetInstance().GetMonsterArchetypeFromID(CurrentProfile.GetMonsterDataForUID(CurrentProfile.monsterDeck.leaderMonster).mID).mActiveSkillID;
		GambitPlayer skill = Commands("ActiveSkills", skillID);
		Assert.Equal(new[] { "GBSelectEnemy", "GBElementAttackSingle" }, NamesOf(skill));
		GBElementAttackSingle attack = (GBElementAttackSingle)skill.commands[1];
		Assert.Equal(Element.Fire, attack.element);
		Assert.Equal(1.5f, attack.modifier);
		Labyrinth scene = HeldLabyrinth();
		skill.StartGambitSequence();
		FrameLoop.RunFrame();
		Assert.Same(skill.commands[0], scene.selectedGambit);
		Assert.Equal(SelectTarget.Enemy, scene.mSelectTarget);
		Assert.True(skill.Running);
		scene.selectedGambit = null;
		Assert.False(skill.Running);

		// Enemy.CreateGambitPlayerForAction("OnTurn") for the labyrinth's enemy: its skill's attack at the master's power, given the enemy's own Lua table.
		GameObject enemyObject = new GameObject("Enemy");
		enemyObject.SetActive(false);
		Enemy enemy = enemyObject.AddComponent<Enemy>();
		enemy.mEnemyData = labyrinth.monsters[0];
		typeof(Enemy).GetMethod("CreateGambitPlayerForAction", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(enemy, new object[] { "OnTurn" });
		Assert.Equal("ES0001", enemy.gambitPlayer.SkillID);
		Assert.Equal(new[] { "GBEnemyAttack" }, NamesOf(enemy.gambitPlayer));
		Assert.Equal(float.Parse(SkillManager.GetInstance().GetEnemySkillForID("ES0001").parameter1), ((GBEnemyAttack)enemy.gambitPlayer.commands[0]).power);
		Assert.NotNull(PLLuaManager.GetInstance().luaContext.GetTable(enemy.enemyLuaTableName));
	}

	[Fact]
	public void TheBombHitsTheEnemiesAroundTheOneItIsThrownAt()
	{
		EnterLabyrinth101();
		GambitPlayer bomb = Commands("Items", "IT0002");
		Assert.Equal(ItemManager.GetInstance().GetItemMasterWithID("IT0002").name, bomb.GetLuaString("Items.IT0002.Label"));
		Assert.Equal(new[] { "GBSelectEnemy", "GBElementAttackMultiStatic" }, NamesOf(bomb));
		GBElementAttackMultiStatic blast = (GBElementAttackMultiStatic)bomb.commands[1];
		Assert.Equal(30, blast.damage);
		Assert.Equal(new[] { 1, 1 }, new[] { blast.extendX, blast.extendY });

		// TileItem.OnClick: the bomb waits for an enemy; a tap on anything else is not taken.
		Labyrinth scene = HeldLabyrinth();
		bomb.StartGambitSequence();
		FrameLoop.RunFrame();
		Assert.Same(bomb.commands[0], scene.selectedGambit);
		scene.selectedObject = new GameObject("Coin");
		Assert.Null(scene.selectedObject);
		FrameLoop.RunFrame();
		Assert.True(bomb.Running);
	}

	// What the InGameLabyrinth scene holds for a locked chest: InGameUIController with its LockedTreasureChestUIController (labels, key icon, RewardChest, overlay, content and the two buttons), and the Resources prefab RewardDialogUIRoot whose overlay closes it.
	static LockedTreasureChestUIController PlaceLockedChestUI()
	{
		GameObject root = new GameObject("InGameUIController");
		root.SetActive(false);
		LockedTreasureChestUIController ui = Widget<LockedTreasureChestUIController>(root, "LockedTreasureChestUI");
		SetField(root.AddComponent<InGameUIController>(), "lockedTreasureChestUI", ui);
		foreach (string label in new[] { "titleLabel", "messageLabel", "keyCountLabel" })
		{
			SetField(ui, label, Widget<UISysFontLabel>(ui.gameObject, label));
		}
		SetField(ui, "keyIcon", Widget<CommonIcon>(ui.gameObject, "KeyIcon"));
		SetField(ui, "overlay", Widget<UISprite>(ui.gameObject, "Overlay").gameObject);
		SetField(ui, "content", Widget<UIPanel>(ui.gameObject, "Content").gameObject);
		SetField(ui, "openWithKeyButton", Button(ui.gameObject, "OpenWithKeyButton", "DidPressOpenWithKeyButton"));
		SetField(ui, "forceOpenButton", Button(ui.gameObject, "ForceOpenButton", "DidPressForceOpenButton"));
		RewardChest chest = Widget<RewardChest>(ui.gameObject, "RewardChest");
		SetField(ui, "chest", chest);
		foreach (string part in new[] { "content", "unopenedChest", "openingChest", "openingChestIconPivot", "openedChest", "openedChestIconPivot", "openChestEffect" })
		{
			SetField(chest, part, Widget<UIPanel>(chest.gameObject, part).gameObject);
		}
		foreach (string sprite in new[] { "unopenedChestSprite", "openingChestFrontSprite", "openingChestBackSprite", "openedChestSprite" })
		{
			SetField(chest, sprite, Widget<UISprite>(chest.gameObject, sprite));
		}
		root.SetActive(true);

		GameObject dialog = new GameObject("RewardDialogUIRoot");
		dialog.SetActive(false);
		GameObject balloon = Widget<UISprite>(dialog, "Balloon").gameObject;
		GameObject overlay = Button(dialog, "Overlay", "DidPressOverlay");
		RewardDialogController controller = dialog.AddComponent<RewardDialogController>();
		SetField(controller, "overlay", overlay);
		SetField(controller, "balloons", new[] { balloon });
		SetField(controller, "titleLabels", new[] { Widget<UISysFontLabel>(balloon, "Title") });
		SetField(controller, "messageLabels", new[] { Widget<UISysFontLabel>(balloon, "Message") });
		SetField(controller, "rewardContainers", new RewardContainer[0]);
		Func<string, Type, UnityEngine.Object> boot = FrameLoop.loadResource;
		FrameLoop.loadResource = (path, type) => path == dialog.name ? dialog : boot(path, type);
		FrameLoop.RunFrame();
		return ui;
	}

	// A GameUIButton with its collider, sending its message to the parent.
	static GameObject Button(GameObject parent, string name, string message)
	{
		GameUIButton button = Widget<GameUIButton>(parent, name);
		button.gameObject.AddComponent<BoxCollider>();
		button.SetCallback(parent, message);
		return button.gameObject;
	}

	// Taps a shown button as a player does until the tap is taken: GameUIButton takes none for a second after the last, nor does a dialog still opening.
	static void TapUntil(Transform button, Func<bool> taken, string what)
	{
		GameSession.Await(() => {
			if (button.gameObject.activeInHierarchy) LabyrinthTests.Tap(button.gameObject);
			return taken();
		}, what);
	}

	// The chest's button pressed, then the reward dialog closed by its overlay; returns the dialog's title and message.
	static string OpenChest(GambitPlayer chest, LockedTreasureChestUIController ui, string button)
	{
		TapUntil(ui.transform.Find(button), () => !ui.transform.Find(button).GetComponent<BoxCollider>().enabled, button);
		RewardDialogController dialog = null;
		GameSession.Await(() => (dialog = UnityEngine.Object.FindObjectOfType<RewardDialogController>()) != null, "/gacha/draw and the reward dialog");
		string shown = Text(dialog.transform, "Balloon/Title") + " " + Text(dialog.transform, "Balloon/Message");
		TapUntil(dialog.transform.Find("Overlay"), () => !chest.Running && !ui.gameObject.activeSelf, "the chest's dialog hidden and the next command played");
		return shown;
	}

	static string Text(Transform parent, string path)
	{
		return parent.Find(path).GetComponent<UISysFontLabel>().Text;
	}

	[Fact]
	public void TheLockedChestOfLabyrinth101OpensWithItsKeyAndByForce()
	{
		JSONLabyrinthData labyrinth = EnterLabyrinth101();
		string itemID = labyrinth.stages[0].tiles.SelectMany(row => row).Single(tile => !string.IsNullOrEmpty(tile.dI)).dI;
		LockedTreasureChestUIController ui = PlaceLockedChestUI();

		// TileItem.OnClick plays the chest's command: its dialog, with the one key held.
		GambitPlayer chest = Commands("Items", itemID);
		chest.StartGambitSequence();
		FrameLoop.RunFrame();
		Assert.Equal("鍵のかかった宝箱", Text(ui.transform, "titleLabel"));
		Assert.Equal("*1* 個所持", Text(ui.transform, "keyCountLabel"));
		int materials = CurrentProfile.materials.Count(m => m.mID == "MT0005");
		string shown = OpenChest(chest, ui, "OpenWithKeyButton");
		Assert.Equal("*宝箱の鍵* を使って宝箱を開けた！ " + MonsterManager.GetInstance().GetMaterialArchetypeFromID("MT0005").mName + " を獲得！", shown);
		Assert.Equal(0, KeyCount("IN0031"));
		Assert.Equal(materials + 1, CurrentProfile.materials.Count(m => m.mID == "MT0005"));

		// Played again without a key: the shop is offered and its cancel reopens the dialog, whose force button pays a stone.
		chest.StartGambitSequence();
		FrameLoop.RunFrame();
		Assert.Equal("*0* 個所持", Text(ui.transform, "keyCountLabel"));
		TapUntil(ui.transform.Find("OpenWithKeyButton"), () => QUABERENAlertView.GetCountOfAlertViews() > 0, "the alert of no key");
		LabyrinthTests.TapAlertButton("キャンセル");
		Assert.True(ui.transform.Find("ForceOpenButton").GetComponent<BoxCollider>().enabled);
		int stones = CurrentProfile.premiumCurrency;
		Assert.StartsWith("力づくで宝箱を開けた！ ", OpenChest(chest, ui, "ForceOpenButton"));
		Assert.Equal(stones - 1, CurrentProfile.premiumCurrency);
	}

	[Fact]
	public void APvpTeamStartsWithItsSkillPointsAndASkillReadsWhatItDoesInPvp()
	{
		mSession.BootToLobby();
		// PvPLabyrinth's teams under their field.
		GameObject field = new GameObject("Field");
		PvPTeam player = new GameObject("PlayerTeam").AddComponent<PvPTeam>();
		player.Init(field, PvPTeamId.PlayerTeamId);
		Assert.Equal(2f, player.skillPoints);
		player.CollectFogs(PvPTeam.fogCostPerSkillPoint, false);
		Assert.Equal(3f, player.skillPoints);

		// PvPActor.CreateActiveSkill, once the level load has required Battle.lua.
		PLLuaManager.GetInstance().luaContext.DoString("require \"Battle\"");
		PvPSkillData skill = new PvPSkillData();
		skill.ReadSkillData(new GameObject("Actor").AddComponent<GambitPlayer>(), "AS0001");
		Assert.Equal(PvPActiveSkillType.Attack, skill.skillType_);
		Assert.Equal(Element.Fire, skill.element_);
		Assert.Equal(3, skill.requiredSkillPoints_);
		Assert.Equal(150f, skill.CalcSkillAttack(100f));
	}

	[Fact]
	public void ABingoCellCountsTheFogBrokenOverTwoRuns()
	{
		mSession.BootToLobby();
		MissionJSON mission = MiscJobsTests.SelectBingoCard("bundle_1:card_1").GetCellAt(1, 1).mission;
		Assert.Equal("{\"count\":15}", mission.param_json);

		// Each run's level holds its LabyrinthMissionManager, and Tile.OpenTile counts each broken fog; Labyrinth.ExitLabyrinthRequest raises OnExitLabyrinth once the exit is answered.
		Func<int, LabyrinthMissionManager> run = brokenFog => {
			LabyrinthMissionManager missions = new GameObject("LabyrinthMissionManager").AddComponent<LabyrinthMissionManager>();
			missions.Init();
			missions.AddBrokenFogCount(brokenFog);
			return missions;
		};
		LabyrinthMissionManager first = run(10);
		Assert.False(LabyrinthMissionManager.IsAccomplished(mission));
		PLLuaManager.GetInstance().RaiseEvent("OnExitLabyrinth", true);
		UnityEngine.Object.DestroyImmediate(first.gameObject);

		run(5);
		int value;
		Assert.True(LabyrinthMissionManager.GetLabyrinthMissionProgress(mission, out value));
		Assert.Equal(15, value);
		Assert.True(LabyrinthMissionManager.IsAccomplished(mission));
	}
}
