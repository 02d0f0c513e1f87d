/*
 * Animates one unlock. InitializeLock places and scales the lock and records where it starts, and
 * SetMessage fills both labels. PlayEffect then grows the lock to unit scale while a 0-to-1 tween
 * moves it along a Hermite curve toward lockPivot, and plays the key-open sound after
 * playUnlockSoundDelay.
 */
using UnityEngine;

public class UnlockEffectContent : MonoBehaviour
{
	[SerializeField] private UISysFontLabel label1;
	[SerializeField] private UISysFontLabel label2;

	[SerializeField] private GameObject lockObj;
	[SerializeField] private GameObject lockPivot;
	[SerializeField] private Vector3 initialLockScale = Vector3.one * 0.52f;
	private Vector3 initialLockPosition;

	[SerializeField] private float playUnlockSoundDelay;

	private ABGAction effectAnimation;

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
		if (effectAnimation != null)
			effectAnimation.Stop();
	}

	public void InitializeLock(Vector3 position)
	{
		lockObj.transform.position = new Vector3(position.x, position.y, lockObj.transform.position.z);
		lockObj.transform.localScale = initialLockScale;
		// Read after the move so it is the curve's start in local space; OnUpdateEffect reads it
		// on every step, so InitializeLock must run before PlayEffect.
		initialLockPosition = lockObj.transform.localPosition;
	}

	public void SetMessage(string text1, string text2)
	{
		label1.Text = text1;
		label2.Text = text2;
	}

	public void PlayEffect(System.Action didFinishDelegate = null)
	{
		if (effectAnimation != null)
			effectAnimation.Stop();

		var duration = 0.5f;
		effectAnimation = ABGActionSet.Action(
			ABGActioniTween.Action (lockObj, "ScaleTo", 
				"time", duration,
				"scale", Vector3.one, 
				"easetype", iTween.EaseType.easeOutSine),
			ABGActioniTween.Action (gameObject, "ValueTo", 
				"time", duration, 
				"from", 0f, 
				"to", 1f, 
				"easetype", iTween.EaseType.easeOutSine, 
				"onupdate", "OnUpdateEffect", 
				"onupdatetarget", this.gameObject),
			ABGActionSequential.Action(
				ABGActionDelay.Action(playUnlockSoundDelay),
				ABGActionMethod.Action(() => {
					// The audio manager may be absent, in which case the effect plays silently.
					if (AudioManager.GetInstance() != null)
						AudioManager.GetInstance().PlaySE ("KeyOpen", 1f, 1f, 0f, 0f);
				}))
				)
			.Play(didFinishDelegate);
	}

	/// <summary>
	/// iTween calls this by name through onupdate, so it must stay public and keep this name and
	/// its float parameter.
	/// </summary>
	public void OnUpdateEffect(float value)
	{
		// Recomputed on every step so a moving pivot is followed; for example, start (0,0,0) and
		// pivot (0,100,0) give distance 100 and control points (100,0,0) and (-100,0,0).
		var distance = (lockPivot.transform.localPosition - initialLockPosition).magnitude;
		var controlPoint1 = Vector3.right * distance;
		var controlPoint2 = -Vector3.right * distance;
		lockObj.transform.localPosition = HermiteCalculator.GetPointByHermite(initialLockPosition,
		                                                                  lockPivot.transform.localPosition,
		                                                                  controlPoint1,
		                                                                  controlPoint2,
		                                                                  value);
	}
}
