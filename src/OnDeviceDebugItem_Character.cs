/*
 * Draws a two-column immediate-mode debug panel through GUIMain that lets a tester change player
 * and profile values. Each text field keeps its string in a field across redraws. When the
 * matching button is pressed, that string is parsed with int.TryParse, and on failure both the
 * string and the int go back to a default before the value is applied. The loaded scene name
 * decides which controls appear: labyrinth controls act on the Player and Labyrinth singletons,
 * while profile edits go through ProfileManager, are saved, and in the Lobby the social bar labels
 * are refreshed. Jump To Floor and Finish Labyrinth destroy the parent object, which closes the
 * panel.
 */
using System;
using UnityEngine;

public class OnDeviceDebugItem_Character : OnDeviceDebugItem
{
	/// <summary>
	/// Parsed form of addHealth, overwritten by TryParse on each press; the other int fields pair
	/// with their string fields in the same way.
	/// </summary>
	private int intHealth;

	private int intMoney;

	private int intExperience;

	private int intStamina;

	private int intPremiumCurrency;

	//Traversal Event
	private int intTraversalEvent;

	/// <summary>
	/// Text field contents live in fields so typed input survives each GUI redraw; the "0" start
	/// means pressing an untouched button adds nothing.
	/// </summary>
	private string addHealth = "0";

	private string addMoney = "0";

	private string addExperience = "0";

	/// <summary>
	/// Unlike the other inputs this defaults to 1, and a failed parse falls back to floor 1 rather
	/// than 0.
	/// </summary>
	private string jumpFloor = "1";

	private int intJumpFloor = 1;

	private string staminaValue = "0";

	private string premiumCurrencyValue = "0";

	//Traversal Event
	private string traversalEventValue = "0";

	private void Start()
	{
	}

	private void Update()
	{
	}

	public override void GUIMain()
	{
		// Left column is 200 wide with a 44 pixel margin above and below, so on a 1080 high screen
		// its height is 1080 - 88 = 992.
		GUILayout.BeginArea(new Rect(44f, 44f, 200f, (float)(Screen.height - 88)));
		GUILayout.BeginVertical();
		// The && short-circuits, so the Add Health button is only laid out in the InGameLabyrinth
		// scene.
		if (Application.loadedLevelName.Equals("InGameLabyrinth") && GUILayout.Button("Add Health", OnDeviceDebugItem.mStyleButton, GUILayout.Height(33f)))
		{
			// Resetting the string as well as the int makes a bad entry such as "abc" show as "0"
			// in the field on the next redraw.
			if (!int.TryParse(this.addHealth, out this.intHealth))
			{
				this.addHealth = "0";
				this.intHealth = 0;
			}
			// The parsed value is passed through without clamping, so negative entries reach
			// AddHealth as they are.
			Player.GetInstance().AddHealth(this.intHealth, false, Element.None, null, null, 0, null, false, false);
		}
		if (Application.loadedLevelName.Equals("InGameLabyrinth"))
		{
			GUILayout.Label("Health To Add", new GUILayoutOption[0]);
			this.addHealth = GUILayout.TextField(this.addHealth, 100, new GUILayoutOption[0]);
		}
		GUILayout.Label(string.Empty, new GUILayoutOption[0]);
		if (GUILayout.Button("Add Money", OnDeviceDebugItem.mStyleButton, GUILayout.Height(33f)))
		{
			if (!int.TryParse(this.addMoney, out this.intMoney))
			{
				this.addMoney = "0";
				this.intMoney = 0;
			}
			// Inside a labyrinth money goes through the Player; elsewhere it is added directly to
			// the current profile, saved, and the social bar labels are refreshed.
			if (Application.loadedLevelName.Equals("InGameLabyrinth"))
			{
				Player.GetInstance().AddMoney(this.intMoney, false);
			}
			else
			{
				Profile profile = ProfileManager.GetInstance().currentProfile;
				profile.money += this.intMoney;
				ProfileManager.GetInstance().Save();
				SocialBarUIController.GetInstance().UpdateLabels(false);
			}
		}
		GUILayout.Label("Money To Add", new GUILayoutOption[0]);
		this.addMoney = GUILayout.TextField(this.addMoney, 100, new GUILayoutOption[0]);
		GUILayout.Label(string.Empty, new GUILayoutOption[0]);
		if (GUILayout.Button("Add Premium Currency", OnDeviceDebugItem.mStyleButton, GUILayout.Height(33f)))
		{
			if (!int.TryParse(this.premiumCurrencyValue, out this.intPremiumCurrency))
			{
				this.premiumCurrencyValue = "0";
				this.intPremiumCurrency = 0;
			}
			Profile profile = ProfileManager.GetInstance().currentProfile;
			profile.premiumCurrency += this.intPremiumCurrency;
			ProfileManager.GetInstance().Save();
			// The profile is always changed and saved, but the social bar is only refreshed in the
			// Lobby scene.
			if (Application.loadedLevelName.Equals("Lobby"))
			{
				SocialBarUIController.GetInstance().UpdateLabels(false);
			}
		}
		GUILayout.Label("Premium Currency To Add", new GUILayoutOption[0]);
		this.premiumCurrencyValue = GUILayout.TextField(this.premiumCurrencyValue, 100, new GUILayoutOption[0]);
		if (Application.loadedLevelName.Equals("InGameLabyrinth"))
		{
			if (GUILayout.Button("Add Boost", OnDeviceDebugItem.mStyleButton, GUILayout.Height(33f)))
			{
				if (!int.TryParse(this.addExperience, out this.intExperience))
				{
					this.addExperience = "0";
					this.intExperience = 0;
				}
				if (Application.loadedLevelName.Equals("InGameLabyrinth"))
				{
					Player.GetInstance().AddExperience(this.intExperience, false, null);
				}
			}
			GUILayout.Label("Boost To Add", new GUILayoutOption[0]);
			this.addExperience = GUILayout.TextField(this.addExperience, 100, new GUILayoutOption[0]);
			GUILayout.Label(string.Empty, new GUILayoutOption[0]);
			if (GUILayout.Button("Jump To Floor", OnDeviceDebugItem.mStyleButton, GUILayout.Height(33f)))
			{
				if (!int.TryParse(this.jumpFloor, out this.intJumpFloor))
				{
					this.jumpFloor = "1";
					this.intJumpFloor = 1;
				}
				// Only sets the target floor on the Labyrinth, then closes the panel; Unity defers
				// Destroy to the end of the frame, so the remaining layout calls in this pass
				// still run.
				Labyrinth.GetInstance().mJumpFloor = this.intJumpFloor;
				UnityEngine.Object.Destroy(base.transform.parent.gameObject);
			}
			GUILayout.Label("Floor To Jump", new GUILayoutOption[0]);
			this.jumpFloor = GUILayout.TextField(this.jumpFloor, 100, new GUILayoutOption[0]);
		}
		GUILayout.Label(string.Empty, new GUILayoutOption[0]);
		if (GUILayout.Button("Add Stamina", OnDeviceDebugItem.mStyleButton, GUILayout.Height(33f)))
		{
			if (!int.TryParse(this.staminaValue, out this.intStamina))
			{
				this.staminaValue = "0";
				this.intStamina = 0;
			}
			Profile profile = ProfileManager.GetInstance().currentProfile;
			profile.stamina += this.intStamina;
			ProfileManager.GetInstance().Save();
			if (Application.loadedLevelName.Equals("Lobby"))
			{
				SocialBarUIController.GetInstance().UpdateLabels(false);
			}
		}
		GUILayout.Label("Stamina To Add", new GUILayoutOption[0]);
		this.staminaValue = GUILayout.TextField(this.staminaValue, 100, new GUILayoutOption[0]);
		if (!Application.loadedLevelName.Equals("InGameLabyrinth"))
		{
			GUILayout.Label(string.Empty, new GUILayoutOption[0]);
			if (GUILayout.Button("Add TraversalEventCount", OnDeviceDebugItem.mStyleButton, GUILayout.Height(33f)))
			{
				if (!int.TryParse(this.traversalEventValue, out this.intTraversalEvent))
				{
					this.traversalEventValue = "0";
					this.intTraversalEvent = 0;
				}
				// The parsed value is handed to SetCurrentTraversalEventRoundCount as is.
				LobbyUIController.GetInstance().SetCurrentTraversalEventRoundCount(this.intTraversalEvent);
			}
			GUILayout.Label("TraversalEventCount To Add", new GUILayoutOption[0]);
			// This field accepts at most 10 characters, where the other inputs accept 100.
			this.traversalEventValue = GUILayout.TextField(this.traversalEventValue, 10, new GUILayoutOption[0]);
		}
		GUILayout.Label(string.Empty, new GUILayoutOption[0]);
		if (GUILayout.Button("Max Level Current Deck", OnDeviceDebugItem.mStyleButton, GUILayout.Height(33f)))
		{
			Profile profile = ProfileManager.GetInstance().currentProfile;
			// Walks the first four deck slots, so monsterIDs needs at least four entries; each
			// monster is raised to its archetype's max level and written back with ReplaceMonster,
			// with a single save after the loop.
			for (int i = 0; i < 4; i++)
			{
				MonsterData monsterData = profile.GetMonsterDataForUID(profile.monsterDeck.monsterIDs[i]);
				MonsterArchetype monsterArchetypeFromID = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterData.mID);
				monsterData.mLevel = monsterArchetypeFromID.mMaxLevel;
				profile.ReplaceMonster(monsterData);
			}
			ProfileManager.GetInstance().Save();
			// HomeTabGroup is only found while that menu exists, and the deck display is redrawn
			// only in that case.
			if (GameObject.Find("HomeTabGroup") != null)
			{
				GameObject.Find("HomeTabGroup").GetComponent<HomeMenuUIController>().UpdateMonsterDeck(null);
			}
			if (Application.loadedLevelName.Equals("Lobby"))
			{
				SocialBarUIController.GetInstance().UpdateLabels(false);
			}
		}
		GUILayout.EndVertical();
		GUILayout.EndArea();
		// Right column starts at x 294, leaving a 50 pixel gap after the left column, which ends
		// at 44 + 200 = 244.
		GUILayout.BeginArea(new Rect(294f, 44f, 200f, (float)(Screen.height - 88)));
		GUILayout.BeginVertical();
		if (GUILayout.Button("Add 15% Health", OnDeviceDebugItem.mStyleButton, GUILayout.Height(33f)))
		{
			// Percentages are taken from startingHealth and truncated toward zero by the int cast:
			// 1000 gives 150, and 7 gives 1.05, which becomes 1.
			Player.GetInstance().AddHealth((int)((float)Player.GetInstance().startingHealth * 0.15f), false, Element.None, null, null, 0, null, false, false);
		}
		GUILayout.Label(string.Empty, new GUILayoutOption[0]);
		if (GUILayout.Button("Add 25% Health", OnDeviceDebugItem.mStyleButton, GUILayout.Height(33f)))
		{
			Player.GetInstance().AddHealth((int)((float)Player.GetInstance().startingHealth * 0.25f), false, Element.None, null, null, 0, null, false, false);
		}
		GUILayout.Label(string.Empty, new GUILayoutOption[0]);
		if (GUILayout.Button("Add 50% Health", OnDeviceDebugItem.mStyleButton, GUILayout.Height(33f)))
		{
			Player.GetInstance().AddHealth((int)((float)Player.GetInstance().startingHealth * 0.5f), false, Element.None, null, null, 0, null, false, false);
		}
		GUILayout.Label(string.Empty, new GUILayoutOption[0]);
		if (GUILayout.Button("Sub 10% Health", OnDeviceDebugItem.mStyleButton, GUILayout.Height(33f)))
		{
			// startingHealth is negated before the multiply, so 1000 gives -100, while 5 gives
			// -0.5, which truncates to 0 and changes nothing.
			Player.GetInstance().AddHealth((int)(-(float)Player.GetInstance().startingHealth * 0.1f), false, Element.None, null, null, 0, null, false, false);
		}
		GUILayout.Label(string.Empty, new GUILayoutOption[0]);
		// These two boost buttons appear in every scene, unlike the scene-gated controls above.
		if (GUILayout.Button("Fill Boost Gauges", OnDeviceDebugItem.mStyleButton, GUILayout.Height(33f)))
		{
			Player.GetInstance().AddExperience(9999, false, null);
		}
		if (GUILayout.Button("All Boost Gauges", OnDeviceDebugItem.mStyleButton, GUILayout.Height(33f)))
		{
			Player.GetInstance().AddSkillAll(9999);
		}
		// Finish Labyrinth appears in both the normal and the PvP labyrinth scenes.
		if (Application.loadedLevelName.Equals("InGameLabyrinth") || Application.loadedLevelName.Equals("PvpLabyrinth"))
		{
			if (GUILayout.Button("Finish Labyrinth", OnDeviceDebugItem.mStyleButton, GUILayout.Height(33f)))
			{
				Labyrinth.GetInstance().FinishLabyrinth();
				UnityEngine.Object.Destroy(base.transform.parent.gameObject);
			}
		}
		//Traversal Event
		if (!Application.loadedLevelName.Equals("InGameLabyrinth"))
		{
			if (GUILayout.Button("CheckRoundCount", OnDeviceDebugItem.mStyleButton, GUILayout.Height(33f)))
			{
				// Only writes the current round count to the Unity log and changes no state.
				Debug.Log("CurrentTraversalEventRoundCount = " + LobbyUIController.GetInstance().GetCurrentTraversalEventRoundCount());
			}
			// The button label reports the current flag, and pressing it asks LobbyUIController to
			// set the opposite value.
			if (TraversalEventViewController.traversalEventCountDebugFlag)
			{
				if (GUILayout.Button("RoundCountDebug True", OnDeviceDebugItem.mStyleButton, GUILayout.Height(33f)))
				{
					LobbyUIController.GetInstance().SetRoundCountDebugFlug(false);
				}
			}
			else if (GUILayout.Button("RoundCountDebug False", OnDeviceDebugItem.mStyleButton, GUILayout.Height(33f)))
			{
				LobbyUIController.GetInstance().SetRoundCountDebugFlug(true);
			}
		}
		GUILayout.EndVertical();
		GUILayout.EndArea();
	}
}
