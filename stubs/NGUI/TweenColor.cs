// Stand-in for NGUI 2.x's TweenColor: tweens the colour of the widget on its object from "from" to "to".
using UnityEngine;

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	Color mColor = Color.white;

	public Color color
	{
		get { return mColor; }
		set
		{
			mColor = value;
			UIWidget widget = GetComponent<UIWidget>();
			if (widget != null) widget.color = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		color = Color.Lerp(from, to, factor);
	}
}
