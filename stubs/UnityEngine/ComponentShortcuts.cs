// Stand-in for Unity's shortcut properties on GameObject and Component (renderer, collider, particleSystem, camera): each is GetComponent of its type.
namespace UnityEngine
{
	public sealed partial class GameObject
	{
		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public Collider collider
		{
			get { return GetComponent<Collider>(); }
		}

		public ParticleSystem particleSystem
		{
			get { return GetComponent<ParticleSystem>(); }
		}

		public Camera camera
		{
			get { return GetComponent<Camera>(); }
		}
	}

	public partial class Component
	{
		public Collider collider
		{
			get { return GetComponent<Collider>(); }
		}

		public ParticleSystem particleSystem
		{
			get { return GetComponent<ParticleSystem>(); }
		}
	}
}
