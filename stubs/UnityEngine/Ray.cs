// Stand-in for Unity's Ray: a half-line from an origin along a direction.
namespace UnityEngine
{
	public struct Ray
	{
		private Vector3 mOrigin;
		private Vector3 mDirection;

		public Ray(Vector3 origin, Vector3 direction)
		{
			mOrigin = origin;
			mDirection = direction.normalized;
		}

		public Vector3 origin
		{
			get { return mOrigin; }
		}

		public Vector3 direction
		{
			get { return mDirection; }
		}
	}
}
