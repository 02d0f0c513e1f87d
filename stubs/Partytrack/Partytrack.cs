// Stand-in for the Partytrack ad-tracking plug-in: logs each event.
using UnityEngine;

public static class Partytrack
{
	public static void sendEvent(int eventId)
	{
		Debug.Log("Partytrack: sendEvent " + eventId);
	}
}
