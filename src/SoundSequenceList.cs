/*
 * Describes sound sequences and plays them. SoundSequenceList indexes sequences by name, and
 * SoundSequencer splits the elements of a started sequence into Loop elements and RandomOneShot
 * elements. Loop elements start at once through AudioManager. Each RandomOneShot element gets a
 * countdown slot in mOneShotNextPlayTimes, and Update lowers that slot by the frame time. When a
 * slot reaches zero, a random name, volume and pitch are played and a new interval is drawn.
 * Stopping a sequence finds its loops again by the first name of each Loop element.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// サウンドパターンシーケンス要素
/// </summary>
[System.Serializable]
public class SoundSequenceElement
{
	public SoundElementType type;
	// 複数のパターンから一つをランダムに選択できるように. Loopでは0番目のみ使う。
	public string[] soundNames;
	public float minInterval = 0;	// 再生間隔（秒）
	public float maxInterval = 0;	// 再生間隔（秒）
	public float minDbVolume = 0;
	public float maxDbVolume = 0;
	public float minPitch = 1f;
	public float maxPitch = 1f;

	public float GetInterval()
	{
		return UnityEngine.Random.Range(minInterval, maxInterval);
	}

	public float GetLinearVolume()
	{
		float db = UnityEngine.Random.Range(minDbVolume, maxDbVolume);
		// Turns decibels into a linear gain as 10^(dB/20); for example, -6 dB gives about 0.5 and
		// 0 dB gives 1.
		return Mathf.Pow(10f, (db / 20f));
	}

	public float GetMaxLinearVolume()
	{
		// Loops use this upper bound of the range rather than a random volume.
		return Mathf.Pow(10f, (maxDbVolume / 20f));
	}

	public float GetPitch()
	{
		float pitch = UnityEngine.Random.Range(minPitch, maxPitch);
		// A zero or negative draw gives 1; for example, the range [-1, 1] drawing -0.3 returns 1.
		if (0f >= pitch)
		{
			// 無効な値だったら、ここで ピッチ変更しない値を返しておく
			return 1f;
		}
		return pitch;
	}

	public string GetName()
	{
		// The int overload of Random.Range excludes its maximum, so the index runs from 0 to
		// Length-1.
		return soundNames[UnityEngine.Random.Range(0, soundNames.Length)];
	}
}

/// <summary>
/// サウンドパターンエントリ
/// </summary>
[System.Serializable]
public class SoundSequenceEntry
{
	// シーケンス名
	public string name;
	// シーケンス要素
	public SoundSequenceElement[] elements;

}

public class SoundSequenceList : MonoBehaviour
{
	public SoundSequenceEntry[] sequences;
	Dictionary<string, SoundSequenceEntry> soundsDictionary = new Dictionary<string, SoundSequenceEntry>();

	void Awake()
	{
		foreach (SoundSequenceEntry entry in sequences)
		{
			// Add throws on a duplicate or null sequence name, as the sound list does.
			soundsDictionary.Add(entry.name, entry);
		}
	}

	public SoundSequenceEntry GetEntryByName(string name)
	{
		if (name != null)
		{
			SoundSequenceEntry entry = null;
			if (soundsDictionary.TryGetValue(name, out entry))
			{
				return entry;
			}
		}
		return null;
	}

	public int GetEntryCount()
	{
		return sequences.Length;
	}
}

public class SoundSequencer : MonoBehaviour
{
	private SoundSequenceEntry mEntry;
	private List<SoundSequenceElement> mRandomOneShotElements = null;
	private float[] mOneShotNextPlayTimes = null;

	void Update()
	{
		if (null == mEntry)
		{
			return;
		}
		// Time.deltaTime is the last frame's scaled duration, so the countdowns follow game time.
		float elapsedTime = Time.deltaTime;

		// ランダムOneshotの時間を進める
		for (int i = 0; i < mOneShotNextPlayTimes.Length; i++)
		{
			mOneShotNextPlayTimes[i] -= elapsedTime;
			// 次の再生時間になった
			if (mOneShotNextPlayTimes[i] <= 0)
			{
				string name = mRandomOneShotElements[i].GetName();
				float volume = mRandomOneShotElements[i].GetLinearVolume();
				float pitch = mRandomOneShotElements[i].GetPitch();
				AudioManager.GetInstance().PlaySE(name, volume, pitch);				

				// A new interval replaces the countdown, and any overshoot below zero is
				// discarded. Each element therefore plays at most once per frame.
				SetNextPlayTime(i);
			}
		}
	}

	// シーケンス再生
	public void PlaySequence(SoundSequenceEntry entry)
	{
		_PlaySequence(entry);
	}

	// フェードインつきシーケンス再生
	public void FadeInSequence(SoundSequenceEntry entry, float duration = 1f)
	{
		_PlaySequence(entry, true, duration);
	}

	//　シーケンス再生
	void _PlaySequence(SoundSequenceEntry entry, bool isFadeIn = false, float duration = 0f)
	{
		if (isFadeIn)
		{
			// The old loops fade out over the same duration that the new loops fade in.
			FadeOutSequence(duration);
		}
		else
		{
			StopSequence();
		}

		mEntry = entry;
		// The list is rebuilt for every start, so RandomOneShot indexes line up with the countdown
		// slots made below.
		mRandomOneShotElements = new List<SoundSequenceElement>();
	
		// ループと１回切り可能な音に分けておく
		foreach(SoundSequenceElement element in mEntry.elements)
		{
			if (element.type == SoundElementType.Loop)
			{
				if (null != element.soundNames && element.soundNames.Length > 0)
				{
					string name = element.soundNames[0];
					float volume = element.GetMaxLinearVolume();
					if (isFadeIn)
					{
						AudioManager.GetInstance().PlayFadeInLoop(name, duration, volume);
					}
					else
					{
						AudioManager.GetInstance().PlayLoop(name, volume);
					}
				}
			}
			else if (element.type == SoundElementType.RandomOneShot)
			{
				mRandomOneShotElements.Add(element);
			}
		}

		// ランダムワンショット鳴らす時用の再生時間をワーク確保
		mOneShotNextPlayTimes = new float[mRandomOneShotElements.Count];
		
		// ランダムワンショットの次の再生時間をセット
		for (int i = 0; i < mRandomOneShotElements.Count; i++)
		{
			// The fade duration is added as an offset, so the first one-shot waits for the
			// fade-in. For example, a 3 s interval plus a 1 s duration plays after 4 s.
			SetNextPlayTime(i, duration);
		}
	}

	// シーケンス停止
	public void StopSequence()
	{
		if (null != mEntry)
		{
			foreach (SoundSequenceElement element in mEntry.elements)
			{
				if (element.type == SoundElementType.Loop)
				{
					if (null != element.soundNames && element.soundNames.Length > 0)
					{
						string name = element.soundNames[0];
						AudioManager.GetInstance().StopLoop(name);
					}
				}
			}
			// With mEntry cleared, Update returns early, so any leftover countdowns no longer run.
			mEntry = null;
			mRandomOneShotElements = null;
		}
	}

	// シーケンスフェードアウト停止
	public void FadeOutSequence(float duration)
	{
		if (null != mEntry)
		{
			foreach (SoundSequenceElement element in mEntry.elements)
			{
				if (element.type == SoundElementType.Loop)
				{
					if (null != element.soundNames && element.soundNames.Length > 0)
					{
						string name = element.soundNames[0];
						AudioManager.GetInstance().FadeOutLoop(name, duration);
					}
				}
			}
			mEntry = null;
			// The fading loops go on sounding, but this sequencer no longer tracks them.
			mRandomOneShotElements = null;
		}
	}

	// ランダムワンショット時の次の再生時間セット
	// index: mRandomOneShotElementsのインデックス
	// offset: セットするタイミングのズレ時間
	private void SetNextPlayTime(int index, float offset = 0f)
	{
		// The index is checked against both the element list and the countdown array before either
		// is read.
		if (mRandomOneShotElements.Count <= index || mOneShotNextPlayTimes.Length <= index)
		{
			return;
		}
		SoundSequenceElement element = mRandomOneShotElements[index];
		if (null != element)
		{
			mOneShotNextPlayTimes[index] = element.GetInterval() + offset;
		}
	}

}
