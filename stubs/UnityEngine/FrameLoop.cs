// Part of the Unity stand-in: the player loop that a host program and tests drive frame by frame.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public static class FrameLoop
	{
		// Simulated seconds per frame.
		public static float frameTime = 1f / 30f;

		// Builds the asset that Resources.Load(path, type) asks for (there are no packed assets); unset, loads give null.
		// A GameObject returned becomes a prefab: taken out of the scene (no messages, not found, kept across loads)
		// with its root active. Build it with its root inactive (SetActive(false) first, children parented before
		// their components are added) so that no Awake runs on it.
		public static Func<string, Type, Object> loadResource;

		// Raised after Application.LoadLevel*/LoadLevelAsync completes, with the level name: the host builds that scene's objects.
		public static event Action<string> levelLoaded;

		internal static void RaiseLevelLoaded(string name)
		{
			Action<string> handler = levelLoaded;
			if (handler == null) return;
			try {
				handler(name);
			} catch (Exception e) {
				Debug.LogException(e);
			}
		}

		// One frame: Start for new behaviours, Update, Invoke, coroutines, LateUpdate, OnGUI, end of frame
		// (WaitForEndOfFrame, level loads, pending Destroy).
		public static void RunFrame()
		{
			Stopwatch watch = Stopwatch.StartNew();
			bool waitingForNetwork = WWW.InFlight > 0;
			Engine.sInFrame = true;
			try {
				Time.frameCount++;
				Time.deltaTime = frameTime * Time.timeScale;
				Time.time += Time.deltaTime;
				Engine.RunStarts();
				Engine.RunMessage("Update");
				Engine.RunInvokes();
				Engine.RunCoroutines();
				Engine.RunMessage("LateUpdate");
				Engine.RunMessage("OnGUI");
				Engine.RunEndOfFrame();
				Application.RunPendingLoads();
				Engine.FlushDestroys();
			} finally {
				Engine.sInFrame = false;
			}
			if (waitingForNetwork || WWW.InFlight > 0) {
				// While requests are in flight, simulated time may not run ahead of real time.
				int ms = (int)Math.Ceiling(Time.deltaTime * 1000.0 - watch.Elapsed.TotalMilliseconds);
				System.Threading.Thread.Sleep(Math.Max(1, ms));
			}
		}

		// Runs frames until done() or maxSeconds of simulated frame time; returns done().
		public static bool RunUntil(Func<bool> done, float maxSeconds)
		{
			float elapsed = 0f;
			while (!done()) {
				if (elapsed >= maxSeconds) return false;
				RunFrame();
				elapsed += frameTime;
			}
			return true;
		}

		// Sends OnApplicationPause(paused) to every active behaviour.
		public static void ApplicationPause(bool paused)
		{
			Engine.SendToAll("OnApplicationPause", paused);
		}

		// Sends OnApplicationQuit to every active behaviour.
		public static void ApplicationQuit()
		{
			Engine.SendToAll("OnApplicationQuit", null);
		}

		// Destroys every object and sets time and level back to the start (for tests).
		public static void Reset()
		{
			Engine.sInFrame = false;
			Engine.Clear();
			Application.Reset();
			Resources.Reset();
			Time.time = 0f;
			Time.deltaTime = 0f;
			Time.frameCount = 0;
			Time.timeScale = 1f;
			GUI.tappedButton = null;
			GUI.tappedIndex = 0;
			GUI.typedText = null;
		}
	}
}
