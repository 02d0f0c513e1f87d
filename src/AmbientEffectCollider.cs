/*
 * Holds the name of an ambient effect as a public, inspector-editable string.
 */
using UnityEngine;

public class AmbientEffectCollider : MonoBehaviour {

	public string mAmbientEffectToPlay = "forest_mapchip_B_Walkover_Leaf_ssa";
	
	void Start () {
		
	}
	
	void Update () {
		
	}
}
