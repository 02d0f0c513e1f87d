// Stand-in for NGUI 2.x's UIButtonMessage: keeps the object its button messages go to.
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
}
