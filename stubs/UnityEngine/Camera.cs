// Stand-in for Unity's Camera: maps between world and screen points (position only, no rotation); nothing is rendered.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		// Unity's default vertical field of view of a perspective camera, in degrees.
		private const float kFieldOfView = 60f;

		public bool isOrthoGraphic { get; set; }
		public float orthographicSize { get; set; } = 5f;

		// The first enabled camera on an active GameObject, or null.
		public static Camera main
		{
			get
			{
				foreach (Object found in Object.FindObjectsOfType(typeof(Camera)))
				{
					Camera camera = (Camera)found;
					if (camera.enabled && camera.gameObject.activeInHierarchy)
					{
						return camera;
					}
				}
				return null;
			}
		}

		// Screen pixels per world unit at the given distance in front of the camera.
		private float PixelsPerUnit(float depth)
		{
			if (isOrthoGraphic)
			{
				return Screen.height / (2f * orthographicSize);
			}
			return Screen.height / (2f * depth * Mathf.Tan(kFieldOfView * 0.5f * Mathf.Deg2Rad));
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 relative = position - transform.position;
			float scale = PixelsPerUnit(relative.z);
			return new Vector3(relative.x * scale + Screen.width / 2f, relative.y * scale + Screen.height / 2f, relative.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			float offsetX = position.x - Screen.width / 2f;
			float offsetY = position.y - Screen.height / 2f;
			if (isOrthoGraphic)
			{
				float unitsPerPixel = 1f / PixelsPerUnit(0f);
				return new Ray(transform.position + new Vector3(offsetX * unitsPerPixel, offsetY * unitsPerPixel, 0f), Vector3.forward);
			}
			return new Ray(transform.position, new Vector3(offsetX, offsetY, PixelsPerUnit(1f)));
		}
	}
}
