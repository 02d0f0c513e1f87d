using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine and the game's singletons are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// What a test starts from: a new data folder, the game server stand-in run in-process and the host example's title scene, as a new process of the host would have them.
public class GameSession : IDisposable
{
	readonly string mDataPath;
	public readonly GameServer.Server server;

	public GameSession()
	{
		mDataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", mDataPath);
		server = new GameServer.Server();
		server.Start(FreePort());
		Environment.SetEnvironmentVariable("GAME_SERVER_ROOT", server.RootUrl);
		FrameLoop.Reset();
		TitleScene.Install();
		// What a new process would start with: no credentials, no Lua state, no button blocked by the last tap, no reward dialog prefab loaded.
		PLNetworkManager.Instance.uiid = string.Empty;
		PLNetworkManager.Instance.accessToken = string.Empty;
		LuaState.Forget();
		GameUIButton.UnblockAllButtons();
		typeof(RewardDialogController).GetField("prefab", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
	}

	public void Dispose()
	{
		TitleScene.Uninstall();
		FrameLoop.Reset();
		server.Stop();
		Environment.SetEnvironmentVariable("GAME_SERVER_ROOT", null);
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
		Directory.Delete(mDataPath, true);
	}

	// The boot of a player whose tutorial is done, from the title to the lobby.
	public void BootToLobby()
	{
		AppInfo.tutorialProgress = (int)AppInfo.TutorialProgress.GET_MONSTER;
		Application.LoadLevel("TitleScreen");
		Assert.True(FrameLoop.RunUntil(() => Application.loadedLevelName == "Lobby", 120f), "still on " + Application.loadedLevelName);
	}

	// Runs frames until a request's callback has set done, or fails the test.
	public static void Await(Func<bool> done, string what)
	{
		Assert.True(FrameLoop.RunUntil(done, 60f), "no answer: " + what);
	}

	// The profile is made anew by each login.
	public static Profile CurrentProfile
	{
		get { return ProfileManager.GetInstance().currentProfile; }
	}

	// Sets a field that a test cannot reach, or a serialized one as the prefab would.
	public static void SetField(object target, string name, object value)
	{
		FieldOf(target, name).SetValue(target, value);
	}

	// The field, its class's own or a base class's.
	public static FieldInfo FieldOf(object target, string name)
	{
		FieldInfo info = null;
		for (Type type = target.GetType(); info == null; type = type.BaseType)
		{
			info = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		}
		return info;
	}

	// A widget under its parent, as the prefab would hold it.
	public static T Widget<T>(GameObject parent, string name) where T : Component
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child.AddComponent<T>();
	}

	// A GameUIButton with its collider, sending its message to the parent.
	public static GameObject Button(GameObject parent, string name, string message)
	{
		GameUIButton button = Widget<GameUIButton>(parent, name);
		button.gameObject.AddComponent<BoxCollider>();
		button.SetCallback(parent, message);
		return button.gameObject;
	}

	// The Resources prefab RewardDialogUIRoot: the balloon with its title and message, and the overlay whose tap closes the dialog.
	public static GameObject RewardDialogPrefab()
	{
		GameObject dialog = new GameObject("RewardDialogUIRoot");
		dialog.SetActive(false);
		GameObject balloon = Widget<UISprite>(dialog, "Balloon").gameObject;
		RewardDialogController controller = dialog.AddComponent<RewardDialogController>();
		SetField(controller, "overlay", Button(dialog, "Overlay", "DidPressOverlay"));
		SetField(controller, "balloons", new[] { balloon });
		SetField(controller, "titleLabels", new[] { Widget<UISysFontLabel>(balloon, "Title") });
		SetField(controller, "messageLabels", new[] { Widget<UISysFontLabel>(balloon, "Message") });
		SetField(controller, "rewardContainers", new RewardContainer[0]);
		return dialog;
	}

	// A tap as NGUI's camera sends it: a press, then the click, to whichever of them the button has.
	public static void Tap(GameObject button)
	{
		button.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		button.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
	}

	// Taps the button with that title of the alert on top, once it is shown.
	public static void PressAlertButton(string title)
	{
		QUABERENAlertViewButton button = null;
		Await(() => (button = UnityEngine.Object.FindObjectsOfType<QUABERENAlertViewButton>().LastOrDefault(b => b.name == title)) != null, "an alert with " + title);
		Tap(button.gameObject);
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
