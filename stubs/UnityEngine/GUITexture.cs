// Stand-in for Unity's GUITexture: a flat screen-space image; it keeps its pixel inset and draws nothing.
namespace UnityEngine
{
	public class GUITexture : Behaviour
	{
		public Rect pixelInset { get; set; }
	}
}
