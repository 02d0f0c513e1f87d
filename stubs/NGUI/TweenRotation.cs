// Stand-in for NGUI 2.x's TweenRotation: tweens its object's local rotation between the Euler angles "from" and "to".
using UnityEngine;

public class TweenRotation : UITweener
{
	public Vector3 from = Vector3.zero;
	public Vector3 to = Vector3.zero;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		transform.localRotation = Quaternion.Euler(Vector3.Lerp(from, to, factor));
	}
}
