// Stand-in for Unity's AudioSource: keeps its settings and plays its clip in game time; no sound is made.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		private bool mPlaying;
		private float mStartTime;
		private float mStartPosition;
		private float mPausedPosition;
		private float mOneShotEndTime;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }

		private float ClipLength
		{
			get { return (clip != null) ? clip.length : 0f; }
		}

		// Seconds of the clip played since Play, at the current pitch.
		private float Position
		{
			get
			{
				float position = mStartPosition + (Time.time - mStartTime) * Mathf.Abs(pitch);
				if (loop && ClipLength > 0f)
				{
					position %= ClipLength;
				}
				return position;
			}
		}

		public bool isPlaying
		{
			get
			{
				if (Time.time < mOneShotEndTime)
				{
					return true;
				}
				return mPlaying && clip != null && (loop || Position < ClipLength);
			}
		}

		// The playback position in seconds.
		public float time
		{
			get
			{
				if (mPlaying)
				{
					return Mathf.Min(Position, ClipLength);
				}
				return mPausedPosition;
			}
			set
			{
				mPausedPosition = value;
				mStartPosition = value;
				mStartTime = Time.time;
			}
		}

		public void Play()
		{
			mStartPosition = mPausedPosition;
			mStartTime = Time.time;
			mPlaying = true;
		}

		public void Pause()
		{
			if (mPlaying)
			{
				mPausedPosition = time;
				mPlaying = false;
			}
		}

		public void Stop()
		{
			mPlaying = false;
			mPausedPosition = 0f;
			mOneShotEndTime = 0f;
		}

		public void PlayOneShot(AudioClip clip)
		{
			PlayOneShot(clip, 1f);
		}

		/// <summary>
		/// volumeScale is ignored, since no sound is made, whereas Unity scales the one-shot's
		/// loudness by it; here the clip only keeps isPlaying true for its length divided by the
		/// absolute pitch.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip != null)
			{
				mOneShotEndTime = Mathf.Max(mOneShotEndTime, Time.time + clip.length / Mathf.Abs(pitch));
			}
		}
	}
}
