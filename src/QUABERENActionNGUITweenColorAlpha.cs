/*
 * Factories for an alpha-only colour tween of one object, leaving its children alone; each object
 * keeps its own RGB.
 */
using UnityEngine;

/// <summary>
/// Tweens the alpha of one GameObject.
/// </summary>
public static class QUABERENActionNGUITweenColorAlpha
{
	public static QUABERENActionNGUITweenColor Action(GameObject target, float duration, float from, float to, UITweener.Method method = UITweener.Method.Linear)
	{
		return QUABERENActionNGUITweenColor.Create(target, duration, false, true, true, new Color(1.0f, 1.0f, 1.0f, from), new Color(1.0f, 1.0f, 1.0f, to), method);
	}

	public static QUABERENActionNGUITweenColor ActionTo(GameObject target, float duration, float to, UITweener.Method method = UITweener.Method.Linear)
	{
		// With no start alpha, the tween runs from the object's current alpha.
		return QUABERENActionNGUITweenColor.Create(target, duration, false, true, false, Color.white, new Color(1.0f, 1.0f, 1.0f, to), method);
	}
}
