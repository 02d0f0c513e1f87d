using UnityEngine;

public static class HermiteCalculator
{
	/// <summary>
	/// The point at t (0 to 1) of the cubic Hermite curve from startPoint to endPoint that leaves
	/// with startTangent and arrives with endTangent.
	/// </summary>
	public static Vector3 GetPointByHermite(Vector3 startPoint, Vector3 endPoint, Vector3 startTangent, Vector3 endTangent, float t)
	{
		float t2 = t * t;
		float t3 = t2 * t;
		return startPoint * (2.0f * t3 - 3.0f * t2 + 1.0f)
			+ startTangent * (t3 - 2.0f * t2 + t)
			+ endPoint * (-2.0f * t3 + 3.0f * t2)
			+ endTangent * (t3 - t2);
	}
}
