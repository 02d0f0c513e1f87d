// Stand-in for the Noah offer-wall SDK: logs each call; with no offer server here, no offer is available.
using UnityEngine;

namespace NoahUnity
{
	public class Noah
	{
		public enum Orientation
		{
			Auto,
			Portrait
		}

		static readonly Noah sInstance = new Noah();

		public static Noah Instance
		{
			get { return sInstance; }
		}

		public bool GetOfferFlag()
		{
			return false;
		}

		public void Offer(string userId, Orientation orientation)
		{
			Debug.Log("Noah: Offer " + userId + " " + orientation);
		}
	}
}
