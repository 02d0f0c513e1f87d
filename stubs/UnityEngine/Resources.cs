// Stand-in for Unity's Resources: there are no packed assets; a load gives what FrameLoop.loadResource builds, or null.
using System;

namespace UnityEngine
{
	public static class Resources
	{
		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op.mIsDone = true;
			return op;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Func<string, Type, Object> loader = FrameLoop.loadResource;
			if (loader == null) return null;
			try {
				return loader(path, systemTypeInstance);
			} catch (Exception e) {
				Debug.LogException(e);
				return null;
			}
		}

		public static ResourceRequest LoadAsync(string path)
		{
			ResourceRequest request = new ResourceRequest();
			request.mAsset = Load(path);
			request.mIsDone = true;
			return request;
		}
	}
}
