// Stand-in for Unity's AnimationCurve: a curve with no keys, which evaluates to 0 everywhere, as Unity's empty curve does.
namespace UnityEngine
{
	public class AnimationCurve
	{
		public float Evaluate(float time)
		{
			return 0f;
		}
	}
}
