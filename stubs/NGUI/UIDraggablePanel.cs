// Stand-in for NGUI 2.x's UIDraggablePanel: pressing and dragging move the panel and shift its clip range to match; no momentum or bounds.
using UnityEngine;

public class UIDraggablePanel : MonoBehaviour
{
	public Vector3 currentMomentum = Vector3.zero;

	bool mPressed;

	public void Press(bool pressed)
	{
		if (!enabled) return;
		mPressed = pressed;
		if (pressed) currentMomentum = Vector3.zero;
	}

	public void Drag(Vector2 delta)
	{
		if (!enabled || !mPressed) return;
		MoveRelative(new Vector3(delta.x, delta.y, 0f));
	}

	// There is no wheel momentum to run.
	public void Scroll(float delta)
	{
	}

	// Content bounds are not measured (nothing is drawn), so there is nothing to pull back.
	public bool RestrictWithinBounds(bool instant)
	{
		return false;
	}

	// The panel moves and its clip range moves the other way, so the visible area stays in place.
	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null) {
			Vector4 clip = panel.clipRange;
			clip.x -= relative.x;
			clip.y -= relative.y;
			panel.clipRange = clip;
		}
	}
}
