using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static GameSession;

// The server stand-in's Lua scripts as the game runs them: skills, items, the locked chest, the PvP rules and mission counts across runs.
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

	// Labyrinth 101's floor as Labyrinth.Start builds it on what the InGameLabyrinth scene holds, with the fog over its enemies of those rows (2 and 3) of column 3 broken by Tile.OpenTile; returns the enemies spawned there.
	Enemy[] EnterTheFloorAndOpenItsEnemies(params int[] rows)
	{
		EnterLabyrinth101();
		Labyrinth labyrinth = InGameScene.Place();
		FrameLoop.RunUntil(() => false, 2f);
		return rows.Select(row => {
			Tile tile = labyrinth.mTiles[row, 3].GetComponent<Tile>();
			tile.OpenTile(false, true);
			FrameLoop.RunUntil(() => false, 1f);
			return tile.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>();
		}).ToArray();
	}

	// What TileItem.OnCreate and Monster.CreateActiveSkill build: a GambitPlayer of the Lua entry's OnActive.
	static GambitPlayer Commands(string table, string id)
	{
		GambitPlayer gambit = new GameObject(id).AddComponent<GambitPlayer>();
		gambit.InitCommandWithLua(table + "." + id + ".OnActive", id);
		return gambit;
	}

	static int KeyCount(string inventoryID)
	{
		InventoryJSON key = CurrentProfile.inventories.Find(i => i.master_id == inventoryID);
		return key == null ? 0 : key.count;
	}

	[Fact]
	public void TheActiveSkillHitsTheEnemyItIsAimedAtAndTheEnemysSkillHitsThePlayerOnItsTurn()
	{
		Enemy enemy = EnterTheFloorAndOpenItsEnemies(2)[0];
		Labyrinth labyrinth = Labyrinth.GetInstance();
		Player player = Player.GetInstance();
		Monster monster = player.monsters[0].GetComponent<Monster>();

		// The first monster's skill used (PLLuaManager.CallActiveSkill): it waits for an enemy, then the one tapped (the enemy's own click handler) takes its hit.
		Assert.True(PLLuaManager.GetInstance().CallActiveSkill(monster.monsterArchetype.mActiveSkillID, "OnActive"));
		FrameLoop.RunFrame();
		Assert.IsType<GBSelectEnemy>(labyrinth.selectedGambit);
		GBElementAttackSingle attack = labyrinth.selectedGambit.GetComponent<GBElementAttackSingle>();
		enemy.OnClick();
		FrameLoop.RunUntil(() => false, 2f);
		// GBElementAttackSingle: the monster's attack times the skill's modifier; Enemy.AddHealth: Fire on a Fire enemy is neither strong nor weak, less its armour.
		Assert.Equal(new[] { Element.Fire, Element.Fire }, new[] { attack.element, enemy.mElement });
		Assert.Equal(enemy.maxHealth - ((int)(monster.attack * attack.modifier) - enemy.defense), enemy.health);

		// The hit woke it: once the turns passed (Labyrinth.PassTurn, as a broken fog passes one) have run its counter down, its OnTurn plays ES0001, an attack at its master's power, and hands the turn back.
		int health = player.health;
		for (int turns = enemy.waitTime; turns > 0; turns--)
		{
			labyrinth.PassTurn();
			FrameLoop.RunUntil(() => false, 1f);
		}
		GBEnemyAttack skill = enemy.GetComponent<GBEnemyAttack>();
		Assert.Equal(float.Parse(SkillManager.GetInstance().GetEnemySkillForID("ES0001").parameter1), skill.power);
		Assert.Equal(health - (int)(enemy.mEnemyData.damage * skill.power), player.health);
		Assert.Equal(GameState.PlayerWait, labyrinth.gameState);
	}

	[Fact]
	public void SkillCommandsHitEachEnemyTheyReachOnceAndAMonstersHealthAttackUsesThePlayersHealth()
	{
		Enemy[] enemies = EnterTheFloorAndOpenItsEnemies(2, 3);
		Labyrinth labyrinth = Labyrinth.GetInstance();
		Player player = Player.GetInstance();
		// The first monster's skill (PLLuaManager.CallActiveSkill selects it) aimed at the enemy of row 2: GBElementAttackRow at half the monster's attack, without element, over its whole column and no other row.
		player.mLastSelectedMonsterIndex = 0;
		Monster monster = player.monsters[0].GetComponent<Monster>();
		GBElementAttackRow row = monster.gameObject.AddComponent<GBElementAttackRow>();
		row.InitParams("None,0.5,0,1");
		labyrinth.mSelectTarget = SelectTarget.Enemy;
		labyrinth.selectedObject = enemies[0].gameObject;
		row.PlayAction();
		Assert.Equal(enemies.Select(e => e.maxHealth - ((int)(monster.attack * row.modifier) - e.defense)), enemies.Select(e => e.health));

		// GBPlayerHealthAttack played by the monster: a tenth of the player's health, without armour.
		int[] health = enemies.Select(e => e.health).ToArray();
		GBPlayerHealthAttack healthAttack = monster.gameObject.AddComponent<GBPlayerHealthAttack>();
		healthAttack.InitParams("0.1");
		healthAttack.PlayAction();
		Assert.Equal(new[] { health[0] - player.health / 10, health[1] }, enemies.Select(e => e.health));
	}

	[Fact]
	public void ASleepingEnemysBuffsTickOnceWhenItsPoisonWakesIt()
	{
		Enemy enemy = EnterTheFloorAndOpenItsEnemies(2)[0];
		// Two buffs of an enemy still asleep that end this turn, the last a poison (GBBuffHeal below 0), whose tick on a passing turn (Labyrinth.PassTurn) wakes it.
		enemy.AddBuff(new Buff("ES0001") { buffType = "GBBuffMute" });
		enemy.AddBuff(new Buff("ES0001") { buffType = "GBBuffHeal", mHealthAdd = -1f });
		int health = enemy.health;
		Labyrinth.GetInstance().mbPassingTurn = true;
		enemy.UpdateWaitTime();
		Assert.Equal(health - 1, enemy.health);
		Assert.False(enemy.HasBuffOfType("GBBuffHeal") || enemy.HasBuffOfType("GBBuffMute"));
	}

	[Fact]
	public void TheBombTappedOnItsTileHitsEveryEnemyOfTheFloor()
	{
		Enemy[] enemies = EnterTheFloorAndOpenItsEnemies(2, 3);
		Labyrinth labyrinth = Labyrinth.GetInstance();
		// The player starts on a random tile of the floor's edge (Labyrinth.OnLabyrinthEntrance: labyrinth 101 names no entrance) and walks only over open tiles: the fog of the other empty tiles and of the bomb's (column 4, row 2) is broken, so the tap's walk has its path (without the combo of fog broken in a row, which the scene has no effect for).
		Tile bomb = labyrinth.mTiles[2, 4].GetComponent<Tile>();
		foreach (Tile tile in labyrinth.mTiles.Cast<GameObject>().Select(t => t.GetComponent<Tile>()).Where(t => t == bomb || t.createTileObjectType == TileObjectType.None))
		{
			tile.OpenTile(false, true, inbSkipCombo: true);
		}
		FrameLoop.RunUntil(() => false, 1f);
		Assert.Equal("IT0002", bomb.GetObjectsOfType(TileObjectType.Item)[0].GetComponent<TileItem>().gambitPlayer.scriptName);

		// The tile tapped (Labyrinth.ClickTile's Tile.ClickTile): TileItem.OnClick walks the player next to it and plays the bomb, which waits for no target.
		bomb.ClickTile();
		FrameLoop.RunUntil(() => false, 3f);
		Assert.Empty(bomb.GetObjectsOfType(TileObjectType.Item));
		// GBElementAttackAllStatic: its 30 without element on each enemy of the floor, less their armour.
		Assert.Equal(enemies.Select(e => e.maxHealth - (30 - e.defense)), enemies.Select(e => e.health));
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

		GameObject dialog = RewardDialogPrefab();
		Func<string, Type, UnityEngine.Object> boot = FrameLoop.loadResource;
		FrameLoop.loadResource = (path, type) => path == dialog.name ? dialog : boot(path, type);
		FrameLoop.RunFrame();
		return ui;
	}

	// Taps a shown button as a player does until the tap is taken: GameUIButton takes none for a second after the last, nor does a dialog still opening.
	static void TapUntil(Transform button, Func<bool> taken, string what)
	{
		GameSession.Await(() => {
			if (button.gameObject.activeInHierarchy) Tap(button.gameObject);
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
		// The labyrinth drops the chest on one tile.
		string itemID = "IT0003";
		Assert.Single(labyrinth.stages[0].tiles.SelectMany(column => column), tile => tile.dI == itemID);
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
		PressAlertButton("キャンセル");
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

	// Bingo and labyrinth missions: two runs of labyrinth 101 from the lobby, each on the floor that Labyrinth.Start builds, breaking fog with Tile.OpenTile (which counts each in the level's LabyrinthMissionManager) and ended by Labyrinth.ExitLabyrinthRequest, as the retire ends it, back to the lobby.
	[Fact]
	public void ABingoCellCountsTheFogBrokenOverTwoRuns()
	{
		mSession.BootToLobby();
		MissionJSON mission = MiscTests.SelectBingoCard("bundle_1:card_1").GetCellAt(1, 1).mission;
		Assert.Equal("{\"count\":15}", mission.param_json);

		// A run that breaks that many fogs with nothing under them; the in-game UI's fog and content are what ReturnToLobby plays.
		Func<int, int> run = brokenFog => {
			LabyrinthTests.EnterLabyrinth("101", LabyrinthTests.ChooseBot());
			LabyrinthTests.LoadLabyrinthLevel();
			Labyrinth labyrinth = InGameScene.Place();
			InGameUIController ui = InGameUIController.GetInstance();
			SetField(ui, "transitionFog", Widget<SsSprite>(ui.gameObject, "TransitionFog"));
			SetField(ui, "inGameUIContent", Widget<Transform>(ui.gameObject, "Content").gameObject);
			FrameLoop.RunUntil(() => false, 2f);
			foreach (Tile tile in labyrinth.mTiles.Cast<GameObject>().Select(t => t.GetComponent<Tile>()).Where(t => !t.open && t.createTileObjectType == TileObjectType.None).Take(brokenFog))
			{
				tile.OpenTile(false, true);
			}
			labyrinth.ExitLabyrinthRequest(result => ui.ReturnToLobby(), false, ExitLabyrinthReason.Retired);
			GameSession.Await(() => Application.loadedLevelName == "Lobby", "the level Lobby");
			int value;
			Assert.True(LabyrinthMissionManager.GetLabyrinthMissionProgress(mission, out value));
			return value;
		};
		// OnExitLabyrinth kept the first run's count: 8 is not yet the cell's 15, with the second run's 7 it is.
		Assert.Equal(8, run(8));
		Assert.False(LabyrinthMissionManager.IsAccomplished(mission));
		Assert.Equal(15, run(7));
		Assert.True(LabyrinthMissionManager.IsAccomplished(mission));
	}
}
