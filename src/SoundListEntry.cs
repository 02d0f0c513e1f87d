using UnityEngine;

/// <summary>
/// A sound of a SoundList: its name and clip.
/// </summary>
[System.Serializable]
public class SoundListEntry {
	public string name;
	public AudioClip clip;
}
