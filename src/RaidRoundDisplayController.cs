/*
 * Shows or hides a single counter display. Start records its resting local position and hides it
 * at once. Hide can tween x to 0 over tweenDuration and then deactivate the object in DidHide, or
 * jump straight there. Show re-enables the object and label, and without animation puts it back at
 * the resting position.
 */
using System;
using UnityEngine;

public class RaidRoundDisplayController : MonoBehaviour
{
	public UISysFontLabel countLabel;

	private Vector3 defaultPositon;

	public float tweenDuration = 0.3f;

	private void Start()
	{
		this.defaultPositon = base.transform.localPosition;
		this.Hide(false);
	}

	public void Show(bool animation = true)
	{
		// DestroyImmediate lets GetComponent see the removal right away; with the deferred Destroy
		// this loop would not end. Clearing tweens keeps a pending hide from deactivating the
		// object after it is shown.
		while (base.GetComponent<iTween>())
		{
			UnityEngine.Object.DestroyImmediate(base.GetComponent<iTween>());
		}
		base.gameObject.SetActive(true);
		this.countLabel.enabled = true;
		if (animation)
		{
		}
		else
		{
			this.DidShow();
		}
	}

	private void DidShow()
	{
		base.transform.localPosition = this.defaultPositon;
	}

	public void Hide(bool animation = true)
	{
		while (base.GetComponent<iTween>())
		{
			UnityEngine.Object.DestroyImmediate(base.GetComponent<iTween>());
		}
		this.countLabel.enabled = false;
		if (animation)
		{
			iTween.MoveTo(base.gameObject, iTween.Hash(new object[]
			{
				"islocal",
				true,
				"x",
				0,
				"time",
				this.tweenDuration,
				"oncomplete",
				"DidHide"
			}));
		}
		else
		{
			this.DidHide();
		}
	}

	private void DidHide()
	{
		// Keeps the resting y and z and sets x to 0, the same point the hide tween moves to.
		Vector3 position = this.defaultPositon;
		position.x = 0f;
		base.transform.localPosition = position;
		base.gameObject.SetActive(false);
	}
}
