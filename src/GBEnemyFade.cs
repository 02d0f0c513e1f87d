/*
 * Fades the enemy's loaded texture to zero alpha over one second with a TweenAlpha. The tween's
 * finish callback calls PlayNextCommand, so the chain resumes only when the fade ends. Without an
 * Enemy component, it continues at once.
 */
using UnityEngine;

public class GBEnemyFade : GambitCommand 
{
	const float kAlphaDuration = 1f;

	public override void PlayAction()
	{
		if (GetComponent<Enemy>() != null)
		{
			TweenAlpha alphaTween = GetComponent<Enemy>().loadedMonsterTexture.gameObject.AddComponent<TweenAlpha>();
			alphaTween.to = 0;
			alphaTween.duration = kAlphaDuration;
			alphaTween.eventReceiver = gameObject;
			alphaTween.callWhenFinished = "PlayNextCommand";
		}
		else
		{
			PlayNextCommand();
		}
	}

	public override void Log()
	{
		
	}
}
