// Stand-in for Unity's Texture2D: a 2D image asset that holds no pixels here.
namespace UnityEngine
{
	public class Texture2D : Texture
	{
	}
}
