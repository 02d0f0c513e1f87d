/*
 * Builds and runs a labyrinth exit. OnCreate points the arrow sprite along the parent tile's
 * direction. It then either places an enemy on the tile, hides the arrow while the player lacks
 * the key, or opens the exit, and adds an ornament described by the first tileset's properties.
 * EnableStairs widens the tile's collider toward the exit, starts the arrow bobbing and schedules
 * RemoveBorder. RemoveBorder opens the labyrinth border once and sets whether the tile is
 * pathable. OnClick only acts after that border is gone, and it either starts the move to the next
 * floor or triggers the monster-house reset.
 */
using UnityEngine;
using System.Collections.Generic;
using Direction = DirectionEnum;

public class StairsDown : TileObject
{
	public GameObject mStairsSprite;
	private bool mbActivated = false;
	public bool mbBorderRemoved = false;
	
	StairsDown()
	{
		mTileObjectType = TileObjectType.StairsDown;
	}
	
	public override void OnCreate(Tile inParentTileObject)
	{
		base.OnCreate(inParentTileObject);	
		// The world z is set to -200 first. The local position is then set to the same z, which
		// overrides it.
		float z = -200f;
		transform.position = new Vector3(transform.position.x, transform.position.y, z);
		
		Vector3 pos = new Vector3(transform.localPosition.x, transform.localPosition.y, z);
		transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, z);
		transform.localScale = new Vector3(1f, 1f, 1f);
		
		mTileObjectType = TileObjectType.StairsDown;
		
		// Any direction other than Left gets the right-facing arrow first; the Up and Down blocks
		// below then replace it and shift the exit 30 local units, for example y 100 becomes 130
		// for Up.
		if (inParentTileObject.direction == (int)Direction.Left)
			mStairsSprite.GetComponent<UISprite>().spriteName = "ExitCursor_Left";
		else
			mStairsSprite.GetComponent<UISprite>().spriteName = "ExitCursor_Right";
		
		
		if (inParentTileObject.direction == (int)Direction.Up)
		{
			pos.y += 30f;
			transform.localPosition = pos;
			mStairsSprite.GetComponent<UISprite>().spriteName = "ExitCursor_Up";
		}
		
		if (inParentTileObject.direction == (int)Direction.Down)
		{
			pos.y -= 30f;
			transform.localPosition = pos;
			mStairsSprite.GetComponent<UISprite>().spriteName = "ExitCursor_Down";
		}
		
		// When the tile data's m is above -1, an enemy is created on this tile and moved 10 units
		// forward in z so it draws over the exit, and the arrow stays hidden.
		if (mParentTile.mTileData.m > -1)
		{
			GameObject go = TileObjectFactory.GetInstance().CreateTileObjectFromType(mParentTile, TileObjectType.Enemy, false);
      Vector3 tempPos = go.transform.localPosition;
      tempPos.z -= 10;
      go.transform.localPosition = tempPos;
			mStairsSprite.SetActive(false);
			mTileObjectType = TileObjectType.StairsDown;
		}
		else if (!Player.GetInstance().mbHasKey)
		{
			mStairsSprite.SetActive(false);
		}
		else
		{
			EnableStairs();
		}

		TileMapManager tilemapManager = TileMapManager.GetInstance();
		if (tilemapManager.tilesets[0].properties.ContainsKey("ExitOrnamentTile"))
		{
			string ornamentName = tilemapManager.tilesets[0].properties["ExitOrnamentTile"];
			int ornamentGID = tilemapManager.tilesets[0].GetGIDWithKeyValue("OrnamentName", ornamentName);
			int width = 1;
			int height = 1;
			// Dimensions is read as "width,height", so "2,3" gives 2 by 3; without it the ornament
			// is 1 by 1.
			if (tilemapManager.tilesets[0].tileProperties[ornamentGID].ContainsKey("Dimensions"))
			{
				string[] dimensions = tilemapManager.tilesets[0].tileProperties[ornamentGID]["Dimensions"].Split(new char[]{','});
				width = int.Parse(dimensions[0]);
				height = int.Parse(dimensions[1]);
			}
			
			float ornamentOffsetX = 0f; 
			float ornamentOffsetY = 0f;
			float ornamentOffsetZ = 0f;
			if (tilemapManager.tilesets[0].properties.ContainsKey("ExitOrnamentZ"))
				ornamentOffsetZ = float.Parse(tilemapManager.tilesets[0].properties["ExitOrnamentZ"]);
			
			if (tilemapManager.tilesets[0].properties.ContainsKey("RelativeExitOrnamentPosition"))
			{
				string[] relativeOffset = tilemapManager.tilesets[0].properties["RelativeExitOrnamentPosition"].Split(new char[]{','});
				ornamentOffsetX = float.Parse(relativeOffset[0]);
				ornamentOffsetY = float.Parse(relativeOffset[1]);
			}
			
			GameObject go = tilemapManager.GenerateObjectFromGID(ornamentGID, width, height, true);
			go.name = "OrnamentTile";
			go.transform.parent = this.transform;
			go.transform.localScale = new Vector3(1f, 1f, 1f);
			// The ornament sits at (-40, 30) plus the configured offsets. Its z is -col - 0.1 plus
			// ExitOrnamentZ, so column 4 with no offset gives -4.1.
			go.transform.localPosition = new Vector3(-40 + ornamentOffsetX, 30 + ornamentOffsetY, -mParentTile.col - (0.1f) + ornamentOffsetZ);		
		}
	}
	
	public void EnableStairs(bool inbForce = false)
	{
		// inbForce lets a caller open the exit even when the player has no key.
		if (!Player.GetInstance().mbHasKey && !inbForce)
		{
			return;
		}
		
		BoxCollider collider = (BoxCollider)mParentTile.collider;
		
		mStairsSprite.SetActive(true);
		Vector3 center = new Vector3(0, 0, 0);
		Vector3 dimensions = new Vector3(1, 1, 1);
    
		// The collider is shifted 0.25 toward the exit and grown to 1.25 on that axis. For Right
		// it spans -0.375 to 0.875 on x. A direction matching none of the four leaves a unit box
		// centered at zero and no arrow motion.
		if (mParentTile.direction == (int)Direction.Right)
		{
			center = new Vector3(0.25f, 0, 0);
			dimensions = new Vector3(1.25f, 1, 1);
			iTween.MoveTo(mStairsSprite.gameObject, iTween.Hash("x", 25f, "isLocal", true, "time", 0.75f, "easeType", iTween.EaseType.easeInOutSine, "looptype", iTween.LoopType.pingPong));
		}
		else if (mParentTile.direction == (int)Direction.Left)
		{
			center = new Vector3(-0.25f, 0, 0);
			dimensions = new Vector3(1.25f, 1, 1);
			iTween.MoveTo(mStairsSprite.gameObject, iTween.Hash("x", -25f, "isLocal", true, "time", 0.75f, "easeType", iTween.EaseType.easeInOutSine, "looptype", iTween.LoopType.pingPong));
		}
		else if (mParentTile.direction == (int)Direction.Up)
		{
			center = new Vector3(0, 0.25f, 0);
			dimensions = new Vector3(1, 1.25f, 1);
			iTween.MoveTo(mStairsSprite.gameObject, iTween.Hash("y", 25f, "isLocal", true, "time", 0.75f, "easeType", iTween.EaseType.easeInOutSine, "looptype", iTween.LoopType.pingPong));
		}
		else if (mParentTile.direction == (int)Direction.Down)
		{
			center = new Vector3(0, -0.25f, 0);
			dimensions = new Vector3(1, 1.25f, 1);
			iTween.MoveTo(mStairsSprite.gameObject, iTween.Hash("y", -25f, "isLocal", true, "time", 0.75f, "easeType", iTween.EaseType.easeInOutSine, "looptype", iTween.LoopType.pingPong));
		}
		
		collider.center = center;
		collider.size = dimensions;

    Tile tile = mParentTile.GetComponent<Tile>();
    TopUIEffectController.GetInstance().ShowOpenExitStarEffect(tile, center * 0.8f);

    // Each call schedules its own RemoveBorder, 0.55 s after the star effect starts.
    Invoke("RemoveBorder", 0.55f);
	}
	
	void RemoveBorder()
	{
		Tile tile = mParentTile.GetComponent<Tile>();
		// mbBorderRemoved makes the border removal happen once, while pathability below is worked
		// out again on every call.
		if (!mbBorderRemoved)
		{
			mbBorderRemoved = true;
			Labyrinth.GetInstance().RemoveBorder(tile.row, tile.col, tile.direction);
		}
    
		List<GameObject> path = Labyrinth.GetInstance().GetClosestPath(Player.GetInstance().GetCurrentTile().gameObject, parentTile.gameObject);
		// Standing on the exit tile counts as reachable even when the path search returns nothing.
		if ((path != null && path.Count > 0) || Player.GetInstance().GetCurrentTile() == mParentTile)
		{
			SetPathable(true);
		}
		else
		{
			SetPathable(false);
		}
	}
	
	public override bool OnClick()
	{
		// Clicks are refused after activation, before the border opens, and while the labyrinth is
		// busy or not in its idle game state.
		if (mbActivated || !mbBorderRemoved || Labyrinth.GetInstance().mbActioning || Labyrinth.GetInstance().gameState != GameState.None)
			return false;
		
		// With other objects on the tile, the exit is usable only if the first chest found is
		// already open; any other mix blocks the click.
		if (mParentTile.numTileObjects > 1)
		{
			if (mParentTile.GetObjectsOfType(TileObjectType.Chest).Count > 0
				&& mParentTile.GetObjectsOfType(TileObjectType.Chest)[0].GetComponent<TileChest>().mbIsOpen)
			{
        // continue
      }
			else
			{
				return false;
			}
		}

    // Without the key, or while the gatekeeper animation plays, the player is only sent to the
    // tile and the click reports false.
    if (!Player.GetInstance().mbHasKey || mParentTile.GetComponent<GateKeeperEffectController>().mbPlayingAnimation)
		{
			Player.GetInstance().SetTargetTile(mParentTile.gameObject, true, true);
			return false;
		}


    else
    {
			if (Player.GetInstance().GetCurrentTile() != mParentTile)
			{
				List<GameObject> path = Labyrinth.GetInstance().GetClosestPath(Player.GetInstance().GetCurrentTile().gameObject, mParentTile.gameObject);
        // No walkable path found
				if (path == null || path.Count == 0)
					return false;
			} // if (current != parent)
    } // else (mbHasKey)

  
    // On a normal floor this raises the floor number, sets the walking flags and marks the exit
    // activated. In a monster house the reset flag is set only if SetTargetTile accepts the move,
    // and mbActivated stays false. Both branches return true.
    if (!Labyrinth.GetInstance().mbIsMonsterHouse && Labyrinth.GetInstance().gameState != GameState.PlayerMoving)
    {
      Player.GetInstance().floorNumber ++;
      Player.GetInstance().walking = true;
      Player.GetInstance().movingNextFloor = true;
      Player.GetInstance().SetTargetTile(mParentTile.gameObject, false, false);
      mbActivated = true;

      mStairsSprite.SetActive(false);
    }
    else if (Player.GetInstance().SetTargetTile(mParentTile.gameObject, false, false))
    {
      Labyrinth labyrinth = Labyrinth.GetInstance();
      labyrinth.mbResetFromMonsterHouse = true;

      mStairsSprite.SetActive(false);
    }
    
    return true;
  }
}
