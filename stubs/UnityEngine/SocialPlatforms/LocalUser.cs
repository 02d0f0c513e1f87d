// Stand-in for the user of Unity's default local games service: not authenticated until Authenticate is called, which always succeeds.
using System;

namespace UnityEngine.SocialPlatforms
{
	public class LocalUser : ILocalUser
	{
		private bool mAuthenticated;

		public string userName
		{
			get { return "LocalUser"; }
		}

		public string id
		{
			get { return "0"; }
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
			Debug.Log("Social: local user authenticated");
			if (callback != null)
			{
				callback(true);
			}
		}
	}
}
