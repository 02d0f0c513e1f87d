/*
 * PlayAction only arms the effect and returns without advancing the chain. Update then toggles the
 * enemy texture every 0.1 seconds until a second has passed. At that point it forces the texture
 * visible again and calls PlayNextCommand, so the chain waits on frame updates.
 */
using UnityEngine;

/// <summary>
/// Turns off enemy's image for an allotted time
/// </summary>
public class GBEnemyBlink : GambitCommand 
{
	const float kBlinkSpeed = 0.1f;
	const float kBlinkDuration = 1.0f;

	bool blinkOn;
	float currentBlinkTime;
	float currentBlinkDuration;

	public override void PlayAction()
	{
		blinkOn = true;
		currentBlinkTime = 0;
		currentBlinkDuration = 0;
	}

	void Update()
	{
		if (blinkOn)
		{
			currentBlinkDuration += Time.deltaTime;

			if (currentBlinkDuration > kBlinkDuration)
			{
				// Restoring visibility here keeps the enemy from being left hidden when the last
				// toggle ended on an off state.
				GetComponent<Enemy>().texture.enabled = true;
				blinkOn = false;
				PlayNextCommand();
			}
			else
			{		
				currentBlinkTime += Time.deltaTime;
				if (currentBlinkTime > kBlinkSpeed)
				{
					GetComponent<Enemy>().texture.enabled = !GetComponent<Enemy>().texture.enabled;
					currentBlinkTime = 0;
				}
			}
		}
	}

	public override void Log()
	{
	}
}
