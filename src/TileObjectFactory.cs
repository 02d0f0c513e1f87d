using UnityEngine;

public class TileObjectFactory : MonoBehaviour {

	public GameObject mEnemyPrefab;
	public GameObject mBlockedPrefab;
	public GameObject mStairsPrefab;
	public GameObject mChestPrefab;
	public GameObject mCoinPrefab;
	public GameObject mSoulPrefab;
    public GameObject mMaterialPrefab;
    public GameObject mPortalPrefab;
	public GameObject mNPCPrefab;
	public GameObject mItemPrefab;
	
	private static TileObjectFactory instance = null;
	/**
	 	The one and only factory instance that manufactures objects. Should only one instance exists in a scene.
	*/
	public static TileObjectFactory GetInstance(){
		if(instance == null){
			// Looked up by the exact object name "TileObjectFactory"; if no such object exists,
			// GetComponent is called on null and throws.
			instance = GameObject.Find("TileObjectFactory").GetComponent<TileObjectFactory>();
		}
		return instance;
	}
	
	protected virtual void OnDestroy(){
		// Only the registered instance clears the cache, so destroying a second factory leaves the
		// live one reachable.
		if(instance == this)	instance = null;
	}
	// Use this for initialization
	void Start () {
		// Start replaces whatever GetInstance may already have cached.
		instance = this;
	}
	
	/**
		Returns a Gameobject of type value instantiated from the according prefab of the Tile Object Type.
		Will perform OnCreate on the tile object if a parent is supplied.
		@param inParentTile The tile that is going to hold the object.
		@param inType The type of the object to be created.
		@param inbIgnoreOnCreate Whether or not this object is going to perform OnCreate() routine.
	*/
	public GameObject CreateTileObjectFromType(Tile inParentTile, TileObjectType inTileObjectType, 
		bool inbIgnoreOnCreate = false){
		GameObject result = null;
		
		switch(inTileObjectType){
		case TileObjectType.Enemy:
			result = Instantiate(mEnemyPrefab) as GameObject;
			break;
			
		case TileObjectType.StairsDown:
			result = Instantiate(mStairsPrefab) as GameObject;
			break;	
		
		case TileObjectType.Blocked:
			result = Instantiate(mBlockedPrefab) as GameObject;
			break;
			
		case TileObjectType.Chest:
			result = Instantiate(mChestPrefab) as GameObject;
			break;
		
		case TileObjectType.Item :
			result = Instantiate(mItemPrefab) as GameObject;
			break;
			
		case TileObjectType.Coin :
			result = Instantiate(mCoinPrefab) as GameObject;
			break;
			
		case TileObjectType.Soul :
			result = Instantiate(mSoulPrefab) as GameObject;
			break;
        case TileObjectType.Material :
            result = Instantiate(mMaterialPrefab) as GameObject;
            break;
        case TileObjectType.Portal :
            result = Instantiate(mPortalPrefab) as GameObject;
            break;
        case TileObjectType.NPC :
			result = Instantiate(mNPCPrefab) as GameObject;
            break;
		// Types without a case return null and leave the tile untouched.
		default :
			break;
		}
		
		// With no tile, or with inbIgnoreOnCreate set, the object is neither pushed onto
		// objectStack nor given OnCreate; it is returned loose.
		if(result != null && inParentTile != null && !inbIgnoreOnCreate){
			inParentTile.objectStack.Add(result);
			// The object is already in objectStack when OnCreate runs; the prefab needs a
			// TileObject component or this throws.
			result.GetComponent<TileObject>().OnCreate(inParentTile);
		}
		
		return result;
	}
}
