// Stand-in for NGUI 2.x's UIFilledSprite: a sprite that keeps how much of it is filled (0..1).
using UnityEngine;

public class UIFilledSprite : UISprite
{
	float mFillAmount = 1f;

	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Clamp01(value); }
	}
}
