/*
 * Flashes the enemy's texture. It first stops this object's running iTweens and scales the object
 * up to expandScale. It then switches the tint between two colours twice, waits, and scales back
 * to 1. The chain continues from the final tween's completion callback, or at once when no
 * UITextureWithURL child exists.
 */
using System.Collections;
using UnityEngine;

public class GBPlayEnemyFlash : GambitCommand
{
	private UITextureWithURL tex;
	public Vector2 expandScale = new Vector2(1.3f, 1.3f);
	public float scalingDuration = 0.3f;

	private float flushDurationByOnce = 0.01f;
	private float flushEndDuration = 0.5f;
	
	public GBPlayEnemyFlash()
	{}
	
	public override void PlayAction ()
	{
		// Removing existing iTween components keeps an earlier tween from fighting the scale-up.
		iTween[] tweens = GetComponents<iTween>();
		foreach (iTween tween in tweens)
		{
			Destroy(tween);
		}
		tex = GetComponentInChildren<UITextureWithURL>();
		if (tex != null)
		{
			// Starts from scale 1 so the later ScaleTo 1.0 returns exactly to the starting size.
			transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			QUABERENActioniTween.Action(gameObject, "ScaleTo", "islocal", true, "x", expandScale.x, "y", expandScale.y, "time", scalingDuration).Play(() => {
				StartSequence();
			});
		}
		else
		{
			PlayNextCommand();
		}
	}

	void StartSequence()
	{
		// The coroutine is started by its string name, so renaming SkillFlushSequence makes this
		// start nothing.
		StartCoroutine("SkillFlushSequence");
	}

	IEnumerator SkillFlushSequence ()
	{
		// white
		if (tex != null && tex.material != null)
		{
			tex.material.SetColor("_TintColor", new Color(255, 255, 255, 0));
		}
		// Each step waits 0.01 seconds, so the four tint changes pass almost at once, followed by
		// a 0.5-second hold before scaling down.
		yield return new WaitForSeconds(flushDurationByOnce);
		
		// transparent
		if (tex != null && tex.material != null)
		{
			tex.material.SetColor("_TintColor", new Color(0, 0, 0, 0));
		}
		yield return new WaitForSeconds(flushDurationByOnce);
		
		// white
		if (tex != null && tex.material != null)
		{
			tex.material.SetColor("_TintColor", new Color(255, 255, 255, 0));
		}
		yield return new WaitForSeconds(flushDurationByOnce);	
		
		// transparent
		if (tex != null && tex.material != null)
		{
			tex.material.SetColor("_TintColor", new Color(0, 0, 0, 0));
		}

		yield return new WaitForSeconds(flushEndDuration);
		ScaleDownEnemy();
	}

	private void ScaleDownEnemy()
	{
		Hashtable htr = new Hashtable();
		htr.Add("x", 1.0f);
		htr.Add("y", 1.0f);
		htr.Add("time", scalingDuration);
		// iTween calls FinishFlashGambit by name on this GameObject, and that call is what
		// advances the chain.
		htr.Add("oncomplete", "FinishFlashGambit");
		htr.Add("oncompletetarget", gameObject);
		iTween.ScaleTo (gameObject, htr);
	}

	private void FinishFlashGambit()
	{
		PlayNextCommand();
	}
}
