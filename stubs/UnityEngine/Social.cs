// Stand-in for Unity's Social: the entry point to the active games service (by default the local one).
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		private static ISocialPlatform sActive;

		public static ISocialPlatform Active
		{
			get
			{
				if (sActive == null)
				{
					// Active defaults to Local on every platform here; Unity picks Game Center on
					// iOS.
					sActive = new Local();
				}
				return sActive;
			}
			set { sActive = value; }
		}

		public static ILocalUser localUser
		{
			get { return Active.localUser; }
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			Active.ReportScore(score, board, callback);
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Active.ReportProgress(achievementID, progress, callback);
		}

		public static void ShowAchievementsUI()
		{
			Active.ShowAchievementsUI();
		}

		public static void ShowLeaderboardUI()
		{
			Active.ShowLeaderboardUI();
		}
	}
}
