// Stand-in for Unity's GUILayoutOption: a width or height given to a GUILayout control (nothing is laid out, so it holds nothing).
namespace UnityEngine
{
	public sealed class GUILayoutOption
	{
		internal GUILayoutOption()
		{
		}
	}
}
