/*
 * Keeps one static lookup of replacement values keyed by name. UpdateDictionary rebuilds it from
 * the current profile and labyrinth state, and GetDictionary hands it out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TextReplacements : UnityEngine.Object
{
    static Dictionary<string, object> dictionary = new Dictionary<string, object>();


    public static Dictionary<string, object> GetDictionary()
    {
        // Returns the live shared instance, so callers see every later rebuild.
        return dictionary;
    }

    public static void UpdateDictionary()
    {
        Profile profile = ProfileManager.GetInstance().currentProfile;
        // Clearing first lets the Add calls below run without duplicate-key errors on repeated
        // rebuilds.
        dictionary.Clear();

        dictionary.Add("Player", SysFont.EscapeMarkDown(profile.name));
        if (Application.loadedLevelName.Equals("InGameLabyrinth") && Labyrinth.GetInstance() != null && Labyrinth.GetInstance().mActorQueue != null && Labyrinth.GetInstance().mActorQueue.Count > 0)
        {
            // Outside the labyrinth scene, or with an empty actor queue, the key maps to an empty
            // string; if the first queued actor has no Enemy, the key is left out entirely.
            GameObject triggeringEnemy = Labyrinth.GetInstance().mActorQueue.ToArray()[0];
            if (triggeringEnemy.GetComponent<Enemy>() != null)
                dictionary.Add("TriggeringEnemy", triggeringEnemy.GetComponent<Enemy>().GetArchetype().mName);
        }
        else
        {
            dictionary.Add("TriggeringEnemy", "");
        }
        dictionary.Add("L", "\n");
        // Friend is present only when a bot was chosen, while Partner is always added.
        if (profile.chosenBot != null)
            dictionary.Add("Friend", SysFont.EscapeMarkDown(profile.chosenBot.user.nickname));
        MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(profile.chosenMonsterID);
        dictionary.Add("Partner", monsterArchetype.mName);
    }
}
