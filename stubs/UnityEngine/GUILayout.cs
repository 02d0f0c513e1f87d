// Stand-in for Unity's GUILayout: immediate-mode controls laid out automatically. Nothing is drawn; a control answers as an untouched one does, but for the user's tap that GUI.tappedButton names and the text typed after it.
namespace UnityEngine
{
	public static class GUILayout
	{
		/// <summary>
		/// Width and Height drop their value here, while Unity's options size the control.
		/// </summary>
		public static GUILayoutOption Width(float width)
		{
			return new GUILayoutOption();
		}

		public static GUILayoutOption Height(float height)
		{
			return new GUILayoutOption();
		}

		public static void BeginArea(Rect screenRect)
		{
		}

		public static void EndArea()
		{
		}

		public static void BeginHorizontal(params GUILayoutOption[] options)
		{
		}

		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options)
		{
		}

		public static void EndHorizontal()
		{
		}

		public static void BeginVertical(params GUILayoutOption[] options)
		{
		}

		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options)
		{
		}

		public static void EndVertical()
		{
		}

		/// <summary>
		/// The scroll position comes back unchanged, so the view never scrolls, unlike Unity's,
		/// which returns the position the user scrolled to.
		/// </summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
		{
			return scrollPosition;
		}

		public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, params GUILayoutOption[] options)
		{
			return scrollPosition;
		}

		public static void EndScrollView()
		{
		}

		public static void Space(float pixels)
		{
		}

		public static void Label(string text, params GUILayoutOption[] options)
		{
		}

		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
		{
		}

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			return GUI.Tapped(text);
		}

		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			return GUI.Tapped(text);
		}

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
		{
			return GUI.Tapped(text) != value;
		}

		public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options)
		{
			return GUI.Tapped(text) != value;
		}

		public static string TextField(string text, params GUILayoutOption[] options)
		{
			return GUI.Typed(text, int.MaxValue);
		}

		public static string TextField(string text, int maxLength, params GUILayoutOption[] options)
		{
			return GUI.Typed(text, maxLength);
		}

		public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
		{
			for (int i = 0; i < texts.Length; i++) {
				if (GUI.Tapped(texts[i])) {
					selected = i;
				}
			}
			return selected;
		}
	}
}
