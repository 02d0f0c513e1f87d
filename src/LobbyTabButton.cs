/*
 * Tab button for the lobby that shows one of two sprites, swapping them whenever its active flag
 * is set.
 */
using UnityEngine;

public class LobbyTabButton : GameUIButton {
	#region Serialized Fields and Properties

	[SerializeField]
	private UISprite activeSprite;
	
	[SerializeField]
	private UISprite inactiveSprite;

	private bool _isActive;
	public bool isActive {
		get {
			return _isActive;
		}
		// Each set enables exactly one sprite, so both sprite fields must be assigned before this
		// runs.
		set {
			_isActive = value;
			activeSprite.enabled = value;
			inactiveSprite.enabled = ! value;
		}
	}

	#endregion Serialized Fields

	#region MonoBehaviour
	private void Start () {
	}
	
	private void Update () {
	}
	#endregion
}
