// Stand-in for the Google Play Games plug-in's signed-in player: a local user whose sign-in always succeeds.
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesLocalUser : LocalUser
	{
		public PlayGamesLocalUser() : base("PlayGamesPlatform", "LocalPlayer", "local")
		{
		}

		internal void SignOut()
		{
			mAuthenticated = false;
		}
	}
}
