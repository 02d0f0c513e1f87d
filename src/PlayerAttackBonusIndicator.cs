using UnityEngine;

/// <summary>
/// Holds a label and an element icon, both assigned in the Inspector through serialized fields.
/// </summary>
public class PlayerAttackBonusIndicator : MonoBehaviour {

	[SerializeField] private UILabel label;
	[SerializeField] private UISprite elementSprite;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
