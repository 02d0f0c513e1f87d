/*
 * Holds one extra character image layer. Clear drops its cached texture by URL and destroys its
 * pivot object.
 */
using System;
using UnityEngine;

public class OtherCharacterLayer
{
	public string name;
	public GameObject pivot;
	public GameObject anchor;
	public UITextureWithURL texture;

	public OtherCharacterLayer ()
	{
	}

	public void Clear ()
	{
		ClearTexCache ();
		UnityEngine.Object.Destroy (pivot);
	}

	public void ClearTexCache ()
	{
		UITextureWithURL.ClearCache (texture.imageURL);
		texture.material = null;
	}
}
