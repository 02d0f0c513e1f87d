/*
 * Base class for objects standing on tiles. It holds the parent tile, the object type, an overlay
 * flag, a pending-destroy flag with a delay, and placement by tile and z depth. OnCreate makes the
 * object a sibling of its tile, sets scale 116 and snaps it to the tile with a depth taken from
 * its y.
 */
using UnityEngine;

public class TileObject : MonoBehaviour
{
	/// <summary>
	/// Set by subclasses when the object is collected, together with mDestroyDelay. Both are
	/// exposed through setDestroy and destroyDelay.
	/// </summary>
	protected bool mbSetDestroy;

	protected Tile mParentTile;
	protected float mDestroyDelay;

	protected TileObjectType mTileObjectType;

	/// <summary>
	/// When true, subclass OnClick methods skip Player.SetTargetTile and act at once.
	/// </summary>
	protected bool mbIsOverlay = false;

	public bool isOverlay
	{
		get
		{
			return mbIsOverlay;
		}
		set
		{
			mbIsOverlay = value;
		}
	}

	public Tile parentTile
	{
		get
		{
			return mParentTile;
		}
		set
		{
			mParentTile = value;
		}
	}

	public TileObjectType tileObjectType
	{
		get
		{
			return mTileObjectType;
		}
		set
		{
			mTileObjectType = value;
		}
	}

	public float destroyDelay
	{
		get
		{
			return mDestroyDelay;
		}
		set
		{
			mDestroyDelay = value;
		}
	}

	public bool setDestroy
	{
		get
		{
			return mbSetDestroy;
		}
		set
		{
			mbSetDestroy = value;
		}
	}

	/// <summary>
	/// Tints the object and its children white when pathable and gray otherwise.
	/// </summary>
	public void SetPathable(bool inbPathable)
	{
		if( inbPathable == true )
		{
			GameUIUtility.SetColorRecursively(gameObject, Color.white);
		}
		else
		{
			GameUIUtility.SetColorRecursively(gameObject, Color.gray);
		}
	}

	public virtual void UpdateZDepth()
	{
		// Uses the local y before the object moves. For example, y = 47 gives -29 + 10 * 308 / 656
		// ≈ -24.30.
		float depth = -29f + 10.0f * ((transform.localPosition.y - 47f + 308f) / 656f);
		if( mParentTile != null )
		{
			transform.position = new Vector3( mParentTile.transform.position.x, mParentTile.transform.position.y, depth );
			// The local assignment comes last, so it sets the final x and y to the tile's local
			// ones.
			transform.localPosition = new Vector3( mParentTile.transform.localPosition.x, mParentTile.transform.localPosition.y, depth );
		}
		else
		{
			transform.position = new Vector3( transform.position.x, transform.position.y, depth );
			transform.localPosition = new Vector3( transform.localPosition.x, transform.localPosition.y, depth );
		}
	}

	/// <summary>
	/// Same as UpdateZDepth, but the depth comes from the given y instead of the current one.
	/// </summary>
	public void ForceUpdateZDepth(float inY)
	{
		float depth = -29f + 10.0f * ((inY - 47f + 308f) / 656f);
		if( mParentTile != null )
		{
			transform.position = new Vector3( mParentTile.transform.position.x, mParentTile.transform.position.y, depth );
			transform.localPosition = new Vector3( mParentTile.transform.localPosition.x, mParentTile.transform.localPosition.y, depth );
		}
		else
		{
            transform.position = new Vector3( transform.position.x, transform.position.y, depth );
			transform.localPosition = new Vector3( transform.localPosition.x, transform.localPosition.y, depth );
		}
	}

	public virtual void OnCreate( Tile inParentTileObject )
	{
		// Objects become siblings of the tile rather than children, so their local coordinates
		// match the tile's.
		transform.parent = inParentTileObject.transform.parent;
		transform.localScale = new Vector3( 116f, 116f, 1f );
		mParentTile = inParentTileObject;
		UpdateZDepth();
	}

	/// <summary>
	/// The default click does nothing and reports true.
	/// </summary>
	public virtual bool OnClick()
	{
		return true;
	}
}
