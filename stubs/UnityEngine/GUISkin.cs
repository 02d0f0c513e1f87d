// Stand-in for Unity's GUISkin: the set of named GUIStyles that the immediate-mode GUI uses.
namespace UnityEngine
{
	public class GUISkin
	{
		public GUIStyle box = new GUIStyle("box");
		public GUIStyle button = new GUIStyle("button");
		public GUIStyle label = new GUIStyle("label");
		public GUIStyle textField = new GUIStyle("textfield");
		public GUIStyle textArea = new GUIStyle("textarea");
		public GUIStyle horizontalScrollbar = new GUIStyle("horizontalscrollbar");
		public GUIStyle verticalScrollbar = new GUIStyle("verticalscrollbar");

		public GUIStyle GetStyle(string styleName)
		{
			// Unknown names get a new style silently; Unity warns that the style is missing.
			switch (styleName.ToLowerInvariant())
			{
			case "box": return box;
			case "button": return button;
			case "label": return label;
			case "textfield": return textField;
			case "textarea": return textArea;
			case "horizontalscrollbar": return horizontalScrollbar;
			case "verticalscrollbar": return verticalScrollbar;
			}
			return new GUIStyle(styleName);
		}
	}
}
