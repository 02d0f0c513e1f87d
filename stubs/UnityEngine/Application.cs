// Stand-in for Unity's Application: data path, level loading (no scene content: the host builds it on FrameLoop.levelLoaded), OpenURL.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public static class Application
	{
		sealed class PendingLoad
		{
			public string name;
			public bool additive;
			public AsyncOperation operation;
			public int frame;
		}

		static readonly List<PendingLoad> sPending = new List<PendingLoad>();

		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Directory.GetCurrentDirectory(), "userdata");
				path = Path.GetFullPath(path);
				Directory.CreateDirectory(path);
				return path;
			}
		}

		// The files that come with the application: a StreamingAssets folder beside the program.
		public static string streamingAssetsPath
		{
			get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
		}

		public static string loadedLevelName { get; internal set; } = string.Empty;

		public static bool isEditor { get { return false; } }

		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

		public static int targetFrameRate { get; set; } = -1;

		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL: " + url);
		}

		// Inside a frame the level changes at the end of that frame, as in Unity; outside a frame at once.
		public static void LoadLevel(string name)
		{
			if (Engine.sInFrame) {
				sPending.Add(new PendingLoad { name = name, additive = false, frame = -1 });
			} else {
				DoLoad(name, false);
			}
		}

		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			return QueueAsync(levelName, false);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
		{
			return QueueAsync(levelName, true);
		}

		static AsyncOperation QueueAsync(string name, bool additive)
		{
			AsyncOperation op = new AsyncOperation();
			sPending.Add(new PendingLoad { name = name, additive = additive, operation = op, frame = Time.frameCount });
			return op;
		}

		// Called by the frame loop at the end of each frame.
		internal static void RunPendingLoads()
		{
			foreach (PendingLoad p in sPending.ToArray()) {
				if (p.operation != null && p.frame >= Time.frameCount) continue;
				sPending.Remove(p);
				DoLoad(p.name, p.additive);
				if (p.operation != null) p.operation.mIsDone = true;
			}
		}

		static void DoLoad(string name, bool additive)
		{
			if (!additive) {
				Engine.DestroyAllRoots(true);
				loadedLevelName = name;
			}
			FrameLoop.RaiseLevelLoaded(name);
		}

		internal static void Reset()
		{
			sPending.Clear();
			loadedLevelName = string.Empty;
		}
	}
}
