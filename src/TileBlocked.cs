/*
 * Builds and maintains the visuals of a blocked labyrinth tile: a wall ("W"), a "CB" tile, or
 * another blocked tile with fixed art from the first tileset. Start marks the parent tile blocked
 * and sets depth by column. For walls and "CB" tiles it computes neighbour flags through
 * UpdateSurroundingTileCorners, which also refreshes matching neighbours and clears
 * mbGeneratedWalls. Update then waits until TileMapManager reports generated meshes and calls
 * RefreshTileSprite, which rebuilds child sprites, ornaments and SpriteStudio prefabs from tileset
 * GIDs chosen by those flags. Neighbouring walls share edge variant numbers through
 * mRandomLeftEdgeNum and mRandomRightEdgeNum so their joins match.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TileBlocked : TileObject
{
	/// <summary>
	/// Set in Start when the tile data type is "W"; Update and RefreshTileSprite use it to decide
	/// whether wall art is built.
	/// </summary>
	public bool mbIsWall;
	/// <summary>
	/// False means the sprite must be rebuilt; UpdateSurroundingTileCorners clears it and Update
	/// sets it after RefreshTileSprite runs.
	/// </summary>
	public bool mbGeneratedWalls;
	/// <summary>
	/// Variant number of this tile's left-side edge, -1 until RefreshTileSprite's strip branch
	/// picks one; the neighbour at row - 1 copies it for its right side so the shared join matches.
	/// </summary>
	public int mRandomLeftEdgeNum=-1;
	/// <summary>
	/// Variant number of this tile's right-side edge, -1 until chosen; the neighbour at row + 1
	/// copies it for its left side.
	/// </summary>
	public int mRandomRightEdgeNum=-1;
	/// <summary>
	/// Bit flags for which neighbouring directions hold a matching blocked tile or the grid border;
	/// row is the horizontal axis (row - 1 is Left) and col the vertical one (col + 1 is Lower).
	/// </summary>
	public TileCornerFlags mTileCornerFlags;
	/// <summary>
	/// SpriteStudio instances are parented to this tile's parent, not to this object, so
	/// RefreshTileSprite's child cleanup misses them; this list is how they are destroyed before
	/// new ones are made.
	/// </summary>
	private List<GameObject> mSpriteStudioPrefabs = new List<GameObject>();
	
	private TileBlocked()
	{
		mTileObjectType = TileObjectType.Blocked;
	}
	
	// Use this for initialization
	void Start ()
	{
		gameObject.isStatic = true;
		mTileObjectType = TileObjectType.Blocked;
		// Adds the Blocked bit without clearing the tile's other state bits.
		mParentTile.GetComponent<Tile>().tileState |= TileState.Blocked;
		
		transform.localScale = new Vector3(1f,1f,1f);
		
		// Each column gets its own depth layer: z = -30 - col, so col 3 gives -33.
		Vector3 loc = transform.localPosition;
		loc.z = -30f-mParentTile.col;
		transform.localPosition = loc;
		
		// Walls start with empty flags that UpdateSurroundingTileCorners fills; the 130x140 scale
		// holds only until RefreshTileSprite resets it to 1 when it builds pieces.
		if(mParentTile.GetComponent<Tile>().mTileData.t!=null && mParentTile.GetComponent<Tile>().mTileData.t.Equals("W"))
		{
			mTileCornerFlags = TileCornerFlags.None;
			transform.localScale = new Vector3(130f,140f,1f);
			mbIsWall = true;
			
			UpdateSurroundingTileCorners();
			
			FogController fogController = Labyrinth.GetInstance().mFogController;
			if(fogController)
			{
				// Activates fog at (row, col + 1) when a FogController exists; the col < 5 test
				// keeps col + 1 inside columns 0 to 5, the range the border checks in
				// UpdateSurroundingTileCorners use.
				if(mParentTile.col<5)
				{
					fogController.ActivateUpperFog(mParentTile.row,mParentTile.col+1);
				}
			}
			
			// With tile-based walls the column-based depth is replaced by a fixed z: 0 with
			// tile-based edges, otherwise -2.1.
			if(TileMapManager.GetInstance().tilesets[0].tileBasedWalls)
			{
				Vector3 l = transform.localPosition;
				if(TileMapManager.GetInstance().tilesets[0].tileBasedEdges)
				{
					l.z = 0f;
				}
				else
				{
					l.z = -2.1f;
				}
				
				transform.localPosition = l;
			}
		}
		else
		{
			// Clearing mbGeneratedWalls lets Update rebuild "CB" tiles; other non-wall tiles never
			// pass Update's test and keep the art made here.
			TileMapManager gTileMapManager = TileMapManager.GetInstance();
			
			mbGeneratedWalls = false;
			
			int theGIDId = 0;
			// "CB" tiles compute flags and use the UpperLeftTileEdge GID only as the lookup key
			// for a SpriteStudio prefab below; their sprites come later from RefreshTileSprite.
			if(mParentTile.GetComponent<Tile>().mTileData.t.Equals("CB"))
			{
				UpdateSurroundingTileCorners();
				
				mbGeneratedWalls = false;
				
				theGIDId = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType","UpperLeftTileEdge");
				
				if(TileMapManager.GetInstance().tilesets[0].tileBasedWalls)
				{
					if(TileMapManager.GetInstance().tilesets[0].tileBasedEdges)
					{
						// Sets z to -29 for every column, replacing -30 - col; x and y stay as
						// read at the start of Start.
						loc.z = -29f;
						transform.localPosition = loc;
					}
				}
			}
			else
			{
				// Other blocked tiles get one 2x2 object from the tileset's blocked GID, shifted
				// 58 left, plus any ornament chain that GID names, shifted by the same 58.
				theGIDId = gTileMapManager.tilesets[0].mBlockedGID;
				
				GameObject theGO = gTileMapManager.GenerateObjectFromGID(theGIDId,2,2);
				theGO.transform.parent = transform;
				theGO.transform.localPosition = new Vector3(-58f,0f,27f);
				theGO.transform.localScale = new Vector3(1f,1f,1f);
				
				GameObject ornamentTile = GenerateOrnamentTile(theGIDId);
				if(ornamentTile!=null)
				{
					ornamentTile.transform.localPosition = new Vector3(ornamentTile.transform.localPosition.x-58f,ornamentTile.transform.localPosition.y,ornamentTile.transform.localPosition.z);
					ornamentTile.transform.localScale = new Vector3(1f,1f,1f);
				}
			}
			
			for(int i=0; i<mSpriteStudioPrefabs.Count;i++)
			{
				Destroy(mSpriteStudioPrefabs[i]);
			}
			
			mSpriteStudioPrefabs.Clear();
			
			// The prefab is looked up by the GID chosen above and moved onto this tile's x and y;
			// its z stays as GenerateSpriteStudioPrefab set it.
			GameObject spriteStudioGO = GenerateSpriteStudioPrefab(theGIDId);
			if(spriteStudioGO!=null)
			{
				Vector3 loc2 = transform.localPosition;
				spriteStudioGO.transform.localPosition = new Vector3(loc2.x, loc2.y, spriteStudioGO.transform.localPosition.z);
				
				mSpriteStudioPrefabs.Add(spriteStudioGO);
			}
		}
	}
	
	/// <summary>
	/// Meshes are assets that are not freed with their GameObject, so each direct child's mesh is
	/// destroyed here; only direct children with a MeshFilter are covered.
	/// </summary>
	void OnDestroy()
	{
		for(int i=0;i<transform.childCount;i++)
		{
			if(transform.GetChild(i).GetComponent<MeshFilter>()!=null)
			{
				Destroy (transform.GetChild(i).GetComponent<MeshFilter>().mesh);
			}
		}
	}
	
	/// <summary>
	/// Blocked tiles do not handle clicks, so false is always returned.
	/// </summary>
	public override bool OnClick()
	{
		return false;
	}
	
	/// <summary>
	/// Recomputes mTileCornerFlags from the surrounding tiles and the grid border. A neighbour
	/// counts only when its tile data has the same type as this tile, it is open and it holds a
	/// Blocked object. With inbSelfOnly false each such neighbour also recomputes its own flags
	/// with inbSelfOnly true, so the update reaches one ring and stops there. Clearing
	/// mbGeneratedWalls at the end makes Update rebuild this tile, and each touched neighbour
	/// clears its own flag too.
	/// </summary>
	public void UpdateSurroundingTileCorners(bool inbSelfOnly = false)
	{
		Tile targetTile = mParentTile.GetComponent<Tile>();
		
		List<GameObject> theTiles = Labyrinth.GetInstance().GetSurroundingTiles(targetTile.row,targetTile.col,false);
		
		mTileCornerFlags = TileCornerFlags.None;
		for(int i=0;i<theTiles.Count;i++)
		{
			Tile t = theTiles[i].GetComponent<Tile>();
			
			if(t.mTileData!=null && t.mTileData.t.Equals(mParentTile.mTileData.t) && t.open && t.GetObjectsOfType(TileObjectType.Blocked).Count>0)
			{
				if(!inbSelfOnly)
				{
					t.GetObjectsOfType(TileObjectType.Blocked)[0].GetComponent<TileBlocked>().UpdateSurroundingTileCorners(true);
				}
				
				// Orthogonal neighbours set one side flag: larger row is Right, smaller row Left,
				// larger col Lower, and the remaining case Upper.
				if(t.row==targetTile.row || t.col==targetTile.col)
				{
					if(t.row>targetTile.row)
					{
						mTileCornerFlags |= TileCornerFlags.Right;
					}
					else if(t.row<targetTile.row)
					{
						mTileCornerFlags |= TileCornerFlags.Left;
					}
					else if(t.col>targetTile.col)
					{
						mTileCornerFlags |= TileCornerFlags.Lower;
					}
					else
					{
						mTileCornerFlags |= TileCornerFlags.Upper;
					}
				}
				else
				{
					// Diagonals combine both axes; for this tile at (2,3), a neighbour at (3,4)
					// sets LowerRight and one at (1,2) falls to UpperLeft.
					if(t.row>targetTile.row && t.col>targetTile.col)
					{
						mTileCornerFlags |= TileCornerFlags.LowerRight;
					}
					else if(t.row>targetTile.row && t.col<targetTile.col)
					{
						mTileCornerFlags |= TileCornerFlags.UpperRight;
					}
					else if(t.row<targetTile.row && t.col>targetTile.col)
					{
						mTileCornerFlags |= TileCornerFlags.LowerLeft;
					}
					else
					{
						mTileCornerFlags |= TileCornerFlags.UpperLeft;
					}
				}
			}
		}
		
		// Except for "CB" tiles the grid edge counts as wall: rows 0 and 4 and cols 0 and 5 set
		// the side and both corners beside it, so a wall at (0,0) gets Left, Upper, UpperLeft,
		// LowerLeft and UpperRight.
		if(!mParentTile.GetComponent<Tile>().mTileData.t.Equals("CB"))
		{
			if(mParentTile.row==0)
			{
				mTileCornerFlags |= TileCornerFlags.Left;
				mTileCornerFlags |= TileCornerFlags.UpperLeft;
				mTileCornerFlags |= TileCornerFlags.LowerLeft;
			}
			
			if(mParentTile.row==4)
			{
				mTileCornerFlags |= TileCornerFlags.Right;
				mTileCornerFlags |= TileCornerFlags.UpperRight;
				mTileCornerFlags |= TileCornerFlags.LowerRight;
			}
			
			if(mParentTile.col==0)
			{
				mTileCornerFlags |= TileCornerFlags.Upper;
				mTileCornerFlags |= TileCornerFlags.UpperLeft;
				mTileCornerFlags |= TileCornerFlags.UpperRight;
			}
			
			if(mParentTile.col==5)
			{
				mTileCornerFlags |= TileCornerFlags.Lower;
				mTileCornerFlags |= TileCornerFlags.LowerLeft;
				mTileCornerFlags |= TileCornerFlags.LowerRight;
			}
		}
		
		mbGeneratedWalls = false;
	}
	
	void Update()
	{
		// Rebuilds once per reset of mbGeneratedWalls, and only for walls and "CB" tiles; until
		// TileMapManager.mbGeneratedMeshes is true the flag stays false and the check repeats each
		// frame.
		if(!mbGeneratedWalls)
		{
			if(mbIsWall || mParentTile.mTileData.t.Equals("CB"))
			{
				if(TileMapManager.GetInstance().mbGeneratedMeshes)
				{
					RefreshTileSprite();
					
					mbGeneratedWalls = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Spawns the ornament that the GID's OrnamentTile property names, found through the
	/// OrnamentName property. Size comes from the ornament's Dimensions "w,h" (default 1x1), the
	/// offset from the source GID's RelativeOrnamentPosition "x,y" and OrnamentZ. Position is (-40
	/// + x, 30 + y, -col - 0.1 + z): at col 2 with "10,-5" and 0.5 this gives (-30, 25, -1.6). The
	/// ornament's own ornament is then made in turn, so a chain ends at a GID without OrnamentTile;
	/// only the first object is returned for callers to shift. Returns null when the GID has no
	/// ornament.
	/// </summary>
	private GameObject GenerateOrnamentTile(int inGID)
	{
		TileMapManager gTileMapManager = TileMapManager.GetInstance();
		
		if(gTileMapManager.tilesets[0].tileProperties.ContainsKey(inGID) && gTileMapManager.tilesets[0].tileProperties[inGID].ContainsKey("OrnamentTile"))
		{
			string theOrnamentName = gTileMapManager.tilesets[0].tileProperties[inGID]["OrnamentTile"];
			
			int theOrnamentGID = gTileMapManager.tilesets[0].GetGIDWithKeyValue("OrnamentName",theOrnamentName);
			
			int width = 1;
			int height = 1;
			
			if(gTileMapManager.tilesets[0].tileProperties.ContainsKey(theOrnamentGID) && gTileMapManager.tilesets[0].tileProperties[theOrnamentGID].ContainsKey("Dimensions"))
			{
				// Dimensions must be two comma-separated integers; int.Parse throws on anything
				// else.
				string[] dimensions = gTileMapManager.tilesets[0].tileProperties[theOrnamentGID]["Dimensions"].Split(',');
				width = int.Parse(dimensions[0]);
				height = int.Parse(dimensions[1]);
			}
			
			float relativeOrnamentPositionX = 0f;
			float relativeOrnamentPositionY = 0f;
			float ornamentZ = 0f;
			if(gTileMapManager.tilesets[0].tileProperties[inGID].ContainsKey("OrnamentZ"))
			{
				ornamentZ = float.Parse(gTileMapManager.tilesets[0].tileProperties[inGID]["OrnamentZ"]);
			}
			
			if(gTileMapManager.tilesets[0].tileProperties[inGID].ContainsKey("RelativeOrnamentPosition"))
			{
				string[] values = gTileMapManager.tilesets[0].tileProperties[inGID]["RelativeOrnamentPosition"].Split(',');
				relativeOrnamentPositionX = float.Parse(values[0]);
				relativeOrnamentPositionY = float.Parse(values[1]);
			}
			
			GameObject theOrnamentGO = TileMapManager.GetInstance().GenerateObjectFromGID(theOrnamentGID,width,height);
			theOrnamentGO.name = "OrnamentTile";
			theOrnamentGO.transform.parent = transform;
			theOrnamentGO.transform.localScale = new Vector3(1f,1f,1f);
			theOrnamentGO.transform.localPosition = new Vector3(-40f+relativeOrnamentPositionX,30f+relativeOrnamentPositionY,-mParentTile.col-0.1f+ornamentZ);
			
			GenerateOrnamentTile(theOrnamentGID);
			
			return theOrnamentGO;
		}
		
		return null;
	}
	
	/// <summary>
	/// Loads and instantiates the resource path in the GID's SpriteStudioPrefab property, returning
	/// null if the property is missing or the load gives null. The instance becomes a sibling of
	/// this tile under the same parent, at this tile's local x and y, with z from
	/// SpriteStudioPrefabZ or -2 by default. Every caller adds the result to mSpriteStudioPrefabs.
	/// </summary>
	private GameObject GenerateSpriteStudioPrefab(int inGID)
	{
		TileMapManager gTileMapManager = TileMapManager.GetInstance();
		
		if(gTileMapManager.tilesets[0].tileProperties.ContainsKey(inGID) && gTileMapManager.tilesets[0].tileProperties[inGID].ContainsKey("SpriteStudioPrefab"))
		{
			UnityEngine.Object prefabObj = FileUtility.LoadResource(gTileMapManager.tilesets[0].tileProperties[inGID]["SpriteStudioPrefab"]);
			
			if(prefabObj!=null)
			{
				GameObject theSpriteStudioGO = Instantiate(prefabObj) as GameObject;
				
				theSpriteStudioGO.transform.parent = transform.parent;
				
				Vector3 loc = transform.localPosition;
				
				if(gTileMapManager.tilesets[0].tileProperties[inGID].ContainsKey("SpriteStudioPrefabZ"))
				{
					loc.z = float.Parse(gTileMapManager.tilesets[0].tileProperties[inGID]["SpriteStudioPrefabZ"].ToString());
				}
				else
				{
					loc.z = -2f;
				}
				
				// With SpriteStudioPrefabRandomStartFrame present, the animation is reset and
				// played from a random frame between the sprite's start and end frames, so
				// instances placed together do not run in step.
				if(gTileMapManager.tilesets[0].tileProperties[inGID].ContainsKey("SpriteStudioPrefabRandomStartFrame"))
				{
					SsSprite spriteStudioSprite = theSpriteStudioGO.GetComponent<SsSprite>();
					
					float startFrame = UnityEngine.Random.Range(spriteStudioSprite.StartFrame,spriteStudioSprite.EndFrame);
					
					spriteStudioSprite.ResetAnimationStatus();
					spriteStudioSprite.AnimFrame = startFrame;
					
					spriteStudioSprite.Play();
				}
				
				theSpriteStudioGO.transform.localPosition = loc;
				theSpriteStudioGO.transform.localScale = new Vector3(1f,1f,1f);
				
				return theSpriteStudioGO;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Discards every child and rebuilds the tile's sprites. Tile-based walls and "CB" tiles get a
	/// 2x2 grid of quarter pieces chosen by mTileCornerFlags, with extra border strips for walls on
	/// the grid edge. Other tiles get vertical three-piece strips whose edge variants are matched
	/// to their neighbours. Ornaments and SpriteStudio prefabs for the chosen GIDs are recreated as
	/// part of the rebuild.
	/// </summary>
	public void RefreshTileSprite()
	{
		// Iterates from the last child down because DestroyImmediate removes each child at once,
		// which would shift the indices of a forward loop.
		for(int oldChildIndex=transform.childCount-1; oldChildIndex>=0;oldChildIndex--)
		{
			DestroyImmediate(transform.GetChild(oldChildIndex).gameObject);
		}
		
		TileMapManager gTileMapManager = TileMapManager.GetInstance();
		
		if((gTileMapManager.tilesets[0].tileBasedWalls && mbIsWall) || mParentTile.mTileData.t.Equals("CB"))
		{
			// Slots hold GIDs as [0,0] upper-left, [0,1] lower-left, [1,0] upper-right and [1,1]
			// lower-right quarter, matching the default keys assigned below.
			int[,] theGIDArray = new int[2,2];
			
			string upperLeftTileEdgeIndexKey = "UpperLeftTileEdge";
			string lowerLeftTileEdgeIndexKey = "LowerLeftTileEdge";
			string upperRightTileEdgeIndexKey = "UpperRightTileEdge";
			string lowerRightTileEdgeIndexKey = "LowerRightTileEdge";
			
			string upperRightTileCornerEdgeIndexKey = "UpperRightCornerTileEdge";
			string lowerRightTileCornerEdgeIndexKey = "LowerRightCornerTileEdge";
			string upperLeftTileCornerEdgeIndexKey = "UpperLeftCornerTileEdge";
			string lowerLeftTileCornerEdgeIndexKey = "LowerLeftCornerTileEdge";
			
			string rightTileEdgeIndexKey = "RightTileEdge";
			string leftTileEdgeIndexKey = "LeftTileEdge";
			string bottomTileEdgeIndexKey = "BottomTileEdge";
			string topTileEdgeIndexKey = "TopTileEdge";
			
			string centerTileEdgeIndexKey = "CenterTileEdge";
			// Counts numbered variants. If "UpperLeftTileEdge1" and "UpperLeftTileEdge2" exist,
			// the loop stops at variantCount = 3 and each key gets a suffix from 0 to 2, with the upper
			// bound excluded. The suffix-0 keys must then exist. With no numbered variants, variantCount
			// stays 1 and the keys stay unsuffixed.
			int variantCount = 1;
			string currKey = "UpperLeftTileEdge"+variantCount;
			while(gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",currKey)!=0)
			{
				variantCount++;
				currKey = "UpperLeftTileEdge"+variantCount;
			}
			if(variantCount>1)
			{
				int rn = 0;
				rn = UnityEngine.Random.Range(0,variantCount);
				upperLeftTileEdgeIndexKey += rn;
				rn = UnityEngine.Random.Range(0,variantCount);
				lowerLeftTileEdgeIndexKey += rn;
				rn = UnityEngine.Random.Range(0,variantCount);
				upperRightTileEdgeIndexKey += rn;
				rn = UnityEngine.Random.Range(0,variantCount);
				lowerRightTileEdgeIndexKey += rn;
				
				rn = UnityEngine.Random.Range(0,variantCount);
				upperRightTileCornerEdgeIndexKey += rn;
				rn = UnityEngine.Random.Range(0,variantCount);
				lowerRightTileCornerEdgeIndexKey += rn;
				rn = UnityEngine.Random.Range(0,variantCount);
				upperLeftTileCornerEdgeIndexKey += rn;
				rn = UnityEngine.Random.Range(0,variantCount);
				lowerLeftTileCornerEdgeIndexKey += rn;
				
				rn = UnityEngine.Random.Range(0,variantCount);
				rightTileEdgeIndexKey += rn;
				rn = UnityEngine.Random.Range(0,variantCount);
				leftTileEdgeIndexKey += rn;
				rn = UnityEngine.Random.Range(0,variantCount);
				bottomTileEdgeIndexKey += rn;
				rn = UnityEngine.Random.Range(0,variantCount);
				topTileEdgeIndexKey += rn;
				
				rn = UnityEngine.Random.Range(0,variantCount);
				centerTileEdgeIndexKey += rn;
			}
			
			theGIDArray[0,0] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",upperLeftTileEdgeIndexKey);
			theGIDArray[0,1] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",lowerLeftTileEdgeIndexKey);
			theGIDArray[1,0] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",upperRightTileEdgeIndexKey);
			theGIDArray[1,1] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",lowerRightTileEdgeIndexKey);
			
			// These checks run in order and later ones overwrite earlier ones. A side flag sets
			// the two quarters on that side, two adjacent sides set their shared quarter to a
			// corner piece, and the diagonal between them sets it to the center piece. With Upper,
			// Left and UpperLeft, [0,0] goes from UpperLeftTileEdge to RightTileEdge,
			// BottomTileEdge, LowerRightCornerTileEdge and finally CenterTileEdge.
			if((mTileCornerFlags&TileCornerFlags.Lower) != 0)
			{
				theGIDArray[0,1] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",rightTileEdgeIndexKey);
				theGIDArray[1,1] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",leftTileEdgeIndexKey);
			}
			if((mTileCornerFlags&TileCornerFlags.Upper) != 0)
			{
				theGIDArray[0,0] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",rightTileEdgeIndexKey);
				theGIDArray[1,0] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",leftTileEdgeIndexKey);
			}
			// For non-"CB" tiles, row 0 and row 4 count as Left and Right here whatever the flags
			// hold.
			if((mTileCornerFlags&TileCornerFlags.Left) != 0 || (mParentTile.row==0 && !mParentTile.mTileData.t.Equals("CB")))
			{
				theGIDArray[0,0] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",bottomTileEdgeIndexKey);
				theGIDArray[0,1] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",topTileEdgeIndexKey);
			}
			if((mTileCornerFlags&TileCornerFlags.Right) != 0 || (mParentTile.row==4 && !mParentTile.mTileData.t.Equals("CB")))
			{
				theGIDArray[1,0] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",bottomTileEdgeIndexKey);
				theGIDArray[1,1] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",topTileEdgeIndexKey);
			}
			
			if((mTileCornerFlags&TileCornerFlags.Lower) != 0 && (mTileCornerFlags&TileCornerFlags.Left) != 0)
			{
				theGIDArray[0,1] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",upperRightTileCornerEdgeIndexKey);
			}
			
			if((mTileCornerFlags&TileCornerFlags.Upper) != 0 && (mTileCornerFlags&TileCornerFlags.Left) != 0)
			{
				theGIDArray[0,0] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",lowerRightTileCornerEdgeIndexKey);
			}
			
			if((mTileCornerFlags&TileCornerFlags.Lower) != 0 && (mTileCornerFlags&TileCornerFlags.Right) != 0)
			{
				theGIDArray[1,1] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",upperLeftTileCornerEdgeIndexKey);
			}
			
			if((mTileCornerFlags&TileCornerFlags.Upper) != 0 && (mTileCornerFlags&TileCornerFlags.Right) != 0)
			{
				theGIDArray[1,0] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",lowerLeftTileCornerEdgeIndexKey);
			}
			
			
			if((mTileCornerFlags&TileCornerFlags.Lower) != 0 && (mTileCornerFlags&TileCornerFlags.Left) != 0 && (mTileCornerFlags&TileCornerFlags.LowerLeft) != 0)
			{
				theGIDArray[0,1] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",centerTileEdgeIndexKey);
			}
			
			if((mTileCornerFlags&TileCornerFlags.Upper) != 0 && (mTileCornerFlags&TileCornerFlags.Left) != 0 && (mTileCornerFlags&TileCornerFlags.UpperLeft) != 0)
			{
				theGIDArray[0,0] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",centerTileEdgeIndexKey);
			}
			
			if((mTileCornerFlags&TileCornerFlags.Lower) != 0 && (mTileCornerFlags&TileCornerFlags.Right) != 0 && (mTileCornerFlags&TileCornerFlags.LowerRight) != 0)
			{
				theGIDArray[1,1] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",centerTileEdgeIndexKey);
			}
			
			if((mTileCornerFlags&TileCornerFlags.Upper) != 0 && (mTileCornerFlags&TileCornerFlags.Right) != 0 && (mTileCornerFlags&TileCornerFlags.UpperRight) != 0)
			{
				theGIDArray[1,0] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",centerTileEdgeIndexKey);
			}
			
			GameObject edgeObject = TileMapManager.GetInstance().GenerateObjectFromGIDArray(theGIDArray);
			transform.localScale = new Vector3(1f,1f,1f);
			edgeObject.transform.parent = transform;
			
			// "CB" pieces sit at z 26 and others at z 0 in this object's space; both are shifted
			// 47 left.
			if(mParentTile.mTileData.t.Equals("CB"))
			{
				edgeObject.transform.localPosition = new Vector3(-47f,0f,26f);
			}
			else
			{
				edgeObject.transform.localPosition = new Vector3(-47f,0f,0f);
			}
			
			edgeObject.transform.localScale = new Vector3(1f,1f,1f);
			
			if(mParentTile.mTileData.t.Equals("CB"))
			{
				// "CB" tiles rebuild their ornaments and SpriteStudio prefabs per quarter, so
				// earlier instances are destroyed first.
				for(int i=0; i<mSpriteStudioPrefabs.Count;i++)
				{
					Destroy(mSpriteStudioPrefabs[i]);
				}
				
				mSpriteStudioPrefabs.Clear();
				
				for(int i=0; i<2;i++)
				{
					for(int j=0; j<2;j++)
					{
						int gid = theGIDArray[i,j];
						
						GameObject ornamentTile = GenerateOrnamentTile(gid);
						
						// Each quarter's ornament moves to the quarter offset (-58 + 58i, -58j)
						// plus its own relative offset; adding 40 and subtracting 30 removes
						// GenerateOrnamentTile's base, and its z is kept. With i = 1, j = 1 and no
						// relative position this gives x 0 and y -58.
						Vector3 loc = new Vector3(0f,0f,0f);
						loc.x = -58f+(58f*i);
						loc.y = -(58f*j);
						if(ornamentTile!=null)
						{
							loc.x += ornamentTile.transform.localPosition.x+40f;
							loc.y += ornamentTile.transform.localPosition.y-30f;
							loc.z = ornamentTile.transform.localPosition.z;
							ornamentTile.transform.localPosition = loc;
						}
						
						// SpriteStudio instances share this tile's parent, so they are placed at
						// this tile's local position plus the quarter center offset (-29 + 58i,
						// -29 - 58j); z becomes the tile's z, replacing the value
						// GenerateSpriteStudioPrefab set.
						GameObject spriteStudioGO = GenerateSpriteStudioPrefab(gid);
						if(spriteStudioGO!=null)
						{
							loc = transform.localPosition;
							loc.x += -29f+(58f*i);
							loc.y += -29f-(58f*j);
							spriteStudioGO.transform.localPosition = loc;
							
							mSpriteStudioPrefabs.Add(spriteStudioGO);
						}
					}
				}
			}
			else
			{
				// Non-"CB" walls on row 0 or 4 get an extra one-wide, two-tall strip outside the
				// tile (x -105 for row 0, 68 for row 4) built from that side's corner pieces; an
				// Upper or Lower flag turns its top or bottom piece into the center piece.
				if(mParentTile.row==0 || mParentTile.row==4)
				{
					int[,] topBottomWallsGIDArray = new int[1,2];
					if(mParentTile.row==0)
					{
						topBottomWallsGIDArray[0,0] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",lowerLeftTileCornerEdgeIndexKey);
						topBottomWallsGIDArray[0,1] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",upperLeftTileCornerEdgeIndexKey);
					}
					
					if(mParentTile.row==4)
					{
						topBottomWallsGIDArray[0,0] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",lowerRightTileCornerEdgeIndexKey);
						topBottomWallsGIDArray[0,1] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",upperRightTileCornerEdgeIndexKey);
					}
					
					if((mTileCornerFlags&TileCornerFlags.Upper) != 0)
					{
						topBottomWallsGIDArray[0,0] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",centerTileEdgeIndexKey);
					}
					
					if((mTileCornerFlags&TileCornerFlags.Lower) != 0)
					{
						topBottomWallsGIDArray[0,1] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",centerTileEdgeIndexKey);
					}
					
					GameObject topBottomWall = TileMapManager.GetInstance().GenerateObjectFromGIDArray(topBottomWallsGIDArray);
					topBottomWall.transform.parent = transform;
					
					if(mParentTile.row==0)
					{
						topBottomWall.transform.localPosition = new Vector3(-105f,0f,-0.1f);
					}
					else
					{
						topBottomWall.transform.localPosition = new Vector3(68f,0f,-0.1f);
					}
					
					topBottomWall.transform.localScale = new Vector3(1f,1f,1f);
				}
				
				// Walls on col 0 or 5 likewise get a two-wide, one-tall strip above (y 58) or
				// below (y -115), with Left and Right flags choosing center pieces; a corner wall
				// such as (0,0) gets both strips.
				if(mParentTile.col==0 || mParentTile.col==5)
				{
					int[,] leftRightWallsGIDArray = new int[2,1];
					if(mParentTile.col==0)
					{
						leftRightWallsGIDArray[0,0] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",upperRightTileCornerEdgeIndexKey);
						leftRightWallsGIDArray[1,0] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",upperLeftTileCornerEdgeIndexKey);
					}
					
					if(mParentTile.col==5)
					{
						leftRightWallsGIDArray[0,0] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",lowerRightTileCornerEdgeIndexKey);
						leftRightWallsGIDArray[1,0] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",lowerLeftTileCornerEdgeIndexKey);
					}
					
					if((mTileCornerFlags&TileCornerFlags.Left) != 0)
					{
						leftRightWallsGIDArray[0,0] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",centerTileEdgeIndexKey);
					}
					
					if((mTileCornerFlags&TileCornerFlags.Right) != 0)
					{
						leftRightWallsGIDArray[1,0] = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",centerTileEdgeIndexKey);
					}
					
					GameObject leftRightWall = TileMapManager.GetInstance().GenerateObjectFromGIDArray(leftRightWallsGIDArray);
					leftRightWall.transform.parent = transform;
					
					if(mParentTile.col==0)
					{
						leftRightWall.transform.localPosition = new Vector3(-47f,58f,-0.1f);
					}
					else
					{
						leftRightWall.transform.localPosition = new Vector3(-47f,-115f,-0.1f);
					}
					
					leftRightWall.transform.localScale = new Vector3(1f,1f,1f);
				}
			}
		}
		else
		{
			// The tileset decides the style here: a WallRight0 GID turns on wall fronts and an
			// InsideWallsLeft GID turns on inside walls, with a GID of 0 taken as missing.
			bool bRenderWallFront = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType","WallRight0")==0?false:true;
			bool bHasInsideWalls = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType","InsideWallsLeft")==0?false:true;
			
			// Two columns of three pieces: each column is a vertical run of tileset GIDs one
			// tileset row apart, filled in after the side GIDs are chosen.
			int[,] theGIDArray = new int[2,3];
			
			int leftGID = TileMapManager.GetInstance().tilesets[0].mRightEdgeGID;
			string rightEdgeKey = "MiddleEdgeRight0";
			string leftEdgeKey = "MiddleEdgeLeft0";
			
			// Counts MiddleEdgeLeft0, MiddleEdgeLeft1 and so on until one is missing; with c = 3
			// the random number is 0 to 2, and with none found Random.Range(0,0) returns 0.
			int c=0;
			while(gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType","MiddleEdgeLeft"+c)!=0)
			{
				c++;
			}
			
			int randEdgeNum = UnityEngine.Random.Range(0,c);
			// Edge variants are shared across joins. If the left neighbour (row - 1) is blocked
			// and has already chosen a number above -1, this tile's left side reuses it; otherwise
			// randEdgeNum is used. The number goes into mRandomLeftEdgeNum for that neighbour to
			// read in turn. The left side is drawn with MiddleEdgeRight keys and the right side
			// with MiddleEdgeLeft keys.
			if((mTileCornerFlags & TileCornerFlags.Left)!=0 && mParentTile.row>0 && Labyrinth.GetInstance().mTiles[mParentTile.row-1, mParentTile.col].GetComponent<Tile>().GetObjectsOfType(TileObjectType.Blocked).Count>0)
			{
				TileBlocked leftTileBlocked = Labyrinth.GetInstance().mTiles[mParentTile.row-1, mParentTile.col].GetComponent<Tile>().GetObjectsOfType(TileObjectType.Blocked)[0].GetComponent<TileBlocked>();
				if(leftTileBlocked.mRandomRightEdgeNum>-1)
				{
					rightEdgeKey = "MiddleEdgeRight"+leftTileBlocked.mRandomRightEdgeNum;
					mRandomLeftEdgeNum = leftTileBlocked.mRandomRightEdgeNum;
				}
				else
				{
					mRandomLeftEdgeNum = randEdgeNum;
					rightEdgeKey = "MiddleEdgeRight"+randEdgeNum;
				}
			}
			else
			{
				mRandomLeftEdgeNum = randEdgeNum;
				rightEdgeKey = "MiddleEdgeRight"+randEdgeNum;
			}
			
			// The same matching toward the right neighbour (row + 1), stored in
			// mRandomRightEdgeNum.
			if((mTileCornerFlags & TileCornerFlags.Right)!=0 && mParentTile.row<4 && Labyrinth.GetInstance().mTiles[mParentTile.row+1, mParentTile.col].GetComponent<Tile>().GetObjectsOfType(TileObjectType.Blocked).Count>0)
			{
				TileBlocked rightTileBlocked = Labyrinth.GetInstance().mTiles[mParentTile.row+1, mParentTile.col].GetComponent<Tile>().GetObjectsOfType(TileObjectType.Blocked)[0].GetComponent<TileBlocked>();
				if(rightTileBlocked.mRandomLeftEdgeNum>-1)
				{
					leftEdgeKey = "MiddleEdgeLeft"+rightTileBlocked.mRandomLeftEdgeNum;
					mRandomRightEdgeNum = rightTileBlocked.mRandomLeftEdgeNum;
				}
				else
				{
					mRandomRightEdgeNum = randEdgeNum;
					leftEdgeKey = "MiddleEdgeLeft"+randEdgeNum;
				}
			}
			else
			{
				mRandomRightEdgeNum = randEdgeNum;
				leftEdgeKey = "MiddleEdgeLeft"+randEdgeNum;
			}
			
			// The left side keeps the tileset's mRightEdgeGID unless the tile is on row 0 or has a
			// Left neighbour; then it shows the wall front WallRight0 or the matched middle edge.
			// The right side below mirrors this with row 4 and Right.
			if(mParentTile.row==0 || (mTileCornerFlags&TileCornerFlags.Left)!=0)
			{
				if(bRenderWallFront)
				{
					leftGID = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType","WallRight0");
				}
				else
				{
					leftGID = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",rightEdgeKey);
				}
			}
		
			int rightGID = TileMapManager.GetInstance().tilesets[0].mLeftEdgeGID;
			if(mParentTile.row==4 || (mTileCornerFlags&TileCornerFlags.Right)!=0)
			{
				if(bRenderWallFront)
				{
					rightGID = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType","WallLeft0");
				}
				else
				{
					rightGID = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",leftEdgeKey);
				}
			}
			
			// Inside walls replace both choices: a side facing a neighbour away from the grid edge
			// gets a fill piece, any other side the plain inside wall.
			if(bHasInsideWalls)
			{
				if((mTileCornerFlags&TileCornerFlags.Left)!=0 && mParentTile.row != 0)
				{
					leftGID = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType","InsideWallsFillRight");
				}
				else
				{
					leftGID = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType","InsideWallsLeft");
				}
				
				if((mTileCornerFlags&TileCornerFlags.Right)!=0 && mParentTile.row != 4)
				{
					rightGID = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType","InsideWallsFillLeft");
				}
				else
				{
					rightGID = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType","InsideWallsRight");
				}
			}
			
			// Ornaments of the side GIDs are made at their default offsets and are not moved
			// afterwards.
			GenerateOrnamentTile(rightGID);
			GenerateOrnamentTile(leftGID);
			
			// SpriteStudio instances from the previous build are destroyed and replaced with those
			// for the two new side GIDs.
			for(int i=0; i<mSpriteStudioPrefabs.Count;i++)
			{
				Destroy(mSpriteStudioPrefabs[i]);
			}
			
			mSpriteStudioPrefabs.Clear();
			
			GameObject rightSpriteStudioGO = GenerateSpriteStudioPrefab(rightGID);
			if(rightSpriteStudioGO!=null)
			{
				mSpriteStudioPrefabs.Add(rightSpriteStudioGO);
			}
			GameObject leftSpriteStudioGO = GenerateSpriteStudioPrefab(leftGID);
			if(leftSpriteStudioGO!=null)
			{
				mSpriteStudioPrefabs.Add(leftSpriteStudioGO);
			}
			
			// With tilesPerRow 16 and leftGID 40, for example, the left column is 40, 56, 72.
			int tilesPerRow2 = TileMapManager.GetInstance().tilesets[0].tilesPerRow;
			
			theGIDArray[0,0] = leftGID;
			theGIDArray[0,1] = leftGID+tilesPerRow2;
			theGIDArray[0,2] = leftGID+tilesPerRow2*2;
			theGIDArray[1,0] = rightGID;
			theGIDArray[1,1] = rightGID+tilesPerRow2;
			theGIDArray[1,2] = rightGID+tilesPerRow2*2;
			
			GameObject obj = TileMapManager.GetInstance().GenerateObjectFromGIDArray(theGIDArray);
			transform.localScale = new Vector3(1f,1f,1f);
			obj.transform.parent = transform;
			// The main strip sits at (-40, 30) with z -col; the strips below are placed relative
			// to it.
			obj.transform.localPosition = new Vector3(-40f, 30f, -mParentTile.col);
			obj.transform.localScale = new Vector3(1f,1f,1f);
			
			// With a Lower neighbour and no inside walls, a second strip of fill pieces goes 58
			// below (y -28), slightly in front at z -col - 0.1. Wall fronts use WallFillRightEdge
			// and WallFillLeftEdge, switching to WallFillLeft when the tile is on row 0 or has
			// both Left and LowerLeft, and to WallFillRight likewise on the right.
			if((mTileCornerFlags&TileCornerFlags.Lower)!=0 && !bHasInsideWalls)
			{
				leftGID = TileMapManager.GetInstance().tilesets[0].mRightEdgeGID;
				rightGID = TileMapManager.GetInstance().tilesets[0].mLeftEdgeGID;				
				if(bRenderWallFront)
				{
					leftGID = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType","WallFillRightEdge");
					rightGID = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType","WallFillLeftEdge");
					
					if(mParentTile.row==0 || ((mTileCornerFlags&TileCornerFlags.LowerLeft)!=0 && (mTileCornerFlags&TileCornerFlags.Left)!=0))
					{
						leftGID = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType","WallFillLeft");
					}
					
					if(mParentTile.row==4 || ((mTileCornerFlags&TileCornerFlags.LowerRight)!=0 && (mTileCornerFlags&TileCornerFlags.Right)!=0))
					{
						rightGID = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType","WallFillRight");
					}
				}
				
				GenerateOrnamentTile(leftGID);
				GenerateOrnamentTile(rightGID);
				
				theGIDArray = new int[2,3];
				
				theGIDArray[0,0] = leftGID;
				theGIDArray[0,1] = leftGID+tilesPerRow2;
				theGIDArray[0,2] = leftGID+tilesPerRow2*2;
				theGIDArray[1,0] = rightGID;
				theGIDArray[1,1] = rightGID+tilesPerRow2;
				theGIDArray[1,2] = rightGID+tilesPerRow2*2;
				
				obj = TileMapManager.GetInstance().GenerateObjectFromGIDArray(theGIDArray);
				transform.localScale = new Vector3(1f,1f,1f);
				obj.transform.parent = transform;
				obj.transform.localPosition = new Vector3(-40f, -28f, -mParentTile.col-0.1f);
				obj.transform.localScale = new Vector3(1f,1f,1f);
			}
			
			// Column 0 tiles get the same fill strip 58 above (y 88), behind at z -col + 1.1,
			// unless the tileset has inside walls or defines GenerateEdgeOrnaments.
			if(mParentTile.col==0 && !bHasInsideWalls && !gTileMapManager.tilesets[0].properties.ContainsKey("GenerateEdgeOrnaments"))
			{
				leftGID = TileMapManager.GetInstance().tilesets[0].mRightEdgeGID;
				rightGID = TileMapManager.GetInstance().tilesets[0].mLeftEdgeGID;				
				if(bRenderWallFront)
				{
					leftGID = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType","WallFillRightEdge");
					rightGID = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType","WallFillLeftEdge");
					
					if(mParentTile.row==0 || ((mTileCornerFlags&TileCornerFlags.LowerLeft)!=0 && (mTileCornerFlags&TileCornerFlags.Left)!=0))
					{
						leftGID = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType","WallFillLeft");
					}
					
					if(mParentTile.row==4 || ((mTileCornerFlags&TileCornerFlags.LowerRight)!=0 && (mTileCornerFlags&TileCornerFlags.Right)!=0))
					{
						rightGID = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType","WallFillRight");
					}
				}
				
				GenerateOrnamentTile(leftGID);
				GenerateOrnamentTile(rightGID);
				
				theGIDArray = new int[2,3];
				
				theGIDArray[0,0] = leftGID;
				theGIDArray[0,1] = leftGID+tilesPerRow2;
				theGIDArray[0,2] = leftGID+tilesPerRow2*2;
				theGIDArray[1,0] = rightGID;
				theGIDArray[1,1] = rightGID+tilesPerRow2;
				theGIDArray[1,2] = rightGID+tilesPerRow2*2;
				
				obj = TileMapManager.GetInstance().GenerateObjectFromGIDArray(theGIDArray);
				transform.localScale = new Vector3(1f,1f,1f);
				obj.transform.parent = transform;
				obj.transform.localPosition = new Vector3(-40f, 88f, -mParentTile.col+1.1f);
				obj.transform.localScale = new Vector3(1f,1f,1f);
			}
			
			// Without inside walls, tiles on row 0 or row 4 also get a one-column strip beyond the
			// grid edge: x -97 for row 0 and 76 for row 4. Its art is the wall front or the middle
			// edge with randEdgeNum, not the number matched to a neighbour.
			if(!bHasInsideWalls)
			{
				if(mParentTile.row==0)
				{
					theGIDArray = new int[1,3];
					
					if(bRenderWallFront)
					{
						leftGID = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType","WallLeft0");
					}
					else
					{
						leftGID = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",("MiddleEdgeLeft"+randEdgeNum));
					}
					
					theGIDArray[0,0] = leftGID;
					theGIDArray[0,1] = leftGID+tilesPerRow2;
					theGIDArray[0,2] = leftGID+tilesPerRow2*2;

					obj = TileMapManager.GetInstance().GenerateObjectFromGIDArray(theGIDArray);
					transform.localScale = new Vector3(1f,1f,1f);
					obj.transform.parent = transform;
					obj.transform.localPosition = new Vector3(-97f, 30f, -mParentTile.col);
					obj.transform.localScale = new Vector3(1f,1f,1f);
					
					// The ornament is shifted 115.5 further left to follow the outer strip.
					GameObject ornamentTile = GenerateOrnamentTile(leftGID);
					if(ornamentTile!=null)
					{
						ornamentTile.transform.localPosition = new Vector3(ornamentTile.transform.localPosition.x-115f-0.5f,ornamentTile.transform.localPosition.y,ornamentTile.transform.localPosition.z);
					}
				}
				
				if(mParentTile.row==4)
				{	
					theGIDArray = new int[1,3];
					
					if(bRenderWallFront)
					{
						rightGID = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType","WallRight0");
					}
					else
					{
						rightGID = gTileMapManager.tilesets[0].GetGIDWithKeyValue("TileType",("MiddleEdgeRight"+randEdgeNum));
					}
					
					theGIDArray[0,0] = rightGID;
					theGIDArray[0,1] = rightGID+tilesPerRow2;
					theGIDArray[0,2] = rightGID+tilesPerRow2*2;
					
					obj = TileMapManager.GetInstance().GenerateObjectFromGIDArray(theGIDArray);
					transform.localScale = new Vector3(1f,1f,1f);
					obj.transform.parent = transform;
					obj.transform.localPosition = new Vector3(76f, 30f, -mParentTile.col);
					obj.transform.localScale = new Vector3(1f,1f,1f);
					
					// Shifted 57 right to follow the outer strip on row 4.
					GameObject ornamentTile = GenerateOrnamentTile(rightGID);
					if(ornamentTile!=null)
					{
						ornamentTile.transform.localPosition = new Vector3(ornamentTile.transform.localPosition.x+57f,ornamentTile.transform.localPosition.y,ornamentTile.transform.localPosition.z);
					}
				}
			}
		}
	}
}
