// Stand-in for SpriteStudio's SsPartRes: a part's data in an SsAnimation: its name and colour-blend keys.
public class SsPartRes
{
	public string Name;
	public SsColorBlendAttrValue[] PartsColValues;
	public SsColorBlendKeyFrame[] PartsColKeys;
}
