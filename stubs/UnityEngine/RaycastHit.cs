// Stand-in for Unity's RaycastHit: what a ray cast hit (never filled here, as there is no physics).
namespace UnityEngine
{
	public struct RaycastHit
	{
		public Collider collider
		{
			get { return null; }
		}
	}
}
