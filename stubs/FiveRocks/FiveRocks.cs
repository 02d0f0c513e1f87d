// Stand-in for the FiveRocks analytics and placement SDK: logs each call; with no placement server here, no content is ever ready.
using System;
using UnityEngine;

namespace FiveRocksUnity
{
	public static class FiveRocks
	{
		// Raised by the SDK when a requested placement's content arrives, is missing, is clicked or is closed.
		// Nothing here fetches or shows content, so the stand-in never raises them.
#pragma warning disable 67
		public static event Action<string> OnPlacementContentReady;
		public static event Action<string> OnPlacementContentNone;
		public static event Action<string, FiveRocksActionRequest> OnPlacementContentClick;
		public static event Action<string, FiveRocksActionRequest> OnPlacementContentDismiss;
#pragma warning restore 67

		public static void TrackEvent(string category, string name, string parameter1, string parameter2 = null, long value = 0)
		{
			Debug.Log("FiveRocks: TrackEvent " + category + ", " + name + ", " + parameter1 + ", " + parameter2 + ", " + value);
		}

		public static void TrackEvent(string category, string name, string parameter1, string parameter2,
			string value1Name, long value1, string value2Name = null, long value2 = 0, string value3Name = null, long value3 = 0)
		{
			Debug.Log("FiveRocks: TrackEvent " + category + ", " + name + ", " + parameter1 + ", " + parameter2 + ", "
				+ value1Name + "=" + value1
				+ (value2Name != null ? ", " + value2Name + "=" + value2 : string.Empty)
				+ (value3Name != null ? ", " + value3Name + "=" + value3 : string.Empty));
		}

		public static void RequestPlacementContent(string placement)
		{
			Debug.Log("FiveRocks: RequestPlacementContent " + placement);
		}

		public static bool HasPlacementContent(string placement)
		{
			return false;
		}

		public static void ShowPlacementContent(string placement)
		{
			Debug.Log("FiveRocks: ShowPlacementContent " + placement + " (no content)");
		}

		public static void SetUserId(string userId)
		{
			Debug.Log("FiveRocks: SetUserId " + userId);
		}

		public static void SetUserLevel(int level)
		{
			Debug.Log("FiveRocks: SetUserLevel " + level);
		}

		public static void SetUserFriendCount(int friendCount)
		{
			Debug.Log("FiveRocks: SetUserFriendCount " + friendCount);
		}

		public static void SetUserCohortVariable(int index, string value)
		{
			Debug.Log("FiveRocks: SetUserCohortVariable " + index + " " + value);
		}
	}
}
