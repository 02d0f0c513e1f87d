// Stand-in for Unity's ThreadPriority (used for WWW.threadPriority; it changes nothing here).
namespace UnityEngine
{
	public enum ThreadPriority
	{
		Low = 0,
		BelowNormal = 1,
		Normal = 2,
		High = 4
	}
}
