// Stand-in for Unity's Screen: a fixed portrait phone screen of 640x1136 pixels.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width
		{
			get { return 640; }
		}

		public static int height
		{
			get { return 1136; }
		}
	}
}
