// Stand-in for Unity's Time: simulated time that the frame loop advances by FrameLoop.frameTime * timeScale each frame.
namespace UnityEngine
{
	public static class Time
	{
		static float sTimeScale = 1f;

		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float fixedTime { get { return time; } }
		public static int frameCount { get; internal set; }

		public static float timeScale
		{
			get { return sTimeScale; }
			set { sTimeScale = value < 0f ? 0f : value; }
		}
	}
}
