// Stand-in for SysFont's UISysFontLabel: an NGUI widget that keeps its text, font size, colours, width limit and alignment; nothing is drawn.
using UnityEngine;

public class UISysFontLabel : UIWidget
{
	string mText = string.Empty;

	public int FontSize = 16;
	public int MaxWidthPixels = 2048;
	public Color FillColor = Color.white;
	public Color ShadowColor = Color.black;
	public SysFont.Alignment Alignment = SysFont.Alignment.LEFT;

	public string Text
	{
		get { return mText; }
		set { mText = value ?? string.Empty; }
	}
}
