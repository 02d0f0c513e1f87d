// Stand-in for Unity's TouchPhase: the phases of a finger touch that the game checks.
namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Ended = 3
	}
}
