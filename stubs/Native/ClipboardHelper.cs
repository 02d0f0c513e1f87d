// Stand-in for the native clipboard plug-in: keeps the copied text and logs it.
using UnityEngine;

public static class ClipboardHelper
{
	static string sText = string.Empty;

	public static string clipBoard
	{
		get { return sText; }
		set
		{
			sText = value;
			Debug.Log("ClipboardHelper: copied " + value);
		}
	}
}
