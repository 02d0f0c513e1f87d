/*
 * Advances the shared DialogueManager to the next queued dialogue when clicked.
 */
using UnityEngine;

public class DialogueBox : MonoBehaviour
{
	private void  Start ()
	{
	
	}
	
	void Update ()
	{
	}
	
 	void OnClick()
	{
		DialogueManager.GetInstance().OnNextDialogue();
	}
	
}
