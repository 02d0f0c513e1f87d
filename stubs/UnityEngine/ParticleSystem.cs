// Stand-in for Unity's ParticleSystem: plays for its duration in game time, with no particles simulated or drawn.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		private bool mPlaying;
		private float mStartTime;

		// Unity's default duration of a new particle system, in seconds.
		public float duration
		{
			get { return 5f; }
		}

		public bool enableEmission { get; set; } = true;
		public float emissionRate { get; set; } = 10f;

		public bool isPlaying
		{
			get { return mPlaying && (Time.time - mStartTime < duration); }
		}

		public void Play()
		{
			Play(true);
		}

		public void Play(bool withChildren)
		{
			foreach (ParticleSystem system in Systems(withChildren))
			{
				system.mPlaying = true;
				system.mStartTime = Time.time;
			}
		}

		public void Stop()
		{
			foreach (ParticleSystem system in Systems(true))
			{
				system.mPlaying = false;
			}
		}

		public void Clear()
		{
		}

		public bool IsAlive(bool withChildren)
		{
			foreach (ParticleSystem system in Systems(withChildren))
			{
				if (system.isPlaying)
				{
					return true;
				}
			}
			return false;
		}

		private ParticleSystem[] Systems(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>() : new ParticleSystem[] { this };
		}
	}
}
