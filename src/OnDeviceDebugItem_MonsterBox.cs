/*
 * Debug panel that replaces the current profile's monster box with one of three fixed monster
 * sets. The constructor builds each set as a list of pairs, each pairing an ID string with a list
 * of ints. GUIMain draws one button per set and lists that set's contents beneath it. Pressing a
 * button first runs EmptyMonsterBox, which keeps only monsters whose UID appears in some deck and
 * saves. It then appends one MonsterData per int in the chosen set and saves again.
 */
using UnityEngine;
using System.Collections.Generic;

public class OnDeviceDebugItem_MonsterBox : OnDeviceDebugItem
{
	/// <summary>
	/// The outer list holds the sets in button order. In each pair, the key and each int in its
	/// list are passed to one MonsterData constructor call.
	/// </summary>
	List<List<KeyValuePair<string, List<int>>>> mMonsterSets;
	public OnDeviceDebugItem_MonsterBox ()
	{
		// Each of the three sets holds seven pairs with 4, 7, 8, 8, 9, 9 and 10 ints, so pressing
		// any set's button adds 55 entries.
		mMonsterSets = new List<List<KeyValuePair<string, List<int>>>>(); 

		List<KeyValuePair<string, List<int>>> lFirstSet = new List<KeyValuePair<string, List<int>>>();
		lFirstSet.Add(new KeyValuePair<string, List<int>>("PL0015", new List<int>(){1, 5, 10, 15}));
		lFirstSet.Add(new KeyValuePair<string, List<int>>("PL0055", new List<int>(){1, 5, 10, 15, 20, 25, 30}));
		lFirstSet.Add(new KeyValuePair<string, List<int>>("PL0006", new List<int>(){1, 5, 10, 15, 20, 30, 40, 50}));
		lFirstSet.Add(new KeyValuePair<string, List<int>>("PL0056", new List<int>(){1, 5, 10, 15, 20, 30, 40, 50}));
		lFirstSet.Add(new KeyValuePair<string, List<int>>("PL0115", new List<int>(){1, 5, 10, 15, 20, 30, 40, 50, 60}));
		lFirstSet.Add(new KeyValuePair<string, List<int>>("PL0007", new List<int>(){1, 5, 10, 15, 20, 30, 40, 50, 60}));
		lFirstSet.Add(new KeyValuePair<string, List<int>>("PL0008", new List<int>(){1, 5, 10, 15, 20, 30, 40, 50, 60, 70}));
		mMonsterSets.Add(lFirstSet);

		List<KeyValuePair<string, List<int>>> lSecondSet = new List<KeyValuePair<string, List<int>>>();
		lSecondSet.Add(new KeyValuePair<string, List<int>>("PL0017", new List<int>(){1, 5, 10, 15}));
		lSecondSet.Add(new KeyValuePair<string, List<int>>("PL0057", new List<int>(){1, 5, 10, 15, 20, 25, 30}));
		lSecondSet.Add(new KeyValuePair<string, List<int>>("PL0009", new List<int>(){1, 5, 10, 15, 20, 30, 40, 50}));
		lSecondSet.Add(new KeyValuePair<string, List<int>>("PL0058", new List<int>(){1, 5, 10, 15, 20, 30, 40, 50}));
		lSecondSet.Add(new KeyValuePair<string, List<int>>("PL0115", new List<int>(){1, 5, 10, 15, 20, 30, 40, 50, 60}));
		lSecondSet.Add(new KeyValuePair<string, List<int>>("PL0010", new List<int>(){1, 5, 10, 15, 20, 30, 40, 50, 60}));
		lSecondSet.Add(new KeyValuePair<string, List<int>>("PL0011", new List<int>(){1, 5, 10, 15, 20, 30, 40, 50, 60, 70}));
		mMonsterSets.Add(lSecondSet);

		List<KeyValuePair<string, List<int>>> lThirdSet = new List<KeyValuePair<string, List<int>>>();
		lThirdSet.Add(new KeyValuePair<string, List<int>>("PL0019", new List<int>(){1, 5, 10, 15}));
		lThirdSet.Add(new KeyValuePair<string, List<int>>("PL0059", new List<int>(){1, 5, 10, 15, 20, 25, 30}));
		lThirdSet.Add(new KeyValuePair<string, List<int>>("PL0012", new List<int>(){1, 5, 10, 15, 20, 30, 40, 50}));
		lThirdSet.Add(new KeyValuePair<string, List<int>>("PL0060", new List<int>(){1, 5, 10, 15, 20, 30, 40, 50}));
		lThirdSet.Add(new KeyValuePair<string, List<int>>("PL0115", new List<int>(){1, 5, 10, 15, 20, 30, 40, 50, 60}));
		lThirdSet.Add(new KeyValuePair<string, List<int>>("PL0013", new List<int>(){1, 5, 10, 15, 20, 30, 40, 50, 60}));
		lThirdSet.Add(new KeyValuePair<string, List<int>>("PL0014", new List<int>(){1, 5, 10, 15, 20, 30, 40, 50, 60, 70}));
		mMonsterSets.Add(lThirdSet);
	}

	#region implemented abstract members of OnDeviceDebugItem

	public override void GUIMain ()
	{		
		// The area covers 80% of the screen width and 90% of its height, offset to (30, 100);
		// inside it, each set stacks its button, its label lines and a gap.
		GUILayout.BeginArea(new Rect(30, 100, Screen.width*0.8f, Screen.height*0.9f));
		for(int lKindCount = 0; lKindCount < mMonsterSets.Count; lKindCount ++)
		{
			if(GUILayout.Button("Monster Set " + (lKindCount + 1).ToString()))
			{
				// Clearing must come first: it filters and saves the box, and the loop below
				// appends to the box as left by that step, so monsters used in decks stay
				// alongside the new set.
				EmptyMonsterBox();
				Profile lProfile = ProfileManager.GetInstance().currentProfile;
				List<MonsterData> lNewMonsterBox = lProfile.monsterBox;
				for(int lMonsterCount = 0; lMonsterCount < mMonsterSets[lKindCount].Count; lMonsterCount++)
				{
					for(int lCount = 0; lCount < mMonsterSets[lKindCount][lMonsterCount].Value.Count; lCount++)
					{
						// For example, the first pair of set 1 adds four entries built from its
						// key with 1, 5, 10 and 15.
						lNewMonsterBox.Add(new MonsterData(mMonsterSets[lKindCount][lMonsterCount].Key, mMonsterSets[lKindCount][lMonsterCount].Value[lCount]));
					}
				}
					
				lProfile.monsterBox = lNewMonsterBox;
				// A second save stores the appended set; the save inside EmptyMonsterBox only
				// stored the filtered box.
				ProfileManager.GetInstance().Save();
			}
			
			for(int lMonsterCount = 0; lMonsterCount < mMonsterSets[lKindCount].Count; lMonsterCount++)
			{
				// Builds each label such as the key, a space, then every int followed by a comma,
				// so the text ends with a trailing comma.
				string lMonster = string.Empty;
				for(int lCount = 0; lCount < mMonsterSets[lKindCount][lMonsterCount].Value.Count; lCount++)
				{
					lMonster += mMonsterSets[lKindCount][lMonsterCount].Value[lCount].ToString() + ",";
				}
				GUILayout.Label(mMonsterSets[lKindCount][lMonsterCount].Key + " " + lMonster);
			}
			// 20-pixel gap before the next set.
			GUILayout.Space(20);
		}
		GUILayout.EndArea();
	}

	#endregion

	/// <summary>
	/// Collects the IDs from every deck into a HashSet, so IDs used in several decks count once,
	/// and keeps a box entry only if its mUID is in that set; with no decks, the box becomes empty.
	/// The result is assigned back and saved.
	/// </summary>
	private void EmptyMonsterBox()
	{
		Profile lProfile = ProfileManager.GetInstance().currentProfile;

		HashSet<string> lMonsterSet = new HashSet<string>();
		foreach (Deck monsterDeck in lProfile.monsterDeckList)
		{
			foreach (string monsterID in monsterDeck.monsterIDs)
			{
				lMonsterSet.Add(monsterID);
			}
		}

		List<MonsterData> newMonsterBox = new List<MonsterData>();
		foreach (MonsterData monster in lProfile.monsterBox)
		{
			if (lMonsterSet.Contains(monster.mUID))
			{
				newMonsterBox.Add(monster);
			}
		}

		lProfile.monsterBox = newMonsterBox;
		
		ProfileManager.GetInstance().Save();
	}
}
