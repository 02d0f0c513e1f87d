using UnityEngine;

/// <summary>
/// Put on an effect: plays the effect's sound through the AudioManager when asked to.
/// </summary>
public class EffectAudioPlayer : MonoBehaviour
{
	[SerializeField]
	private string soundName;

	[SerializeField]
	private float volume = 1.0f;

	[SerializeField]
	private float pitch = 1.0f;

	[SerializeField]
	private float delay = 0.0f;

	public void PlaySE()
	{
		AudioManager.GetInstance().PlaySE(soundName, volume, pitch, 0.0f, delay);
	}
}
