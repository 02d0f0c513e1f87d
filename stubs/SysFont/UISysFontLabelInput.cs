// Stand-in for SysFont's UISysFontLabelInput: a text field that keeps its text and, on Submit (the keyboard's return), hands the text to onSubmit and sends OnSubmit(text) to eventReceiver (default: its own object).
using UnityEngine;

public class UISysFontLabelInput : MonoBehaviour
{
	public delegate void OnSubmit(string inputString);

	public string text = string.Empty;
	public string defaultText = string.Empty;
	public bool selected = false;
	public OnSubmit onSubmit;
	public GameObject eventReceiver;

	public void Submit()
	{
		selected = false;
		if (onSubmit != null) onSubmit(text);
		GameObject receiver = eventReceiver != null ? eventReceiver : gameObject;
		receiver.SendMessage("OnSubmit", text, SendMessageOptions.DontRequireReceiver);
	}
}
