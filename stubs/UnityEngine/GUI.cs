// Stand-in for Unity's GUI: immediate-mode controls at fixed rectangles. Nothing is drawn; a control answers only the user's tap that names its caption, and the typing that follows it.
namespace UnityEngine
{
	public static class GUI
	{
		public static GUISkin skin = new GUISkin();

		// The caption of the control that the user taps (a button, toggle or grid cell; a text field by the text it shows): the next GUI or GUILayout control drawn with it is pressed, once.
		public static string tappedButton;
		// How many controls drawn with that caption the tap passes over first: 1 presses the second of two same-captioned buttons.
		public static int tappedIndex;
		// The text that the user types into the tapped text field.
		public static string typedText;

		internal static bool Tapped(string text)
		{
			if (text == null || text != tappedButton) {
				return false;
			}
			if (tappedIndex > 0) {
				tappedIndex--;
				return false;
			}
			tappedButton = null;
			return true;
		}

		// What a text field showing text holds after the user's tap and typing.
		internal static string Typed(string text, int maxLength)
		{
			if (typedText == null || !Tapped(text)) {
				return text;
			}
			string typed = typedText.Length > maxLength ? typedText.Substring(0, maxLength) : typedText;
			typedText = null;
			return typed;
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
