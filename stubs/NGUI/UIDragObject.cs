// Stand-in for NGUI 2.x's UIDragObject: keeps its target, drag scale and drag effect; there is no pointer to drag with.
using UnityEngine;

public class UIDragObject : MonoBehaviour
{
	public enum DragEffect
	{
		None
	}

	public Transform target;
	public Vector3 scale = Vector3.one;
	public DragEffect dragEffect = DragEffect.None;
}
