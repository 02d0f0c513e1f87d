/*
 * Holds the most recently awoken instance as a shared singleton. The input flag is the inverse of
 * the background collider's enabled state, so enabling input disables the collider.
 */
using UnityEngine;

public class GameplayUIController : MonoBehaviour
{
	[SerializeField]
	GameObject  	    editorBackground;

	static GameplayUIController sharedInstance;
	public static GameplayUIController GetInstance()
	{
	    return sharedInstance;
	}

	void Awake()
	{
		sharedInstance = this;
	}


	public void EnableInput(bool isEnabled)
	{
		editorBackground.collider.enabled = !isEnabled;
	}

	public bool IsInputEnabled()
	{
		return !editorBackground.collider.enabled;
	}
}
