// Stand-in for Unity's GUI: immediate-mode controls at fixed rectangles. Nothing is drawn and no control is ever pressed.
namespace UnityEngine
{
	public static class GUI
	{
		public static GUISkin skin = new GUISkin();

		public static bool Button(Rect position, string text)
		{
			return false;
		}

		public static bool Button(Rect position, string text, GUIStyle style)
		{
			return false;
		}

		public static void Box(Rect position, string text)
		{
		}
	}
}
