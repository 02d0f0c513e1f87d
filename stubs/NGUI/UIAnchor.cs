// Stand-in for NGUI 2.x's UIAnchor: keeps its offset relative to the screen; there is no screen to anchor to.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
	public Vector2 relativeOffset = Vector2.zero;
}
