// Stand-in for Unity's GUI: immediate-mode controls at fixed rectangles. Nothing is drawn; a button is pressed only when the user's tap names its caption.
namespace UnityEngine
{
	public static class GUI
	{
		public static GUISkin skin = new GUISkin();

		// The caption of the button that the user taps: the next GUI or GUILayout button drawn with it is pressed, once.
		public static string tappedButton;

		internal static bool Tapped(string text)
		{
			if (text == null || text != tappedButton) {
				return false;
			}
			tappedButton = null;
			return true;
		}

		public static bool Button(Rect position, string text)
		{
			return Tapped(text);
		}

		public static bool Button(Rect position, string text, GUIStyle style)
		{
			return Tapped(text);
		}

		public static void Box(Rect position, string text)
		{
		}
	}
}
