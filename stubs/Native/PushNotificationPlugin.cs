// Stand-in for the native push-notification plug-in (GCM registration): logs each call; with no push service here, registration fails.
using System;
using UnityEngine;

public class PushNotificationPlugin
{
	static PushNotificationPlugin sInstance;

	public static PushNotificationPlugin GetInstance()
	{
		if (sInstance == null) {
			sInstance = new PushNotificationPlugin();
		}
		return sInstance;
	}

	/// No registration was ever made, so there is no ID.
	public string GetRegistrationID()
	{
		Debug.Log("PushNotificationPlugin: GetRegistrationID (none)");
		return null;
	}

	public void Register(string projectID, Action<string> succeeded, Action<string> failed)
	{
		Debug.Log("PushNotificationPlugin: Register " + projectID);
		if (failed != null) {
			failed("PushNotificationPlugin: no push service on this machine");
		}
	}
}
