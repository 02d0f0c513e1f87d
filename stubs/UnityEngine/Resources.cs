// Stand-in for Unity's Resources: there are no packed assets; a load gives what FrameLoop.loadResource builds (once per path), or null.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> sLoaded = new Dictionary<string, Object>();

		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			// Done at once; Unity's unload is asynchronous.
			op.mIsDone = true;
			return op;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = path + "|" + systemTypeInstance.FullName;
			Object asset;
			if (sLoaded.TryGetValue(key, out asset) && asset != null) return asset;
			Func<string, Type, Object> loader = FrameLoop.loadResource;
			if (loader == null) return null;
			try {
				asset = loader(path, systemTypeInstance);
			} catch (Exception e) {
				Debug.LogException(e);
				return null;
			}
			if (asset is GameObject go && !go.mIsAsset) Engine.MakeAsset(go);
			if (asset != null) sLoaded[key] = asset;
			return asset;
		}

		internal static void Reset()
		{
			sLoaded.Clear();
		}

		public static ResourceRequest LoadAsync(string path)
		{
			ResourceRequest request = new ResourceRequest();
			request.mAsset = Load(path);
			// Loaded at once here; Unity's request finishes on a later frame.
			request.mIsDone = true;
			return request;
		}
	}
}
