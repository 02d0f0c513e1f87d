/*
 * DestroySelf removes the whole game object that this component is on.
 */
using UnityEngine;

/**
 * オープニング絵本管理クラス
 */
public class OpeningBookController : MonoBehaviour
{
	public void DestroySelf ()
	{
		Destroy (gameObject);
	}
}
