// Stand-in for SpriteStudio's SsPart: one part of a playing SsSprite; keeps whether it is shown, its material, and the transform made for it.
using UnityEngine;

public class SsPart
{
	public SsPartRes _res;

	SsSprite mSprite;
	bool mVisible = true;
	Material mMaterial;
	Transform mTransform;

	public SsPart(SsSprite sprite, SsPartRes res)
	{
		mSprite = sprite;
		_res = res;
	}

	internal SsSprite Sprite
	{
		get { return mSprite; }
	}

	public void Show(bool visible)
	{
		mVisible = visible;
	}

	public Material GetMaterial()
	{
		if (mMaterial == null) mMaterial = new Material((Shader)null);
		return mMaterial;
	}

	// A child object of the sprite named after the part, made on first call, for the game to hang things on.
	public Transform CreateTransform()
	{
		if (mTransform == null) {
			mTransform = new GameObject(_res.Name).transform;
			mTransform.parent = mSprite.transform;
			mTransform.localPosition = Vector3.zero;
			mTransform.localRotation = Quaternion.identity;
			mTransform.localScale = Vector3.one;
		}
		return mTransform;
	}

	// Which submesh the part draws into; nothing is drawn.
	public void SetToSubmeshArray(int index)
	{
	}
}
