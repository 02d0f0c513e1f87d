/*
 * Singleton component that loads a master tile-map XML (tilesets, per-tile string properties, edge
 * prefab objects, one texture and material per tileset) and a stage XML (tile layers and object
 * layers), then builds tiled meshes and randomly placed prop objects for four layer types. The
 * expected call order is LoadMasterXML, then CreateLayersFromXML (which loads a default master
 * first if none is loaded), and then Update, which does the build while reloadAndCommit is set.
 * Almost all geometry, UVs and properties come from tilesets[0]. The shared scale fields, the
 * TilesetsMaterials array and the mCreatedMeshes and mLayerObjects lists tie these steps together.
 * Generated objects are parented under the LabyrinthGroup and BackgroundObjects scene objects,
 * which must exist.
 */
using UnityEngine;
using System.Xml; // Allows Working With XML Files
using System.Collections.Generic; // For <List>
using System.IO; // Needed to get filenames from paths

// Need to make sure ScriptExecutionOrder is before CameraRig and Labyrinth scripts

public class TileMapManager : MonoBehaviour {
	/// <summary>
	/// Inset in UV units, pulled in from each edge of a tile's UV rectangle by every mesh builder
	/// here. The x inset uses it as is. The y inset multiplies it by 754 divided by the tileset
	/// image height, so at an image height of 754 both insets are 0.0009.
	/// </summary>
	private const float kBleedingOffset = 0.0009f;
	/// <summary>
	/// Divisor in RecalculateScale: scale = 2 * mCameraOrthoSize / 640. With the ortho size of 100
	/// set there, scale comes out as 200 / 640 = 0.3125.
	/// </summary>
	private const float kTargetSize = 640.0f;
	
	/// <summary>
	/// Request flag read by Update. While it is set and the labyrinth is not initializing its
	/// floor, Update rebuilds materials and meshes if loading has finished, reparents the layer
	/// objects, and then clears it. CreateLayersFromXML and the LayerZ setter set it.
	/// </summary>
	public bool reloadAndCommit = false;
	
	private Camera mainCamera;		// Reference To Scene Camera
	/// <summary>
	/// Public, but RecalculateScale first copies the main camera's size into it when that camera is
	/// orthographic and then sets it to 100 on every call.
	/// </summary>
	public float mCameraOrthoSize = 5.0f;
	
	// Variables To Hold Data For The Current Map
	private float scale;
	/// <summary>
	/// Tile height multiplied by scale; GenerateObjectFromGIDArray adds it to each quad's starting
	/// y.
	/// </summary>
	private float scaleY;
	/// <summary>
	/// Map size in tiles and tile size in pixels, read from the master root's width, height,
	/// tilewidth and tileheight attributes. A stage tile layer's gid grid is sized height by width
	/// from these values.
	/// </summary>
	private int tilemapWidth; 
	private int tilemapHeight;
	private float tileWidth;
	private float tileHeight;
	/// <summary>
	/// Layers parsed from the stage document. The list is replaced on every CreateLayersFromXML
	/// call, and GenerateLayers takes the first entry of each type.
	/// </summary>
	private List<TilelayerData> layers; 

	// XML Documents
	private XmlDocument mStageXmlDocument;
	private XmlDocument mMasterXmlDocument;
	
	/// <summary>
	/// Backing field for GetInstance; OnDestroy clears it.
	/// </summary>
	private static TileMapManager instance;
	/// <summary>
	/// Tilesets from the master document in document order, rebuilt on each real master load. Edge
	/// lookups, random tile data and every UV calculation read only index 0.
	/// </summary>
	public List<TilesetData> tilesets;
	
	/// <summary>
	/// Layer GameObjects built by GenerateLayers, which destroys and clears them before each
	/// rebuild. Update reparents them and sets their per-layer z offsets.
	/// </summary>
	public List<GameObject> mLayerObjects = new List<GameObject>();
	
	// Layer sorting hack
	public float _layerZ = -0.1f;
	/// <summary>
	/// Write-only property. Storing a value sets reloadAndCommit and calls Update straight away, so
	/// layers rebuild within the setter when Update's conditions hold; otherwise the flag waits for
	/// the next frame.
	/// </summary>
	public float LayerZ
	{
		set
		{
			_layerZ = value;
			reloadAndCommit = true;
			Update();
		}
	}

	/// <summary>
	/// Name of the stage resource last passed to CreateLayersFromXML. An empty string or a single
	/// space skips stage parsing entirely.
	/// </summary>
	public string mStageXMLFilename = string.Empty;
	/// <summary>
	/// Name of the loaded master resource. LoadMasterXML does nothing when asked for this same
	/// name. After a fallback load it holds "ForestMaster", not the requested name.
	/// </summary>
	public string mMasterXMLFilename = string.Empty;

	/// <summary>
	/// True from construction until the first LoadMasterXML finishes, and again during each later
	/// load. Update builds no meshes while it is set.
	/// </summary>
	private bool mbLoadingXML = true;
	
	// Array of textures to hold tileset textures
	private int _amountTilesets;
	/// <summary>
	/// Parallel to tilesets: entry i is tileset i's texture, loaded by image file name without
	/// extension. Update builds meshes only when the lengths match and no entry is null.
	/// </summary>
	public Texture[] TilesetsTextures;
	/// <summary>
	/// One Unlit/Transparent material per texture. Every generated mesh receives this whole array
	/// as its shared materials, so submesh i is drawn with tileset i's texture.
	/// </summary>
	public Material[] TilesetsMaterials;
	// List of generated meshes that we will need to destroy at the end of the level ( should only be attached to objects that aren't the labyrinth floor or overlays )
	public List<Mesh> mCreatedMeshes = new List<Mesh>();

	/// <summary>
	/// Maps a layer name to its type by exact, case-sensitive comparison. Any other name gives
	/// None, and GenerateLayers never searches for None, so such layers are parsed but never drawn.
	/// This accepts "YSortedLayer", while GetStringForTileLayerType returns "YSortedPropsLayer", so
	/// the two do not round-trip for that type.
	/// </summary>
	public static TileLayerType GetTileLayerForString(string inTileLayerString)
	{
		if (inTileLayerString.Equals("BackgroundLayer"))
		{
			return TileLayerType.BackgroundLayer;
		}
		if (inTileLayerString.Equals("LowerPropsLayer"))
		{
			return TileLayerType.LowerPropsLayer;
		}
		if (inTileLayerString.Equals("YSortedLayer"))
		{
			return TileLayerType.YSortedLayer;
		}
		if (inTileLayerString.Equals("UpperPropsLayer"))
		{
			return TileLayerType.UpperPropsLayer;
		}

		return TileLayerType.None;
	}

	/// <summary>
	/// Names the GameObject that GenerateLayers creates for each layer type. Update matches these
	/// exact names to pick z offsets. None and unknown values give an empty string.
	/// </summary>
	public static string GetStringForTileLayerType(TileLayerType inTileLayerType)
	{
		switch (inTileLayerType)
		{
		case TileLayerType.BackgroundLayer:
			return "BackgroundLayer";
		case TileLayerType.LowerPropsLayer:
			return "LowerPropsLayer";
		case TileLayerType.YSortedLayer:
			return "YSortedPropsLayer";
		case TileLayerType.UpperPropsLayer:
			return "UpperPropsLayer";
		default:
			break;
		}

		return string.Empty;
	}

	public bool mbGeneratedMeshes = false;
	/// <summary>
	/// Set at the end of LoadMasterXML and not cleared anywhere here. CreateLayersFromXML loads the
	/// default master while it is false, and Update will not build until it is true.
	/// </summary>
	public bool mbLoadedMasterData = false;
	
	public static TileMapManager GetInstance()
	{
		// Unity's bool conversion is false for a destroyed component as well as for null, so a
		// destroyed singleton is replaced with a new GameObject carrying a fresh TileMapManager.
		if (!instance)
		{

			instance = (new GameObject("TileMapManager")).AddComponent<TileMapManager>();
			// DontSave keeps the created object out of saved scenes.
			instance.hideFlags = HideFlags.DontSave;
		}
		
		return instance;
	}
	
	protected virtual void OnDestroy () {
		// Only clears the static reference if it points at this object, so destroying a second
		// copy does not drop the live singleton.
		if (instance==this)
			instance = null;
	}
	
	void Awake () {
    }

	// Loads Data from a .xml file with the matching name
	public bool LoadMasterXML(string inMasterXMLName)
	{
		// Parses the master document into tilesets, per-tile property dictionaries and
		// random-placement buckets, then builds textures, materials and the edge prefab objects
		// from tilesets[0]. It returns true on every path. A malformed document throws from
		// LoadXml, because nothing here catches it.
		mainCamera = Camera.main;
		// The camera is refreshed before this check, so a repeat call for the same name updates
		// only mainCamera and leaves all loaded data and flags untouched.
		if (mMasterXMLFilename.Equals(inMasterXMLName))
		{
			// No need to reload
			return true;
		}

		mbLoadingXML = true;
		mMasterXMLFilename = inMasterXMLName;
		// If the resource does not come back as a TextAsset, the fixed fallback is loaded and the
		// stored name changes to match. A later call with the original name then differs from the
		// stored one and loads again.
		TextAsset masterXML = FileUtility.LoadResource(mMasterXMLFilename) as TextAsset;
		if (masterXML == null)
		{
			masterXML = FileUtility.LoadResource("ForestMaster") as TextAsset;
			mMasterXMLFilename = "ForestMaster";
		}
		
		// remove the non regen group duplicates that might have been turned into prefabs
		// We do it here because this method should be called any time we change zones, and should affect the non regen group the most
		if (GameObject.Find("LabyrinthGroup") != null && GameObject.Find("LabyrinthGroup").transform.Find("NonRegenGroup") != null)
		{
			// DestroyImmediate removes the group within this call. GenerateLayers reuses any
			// NonRegenGroup it finds by name, so the next generation starts with a newly created
			// group.
			DestroyImmediate(GameObject.Find("LabyrinthGroup").transform.Find("NonRegenGroup").gameObject);
		}
		
		mMasterXmlDocument = new XmlDocument();
		mMasterXmlDocument.LoadXml(masterXML.text);

		mainCamera = Camera.main;

		// Clean up the old Data
		if (tilesets != null)
		{
			for (int i=0; i < tilesets.Count; i++)
				tilesets[0].Destroy();
		}
		// Replaced with an empty list even if the root is not "map". In that case the tilesets[0]
		// reads after this block have no element, so the master document must be a map with at
		// least one tileset.
		tilesets = new List<TilesetData>();
		
		if (mMasterXmlDocument.DocumentElement.Name == "map")
		{
			tilemapWidth = System.Convert.ToInt32(mMasterXmlDocument.DocumentElement.Attributes["width"].Value); 
			tilemapHeight = System.Convert.ToInt32(mMasterXmlDocument.DocumentElement.Attributes["height"].Value);
			tileWidth = System.Convert.ToInt32(mMasterXmlDocument.DocumentElement.Attributes["tilewidth"].Value);
			tileHeight = System.Convert.ToInt32(mMasterXmlDocument.DocumentElement.Attributes["tileheight"].Value);
			// Must come after tileHeight is read, because scaleY is tileHeight times scale.
			RecalculateScale();
			// Read layer datas
			
			XmlNode xmlTileSetData = null;
			
			XmlNode f = mMasterXmlDocument.DocumentElement.FirstChild;
			int tilesetCount = 0;
			
			// Walks only the root's direct children. Only tileset elements are handled; layers in
			// the master document are ignored.
			while (f != null)
			{
				if(f.Name.Equals("tileset"))
				{
					TilesetData tileSet = new TilesetData();
					tileSet.name = f.Attributes["name"].Value;
					tileSet.firstgid = System.Convert.ToInt32(f.Attributes["firstgid"].Value);
					tileSet.tilewidth = System.Convert.ToInt32(f.Attributes["tilewidth"].Value);
					tileSet.tileheight = System.Convert.ToInt32(f.Attributes["tileheight"].Value);
					// Margin and spacing default to 0 when the attribute is absent.
					if (f.Attributes["margin"] != null)
					{
						tileSet.margin = System.Convert.ToInt32(f.Attributes["margin"].Value);
					} else
					{
						tileSet.margin = 0;
					}
					
					if (f.Attributes["spacing"] != null)
					{
						tileSet.spacing = System.Convert.ToInt32(f.Attributes["spacing"].Value);
					} else
					{
						tileSet.spacing = 0;
					}
					
					xmlTileSetData = f.SelectSingleNode("image");
					tileSet.imagesource = xmlTileSetData.Attributes["source"].Value;
					tileSet.imagewidth = (float)System.Convert.ToDouble(xmlTileSetData.Attributes["width"].Value);
					tileSet.imageheight = (float)System.Convert.ToDouble(xmlTileSetData.Attributes["height"].Value);
					// Counts whole tiles that fit in the image after removing both margins, with
					// spacing between tiles. For example, a 256-pixel-wide image with 32-pixel
					// tiles, margin 2 and spacing 1 gives (256 - 4 + 1) / 33 = 7.67, truncated to
					// 7. With margin and spacing 0 it gives 8.
					tileSet.tilesPerRow = (int)((tileSet.imagewidth - tileSet.margin * 2 + tileSet.spacing) / (tileSet.tilewidth + tileSet.spacing));
					tileSet.tilesPerColumn = (int)((tileSet.imageheight - tileSet.margin * 2 + tileSet.spacing) / (tileSet.tileheight + tileSet.spacing));
					// Later used as the gid range scanned for edge tiles.
					tileSet.amountTiles = tileSet.tilesPerRow * tileSet.tilesPerColumn;
					tilesets.Add (tileSet);
					
					// Get the custom properties for this tilset
					if (f.SelectSingleNode("properties") != null)
					{
						// Tileset-level properties are stored as strings, and a repeated property
						// name keeps its last value.
						xmlTileSetData = f.SelectSingleNode("properties");
						XmlNodeList tilesetPropertyNodes = xmlTileSetData.SelectNodes("property");
						for (int i=0; i < tilesetPropertyNodes.Count; i++)
						{
							string propertyName = tilesetPropertyNodes[i].Attributes["name"].Value;
							string propertyValue = tilesetPropertyNodes[i].Attributes["value"].Value;
							
							tileSet.properties[propertyName] = propertyValue;
						}
						
						// Only the exact string "true" sets either flag; any other value leaves
						// the default.
						if (tileSet.properties.ContainsKey("TileBasedEdges"))
						{
							if (tileSet.properties["TileBasedEdges"].Equals("true"))
							{
								tileSet.tileBasedEdges = true;
							}
						}
						
						if (tileSet.properties.ContainsKey("TileBasedWalls"))
						{
							if (tileSet.properties["TileBasedWalls"].Equals("true"))
							{
								tileSet.tileBasedWalls = true;
							}
						}
						
					}
					
					// Each tile element's property nodes are read from its first child node, so
					// the properties element must come first inside the tile.
					XmlNodeList tileSetNodeList = f.SelectNodes("tile");
					for (int i=0; i < tileSetNodeList.Count; i++)
					{
						XmlNodeList tilePropertyNodeList = tileSetNodeList[i].FirstChild.SelectNodes("property");
						
						// We want this data to be indexed from 1 instead of 0
						int index = System.Convert.ToInt32(tileSetNodeList[i].Attributes["id"].Value) + 1;
						// Keys are id + 1, which equal the tile's gid only when the tileset's
						// firstgid is 1; all later lookups here use gids as keys. A repeated id
						// replaces the earlier dictionary.
						tileSet.tileProperties[index] = new Dictionary<string, string>(); 
						
						
						for (int j=0; j < tilePropertyNodeList.Count; j++)
						{
							string propertyName = tilePropertyNodeList[j].Attributes["name"].Value;
							string propertyValue = tilePropertyNodeList[j].Attributes["value"].Value;
							tileSet.tileProperties[index][propertyName] = propertyValue;
						}
						
						// Get the references to the tileset edges
						Dictionary<string,string> d = tileSet.tileProperties[index];
						// Tiles without a TileType keep their properties but join no bucket. Tiles
						// whose TileType contains "Edge" are skipped here and found later by the
						// edge scan or by GetGIDWithKeyValue lookups.
						if (d.ContainsKey("TileType"))
						{
							// If it is an Edge Tile, we don't need to do anything here because it will be loaded from the XML
							if (d["TileType"].Contains("Edge"))
							{
								continue;
							}
							
							if (d["TileType"].Equals("OrnamentTile")) // We can just load these in as fixed tiles
							{
								OrnamentTile tile = new OrnamentTile();
								if (d.ContainsKey("Name"))
								{
									tile.name = d["Name"];
								}
								
								if (d.ContainsKey("Dimensions"))
								{
									// Dimensions is "width,height" and is parsed with int.Parse,
									// which throws on a malformed value or a missing second part.
									string[] split = d["Dimensions"].Split(',');
									tile.width = int.Parse(split[0]);
									tile.height = int.Parse(split[1]);
								}

								if (d.ContainsKey("ManualX"))
								{
									tile.relativeXPosition = float.Parse(d["ManualX"]);
								}
								if (d.ContainsKey("ManualY"))
								{
									tile.relativeYPosition = float.Parse(d["ManualY"]);
								}if (d.ContainsKey("ZSort"))
								{
									tile.relativeZPosition = float.Parse(d["ZSort"]);
								}
							}
							// Is a flag just for default data
							else if (d.ContainsKey("Default") && d["Default"].Equals("true"))
							{
								// Default tiles form the pool from which GenerateLayers picks a
								// random gid for each background cell left empty.
								tileSet.mAllowedDefaultRandomTileGids.Add(index);
							}
							else
							{
								// Create a new entry in the data for our enumeration.  We will store the key to this in a a list
								RandomTileData data = new RandomTileData();

								// Each remaining tile becomes one RandomTileData keyed by its gid.
								// Only BGFill, PropFill, YSortedPropFill and UpperPropFill reach a
								// bucket below; any other TileType value is dropped.
								data.gid = index;
								
								// Counts default to 1 each. GenerateLayers draws
								// Random.Range(minimum, maximum + 1), so both limits are
								// inclusive: MinimumGeneration 2 with MaximumGeneration 4 yields
								// 2, 3 or 4 copies.
								int min = 1;
								if (d.ContainsKey("MinimumGeneration"))
								{
									min = int.Parse(d["MinimumGeneration"]);
								}

								data.minimum = min;

								int max = 1;
								if (d.ContainsKey("MaximumGeneration"))
								{
									max = int.Parse(d["MaximumGeneration"]);
								}
								data.maximum = max;

								if (d.ContainsKey("Dimensions"))
								{
									string[] split = d["Dimensions"].Split(',');
									data.width = int.Parse(split[0]);
									data.height = int.Parse(split[1]);
								}
								
								if (d.ContainsKey("AllowFlip"))
								{
									if (d["AllowFlip"].Equals("true"))
									{
										data.allowFlip = true;
									}
								}

								// Scale "a,b" sets the same range on both axes and marks the scale
								// uniform. A later ScaleX or ScaleY still overwrites its axis
								// range, but uniformScale stays true, and the uniform path in
								// GenerateLayers reads only the X range.
								if (d.ContainsKey("Scale"))
								{
									string[] split = d["Scale"].Split(',');
									data.minScaleX = float.Parse(split[0]);
									data.maxScaleX = float.Parse(split[1]);
									
									data.minScaleY = float.Parse(split[0]);
									data.maxScaleY = float.Parse(split[1]);
									data.uniformScale = true;
								}

								if (d.ContainsKey("ScaleX"))
								{
									string[] split = d["ScaleX"].Split(',');
									data.minScaleX = float.Parse(split[0]);
									data.maxScaleX = float.Parse(split[1]);
								}

								if (d.ContainsKey("ScaleY"))
								{
									string[] split = d["ScaleY"].Split(',');
									data.minScaleY = float.Parse(split[0]);
									data.maxScaleY = float.Parse(split[1]);
								}

								// Rotation "min,max" is in degrees; GenerateLayers applies the
								// negated angle about z.
								if (d.ContainsKey("Rotation"))
								{
									string[] split = d["Rotation"].Split(',');
									data.minRotation = float.Parse(split[0]);
									data.maxRotation = float.Parse(split[1]);
								}
								// Only the exact string "false" changes allowRegen; any other
								// value leaves it as it was.
								if (d.ContainsKey("AllowRegen"))
								{
									if (d["AllowRegen"].Equals("false"))
									{
										data.allowRegen = false;
									}
								}
								if (d.ContainsKey("ZSort"))
								{
									data.zSort = float.Parse(d["ZSort"]);
								}
								// Either ManualX or ManualY alone turns on manual placement, and
								// GenerateLayers then uses both manualX and manualY for the
								// upper-props position.
								if (d.ContainsKey("ManualX"))
								{
									data.useManualPlacement = true;
									data.manualX = float.Parse(d["ManualX"]);
								}
								if (d.ContainsKey("ManualY"))
								{
									data.useManualPlacement = true;
									data.manualY = float.Parse(d["ManualY"]);
								}
								if (d.ContainsKey("Anchor"))
								{
									// Each comma-separated name ORs one TileCornerFlags bit into
									// anchorFlags. Names are not trimmed, so in "Upper, Lower" the
									// second item " Lower" matches nothing, and unknown names are
									// ignored.
									string[] split = d["Anchor"].Split (",".ToCharArray());
									for (int tileFlagIndex = 0; tileFlagIndex < split.Length; tileFlagIndex++)
									{
										if (split[tileFlagIndex].Equals("Upper")){data.anchorFlags |= TileCornerFlags.Upper;}
										if (split[tileFlagIndex].Equals("UpperRight")){data.anchorFlags |= TileCornerFlags.UpperRight;}
										if (split[tileFlagIndex].Equals("UpperLeft")){data.anchorFlags |= TileCornerFlags.UpperLeft;}
										if (split[tileFlagIndex].Equals("Lower")){data.anchorFlags |= TileCornerFlags.Lower;}
										if (split[tileFlagIndex].Equals("LowerLeft")){data.anchorFlags |= TileCornerFlags.LowerLeft;}
										if (split[tileFlagIndex].Equals("LowerRight")){data.anchorFlags |= TileCornerFlags.LowerRight;}
										if (split[tileFlagIndex].Equals("Left")){data.anchorFlags |= TileCornerFlags.Left;}
										if (split[tileFlagIndex].Equals("Right")){data.anchorFlags |= TileCornerFlags.Right;}
									}
								}
								data.maximum = max;
								
								// Buckets for basic tiles and for prop tiles
								if (d["TileType"].Equals("BGFill"))
								{
									// Buckets by TileType: BGFill feeds random background
									// placement, PropFill the lower props, YSortedPropFill the
									// y-sorted props and UpperPropFill the upper props.
									tileSet.mAllowedRandomTileData.Add(data);
								} 
								else if(d["TileType"].Equals("PropFill"))
								{
									tileSet.mAllowedRandomObjectData.Add(data);
								} 
								else if (d["TileType"].Equals("YSortedPropFill"))
								{
									tileSet.mAllowedRandomYSortedObjectData.Add(data);
								} 
								else if (d["TileType"].Equals("UpperPropFill"))
								{
									tileSet.mAllowedRandomUpperPropsObjectData.Add(data);
								}
							}
						}
					}
					
					tilesetCount++;
					
				}
				
				f = f.NextSibling;
			}
			
			// Initialize the data - not sure if this is the right place to do this
			_amountTilesets = tilesets.Count;
			
			// Tileset Textures
			if (TilesetsTextures != null)
			{
				// Materials from a previous load are destroyed, and both arrays are set to null so
				// the next block rebuilds them at the new tileset count.
				for (int i=0; i < TilesetsMaterials.Length; i++)
				{
					if (TilesetsMaterials[i] != null)
						DestroyImmediate(TilesetsMaterials[i]);
					
				}
				TilesetsTextures = null;
				TilesetsMaterials = null;
			}
			
			// Always true at this point, since the previous block sets the arrays to null whenever
			// they existed.
			if (TilesetsTextures == null)
			{
				TilesetsTextures = new Texture[_amountTilesets];
				TilesetsMaterials = new Material[TilesetsTextures.Length];
				for(int i=0; i < _amountTilesets; i++)
				{
					// The resource name is the image source's file name without folder or
					// extension; for example, "../images/forest.png" loads "forest".
					TilesetsTextures[i] = FileUtility.LoadResource(Path.GetFileNameWithoutExtension(tilesets[i].imagesource)) as Texture;
				}
				
				for (int i = 0; i < TilesetsTextures.Length; i++)
				{
					if (TilesetsMaterials[i] != null)
						TilesetsMaterials[i] = null;
					
					// The cast gives a null main texture for any texture that is not a Texture2D.
					TilesetsMaterials[i] = new Material(Shader.Find("Unlit/Transparent"));
					TilesetsMaterials[i].name = "Tileset " + tilesets[i].name;
					TilesetsMaterials[i].mainTexture = TilesetsTextures[i] as Texture2D;
				}
			}
			

			
		} 
			
		// Scans tileset 0's gids from firstgid to firstgid + amountTiles - 1; for example,
		// firstgid 1 and 80 tiles gives gids 1 through 80. Gids with no property entry are
		// skipped.
		for (int i = tilesets[0].firstgid; i <= tilesets[0].firstgid + tilesets[0].amountTiles - 1; i++)
		{
			if (tilesets[0].tileProperties.ContainsKey(i))
			{
				Dictionary<string,string> d = tilesets[0].tileProperties[i];
				if (d != null)
				{
					if (d.ContainsKey("TileType"))
					{
						// Right and left edges can appear in either order. The 2-by-3 block is
						// built as soon as both gids are known, by whichever branch sees the
						// second one.
						if (d["TileType"].Equals("RightEdge"))
						{
							tilesets[0].mRightEdgeGID = i;
							if (tilesets[0].mLeftEdgeGID != 0)
							{
								// Generate The Prefabs using these tiles
								int [,] GIDArray = new int[2,3];
								// First index is x and second is y in GenerateObjectFromGIDArray,
								// so column 0 holds the right-edge gid and the ones 10 and 20
								// after it, and column 1 holds the left-edge gids. Rows stack
								// downward.
								GIDArray[0,0] = tilesets[0].mRightEdgeGID;
								GIDArray[1,0] = tilesets[0].mLeftEdgeGID;
								
								GIDArray[0,1] = tilesets[0].mRightEdgeGID + 10;
								GIDArray[1,1] = tilesets[0].mLeftEdgeGID + 10;
								
								GIDArray[0,2] = tilesets[0].mRightEdgeGID + 20;
								GIDArray[1,2] = tilesets[0].mLeftEdgeGID + 20;
								
								tilesets[0].mRightEdgePrefab = GenerateObjectFromGIDArray(GIDArray);
								tilesets[0].mLeftEdgePrefab = GenerateObjectFromGIDArray(GIDArray);
							}
						}
						else if (d["TileType"].Equals("LeftEdge"))
						{
							tilesets[0].mLeftEdgeGID = i;
							if (tilesets[0].mRightEdgeGID != 0)
							{
								// Generate The Prefabs using these tiles
								int [,] GIDArray = new int[2,3];
								GIDArray[0,0] = tilesets[0].mRightEdgeGID;
								GIDArray[1,0] = tilesets[0].mLeftEdgeGID;
								
								GIDArray[0,1] = tilesets[0].mRightEdgeGID + 10;
								GIDArray[1,1] = tilesets[0].mLeftEdgeGID + 10;
								
								GIDArray[0,2] = tilesets[0].mRightEdgeGID + 20;
								GIDArray[1,2] = tilesets[0].mLeftEdgeGID + 20;
								
								tilesets[0].mRightEdgePrefab = GenerateObjectFromGIDArray(GIDArray);
								tilesets[0].mLeftEdgePrefab = GenerateObjectFromGIDArray(GIDArray);
							}	
						}
						else if (d["TileType"].Equals("MiddleEdgeLeft0"))
						{
							// Builds a 2-by-3 block from gid i via GenerateObjectFromGID, taking
							// i, i+1 on the first row, then one tileset row below for each further
							// row.
							tilesets[0].mTopEdgePrefab = GenerateObjectFromGID(i, 2,3);
							tilesets[0].mBottomEdgePrefab = GenerateObjectFromGID(i,2,3);
							
							tilesets[0].mMiddleEdgeLeftGID = i;
						}
						else if (d["TileType"].Equals("MiddleEdgeRight0"))
						{
							tilesets[0].mMiddleEdgeRightGID = i;
						}
						else if (d["TileType"].Equals("BlockTile"))
						{
							// Only the gid is recorded for block tiles and middle edges; no object
							// is generated for them here.
							tilesets[0].mBlockedGID = i;
						}
						else if (d["TileType"].Equals("LeftExit"))
						{
							
							tilesets[0].mTopBottomExitEdgePrefab = GenerateObjectFromGID(i,2,3);

						}
					}
				}
			}
			
		}
				
		// Hide Prefabbed Tiles In The Scene
		if (!tilesets[0].tileBasedEdges) {
		// Runs unless TileBasedEdges is true, and it needs all five edge prefab objects, so the
		// master tileset must define RightEdge, LeftEdge, MiddleEdgeLeft0 and LeftExit tile types.
		// The objects are grouped under a holder and moved far from the play area.
		GameObject prefabsHolder = new GameObject(tilesets[0].name + " Prefabs");
		tilesets[0].mRightEdgePrefab.transform.parent = prefabsHolder.transform;
		tilesets[0].mRightEdgePrefab.transform.position = new Vector3(9990,9990,999);
		tilesets[0].mRightEdgePrefab.transform.localScale = new Vector3(1,1,1);	
		
		tilesets[0].mLeftEdgePrefab.transform.parent = prefabsHolder.transform;
		tilesets[0].mLeftEdgePrefab.transform.position = new Vector3(9990,9990,999);
		tilesets[0].mLeftEdgePrefab.transform.localScale = new Vector3(1,1,1);				
		
		tilesets[0].mTopEdgePrefab.transform.parent = prefabsHolder.transform;
		tilesets[0].mTopEdgePrefab.transform.position = new Vector3(9990,9990,999);
		tilesets[0].mTopEdgePrefab.transform.localScale = new Vector3(1,1,1);
		
		tilesets[0].mBottomEdgePrefab.transform.parent = prefabsHolder.transform;
		tilesets[0].mBottomEdgePrefab.transform.position = new Vector3(9990,9990,999);
		tilesets[0].mBottomEdgePrefab.transform.localScale = new Vector3(1,1,1);

			tilesets[0].mTopBottomExitEdgePrefab.transform.parent = prefabsHolder.transform;
			tilesets[0].mTopBottomExitEdgePrefab.transform.position = new Vector3(9099,9990,999);
			tilesets[0].mTopBottomExitEdgePrefab.transform.localScale = new Vector3(1,1,1);
		}
		
		// Clearing the loading flag lets Update build meshes on its next pass.
		mbLoadingXML = false;
		mbLoadedMasterData = true;
		return true;
		
	}
	
	// Stage XML loads additional data about how to generate a tilemap for a particualr stage, like object locations, and lighting
	public void CreateLayersFromXML(string inXMLDocument)
	{
		// Prepares stage data but builds nothing itself. It ensures master data is loaded, clears
		// the previous background objects, parses the stage document into layers, and sets
		// reloadAndCommit so Update does the build.
		if (!mbLoadedMasterData)
		{
			LoadMasterXML("ForestMaster");
		}

		// Stored before the checks below, so a blank or single-space name is remembered and simply
		// leaves layers empty.
		mStageXMLFilename = inXMLDocument;
		// Instead of destroying this object, just destroy its children
		if (Labyrinth.GetInstance () != null)
		{
			GameObject backgroundObjectParent = Labyrinth.GetInstance ().mLabyrinthGroupObject.transform.Find ("BackgroundObjects").gameObject;
			if (backgroundObjectParent != null)
			{
				// Destroy is deferred to the end of the frame, so childCount does not shrink
				// during this loop and every index stays valid.
				for (int i=0;i<backgroundObjectParent.transform.childCount;i++)
				{
					Destroy (backgroundObjectParent.transform.GetChild (i).gameObject);
				}
			}
		}
		// With no stage layers parsed, GenerateLayers builds every layer type from random tile
		// data instead of stage data.
		mainCamera = Camera.main;
		// Clean up old data
		
		layers = new List<TilelayerData>();
		
		// Load data for the stage xml document
		bool bLoadedStageXML = false;
		
		// Load XML
		if (mStageXMLFilename.Length > 0 && !mStageXMLFilename.Equals(" "))
		{
			// Any exception from loading or parsing is swallowed, including a missing resource,
			// which fails on stageMap.text. The load flag then stays false and no layers are
			// added.
			TextAsset stageMap = FileUtility.LoadResource(mStageXMLFilename) as TextAsset;
			
			try
			{
				mStageXmlDocument = new XmlDocument();
				mStageXmlDocument.LoadXml(stageMap.text);
				bLoadedStageXML = true;
			} catch(System.Exception)
			{
			}
			
			
			if (bLoadedStageXML)
			{
				// Only a root named "map" is read; any other root leaves layers empty.
				if (mStageXmlDocument.DocumentElement.Name == "map")
				{
					// Read layer datas
					
					XmlNode nd = mStageXmlDocument.DocumentElement.FirstChild;
					
					// Stage children are walked in document order. When two layers share a type,
					// GenerateLayers uses the first one added.
					while (nd != null)
					{
						if (nd.Name.Equals("layer"))
						{
							TilelayerData layer = new TilelayerData();
							layer.isObjectLayer = false;
							
							layer.name = nd.Attributes["name"].Value;
							
							// Renames the manager's own GameObject, so it ends up named after the
							// last layer or object group read.
							gameObject.name = layer.name;
							layer.tileLayerType = GetTileLayerForString(layer.name);
							// Expects one tile element per cell with a gid attribute, listed row
							// by row.
							XmlNodeList layerNodeList = nd.SelectNodes("data/tile");
							
							// This should also just be set to only not show all of these tiles once we don't need them anymore
							int row = 0;
							int col = 0;
							
							// Sized height by width from the master map, not the stage, so the
							// stage layer must not list more than height times width tiles.
							layer.gids = new int[this.tilemapHeight, this.tilemapWidth];
							
							for (int i=0; i < layerNodeList.Count; i++) {
								
								// Store GID
								layer.gids[row, col] = System.Convert.ToInt32(layerNodeList[i].Attributes["gid"].Value);
								
								col++;
								// Wraps to the next row after every width tiles. With width 3, i =
								// 0, 1, 2 fill row 0 columns 0 to 2, and i = 3 starts row 1.
								if ((i + 1) % tilemapWidth == 0) {
									row++;
									col = 0;
								}
								
							}
							
							layers.Add(layer); // Add layer data to layers list
						}
						else if (nd.Name.Equals("objectgroup"))
						{
							// Object Layer
							TilelayerData objectLayer = new TilelayerData();
							// Object layers keep each object's gid and pixel position;
							// GenerateLayers draws them as single quads.
							objectLayer.isObjectLayer = true;
							
							objectLayer.name = nd.Attributes["name"].Value;
							
							this.gameObject.name = objectLayer.name;
							
							objectLayer.tileLayerType = GetTileLayerForString(objectLayer.name);
							
							XmlNodeList objectNodeList = nd.SelectNodes("object");
							
							objectLayer.tileObjectDatas = new TileObjectData[objectNodeList.Count];
							
							// Iterate through this object's nodes
							for (int i=0; i < objectNodeList.Count; i++) {
								
								TileObjectData tileObject;
								tileObject = new TileObjectData();
								
								// Grab the GID of this tile so we know who to assign it to when we 
								// build the tile data
								tileObject.gid = System.Convert.ToInt32(objectNodeList[i].Attributes["gid"].Value);
								// Convert.ToInt32 on a fractional coordinate string throws, so
								// object x and y must be whole numbers.
								tileObject.x = System.Convert.ToInt32(objectNodeList[i].Attributes["x"].Value);
								tileObject.y = System.Convert.ToInt32(objectNodeList[i].Attributes["y"].Value);
								// Every object is one tile wide and one tile high regardless of
								// its source size.
								tileObject.xSize = 1;
								tileObject.ySize = 1;
								
								objectLayer.tileObjectDatas[i] = tileObject;
								
							}
							
							layers.Add(objectLayer); // Add layer data to layers list
						}
						
						nd = nd.NextSibling;
					}
				}
			}
		}
		
		// Set even when parsing failed, so Update still rebuilds, using random generation for
		// every type.
		reloadAndCommit = true;
	}
	
	/// <summary>
	/// Recomputes scale and scaleY from the fixed ortho size and tileHeight. Every builder calls it
	/// first because tileHeight changes when a new master loads.
	/// </summary>
	private void RecalculateScale() {
		// Calculate Tile Size & Map Position
		mainCamera = Camera.main;

		if (mainCamera != null && mainCamera.isOrthoGraphic) 
			mCameraOrthoSize = mainCamera.orthographicSize;
		// Whatever the camera reported, the size used is 100, so scale is always 0.3125; with
		// 32-pixel tiles scaleY becomes 10.
		mCameraOrthoSize = 100;
		
		scale = (2 * mCameraOrthoSize / kTargetSize);
		
		scaleY = tileHeight * scale;
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Calls Labyrinth.GetInstance() on its result without a null check, so a labyrinth
		// instance must exist whenever reloadAndCommit is set.
		if (reloadAndCommit && !Labyrinth.GetInstance().mbInitializingFloor)
		{
			// Scale needs to be updated in update because our camera position isn't 100 percent
			// determined in awake, and so needs to be adjusted when we're properly initialized
			RecalculateScale();
			
			// Skips generation while a master load is in progress or before any master data
			// exists, but still reparents existing layer objects and clears the flag below. A
			// request made at that time is not retried until something sets reloadAndCommit again.
			if (!mbLoadingXML && mbLoadedMasterData)
			{
				if (tilesets != null && TilesetsTextures != null)
				{
					if (TilesetsTextures.Length == tilesets.Count)
					{
						bool bShouldGenerateMeshes = true;
						
						// Recreates each material from its texture before building. A null texture
						// stops generation for this request, so every tileset image must load.
						for (int i = 0; i < TilesetsTextures.Length; i++)
						{
							if (TilesetsTextures[i] != null)
							{
								if (TilesetsMaterials[i] != null)
									TilesetsMaterials[i] = null;
								
								TilesetsMaterials[i] = new Material(Shader.Find("Unlit/Transparent"));	
								TilesetsMaterials[i].name = "Tileset " + tilesets[i].name;
								TilesetsMaterials[i].mainTexture = TilesetsTextures[i] as Texture2D;
							}
							else
							{
								bShouldGenerateMeshes = false;
								break;
							}
						}
						
						if (bShouldGenerateMeshes)
						{
							// Outside overlays are generated only after GenerateLayers has created
							// the new layer objects.
							GenerateLayers();
							
							Labyrinth.GetInstance().GenerateOutsideOverlays();

						}
					}
				}
			}

			// Reparent all the child layers we have already generated to the Labyrinth Group Object stored in the singleton labyrinth
			// NOTE LabyrinthGroup is the name of the labyrinth prefab this script is attached to
			GameObject backgroundObjectHolder = null;
			// Throws if the labyrinth's group object has no BackgroundObjects child.
			if (Labyrinth.GetInstance() != null)
			{
				backgroundObjectHolder = Labyrinth.GetInstance().mLabyrinthGroupObject.transform.Find("BackgroundObjects").gameObject;
			}
			
			// Layer objects get a local position and scale reset under BackgroundObjects, or keep
			// their current parent when there is no labyrinth.
			for (int i=0;i<mLayerObjects.Count;i++)
			{
				if (backgroundObjectHolder != null)
				{
					mLayerObjects[i].transform.parent = backgroundObjectHolder.transform;
				}
				mLayerObjects[i].transform.localPosition = new Vector3(0,0,0);
				mLayerObjects[i].transform.localScale = new Vector3(1,1,1);
				
				
				// Local z by object name: UpperPropsLayer -200, LowerPropsLayer -2,
				// YSortedPropsLayer 2, BackgroundLayer 19, EdgeLayer -5; other names stay at 0.
				Vector3 offset = new Vector3(0,0,0);
				if (mLayerObjects[i].name.Equals("EdgeLayer"))
				{
					// Some weird bug where the edges repeat
					// this disables that
					mLayerObjects[i].SetActive(false);
					// The offset is set before the object is deactivated, but an inactive object
					// is not drawn whatever its z.
					offset.z = -5;
				}
				else if(mLayerObjects[i].name.Equals("UpperPropsLayer"))
				{
					offset.z = -200;
				} 
				else if (mLayerObjects[i].name.Equals("YSortedPropsLayer"))
				{
					offset.z = 2;
				} 
				else if (mLayerObjects[i].name.Equals("LowerPropsLayer"))
				{
					offset.z = -2;
				} 
				else if (mLayerObjects[i].name.Equals("BackgroundLayer"))
				{
					offset.z = 19;
				}
				
				mLayerObjects[i].transform.localPosition = offset;
			}
			
			// Always true inside this block, so the request is consumed whether or not meshes were
			// built.
			if (reloadAndCommit)
				reloadAndCommit = false;
		}
	}

	private Vector3 GetUnityCoordinatesFromTiledCoordinate(Vector3 inCoordinates)
	{

		// Moves x left and y up by half of the tileset's image size multiplied by its tile size.
		// For example, image width 256 and tile width 32 move x left by 4096.
		Vector3 translation = inCoordinates;
		// Translation values we have figured out through using the editing tool
		translation.x -= tilesets[0].imagewidth * tilesets[0].tilewidth / 2.0f;
		translation.y += tilesets[0].imageheight * tilesets[0].tileheight / 2.0f;

		return translation;
	}

	bool[,] GetTiledLabyrinthBlockedData()
	{

		// Grid of 12 rows by 14 columns where true marks a cell blocked by the labyrinth. Cells
		// not written stay false, meaning open.
		bool[,] blockedData = new bool[12, 14];

		// This should return a boolean array of the row width

		GameObject [,] tileObjects = Labyrinth.GetInstance().mTiles;

		// Reads mTiles[0..4, 0..4], so the labyrinth's tile array must be at least 5 by 5. Null
		// entries leave their cells open.
		for (int mapRow = 0; mapRow < 5; mapRow++)
		{ 
			for (int mapCol = 0; mapCol < 5; mapCol++)
			{
				// Some maps don't have the last column
				if (tileObjects[mapRow, mapCol] != null)
				{
					// NOTE we're using rows and columns here a bit oddly.
					int row = (2 * mapRow ) + 1;
					// Each labyrinth cell covers a 2-by-2 block starting at (2*row + 1, 2*col +
					// 1). For example, mapRow 2 and mapCol 3 fill rows 5 to 6 and columns 7 to 8,
					// while row 0, column 0 and everything past index 10 stay open.
					int column =  (2 * mapCol) + 1;
					Tile t = tileObjects[mapRow, mapCol].GetComponent<Tile>();
					// Only a createTileObjectType of Blocked marks the block; other types leave it
					// open.
					bool blocked = t.createTileObjectType == TileObjectType.Blocked;
					blockedData[row, column] = blocked;
					blockedData[row+1, column] = blocked;
					blockedData[row, column+1] = blocked;
					blockedData[row+1, column+1] = blocked; 
				}
			}
		}

		return blockedData;
	}

	/// <summary>
	/// Needs a "width,height" Dimensions entry; a missing key throws KeyNotFoundException, and
	/// malformed numbers throw from int.Parse.
	/// </summary>
	public GameObject GenerateObjectFromGID(int inGID, Dictionary<string, string> inTileProperties)
	{
		string[] dimensions = inTileProperties["Dimensions"].Split(",".ToCharArray());
		return GenerateObjectFromGID(inGID, int.Parse(dimensions[0]), int.Parse (dimensions[1]));
	}

	/*
	 * 
	 * Generates a new gameobject from a gid, width and height, returns the game object
	 * */
	public GameObject GenerateObjectFromGID(int inGID, int inWidth = 1, int inHeight = 1, bool inbCacheMesh = true)
	{
		// Expands a top-left gid into a width-by-height block of consecutive tiles from tileset 0,
		// where x adds 1 and y adds a full tileset row. Example: gid 10, 2 by 3 and 8 tiles per
		// row gives [0,*] = 10, 18, 26 and [1,*] = 11, 19, 27.
		int [,] GIDArray = new int[inWidth, inHeight];
		
		for (int i=0;i<inWidth;i++)
		{
			for (int j=0; j < inHeight; j++)
			{
				GIDArray[i,j] = inGID + i + j * tilesets[0].tilesPerRow;
			}
		}
		return GenerateObjectFromGIDArray(GIDArray, inbCacheMesh);
	}

	public GameObject GenerateObjectFromGIDArray(int [,] inGIDArray, bool inbCacheMesh = true)
	{
		RecalculateScale();
		// The object is named after the [0,0] gid. Builds one quad per non-zero entry, parents the
		// result to BackgroundObjects when the labyrinth exists, and returns it unpositioned.
		GameObject obj = new GameObject(inGIDArray[0,0].ToString());
		
		MeshFilter meshFilter = obj.AddComponent<MeshFilter>();
		MeshRenderer renderer = obj.AddComponent<MeshRenderer>();
		
		Mesh mesh = new Mesh();
		
		// Cached meshes are destroyed by the next GenerateLayers. Passing false leaves the mesh's
		// lifetime to the caller.
		if (inbCacheMesh)
			mCreatedMeshes.Add(mesh);
		
		mesh.name = "GID: " + inGIDArray[0,0].ToString();
		
		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> UV = new List<Vector2>();
		// Triangles are grouped by tileset index, but only index 0 is ever filled.
		Dictionary<int,List<int>> triangles = new Dictionary<int, List<int>>();
		
		float zOffset = 0;
		// Starts at -1 so the first += 4 gives 3, and the quad's indices come out as 0 to 3.
		int triangleIndex = -1; // This number will increase by four each loop 
		
		int tilesetIndex = 0;
		
		// Every gid in the array is mapped with tileset 0's layout, whichever tileset it belongs
		// to.
		int tilesPerRow = tilesets[tilesetIndex].tilesPerRow;
		int firstgid = tilesets[tilesetIndex].firstgid;
		float imagewidth = tilesets[tilesetIndex].imagewidth;
		float imageheight = tilesets[tilesetIndex].imageheight;
		
		// Create Mesh Based On Modified Algorithm From
		// http://forum.unity3d.com/viewtopic.php?t=74012&start=0&postdays=0&postorder=desc&highlight=cs%3A68etracy%3Bcsbackup_429
		if (!triangles.ContainsKey(tilesetIndex))
			triangles.Add(tilesetIndex,new List<int>());
		
		for (int i=0; i <= inGIDArray.GetUpperBound(0); i++)
		{
			for (int j=0; j <= inGIDArray.GetUpperBound(1); j++)
			{
				// Gid 0 is an empty cell: it adds no quad, so later quads take the next free
				// vertex indices.
				if (inGIDArray[i,j] == 0)
					continue;
				// Create a quad to add to the mesh
				Vector3 topleft = new Vector3((-tileWidth/2.0f)*scale, -((0+tileHeight + tileHeight/2.0f)*scale)+scaleY, 0);
				
				// The starting corner is scaled, but steps between tiles are whole tile sizes.
				// With 32-pixel tiles and scale 0.3125, the start is (-5, -5), and cell (1, 2)
				// starts at (27, -69).
				topleft.x += i*tileWidth;
				topleft.y -= j*tileHeight;
				
				// Adds +tileHeight, so the corners labelled bottom have the larger y; the UVs
				// below are paired to match.
				Vector3 bottomright = topleft + new Vector3(tileWidth, tileHeight, 0);
				
				Vector3 vertex1 = new Vector3(topleft.x, topleft.y, zOffset); // Top Left
				Vector3 vertex2 = new Vector3(bottomright.x, topleft.y, zOffset); // Top Right
				Vector3 vertex3 = new Vector3(topleft.x, bottomright.y, zOffset); // Bottom Left
				Vector3 vertex4 = new Vector3(bottomright.x, bottomright.y, zOffset); // Bottom Right
				
				vertices.Add(vertex1);
				vertices.Add(vertex2);
				vertices.Add(vertex3);
				vertices.Add(vertex4);
				
				// Create triangles for this quad
				triangleIndex += 4; // Increment Triangle Index - we're not using all of these vertices but that's ok
				
				// Two triangles per quad from its four vertices, in the order base, base+2, base+1
				// and base+1, base+2, base+3; the first quad gives 0, 2, 1, 1, 2, 3.
				triangles[tilesetIndex].Add(triangleIndex-3);
				triangles[tilesetIndex].Add(triangleIndex-1);
				triangles[tilesetIndex].Add(triangleIndex-2);
				triangles[tilesetIndex].Add(triangleIndex-2);
				triangles[tilesetIndex].Add(triangleIndex-1);
				triangles[tilesetIndex].Add(triangleIndex);
				
				int gid = inGIDArray[i,j];
				
				// UV Coordinates
				int i2 = gid - firstgid + 1; //tile id
				// Converts the gid to a 1-based position in the tileset. The loop below reduces it
				// to a column within the row and counts the 1-based row in n.
				int n = 1;
				
				// Actual Tileset Tile Id
				
				// Work Out Row That Tile Is On
				for (; i2 > tilesPerRow; i2 -= tilesPerRow)
				{
					// Example: 8 tiles per row, firstgid 1 and gid 20 gives 20, then 12, then 4,
					// so column 4 on row n = 3.
					n++;
				}
				
				//? why tilewidth not spritewidth
				float tileWidthInTiles = tileWidth;
				float tileHeightInTiles = tileHeight;
				
				// Pixel distance from the left edge to the tile's left side; with 32-pixel tiles,
				// no spacing and no margin, column 4 gives 3 * 32 = 96.
				float dimensionInTilesX = (i2 - 1) * (tileWidth + tilesets[tilesetIndex].spacing) + tilesets[tilesetIndex].margin; // Should tileWidth be in tile length or sprite length
				// Pixel distance from the top edge to the bottom of row n; row 3 with 32-pixel
				// tiles gives 96.
				float dimensionInTilesY = (tileHeight + tilesets[tilesetIndex].spacing) * n - tilesets[tilesetIndex].spacing + tilesets[tilesetIndex].margin;
				
				float xOffsetInPixels = dimensionInTilesX;
				float ySizeInPixels = imageheight;
				
				float xOffset, ySize = ySizeInPixels;
				
				// I don't remember why these if statements exist - the goal was to prevent it from trying to 
				// divide by 0
				if (xOffsetInPixels != 0)
				{
					// Divides by image width to get a UV x; 96 / 256 = 0.375.
					xOffset = (xOffsetInPixels/(imagewidth));
				} else
				{
					xOffset = 0;
				}
				
				// With dimensionInTilesY always at least one tile height when tiles are non-zero,
				// ySize becomes the ratio here, for example 96 / 256 = 0.375.
				if (dimensionInTilesY != 0)
					ySize = (dimensionInTilesY/(ySizeInPixels));
				
				// UV y counts upward from the bottom, so the row's bottom sits at 1 - 0.375 =
				// 0.625 in the example.
				Vector2 UVOffset = new Vector2(xOffset, 1 - ySize);
				
				// One tile in UV units: 32 / 256 = 0.125, so the example tile covers x 0.375 to
				// 0.5 and y 0.625 to 0.75 before insets.
				Vector2 uvTileSize = new Vector2(tileWidthInTiles/(imagewidth),tileHeightInTiles/(imageheight));
				
				Vector2 tempOffset = UVOffset;
				
				// UV Bleeding Offset - this is supposed to stop the shaders from bleeding onto the next tile.  However, we have an unplaceable tile so we'll adjust it to make this work
				float xBleedingOffset = kBleedingOffset;
				// 754 / imageheight is float division because imageheight is a float.
				float yBleedingOffset = kBleedingOffset * (754 / imageheight);
				
				// Each corner moves inward by the insets, in the same vertex order as the quad.
				UV.Add(tempOffset + new Vector2(uvTileSize.x * 0 + xBleedingOffset, uvTileSize.y * 0	 + yBleedingOffset));
				UV.Add(tempOffset + new Vector2(uvTileSize.x * 1 - xBleedingOffset, uvTileSize.y * 0	 + yBleedingOffset));
				UV.Add(tempOffset + new Vector2(uvTileSize.x * 0 + xBleedingOffset, uvTileSize.y * 1 - yBleedingOffset));
				UV.Add(tempOffset + new Vector2(uvTileSize.x * 1 - xBleedingOffset, uvTileSize.y * 1 - yBleedingOffset));
			}
		}
		
		mesh.vertices = vertices.ToArray();
		mesh.uv = UV.ToArray();
		
		// Always true here, since key 0 is added before the loop even when every gid is 0.
		if (triangles.Count > 0)
		{
			// With one tileset the mesh has a single triangle list. With more, it gets one submesh
			// per tileset, matching the materials array, and every submesh except 0 is empty.
			if (_amountTilesets == 1)
			{
				mesh.triangles = triangles[0].ToArray();
			} else
			{
				mesh.subMeshCount = _amountTilesets;
				
				for (int j=0; j < _amountTilesets; j++)
				{
					if (triangles.ContainsKey(j))
					{
						mesh.SetTriangles(triangles[j].ToArray(), j);
					} else
					{
						mesh.SetTriangles(new int[0], j);
					}
				}
			}
		}
		meshFilter.mesh = mesh;
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		// Runs after normals and bounds, which come from the final vertex set.
		mesh.Optimize();
		
		// Shares the manager's material array, so all generated objects draw with the same
		// materials, which Update replaces on each build.
		renderer.sharedMaterials = TilesetsMaterials;

		GameObject mBackgroundObjects = null;
		// The null checks on the labyrinth and its group do not cover a missing BackgroundObjects
		// child, which throws.
		if (Labyrinth.GetInstance() != null && Labyrinth.GetInstance().mLabyrinthGroupObject != null)
		{
			mBackgroundObjects = Labyrinth.GetInstance().mLabyrinthGroupObject.transform.Find("BackgroundObjects").gameObject;
		}
		if (mBackgroundObjects != null)
		{
			obj.transform.parent = mBackgroundObjects.transform;
		}
		// Scale is reset after parenting so the object is not shrunk or grown by its new parent.
		obj.transform.localScale = new Vector3(1,1,1);
		
		return obj;
	}

	/// <summary>
	/// Looks up inOrnamentKey on tile inGID to get an ornament name, finds the tileset 0 gid whose
	/// OrnamentName property matches, and builds that tile's block positioned at a property-defined
	/// offset. Returns null when the tile has no such key, and callers test for that.
	/// </summary>
	public GameObject GenerateOrnamentTile(int inGID, string inOrnamentKey = "OrnamentTile")
	{
		// Stacked ornaments
		if (tilesets[0].tileProperties.ContainsKey(inGID) &&  tilesets[0].tileProperties[inGID].ContainsKey (inOrnamentKey)){

			// Throws if inGID has properties but the value under inOrnamentKey is not a string
			// GetGIDWithKeyValue can match; the returned gid is used as is.
			string ornamentString = tilesets[0].tileProperties [inGID] [inOrnamentKey];
			
			// Get the GID of the Ornament Tile
			int ornamentGID = tilesets [0].GetGIDWithKeyValue ("OrnamentName", ornamentString);
			// An ornament without Dimensions is built as a single tile.
			int width = 1;
			int height = 1;
			
			if (tilesets[0].tileProperties.ContainsKey(ornamentGID) && tilesets [0].tileProperties [ornamentGID].ContainsKey ("Dimensions"))
			{
				
				
				string[] dimensionsString = tilesets[0].tileProperties[ornamentGID]["Dimensions"].Split (',');
				width = int.Parse(dimensionsString[0]);
				height = int.Parse(dimensionsString[1]);
			}
			
			// Default relative offset
			float x = 0;
			// The offset is read from the calling tile's properties, not the ornament's: OrnamentZ
			// gives z, and RelativeOrnamentPosition "x,y" gives x and y.
			float y = 0;
			float z = 0;
			
			if (tilesets[0].tileProperties[inGID].ContainsKey("OrnamentZ"))
			{
				z = float.Parse(tilesets[0].tileProperties[inGID]["OrnamentZ"]);
			}
			
			// Use the GIDtile's relative position
			if (tilesets[0].tileProperties[inGID].ContainsKey("RelativeOrnamentPosition"))
			{
				string[] relativePosition = tilesets[0].tileProperties[inGID]["RelativeOrnamentPosition"].Split(',');
				x = float.Parse (relativePosition[0]);
				y = float.Parse (relativePosition[1]);
			}
			
			
			// Special case for exits
			if (inOrnamentKey.Equals("TopExitOrnament"))
			{
				// For the exit keys, the exit-specific position replaces RelativeOrnamentPosition
				// when present; z is not affected.
				if (tilesets[0].tileProperties[inGID].ContainsKey("TopExitRelativeOrnamentPosition"))
				{
					string[] relativePosition = tilesets[0].tileProperties[inGID]["TopExitRelativeOrnamentPosition"].Split(',');
					x = float.Parse (relativePosition[0]);
					y = float.Parse (relativePosition[1]);
				}
			}
			
			if (inOrnamentKey.Equals("BottomExitOrnament"))
			{
				if (tilesets[0].tileProperties[inGID].ContainsKey("BottomExitRelativeOrnamentPosition"))
				{
					string[] relativePosition = tilesets[0].tileProperties[inGID]["BottomExitRelativeOrnamentPosition"].Split(',');
					x = float.Parse (relativePosition[0]);
					y = float.Parse (relativePosition[1]);
				}
			}
			
			// Built with mesh caching on, so the next GenerateLayers destroys this mesh.
			GameObject retVal = GenerateObjectFromGID(ornamentGID, width, height);
			retVal.name = inOrnamentKey;
			// Sets the local position under BackgroundObjects when that exists; callers then add
			// to or replace these values.
			retVal.transform.localPosition = new Vector3(x, y, z);
			
			// Generate the ornament for this ornament tile if there is one 
			GenerateOrnamentTile (ornamentGID, "OrnamentTile");
			
			// The nested ornament built above, from the ornament tile's own OrnamentTile key, is
			// not returned. It keeps the offset set from that tile's properties.
			return retVal;
		}

		return null;
	}
	
	/// <summary>
	/// Destroys the previous layer meshes and objects, recreates the helper groups under
	/// LabyrinthGroup, then builds one GameObject per layer type in a fixed order. Background is a
	/// grid mesh. Lower, y-sorted and upper props are random prop objects when the stage lacks that
	/// layer, or quads from an object layer when it has one.
	/// </summary>
	private void GenerateLayers() {
		// Clean up old layers
		for (int i=0; i < mCreatedMeshes.Count; i++)
		{
			// Destroy is deferred, so old meshes and objects stay valid until the frame ends while
			// new ones are built alongside them.
			Destroy(mCreatedMeshes[i]);
		}

		mCreatedMeshes.Clear();

		for (int i=0; i < mLayerObjects.Count; i++)
		{
			Destroy(mLayerObjects[i]);
		}

		mLayerObjects.Clear();
		
		// Rescale before building, since quad sizes use scale and scaleY.
		RecalculateScale();

		// Array For Storing Layer Types In An Order That Will Preserve Tile Layering
		List<TileLayerType> layerTypes = new List<TileLayerType>();
		// Order fixes the build order and the order in mLayerObjects; the visible stacking comes
		// from Update's per-name z offsets.
		layerTypes.Add(TileLayerType.BackgroundLayer);
		layerTypes.Add(TileLayerType.LowerPropsLayer);
		layerTypes.Add(TileLayerType.YSortedLayer);
		layerTypes.Add(TileLayerType.UpperPropsLayer);
		
		// This is kind of hacky - I'm iterating over the types of layers in the xml map data
		// and assigning them to my preferred z order.

		GameObject ambientGroup = null;
		// DestroyImmediate is needed here because a deferred Destroy would leave the group
		// findable and the loop would never end. A scene object named LabyrinthGroup must exist,
		// or Find returns null and this throws.
		while (GameObject.Find ("LabyrinthGroup").transform.Find ("AmbientGroup") != null)
		{
			GameObject t = GameObject.Find ("LabyrinthGroup").transform.Find ("AmbientGroup").gameObject;
			DestroyImmediate (t);
		}
		// A fresh ambient group holds walk-over colliders and most effect prefabs for this
		// generation.
		ambientGroup = new GameObject ("AmbientGroup");
		ambientGroup.transform.parent = GameObject.Find ("LabyrinthGroup").transform;
		ambientGroup.transform.localScale = new Vector3 (1, 1, 1);
		ambientGroup.transform.localPosition = new Vector3 (0, 0, 0);

		// Non Reggen Group
		GameObject nonRegenGroup = null;
		// The non-regen group is kept if present, so upper props placed there survive regeneration
		// until LoadMasterXML removes the group.
		if (GameObject.Find ("LabyrinthGroup").transform.Find ("NonRegenGroup") != null)
		{
			nonRegenGroup = GameObject.Find ("LabyrinthGroup").transform.Find ("NonRegenGroup").gameObject;
		} else
		{
			nonRegenGroup = new GameObject ("NonRegenGroup");
		}
		nonRegenGroup.transform.parent = GameObject.Find ("LabyrinthGroup").transform;
		nonRegenGroup.transform.localScale = new Vector3 (1, 1, 1);
		nonRegenGroup.transform.localPosition = new Vector3 (0, 0, 0);

		// SpriteStudioGroup
		GameObject spriteStudioGroup = null;
		// Same immediate removal as the ambient group; lower-prop effect prefabs go into the new
		// group.
		while (GameObject.Find ("LabyrinthGroup").transform.Find ("SpriteStudioGroup") != null)
		{
			GameObject t = GameObject.Find ("LabyrinthGroup").transform.Find ("SpriteStudioGroup").gameObject;
			DestroyImmediate (t);
		}
		spriteStudioGroup = new GameObject ("SpriteStudioGroup");
		spriteStudioGroup.transform.parent = GameObject.Find ("LabyrinthGroup").transform;
		spriteStudioGroup.transform.localScale = new Vector3 (1, 1, 1);
		spriteStudioGroup.transform.localPosition = new Vector3 (0, 0, 0);

		for (int i=0; i < layerTypes.Count; i++)
		{
			// Per-layer grid with 12 rows by 14 columns of gids chosen by random background
			// placement. Zero means no tile was placed; only the background branch uses it.
			int [,] blockedData = new int[12,14];
			for (int j=0; j < 12; j++)
			{
				for (int k=0; k < 14; k++)
				{
					blockedData[j,k] = 0;
				}
			}
				
			// Find tile layer data of the matching type
			TilelayerData tileLayer = null;
			// The first stage layer with a matching type wins; null means this type is generated
			// randomly.
			for (int t=0; t < layers.Count; t++) {
				if (layers [t].tileLayerType == layerTypes [i]) {
					tileLayer = layers [t];
					break;
				}
			}
			
			// The layer object gets its name from GetStringForTileLayerType, which Update's z
			// offsets depend on.
			GameObject obj = new GameObject(GetStringForTileLayerType(layerTypes[i]));
			
			MeshFilter meshFilter = obj.AddComponent<MeshFilter>();
			MeshRenderer renderer = obj.AddComponent<MeshRenderer>();
			
			Mesh mesh = new Mesh();
			
			// Every layer mesh is listed for destruction on the next rebuild, including those of
			// prop layers that never receive geometry.
			mCreatedMeshes.Add(mesh);
			
			mesh.name = obj.name;
			
			List<Vector3> vertices = new List<Vector3>();
			List<Vector2> UV = new List<Vector2>();
			Dictionary<int,List<int>> triangles = new Dictionary<int, List<int>>();
			
			float zOffset = 0;
			int triangleIndex = -1; // This number will increase by four each loop 
			
			if (layerTypes[i] == TileLayerType.BackgroundLayer)
			{
				// With no stage background, BGFill tiles are placed at random into cells the
				// labyrinth leaves open.
				if(tileLayer == null)
				{
					// One entry per copy to place, holding the index of its RandomTileData.
					// Example: entry 0 with range 1 to 2 and entry 1 with range 0 to 0 gives [0]
					// or [0, 0].
					List<int> toGenerateMap = new List<int>();
					for (int k = 0; k < tilesets[0].mAllowedRandomTileData.Count; k++)
					{
						int amountToGenerate = UnityEngine.Random.Range(tilesets[0].mAllowedRandomTileData[k].minimum, tilesets[0].mAllowedRandomTileData[k].maximum + 1);
						for (int l = 0; l < amountToGenerate; l++)
						{
							toGenerateMap.Add(k);
						}
					}
					
					// Placements mark this map as they go, so later copies cannot overlap earlier
					// ones or labyrinth-blocked cells.
					bool[,] blockedMap = GetTiledLabyrinthBlockedData();
					for (int k = 0; k < toGenerateMap.Count; k++)
					{
						// go through blocked map and fill it with our first options
						List<KeyValuePair<int,int>> openKeys = new List<KeyValuePair<int, int>>();
						// Open cells are gathered again for every copy, since the last placement
						// may have closed some.
						for (int j = 0; j < 12; j++)
						{
							for (int l = 0; l < 14; l++)
							{
								if (blockedMap[j,l] == false)
								{
									openKeys.Add(new KeyValuePair<int, int>(j, l));
								}
							}
						}
						
						bool free = false;
						int selectedIndex = 0;
						// Picks random candidates until the tile's footprint fits. A failing
						// candidate is removed, and when none are left this copy is skipped.
						while (!free  && openKeys.Count > 0)
						{
							// Integer Range excludes the maximum, so this picks an index from 0 to
							// Count - 1.
							selectedIndex = UnityEngine.Random.Range(0, openKeys.Count);
							free = true;
							// Go through and make sure all the blocked areas for this tile are free
							
							for (int a = 0; a < tilesets[0].mAllowedRandomTileData[toGenerateMap[k]].width; a++)
							{
								for (int b = 0; b < tilesets[0].mAllowedRandomTileData[toGenerateMap[k]].height; b++)
								{
									// The footprint spans width along the first index and height
									// along the second, starting at the candidate cell. Any cell
									// past 12 or 14, or already blocked, rejects the candidate.
									if (openKeys[selectedIndex].Key + a < 12)
									{
										if (openKeys[selectedIndex].Value + b < 14)
										{
											if (blockedMap[openKeys[selectedIndex].Key + a, openKeys[selectedIndex].Value + b])
											{
												free = false;
												openKeys.RemoveAt(selectedIndex);
												openKeys.TrimExcess();
												break;
											} 
										} else
										{
											free = false;
											openKeys.RemoveAt(selectedIndex);
											openKeys.TrimExcess();
											break;
										}
									} else
									{
										free = false;
										openKeys.RemoveAt(selectedIndex);
										openKeys.TrimExcess();
										break;										
									}
								}
								if (free == false)
								{
									break;
								}
							}
							
						}
						
						// Tested after the loop so that a copy with no fitting candidate places
						// nothing.
						if (free)
						{
							for (int a = 0; a < tilesets[0].mAllowedRandomTileData[toGenerateMap[k]].width; a++)
							{
								for (int b= 0; b < tilesets[0].mAllowedRandomTileData[toGenerateMap[k]].height; b++)
								{
									// Marks the footprint blocked and writes each cell's gid as
									// the tile's gid plus a, plus b tileset rows. Example: gid 40,
									// width 2, height 1 at (3, 5) gives [3,5] = 40 and [4,5] = 41.
									blockedMap[openKeys[selectedIndex].Key + a, (openKeys[selectedIndex].Value + b)] = true;
									blockedData[openKeys[selectedIndex].Key + a, (openKeys[selectedIndex].Value + b)] = tilesets[0].mAllowedRandomTileData[toGenerateMap[k]].gid+ a+ b * tilesets[0].tilesPerRow;
								}
							}
						}
					}
				}
				
				// Adjust Background Layer Height since everything is aligned to the top
				if (tilesets[0].imageheight > 754)
				{
					// For tileset images taller than 754 pixels, the whole BackgroundObjects
					// holder is moved to local y -69.
					GameObject backgroundHolder = Labyrinth.GetInstance().mLabyrinthGroupObject.transform.Find("BackgroundObjects").gameObject;
					
					Vector3 adjustedHeight = backgroundHolder.transform.localPosition;

					adjustedHeight.y = -69;
					backgroundHolder.transform.localPosition = adjustedHeight;
				}
				// Bottom Layer Blocked Off Section
				// Generate bordering and fill content
				for(int j = 1; j <= tilemapHeight; j++) // THESE NUMBERS ARE BACKWARDS - PROBABLY A SIDE EFFECT OF MAKING THEM ZERO INDEXED
				{
					// j runs 1 to tilemapHeight as a 1-based row, and i2 runs 0 to width - 1 as
					// the column. blockedData is read as [i2, j-1], so random generation needs a
					// map at most 12 wide and 14 high.
					for(int i2 = 0; i2 < tilemapWidth; i2++) 
					{
						// Gid comes from the stage layer if present. Otherwise border cells and
						// cells with nothing placed get edge or default tiles, and remaining cells
						// take the placed gid.
						int gid = 0;
						// Algorithm that says, if it's an unplaceable tile OR a border
						if (tileLayer != null)
						{
							gid = tileLayer.gids[j-1,i2];
						}
						// Grab from data
						
						// On the following conditions, we're on an obstructed tile
						// OR we're on a border
						else if( ( j == 1 || j == tilemapHeight || i2 == 0 || i2 == tilemapWidth - 1 || blockedData[i2, j-1] == 0))
						{
							// Tile-based edges pick named edge tiles on the map border and random
							// default tiles inside it; otherwise border cells take any placed gid
							// or a random default.
							if (tilesets[0].tileBasedEdges)
							{
								// Generate to the default edges from our document
								if (j == 1 || j == tilemapHeight || i2 == 0 || i2 == tilemapWidth - 1)
								{
									// No elements generated at this tile location
									string upperleftCornerTile = "UpperLeftCornerTileEdge";
									string lowerleftCornerTile = "LowerLeftCornerTileEdge";
									string upperrightCornerTile = "UpperRightCornerTileEdge";
									string lowerrightCornerTile = "LowerRightCornerTileEdge";
									
									string rightTileEdge = "RightTileEdge";
									string leftTileEdge = "LeftTileEdge";
									string bottomTileEdge = "BottomTileEdge";
									string topTileEdge = "TopTileEdge";
									
									string centerTile = "CenterTileEdge";
									// Counts variants by probing "UpperLeftTileEdge1",
									// "UpperLeftTileEdge2" and so on while the lookup returns a
									// non-zero gid. If 1 and 2 exist and 3 does not, amount ends
									// at 3.
									int amount = 1;
									string currentCenterTile = "UpperLeftTileEdge" + amount.ToString();
									
									while (tilesets[0].GetGIDWithKeyValue("TileType", currentCenterTile) != 0)
									{
										amount++;
										currentCenterTile = "UpperLeftTileEdge" + amount.ToString();
									}
									
									// Create a random index if it's a center tile - too bad we don't do this for the edges
									string index = string.Empty;
									if (amount > 1)
									{
										// Integer Range excludes amount, so with amount 3 the
										// suffix is "0", "1" or "2". With one variant the suffix
										// is empty and plain names are used.
										index = UnityEngine.Random.Range(0, amount).ToString();
									}
									
									// At each corner, a labyrinth corner cell whose tile data t is
									// "W" gets a center tile; otherwise it gets the corner tile.
									// Corner cells checked are mTiles [0,0], [4,0], [0,5] and
									// [4,5].
									if (j == 1 && i2 == 0)
									{
										// See if we have a wall here.
										if (Labyrinth.GetInstance().mTiles[0,0] != null &&
											Labyrinth.GetInstance().mTiles[0,0].GetComponent<Tile>().mTileData.t.Equals("W"))
										{
											gid = tilesets[0].GetGIDWithKeyValue("TileType", centerTile + index);
										} else
										{
											gid = tilesets[0].GetGIDWithKeyValue("TileType", upperleftCornerTile);
										}
										
										
									} else if(j==1 && i2==tilemapWidth-1)
									{
										
										if (Labyrinth.GetInstance().mTiles[4,0] != null && Labyrinth.GetInstance().mTiles[4,0].GetComponent<Tile>().mTileData.t.Equals("W"))
										{
											gid = tilesets[0].GetGIDWithKeyValue("TileType", centerTile + index);
										} else
										{
											gid = tilesets[0].GetGIDWithKeyValue("TileType", upperrightCornerTile);
										}
									} else if(j==tilemapHeight && i2==0)
									{
										
										if (Labyrinth.GetInstance().mTiles[0,5] != null && Labyrinth.GetInstance().mTiles[0,5].GetComponent<Tile>().mTileData.t.Equals("W"))
										{
											gid = tilesets[0].GetGIDWithKeyValue("TileType", centerTile + index);
										} else
										{
											gid = tilesets[0].GetGIDWithKeyValue("TileType", lowerleftCornerTile);
										}
									} else if(j==tilemapHeight && i2==tilemapWidth-1)
									{
										
										if (Labyrinth.GetInstance().mTiles[4,5] != null && Labyrinth.GetInstance().mTiles[4,5].GetComponent<Tile>().mTileData.t.Equals("W"))
										{
											gid = tilesets[0].GetGIDWithKeyValue("TileType", centerTile + index);
										} else
										{
											gid= tilesets[0].GetGIDWithKeyValue("TileType", lowerrightCornerTile);
										}
									}else if(j==1 && i2 !=0)
									{
										// NOTE we might need to add some logic to load a random tile here
										gid = tilesets[0].GetGIDWithKeyValue("TileType", topTileEdge + index);
									} else if(j==tilemapHeight && i2 != tilemapWidth-1&& i2!=0)
									{
										// Cells not caught by an earlier branch fall through with
										// gid 0 and are skipped by the check below.
										gid = tilesets[0].GetGIDWithKeyValue("TileType", bottomTileEdge + index);
									} else if(i2==0 && j!=tilemapHeight && j!= 1)
									{
										gid = tilesets[0].GetGIDWithKeyValue("TileType", leftTileEdge + index);
									} else if(i2==tilemapWidth-1 && j != tilemapHeight)
									{
										gid = tilesets[0].GetGIDWithKeyValue("TileType", rightTileEdge + index);
									}
								} else if (gid == 0)
								{
									// Integer Range excludes Count, so any default gid can be
									// chosen; an empty default pool throws.
									gid = tilesets[0].mAllowedDefaultRandomTileGids[UnityEngine.Random.Range(0, tilesets[0].mAllowedDefaultRandomTileGids.Count)];
								}
							} else
							{
								// Without tile-based edges, a placed random gid wins even on the
								// border, and only empty cells take a default.
								gid = blockedData[i2, j-1];
								if (gid == 0)
								{
									gid = tilesets[0].mAllowedDefaultRandomTileGids[UnityEngine.Random.Range(0, tilesets[0].mAllowedDefaultRandomTileGids.Count)];
								}
							}
						} else if (gid == 0)
						{
							// Reached only for interior cells where a random tile was placed,
							// since blank interior cells take the branch above.
							gid = blockedData[i2, j-1];
						}
						
						// Cells that end with gid 0 add no quad, and triangleIndex does not
						// advance for them.
						if (gid == 0)
						{
							// continue back to the loop - no need to add another tile
							continue;
						}
						
						int tilesetIndex = 0; // ONLY USING ONE TILESET FOR NOW UNLESS YOU WANT IT TO CRASH

						int tilesPerRow = tilesets[tilesetIndex].tilesPerRow;
						int firstgid = tilesets[tilesetIndex].firstgid;
						float imagewidth = tilesets[tilesetIndex].imagewidth;
						float imageheight = tilesets[tilesetIndex].imageheight;
						
						if (!triangles.ContainsKey(tilesetIndex))
							triangles.Add(tilesetIndex,new List<int>());
						
						// Adjust Y offset because we changed the height
						float yOffset = 0;
						// This probably isn't needed anymore that we I made the backgroundHolder Adjustment
						if (tilesets[0].imageheight > 754)
						{
							// Shift for tileset images taller than 754: (imageheight - 754) / 2 -
							// 58, so an image 874 pixels high gives 60 - 58 = 2.
							yOffset = (tilesets[0].imageheight - 754)/2.0f - 58;
						}
						
						// Unscaled pixel layout centred on the tileset image. Example: 32-pixel
						// tiles, 256-pixel image, i2 = 0 and j = 1 give x = -32 - 128 + 16 = -144
						// and y = 128 - 16 = 112 after the adjustment below.
						Vector3 topleft = new Vector3(0 + ((i2-1)*tileWidth) - tilesets[tilesetIndex].imagewidth/2.0f, 0 - ((j-1)*tileHeight) + (tilesets[tilesetIndex].imageheight/2.0f) - yOffset,0);
						// Center the tile on its over location - the TRUE Top left
						topleft.x += tileWidth/2.0f;
						topleft.y -= tileHeight/2.0f;
						
						// A tile with Ambient_Walkover spawns an AmbientEffectCollider at the
						// cell's corner in the ambient group and passes it the effect name.
						if (tilesets[0].tileProperties.ContainsKey(gid) && tilesets[0].tileProperties[gid].ContainsKey("Ambient_Walkover"))
						{
							
							Vector3 location = topleft;
							GameObject ambientEffect = Instantiate (FileUtility.LoadResource("AmbientEffectCollider")) as GameObject;
							
							if (tilesets[0].tileProperties[gid].ContainsKey("Ambient_Walkover"))
							{
								ambientEffect.GetComponent <AmbientEffectCollider> ().mAmbientEffectToPlay = tilesets[0].tileProperties[gid]["Ambient_Walkover"];
							}
							
							ambientEffect.transform.parent = ambientGroup.transform;
							ambientEffect.transform.localPosition = location;
							// Fixed collider scale of 58 by 58 by 90, whatever the tile size.
							ambientEffect.transform.localScale = new Vector3 (58, 58, 90);
						}
						
						// A tile with SpriteStudioPrefab spawns that resource in the ambient group
						// at the cell's corner.
						if (tilesets[0].tileProperties.ContainsKey (gid) && tilesets[0].tileProperties[gid].ContainsKey ("SpriteStudioPrefab"))
						{
							
							Vector3 location = topleft;
							GameObject prefab = Instantiate (FileUtility.LoadResource(tilesets[0].tileProperties [gid] ["SpriteStudioPrefab"])) as GameObject;
							prefab.transform.parent = ambientGroup.transform;
							
							// Z comes from SpriteStudioPrefabZ when present, otherwise -2; the
							// value is parsed with float.Parse.
							if (tilesets[0].tileProperties[gid].ContainsKey ("SpriteStudioPrefabZ"))
							{
								location.z = float.Parse (tilesets[0].tileProperties [gid] ["SpriteStudioPrefabZ"].ToString ());
							} else
							{
								location.z = -2;
							}
							
							// Starts the animation at a random frame between StartFrame and
							// EndFrame.
							if (tilesets[0].tileProperties[gid].ContainsKey ("SpriteStudioPrefabRandomStartFrame"))
							{
								SsSprite sprite = prefab.GetComponent<SsSprite> ();
								float newStartFrame = UnityEngine.Random.Range (sprite.StartFrame, sprite.EndFrame);
								prefab.GetComponent <SsSprite> ().AnimFrame = newStartFrame;
							}
							
							// Position Tile properly
							// Get the torch dimensions - calculate the offset based on the torch size
							if (tilesets[0].tileProperties[gid].ContainsKey ("Dimensions"))
							{
								string[] dimensions = tilesets [0].tileProperties [gid] ["Dimensions"].Split (',');
								int width = 1;
								// A failed parse sets width to 0, which moves the prefab 29 left;
								// width 3 moves it 58 right.
								int.TryParse (dimensions [0], out width);
								location.x += ((width - 1) * 29);
							}
							
							prefab.transform.localPosition = location;
							prefab.transform.localScale = new Vector3(1,1,1);
							
						}
						
						// GENERATE THE OTHER VERTICES
						Vector3 bottomright = topleft + new Vector3(tileWidth, tileHeight, 0);
						
						Vector3 vertex1 = new Vector3(topleft.x, topleft.y, zOffset); // Top Left
						Vector3 vertex2 = new Vector3(bottomright.x, topleft.y, zOffset); // Top Right
						Vector3 vertex3 = new Vector3(topleft.x, bottomright.y, zOffset); // Bottom Left
						Vector3 vertex4 = new Vector3(bottomright.x, bottomright.y, zOffset); // Bottom Right
						
						vertices.Add(vertex1);
						vertices.Add(vertex2);
						vertices.Add(vertex3);
						vertices.Add(vertex4);
						
						// Create triangles for this quad
						triangleIndex += 4; // Increment Triangle Index - we're not using all of these vertices but that's ok
						
						triangles[tilesetIndex].Add(triangleIndex-3);
						triangles[tilesetIndex].Add(triangleIndex-1);
						triangles[tilesetIndex].Add(triangleIndex-2);
						triangles[tilesetIndex].Add(triangleIndex-2);
						triangles[tilesetIndex].Add(triangleIndex-1);
						triangles[tilesetIndex].Add(triangleIndex);
						
						// UV Coordinates
						int i3 = gid - firstgid + 1;
						// The UV mapping is the same as in GenerateObjectFromGIDArray, with
						// tileset 0's layout, spacing and margin.
						int n = 1;
						
						// Work Out Row That Tile Is On
						for (; i3 > tilesPerRow; i3 -= tilesPerRow)
						{
							n++;
						}
						
						//? why tilewidth not spritewidth
						float tileWidthInTiles = tileWidth;
						float tileHeightInTiles = tileHeight;
						
						// Uses the map's tileWidth, not the tileset's, for stepping through the
						// image.
						float dimensionInTilesX = (i3 - 1) * (tileWidth + tilesets[tilesetIndex].spacing) + tilesets[tilesetIndex].margin; // Should tileWidth be in tile length or sprite length
						float dimensionInTilesY = (tileHeight + tilesets[tilesetIndex].spacing) * n - tilesets[tilesetIndex].spacing + tilesets[tilesetIndex].margin;
						
						float xOffsetInPixels = dimensionInTilesX;
						float ySizeInPixels = imageheight;
						
						float xOffset, ySize = ySizeInPixels;
						
						if (xOffsetInPixels != 0)
						{
							xOffset = (xOffsetInPixels/(imagewidth));
						} else
						{
							xOffset = 0;
						}
						
						if (dimensionInTilesY != 0)
							ySize = (dimensionInTilesY/(ySizeInPixels));
						
						Vector2 UVOffset = new Vector2(xOffset, 1 - ySize);
						
						Vector2 uvTileSize = new Vector2(tileWidthInTiles/(imagewidth), tileHeightInTiles/(imageheight));
						
						Vector2 tempOffset = UVOffset;
						
						float xBleedingOffset = kBleedingOffset;
						
						// Same insets as GenerateObjectFromGIDArray.
						float yBleedingOffset = kBleedingOffset * (754 / imageheight);

						UV.Add(tempOffset + new Vector2(uvTileSize.x * 0 + xBleedingOffset, uvTileSize.y * 0 + yBleedingOffset));
						UV.Add(tempOffset + new Vector2(uvTileSize.x * 1 - xBleedingOffset, uvTileSize.y * 0 + yBleedingOffset));
						UV.Add(tempOffset + new Vector2(uvTileSize.x * 0 + xBleedingOffset, uvTileSize.y * 1 - yBleedingOffset));
						UV.Add(tempOffset + new Vector2(uvTileSize.x * 1 - xBleedingOffset, uvTileSize.y * 1 - yBleedingOffset));
					}
				} // end iteration loop
			} else
			{
				TileObjectData[] tileObjectDatas = null;
				
				// A stage object layer supplies quads; otherwise each prop type is generated as
				// separate objects and the loop continues past the mesh code.
				if (tileLayer != null)
				{
					tileObjectDatas = tileLayer.tileObjectDatas;
				} else {
					// Creates every PropFill copy first, then places each on an open labyrinth
					// tile, or at a random position when the labyrinth has no tiles.
					if (layerTypes[i] == TileLayerType.LowerPropsLayer)
					{
						// Alright if we don't have the number of that type of tile, we're going to...
						List<GameObject> unobstructedTiles = new List<GameObject>();
						
						List<RandomTileData> selectedTileData = new List<RandomTileData>();
						
						for (int j=0; j < tilesets[0].mAllowedRandomObjectData.Count; j++)
						{
							// Each entry's copy count is inclusive of both its minimum and
							// maximum.
							int amountToGenerate = UnityEngine.Random.Range(tilesets[0].mAllowedRandomObjectData[j].minimum, tilesets[0].mAllowedRandomObjectData[j].maximum + 1);
							for (int k=0; k < amountToGenerate; k++)
							{
								RandomTileData randomTileData = tilesets[0].mAllowedRandomObjectData[j];
								
								// generate each of the tiles
								GameObject propObj = GenerateObjectFromGID(randomTileData.gid, randomTileData.width, randomTileData.height);
								
								// Props are children of the layer object, so destroying the layer
								// object on the next rebuild removes them.
								propObj.transform.parent = obj.transform;
								unobstructedTiles.Add(propObj);
								selectedTileData.Add(randomTileData);
							}
						}
						
						List<GameObject> notUnobstructedTiles = null;
						
						if (Labyrinth.GetInstance().mTiles[0,0] != null)
						{
							// Only asked for when mTiles[0,0] exists; otherwise props keep the
							// random x and y below.
							notUnobstructedTiles = Labyrinth.GetInstance().GetUnobstructedTiles();
						}
						// Figure ot the locations of our tiles
						for(int j=0; j < unobstructedTiles.Count; j++)
						{
							RandomTileData data = selectedTileData[j];
							
							// Fallback range when there is no labyrinth; float Range includes both
							// ends.
							float x = UnityEngine.Random.Range(-270f, 270f);
							float y = UnityEngine.Random.Range(-240f, 378f);
							
							int xSize = 1;
							int ySize = 1;
							
							// Footprint in labyrinth cells is half the tile size, with a minimum
							// of 1: width 3 gives 1 and width 4 gives 2.
							xSize = data.width / 2;
							if (xSize < 1)
							{
								xSize = 1;
							}
							ySize = data.height / 2;
							if (ySize < 1)
							{
								ySize = 1;
							}
							
							if (notUnobstructedTiles != null)
							{
								
								// Integer Range excludes Count, so on an empty list it returns 0,
								// which the Count check below handles.
								int randomTileIndex = UnityEngine.Random.Range(0, notUnobstructedTiles.Count);
								Labyrinth l = Labyrinth.GetInstance();
								
								// If it's a big tile, we need to do something awkward
								// go through and make sure each of tile spots that would make up the tile are free
								
								if (xSize > 1 || ySize > 1)
								{
									bool isOpen = false;
									// Refers to the same list, not a copy, so candidates removed
									// during this search are gone for every later prop too.
									List<GameObject> openTileGameObjects = notUnobstructedTiles;
									
									while(openTileGameObjects.Count > 0 && isOpen == false)
									{
										randomTileIndex = UnityEngine.Random.Range(0, openTileGameObjects.Count);
										
										Tile tileComponent = openTileGameObjects[randomTileIndex].GetComponent<Tile>();
										isOpen = true;
										
										for (int a = 0; a < xSize; a++)
										{
											for(int b=0; b < ySize; b++)
											{
												// The footprint spans rows along xSize and columns
												// along ySize from the candidate. It must stay
												// within 5 rows by 6 columns, and each spanned tile
												// must be unobstructed and still in the list.
												if (tileComponent.row + a < 5 && tileComponent.col+b < 6)
												{
													Tile spannedTile = l.mTiles[tileComponent.row+a,tileComponent.col+b].GetComponent<Tile>();
													if (spannedTile.obstructed == true || !openTileGameObjects.Contains(l.mTiles[tileComponent.row+a,tileComponent.col+b]))
													{
														isOpen = false;
														openTileGameObjects.RemoveAt(randomTileIndex);
														openTileGameObjects.TrimExcess();
														break;
													}
												} else
												{
													isOpen = false;
													openTileGameObjects.RemoveAt(randomTileIndex);
													openTileGameObjects.TrimExcess();
													break;
												}
											}
											// So we don't waste time checking other tiles if we know we went and hit the end of the loop
											if (!isOpen)
											{
												break;
											}
										}
										
										// A fitting candidate's index is turned back into an index
										// in notUnobstructedTiles, which is the same list, so the
										// value is unchanged.
										if (isOpen)
										{
											GameObject locID = openTileGameObjects[randomTileIndex];
											randomTileIndex = notUnobstructedTiles.IndexOf(locID);
										}
									}
									
									// A prop with no fitting footprint is destroyed and not
									// placed.
									if (!isOpen)
									{
										Destroy(unobstructedTiles[j]);
										continue;
									}
									
								}
								
								if (notUnobstructedTiles.Count == 0)
								{
									Destroy (unobstructedTiles[j]);
									continue;
								}
								
								
								// X starts 14 left of the tile's local x; single-width props then
								// shift right by up to 58.
								x = notUnobstructedTiles[randomTileIndex].transform.localPosition.x - 14;
								if(data.width == 1) {
									x += UnityEngine.Random.Range(0f, 58f);
								}
								
								// Figure out the height of the base of the tile step
								int tileStep = data.height/2;
								// Extra cycles for tiles sticking up above others
								if (data.height == 1)
								{
									// Single-height props are treated as two steps.
									tileStep = 2;
								}
								
								// Base offset is tileStep * 29 + 7, plus 7 more for props taller
								// than one. Height 1 gives 65, height 3 gives 43 and height 4
								// gives 72.
								float offsetBetweenHeightAndPosition = tileStep * 29 + 7;
								
								if (data.height > 1)
								{
									offsetBetweenHeightAndPosition += 7;
								}
								
								
								// Single-width props then move down by up to 58, so they can sit
								// anywhere within the cell.
								y = notUnobstructedTiles[randomTileIndex].transform.localPosition.y + offsetBetweenHeightAndPosition;
								if (data.width == 1)
								y -= UnityEngine.Random.Range(0f, 58f);
								
								
								
								
								Tile t = notUnobstructedTiles[randomTileIndex].GetComponent<Tile>();
								// Renames the prop to the chosen labyrinth cell's "row,col".
								unobstructedTiles[j].name = t.row + "," + t.col;
								// if we know that the tile is multiple sizes, we need to do something kind of awkward
								// Go through and take out all the other tiles within the span of this tile from the 
								// list of not unobstructed tiles
								notUnobstructedTiles.RemoveAt(randomTileIndex);
								// The chosen tile leaves the list whatever the prop's size. Larger
								// props also remove their other footprint tiles, so no two props
								// share a tile.
								notUnobstructedTiles.TrimExcess();
								
								// Blocked out the place we're occupying
								if (xSize > 1 || ySize > 1)
								{
									for (int g=0; g < xSize; g++)
									{
										for (int a = 0; a < ySize; a++)
										{
											GameObject tileObject = l.mTiles[t.row+g, t.col+a];
											notUnobstructedTiles.Remove(tileObject);
										}
									}
									
									notUnobstructedTiles.TrimExcess();
								}
								
							}
							
							float propZOffset = 0;
							
							unobstructedTiles[j].transform.localScale = new Vector3(1,1,1);
							// Local position under the layer object, with z 0.
							unobstructedTiles[j].transform.localPosition = new Vector3(x,y,propZOffset);
							
							
							if (tilesets[0].tileProperties.ContainsKey (data.gid) && tilesets[0].tileProperties[data.gid].ContainsKey ("SpriteStudioPrefab"))
							{
								
								Vector3 location = new Vector3 (unobstructedTiles [j].transform.localPosition.x, unobstructedTiles [j].transform.localPosition.y, 0);
								// Effect position is shifted by (width - 1) * 58 - 30 in x and by
								// -((height - 1) * 58 + 30) in y. For width 2 and height 1 that is
								// +28 and -30.
								location.x += ((data.width - 1) * 58) - 30;
								location.y -= ((data.height - 1) * 58) + 30;
								
								
								// A resource that fails to load skips the effect without error.
								UnityEngine.Object staticEffectPrefab = FileUtility.LoadResource(tilesets[0].tileProperties [data.gid] ["SpriteStudioPrefab"]);
								
								if (staticEffectPrefab != null)
								{
									GameObject prefab = Instantiate(staticEffectPrefab) as GameObject;
									prefab.transform.parent = spriteStudioGroup.transform;
									
									// Lower-prop effects go to the sprite-studio group, with
									// PlayCount 0 and DestroyAtEnd false.
									prefab.GetComponent <SsSprite> ().PlayCount = 0;
									prefab.GetComponent <SsSprite> ().DestroyAtEnd = false;
									// Position Tile properly
									if (tilesets[0].tileProperties[data.gid].ContainsKey ("SpriteStudioPrefabZ"))
									{
										location.z = float.Parse (tilesets[0].tileProperties [data.gid] ["SpriteStudioPrefabZ"].ToString ());
									} else
									{
										// Default effect z is -3 here, against -2 for the other
										// layers.
										location.z = -3;
									}
									
									if (tilesets [0].tileProperties [data.gid].ContainsKey ("SpriteStudioPrefabRandomStartFrame")) {
										SsSprite sprite = prefab.GetComponent<SsSprite> ();
										float newStartFrame = UnityEngine.Random.Range (sprite.StartFrame, sprite.EndFrame);
										prefab.GetComponent <SsSprite> ().AnimFrame = newStartFrame;
									}
									
									prefab.transform.localPosition = location;
									prefab.transform.localScale = new Vector3 (1, 1, 1);
								}
							}
							
							// The ornament's x and y are replaced with the prop's position,
							// keeping only its own z.
							GameObject ornamentTileObj = GenerateOrnamentTile(data.gid, "OrnamentTile");
							if (ornamentTileObj != null)
							{
								ornamentTileObj.transform.localPosition = new Vector3 (x, y, ornamentTileObj.transform.localPosition.z + propZOffset);
							}
						}
						
						// Added to the layer list before continuing, because the mesh code after
						// this branch is skipped.
						mLayerObjects.Add (obj);
						// Skip over the rest of the loop at this part
						continue;
					}
					
					// Y-sorted props take z from their y, so props lower on screen get more
					// negative z.
					if (layerTypes[i] == TileLayerType.YSortedLayer)
					{
						List<GameObject> unobstructedTiles = null;
						if (Labyrinth.GetInstance().mTiles[0,0] != null)
						{
							unobstructedTiles = Labyrinth.GetInstance().GetUnobstructedTiles();
						}
						
						// Each entry's count is drawn from that entry's range, but every copy
						// picks a random entry from the whole bucket, which need not be entry k.
						for (int k=0;k<tilesets[0].mAllowedRandomYSortedObjectData.Count;k++)
						{
							int amountToGenerate = UnityEngine.Random.Range (tilesets[0].mAllowedRandomYSortedObjectData [k].minimum, tilesets[0].mAllowedRandomYSortedObjectData [k].maximum + 1);
							for (int l=0;l < amountToGenerate; l++)
							{
								// Select a random tile to generate to the map
								RandomTileData data = tilesets[0].mAllowedRandomYSortedObjectData[
									UnityEngine.Random.Range (0, tilesets[0].mAllowedRandomYSortedObjectData.Count)
										];
								
								GameObject propObj = GenerateObjectFromGID (data.gid, data.width, data.height);
								propObj.transform.parent = obj.transform;
								
								
								// Put the tile in a random location with stuff thats appropriate to its dimensions
								float x = UnityEngine.Random.Range (-290f, 290f);
								// Fallback random range when there is no labyrinth tile list.
								float y = UnityEngine.Random.Range (-348f, 348f);
								
								// Tiles are not removed after use, so several y-sorted props can
								// share one labyrinth tile.
								if (unobstructedTiles != null)
								{
									GameObject tileToUse = unobstructedTiles[UnityEngine.Random.Range (0, unobstructedTiles.Count)];
									x = tileToUse.transform.localPosition.x + UnityEngine.Random.Range (-58f, 58f);
									// X varies by up to 58 either side. Y rises by between
									// (h-1)*29 and 58-(h-1)*29, then by 14 more. Height 1 gives 14
									// to 72, and height 2 gives exactly 43.
									y = tileToUse.transform.localPosition.y + UnityEngine.Random.Range ((0f + ((data.height - 1) * 29f)), 58f - ((data.height - 1) * 29f)) + 14;
								}
								
								float heightOffset = 0;
								
								// We want stuff that don't clip through stuff, so add on a little for certain stuff
								if (data.height == 1)
								{
									// Single-height props add 58 only to the z calculation, not to
									// the position.
									heightOffset += 58;
									
								}
								// Works out to zPos = -41.8 + 10 * (y + 396 + heightOffset) / 696.
								// For y = 0 and height 1 that is -41.8 + 10 * 454 / 696, about
								// -35.28; for y = -348 and a taller prop, about -41.11.
								float zPos = -41.8f - -10.0f * ((y + 48.0f + 348.0f + heightOffset) / (696));
								
								propObj.transform.localPosition = new Vector3 (x, y, zPos);
								propObj.transform.localScale = new Vector3(1,1,1);
								
								if (tilesets[0].tileProperties.ContainsKey (data.gid) && tilesets[0].tileProperties[data.gid].ContainsKey ("SpriteStudioPrefab"))
								{
									Vector3 location = new Vector3 (x, y, 0);
									
									// Torches need to be prettied up
									GameObject prefab = Instantiate (FileUtility.LoadResource(tilesets[0].tileProperties [data.gid] ["SpriteStudioPrefab"])) as GameObject;
									// Y-sorted effects go to the ambient group and are placed at
									// the prop's x and y, not at an offset.
									prefab.transform.parent = ambientGroup.transform;
									
									// Position Tile properly
									if (tilesets[0].tileProperties[data.gid].ContainsKey ("SpriteStudioPrefabZ"))
									{
										location.z = float.Parse (tilesets[0].tileProperties [data.gid] ["SpriteStudioPrefabZ"].ToString ());
									} else
									{
										location.z = -2;
									}
									
									if (tilesets [0].tileProperties [data.gid].ContainsKey ("SpriteStudioPrefabRandomStartFrame")) {
										SsSprite sprite = prefab.GetComponent<SsSprite> ();
										float newStartFrame = UnityEngine.Random.Range (sprite.StartFrame, sprite.EndFrame);
										prefab.GetComponent <SsSprite> ().AnimFrame = newStartFrame;
									}
									
									prefab.transform.localPosition = location;
									prefab.transform.localScale = new Vector3 (1, 1, 1);
								}
								
								// Create ornament objects if need be
								GameObject ornamentTileObj = GenerateOrnamentTile(data.gid, "OrnamentTile");
								// Unlike lower props, the ornament's own offset is kept and the
								// prop's x, y and zPos are added to it.
								if (ornamentTileObj != null)
								{
									Vector3 pos = ornamentTileObj.transform.localPosition;
									pos.x += x;
									pos.y += y;
									pos.z += zPos;
									ornamentTileObj.transform.localPosition = pos;
								}
							}
						}
						
						mLayerObjects.Add (obj);
						// Skip over the rest of the loop at this part
						continue;
					}
					
					// Upper props can be flipped, scaled and rotated, and can be kept across
					// regenerations when AllowRegen is "false".
					if (layerTypes[i] == TileLayerType.UpperPropsLayer)
					{
						for (int j=0; j < tilesets[0].mAllowedRandomUpperPropsObjectData.Count; j++)
						{
							// Counts how many of this entry's copies were flipped; it feeds the
							// forced-flip test below.
							int regenFlags = 0;
							int amountToGenerate = UnityEngine.Random.Range(tilesets[0].mAllowedRandomUpperPropsObjectData[j].minimum, tilesets[0].mAllowedRandomUpperPropsObjectData[j].maximum + 1);
							for (int k=0; k < amountToGenerate; k++)
							{
								RandomTileData randomTileData = tilesets[0].mAllowedRandomUpperPropsObjectData[j];
								
								// generate each of the tiles
								GameObject propObj = GenerateObjectFromGID(randomTileData.gid, randomTileData.width, randomTileData.height);
								
								// determine if the tile can be regenerated or if it should be generated on the no regen layer
								if (randomTileData.allowRegen)
								{
									// Regenerable props are children of the layer object and are
									// rebuilt each time.
									propObj.transform.parent = obj.transform;
									tilesets[0].mNonRegenableProps.Add(obj);
								} else
								{
									// A non-regen prop is kept only if LabyrinthGroup has no
									// direct child with its name, which is its top-left gid.
									// Otherwise it is destroyed and skipped.
									if (GameObject.Find ("LabyrinthGroup").transform.Find (propObj.name) == null)
									{
										// Non-regen props go to the persistent group at z -200;
										// the position set below replaces this one.
										propObj.transform.parent = nonRegenGroup.transform;
										propObj.transform.localPosition = new Vector3(0, 0, -200);
									} else
									{
										Destroy (propObj);
										continue;
									}
								}
								
								// Figure out  whataverages to use for position
								float xmin = -290;
								// Non-regen props start further left, at -320 instead of -290.
								if (!randomTileData.allowRegen)
								{
									xmin = -320;
								}
								
								float xmax = 406;
								// Left anchoring pins x to xmin, and Right pins it to 406; without
								// either, x is drawn from the full range.
								if ((randomTileData.anchorFlags & TileCornerFlags.Left) != 0)
								{
									xmax = xmin;
								} else if ((randomTileData.anchorFlags & TileCornerFlags.Right) != 0)
								{
									xmin = xmax;
								}
								
								float ymin = -436;
								float ymax = 480;
								
								// Upper anchoring pins y to 480. Lower anchoring sets the top of
								// the range to -480, below ymin of -436.
								if ((randomTileData.anchorFlags & TileCornerFlags.Lower) != 0)
								{
									ymax = -ymax;
								} else if ((randomTileData.anchorFlags & TileCornerFlags.Upper) != 0)
								{
									ymin = 480;
								}
								
								float x = UnityEngine.Random.Range(xmin, xmax);
								float y = UnityEngine.Random.Range(ymin, ymax);
								
								// Manual placement replaces both random coordinates, even if only
								// one of ManualX or ManualY was given.
								if (randomTileData.useManualPlacement)
								{
									x = randomTileData.manualX;
									y = randomTileData.manualY;
								}
								
								float z = 0;
								
								// ZSort is divided by 10, and non-regen props drop a further 200.
								// For example, ZSort 5 without regen gives 0.5 - 200 = -199.5.
								if (randomTileData.zSort != 0)
								{
									z += randomTileData.zSort/10;
								}
								if (!randomTileData.allowRegen)
								{
									z -= 200;
								}
								
								propObj.transform.localPosition = new Vector3(x, y, z);
								
								Vector3 newScale = propObj.transform.localScale;
								
								// The uniform path draws one value from the X range for both axes;
								// the Y range is not used.
								if (randomTileData.uniformScale)
								{
									float uniformScale = UnityEngine.Random.Range (randomTileData.minScaleX, randomTileData.maxScaleX);
									newScale.x = uniformScale;
									newScale.y = uniformScale;
								} else
								{
									// An axis keeps its current scale when its range is exactly 1
									// to 1, and takes a fixed value when min equals max.
									if (randomTileData.minScaleX != 1 || randomTileData.maxScaleX != 1)
									{
										newScale.x = randomTileData.minScaleX;
										if (randomTileData.minScaleX != randomTileData.maxScaleX)
										{
											newScale.x = UnityEngine.Random.Range(randomTileData.minScaleX, randomTileData.maxScaleX);
										}
										
									}
									
									if (randomTileData.minScaleY != 1 || randomTileData.maxScaleY != 1)
									{
										newScale.y = randomTileData.minScaleY;
										if (randomTileData.minScaleY != randomTileData.maxScaleY)
										{
											newScale.y = UnityEngine.Random.Range(randomTileData.minScaleY, randomTileData.maxScaleY);
										}
									}
								}
								
								propObj.transform.localScale = newScale;
								
								if (randomTileData.allowFlip)
								{
									// A prop flips on a coin toss, or is forced to when entry
									// index j is past half of amountToGenerate and fewer than half
									// of the copies have flipped. With amount 4, the force applies
									// when j > 2 and regenFlags < 2.
									if (UnityEngine.Random.Range (0, 2) == 1 || ((j > amountToGenerate / 2) && (regenFlags < amountToGenerate / 2)))
									{
										regenFlags++;
										// Mirroring follows the anchors: Left or Right negates x,
										// and Left then sets x to 348. Upper or Lower negates y.
										// The position set above is not updated here, so these x
										// and y feed only the effect location below.
										if ((randomTileData.anchorFlags & TileCornerFlags.Left) != 0 || (randomTileData.anchorFlags & TileCornerFlags.Right) != 0)
										{
											x = -x;
										}
										if ((randomTileData.anchorFlags & TileCornerFlags.Left) != 0)
										{
											x = 348;
										}
										
										if ((randomTileData.anchorFlags & TileCornerFlags.Upper) != 0 || (randomTileData.anchorFlags & TileCornerFlags.Lower) != 0)
										{
											y = -y;
										}
										
										Vector3 currentScale = propObj.transform.localScale;
										
										// The scale is negated only on anchored axes, so an
										// unanchored prop is counted as flipped but unchanged.
										if ((randomTileData.anchorFlags & TileCornerFlags.Left) != 0 || (randomTileData.anchorFlags & TileCornerFlags.Right) != 0)
										{
											currentScale.x = -propObj.transform.localScale.x;
										}
										
										if ((randomTileData.anchorFlags & TileCornerFlags.Upper) != 0 || (randomTileData.anchorFlags & TileCornerFlags.Lower) != 0)
										{
											currentScale.y = -propObj.transform.localScale.y;
										}
										
										propObj.transform.localScale = currentScale;
									}
								}
								
								if (randomTileData.minRotation != 0 || randomTileData.maxRotation != 0)
								{
									
									float newRotation = randomTileData.minRotation;
									if (randomTileData.minRotation != randomTileData.maxRotation)
									{
										newRotation = UnityEngine.Random.Range (randomTileData.minRotation, randomTileData.maxRotation);
									}
									
									// The angle is negated when applied as a z euler rotation, and
									// the rotation is skipped when both limits are 0.
									propObj.transform.localEulerAngles = new Vector3(0,0,-newRotation);
								}
								
								if (tilesets[0].tileProperties.ContainsKey (randomTileData.gid) && tilesets[0].tileProperties[randomTileData.gid].ContainsKey ("SpriteStudioPrefab"))
								{
									
									Vector3 location = new Vector3 (x, y, 0);
									
									// Effect position uses x and y after any flip, at z from
									// SpriteStudioPrefabZ or -2.
									string prefabLoadPath = tilesets[0].tileProperties [randomTileData.gid] ["SpriteStudioPrefab"];
									UnityEngine.Object staticEffectPrefab = FileUtility.LoadResource(prefabLoadPath);
									
									if (staticEffectPrefab != null)
									{
										GameObject prefab = Instantiate(staticEffectPrefab) as GameObject;
										prefab.transform.parent = ambientGroup.transform;
										
										// Position Tile properly
										if (tilesets[0].tileProperties[randomTileData.gid].ContainsKey ("SpriteStudioPrefabZ"))
										{
											location.z = float.Parse (tilesets[0].tileProperties [randomTileData.gid] ["SpriteStudioPrefabZ"].ToString ());
										} else
										{
											location.z = -2;
										}
										
										if (tilesets [0].tileProperties [randomTileData.gid].ContainsKey ("SpriteStudioPrefabRandomStartFrame")) {
											SsSprite sprite = prefab.GetComponent<SsSprite> ();
											float newStartFrame = UnityEngine.Random.Range (sprite.StartFrame, sprite.EndFrame);
											prefab.GetComponent <SsSprite> ().AnimFrame = newStartFrame;
										}
										
										prefab.transform.localPosition = location;
										prefab.transform.localScale = new Vector3 (1, 1, 1);
									}
								}
							}
						}
						
						// Added before continuing, because the mesh code after this branch is
						// skipped.
						mLayerObjects.Add (obj);
						// Skip over the rest of the loop at this part
						continue;
					}
				}
				
				// Generate a mesh from the data
				for (int j=0; j < tileObjectDatas.Length; j++)
				{
					// Right now we ignore tilesets that are not this particular tileset we're using
					
					int gid = tileObjectDatas[j].gid;
					
					// Gid 0 adds no quad and does not advance triangleIndex.
					if (gid == 0)
					{
						// Ignore this tile becausre it's an empty one
						continue;
					}
					
					// Every object is mapped with tileset 0's layout.
					int tilesetIndex = 0; // ONLY USING ONE TILESET FOR NOW UNLESS YOU WANT IT TO CRASH
					
					int tilesPerRow = tilesets[tilesetIndex].tilesPerRow;
					int firstgid = tilesets[tilesetIndex].firstgid;
					float imagewidth = tilesets[tilesetIndex].imagewidth;
					float imageheight = tilesets[tilesetIndex].imageheight;
					
					if (!triangles.ContainsKey(tilesetIndex))
						triangles.Add(tilesetIndex,new List<int>());
					
					// Object positions are pixels with y pointing down, so y is negated and both
					// axes are centred on the tileset image.
					Vector3 topleft = new Vector3(tileObjectDatas[j].x - tilesets[tilesetIndex].imagewidth/2.0f, -tileObjectDatas[j].y + tilesets[tilesetIndex].imageheight/2.0f,0);
					// Center the tile on its over location - the TRUE Top left
					topleft.x += (tileWidth/2.0f) - (58);
					// Example: object (100, 200), 256-pixel image and 32-pixel tiles give x = 100
					// - 128 + 16 - 58 = -70 and y = -200 + 128 - 16 + 58 = -30.
					topleft.y -= (tileHeight/2.0f) - 58;
					
					// GENERATE THE OTHER VERTICES
					Vector3 bottomright = topleft + new Vector3(tileWidth, tileHeight, 0);
					
					Vector3 vertex1 = new Vector3(topleft.x, topleft.y, zOffset); // Top Left
					Vector3 vertex2 = new Vector3(bottomright.x, topleft.y, zOffset); // Top Right
					Vector3 vertex3 = new Vector3(topleft.x, bottomright.y, zOffset); // Bottom Left
					Vector3 vertex4 = new Vector3(bottomright.x, bottomright.y, zOffset); // Bottom Right
					
					vertices.Add(vertex1);
					vertices.Add(vertex2);
					vertices.Add(vertex3);
					vertices.Add(vertex4);
					
					// Create triangles for this quad
					triangleIndex += 4; // Increment Triangle Index - we're not using all of these vertices but that's ok
					
					triangles[tilesetIndex].Add(triangleIndex-3);
					triangles[tilesetIndex].Add(triangleIndex-1);
					triangles[tilesetIndex].Add(triangleIndex-2);
					triangles[tilesetIndex].Add(triangleIndex-2);
					triangles[tilesetIndex].Add(triangleIndex-1);
					triangles[tilesetIndex].Add(triangleIndex);
					
					// UV Coordinates
					int i2 = gid - firstgid + 1;
					// Same gid-to-row mapping as the background branch; the UV rectangle and
					// insets follow identically.
					int n = 1;
					
					// Work Out Row That Tile Is On
					for (; i2 > tilesPerRow; i2 -= tilesPerRow)
					{
						n++;
					}
					
					//? why tilewidth not spritewidth
					float tileWidthInTiles = tileWidth;
					float tileHeightInTiles = tileHeight;
					
					float dimensionInTilesX = (i2 - 1) * (tileWidth + tilesets[tilesetIndex].spacing) + tilesets[tilesetIndex].margin; // Should tileWidth be in tile length or sprite length
					float dimensionInTilesY = (tileHeight + tilesets[tilesetIndex].spacing) * n - tilesets[tilesetIndex].spacing + tilesets[tilesetIndex].margin;
					
					float xOffsetInPixels = dimensionInTilesX;
					float ySizeInPixels = imageheight;
					
					float xOffset, ySize = ySizeInPixels;
					
					if (xOffsetInPixels != 0)
					{
						xOffset = (xOffsetInPixels/(imagewidth));
					} else
					{
						xOffset = 0;
					}
					
					if (dimensionInTilesY != 0)
						ySize = (dimensionInTilesY/(ySizeInPixels));
					
					Vector2 UVOffset = new Vector2(xOffset, 1 - ySize);
					
					Vector2 uvTileSize = new Vector2(tileWidthInTiles/(imagewidth),tileHeightInTiles/(imageheight));
					
					Vector2 tempOffset = UVOffset;

					// Float division written with 754.0f gives the same inset as the other
					// builders.
					float yBleedingOffset = (kBleedingOffset) * (754.0f / imageheight);
					float xBleedingOffset = kBleedingOffset;
					
					UV.Add(tempOffset + new Vector2(uvTileSize.x * 0 + xBleedingOffset, uvTileSize.y * 0	 + yBleedingOffset));
					UV.Add(tempOffset + new Vector2(uvTileSize.x * 1 - xBleedingOffset, uvTileSize.y * 0	 + yBleedingOffset));
					UV.Add(tempOffset + new Vector2(uvTileSize.x * 0 + xBleedingOffset, uvTileSize.y * 1 - yBleedingOffset));
					UV.Add(tempOffset + new Vector2(uvTileSize.x * 1 - xBleedingOffset, uvTileSize.y * 1 - yBleedingOffset));
				} // End iteration forloop
			}
				
			// Reached only by the background layer and by stage object layers, since random prop
			// layers continue earlier.
			mesh.vertices = vertices.ToArray();
			mesh.uv = UV.ToArray();

			// Key 0 exists whenever at least one quad was added, so an empty layer gets vertices
			// and UVs but no triangles.
			if (triangles.Count > 0)
			{
				if (_amountTilesets == 1)
				{
					mesh.triangles = triangles[0].ToArray();
				} else
				{
					// One submesh per tileset, with empty index arrays for tilesets that have no
					// quads, so submesh count matches the shared materials array.
					mesh.subMeshCount = _amountTilesets;
					// Cycle through amount of tilesets
					for (int j=0; j < _amountTilesets; j++)
					{
						// This tileset might not have tiles in it on this map, so we'll just set up the data as zero just in case
						if (triangles.ContainsKey(j))
						{
							mesh.SetTriangles(triangles[j].ToArray(), j);
						} else
						{
							mesh.SetTriangles(new int[0], j);
						}
					}
				}
			}
			
			meshFilter.mesh = mesh;
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			mesh.Optimize();
			
			// All layers share the same material array that Update rebuilt before this call.
			renderer.sharedMaterials = TilesetsMaterials;

			// Unlike the prop branches, this add happens after the mesh is assigned and finalized.
			mLayerObjects.Add (obj);
			
			// Set once any mesh layer has been built.
			mbGeneratedMeshes = true;
		} // End layerType iteration loop
	}
}
