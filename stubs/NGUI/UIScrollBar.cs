// Stand-in for NGUI 2.x's UIScrollBar: keeps its scroll value and bar size (0..1).
using UnityEngine;

public class UIScrollBar : MonoBehaviour
{
	float mScroll = 0f;
	float mSize = 1f;

	public float scrollValue
	{
		get { return mScroll; }
		set { mScroll = Mathf.Clamp01(value); }
	}

	public float barSize
	{
		get { return mSize; }
		set { mSize = Mathf.Clamp01(value); }
	}
}
