using System;
using System.Reflection;
using UnityEngine;
using static GameSession;

// What the unwritten "InGameLabyrinth" scene holds for a run to be set up (Labyrinth.Start, Initialize and its first floor): the board's Labyrinth with the serialized fields and prefabs that the set-up reaches, the player's widgets that Player.Reset finds, and the Resources that it loads (the Player prefab and the theme's tile-map master). Art is blank: no tileset texture is handed in, so TileMapManager builds no layer meshes.
public static class InGameScene
{
	// The tile-map master of the "Forest" theme, as small as TileMapManager.LoadMasterXML reads it: the map's size, one tileset with its image and tile-based edges.
	const string kForestMaster = "<map width=\"5\" height=\"6\" tilewidth=\"116\" tileheight=\"116\"><tileset name=\"Forest\" firstgid=\"1\" tilewidth=\"116\" tileheight=\"116\"><image source=\"Forest.png\" width=\"116\" height=\"116\"/><properties><property name=\"TileBasedEdges\" value=\"true\"/></properties></tileset></map>";

	public static Labyrinth Place()
	{
		Func<string, Type, UnityEngine.Object> loadResource = FrameLoop.loadResource;
		FrameLoop.loadResource = (path, type) => {
			// The Player with its attack calculator, whose combo ratios start at 1.
			if (path == "Player") return Prefab("Player", player => {
				player.AddComponent<Player>();
				SetField(player.AddComponent<PlayerAttackCalculator>(), "attackRatioTemplate", new[] { 1f });
			});
			if (path == "ForestMaster") return new TextAsset(kForestMaster);
			return loadResource != null ? loadResource(path, type) : null;
		};

		// The player's widgets, found by name or type by Player.Reset and UpdateBuffIcons.
		// The player's collider, whose combo particles PlayerAttackCalculator switches.
		MonsterTests.Wire(Widget<PlayerSprite>(new GameObject("PlayerGroup"), "PlayerCollider"));
		// The player's sprite, whose animation a hit changes.
		new GameObject("PlayerSprite").AddComponent<SsSprite>();
		HealthBar(new GameObject("PlayerHealthIndicator").AddComponent<HealthIndicator>());
		GameObject buffIndicator = new GameObject("PlayerBuffIndicator");
		buffIndicator.SetActive(false);
		HealthBar(Widget<EnemyHealthIndicator>(buffIndicator, "PlayerHealthGroup"));
		SetField(buffIndicator.AddComponent<PlayerBuffIndicator>(), "poisonEffectGroup", new GameObject("PoisonEffect"));
		buffIndicator.SetActive(true);
		MonsterCageController cage = new GameObject("MonsterCage").AddComponent<MonsterCageController>();
		SetField(cage, "bgs", new CageBGController[0]);
		SetField(cage, "buffIndicatorGrid", Widget<UIGrid>(cage.gameObject, "BuffIndicatorGrid"));
		// Player.Start builds the team's cards in the cages: one cage here, for the deck's first monster, with the prefabs of its card, skill lamp and indicators, and the ready and deck pivots and the deck's widgets that the cards move with.
		GameObject cageObject = new GameObject("Cage");
		cageObject.SetActive(false);
		cageObject.transform.parent = cage.transform;
		new GameObject("CardPivot").transform.parent = cageObject.transform;
		MonsterCage monsterCage = cageObject.AddComponent<MonsterCage>();
		monsterCage.monsterCardPrefab = MonsterTests.CardPrefab().GetComponent<MonsterCard>();
		monsterCage.skillStar = Prefab("SkillStar", star => star.AddComponent<ParticleSystem>());
		monsterCage.boostIndicatorPrefab = Prefab("BoostIndicator", indicator => Widget<UIFilledSprite>(MonsterTests.Wire(indicator.AddComponent<MonsterSlotBoostIndicator>()).transform.Find("skillGauge").gameObject, "Bar"));
		SetField(monsterCage, "additionalAttackIndicatorPrefab", Prefab("AdditionalAttackIndicator", indicator => MonsterTests.Wire(indicator.AddComponent<AdditionalAttackIndicator>())));
		SetField(monsterCage, "popupContainerPrefab", Prefab("PopupContainer", container => MonsterTests.Wire(container.AddComponent<MonsterSlotPopupContainer>())));
		cageObject.SetActive(true);
		SetField(cage, "cages", new[] { monsterCage });
		SetField(cage, "readyPivot", new[] { Widget<Transform>(cage.gameObject, "ReadyPivot") });
		SetField(cage, "deckPivot", new[] { Widget<Transform>(cage.gameObject, "DeckPivot") });
		MonsterTests.Wire(cage);
		// What Player.Update and Start find: the anchor that follows the gameplay camera, and the raid's turn counter.
		new GameObject("GameplayAnchor").AddComponent<UIAnchor>();
		new GameObject("GameplayCamera").AddComponent<Camera>();
		new GameObject("RemainingTurns").AddComponent<RemainingTurnsController>();
		InGameUIController ui = new GameObject("InGameUI").AddComponent<InGameUIController>();
		SetField(ui, "playerStatus", new GameObject("PlayerStatus"));
		SetField(ui, "enemyStatus", new GameObject("EnemyStatus"));
		SetField(ui, "goldIndicator", Widget<GameUIDigitIndicatorController>(ui.gameObject, "Gold"));
		SetField(ui, "receivedMonstersCountLabel", Widget<UILabel>(ui.gameObject, "ReceivedMonsters"));
		SetField(ui, "receivedMaterialsCountLabel", Widget<UILabel>(ui.gameObject, "ReceivedMaterials"));

		new GameObject("LabyrinthMissionManager").AddComponent<LabyrinthMissionManager>();
		TileObjectFactory factory = new GameObject("TileObjectFactory").AddComponent<TileObjectFactory>();
		factory.mEnemyPrefab = EnemyPrefab();
		// The item that an opened tile of an item spawns: its icon, label and shadow, and the pick-up effect that a tap plays.
		factory.mItemPrefab = Prefab("Item", item => {
			TileItem tileItem = item.AddComponent<TileItem>();
			SetField(tileItem, "icon", Widget<CommonIcon>(item, "Icon"));
			SetField(tileItem, "label", Widget<UISysFontLabel>(item, "Label"));
			SetField(tileItem, "shadow", Widget<UISprite>(item, "Shadow").gameObject);
			tileItem.mItemPickupPrefab = Prefab("ItemPickup", effect => effect.AddComponent<SsSprite>());
		});
		// What an opened enemy's tile and a hit reach: the parent of the enemies' stats, the popup of its appearance, and the effects over the board (the fog's explosion, the damage label with its digit sprite).
		new GameObject("EnemyStatsGroup");
		SetField(ui, "popupUI", MonsterTests.Wire(Widget<PopupUIController>(ui.gameObject, "PopupUI")));
		TopUIEffectController effects = new GameObject("TopUIEffect").AddComponent<TopUIEffectController>();
		effects.damageLabelEffect = Prefab("DamageLabel", label => MonsterTests.Wire(label.AddComponent<DamageLabelController>()));
		MonsterTests.Wire(effects);
		// The label that the text over an enemy woken by a broken fog next to it is copied from.
		Widget<UISysFontLabel>(new GameObject("EffectLabels"), "DamageLabel");
		new GameObject("OnDeviceDebugGenerator").AddComponent<OnDeviceDebugGenerator>();
		new GameObject("FogColorController").AddComponent<FogColorController>();

		Labyrinth labyrinth = new GameObject("Labyrinth").AddComponent<Labyrinth>();
		labyrinth.mLabyrinthGroupPrefab = Prefab("LabyrinthGroup", group => new GameObject("BackgroundObjects").transform.parent = group.transform);
		labyrinth.mTilePrefab = Prefab("Tile", tile => {
			new GameObject("Fog").transform.parent = tile.transform;
			tile.AddComponent<Tile>();
		});
		labyrinth.mFogController = FogController(labyrinth.gameObject);
		labyrinth.mBossUIGroup = Widget<BossUIController>(labyrinth.gameObject, "BossUI").gameObject;
		labyrinth.mTransitionFogGroup = Widget<SsSprite>(labyrinth.gameObject, "TransitionFog").gameObject;
		// The stage title that PlayStageAnimation plays: a copy of the hidden info label, its two parts holding the labyrinth's name and the stage's.
		GameObject stageInfo = Widget<SsSprite>(labyrinth.gameObject, "StageInfo").gameObject;
		stageInfo.SetActive(false);
		SsAnimation stageInfoAnimation = new SsAnimation();
		stageInfoAnimation.PartList = new[] { new SsPartRes { Name = "LabyrinthTitle" }, new SsPartRes { Name = "StageTitle" } };
		stageInfo.GetComponent<SsSprite>().Animation = stageInfoAnimation;
		SetField(labyrinth, "mStageInfoLabel", stageInfo);
		SetField(labyrinth, "mStageTitleLabel", Prefab("StageTitleLabel", label => Widget<SysFontText>(label, "Text")));
		SetField(labyrinth, "mStageLabel", Prefab("StageLabel", label => Widget<SysFontText>(label, "Text")));
		labyrinth.mMenuGroup = new GameObject("MenuGroup");
		labyrinth.mMenuGroup.SetActive(false);
		SetField(labyrinth, "stageIndicatorLabel", Widget<UILabel>(labyrinth.gameObject, "StageIndicator"));
		return labyrinth;
	}

	// A prefab: built with its root inactive, so that no Awake runs on it, and taken out of the scene as Resources takes what it loads.
	static GameObject Prefab(string name, Action<GameObject> build)
	{
		Func<string, Type, UnityEngine.Object> loadResource = FrameLoop.loadResource;
		FrameLoop.loadResource = (path, type) => {
			GameObject built = new GameObject(name);
			built.SetActive(false);
			build(built);
			return built;
		};
		GameObject prefab = (GameObject)Resources.Load("InGameScene/" + name);
		FrameLoop.loadResource = loadResource;
		return prefab;
	}

	// The enemy that TileObjectFactory spawns on its tile: its texture under its body, shadow and bubble (no bubble of an element), and the prefab of its stats (the health bar with its damage marks and element icon, the buff indicator, and the wait pivot's label groups) that Enemy.InitializeEnemy and UpdateLabels find by name.
	static GameObject EnemyPrefab()
	{
		return Prefab("Enemy", enemyObject => {
			Enemy enemy = enemyObject.AddComponent<Enemy>();
			SetField(enemy, "monsterTexture", Widget<UITextureWithURL>(Widget<Transform>(enemyObject, "Body").gameObject, "MonsterTexture"));
			SetField(enemy, "monsterShadow", Widget<UISprite>(enemyObject, "Shadow").gameObject);
			SetField(enemy, "enemyBubble", Widget<Transform>(enemyObject, "Bubble").gameObject);
			SetField(enemy, "enemyBubblePrefabs", new GameObject[0]);
			enemy.mEnemyStatsPrefab = Prefab("EnemyStats", stats => {
				EnemyHealthIndicator health = Widget<EnemyHealthIndicator>(stats, "EnemyHealthGroup");
				HealthBar(health);
				GameObject marks = Widget<Transform>(health.gameObject, "DmageUpDown_Parent").gameObject;
				Widget<UISprite>(marks, "DamageUp");
				Widget<UISprite>(marks, "DamageDown");
				Widget<UISprite>(Widget<Transform>(health.gameObject, "AttributeIcon_Parent").gameObject, "AttributeIcon");
				MonsterTests.Wire(Widget<BuffIndicator>(stats, "BuffIndicator"));
				GameObject pivot = Widget<TweenRotation>(stats, "WaitPivot").gameObject;
				Widget<UISprite>(Widget<Transform>(pivot, "WaitLabelGroup").gameObject, "StatusBalloon");
				Widget<UISprite>(Widget<Transform>(pivot, "WakeUpLabelGroup").gameObject, "WakeUpLabelBadge");
				Widget<UISprite>(Widget<Transform>(pivot, "CautionLabelGroup").gameObject, "WakeUpLabelBadge");
				GameObject active = Widget<Transform>(pivot, "ActiveLabelGroup").gameObject;
				Widget<UILabel>(active, "ActiveLabel");
				Widget<UISprite>(active, "ActiveLabelBadge");
				Widget<UISprite>(active, "NextTap");
			});
		});
	}

	// A health bar with no bar sprites (fields of HealthIndicator's own, which SetField does not reach from a subclass).
	static void HealthBar(HealthIndicator indicator)
	{
		foreach (string bars in new[] { "bars", "damageBars" })
		{
			typeof(HealthIndicator).GetField(bars, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(indicator, new UISprite[0]);
		}
	}

	// The fog over the board: its Awake lays a fog tile (a side edge and a deep mist, each a sprite) on every cell under it.
	static FogController FogController(GameObject parent)
	{
		GameObject fogObject = new GameObject("FogGroup");
		fogObject.SetActive(false);
		fogObject.transform.parent = parent.transform;
		FogController fog = fogObject.AddComponent<FogController>();
		SetField(fog, "fogObject", Prefab("FogTile", tile => {
			Widget<SsSprite>(tile, "Edge");
			Widget<SsSprite>(tile, "effect_001_mist_deep_ssa");
		}));
		SetField(fog, "manaMistAnchorObject", new GameObject("ManaMistAnchor"));
		// The break that an opened fog plays.
		SetField(fog, "fogBreakObject", Prefab("FogBreak", effect => { }));
		// The mana fog that a closed cell of each floor holds: its mist, a light per charge and the charge count.
		SetField(fog, "manaFogMistPrefab", Prefab("ManaFogMist", mist => { }));
		SetField(fog, "manaFogLightPrefab", Prefab("ManaFogLight", light => { }));
		SetField(fog, "skillChargeIndicatorPrefab", Prefab("SkillChargeIndicator", indicator => SetField(indicator.AddComponent<SkillChargeIndicator>(), "countLabel", Widget<UILabel>(indicator, "Count"))));
		fogObject.SetActive(true);
		return fog;
	}
}
