/*
 * Tests that boot a GameSession to the lobby, then drive PvP, team editing, fusion, evolution,
 * sale, the gacha and the encyclopedia through the game's managers and UI controllers. Each server
 * round trip is awaited with GameSession.Await before the profile or the UI is checked. Wire,
 * SceneObject, CardPrefab and MonsterTab build in code the object trees that scenes and prefabs
 * would hold. SceneObject keeps its UI root inactive until every field is set. Private members are
 * reached by reflection through Field, Call and GameSession's SetField and FieldOf.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static GameSession;

// PvP and its box gacha, the monster box, fusion and evolution, sale, the encyclopedia and the gacha, from the lobby against the game server stand-in.
public class MonsterTests : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance of the class for each test and calls Dispose afterwards, so each
	/// test boots and tears down its own session.
	/// </summary>
	readonly GameSession mSession = new GameSession();

	public void Dispose()
	{
		mSession.Dispose();
	}

	static bool Owns(string uid)
	{
		// Looks in both the monster box and the materials list, so it answers for a monster or a
		// material UID. Tests use it to see that sold, fed or evolved items are gone and that
		// drawn materials arrived.
		return CurrentProfile.monsterBox.Any(m => m.mUID == uid) || CurrentProfile.materials.Any(m => m.mUID == uid);
	}

	// The screens' private steps, called as their buttons call them.
	static void Call(object target, string method, params object[] arguments)
	{
		// Only non-public instance methods are found. An unknown name makes GetMethod return null
		// and Invoke then fails. Exceptions thrown inside the method come back wrapped in a
		// TargetInvocationException.
		target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, arguments);
	}

	static T AddTo<T>(string name) where T : Component
	{
		// The new object has no parent and nothing is wired, so the component starts with every
		// serialized field empty.
		return new GameObject(name).AddComponent<T>();
	}

	// What a scene or prefab file holds: each serialized widget or object field still empty gets a child of its type, wired the same way; a screen gets the GameUILayout that places it, a button (or an object named one) its collider, a card prefab field the card. Fields set beforehand stay.
	internal static T Wire<T>(T component, int depth = 0) where T : Component
	{
		if (component is GameUIController && component.GetComponent<GameUILayout>() == null)
		{
			component.gameObject.AddComponent<GameUILayout>();
		}
		if (component is GameUIButton && component.GetComponent<Collider>() == null)
		{
			component.gameObject.AddComponent<BoxCollider>();
		}
		// Walks the component's own type and each base class up to MonoBehaviour, so fields
		// declared on base controllers are wired too. DeclaredOnly keeps a field from being
		// visited once per class. Depth stops the recursion: a component wired at depth 2 fills
		// its fields but their children, at depth 3, only get their layout or collider. MonsterTab
		// passes 1 for screens and decks, so only their direct fields' children are wired further.
		for (Type type = component.GetType(); depth < 3 && type != null && type != typeof(MonoBehaviour); type = type.BaseType)
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				// A field that holds no UnityEngine.Object, or one whose Object is destroyed,
				// counts as empty. Unity's overloaded == makes a destroyed Object equal null.
				bool empty = !(field.GetValue(component) is UnityEngine.Object value) || value == null;
				// Only fields Unity would serialize are filled, public ones or those marked
				// SerializeField. Other private fields keep whatever the component's own code
				// gives them.
				if (!empty || (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false)))
				{
					continue;
				}
				// The child is named after the field and parented to the component, so
				// GetComponentsInChildren finds it.
				GameObject child = new GameObject(field.Name);
				child.transform.parent = component.transform;
				// The suffix matches both "cardPrefab" and "CardPrefab". Such fields get a
				// separate inactive card from CardPrefab rather than the empty child.
				if (field.Name.EndsWith("ardPrefab") && field.FieldType == typeof(GameObject))
				{
					field.SetValue(component, CardPrefab());
				}
				else if (field.FieldType == typeof(GameObject))
				{
					// A GameObject field carries no button type to test, so its name decides
					// whether it gets a collider.
					if (field.Name.EndsWith("Button"))
					{
						child.AddComponent<BoxCollider>();
					}
					field.SetValue(component, child);
				}
				else if (typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract)
				{
					// AddComponent needs a concrete type, so abstract field types stay empty.
					// Interface-typed fields fail IsAssignableFrom and stay empty too.
					field.SetValue(component, Wire(child.AddComponent(field.FieldType), depth + 1));
				}
			}
		}
		return component;
	}

	// A scene object under the lobby's UI root, wired and then woken as the loaded scene would be.
	internal static T SceneObject<T>(string name, Action<T> set = null) where T : Component
	{
		GameObject root = new GameObject("UIRoot");
		root.AddComponent<UIRoot>();
		// The root stays inactive while the component is set and wired. Its Awake and OnEnable,
		// and those of every wired child, run only at SetActive(true) below, when all fields are
		// already in place.
		root.SetActive(false);
		T component = Widget<T>(root, name);
		// Runs before Wire, so whatever it assigns counts as already set and Wire leaves it alone.
		if (set != null)
		{
			set(component);
		}
		Wire(component);
		root.SetActive(true);
		return component;
	}

	// The lobby's top bar, which the screens update after a purchase, sale, fusion or draw.
	internal static SocialBarUIController SocialBar()
	{
		return SceneObject<SocialBarUIController>("SocialBar");
	}

	internal static string Text(object owner, string field)
	{
		object label = Field<object>(owner, field);
		// The field may hold an NGUI UILabel or a UISysFontLabel. Any other type fails the cast.
		return label is UILabel uiLabel ? uiLabel.text : ((UISysFontLabel)label).Text;
	}

	// A card of the prefab that the box screens and the decks instantiate.
	internal static GameObject CardPrefab()
	{
		GameObject prefabs = new GameObject("Prefabs");
		// The inactive root keeps the card and its indicators from waking. Only the copies that
		// screens and decks instantiate come alive.
		prefabs.SetActive(false);
		MonsterCard card = Widget<MonsterCard>(prefabs, "MonsterCard");
		MonsterCardStatusIndicator status = Widget<MonsterCardStatusIndicator>(prefabs, "StatusIndicator");
		// Five children, Status0 to Status4, give the indicator its status contents.
		SetField(status, "statusContents", Enumerable.Range(0, 5).Select(i => Widget<Transform>(status.gameObject, "Status" + i).gameObject).ToArray());
		// Both indicators are wired and assigned before Wire(card). The card then sees these
		// fields set and keeps them instead of making empty children.
		SetField(card, "statusIndicatorPrefab", Wire(status).gameObject);
		SetField(card, "selectedNumberIndicatorPrefab", Wire(Widget<MonsterCardSelectedNumberIndicator>(prefabs, "SelectedNumber")).gameObject);
		return Wire(card).gameObject;
	}

	// The monster tab's prefab as the lobby instantiates it and calls Init: the menu, the library viewer, the screens and the decks.
	static MonsterNewTabUIController MonsterTab()
	{
		GameObject card = CardPrefab();
		// The slot and sort item sit under the card's inactive prefabs root, so they also stay
		// asleep as prefabs.
		GameObject slot = Wire(Widget<MonsterSlot>(card.transform.parent.gameObject, "Slot")).gameObject;
		GameObject sortItem = Wire(Widget<GameUIButton>(card.transform.parent.gameObject, "SortMenuItem")).gameObject;
		// Everything set in this lambda happens before SceneObject wires the tab. The tab's
		// remaining empty fields are filled only after it.
		return SceneObject<MonsterNewTabUIController>("MonsterNewTabUIGroup", tab => {
			MonsterViewerUIController viewer = Widget<MonsterViewerUIController>(tab.gameObject, "MonsterViewer");
			ScrollUIBaseController scroll = Widget<ScrollUIBaseController>(viewer.gameObject, "Scroll");
			UIGrid grid = Widget<UIGrid>(scroll.gameObject, "Grid");
			// The library grid lays out five cards per row.
			grid.maxPerLine = 5;
			SetField(scroll, "contentsGrid", grid);
			UIPanel scrollView = Widget<UIPanel>(scroll.gameObject, "ScrollView");
			scrollView.gameObject.AddComponent<UIDraggablePanel>();
			SetField(scroll, "scrollView", scrollView);
			SetField(scroll, "navigationUI", tab);
			SetField(viewer, "scrollController", scroll);
			GameUIButton filter = Widget<GameUIButton>(viewer.gameObject, "FilterButton");
			Widget<Transform>(filter.gameObject, "CustomSlicedSprite (FilterON)");
			SetField(viewer, "filterButton", filter);
			SetField(tab, "monsterLibUI", viewer);
			// Each name is a field of the tab. The screen component is created from that field's
			// declared type, so one loop builds a different controller for each.
			foreach (string name in new[] { "mMonsterMenuViewGroup", "deckEditUI", "fusionUI", "evolveUI", "saleUI", "cardListUI", "encyclopediaUI" })
			{
				FieldInfo field = FieldOf(tab, name);
				Component screen = Widget<Transform>(tab.gameObject, name).gameObject.AddComponent(field.FieldType);
				// The menu links back to the tab through "monsterTabGroup", every other screen
				// through "navigationUI".
				SetField(screen, screen is MonsterNewMenuUIController ? "monsterTabGroup" : "navigationUI", tab);
				SetField(screen, "viewerUI", viewer);
				if (screen is MonsterNewMenuUIController)
				{
					// Empty label and callback arrays give the menu no buttons of its own.
					SetField(screen, "menuButtonLabels", new string[0]);
					SetField(screen, "menuButtonCallbacks", new string[0]);
				}
				if (screen is MonsterNewBoxUIController box)
				{
					// Box screens need the card prefab for their icons, a sort menu item and one
					// sort order each for monsters and materials.
					box.mMonsterIconPrefab = card;
					SetField(box, "sortMenuUIPrefab", sortItem);
					SetField(box, "monsterSortOrders", new[] { MonsterSortOrder.Level });
					SetField(box, "materialSortOrders", new[] { MaterialSortOrder.Rarity });
				}
				field.SetValue(tab, Wire(screen, 1));
			}
			foreach (string name in new[] { "monsterDeck", "fusionDeck", "evolveDeck", "saleDeck" })
			{
				FieldInfo field = FieldOf(tab, name);
				MonsterDeck deck = (MonsterDeck)Widget<Transform>(tab.gameObject, name).gameObject.AddComponent(field.FieldType);
				// Five pivots give each deck five slots.
				SetField(deck, "slotPivots", Enumerable.Range(0, 5).Select(i => Widget<Transform>(deck.gameObject, "Pivot" + i).gameObject).ToArray());
				SetField(deck, "slotPrefab", slot);
				if (deck is FusionDeck || deck is EvolveDeck)
				{
					// Only fusion and evolve decks hold a separate base slot, so only they get
					// this prefab.
					SetField(deck, "baseSlotPrefab", slot);
				}
				SetField(deck, "cardPrefab", card);
				field.SetValue(tab, Wire(deck, 1));
			}
			// The scroll sits two levels below the tab, hence depth 2. The scroll and the viewer
			// are wired last, after their fields above are set, so those assignments are kept.
			Wire(scroll, 2);
			Wire(viewer, 1);
		});
	}

	// The lobby's monster tab: the prefab that the lobby instantiates, initialises and shows when its tab is pressed.
	static MonsterNewTabUIController ShowMonsterTab()
	{
		MonsterNewTabUIController tab = MonsterTab();
		// Init runs before Show, as the lobby calls them. Show's callback only sets the flag, and
		// Await blocks until it has run.
		tab.Init();
		bool shown = false;
		tab.Show(false, () => shown = true);
		GameSession.Await(() => shown, "/gacha/list for the monster menu");
		return tab;
	}

	// Waits until the screen shows the box's cards and they take taps.
	static void AwaitCards(MonsterNewBoxUIController screen)
	{
		// Card "m1" is the marker. Once it exists and is selectable, the screen has laid out the
		// box and accepts taps.
		GameSession.Await(() => screen.GetCard("m1") != null && Field<bool>(screen.GetCard("m1"), "isSelectable"), screen.name + "'s cards");
	}

	// The player's tap on a card (NGUI's press and release).
	static void Tap(MonsterCard card)
	{
		// The press and the release are sent in that order, as NGUI sends them for one tap.
		card.gameObject.SendMessage("OnPress", true);
		card.gameObject.SendMessage("OnPress", false);
	}

	static T Field<T>(object owner, string name)
	{
		// Throws if the field is missing or its value does not cast to T.
		return (T)FieldOf(owner, name).GetValue(owner);
	}

	// The player takes monsters out of every team in the deck editor.
	static void LeaveOutOfTheTeams(params string[] uids)
	{
		foreach (Deck deck in CurrentProfile.monsterDeckList)
		{
			// UIDs are replaced by null rather than removed, so each team keeps its slot positions
			// and length before the upload.
			deck.monsterIDs = deck.monsterIDs.Select(id => uids.Contains(id) ? null : id).ToList();
		}
		bool done = false;
		DeckEditor editor = AddTo<DeckEditor>("DeckEditor");
		// The upload is a coroutine, so it runs on a component. done turns true only when its
		// callback fires.
		editor.StartCoroutine(editor.Upload(() => done = true));
		GameSession.Await(() => done, "/monster/team/update");
	}

	/// <summary>
	/// Nothing is wired on this tab. It exists only so a subclass can reach UpdateMonsterTeam and
	/// expose it as a coroutine.
	/// </summary>
	class DeckEditor : MonsterNewTabUIController
	{
		public IEnumerator Upload(Action didFinish)
		{
			return UpdateMonsterTeam(didFinish);
		}
	}

	[Fact]
	public void BoughtPvpTicketsBuyAnOpponentListAndAWonMatchRanksUpWithItsRewards()
	{
		mSession.BootToLobby();
		PvpManager pvp = PvpManager.GetInstance();
		// PvpViewController.PurchasePvpTicket.
		ContentJSON bought = null;
		// Buys one of the PvP entry ticket package, as PvpViewController.PurchasePvpTicket does.
		ShopManager.GetInstance().PurchaseShopItemRequest(ApplicationManager.GetInstance().GetPvpEntryTicketPackageID(), 1, content => bought = content, null);
		GameSession.Await(() => bought != null, "/shop/item/purchase");
		// The expected count is 1 + 5 = 6.
		Assert.Equal(1 + 5, pvp.GetEntryTicketCount());

		PvpOpponentJSON[] opponents = null;
		pvp.GetOpponentList(false, false, list => opponents = list, null);
		GameSession.Await(() => opponents != null, "/pvp/list");
		string progressID = pvp.progressID;
		// After the first listing, item IN0029 counts five while GetEntryTicketCount still reports
		// six, and the listing has set a progress ID.
		Assert.Equal(5, CurrentProfile.GetInventoryCount("IN0029"));
		Assert.Equal(6, pvp.GetEntryTicketCount());

		// A refresh keeps the ticket already spent.
		opponents = null;
		pvp.GetOpponentList(false, false, list => opponents = list, null);
		GameSession.Await(() => opponents != null, "/pvp/list again");
		// A second listing keeps the same progress ID and the same count of six.
		Assert.Equal(progressID, pvp.progressID);
		Assert.Equal(6, pvp.GetEntryTicketCount());

		PvpOpponentJSON opponent = opponents[0];
		string entered = null;
		pvp.EnterLabyrinth(opponent.user_id, false, id => entered = id, null);
		GameSession.Await(() => entered != null, "/pvp/enter");
		// Entering against the first opponent returns the listing's progress ID, and the ticket
		// count falls from six to five.
		Assert.Equal(progressID, entered);
		Assert.Equal(5, pvp.GetEntryTicketCount());

		// What the PvP scene holds when its battle is won.
		GameObject scene = new GameObject("PvPLabyrinth");
		// Inactive, so PvPLabyrinth does not wake. Its data holds only what the exit request
		// reads: the progress ID and the opponent.
		scene.SetActive(false);
		PvPLabyrinth labyrinth = scene.AddComponent<PvPLabyrinth>();
		labyrinth.mJSONLabyrinthData = new JSONLabyrinthData();
		labyrinth.mJSONLabyrinthData.pvpProgressID = entered;
		labyrinth.mJSONLabyrinthData.pvpOpponent = opponent;
		// Makes this labyrinth the static instance that ExitPvpLabyrinth reads.
		RunningLabyrinth.Set(labyrinth);
		LabyrinthResult result = null;
		// Reports a won match with the value 1200.
		AddTo<InGameNetworkManager>("InGameNetworkObject").ExitPvpLabyrinth(r => result = r, PvpResultType.Won, 1200);
		GameSession.Await(() => result != null, "/pvp/exit");

		PvpRewardsJSON rewards = result.pvpResult.pvprewards;
		Assert.True(rewards.is_rankup);
		Assert.Equal(2, CurrentProfile.pvp.rank);
		Assert.Equal(10, CurrentProfile.pvp.rankpoint);
		// The expected gold is 1000 + 100 + 50 + 200 = 1350. The last 200 is also what the daily
		// reward below records.
		Assert.Equal(1000 + 100 + 50 + 200, CurrentProfile.money);
		// 5 - 1 + 1 leaves the premium currency at five.
		Assert.Equal(5 - 1 + 1, CurrentProfile.premiumCurrency);
		Assert.Equal(200, CurrentProfile.preferences.lastReceivedPvpDailyReward.gold);
	}

	internal class RunningLabyrinth : Labyrinth
	{
		public static void Set(Labyrinth labyrinth)
		{
			// Assigned from a subclass, which reaches Labyrinth's static instance field.
			instance = labyrinth;
		}
	}

	[Fact]
	public void APvpBoxGachaDrawTakesAPrizeOutOfTheBoxForATicket()
	{
		mSession.BootToLobby();
		PvpManager pvp = PvpManager.GetInstance();
		List<PvpLotteryListJSON> boxes = null;
		pvp.GetLotteryList(null, false, list => boxes = list, null);
		GameSession.Await(() => boxes != null, "/pvp/lottery/list");
		PvpLotteryListJSON box = boxes.First(b => b.level == 1);
		// Level one's box starts with eight prizes across its ranks.
		Assert.Equal(8, box.list.Sum(p => p.number));

		PvpLotteryJSON[] drawn = null;
		pvp.DrawLottery(box.level, 1, prizes => drawn = prizes, null);
		GameSession.Await(() => drawn != null, "/pvp/lottery/draw");
		// The drawn monsters and materials are applied to the profile before the checks below read
		// it.
		CurrentProfile.UpdateReceivedMonstersAndMaterials(drawn.Select(p => p.content).ToArray());

		ContentJSON content = drawn.Single().content;
		// The draw used up the box's ticket, leaving zero.
		Assert.Equal(0, CurrentProfile.GetInventoryCount(box.inv_id));
		Assert.Equal(1000 + content.gold, CurrentProfile.money);
		Assert.All(content.monsters, uid => Assert.True(CurrentProfile.IsMonsterInEncyclopedia(CurrentProfile.GetMonsterDataForUID(uid).mID)));
		Assert.All(content.materials, uid => Assert.True(Owns(uid)));

		boxes = null;
		pvp.GetLotteryList(null, false, list => boxes = list, null);
		GameSession.Await(() => boxes != null, "/pvp/lottery/list again");
		// A box whose top prize is gone is asked for again (isNext) and comes back full.
		Assert.Equal(drawn.Single().rank_id == 1 ? 8 : 7, boxes.First(b => b.level == 1).list.Sum(p => p.number));
	}

	[Fact]
	public void AnEditedTeamIsUploadedAndComesBackWithTheProfile()
	{
		mSession.BootToLobby();
		// Index 1 is the second team, which is why the assertion below expects number 2.
		CurrentProfile.monsterDeckIndex = 1;
		Deck deck = CurrentProfile.monsterDeck;
		// The last three slots are empty, and the leader is the first monster.
		deck.monsterIDs = new List<string> { "m3", "m1", null, null, null };
		deck.leaderMonster = "m3";
		CurrentProfile.AddFavoriteMonster("m3");

		bool done = false;
		DeckEditor editor = AddTo<DeckEditor>("MonsterNewTabUIGroup");
		editor.StartCoroutine(editor.Upload(() => done = true));
		GameSession.Await(() => done, "/monster/team/update");

		Assert.Equal(2, CurrentProfile.monsterDeck.number);
		Assert.Equal("m3", CurrentProfile.monsterDeck.leaderMonster);
		// Empty slots may come back as null or empty strings, so both are filtered before the
		// order is compared.
		Assert.Equal(new[] { "m3", "m1" }, CurrentProfile.monsterDeck.monsterIDs.Where(id => !string.IsNullOrEmpty(id)));
		Assert.True(CurrentProfile.IsFavoriteMonster("m3"));
	}

	// The additive scene that the fusion loads: its controller with the sprite prefabs it lays out.
	static void FusionAnimationScene(string level)
	{
		if (level != "FusionAnimation")
		{
			// The hook fires for every loaded level. Any level other than FusionAnimation is left
			// alone.
			return;
		}
		GameObject prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		SsSprite sprite = Widget<SsSprite>(prefabs, "Layer");
		// The animation's part list names the two pivots the fusion places its monster and
		// material on.
		sprite.Animation = new SsAnimation { PartList = new[] { new SsPartRes { Name = "MonsterPivot" }, new SsPartRes { Name = "MaterialPivot" } } };
		GameObject layer = sprite.gameObject;
		FusionAnimationController animation = new GameObject("FusionAnimation").AddComponent<FusionAnimationController>();
		// One inactive layer serves as every prefab, and each array holds one entry. The four
		// texture scales are all 1.
		SetField(animation, "foregroundLayerPrefab", layer);
		SetField(animation, "levelBarLayerPrefab", layer);
		SetField(animation, "monsterTextureScales", new[] { 1f, 1f, 1f, 1f });
		SetField(animation, "fusionEffectPrefabs", new[] { layer });
		SetField(animation, "fusionResultEffectPrefabs", new[] { layer });
		SetField(animation, "backgroundLayerPrefabs", new[] { layer });
		Wire(animation);
	}

	[Fact]
	public void FusionFeedsOnlyMonstersOutOfTheTeamsToTheBaseForGoldAndTheFusePointsItPreviews()
	{
		mSession.BootToLobby();
		SocialBarUIController bar = SocialBar();
		// m3 leaves the teams while m2 stays in one, so tapping m2 adds nothing to the fusion
		// deck.
		LeaveOutOfTheTeams("m3");
		MonsterNewTabUIController tab = ShowMonsterTab();
		MonsterFusionUIController fusion = Field<MonsterFusionUIController>(tab, "fusionUI");
		// Attached only for the fusion and removed in finally, so later tests loading levels don't
		// get this scene.
		FrameLoop.levelLoaded += FusionAnimationScene;
		try
		{
			tab.gameObject.SendMessage("OnOpenFuseMonsters");
			AwaitCards(fusion);
			// The first tap sets m1 as the base, then m3 is added as material. The deck reads m1
			// then m3.
			Tap(fusion.GetCard("m1"));
			Tap(fusion.GetCard("m2"));
			Tap(fusion.GetCard("m3"));
			Assert.Equal(new[] { "m1", "m3" }, tab.GetFusionDeck().GetMonsterUIDs().Where(uid => uid != null));
			GameSession.Await(() => Field<GameUIDigitIndicatorController>(tab.GetFusionDeck(), "fusePointIndicator").GetCurrentValue() == 1, "the previewed fuse points");

			tab.gameObject.SendMessage("DidPressFuseButton");
			// After the fuse, only the base card stays in the deck, and the bar shows 900 gold,
			// down from 1000.
			GameSession.Await(() => tab.GetFusionDeck().GetCardCount() == 1 && Text(bar, "moneyLabel") == "900", "/monster/fuse and the fusion's result");
		}
		finally
		{
			FrameLoop.levelLoaded -= FusionAnimationScene;
		}
		MonsterData fused = CurrentProfile.GetMonsterDataForUID("m1");
		Assert.Equal(100, fused.mExperience);
		// At its top level a monster's attack reaches its maximum on every growth table, "Tan" too.
		MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(fused.mID);
		Assert.Equal(archetype.mMaxAttack, fused.GetAttackByUsingTable("Tan", archetype.mMaxLevel, false));
		Assert.False(Owns("m3"));
		Assert.Equal(1, CurrentProfile.GetTotalSellPoint());
	}

	[Fact]
	public void EvolutionReplacesTheBaseWithItsEvolvedFormInTheTeamsAndTheEncyclopedia()
	{
		mSession.BootToLobby();
		MonsterNewTabUIController tab = AddTo<MonsterNewTabUIController>("MonsterNewTabUIGroup");
		// The tab is unwired. The evolution's base is set directly as the evolve screen would
		// leave it.
		SetField(tab, "fusionBaseMonsterData", CurrentProfile.GetMonsterDataForUID("m1"));

		// Evolves m1 with four of the five materials, leaving t3.
		Call(tab, "EvolveMonsters", "m1", new[] { "t1", "t2", "t4", "t5" });
		GameSession.Await(() => CurrentProfile.IsMonsterInEncyclopedia("PL0013"), "/monster/evolve");

		MonsterData evolved = CurrentProfile.monsterBox.Single(m => m.mID == "PL0013");
		Assert.False(Owns("m1"));
		Assert.Equal(evolved.mUID, CurrentProfile.monsterDeck.leaderMonster);
		Assert.Equal(new[] { "t3" }, CurrentProfile.materials.Select(m => m.mUID));
		// Integer division gives 1000 / 60 = 16, times 60 is 960, leaving 40 gold.
		Assert.Equal(1000 - 1000 / 60 * (10 + 10 + 20 + 20), CurrentProfile.money);
	}

	[Fact]
	public void SaleTakesOnlyMonstersOutOfTheTeamsAndPaysGoldAndSellPoints()
	{
		mSession.BootToLobby();
		SocialBarUIController bar = SocialBar();
		// Only m4 leaves the teams, so the tap on m1 does not add it to the sale deck.
		LeaveOutOfTheTeams("m4");
		MonsterNewTabUIController tab = ShowMonsterTab();
		MonsterSaleUIController sale = Field<MonsterSaleUIController>(tab, "saleUI");

		tab.gameObject.SendMessage("OnOpenSaleMonsters");
		AwaitCards(sale);
		Tap(sale.GetCard("m1"));
		Tap(sale.GetCard("m4"));
		Assert.Equal(new[] { "m4" }, tab.GetSaleDeck().GetMonsterUIDs().Where(uid => uid != null));
		GameSession.Await(() => Field<GameUIDigitIndicatorController>(tab.GetSaleDeck(), "goldIndicator").GetCurrentValue() == 100, "the sale's gold");

		tab.gameObject.SendMessage("DidPressSellButton");
		// The sell button opens a confirmation alert, and the test presses its button by that
		// label.
		PressAlertButton("売却");
		GameSession.Await(() => !Owns("m4"), "/monster/sell");
		// The bar is updated after the sale, so it is awaited apart from the ownership check: 1000
		// + 100 = 1100.
		GameSession.Await(() => Text(bar, "moneyLabel") == "1100", "the social bar");
		Assert.Equal(1, CurrentProfile.GetTotalSellPoint());
		Assert.Equal(0, tab.GetSaleDeck().GetCardCount());
	}

	// The additive scene that the draw's result loads: its controller with the sprite prefabs (every part it names) and the tables it indexes by rarity.
	static void GachaAnimationScene(string level)
	{
		if (level != "GachaAnimation")
		{
			return;
		}
		GameObject prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		SsSprite sprite = Widget<SsSprite>(prefabs, "Layer");
		sprite.Animation = new SsAnimation { PartList = new[] { "MonsterPivot_After", "GachaItemPivot", "GachaItemPivot_Rare", "GachaItemPivot_Normal", "GachaItemPivot_Sink", "TypeSign" }.Select(name => new SsPartRes { Name = name }).ToArray() };
		Widget<UISysFontLabel>(sprite.gameObject, "Label");
		GachaAnimationController animation = new GameObject("GachaAnimation").AddComponent<GachaAnimationController>();
		// Fills the controller's private fields by type. GameObject fields ending in "Prefab" get
		// the sprite layer, and array fields get tables.
		foreach (FieldInfo field in typeof(GachaAnimationController).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
		{
			if (field.FieldType == typeof(GameObject) && field.Name.EndsWith("Prefab"))
			{
				field.SetValue(animation, sprite.gameObject);
			}
			else if (field.FieldType.IsArray)
			{
				// Each table has eight entries, all one value per element type: the sprite for
				// GameObject, an empty string, 1 for float, otherwise white. Only arrays of these
				// four element types take their value.
				Array table = Array.CreateInstance(field.FieldType.GetElementType(), 8);
				object entry = field.FieldType == typeof(GameObject[]) ? sprite.gameObject : field.FieldType == typeof(string[]) ? string.Empty : field.FieldType == typeof(float[]) ? 1f : Color.white;
				for (int i = 0; i < table.Length; i++)
				{
					table.SetValue(entry, i);
				}
				field.SetValue(animation, table);
			}
		}
		Wire(animation);
	}

	[Fact]
	public void TheGachaPageLoadsFromTheServerAndItsDrawLinkDrawsIntoTheMonsterBoxAndShowsTheResult()
	{
		mSession.BootToLobby();
		// Marks the gacha tutorial as done in the Lua state.
		PLLuaManager.GetInstance().luaContext.DoString("Flag.isGachaTutorialEnded = true");
		// The lobby scene's top bar and controller (kept from its Start) with the gacha tab's badge, and the tab prefab: the tab with its web view below it.
		SocialBarUIController bar = SocialBar();
		LobbyUIController lobby = AddTo<LobbyUIController>("LobbyUIController");
		// Disabled so the lobby controller's own Start does not run. The badge it needs is set by
		// hand.
		lobby.enabled = false;
		SetField(lobby, "friendGachaBadgeUI", SceneObject<BadgeUIController>("FriendGachaBadge"));
		GachaTabUIController tab = AddTo<GachaTabUIController>("GachaTabGroup");
		GachaWebViewController webView = AddTo<GachaWebViewController>("GachaWebView");
		webView.transform.parent = tab.transform;
		SetField(tab, "gachaWebView", webView);
		// One frame runs so the tab and the web view start before the page is requested.
		FrameLoop.RunFrame();

		tab.ShowGachaWebView();
		// The page request is pending right after the call, and the view becomes visible once it
		// has loaded.
		Assert.True(tab.IsWebViewLoading());
		GameSession.Await(() => !tab.IsWebViewLoading(), "/gacha/view.html");
		Assert.True(tab.IsWebViewVisible());

		FrameLoop.levelLoaded += GachaAnimationScene;
		try
		{
			// The draw link is loaded through the native web view as if tapped on the page:
			// premium gacha, one draw, paid in stones.
			webView.GetComponent<NativeWebView>().LoadURL("pocketlabyrinth://gacha/draw?gacha_id=premium&count=1&currency_key=stone");
			GameSession.Await(() => lobby.GetGachaAnimation() != null && lobby.GetGachaAnimation().gameObject.activeSelf, "/gacha/draw and its result");
		}
		finally
		{
			FrameLoop.levelLoaded -= GachaAnimationScene;
		}
		// The box holds five monsters after the draw, and the premium currency is spent down to
		// zero.
		Assert.Equal(5, CurrentProfile.monsterBox.Count);
		Assert.Equal(0, CurrentProfile.premiumCurrency);
		string drawn = CurrentProfile.monsterBox.Last().mID;
		// The drawn monster is the last one in the box and must be one of four IDs.
		Assert.Contains(drawn, new[] { "PL0012", "PL0015", "PL0017", "PL0019" });
		// The result shows the drawn monster's rarity.
		Assert.Equal(MonsterManager.GetLongStringFromRarityType(MonsterManager.GetInstance().GetMonsterArchetypeFromID(drawn).mRarity), Field<UISysFontLabel>(lobby.GetGachaAnimation(), "rarityLabel").Text);
		Assert.False(tab.IsWebViewVisible());
		// The bar's count changes after the draw, so it is awaited rather than read once.
		GameSession.Await(() => Text(bar, "premiumCurrencyLabel") == "0", "the social bar's count");
	}

	[Fact]
	public void TheEncyclopediaShowsWhatWasMetFromTheLibraryAndTheRestAsUnknown()
	{
		mSession.BootToLobby();
		SocialBar();
		MonsterNewTabUIController tab = ShowMonsterTab();
		MonsterEncyclopediaUIController encyclopedia = Field<MonsterEncyclopediaUIController>(tab, "encyclopediaUI");
		// PL0012 is not registered before the encyclopedia opens.
		Assert.False(CurrentProfile.IsMonsterInEncyclopedia("PL0012"));

		tab.gameObject.SendMessage("OnOpenEncyclopedia");
		MonsterCard[] cards = null;
		// Inactive cards are counted too, and the wait ends when exactly five are laid out.
		GameSession.Await(() => (cards = Field<MonsterViewerUIController>(encyclopedia, "viewerUI").GetComponentsInChildren<MonsterCard>(true)).Length == 5, "/monster/library/list and the encyclopedia's cards");

		Assert.True(CurrentProfile.IsMonsterInEncyclopedia("PL0012"));
		Assert.True(CurrentProfile.IsMaterialInEncyclopedia("MT0005"));
		// Opening the library registers PL0012 and MT0005. Only PL0013's card carries the
		// "card_frame_None" frame.
		Assert.Equal(new[] { "PL0013" }, cards.Where(c => Field<UISprite>(c, "frameSprite").spriteName == "card_frame_None").Select(c => c.GetMonsterID()));
	}
}
