// Stand-in for the Google Play Games plug-in's signed-in player: a local user whose sign-in always succeeds.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesLocalUser : ILocalUser
	{
		bool mAuthenticated;

		public string userName
		{
			get { return "LocalPlayer"; }
		}

		public string id
		{
			get { return "local"; }
		}

		public bool underage
		{
			get { return false; }
		}

		public bool authenticated
		{
			get { return mAuthenticated; }
		}

		public void Authenticate(Action<bool> callback)
		{
			mAuthenticated = true;
			Debug.Log("PlayGamesPlatform: signed in as " + userName);
			if (callback != null) {
				callback(true);
			}
		}

		internal void SignOut()
		{
			mAuthenticated = false;
		}
	}
}
