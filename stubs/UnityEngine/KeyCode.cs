// Stand-in for Unity's KeyCode: the keys that the game asks Input about.
namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Escape = 27
	}
}
