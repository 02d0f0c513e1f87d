/*
 * Plays an idle animation on an enemy with iTween, starting in Normal mode from Start. Normal mode
 * loops a pulse: it grows to scaleRatio times the scale captured in Awake, then shrinks back after
 * a delay and calls itself again on completion. Floating mode runs two looping value tweens. One
 * moves the enemy along a path 20 units up and back, and the other adds a sideways offset.
 * StopAnimation destroys every iTween component on the object, which ends either loop.
 */
using UnityEngine;

public class EnemyWaitingAnimation : MonoBehaviour {

	[SerializeField]
	public float duration = 1.0f;
	[SerializeField]
	public float scaleRatio = 1.05f;

	/// <summary>
	/// Captured once in Awake, so each pulse returns to the same base scale instead of compounding.
	/// </summary>
	private Vector3 defaultScale;
	/// <summary>
	/// Three points (start, 20 units up, start); PointOnPath at 0.5 lands on the top point.
	/// </summary>
	private Vector3[] pathArray;

	void Awake() {
		defaultScale = transform.localScale;
		pathArray = new Vector3[3];
		pathArray[0] = transform.localPosition;
		pathArray[1] = transform.localPosition + new Vector3(0, 20, 0);
		pathArray[2] = transform.localPosition;
	}

	void Start() {
		StartAnimaiton();
	}

	#region public

	/// <summary>
	/// Any value other than Floating falls through to the default branch, which plays Normal.
	/// </summary>
	public void StartAnimaiton(EnemyWaitingAnimationType animationType = EnemyWaitingAnimationType.Normal) {
		switch (animationType) {
		case EnemyWaitingAnimationType.Normal:
		default:
			NormalAnimation();
			break;
		case EnemyWaitingAnimationType.Floating:
			FloatingAnimation();
			break;
		}
	}

	public void StopAnimation() {
		iTween[] iTweenComponents = GetComponents<iTween>();
		foreach (iTween tween in iTweenComponents) {
			Destroy(tween);
		}
	}

	#endregion


	#region animation

	private void NormalAnimation() {
		iTween.ScaleTo(gameObject, 
		               iTween.Hash("islocal", true,
		            	"easetype", iTween.EaseType.easeInSine,
		               "scale", defaultScale * scaleRatio,
		               "time", duration));

		// The delay of 1.1 times duration starts the shrink just after the grow ends. With
		// duration 1, one cycle lasts 1.1 + 1 = 2.1 s before oncomplete restarts it.
		iTween.ScaleTo(gameObject, 
		               iTween.Hash("delay", duration * 1.1f,
		            	"islocal", true,
		               "easetype", iTween.EaseType.easeOutSine,
		               "scale", defaultScale,
		               "time", duration,
		               "oncompletetarget", gameObject,
		               "oncomplete", "NormalAnimation"));		
	}

	private void FloatingAnimation() {
		iTween.ValueTo(gameObject,
		               iTween.Hash("from", 0,
		            	"to", 1.0f,
		               "time", 2.0f,
		               "onupdate", "FloatingAnimationUpdate",
		               "looptype", iTween.LoopType.loop));

		iTween.ValueTo(gameObject, 
		               iTween.Hash("from", -1.0f,
		            	"to", 1.0f,
		               "time", 3.5f,
		               "looptype", iTween.LoopType.pingPong,
		               "onupdate", "SideFloatingAnimationUpdate"));
	}

	private void FloatingAnimationUpdate(float val) {
		// Sets the position absolutely from the path, replacing whatever offset was there before.
		transform.localPosition = iTween.PointOnPath(pathArray, val);
	}

	private void SideFloatingAnimationUpdate(float val) {
		// Adds 10 times val units (−10 to 10) to the current position instead of setting it.
		transform.localPosition += Vector3.right * 10 * val;
	}

	#endregion
}
