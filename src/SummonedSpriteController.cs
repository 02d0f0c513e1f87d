/*
 * Holds the child URL texture found in Awake and sets its alpha on request.
 */
using UnityEngine;

public class SummonedSpriteController : MonoBehaviour {

	private UITextureWithURL tex;

	private void Awake () {
		tex = GetComponentInChildren<UITextureWithURL>();
	}

	private void UpdateAlpha (float val) {
		tex.alpha = val;
		tex.transform.localPosition += Vector3.zero;
	}
}
