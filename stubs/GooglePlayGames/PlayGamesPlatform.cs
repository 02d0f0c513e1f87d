// Stand-in for the Google Play Games plug-in: a games service with a local stand-in user; it logs each score, achievement and UI call.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	/// <summary>
	/// Logs each call instead of reaching Google Play Games: score and achievement reports call
	/// back at once with the local user's signed-in state, and the Show calls open no UI.
	/// </summary>
	public class PlayGamesPlatform : ISocialPlatform
	{
		readonly PlayGamesLocalUser mLocalUser = new PlayGamesLocalUser();

		/// Makes this service the one behind UnityEngine.Social.
		public static void Activate()
		{
			Debug.Log("PlayGamesPlatform: Activate");
			Social.Active = new PlayGamesPlatform();
		}

		public ILocalUser localUser
		{
			get { return mLocalUser; }
		}

		public void SignOut()
		{
			Debug.Log("PlayGamesPlatform: SignOut");
			mLocalUser.SignOut();
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			Debug.Log("PlayGamesPlatform: ReportScore " + score + " to " + board);
			if (callback != null) {
				callback(mLocalUser.authenticated);
			}
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Debug.Log("PlayGamesPlatform: ReportProgress " + achievementID + " " + progress);
			if (callback != null) {
				callback(mLocalUser.authenticated);
			}
		}

		public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
		{
			Debug.Log("PlayGamesPlatform: IncrementAchievement " + achievementID + " by " + steps);
			if (callback != null) {
				callback(mLocalUser.authenticated);
			}
		}

		public void ShowAchievementsUI()
		{
			Debug.Log("PlayGamesPlatform: ShowAchievementsUI");
		}

		public void ShowLeaderboardUI()
		{
			Debug.Log("PlayGamesPlatform: ShowLeaderboardUI");
		}

		public void ShowLeaderboardUI(string leaderboardID)
		{
			Debug.Log("PlayGamesPlatform: ShowLeaderboardUI " + leaderboardID);
		}
	}
}
