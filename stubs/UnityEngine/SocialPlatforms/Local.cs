// Stand-in for Unity's default local games service: no server; it logs each call and answers success once its user is authenticated.
using System;

namespace UnityEngine.SocialPlatforms
{
	public class Local : ISocialPlatform
	{
		private LocalUser mLocalUser = new LocalUser();

		public ILocalUser localUser
		{
			get { return mLocalUser; }
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			Debug.Log("Social: ReportScore " + score + " to " + board);
			if (callback != null)
			{
				callback(mLocalUser.authenticated);
			}
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Debug.Log("Social: ReportProgress " + achievementID + " " + progress);
			if (callback != null)
			{
				callback(mLocalUser.authenticated);
			}
		}

		public void ShowAchievementsUI()
		{
			Debug.Log("Social: ShowAchievementsUI");
		}

		public void ShowLeaderboardUI()
		{
			Debug.Log("Social: ShowLeaderboardUI");
		}
	}
}
