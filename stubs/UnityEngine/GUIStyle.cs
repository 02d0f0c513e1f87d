// Stand-in for Unity's GUIStyle: the look of an immediate-mode GUI control; it only keeps the values set on it.
namespace UnityEngine
{
	public class GUIStyle
	{
		public string name;
		public int fontSize;
		public bool wordWrap;
		public float fixedWidth;
		public bool stretchWidth;

		public GUIStyle()
		{
			name = string.Empty;
		}

		public GUIStyle(string styleName)
		{
			name = styleName;
		}

		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			fontSize = other.fontSize;
			wordWrap = other.wordWrap;
			fixedWidth = other.fixedWidth;
			stretchWidth = other.stretchWidth;
		}

		public static implicit operator GUIStyle(string styleName)
		{
			return GUI.skin.GetStyle(styleName);
		}
	}
}
