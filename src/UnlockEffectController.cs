/*
 * Hosts the unlock effect screen. PlayEffect replaces any previous effect under effectPivot with a
 * fresh prefab instance. A tap on the overlay is ignored until that effect reports completion, and
 * the tap then fades the screen out and invokes the public didFinishDelegate.
 */
using UnityEngine;

public class UnlockEffectController : GameUIController
{
	public System.Action didFinishDelegate;
	[SerializeField] private GameObject overlay;
	[SerializeField] private GameObject effectPivot;

	[SerializeField] private GameObject effectPrefab;

	private ABGAction showingAnimation;
	private bool isEffectFinished;

	// Use this for initialization
	private void Start()
	{

	}

	// Update is called once per frame
	private void Update()
	{

	}

	private void OnDestroy()
	{
		if (showingAnimation != null)
			showingAnimation.Stop();
	}

	public override void Show(bool animated, System.Action didFinishDelegate = null)
	{
		base.Show(animated, didFinishDelegate);
	}

	public override void Hide(bool animated, System.Action didFinishDelegate = null)
	{
		if (showingAnimation != null)
			showingAnimation.Stop();

		// Buttons stay blocked for the whole fade and are unblocked in its completion callback.
		GameUIButton.BlockAllButtons();

		var duration = 0.3f;
		showingAnimation = ABGActionNGUITweenColorAlphaRecursive.ActionTo(gameObject, 
		                                                                  duration, 
		                                                                  0.001f)
			.Play(() => {
				GameUIButton.UnblockAllButtons();
				if (didFinishDelegate != null)
					didFinishDelegate();
			});
	}

	public void PlayEffect(Vector3 initialLockPosition, string text1, string text2)
	{
		// Destroy is deferred to the end of the frame, so removing children while iterating over
		// them is fine.
		foreach (var t in effectPivot.transform) {
			Destroy(((Transform)t).gameObject);
		}

		var effectObj = Instantiate(effectPrefab) as GameObject;
		effectObj.transform.parent = effectPivot.transform;
		// Reparenting keeps world values, so the prefab's local scale and position are reapplied.
		effectObj.transform.localScale = effectPrefab.transform.localScale;
		effectObj.transform.localPosition = effectPrefab.transform.localPosition;

		var effect = effectObj.GetComponent<UnlockEffectContent>();
		effect.InitializeLock(initialLockPosition);
		effect.SetMessage(text1, text2);
		effect.PlayEffect(() => {
			isEffectFinished = true;
		});
	}

	private void DidPressOverlay()
	{
		if (!isEffectFinished)
			return;

		// Disabling the collider stops repeat taps from starting a second Hide.
		overlay.collider.enabled = false;

		Hide(true, () => {
			if (didFinishDelegate != null)
				didFinishDelegate();
		});
	}
}
