using UnityEngine;

/// <summary>
/// Tweens the colour of a GameObject and of all its children.
/// </summary>
public static class QUABERENActionNGUITweenColorRecursive
{
	public static QUABERENActionNGUITweenColor ActionTo(GameObject target, float duration, Color to, UITweener.Method method = UITweener.Method.Linear)
	{
		return QUABERENActionNGUITweenColor.Create(target, duration, true, false, false, Color.white, to, method);
	}
}
