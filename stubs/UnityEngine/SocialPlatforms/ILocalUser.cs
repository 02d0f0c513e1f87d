// Stand-in for Unity's UnityEngine.SocialPlatforms.ILocalUser: the user signed in to the games service.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		string userName { get; }
		string id { get; }
		bool underage { get; }
		bool authenticated { get; }

		void Authenticate(Action<bool> callback);
	}
}
