// Stand-in for SpriteStudio's SsAnimation asset: a frame count, a frame rate and the parts it animates (no drawing data).
public class SsAnimation : UnityEngine.Object
{
	public int EndFrame = 0;
	public int FPS = 30;
	public SsPartRes[] PartList = new SsPartRes[0];
}
