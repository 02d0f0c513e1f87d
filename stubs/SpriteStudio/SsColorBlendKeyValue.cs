// Stand-in for SpriteStudio's SsColorBlendKeyValue: the colours of a colour blend (one per vertex).
public class SsColorBlendKeyValue
{
	public SsColorRef[] Colors = new SsColorRef[] { new SsColorRef(), new SsColorRef(), new SsColorRef(), new SsColorRef() };
}
