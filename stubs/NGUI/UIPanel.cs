// Stand-in for NGUI 2.x's UIPanel: keeps its clipping rectangle (centre x, y, width, height).
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	Vector4 mClipRange = Vector4.zero;

	public Vector4 clipRange
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}
}
