// Stand-in for SpriteStudio's colour-blend key frame: the key value an SsColorBlendAttrValue refers to by index.
public class SsColorBlendKeyFrame
{
	public SsColorBlendKeyValue Value;
}
