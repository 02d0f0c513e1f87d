/*
 * Lets SetAlphaRecursively be called as a GameObject method.
 */
using UnityEngine;

public static class GameObjectExtensions
{
	public static void SetAlphaRecursively(this GameObject target, float alpha)
	{
		GameUIUtility.SetAlphaRecursively(target, alpha);
	}
}
