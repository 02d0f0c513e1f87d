/*
 * Portal on a tile. A click that sets the player's target to its tile flags the labyrinth to jump
 * to the monster house and destroys the portal, only once. Every click is reported as handled.
 */
using UnityEngine;

public class TilePortal : TileObject
{
	bool mbPortalOpened = false;
	private TilePortal()
	{
		mTileObjectType = TileObjectType.Portal;
	}

	void Start()
	{
		mTileObjectType = TileObjectType.Portal;
	}

	public override bool OnClick()
	{
		if(Player.GetInstance().SetTargetTile(this.mParentTile.gameObject, true, false))
		{
			if(mbPortalOpened == false)
			{
				mbPortalOpened = true;
				Labyrinth.GetInstance().mbJumpToMonsterHouse = true;
				Destroy(this.gameObject);
			}
		}
		
		return true;
	}
}
