/// <summary>
/// A sliced sprite of the game's own, used for gauges such as the raid boss health bar (scaled
/// through its transform) and for selection frames.
/// </summary>
public class UICustomSlicedSprite : UISprite
{
}
