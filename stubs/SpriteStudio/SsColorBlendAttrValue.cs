// Stand-in for SpriteStudio's SsColorBlendAttrValue: a part's colour blend at a frame, held here (RefKeyIndex -1) or in a key frame.
public class SsColorBlendAttrValue
{
	public int RefKeyIndex = -1;
	public SsColorBlendKeyValue Value;
}
