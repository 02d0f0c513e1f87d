// Stand-in for SpriteStudio's SsSprite: plays its animation's frames StartFrame..EndFrame in Update (Time.deltaTime x FPS x Speed), PlayCount times (0: forever), then calls AnimationFinished and, with DestroyAtEnd, destroys its object. Without an animation each play ends at once.
using UnityEngine;

public class SsSprite : MonoBehaviour
{
	public delegate void AnimationCallback(SsSprite sprite);

	public AnimationCallback AnimationFinished;
	public bool PlayAtStart = true;
	public bool DestroyAtEnd = false;
	/// <summary>
	/// hFlip and vFlip are stored but never read here, so nothing is mirrored, unlike
	/// SpriteStudio's SsSprite, which flips the drawn sprite horizontally or vertically.
	/// </summary>
	public bool hFlip = false;
	public bool vFlip = false;

	SsAnimation mAnimation;
	SsPart[] mParts = new SsPart[0];
	float mStartFrame;
	float mEndFrame;
	float mAnimFrame;
	float mSpeed = 1f;
	int mPlayCount = 1;
	int mPlayed;
	bool mPlaying;
	bool mFinished;
	SsAnimePlayDirection mDirection = SsAnimePlayDirection.Forward;

	public SsAnimation Animation
	{
		get { return mAnimation; }
		set
		{
			mAnimation = value;
			mStartFrame = 0f;
			mEndFrame = value != null ? value.EndFrame : 0f;
			MakeParts();
			ResetAnimationStatus();
		}
	}

	public float StartFrame
	{
		get { return mStartFrame; }
		set { mStartFrame = value; }
	}

	public float EndFrame
	{
		get { return mEndFrame; }
		set { mEndFrame = value; }
	}

	public float AnimFrame
	{
		get { return mAnimFrame; }
		set { mAnimFrame = value; }
	}

	public float Speed
	{
		get { return mSpeed; }
		set { mSpeed = value; }
	}

	public int PlayCount
	{
		get { return mPlayCount; }
		set { mPlayCount = value; }
	}

	public SsAnimePlayDirection PlayDirection
	{
		get { return mDirection; }
		set { mDirection = value; }
	}

	protected void Start()
	{
		if (PlayAtStart) Play();
	}

	protected void Update()
	{
		if (!mPlaying) return;
		float step = mAnimation != null ? Time.deltaTime * mAnimation.FPS * mSpeed : 0f;
		bool forward = mDirection == SsAnimePlayDirection.Forward;
		mAnimFrame += forward ? step : -step;
		bool ended = mAnimation == null || (forward ? mAnimFrame >= mEndFrame : mAnimFrame <= mStartFrame);
		if (!ended) return;

		mPlayed++;
		if (mPlayCount > 0 && mPlayed >= mPlayCount) {
			mAnimFrame = forward ? mEndFrame : mStartFrame;
			mPlaying = false;
			mFinished = true;
			if (AnimationFinished != null) AnimationFinished(this);
			if (DestroyAtEnd) Destroy(gameObject);
		} else {
			mAnimFrame = forward ? mStartFrame : mEndFrame;
		}
	}

	public void Play()
	{
		mPlaying = true;
		mFinished = false;
		mPlayed = 0;
	}

	public void Pause()
	{
		mPlaying = false;
	}

	public bool IsPlaying()
	{
		return mPlaying;
	}

	public bool IsAnimationFinished()
	{
		return mFinished;
	}

	// Back to the first frame of the play direction, with no plays counted.
	public void ResetAnimationStatus()
	{
		mPlayed = 0;
		mFinished = false;
		mAnimFrame = mDirection == SsAnimePlayDirection.Forward ? mStartFrame : mEndFrame;
	}

	void MakeParts()
	{
		mParts = new SsPart[mAnimation != null ? mAnimation.PartList.Length : 0];
		for (int i = 0; i < mParts.Length; i++) {
			mParts[i] = new SsPart(this, mAnimation.PartList[i]);
		}
	}

	// A copy made by Instantiate gets parts of its own.
	public SsPart[] GetParts()
	{
		if (mParts.Length > 0 && mParts[0].Sprite != this) MakeParts();
		return mParts;
	}

	public SsPart GetPart(string name)
	{
		foreach (SsPart part in GetParts()) {
			if (part._res.Name == name) return part;
		}
		return null;
	}
}
