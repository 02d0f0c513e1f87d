// Stand-in for iTween: the static calls add an iTween component that, after "delay", moves the target's position/scale/rotation (or a value) to its end over "time" (linearly, whatever the ease type), then sends "oncomplete".
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		easeOutQuad,
		easeInCubic,
		easeOutCubic,
		easeInQuart,
		easeOutQuart,
		easeInQuint,
		easeOutQuint,
		easeInOutQuint,
		easeInSine,
		easeOutSine,
		easeInOutSine,
		easeInExpo,
		easeInOutExpo,
		linear,
		easeOutBounce,
		easeInBack,
		easeOutBack,
		easeOutElastic
	}

	public enum LoopType
	{
		none,
		loop,
		pingPong
	}

	enum Kind
	{
		Move,
		Scale,
		Rotate,
		Value,
		Shake
	}

	Kind mKind;
	Hashtable mArgs;
	string mName;
	float mDelay;
	float mTime;
	LoopType mLoop = LoopType.none;
	bool mLocal;

	bool mBegun;
	float mWaited;
	float mElapsed;
	bool mBackward;

	// Start and end of the tween: positions, scales, Euler angles, or a value (float in x, or a Vector3, or a Color).
	Vector3 mFrom;
	Vector3 mTo;
	Color mFromColor;
	Color mToColor;
	Type mValueType;
	// MoveFrom/ScaleFrom and ValueTo fix their ends when called, not when they begin.
	bool mEndsFixed;
	// RotateBy: the end is the start turned by the given amount.
	bool mBy;

	// ---- the static calls ----

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable(args.Length / 2);
		for (int i = 0; i + 1 < args.Length; i += 2) {
			table[args[i]] = args[i + 1];
		}
		return table;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.Move, false);
	}

	public static void MoveFrom(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.Move, true);
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.Scale, false);
	}

	public static void ScaleFrom(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.Scale, true);
	}

	public static void RotateTo(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.Rotate, false);
	}

	// "x"/"y"/"z"/"amount" are whole turns.
	public static void RotateBy(GameObject target, Hashtable args)
	{
		iTween tween = Launch(target, args, Kind.Rotate, false);
		tween.mBy = true;
	}

	public static void ValueTo(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.Value, false);
	}

	public static void ShakePosition(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.Shake, false);
	}

	// Stops (removes) the target's tweens that were given this "name".
	public static void StopByName(GameObject target, string name)
	{
		foreach (iTween tween in target.GetComponents<iTween>()) {
			if (tween.mName == name) {
				tween.enabled = false;
				Destroy(tween);
			}
		}
	}

	// The point at percent (0..1) along the path, going straight from point to point, each leg an equal share.
	public static Vector3 PointOnPath(Vector3[] path, float percent)
	{
		if (path.Length == 1) return path[0];
		float p = Mathf.Clamp01(percent) * (path.Length - 1);
		int i = Mathf.Min(Mathf.FloorToInt(p), path.Length - 2);
		return Vector3.Lerp(path[i], path[i + 1], p - i);
	}

	static iTween Launch(GameObject target, Hashtable args, Kind kind, bool from)
	{
		Hashtable clean = new Hashtable();
		foreach (DictionaryEntry e in args) {
			clean[e.Key.ToString().ToLowerInvariant()] = e.Value;
		}
		iTween tween = target.AddComponent<iTween>();
		tween.mKind = kind;
		tween.mArgs = clean;
		tween.mName = clean["name"] as string;
		tween.mDelay = clean.ContainsKey("delay") ? Convert.ToSingle(clean["delay"]) : 0f;
		tween.mTime = clean.ContainsKey("time") ? Convert.ToSingle(clean["time"]) : 1f;
		if (clean.ContainsKey("looptype")) {
			object loop = clean["looptype"];
			tween.mLoop = loop is LoopType ? (LoopType)loop : (LoopType)Enum.Parse(typeof(LoopType), loop.ToString(), true);
		}
		tween.mLocal = clean.ContainsKey("islocal") ? Convert.ToBoolean(clean["islocal"]) : kind == Kind.Shake;
		if (kind == Kind.Value) {
			tween.SetValueEnds(clean["from"], clean["to"]);
			tween.mEndsFixed = true;
		} else if (from) {
			// The target jumps to the given value now and tweens back to where it was.
			Vector3 current = tween.Current();
			tween.mTo = current;
			tween.mFrom = tween.Given(current);
			tween.Apply(tween.mFrom);
			tween.mEndsFixed = true;
		}
		return tween;
	}

	// ---- one tween ----

	protected void Update()
	{
		float delta = Time.deltaTime;
		if (!mBegun) {
			mWaited += delta;
			if (mWaited < mDelay) return;
			delta = mWaited - mDelay;
			Begin();
			if (this == null || !enabled) return;
		}

		mElapsed += delta;
		float percent = mTime > 0f ? Mathf.Clamp01(mElapsed / mTime) : 1f;
		Step(mBackward ? 1f - percent : percent);
		if (this == null || !enabled) return;
		if (percent < 1f) return;

		if (mLoop == LoopType.loop) {
			mElapsed = 0f;
		} else if (mLoop == LoopType.pingPong) {
			mElapsed = 0f;
			mBackward = !mBackward;
		} else {
			if (mKind == Kind.Shake) Apply(mFrom);
			enabled = false;
			Callback("oncomplete", null);
			Destroy(this);
		}
	}

	void Begin()
	{
		mBegun = true;
		if (!mEndsFixed) {
			Vector3 current = Current();
			mFrom = current;
			if (mKind == Kind.Shake) {
				mTo = Given(Vector3.zero);
			} else if (mBy) {
				mTo = current + Given(Vector3.zero) * 360f;
			} else {
				mTo = Given(current);
			}
		}
		Callback("onstart", null);
	}

	void Step(float t)
	{
		if (mKind == Kind.Value) {
			object value;
			if (mValueType == typeof(Color)) value = Color.Lerp(mFromColor, mToColor, t);
			else if (mValueType == typeof(Vector3)) value = Vector3.Lerp(mFrom, mTo, t);
			else value = Mathf.Lerp(mFrom.x, mTo.x, t);
			Callback("onupdate", value);
			return;
		}
		if (mKind == Kind.Shake) {
			// The shake dies away: a random offset of up to amount times what is left of the time.
			float left = 1f - t;
			Apply(mFrom + new Vector3(
				UnityEngine.Random.Range(-mTo.x, mTo.x) * left,
				UnityEngine.Random.Range(-mTo.y, mTo.y) * left,
				UnityEngine.Random.Range(-mTo.z, mTo.z) * left));
		} else if (mKind == Kind.Rotate && !mBy) {
			Apply(new Vector3(LerpAngle(mFrom.x, mTo.x, t), LerpAngle(mFrom.y, mTo.y, t), LerpAngle(mFrom.z, mTo.z, t)));
		} else {
			Apply(Vector3.Lerp(mFrom, mTo, t));
		}
		Callback("onupdate", null);
	}

	static float LerpAngle(float a, float b, float t)
	{
		float d = (b - a) % 360f;
		if (d > 180f) d -= 360f;
		if (d < -180f) d += 360f;
		return a + d * t;
	}

	void SetValueEnds(object from, object to)
	{
		if (from is Color) {
			mValueType = typeof(Color);
			mFromColor = (Color)from;
			mToColor = (Color)to;
		} else if (from is Vector3) {
			mValueType = typeof(Vector3);
			mFrom = (Vector3)from;
			mTo = (Vector3)to;
		} else {
			mValueType = typeof(float);
			mFrom = new Vector3(Convert.ToSingle(from), 0f, 0f);
			mTo = new Vector3(Convert.ToSingle(to), 0f, 0f);
		}
	}

	// The target's value that this tween changes.
	Vector3 Current()
	{
		Transform t = transform;
		switch (mKind) {
		case Kind.Scale:
			return t.localScale;
		case Kind.Rotate:
			return mLocal ? t.localEulerAngles : t.rotation.eulerAngles;
		default:
			return mLocal ? t.localPosition : t.position;
		}
	}

	void Apply(Vector3 value)
	{
		Transform t = transform;
		switch (mKind) {
		case Kind.Scale:
			t.localScale = value;
			break;
		case Kind.Rotate:
			if (mLocal) t.localEulerAngles = value;
			else t.rotation = Quaternion.Euler(value);
			break;
		default:
			if (mLocal) t.localPosition = value;
			else t.position = value;
			break;
		}
	}

	// The whole value named by the call ("position", "scale", "rotation" or "amount"), or start with "x", "y", "z" put in.
	Vector3 Given(Vector3 start)
	{
		string whole = mKind == Kind.Move ? "position" : mKind == Kind.Scale ? "scale" : mKind == Kind.Rotate && !mBy ? "rotation" : "amount";
		if (mArgs.ContainsKey(whole)) return (Vector3)mArgs[whole];
		Vector3 v = start;
		if (mArgs.ContainsKey("x")) v.x = Convert.ToSingle(mArgs["x"]);
		if (mArgs.ContainsKey("y")) v.y = Convert.ToSingle(mArgs["y"]);
		if (mArgs.ContainsKey("z")) v.z = Convert.ToSingle(mArgs["z"]);
		return v;
	}

	// Sends the named message ("oncomplete" etc.) to its "...target" (default: this tween's object) with its "...params", or with the value for ValueTo's onupdate.
	void Callback(string key, object value)
	{
		string method = mArgs[key] as string;
		if (string.IsNullOrEmpty(method)) return;
		GameObject receiver = mArgs[key + "target"] as GameObject;
		if (receiver == null) receiver = gameObject;
		if (value == null) value = mArgs[key + "params"];
		receiver.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
	}
}
