// Stand-in for NGUI 2.x's UIWidget: the base of sprites, labels and textures; keeps colour, alpha, depth and pivot; nothing is drawn.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot
	{
		TopLeft,
		Top,
		Left,
		Center,
		Right
	}

	Color mColor = Color.white;
	Pivot mPivot = Pivot.Center;
	int mDepth = 0;
	Material mMaterial;
	Texture mMainTexture;

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public float alpha
	{
		get { return mColor.a; }
		set { Color c = mColor; c.a = value; mColor = c; }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set { mPivot = value; }
	}

	public virtual Material material
	{
		get { return mMaterial; }
		set { mMaterial = value; }
	}

	public virtual Texture mainTexture
	{
		get { return mMainTexture; }
		set { mMainTexture = value; }
	}

	// Nothing is drawn, so there is no pixel size to match.
	public virtual void MakePixelPerfect()
	{
	}
}
