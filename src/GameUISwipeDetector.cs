/*
 * Detects a swipe: a press opens a window of detectionTimeLimit seconds, and drag deltas add up
 * while it is open. Once the total length reaches detectionDistance, didDetectDelegate fires once.
 * Example: drags of 50 and 40 along x within 0.3 s reach 90, which is at least 80. Releasing or
 * timing out ends detection.
 */
using UnityEngine;
using System;

public class GameUISwipeDetector : MonoBehaviour {

	public Action<Vector2> didDetectDelegate;
	public Action<Vector2> didDragDelegate;

	[SerializeField] public float detectionTimeLimit = 0.3f;
	[SerializeField] public float detectionDistance = 80.0f;
	bool isDetecting;
	float detectingTime;
	Vector2 swipedDelta;

	#region MonoBehaviour Methods
	// Use this for initialization
	void Start() {
	}
	
	// Update is called once per frame
	void Update() {
		if(isDetecting) {
			detectingTime += Time.deltaTime;
			if(detectingTime > detectionTimeLimit) {
				isDetecting = false;
			}
		}
	}
	#endregion

	void OnDrag(Vector2 delta) {
		if(isDetecting) {
			swipedDelta += delta;
			if(didDragDelegate != null) {
				// Receives the running total, not the single step.
				didDragDelegate(swipedDelta);
			}

			if(swipedDelta.magnitude >= detectionDistance) {
				isDetecting = false;
				if(didDetectDelegate != null) {
					didDetectDelegate(swipedDelta);
				}
			}
		}
	}

	void OnPress(bool isDown) {
		if(isDown) {
			isDetecting = true;
			detectingTime = 0.0f;
			swipedDelta = Vector2.zero;
		}
		else {
			isDetecting = false;
		}
	}
}
