// Stand-in for NGUI 2.x's UITweener: runs from 0 to 1 over duration after delay (Time.deltaTime), hands each step to OnUpdate, and when a Once tween ends, disables itself and sends callWhenFinished to eventReceiver.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method
	{
		Linear,
		EaseIn,
		EaseOut
	}

	public enum Style
	{
		Once,
		Loop,
		PingPong
	}

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public float delay = 0f;
	public float duration = 1f;
	public GameObject eventReceiver;
	public string callWhenFinished;

	float mWaited;
	float mFactor;
	bool mBackward;

	protected void Update()
	{
		float delta = Time.deltaTime;
		if (mWaited < delay) {
			mWaited += delta;
			if (mWaited < delay) return;
			delta = mWaited - delay;
		}

		float step = duration > 0f ? delta / duration : 1f;
		mFactor += mBackward ? -step : step;

		if (style == Style.Loop) {
			if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
		} else if (style == Style.PingPong) {
			while (mFactor > 1f || mFactor < 0f) {
				if (mFactor > 1f) mFactor = 2f - mFactor;
				else mFactor = -mFactor;
				mBackward = !mBackward;
			}
		}

		if (style == Style.Once && mFactor >= 1f) {
			mFactor = 1f;
			Sample(1f, true);
			enabled = false;
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished)) {
				eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
			}
		} else {
			Sample(mFactor, false);
		}
	}

	void Sample(float factor, bool isFinished)
	{
		float value = factor;
		if (method == Method.EaseIn) {
			value = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - factor));
		} else if (method == Method.EaseOut) {
			value = Mathf.Sin(0.5f * Mathf.PI * factor);
		}
		OnUpdate(value, isFinished);
	}

	// Back to the start: the delay runs again and the value goes back to "from".
	public void Reset()
	{
		mWaited = 0f;
		mFactor = 0f;
		mBackward = false;
		Sample(0f, false);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	// Adds the tweener to go (or reuses the one there) and starts it afresh over duration.
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.duration = duration;
		comp.style = Style.Once;
		comp.eventReceiver = null;
		comp.callWhenFinished = null;
		comp.mWaited = 0f;
		comp.mFactor = 0f;
		comp.mBackward = false;
		comp.enabled = true;
		return comp;
	}
}
