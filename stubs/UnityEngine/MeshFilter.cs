// Stand-in for Unity's MeshFilter: the component that holds a GameObject's mesh.
namespace UnityEngine
{
	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}
}
