// Stand-in for SysFont's SysFontText: a system-font text on an object; keeps its text and colour.
using UnityEngine;

public class SysFontText : MonoBehaviour
{
	string mText = string.Empty;

	public Color FontColor = Color.white;

	public string Text
	{
		get { return mText; }
		set { mText = value ?? string.Empty; }
	}
}
