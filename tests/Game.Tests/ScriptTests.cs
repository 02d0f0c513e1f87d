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

	static ContentJSON Draw(string gachaID)
	{
		ContentJSON content = null;
		GachaManager.GetInstance().DrawGachaRequest((c, type) => content = c, () => Assert.Fail("/gacha/draw of " + gachaID), gachaID, 1);
		GameSession.Await(() => content != null, "/gacha/draw");
		return content;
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
		Assert.Equal(ItemManager.GetInstance().GetItemMasterWithID("IT0002").name, QUABERENLuaManager.LuaToCSharpStringConverter(bomb.GetLuaString("Items.IT0002.Label")));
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

	[Fact]
	public void TheLockedChestOfLabyrinth101OpensWithItsKeyAndByForce()
	{
		JSONLabyrinthData labyrinth = EnterLabyrinth101();
		string itemID = labyrinth.stages[0].tiles.SelectMany(row => row).Single(tile => !string.IsNullOrEmpty(tile.dI)).dI;

		// TileItem.OnCreate: the chest's command, and its key marks it locked.
		GambitPlayer chest = Commands("Items", itemID);
		Assert.Equal(new[] { "GBOpenLockedTreasureChest" }, NamesOf(chest));
		string keyID = chest.GetLuaString("Items." + itemID + ".KeyInventoryID");
		Assert.NotNull(InventoryManager.GetInstance().GetInventoryMasterWithID(keyID));
		Assert.Equal(1, KeyCount(keyID));

		// GBOpenLockedTreasureChest.DidPressOpenWithKeyButton, then DidPressForceOpenButton: each draws from the gacha the chest names.
		ContentJSON byKey = Draw(chest.GetLuaStringForKey("OpenWithKeyGachaID", string.Empty, string.Empty));
		Assert.Equal(0, KeyCount(keyID));
		Assert.Equal("MT0005", CurrentProfile.GetMaterialDataForUID(Assert.Single(byKey.materials)).mID);
		int stones = CurrentProfile.premiumCurrency;
		ContentJSON byForce = Draw(chest.GetLuaStringForKey("ForceOpenGachaID", string.Empty, string.Empty));
		Assert.False(Content.IsEmpty(byForce));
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
