// Stand-in for Unity's Collider: a component that can be switched on and off; there is no physics.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}
}
