// Stand-in for Unity's Touch: one finger on the screen.
namespace UnityEngine
{
	public struct Touch
	{
		public TouchPhase phase { get; }
		public Vector2 position { get; }
	}
}
