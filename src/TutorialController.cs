using UnityEngine;

/// <summary>
/// Start, Update and OnClick are empty, so adding this component changes no behaviour.
/// </summary>
public class TutorialController : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void OnClick () {
	     	
	}
	
}
