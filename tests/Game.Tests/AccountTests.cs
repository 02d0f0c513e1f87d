/*
 * Exercises the account side of the game against the session's server: premium-stone and item-shop
 * purchases, friends and invite codes, presents, the message box, options, profile edits and
 * account migration. Each test first calls BootToLobby, then drives manager singletons or scene
 * controllers built by hand and waits on their callbacks with GameSession.Await, whose label names
 * what is awaited. Results are checked on CurrentProfile, PlayerPrefs and the server's recorded
 * State. Dispose resets the static paid-purchase flag and disposes the session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static GameSession;

// Premium stones, the item shop (box expansion, inventory use), friends, presents and the message box, options, the profile edit and account migration.
public class AccountTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for each test, so every test starts from its own session.
	/// </summary>
	readonly GameSession mSession = new GameSession();

	public void Dispose()
	{
		// The flag is static and outlives this instance; left set, it would make the next test's
		// purchase go through as paid.
		Store.testPaysNextPurchase = false;
		mSession.Dispose();
	}

	// A controller that the scene would hold, not yet shown: its Start does not run.
	static T SceneController<T>() where T : Component
	{
		GameObject owner = new GameObject(typeof(T).Name);
		// The object is made inactive before the component is added, so Unity holds back Awake and
		// Start until it is activated; tests fill private fields with SetField first.
		owner.SetActive(false);
		return owner.AddComponent<T>();
	}

	static int InventoryCount(string masterID)
	{
		return CurrentProfile.GetInventoryCount(masterID);
	}

	[Fact]
	public void PremiumShopPricesTheListedProductsAndOnlyAPaidPurchaseAddsStones()
	{
		mSession.BootToLobby();
		PurchaseManager purchaseManager = PurchaseManager.GetInstance();
		int stones = CurrentProfile.premiumCurrency;

		IapItemJSON[] iapItems = null;
		// The failure callback does nothing, so a failed request leaves iapItems null and the wait
		// never ends through it.
		PurchaseManager.UpdateProductIdentifiers(items => iapItems = items, () => { });
		GameSession.Await(() => iapItems != null, "/shop/iap/list");
		Assert.Equal(new[] { "stone1", "stone6", "stone30" }, iapItems.Select(i => i.id));
		Dictionary<string, SKProduct> products = null;
		// The callback is assigned before the request so that the price reply has a receiver.
		purchaseManager.callbackRequestProduct = info => products = info;
		Assert.True(purchaseManager.RequestProductPriceInfo());
		GameSession.Await(() => products != null, "the store's prices");
		Assert.Equal(new[] { "stone1", "stone6", "stone30" }, products.Keys);
		Assert.Equal("¥100", products["stone6"].localizedPriceString);

		// Without testPaysNextPurchase the sequence ends in an alert; pressing OK finishes it with
		// the stone count unchanged and no pending purchase left.
		bool finished = false;
		purchaseManager.PurchaseSequence("stone6", () => finished = true);
		PressAlertButton("OK");
		Assert.True(finished);
		Assert.Equal(stones, CurrentProfile.premiumCurrency);
		Assert.Null(PurchaseManager.CheckPendingPurchase());

		Store.testPaysNextPurchase = true;
		finished = false;
		// With the flag set, the purchase goes through /shop/iab/purchase and stone6 adds six
		// stones, e.g. 10 becomes 16.
		purchaseManager.PurchaseSequence("stone6", () => finished = true);
		GameSession.Await(() => finished, "/shop/iab/purchase");
		Assert.Equal(stones + 6, CurrentProfile.premiumCurrency);
		Assert.Null(PurchaseManager.CheckPendingPurchase());
		// No alert may stay open after a paid purchase.
		Assert.Equal(0, QUABERENAlertView.GetCountOfAlertViews());
	}

	[Fact]
	public void ItemShopPageBuysTheItemAndTheBoxExpansionAndInventoryUseReachTheProfile()
	{
		mSession.BootToLobby();
		int stones = CurrentProfile.premiumCurrency;
		int potions = InventoryCount("IN0001");
		int boxCapacity = CurrentProfile.monsterBoxCapacity;

		// The item shop view as Init wires it: the web view's purchase URLs go to PurchaseShopItem.
		ShopWebViewController webView = new GameObject("ItemShopWebView").AddComponent<ShopWebViewController>();
		ItemShopViewController itemShop = SceneController<ItemShopViewController>();
		SetField(itemShop, "itemShopWebView", webView);
		// CreateDelegate binds PurchaseShopItem by name, so renaming that method makes this throw
		// at run time.
		webView.SetCallback((Action<string, int, string, string>)Delegate.CreateDelegate(typeof(Action<string, int, string, string>), itemShop, "PurchaseShopItem"));

		itemShop.gameObject.SendMessage("ShowItemShopWebView");
		GameSession.Await(() => !webView.IsLoading, "/shop/item/view.html");
		Assert.True(webView.IsVisible());

		// The page's link, as the player taps it.
		webView.GetComponent<NativeWebView>().LoadURL(AppInfo.customURLScheme + "://shop/item/purchase?shop_id=stamina_potion_1");
		PressAlertButton("OK");
		Assert.Equal(stones - 1, CurrentProfile.premiumCurrency);
		Assert.Equal(potions + 1, InventoryCount("IN0001"));
		// The page loads again after the purchase and must be visible once loading ends.
		GameSession.Await(() => !webView.IsLoading, "/shop/item/view.html again");
		Assert.True(webView.IsVisible());

		ContentJSON content = null;
		// The box expansion is the second one-stone purchase in this test, hence stones - 2; its
		// content reports the five slots added to the capacity.
		ShopManager.GetInstance().PurchaseShopItemRequest("monster_box_5", 1, c => content = c, () => { });
		GameSession.Await(() => content != null, "/shop/item/purchase monster_box_5");
		Assert.Equal(5, content.monsterbox);
		Assert.Equal(boxCapacity + 5, CurrentProfile.monsterBoxCapacity);
		Assert.Equal(stones - 2, CurrentProfile.premiumCurrency);

		bool used = false;
		InventoryJSON potion = new InventoryJSON();
		potion.master_id = "IN0001";
		potion.count = 1;
		// Using one potion undoes the purchase above: potions + 1 - 1 = potions.
		InventoryManager.GetInstance().UseInventoriesRequest(new[] { potion }, () => used = true, () => { });
		GameSession.Await(() => used, "/inventory/use");
		Assert.Equal(potions, InventoryCount("IN0001"));
	}

	[Fact]
	public void FriendRequestsAreAnsweredSentAndRemovedAndSearchAndInviteCodeWork()
	{
		mSession.BootToLobby();
		FriendManager friends = FriendManager.GetInstance();

		Friendship[] list = null;
		friends.ShowFriendListRequest(l => list = l, () => { });
		GameSession.Await(() => list != null, "/friend/list");
		Assert.Equal("アカネ", Assert.Single(list).user.nickname);

		Pending[] pendings = null;
		// The list request runs from the ids request's success callback, so it starts only after
		// the ids reply.
		friends.UpdatePendingIdsRequest(() => friends.ShowPendingListRequest(0, 10, p => pendings = p, () => { }), () => { });
		GameSession.Await(() => pendings != null, "/friend/pending/ids and show");
		Pending received = Assert.Single(pendings);
		Assert.Equal(PendingRequest.Receive, received.request);

		bool? accepted = null;
		// True accepts the received request; the callback reports whether the server took the
		// answer.
		friends.AnswerPendingFriendRequest(received.user.id, true, ok => accepted = ok, () => { });
		GameSession.Await(() => accepted != null, "/friend/pending/answer");
		Assert.True(accepted);

		Bot[] found = null;
		BotManager.GetInstance().SearchBotRequest("200003", bots => found = bots, () => { });
		GameSession.Await(() => found != null, "/bot/search");
		Bot stranger = Assert.Single(found);
		Assert.False(stranger.is_friend);
		// The user detail of a search result (LobbyUIController.ShowUserDetailView, then ShowWithDetail).
		BotDetail detail = null;
		BotManager.GetInstance().ShowBotRequest(stranger.user.id, d => detail = d, () => { });
		GameSession.Await(() => detail != null, "/bot/show");
		// The detail's team must lead with the same monster the search result showed.
		Assert.Equal(stranger.leader_monster.id, detail.team.leader_monster_id);

		bool? requested = null;
		friends.SendFriendRequest(stranger.user.id, ok => requested = ok, () => { });
		GameSession.Await(() => requested != null, "/friend/request");
		Assert.True(requested);

		bool answered = false;
		// The friend ids are refreshed before the delete, after the accepted request added a
		// friend.
		friends.UpdateFriendIdsRequest(() => answered = true, () => { });
		GameSession.Await(() => answered, "/friend/ids");
		bool? removed = null;
		friends.SendFriendDeleteRequest("200001", ok => removed = ok, () => { });
		GameSession.Await(() => removed != null, "/friend/delete");
		Assert.True(removed);

		list = null;
		friends.ShowFriendListRequest(l => list = l, () => { });
		GameSession.Await(() => list != null, "/friend/list again");
		// One friend at the start plus the accepted one, minus the deleted 200001, leaves only
		// 200002.
		Assert.Equal("200002", Assert.Single(list).user.id);
		pendings = null;
		// The answered request is gone; only the request sent to the search result remains.
		friends.ShowPendingListRequest(p => pendings = p, () => { });
		GameSession.Await(() => pendings != null, "/friend/pending/list");
		Assert.Equal(PendingRequest.Sent, Assert.Single(pendings).request);

		// The friend menu, as its Show sets it up in the opened book, offers its two invitation buttons (entries 3 and 4) to an app newer than the version that invitations need, or longer with the same first parts.
		ApplicationJSON settings = (ApplicationJSON)FieldOf(ApplicationManager.GetInstance(), "application").GetValue(ApplicationManager.GetInstance());
		GameObject buttonPrefab = MonsterTests.Wire(Widget<GameUIButton>(new GameObject("Prefabs"), "MenuButton")).gameObject;
		FriendMenuViewController menu = MonsterTests.SceneObject<FriendMenuViewController>("FriendMenuViewGroup", m => {
			SetField(m, "menuButtonPrefab", buttonPrefab);
			SetField(m, "menuButtonLabels", new[] { "0", "1", "2", "3", "4" });
			// Five null callbacks match the five labels.
			SetField(m, "menuButtonCallbacks", new string[5]);
		});
		foreach (string version in new[] { "0.9", "1.0" })
		{
			settings.available_invitation_version = version;
			menu.SetUp();
			FrameLoop.RunFrame();
			// Passing true also gathers inactive children, so a hidden button would still count
			// and fail the enabled check below.
			GameUIButton[] buttons = ((BookUIController)FieldOf(menu, "bookUI").GetValue(menu)).GetContentsGrid().GetComponentsInChildren<GameUIButton>(true);
			Assert.Equal(5, buttons.Length);
			Assert.All(buttons.SelectMany(button => button.GetComponentsInChildren<UIWidget>(true)), widget => Assert.True(widget.enabled));
		}

		bool created = false;
		CampaignManager campaign = CampaignManager.GetInstance();
		// The invite code equals the profile's invitation code, and the URL ends with it as its
		// code parameter.
		campaign.CreateInviteCodeRequest(ApplicationManager.GetInstance().GetInviteCampaignID(), () => created = true, () => { });
		GameSession.Await(() => created, "/dorbetor/invite_create");
		Assert.Equal(CurrentProfile.invitationCode.ToString(), campaign.inviteCode);
		Assert.EndsWith("?code=" + campaign.inviteCode, campaign.inviteURL);
	}

	[Fact]
	public void PresentIsReceivedOnce()
	{
		mSession.BootToLobby();
		LobbyUIController lobby = SceneController<LobbyUIController>();
		int boosters = InventoryCount("IN0027");

		ContentJSON content = null;
		// The first receipt yields a single IN0027 entry and adds two boosters.
		lobby.ReceivePresent("campaign_booster", c => content = c);
		GameSession.Await(() => content != null, "/present/receive");
		Assert.Equal("IN0027", Assert.Single(content.inventories).master_id);
		Assert.Equal(boosters + 2, InventoryCount("IN0027"));

		bool again = false;
		// The second receipt of the same present passes null content and leaves the count
		// unchanged.
		lobby.ReceivePresent("campaign_booster", c => {
			content = c;
			again = true;
		});
		GameSession.Await(() => again, "/present/ids");
		Assert.Null(content);
		Assert.Equal(boosters + 2, InventoryCount("IN0027"));
	}

	[Fact]
	public void MessagesAreReadForTheirContentReadAllAndDeleted()
	{
		mSession.BootToLobby();
		MessageManager messages = MessageManager.GetInstance();
		int stones = CurrentProfile.premiumCurrency;
		int gold = CurrentProfile.money;

		Message[] shown = null;
		// The show of entries 0 to 10 is chained after the ids reply; three unread messages are
		// expected.
		messages.UpdateMessageIdsRequest(() => messages.ShowMessageListRequest(0, 10, m => shown = m, () => { }), () => { });
		GameSession.Await(() => shown != null, "/message/ids and show");
		Assert.Equal(3, shown.Length);
		Assert.Equal(3, messages.GetUnreadMessageCount());

		List<int> updated = null;
		ContentJSON content = null;
		// Reading message 0 pays one stone and reports index 0 as updated.
		messages.ReadMessageRequest(0, (c, indexes) => { content = c; updated = indexes; }, () => { });
		GameSession.Await(() => updated != null, "/message/read");
		Assert.Equal(1, content.stone);
		Assert.Equal(new[] { 0 }, updated);
		Assert.True(messages.GetMessage(0).is_read);
		Assert.Equal(stones + 1, CurrentProfile.premiumCurrency);

		ContentJSON[] contents = null;
		// Read-all reads the remaining messages 1 and 2; only one carries content, 500 gold.
		messages.ReadAllMessageRequest((c, indexes) => { contents = c; updated = indexes; }, () => { });
		GameSession.Await(() => contents != null, "/message/readall");
		Assert.Equal(500, Assert.Single(contents).gold);
		Assert.Equal(new[] { 1, 2 }, updated);
		Assert.Equal(gold + 500, CurrentProfile.money);

		bool deleted = false;
		// Deleting moves message 1 to TRASH; after the ids are refreshed two messages remain, none
		// unread.
		messages.DeleteMessageRequest(1, () => deleted = true, () => { });
		GameSession.Await(() => deleted, "/message/delete");
		Assert.Equal(MessageContainer.TRASH, messages.GetMessage(1).container);
		bool listed = false;
		messages.UpdateMessageIdsRequest(() => listed = true, () => { });
		GameSession.Await(() => listed, "/message/ids again");
		Assert.Equal(2, messages.GetMessageCount());
		Assert.Equal(0, messages.GetUnreadMessageCount());
	}

	[Fact]
	public void OptionsKeepTheChangedVolumeAndNotificationOnTheServerAndInThePreferences()
	{
		mSession.BootToLobby();
		OptionsViewController options = SceneController<OptionsViewController>();
		UISlider bgmSlider = Widget<UISlider>(options.gameObject, "BGMVolumeSlider");
		SetField(options, "bgmVolumeSlider", bgmSlider);
		SetField(options, "seVolumeSlider", Widget<UISlider>(options.gameObject, "SEVolumeSlider"));
		UISysFontLabel staminaLabel = Widget<UISysFontLabel>(options.gameObject, "StaminaNotificationLabel");
		SetField(options, "staminaNotificationButtonLabel", staminaLabel);

		// What Show does with the server's settings.
		UserSetting shown = null;
		UserSettingManager.GetInstance().RequestLoginUserSettings(s => shown = s);
		GameSession.Await(() => shown != null, "/login/user/settings");
		// What Show would do: the loaded settings become the profile's, starting from a BGM volume
		// of 10.
		CurrentProfile.userSettings = shown;
		Assert.Equal(10, shown.volumeBGM);

		// A slider value of 0.3 sets the audio source's volume to 0.3 and is kept as 3, the scale
		// on which 10 is the start value.
		bgmSlider.sliderValue = 0.3f;
		options.gameObject.SendMessage("DidBGMVolumeSliderChange");
		// The stamina notification starts on; one press turns its label to OFF.
		options.gameObject.SendMessage("DidPressStaminaNotificationButton");
		// The BGM source is the AudioManager's first AudioSource.
		Assert.Equal(0.3f, AudioManager.GetInstance().GetComponent<AudioSource>().volume, 3);
		Assert.Equal("OFF", staminaLabel.Text);

		// Hiding the view sends the changed settings to the server and writes them into the
		// Profile preference.
		options.Hide(false);
		GameSession.Await(() => (int)mSession.server.State.Settings["volume_bgm"] == 3, "/login/user/edit_settings");
		Assert.False((bool)mSession.server.State.Settings["notification_stamina"]);
		Assert.Contains("\"volumeBGM\":3", PlayerPrefs.GetString("Profile"));

		UserSetting reloaded = null;
		// A fresh load from the server confirms both changes were kept.
		UserSettingManager.GetInstance().RequestLoginUserSettings(s => reloaded = s);
		GameSession.Await(() => reloaded != null, "/login/user/settings again");
		Assert.Equal(3, reloaded.volumeBGM);
		Assert.False(reloaded.notificationStamina);
	}

	[Fact]
	public void ProfileEditRefusesAnNGWordAndSavesTheTrimmedNameCutTo20Characters()
	{
		mSession.BootToLobby();
		// The lobby scene's top bar and profile view, and its controller kept from its Start.
		SocialBarUIController bar = MonsterTests.SocialBar();
		UserDetailViewController detail = MonsterTests.SceneObject<UserDetailViewController>("UserDetailView");
		LobbyUIController lobby = new GameObject("LobbyUIController").AddComponent<LobbyUIController>();
		// The disabled lobby controller does not run its Start; it only holds the profile view.
		lobby.enabled = false;
		SetField(lobby, "userDetailView", detail);
		FrameLoop.RunFrame();

		bar.gameObject.SendMessage("DidPressProfileButton");
		// The player reads the view that fades in.
		FrameLoop.RunUntil(() => false, 0.5f);
		UISysFontLabelInput nameField = (UISysFontLabelInput)FieldOf(detail, "nameField").GetValue(detail);
		Assert.Equal(CurrentProfile.name, nameField.text);
		// With its spaces trimmed the name is the refused NG word; after the alert the field stays
		// selected for another edit.
		nameField.text = " 運営 ";
		detail.gameObject.SendMessage("DidPressDoneEditingButton");
		PressAlertButton("OK");
		Assert.True(nameField.selected);

		// Trimming the outer spaces and keeping the first 20 characters drops the last three,
		// giving the name asserted below.
		nameField.text = "  ミナトノアタラシイナマエハニジュウモジヲコエル ";
		detail.gameObject.SendMessage("DidPressDoneEditingButton");
		GameSession.Await(() => detail.IsHidden(), "/login/user/update and the view's hiding");
		Assert.Equal("ミナトノアタラシイナマエハニジュウモジヲ", CurrentProfile.name);
		Assert.Equal(CurrentProfile.name, MonsterTests.Text(detail, "nameLabel"));
		// The social bar is refreshed after the update and shows the 1000 gold.
		GameSession.Await(() => MonsterTests.Text(bar, "moneyLabel") == "1000", "the social bar's count");
	}

	[Fact]
	public void MigrationOutThenInMovesTheUserToTheNewCredentials()
	{
		mSession.BootToLobby();
		MigrationManager migration = MigrationManager.GetInstance();

		// The move-out screen: Show fills in the migration ID, the player sets a password.
		OutMigrationViewController outMigration = SceneController<OutMigrationViewController>();
		UISysFontLabelInput outIDField = Widget<UISysFontLabelInput>(outMigration.gameObject, "MigrationIDField");
		UISysFontLabelInput outPasswordField = Widget<UISysFontLabelInput>(outMigration.gameObject, "PasswordField");
		SetField(outMigration, "migrationIDField", outIDField);
		SetField(outMigration, "passwordField", outPasswordField);
		string migrationID = null;
		// Show fetches the migration ID that the move-out screen displays.
		migration.GetMigrationID(id => migrationID = id, () => { });
		GameSession.Await(() => migrationID != null, "/login/user/migration");
		outIDField.text = migrationID;
		outPasswordField.text = "pass1234";
		outMigration.gameObject.SendMessage("DidPressMigrateButton");
		// The confirmation, then the notice that the password was set.
		PressAlertButton("設定する");
		PressAlertButton("OK");
		// The old device's credentials are kept to try them after the move.
		string oldUiid = PLNetworkManager.Instance.uiid;
		string oldToken = PLNetworkManager.Instance.accessToken;

		// The title's migration screen on the other device.
		InMigrationUIController inMigration = SceneController<InMigrationUIController>();
		UISysFontLabelInput idField = Widget<UISysFontLabelInput>(inMigration.gameObject, "MigrationIDField");
		UISysFontLabelInput passwordField = Widget<UISysFontLabelInput>(inMigration.gameObject, "PasswordField");
		SetField(inMigration, "migrationIDField", idField);
		SetField(inMigration, "passwordField", passwordField);
		idField.text = migrationID;
		passwordField.text = "pass1234";
		inMigration.gameObject.SendMessage("DidPressMigrateButton");
		PressAlertButton("移行する");
		// The move-in ends by marking the preferences to be loaded on the next boot.
		GameSession.Await(() => PlayerPrefs.GetInt("NeedsToLoadPreferences") == 1, "/login/user/migration/in");

		// The server issues a new uiid, which the client adopts together with the new token; the
		// cached Profile is dropped and the tutorial progress set.
		Assert.NotEqual(oldUiid, mSession.server.State.Uiid);
		Assert.Equal(mSession.server.State.Uiid, PLNetworkManager.Instance.uiid);
		Assert.Equal(mSession.server.State.AccessToken, PLNetworkManager.Instance.accessToken);
		Assert.False(PlayerPrefs.HasKey("Profile"));
		Assert.Equal((int)AppInfo.TutorialProgress.GET_MONSTER, AppInfo.tutorialProgress);

		Application.LoadLevel("TitleScreen");
		// The title must reach the lobby within 120 seconds; the message names the level it stayed
		// on.
		Assert.True(FrameLoop.RunUntil(() => Application.loadedLevelName == "Lobby", 120f), "still on " + Application.loadedLevelName);
		Assert.Equal("100001", CurrentProfile.profileID);

		// The old device still holds its uiid and token: its title's login is refused, and the error alert shows the server's message.
		PLNetworkManager.Instance.uiid = oldUiid;
		PLNetworkManager.Instance.accessToken = oldToken;
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		// The alert's text is read from the console, so output goes to a synchronized writer until
		// it is restored in finally, even if a step throws.
		Console.SetOut(TextWriter.Synchronized(log));
		try
		{
			Application.LoadLevel("TitleScreen");
			PressAlertButton("OK");
		}
		finally
		{
			Console.SetOut(console);
		}
		// The logged alert carries the server's refusal message.
		Assert.Contains("AlertView:  / ユーザー情報を確認できませんでした。", log.ToString());
		// A refused login keeps the player on the title.
		Assert.Equal("TitleScreen", Application.loadedLevelName);
	}
}
