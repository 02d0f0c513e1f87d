// Stand-in for Unity's Texture: an image asset that holds no pixels here.
namespace UnityEngine
{
	public class Texture : Object
	{
	}
}
