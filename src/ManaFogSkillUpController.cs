/*
 * Floats an effect upward from an offset start point while a delayed sequence fades its alpha
 * toward zero and then destroys it. Init places the object and starts both actions at once. Stop
 * halts whichever actions exist, and Awake clears both handles so Stop before Init does nothing.
 */
using UnityEngine;
using System;

public class ManaFogSkillUpController : MonoBehaviour {
	
	public Vector3 distance;
	public Vector3 offset;
	public float duration		= 2.0f;
	/// <summary>
	/// With the defaults, the fade ends at 1.5 + 0.3 = 1.8 s and destruction follows 0.02 s later,
	/// before the 2.0 s move finishes.
	/// </summary>
	public float fadeDelay		= 1.5f;
	public float fadeTime		= 0.3f;

	private float	curvePow = 0;
	
	private ABGAction m_MoveAniamtion;
	private ABGAction m_FadeAniamtion;
	// Use this for initialization
	void Awake () {
		m_MoveAniamtion = null;
		m_FadeAniamtion = null;
	}
	
	public void Init(Vector3 position)
	{
		transform.localPosition = new Vector3(position.x + offset.x, position.y + offset.y,position.z + offset.z);
		// Only y moves: x and z of distance are ignored. For example, position.y 10, offset.y 2
		// and distance.y 50 give a start of 12 and a target of 62.
		Vector3 powerScale = new Vector3(position.x + offset.x,position.y + distance.y + offset.y,position.z + offset.z);
		
		// アクションの定義
		m_MoveAniamtion = ABGActionSet.Action(new ABGAction[]
		{
			ABGActioniTween.Action(gameObject, "MoveTo", new object[]{"time", duration,"position", powerScale, "islocal", true,"easetype",iTween.EaseType.easeOutQuint})
		}).Play();
		
		
		m_FadeAniamtion 
		= ABGActionSequential.Action(new ABGAction[]
		{
		  ABGActionDelay.Action(fadeDelay),
		  ABGActionNGUITweenColorAlphaRecursive.ActionTo(gameObject, fadeTime, 0.001f)
		}).Play(()=>
		{
			//エフェクトの停止
			Destroy(gameObject,0.02f);
		});
		
	}
	
	// エフェクトの停止
	public void Stop()
	{
		if (m_MoveAniamtion != null)
		{
			m_MoveAniamtion.Stop();
		}
		
		if(m_FadeAniamtion != null)
		{
			m_FadeAniamtion.Stop();
		}
	}
}
