/*
 * Applies one shared blend color, under the "fog" key, to a list of SsSprite components. Awake
 * registers this instance as the static shared one, and Start collects every SsSprite under
 * rootObj; callers can add more sprites. Update pushes the color only when it differs from the
 * last value applied, so a SetBlendColor call takes effect on the next frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class FogColorController : MonoBehaviour
{
	public static FogColorController sharedInstance = null;
	[SerializeField]
	GameObject rootObj = null;

	[SerializeField]
	private Color blendColor = Color.black;
	/// <summary>
	/// Last color pushed to the sprites; Update compares against it to skip frames with no change.
	/// </summary>
	private Color prevBlendColor = Color.black;

	private List<SsSprite> targetSprites = new List<SsSprite>();

	public static FogColorController GetInstance()
	{
		return sharedInstance;
	}
	
	// Use this for initialization
	void Awake () 
	{
		sharedInstance = this;
		targetSprites.Clear();
	}

	void Start () 
	{
		if (rootObj != null) 
		{
			// Passing true includes sprites on inactive children.
			SsSprite[] sprites = rootObj.GetComponentsInChildren<SsSprite>(true);
			foreach( var sprite in sprites)
			{
				AddTargetSprite( sprite );
			}
		}
	}

	void Update()
	{
		if( blendColor != prevBlendColor )
		{
			UpdateColor();
			prevBlendColor = blendColor;
		}
	}

	public void AddTargetSprite( SsSprite sprite )
	{
		targetSprites.Add( sprite );
	}

	public void AddTargetSprite( GameObject obj )
	{
		// Same search, started from any object; null entries are skipped.
		SsSprite[] sprites = obj.GetComponentsInChildren<SsSprite>(true);
		foreach( var sprite in sprites)
		{
			if( sprite != null )
			{
				AddTargetSprite( sprite );
			}
		}
	}

	public void SetBlendColor( Color color )
	{
		blendColor = color;
	}

	public void UpdateSprite( SsSprite inSprite )
	{
		if( inSprite != null )
		{
			GameUIUtility.SetSsSpriteBlendColor( inSprite, blendColor, "fog" );
		}
	}

	public void UpdateColor()
	{
		if( targetSprites == null || targetSprites.Count == 0 )
		{
			return;
		} 

		for( int i = 0; i < targetSprites.Count; ++i  )
		{
			if( targetSprites[i] != null )
			{
				GameUIUtility.SetSsSpriteBlendColor( targetSprites[i], blendColor, "fog" );
			}
		}
		// Sprites are dropped from the list once they are colored, so a later color change reaches
		// only sprites added after this call.
		targetSprites.Clear();

	}
}
