/*
 * Alpha-only factories with recursion on, so the target and every descendant carrying a widget,
 * QUABERENAlpha, SsSprite or renderer fade together.
 */
using UnityEngine;

/// <summary>
/// Tweens the alpha of a GameObject and of all its children.
/// </summary>
public static class QUABERENActionNGUITweenColorAlphaRecursive
{
	public static QUABERENActionNGUITweenColor Action(GameObject target, float duration, float from, float to, UITweener.Method method = UITweener.Method.Linear)
	{
		return QUABERENActionNGUITweenColor.Create(target, duration, true, true, true, new Color(1.0f, 1.0f, 1.0f, from), new Color(1.0f, 1.0f, 1.0f, to), method);
	}

	public static QUABERENActionNGUITweenColor ActionTo(GameObject target, float duration, float to, UITweener.Method method = UITweener.Method.Linear)
	{
		// Starts each object from its own current alpha.
		return QUABERENActionNGUITweenColor.Create(target, duration, true, true, false, Color.white, new Color(1.0f, 1.0f, 1.0f, to), method);
	}
}
