// Stand-in for NGUI 2.x's UIRoot: the top of a UI tree; keeps its scaling settings.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public enum Scaling
	{
		FixedSize
	}

	public Scaling scalingStyle = Scaling.FixedSize;
	public bool automatic = false;
	public int manualHeight = 720;
}
