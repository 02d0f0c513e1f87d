/*
 * A base popup that activates itself on Show. When DidFinish runs, it calls the stored delegate
 * and then deactivates. Type values index MonsterSlotPopupContainer's prefab array.
 */
using UnityEngine;
using System;

public class MonsterSlotPopup : MonoBehaviour
{
	public enum Type
	{
		Default,
		Ability,
	}

	// 完了時に呼ばれる動作
	Action didFinishDelegate;
	
	void Start()
	{
	}
	
	void Update()
	{
	}
	
	public void Show(Action didFinishDelegate = null)
	{
		this.didFinishDelegate = didFinishDelegate;
		gameObject.SetActive(true);
	}
	
	private void DidFinish()
	{
		if (didFinishDelegate != null)
		{
			didFinishDelegate();
		}
		
		gameObject.SetActive(false);
	}
}
