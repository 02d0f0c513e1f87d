/*
 * Sets the sprite's play count on Awake. When loopFrame is above 0, each finish restarts the
 * animation from that frame, so the earlier frames play only once.
 */
using UnityEngine;

public class SpriteAnimationLoop : MonoBehaviour
{
	[SerializeField] private int loopFrame;
	[SerializeField] private int playCount = 1;
	
	void Awake()
	{
		SsSprite sprite = GetComponent<SsSprite>();
		if (sprite != null)
		{
			sprite.PlayCount = this.playCount;
			if (loopFrame > 0)
			{
				sprite.AnimationFinished = (SsSprite sender) => {
					sender.AnimFrame = loopFrame;
					sender.Play();
				};
			}
		}
	}

	void Start ()
	{
	
	}
	
	void Update ()
	{
	
	}
}
