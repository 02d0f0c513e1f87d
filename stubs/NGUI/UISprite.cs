// Stand-in for NGUI 2.x's UISprite: a widget that keeps its atlas and sprite name.
public class UISprite : UIWidget
{
	UIAtlas mAtlas;
	string mSpriteName;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set { mAtlas = value; }
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value; }
	}
}
