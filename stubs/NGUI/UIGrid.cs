// Stand-in for NGUI 2.x's UIGrid: places its active children in rows of maxPerLine cells of cellWidth x cellHeight.
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool repositionNow = false;

	protected void Start()
	{
		Reposition();
	}

	protected void Update()
	{
		if (repositionNow) {
			repositionNow = false;
			Reposition();
		}
	}

	// Children go left to right, then down a row after maxPerLine (0: a single row), in child order.
	public void Reposition()
	{
		Transform t = transform;
		int x = 0;
		int y = 0;
		for (int i = 0; i < t.childCount; i++) {
			Transform child = t.GetChild(i);
			if (!child.gameObject.activeSelf) continue;
			child.localPosition = new Vector3(cellWidth * x, -cellHeight * y, child.localPosition.z);
			if (++x >= maxPerLine && maxPerLine > 0) {
				x = 0;
				++y;
			}
		}
	}
}
