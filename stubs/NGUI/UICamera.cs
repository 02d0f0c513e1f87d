// Stand-in for NGUI 2.x's UICamera: its pointer ray test; with nothing drawn, the ray hits nothing.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public static RaycastHit lastHit;

	public static bool Raycast(Vector3 inPos, ref RaycastHit hit)
	{
		return false;
	}
}
