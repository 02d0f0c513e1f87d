// Stand-in for Unity's AsyncOperation and ResourceRequest: an operation that the frame loop completes on a later frame.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool mIsDone;

		public bool isDone { get { return mIsDone; } }

		public float progress { get { return mIsDone ? 1f : 0f; } }

		public int priority { get; set; }
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object mAsset;

		public Object asset { get { return mAsset; } }
	}
}
