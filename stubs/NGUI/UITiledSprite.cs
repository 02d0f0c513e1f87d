// Stand-in for NGUI 2.x's UITiledSprite: a sprite drawn tiled (nothing is drawn).
public class UITiledSprite : UISprite
{
}
