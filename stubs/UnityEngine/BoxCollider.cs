// Stand-in for Unity's BoxCollider: a box given by centre and size in the object's local space.
namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public Vector3 size { get; set; } = Vector3.one;

		// The box in world space (rotation is not applied).
		public Bounds bounds
		{
			get
			{
				Vector3 scale = transform.lossyScale;
				Vector3 worldCenter = transform.position + Vector3.Scale(center, scale);
				Vector3 worldSize = Vector3.Scale(size, scale);
				worldSize = new Vector3(Mathf.Abs(worldSize.x), Mathf.Abs(worldSize.y), Mathf.Abs(worldSize.z));
				return new Bounds(worldCenter, worldSize);
			}
		}
	}
}
