// Stand-in for SysFont (system-font text with mark-down): its alignment values, the mark-down escape and the list of highlight colours.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class SysFont
{
	public enum Alignment
	{
		LEFT,
		CENTER
	}

	static readonly List<Color> sHighlightedColors = new List<Color>();

	// Mark-down ("**...**" highlights) read from the text is turned off by a backslash before each mark.
	public static string EscapeMarkDown(string text)
	{
		if (text == null) return null;
		StringBuilder sb = new StringBuilder(text.Length);
		foreach (char c in text) {
			if (c == '\\' || c == '*') sb.Append('\\');
			sb.Append(c);
		}
		return sb.ToString();
	}

	public static void AddHighlightedColor(Color color)
	{
		sHighlightedColors.Add(color);
	}

	public static void ClearHighlightedColors()
	{
		sHighlightedColors.Clear();
	}
}
