// Stand-in for SpriteStudio's SsColorRef: one colour in bytes.
public class SsColorRef
{
	public byte R;
	public byte G;
	public byte B;
	public byte A;
}
