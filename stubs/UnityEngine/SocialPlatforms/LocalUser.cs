// Stand-in for the user of Unity's default local games service: not authenticated until Authenticate is called, which always succeeds.
using System;

namespace UnityEngine.SocialPlatforms
{
	public class LocalUser : ILocalUser
	{
		readonly string mService;
		readonly string mUserName;
		readonly string mId;
		protected bool mAuthenticated;

		public LocalUser() : this("Social", "LocalUser", "0")
		{
		}

		/// A games service's own local user: its name in the log and the player it signs in as.
		protected LocalUser(string service, string userName, string id)
		{
			mService = service;
			mUserName = userName;
			mId = id;
		}

		public string userName
		{
			get { return mUserName; }
		}

		public string id
		{
			get { return mId; }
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
			Debug.Log(mService + ": signed in as " + mUserName);
			if (callback != null)
			{
				callback(true);
			}
		}
	}
}
