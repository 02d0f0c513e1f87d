using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static GameSession;

// Jobs 13 to 19: PvP and its box gacha, the monster box, fusion and evolution, sale, the encyclopedia and the gacha, from the lobby against the game server stand-in.
public class MonsterTests : IDisposable
{
	readonly GameSession mSession = new GameSession();

	public void Dispose()
	{
		mSession.Dispose();
	}

	static bool Owns(string uid)
	{
		return CurrentProfile.monsterBox.Any(m => m.mUID == uid) || CurrentProfile.materials.Any(m => m.mUID == uid);
	}

	// The screens' private steps, called as their buttons call them.
	static void Call(object target, string method, params object[] arguments)
	{
		target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, arguments);
	}

	static T AddTo<T>(string name) where T : Component
	{
		return new GameObject(name).AddComponent<T>();
	}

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
		ShopManager.GetInstance().PurchaseShopItemRequest(ApplicationManager.GetInstance().GetPvpEntryTicketPackageID(), 1, content => bought = content, null);
		GameSession.Await(() => bought != null, "/shop/item/purchase");
		Assert.Equal(1 + 5, pvp.GetEntryTicketCount());

		PvpOpponentJSON[] opponents = null;
		pvp.GetOpponentList(false, false, list => opponents = list, null);
		GameSession.Await(() => opponents != null, "/pvp/list");
		string progressID = pvp.progressID;
		Assert.Equal(5, CurrentProfile.GetInventoryCount("IN0029"));
		Assert.Equal(6, pvp.GetEntryTicketCount());

		// A refresh keeps the ticket already spent.
		opponents = null;
		pvp.GetOpponentList(false, false, list => opponents = list, null);
		GameSession.Await(() => opponents != null, "/pvp/list again");
		Assert.Equal(progressID, pvp.progressID);
		Assert.Equal(6, pvp.GetEntryTicketCount());

		PvpOpponentJSON opponent = opponents[0];
		string entered = null;
		pvp.EnterLabyrinth(opponent.user_id, false, id => entered = id, null);
		GameSession.Await(() => entered != null, "/pvp/enter");
		Assert.Equal(progressID, entered);
		Assert.Equal(5, pvp.GetEntryTicketCount());

		// What the PvP scene holds when its battle is won.
		GameObject scene = new GameObject("PvPLabyrinth");
		scene.SetActive(false);
		PvPLabyrinth labyrinth = scene.AddComponent<PvPLabyrinth>();
		labyrinth.mJSONLabyrinthData = new JSONLabyrinthData();
		labyrinth.mJSONLabyrinthData.pvpProgressID = entered;
		labyrinth.mJSONLabyrinthData.pvpOpponent = opponent;
		RunningLabyrinth.Set(labyrinth);
		LabyrinthResult result = null;
		AddTo<InGameNetworkManager>("InGameNetworkObject").ExitPvpLabyrinth(r => result = r, PvpResultType.Won, 1200);
		GameSession.Await(() => result != null, "/pvp/exit");

		PvpRewardsJSON rewards = result.pvpResult.pvprewards;
		Assert.True(rewards.is_rankup);
		Assert.Equal(2, CurrentProfile.pvp.rank);
		Assert.Equal(10, CurrentProfile.pvp.rankpoint);
		Assert.Equal(1000 + 100 + 50 + 200, CurrentProfile.money);
		Assert.Equal(5 - 1 + 1, CurrentProfile.premiumCurrency);
		Assert.Equal(200, CurrentProfile.preferences.lastReceivedPvpDailyReward.gold);
	}

	internal class RunningLabyrinth : Labyrinth
	{
		public static void Set(Labyrinth labyrinth)
		{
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
		Assert.Equal(8, box.list.Sum(p => p.number));

		PvpLotteryJSON[] drawn = null;
		pvp.DrawLottery(box.level, 1, prizes => drawn = prizes, null);
		GameSession.Await(() => drawn != null, "/pvp/lottery/draw");
		CurrentProfile.UpdateReceivedMonstersAndMaterials(drawn.Select(p => p.content).ToArray());

		ContentJSON content = drawn.Single().content;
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
		CurrentProfile.monsterDeckIndex = 1;
		Deck deck = CurrentProfile.monsterDeck;
		deck.monsterIDs = new List<string> { "m3", "m1", null, null, null };
		deck.leaderMonster = "m3";
		CurrentProfile.AddFavoriteMonster("m3");

		bool done = false;
		DeckEditor editor = AddTo<DeckEditor>("MonsterNewTabUIGroup");
		editor.StartCoroutine(editor.Upload(() => done = true));
		GameSession.Await(() => done, "/monster/team/update");

		Assert.Equal(2, CurrentProfile.monsterDeck.number);
		Assert.Equal("m3", CurrentProfile.monsterDeck.leaderMonster);
		Assert.Equal(new[] { "m3", "m1" }, CurrentProfile.monsterDeck.monsterIDs.Where(id => !string.IsNullOrEmpty(id)));
		Assert.True(CurrentProfile.IsFavoriteMonster("m3"));
	}

	[Fact]
	public void FusionFeedsTheFuseesToTheBaseForGold()
	{
		mSession.BootToLobby();
		MonsterNewTabUIController tab = AddTo<MonsterNewTabUIController>("MonsterNewTabUIGroup");

		Call(tab, "FuseMonsters", "m1", new[] { "m2", "m3" });
		GameSession.Await(() => !Owns("m2"), "/monster/fuse");

		MonsterData fused = CurrentProfile.GetMonsterDataForUID("m1");
		Assert.Equal(200, fused.mExperience);
		Assert.Equal(2, fused.mLevel);
		Assert.False(Owns("m3"));
		Assert.Equal(1000 - 100 * 1 * 2, CurrentProfile.money);
	}

	[Fact]
	public void EvolutionReplacesTheBaseWithItsEvolvedFormInTheTeamsAndTheEncyclopedia()
	{
		mSession.BootToLobby();
		MonsterNewTabUIController tab = AddTo<MonsterNewTabUIController>("MonsterNewTabUIGroup");
		typeof(MonsterNewTabUIController).GetField("fusionBaseMonsterData", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(tab, CurrentProfile.GetMonsterDataForUID("m1"));

		Call(tab, "EvolveMonsters", "m1", new[] { "t1", "t2", "t4", "t5" });
		GameSession.Await(() => CurrentProfile.IsMonsterInEncyclopedia("PL0013"), "/monster/evolve");

		MonsterData evolved = CurrentProfile.monsterBox.Single(m => m.mID == "PL0013");
		Assert.False(Owns("m1"));
		Assert.Equal(evolved.mUID, CurrentProfile.monsterDeck.leaderMonster);
		Assert.Equal(new[] { "t3" }, CurrentProfile.materials.Select(m => m.mUID));
		Assert.Equal(1000 - 1000 / 60 * (10 + 10 + 20 + 20), CurrentProfile.money);
	}

	[Fact]
	public void SellingMonstersAndMaterialsPaysGoldAndSellPointsForTheSellPointGacha()
	{
		mSession.BootToLobby();
		MonsterNewTabUIController tab = AddTo<MonsterNewTabUIController>("MonsterNewTabUIGroup");

		Call(tab, "SellMonstersAndMaterials", new[] { "m4" }, new[] { "t5" });
		GameSession.Await(() => !Owns("m4"), "/monster/sell");

		Assert.False(Owns("t5"));
		Assert.Equal(1000 + 100 * 1 + 200, CurrentProfile.money);
		Assert.Equal(1 + 2, CurrentProfile.GetTotalSellPoint());

		GachaJSON gacha = null;
		bool answered = false;
		Call(AddTo<MonsterNewMenuUIController>("MonsterMenu"), "GetSellPointGacha", (Action<GachaJSON>)(g => { gacha = g; answered = true; }), null);
		GameSession.Await(() => answered, "/gacha/list");
		Assert.Equal("sellpoint", gacha.gachaID);
		Assert.Equal("IN0012", gacha.currencyKey);
	}

	[Fact]
	public void TheGachaPageLoadsFromTheServerAndItsDrawLinkDrawsIntoTheMonsterBox()
	{
		mSession.BootToLobby();
		PLLuaManager.GetInstance().luaContext.DoString("Flag.isGachaTutorialEnded = true");
		// The tab prefab: the tab with its web view below it.
		GachaTabUIController tab = AddTo<GachaTabUIController>("GachaTabGroup");
		GachaWebViewController webView = AddTo<GachaWebViewController>("GachaWebView");
		webView.transform.parent = tab.transform;
		typeof(GachaTabUIController).GetField("gachaWebView", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(tab, webView);
		FrameLoop.RunFrame();

		tab.ShowGachaWebView();
		Assert.True(tab.IsWebViewLoading());
		GameSession.Await(() => !tab.IsWebViewLoading(), "/gacha/view.html");
		Assert.True(tab.IsWebViewVisible());

		webView.GetComponent<NativeWebView>().LoadURL("pocketlabyrinth://gacha/draw?gacha_id=premium&count=1&currency_key=stone");
		GameSession.Await(() => CurrentProfile.monsterBox.Count == 5, "/gacha/draw");

		Assert.Equal(0, CurrentProfile.premiumCurrency);
		Assert.Contains(CurrentProfile.monsterBox.Last().mID, new[] { "PL0012", "PL0015", "PL0017", "PL0019" });
		Assert.False(tab.IsWebViewVisible());
	}

	[Fact]
	public void TheLibraryFillsTheEncyclopediaWithWhatWasMet()
	{
		mSession.BootToLobby();
		Assert.False(CurrentProfile.IsMonsterInEncyclopedia("PL0012"));

		bool done = false;
		MonsterManager.GetInstance().ShowListMonsterLibraryRequest((monsters, materials) => {
			foreach (LibraryMonsterJSONContainer monster in monsters)
			{
				CurrentProfile.UpdateMonsterEncyclopedia(monster.master_id, monster);
			}
			foreach (LibraryMaterialJSONContainer material in materials)
			{
				CurrentProfile.UpdateMaterialEncyclopedia(material.master_id, material);
			}
			done = true;
		}, null, false);
		GameSession.Await(() => done, "/monster/library/list");

		Assert.True(CurrentProfile.IsMonsterInEncyclopedia("PL0012"));
		Assert.True(CurrentProfile.IsMonsterInEncyclopedia("PL0019"));
		Assert.False(CurrentProfile.IsMonsterInEncyclopedia("PL0013"));
		Assert.True(CurrentProfile.IsMaterialInEncyclopedia("MT0005"));
	}
}
