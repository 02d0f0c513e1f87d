/*
 * Holds the sound entries assigned in the inspector, and after Awake has indexed them by name it
 * resolves names to entries. A lookup made before Awake runs finds nothing.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// サウンド定義をインスペクタで保持するリスト。
/// </summary>
public class SoundList : MonoBehaviour
{
    public SoundListEntry[] sounds;
    Dictionary<string, SoundListEntry> soundsDictionary = new Dictionary<string, SoundListEntry>();

    public void Dump()
    {
        foreach (SoundListEntry entry in sounds)
        {
            Debug.Log(entry.name);
        }
    }

    void Awake()
    {
        foreach (SoundListEntry entry in sounds)
        {
            // Dictionary.Add throws on a duplicate or null key, so every entry name must be unique
            // and non-null.
            soundsDictionary.Add(entry.name, entry);
        }
    }

    public SoundListEntry GetEntryByName(string name)
    {
        // A null name is checked first because TryGetValue throws on a null key.
        if (name != null)
        {
            SoundListEntry entry = null;
            if (soundsDictionary.TryGetValue(name, out entry))
            {
                return entry;
            }
        }
        // A null or unknown name gives null rather than an exception.
        return null;
    }

    public int GetEntryCount()
    {
        return sounds.Length;
    }
}
