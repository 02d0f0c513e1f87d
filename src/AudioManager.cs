/*
 * Plays BGM, jingles, sound effects, named loops and ambience through AudioSource components added
 * to one persistent GameObject. GetInstance creates that object on first use, and Awake adds the
 * BGM and jingle sources and the ambience sequencer before it reads the saved volumes. Every
 * volume change goes through ApplyVolumes, which recomputes the BGM source and each loop source
 * from the stored factors; jingles and one-shot effects take seVolume only when they start. Fades
 * and ducking run as coroutines that carry a snapshot of a counter, so any later call that bumps
 * the counter makes the older coroutine quit without touching the volume.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's sounds by name: one BGM (looping), jingles, one-shot sound effects, named
/// looping sound effects and the ambience sequences. The clips come from the SoundLists (BGM and
/// sound effects) and the SoundSequenceList (ambience) that the manager holds. The volume of the
/// BGM is master BGM volume x BGM volume from PlayerPrefs x ducking x fade; that of the sound
/// effects is master SE volume x SE volume from PlayerPrefs x the volume given.
/// </summary>
public class AudioManager : MonoBehaviour
{
	/// <summary>
	/// The state of one named loop: volume is the level the caller gave, fade is a 0 to 1 factor
	/// driven by the fade coroutines, and fadeCount is a token a coroutine checks to know it is
	/// still the latest one for this loop.
	/// </summary>
	private class LoopSound
	{
		public AudioSource source;
		public float volume;
		public float fade = 1.0f;
		public int fadeCount;
	}

	/// <summary>
	/// Set by Awake or by GetInstance; OnDestroy clears it only while it still points to the object
	/// being destroyed, so destroying a second manager does not drop the first.
	/// </summary>
	private static AudioManager instance;

	[SerializeField]
	private SoundList[] soundLists;

	[SerializeField]
	private SoundList bgmList;

	[SerializeField]
	private SoundSequenceList ambienceList;

	private AudioSource mBGMSource;
	private AudioSource mJingleSource;
	/// <summary>
	/// The pool of one-shot sources; PlaySEClip reuses one that has stopped and adds a source only
	/// when all are busy, so the pool grows to the largest number of overlapping effects and never
	/// shrinks.
	/// </summary>
	private List<AudioSource> mSESources = new List<AudioSource>();
	/// <summary>
	/// Keyed by sound name, so at most one loop plays per name; StopLoop removes the entry and
	/// destroys its source.
	/// </summary>
	private Dictionary<string, LoopSound> mLoopSounds = new Dictionary<string, LoopSound>();
	private SoundSequencer mAmbienceSequencer;

	private string mCurrentBGMName = string.Empty;
	private float mMasterBGMVolume = 1.0f;
	private float mMasterSEVolume = 1.0f;
	private float mBGMVolume = 1.0f;
	private float mSEVolume = 1.0f;
	private float mDuckingVolume = 1.0f;
	private float mBGMFadeVolume = 1.0f;
	/// <summary>
	/// Bumped by each BGM call; a running FadeOutBGMRoutine keeps going only while its copy still
	/// matches.
	/// </summary>
	private int mBGMFadeCount;
	/// <summary>
	/// Bumped by each DuckingBGM call, so only the newest ducking routine may restore the volume.
	/// </summary>
	private int mDuckingCount;

	public static AudioManager GetInstance()
	{
		if(instance == null)
		{
			// With no instance a new GameObject is made; AddComponent runs Awake at once, which
			// sets instance. A manager made this way has no lists set in the inspector, so its
			// clip lookups return null.
			instance = new GameObject("AudioManager").AddComponent<AudioManager>();
			DontDestroyOnLoad(instance.gameObject);
		}
		return instance;
	}

	void Awake()
	{
		// A second AudioManager still sets up its own sources, but it does not replace the first
		// as instance.
		if(instance == null)
		{
			instance = this;
		}
		mBGMSource = gameObject.AddComponent<AudioSource>();
		mBGMSource.loop = true;
		mJingleSource = gameObject.AddComponent<AudioSource>();
		mAmbienceSequencer = gameObject.AddComponent<SoundSequencer>();
		SetVolumeFromPlayerPrefs();
	}

	void OnDestroy()
	{
		if(instance == this)
		{
			instance = null;
		}
	}

	#region lists

	/// <summary>
	/// Keyed by each list's object name; two lists with the same name leave only the later one.
	/// </summary>
	public Dictionary<string, SoundList> GetSoundLists()
	{
		Dictionary<string, SoundList> lists = new Dictionary<string, SoundList>();
		if(soundLists != null)
		{
			foreach(SoundList list in soundLists)
			{
				lists[list.name] = list;
			}
		}
		return lists;
	}

	public SoundList GetBGMList()
	{
		return bgmList;
	}

	public SoundSequenceList GetAmbienceList()
	{
		return ambienceList;
	}

	/// <summary>
	/// Searches the lists in array order and returns the first entry found, so an earlier list wins
	/// a name clash; null when no list has the name.
	/// </summary>
	private AudioClip FindSoundClip(string name)
	{
		if(soundLists != null)
		{
			foreach(SoundList list in soundLists)
			{
				SoundListEntry entry = list.GetEntryByName(name);
				if(entry != null)
				{
					return entry.clip;
				}
			}
		}
		return null;
	}

	private AudioClip FindBGMClip(string name)
	{
		if(bgmList != null)
		{
			SoundListEntry entry = bgmList.GetEntryByName(name);
			if(entry != null)
			{
				return entry.clip;
			}
		}
		return null;
	}

	#endregion

	#region volume

	public void SetVolumeFromPlayerPrefs()
	{
		// Both values default to 1 when the keys were never saved.
		mBGMVolume = PlayerPrefs.GetFloat("BGMVolume", 1.0f);
		mSEVolume = PlayerPrefs.GetFloat("SEVolume", 1.0f);
		ApplyVolumes();
	}

	public void SetMasterBGMVolume(float volume)
	{
		mMasterBGMVolume = volume;
		ApplyVolumes();
	}

	public void SetMasterSEVolume(float volume)
	{
		mMasterSEVolume = volume;
		ApplyVolumes();
	}

	private float bgmVolume
	{
		get
		{
			// Example: master 0.8, saved 0.5, ducking 1 and fade 0.5 give 0.8 x 0.5 x 1 x 0.5 =
			// 0.2.
			return mMasterBGMVolume * mBGMVolume * mDuckingVolume * mBGMFadeVolume;
		}
	}

	private float seVolume
	{
		get
		{
			return mMasterSEVolume * mSEVolume;
		}
	}

	private void ApplyVolumes()
	{
		mBGMSource.volume = bgmVolume;
		// Jingle and one-shot sources are not touched here; they keep the volume they were given
		// when they started.
		foreach(LoopSound loop in mLoopSounds.Values)
		{
			loop.source.volume = loop.volume * loop.fade * seVolume;
		}
	}

	#endregion

	#region BGM

	public void PlayBGM(string name)
	{
		// Bumping the count first cancels any running fade-out, and the fade factor goes back to
		// full.
		mBGMFadeCount++;
		mBGMFadeVolume = 1.0f;
		// Asking for the BGM that is already playing only restores the volume and does not restart
		// the clip.
		if(name == mCurrentBGMName && mBGMSource.isPlaying)
		{
			ApplyVolumes();
			return;
		}
		mCurrentBGMName = name;
		mBGMSource.Stop();
		// An unknown name leaves the clip null.
		mBGMSource.clip = FindBGMClip(name);
		ApplyVolumes();
		mBGMSource.Play();
	}

	public void StopBGM()
	{
		mBGMFadeCount++;
		mBGMSource.Stop();
		mCurrentBGMName = string.Empty;
	}

	public void FadeOutBGM(float duration = 1.0f)
	{
		mBGMFadeCount++;
		// The routine gets the count just bumped as its token.
		StartCoroutine(FadeOutBGMRoutine(duration, mBGMFadeCount));
	}

	private IEnumerator FadeOutBGMRoutine(float duration, int fadeCount)
	{
		// The fade starts from the current factor. Example: from 1.0 over 2 seconds, after 0.5
		// seconds the factor is 1 x (1 - 0.25) = 0.75.
		float startVolume = mBGMFadeVolume;
		float elapsed = 0.0f;
		while(elapsed < duration)
		{
			// Waits one frame before each step, so a cancel made in between is seen before any
			// volume is written.
			yield return null;
			if(fadeCount != mBGMFadeCount)
			{
				yield break;
			}
			elapsed += Time.deltaTime;
			mBGMFadeVolume = startVolume * Mathf.Clamp01(1.0f - elapsed / duration);
			ApplyVolumes();
		}
		// After a full fade the BGM stops and the factor goes back to 1, so the next PlayBGM
		// starts at full level.
		if(fadeCount == mBGMFadeCount)
		{
			StopBGM();
			mBGMFadeVolume = 1.0f;
			ApplyVolumes();
		}
	}

	public string GetCurrentPlayBGMName()
	{
		return mCurrentBGMName;
	}

	/// <summary>
	/// After delay, the BGM is lowered to volume; with a length, it comes back after that many
	/// seconds.
	/// </summary>
	public void DuckingBGM(float volume, float length = 0.0f, float delay = 0.0f)
	{
		mDuckingCount++;
		// Each call starts its routine with the newest token, so the latest ducking request owns
		// the restore.
		StartCoroutine(DuckingBGMRoutine(volume, length, delay, mDuckingCount));
	}

	private IEnumerator DuckingBGMRoutine(float volume, float length, float delay, int duckingCount)
	{
		if(delay > 0.0f)
		{
			yield return new WaitForSeconds(delay);
			// A newer ducking request made during the delay wins, and this one does nothing.
			if(duckingCount != mDuckingCount)
			{
				yield break;
			}
		}
		mDuckingVolume = volume;
		ApplyVolumes();
		// With no length the lowered volume stays until another DuckingBGM call changes it.
		if(length > 0.0f)
		{
			yield return new WaitForSeconds(length);
			// The restore is skipped when a newer request came in, leaving that request's level in
			// place.
			if(duckingCount == mDuckingCount)
			{
				mDuckingVolume = 1.0f;
				ApplyVolumes();
			}
		}
	}

	/// <summary>
	/// With ducksBGM, the BGM is silenced while the jingle plays.
	/// </summary>
	public void PlayJingle(string name, bool ducksBGM = true, float delay = 0.0f)
	{
		AudioClip clip = FindSoundClip(name);
		// The BGM is muted for the clip's length after the same delay as the jingle, so the two
		// line up; an unknown clip gives no ducking.
		if(ducksBGM && clip != null)
		{
			DuckingBGM(0.0f, clip.length, delay);
		}
		StartCoroutine(PlayJingleRoutine(clip, delay));
	}

	private IEnumerator PlayJingleRoutine(AudioClip clip, float delay)
	{
		if(delay > 0.0f)
		{
			yield return new WaitForSeconds(delay);
		}
		// With one jingle source, a new jingle cuts off the one playing.
		mJingleSource.Stop();
		mJingleSource.clip = clip;
		mJingleSource.volume = seVolume;
		mJingleSource.Play();
	}

	#endregion

	#region sound effects

	public void PlaySE(string name, Vector3 position)
	{
		PlaySE(name);
	}

	public void PlaySE(string name, float volume = 1.0f, float pitch = 1.0f, float startTime = 0.0f, float delay = 0.0f)
	{
		AudioClip clip = FindSoundClip(name);
		if(delay > 0.0f)
		{
			StartCoroutine(PlaySERoutine(clip, volume, pitch, startTime, delay));
		}
		else
		{
			PlaySEClip(clip, volume, pitch, startTime);
		}
	}

	private IEnumerator PlaySERoutine(AudioClip clip, float volume, float pitch, float startTime, float delay)
	{
		yield return new WaitForSeconds(delay);
		PlaySEClip(clip, volume, pitch, startTime);
	}

	private void PlaySEClip(AudioClip clip, float volume, float pitch, float startTime)
	{
		AudioSource source = null;
		// The first idle source in pool order is reused.
		foreach(AudioSource seSource in mSESources)
		{
			if(!seSource.isPlaying)
			{
				source = seSource;
				break;
			}
		}
		if(source == null)
		{
			source = gameObject.AddComponent<AudioSource>();
			mSESources.Add(source);
		}
		source.clip = clip;
		source.volume = volume * seVolume;
		source.pitch = pitch;
		source.Play();
		// Seeks to startTime seconds into the clip; 0 plays it from the start.
		source.time = startTime;
	}

	#endregion

	#region looping sound effects

	public void PlayLoop(string name, float volume = 1.0f)
	{
		LoopSound loop;
		// A loop already playing under this name is not restarted; only its level and token
		// change.
		if(!mLoopSounds.TryGetValue(name, out loop))
		{
			loop = new LoopSound();
			loop.source = gameObject.AddComponent<AudioSource>();
			loop.source.loop = true;
			loop.source.clip = FindSoundClip(name);
			mLoopSounds[name] = loop;
			loop.source.Play();
		}
		// Bumping the token cancels any fade or timed stop running for this loop, and the fade
		// goes back to full.
		loop.fadeCount++;
		loop.volume = volume;
		loop.fade = 1.0f;
		ApplyVolumes();
	}

	public void PlayFadeInLoop(string name, float duration, float volume)
	{
		PlayLoop(name, volume);
		// PlayLoop has just ensured the entry, so the indexer finds it.
		LoopSound loop = mLoopSounds[name];
		// The fade starts at 0 and the routine raises it to 1. Example: volume 0.6 with a 1 second
		// fade plays at 0.3 x seVolume after 0.5 seconds.
		loop.fade = 0.0f;
		ApplyVolumes();
		StartCoroutine(FadeLoopRoutine(name, loop, duration, 1.0f, loop.fadeCount));
	}

	public void PlayLoopWithLength(string name, float duration, float volume)
	{
		PlayLoop(name, volume);
		LoopSound loop = mLoopSounds[name];
		// The loop stops after duration seconds, unless a later call for this name bumps the token
		// first.
		StartCoroutine(StopLoopRoutine(name, loop, duration, loop.fadeCount));
	}

	public void StopLoop(string name)
	{
		LoopSound loop;
		if(mLoopSounds.TryGetValue(name, out loop))
		{
			// Removing the entry first means a later PlayLoop with this name makes a fresh source,
			// and the token bump ends the coroutines that still hold the old LoopSound.
			mLoopSounds.Remove(name);
			loop.fadeCount++;
			loop.source.Stop();
			Destroy(loop.source);
		}
	}

	public void StopAllLoop()
	{
		// The keys are copied because StopLoop removes entries while this loop runs.
		foreach(string name in new List<string>(mLoopSounds.Keys))
		{
			StopLoop(name);
		}
	}

	public void FadeOutLoop(string name, float duration)
	{
		LoopSound loop;
		if(mLoopSounds.TryGetValue(name, out loop))
		{
			loop.fadeCount++;
			StartCoroutine(FadeLoopRoutine(name, loop, duration, 0.0f, loop.fadeCount));
		}
	}

	private IEnumerator FadeLoopRoutine(string name, LoopSound loop, float duration, float toFade, int fadeCount)
	{
		// The Lerp starts from the current fade, so a fade-out begun during a fade-in goes down
		// from where it was.
		float fromFade = loop.fade;
		float elapsed = 0.0f;
		while(elapsed < duration)
		{
			yield return null;
			if(fadeCount != loop.fadeCount)
			{
				yield break;
			}
			elapsed += Time.deltaTime;
			loop.fade = Mathf.Lerp(fromFade, toFade, elapsed / duration);
			ApplyVolumes();
		}
		if(fadeCount != loop.fadeCount)
		{
			yield break;
		}
		// With a duration of 0 or less the loop body never runs, and the end value is set here at
		// once.
		loop.fade = toFade;
		ApplyVolumes();
		// Only a fade to zero removes the loop; a fade-in leaves it playing.
		if(toFade <= 0.0f)
		{
			StopLoop(name);
		}
	}

	private IEnumerator StopLoopRoutine(string name, LoopSound loop, float duration, int fadeCount)
	{
		yield return new WaitForSeconds(duration);
		// The stop applies only if no call has bumped the token since the timer started.
		if(fadeCount == loop.fadeCount)
		{
			StopLoop(name);
		}
	}

	#endregion

	#region ambience

	public void PlayAmbience(string name)
	{
		// An unknown name, or no ambience list, leaves the current ambience as it is.
		SoundSequenceEntry entry = ambienceList != null ? ambienceList.GetEntryByName(name) : null;
		if(entry != null)
		{
			mAmbienceSequencer.PlaySequence(entry);
		}
	}

	public void StopAmbience()
	{
		mAmbienceSequencer.StopSequence();
	}

	#endregion
}
