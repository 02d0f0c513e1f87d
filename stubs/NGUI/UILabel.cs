// Stand-in for NGUI 2.x's UILabel: a widget that keeps its text; its printed size is counted in characters and lines.
using UnityEngine;

public class UILabel : UIWidget
{
	string mText = string.Empty;

	public string text
	{
		get { return mText; }
		set { mText = value ?? string.Empty; }
	}

	// Without a font, each character is taken as one unit wide and each line as one unit high.
	public Vector2 relativeSize
	{
		get
		{
			string[] lines = mText.Split('\n');
			int width = 0;
			foreach (string line in lines) {
				if (line.Length > width) width = line.Length;
			}
			return new Vector2(width, lines.Length);
		}
	}
}
