// Stand-in for the profiler that the game names as UnityEngine.Profiler: no samples are taken, so there is nothing to print.
namespace UnityEngine
{
	public static class Profiler
	{
		public static void PrintResults()
		{
		}
	}
}
