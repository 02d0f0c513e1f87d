/*
 * Handles game events by name. Its private methods can be reached through Unity SendMessage, which
 * is how DialogController.CallGameEvent delivers events. Lobby actions run only when a
 * LobbyUIController instance exists.
 */
using UnityEngine;

public class DialogEventHandler : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	
	private void OnFinishTutorial()
	{
		Partytrack.sendEvent(18697);
		AchievementManager.UnlockTutorialAchievement();
	}
	
	private void OnCheckRaidEvent()
	{
		if(LobbyUIController.GetInstance() != null)
		{
			LobbyUIController.GetInstance().ShowRaidBossArrivalEffectIfNecessary();
		}
	}
	
	private void AllowBackButton()
	{
		DialogController.GetInstance().AllowBackButton();
	}
	
	private void InitializeTraversalEventSpots()
	{
		if(LobbyUIController.GetInstance() != null)
		{
			LobbyUIController.GetInstance().mLabyrinthTabGroup.traversalEventView.gameObject.SendMessage("InitializeSpotButtons");
		}
	}
}
