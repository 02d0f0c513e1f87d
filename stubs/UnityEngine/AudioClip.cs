// Stand-in for Unity's AudioClip: a sound asset with a length in seconds and no samples.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}
}
