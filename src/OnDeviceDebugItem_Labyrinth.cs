/*
 * Draws an on-device debug panel in two columns of IMGUI controls for starting labyrinths and
 * changing test state. The left column starts a local test JSON labyrinth, saves and quits,
 * reloads a save, swaps the current labyrinth's theme, and flips the profile's unlock override.
 * The right column pages a server labyrinth list, fetched on Start and on demand, and reads or
 * writes a named Lua flag. Server replies arrive through callbacks: the list callback fills
 * mLabyrinthsContainer, which GUIMain draws on later frames, and picking an entry sends a second
 * request whose callback hands the labyrinth JSON to ProfileManager and enters the level. Most
 * actions end by destroying the parent object, which closes the panel.
 */
using UnityEngine;
using LitJson;
using System;

public class OnDeviceDebugItem_Labyrinth : OnDeviceDebugItem
{
	/// <summary>
	/// Test JSON file name handed to DebugEditorStatus; the test button is hidden while it is
	/// empty, and the text field caps edits at 100 characters.
	/// </summary>
	private string				labyrinthFilename = "JSONLabyrinthData";
	/// <summary>
	/// Lua flag name typed into the right column; the get and set buttons do nothing while it is
	/// empty.
	/// </summary>
	private string				luaFlag = string.Empty;
	/// <summary>
	/// The get button fills this value, the toggle lets the user edit it, and the set button writes
	/// it back. Reading, toggling and then setting therefore changes a single flag.
	/// </summary>
	private bool luaflagState = false;

	/// <summary>
	/// Kept between frames because BeginScrollView takes the old offset and returns the new one on
	/// each GUI pass.
	/// </summary>
	private Vector2				labyrinthScrollPosition;
	/// <summary>
	/// Stays null until a list reply succeeds, which keeps the list and its scroll view hidden;
	/// each successful reply replaces it wholesale.
	/// </summary>
	private LabyrinthsJSONMapContainer mLabyrinthsContainer = null;
	private NetworkRequest mLabyrinthListRequest = null;
	/// <summary>
	/// Holds the last request sent from a list entry; a later click overwrites it.
	/// </summary>
	private NetworkRequest mLabyrinthJSONRequest = null;

	void Start ()
	{
		// Fetches the first page as soon as the panel starts, so the list can appear without
		// pressing a page button.
		RequestLabyrinthList(0, 200);
	}

	/// <summary>
	/// Sends a list request for the start to end range and routes the reply to
	/// ProcessLabyrinthListRequest. The request is not stored, so if several pages are in flight,
	/// each successful reply replaces the list as it arrives.
	/// </summary>
	private void RequestLabyrinthList(int start = 0, int end = 200)
	{
		NetworkRequest request = PLNetworkManager.Instance.GetLabyrinthList(start, end);
		request.Send(new Action<NetworkResponse>(ProcessLabyrinthListRequest), null);
	}

	private void ProcessLabyrinthListRequest(NetworkResponse inNetworkResponse)
	{
		// Only a reply with no error and an OK meta status replaces the list; any other reply
		// leaves the previous list on screen.
		if(inNetworkResponse.error ==null && inNetworkResponse.meta.status == (int)MetaJSON.StatusCode.STATUS_OK)
		{
			string result = inNetworkResponse.result;
			
			// LitJson maps the reply's fields onto LabyrinthsJSONMapContainer by name; its
			// labyrinths array is what GUIMain sorts and lists.
			mLabyrinthsContainer = JsonMapper.ToObject<LabyrinthsJSONMapContainer>(result);
		}
	}

	/// <summary>
	/// Handles the reply to a list-entry click: it pulls out the labyrinth object, stores it on
	/// ProfileManager, sets the JSON-load flags, and starts or reinitializes the level.
	/// </summary>
	private void ProcessLabyrinthRequest(NetworkResponse inNetworkResponse)
	{
		JsonData result = JsonMapper.ToObject(inNetworkResponse.result);
		// Re-serializes only the labyrinth member, so the stored string is that object's JSON
		// rather than the whole reply.
		string labyrinthJson = result["labyrinth"].ToJson();
		ProfileManager.GetInstance().mJSONToLoad = labyrinthJson;
		// Setting LoadOnStart to 0 also hides the Load Save Game button in GUIMain;
		// PlayerPrefs.Save writes both values before the level change below.
		PlayerPrefs.SetInt("LoadLevelFromJSON", 1);
		PlayerPrefs.SetInt("LoadOnStart", 0);
		PlayerPrefs.Save();
		ProfileManager.GetInstance().Save();
		// When InGameLabyrinth is not loaded, it is loaded. When it already is, the scene is not
		// reloaded and the existing Labyrinth instance is reinitialized with an empty string and
		// -1.
		if( !Application.loadedLevelName.Equals( "InGameLabyrinth" ) )
		{
			Application.LoadLevel("InGameLabyrinth");
		}
		else
		{
			Labyrinth.GetInstance ().Initialize (string.Empty, -1);
		}
		// Destroying the parent object that hosts the panel closes it once the labyrinth has been
		// started.
		Destroy(transform.parent.gameObject);
	}

	/// <summary>
	/// Runs on each GUI pass; each control is drawn and checked for a click in the same call, so a
	/// button's branch runs on the pass that reports its click.
	/// </summary>
	public override void GUIMain ()
	{
		// Left column sits 44 pixels in, is 200 wide, and is 88 pixels shorter than the screen,
		// leaving a 44-pixel margin at top and bottom.
		GUILayout.BeginArea (new Rect (44, 44, 200, Screen.height - 88));
		GUILayout.BeginVertical ();
	
		// Play a test JSON labyrinth.
		if ( labyrinthFilename.Length > 0 && GUILayout.Button ("Load and Play \nTest JSON Labyrinth", mStyleButton, GUILayout.Height(66) ) )
		{
			// Clears the stored last labyrinth ID before the test file name is handed to
			// DebugEditorStatus for the load.
			PlayerPrefs.SetString("LastLabyrinthID", string.Empty );
			PlayerPrefs.Save();
			DebugEditorStatus.GetInstance().mbUseTestJSON = true;
			DebugEditorStatus.GetInstance().mLabyrinthJSONFile = labyrinthFilename;
			if( !Application.loadedLevelName.Equals( "InGameLabyrinth" ) )
			{
				Application.LoadLevel( "InGameLabyrinth" );
			}
			else
			{
				Labyrinth.GetInstance().Initialize (string.Empty, -1);
			}
			Destroy (transform.parent.gameObject);
		}

		// Load the labyrinth by name.
		GUILayout.Space (22);
		GUILayout.Label ("Labyrinth JSON Filename:");
		labyrinthFilename = GUILayout.TextField (labyrinthFilename, 100);
	
		// Kill the labyrinth and save.
		if ( Application.loadedLevelName.Equals( "InGameLabyrinth" ) && GUILayout.Button ("Save and Quit", mStyleButton, GUILayout.Height(100) ) )
		{
			// Only reachable inside InGameLabyrinth, because the button is drawn only there; the
			// game is saved before the Lobby load.
			SerializeManager.GetInstance().SaveGame(false);
			Application.LoadLevel( "Lobby" );

			Destroy (transform.parent.gameObject);
		}
		
		// Shown only when LoadOnStart is 1 and the labyrinth level is not loaded; the button loads
		// the level without changing any flags.
		if( PlayerPrefs.GetInt("LoadOnStart") == 1 && !Application.loadedLevelName.Equals("InGameLabyrinth"))
		{
			if( GUILayout.Button ("Load Save Game", mStyleButton, GUILayout.Height(50) ) )
			{
				Application.LoadLevel( "InGameLabyrinth" );

				Destroy (transform.parent.gameObject);
			}
		}

		// Each theme button repeats the same steps with a theme name and its matching master XML:
		// set the theme on the live labyrinth data, update music and fog, load the tile master,
		// serialize the data into mJSONToLoad, then save and load the game. For example, Crystal
		// Caves sets CrystalCave and loads CrystalCaveMaster.
		if (GUILayout.Button ("Load Forest Theme", mStyleButton, GUILayout.Height (50))) 
		{
			Labyrinth.GetInstance().mJSONLabyrinthData.theme = "Forest";
			Labyrinth.GetInstance().PlayBGMForCurrentTheme();
			Labyrinth.GetInstance().SetFogColorForCurrentTheme();
			TileMapManager.GetInstance().LoadMasterXML("ForestMaster");
			// Serializing after the theme change means the JSON placed in mJSONToLoad carries the
			// new theme.
			ProfileManager.GetInstance().mJSONToLoad = JsonMapper.ToJson(Labyrinth.GetInstance().mJSONLabyrinthData);
			SerializeManager.GetInstance().SaveGame(false);
			SerializeManager.GetInstance().LoadGame();
			Destroy (transform.parent.gameObject);
		}
		
		if (GUILayout.Button ("Load Beach Theme", mStyleButton, GUILayout.Height (50))) 
		{
			Labyrinth.GetInstance().mJSONLabyrinthData.theme = "Beach";
			Labyrinth.GetInstance().PlayBGMForCurrentTheme();
			Labyrinth.GetInstance().SetFogColorForCurrentTheme();
			TileMapManager.GetInstance().LoadMasterXML("BeachMaster");
			ProfileManager.GetInstance().mJSONToLoad = JsonMapper.ToJson(Labyrinth.GetInstance().mJSONLabyrinthData);
			SerializeManager.GetInstance().SaveGame(false);
			SerializeManager.GetInstance().LoadGame();
			Destroy (transform.parent.gameObject);
		}

		if (GUILayout.Button ("Load Castle Theme", mStyleButton, GUILayout.Height (50))) 
		{
			Labyrinth.GetInstance().mJSONLabyrinthData.theme = "Castle";
			Labyrinth.GetInstance().PlayBGMForCurrentTheme();
			Labyrinth.GetInstance().SetFogColorForCurrentTheme();
			TileMapManager.GetInstance().LoadMasterXML("CastleMaster");
			ProfileManager.GetInstance().mJSONToLoad = JsonMapper.ToJson(Labyrinth.GetInstance().mJSONLabyrinthData);
			SerializeManager.GetInstance().SaveGame(false);
			SerializeManager.GetInstance().LoadGame();
			Destroy (transform.parent.gameObject);
		}

		if (GUILayout.Button ("Load Castle 2 Theme", mStyleButton, GUILayout.Height (50))) 
		{
			Labyrinth.GetInstance().mJSONLabyrinthData.theme = "Castle2";
			Labyrinth.GetInstance().PlayBGMForCurrentTheme();
			Labyrinth.GetInstance().SetFogColorForCurrentTheme();
			TileMapManager.GetInstance().LoadMasterXML("Castle2Master");
			ProfileManager.GetInstance().mJSONToLoad = JsonMapper.ToJson(Labyrinth.GetInstance().mJSONLabyrinthData);
			SerializeManager.GetInstance().SaveGame(false);
			SerializeManager.GetInstance().LoadGame();
			Destroy (transform.parent.gameObject);
		}
		
		if (GUILayout.Button ("Load Volcano Theme", mStyleButton, GUILayout.Height (50))) 
		{
			Labyrinth.GetInstance().mJSONLabyrinthData.theme = "Volcano";
			Labyrinth.GetInstance().PlayBGMForCurrentTheme();
			Labyrinth.GetInstance().SetFogColorForCurrentTheme();
			TileMapManager.GetInstance().LoadMasterXML("VolcanoMaster");
			ProfileManager.GetInstance().mJSONToLoad = JsonMapper.ToJson(Labyrinth.GetInstance().mJSONLabyrinthData);
			SerializeManager.GetInstance().SaveGame(false);
			SerializeManager.GetInstance().LoadGame();
			Destroy (transform.parent.gameObject);
		}

		if (GUILayout.Button ("Load Crater Theme", mStyleButton, GUILayout.Height (50))) 
		{
			Labyrinth.GetInstance().mJSONLabyrinthData.theme = "Crater";
			Labyrinth.GetInstance().PlayBGMForCurrentTheme();
			Labyrinth.GetInstance().SetFogColorForCurrentTheme();
			TileMapManager.GetInstance().LoadMasterXML("CraterMaster");
			ProfileManager.GetInstance().mJSONToLoad = JsonMapper.ToJson(Labyrinth.GetInstance().mJSONLabyrinthData);
			SerializeManager.GetInstance().SaveGame(false);
			SerializeManager.GetInstance().LoadGame();
			Destroy (transform.parent.gameObject);
		}

		if (GUILayout.Button ("Load Crystal Caves Theme", mStyleButton, GUILayout.Height (50))) 
		{
			Labyrinth.GetInstance().mJSONLabyrinthData.theme = "CrystalCave";
			Labyrinth.GetInstance().PlayBGMForCurrentTheme();
			Labyrinth.GetInstance().SetFogColorForCurrentTheme();
			TileMapManager.GetInstance().LoadMasterXML("CrystalCaveMaster");
			ProfileManager.GetInstance().mJSONToLoad = JsonMapper.ToJson(Labyrinth.GetInstance().mJSONLabyrinthData);
			SerializeManager.GetInstance().SaveGame(false);
			SerializeManager.GetInstance().LoadGame();
			Destroy (transform.parent.gameObject);
		}

		if (GUILayout.Button ("Load Swamp Theme", mStyleButton, GUILayout.Height (50))) 
		{
			Labyrinth.GetInstance().mJSONLabyrinthData.theme = "Swamp";
			Labyrinth.GetInstance().PlayBGMForCurrentTheme();
			Labyrinth.GetInstance().SetFogColorForCurrentTheme();
			TileMapManager.GetInstance().LoadMasterXML("SwampMaster");
			ProfileManager.GetInstance().mJSONToLoad = JsonMapper.ToJson(Labyrinth.GetInstance().mJSONLabyrinthData);
			SerializeManager.GetInstance().SaveGame(false);
			SerializeManager.GetInstance().LoadGame();
			Destroy (transform.parent.gameObject);
		}

		if (GUILayout.Button ("Load Tower Theme", mStyleButton, GUILayout.Height (50))) 
		{
			Labyrinth.GetInstance().mJSONLabyrinthData.theme = "Tower";
			Labyrinth.GetInstance().PlayBGMForCurrentTheme();
			Labyrinth.GetInstance().SetFogColorForCurrentTheme();
			TileMapManager.GetInstance().LoadMasterXML("TowerMaster");
			ProfileManager.GetInstance().mJSONToLoad = JsonMapper.ToJson(Labyrinth.GetInstance().mJSONLabyrinthData);
			SerializeManager.GetInstance().SaveGame(false);
			SerializeManager.GetInstance().LoadGame();
			Destroy (transform.parent.gameObject);
		}

		if (GUILayout.Button ("Load Cemetery Theme", mStyleButton, GUILayout.Height (50))) 
		{
			Labyrinth.GetInstance().mJSONLabyrinthData.theme = "Cemetery";
			Labyrinth.GetInstance().PlayBGMForCurrentTheme();
			Labyrinth.GetInstance().SetFogColorForCurrentTheme();
			TileMapManager.GetInstance().LoadMasterXML("CemeteryMaster");
			ProfileManager.GetInstance().mJSONToLoad = JsonMapper.ToJson(Labyrinth.GetInstance().mJSONLabyrinthData);
			SerializeManager.GetInstance().SaveGame(false);
			SerializeManager.GetInstance().LoadGame();
			Destroy (transform.parent.gameObject);
		}

		if (GUILayout.Button ("Load PirateShip Theme", mStyleButton, GUILayout.Height (50))) 
		{
			Labyrinth.GetInstance().mJSONLabyrinthData.theme = "PirateShip";
			Labyrinth.GetInstance().PlayBGMForCurrentTheme();
			Labyrinth.GetInstance().SetFogColorForCurrentTheme();
			TileMapManager.GetInstance().LoadMasterXML("PirateShipMaster");
			ProfileManager.GetInstance().mJSONToLoad = JsonMapper.ToJson(Labyrinth.GetInstance().mJSONLabyrinthData);
			SerializeManager.GetInstance().SaveGame(false);
			SerializeManager.GetInstance().LoadGame();
			Destroy (transform.parent.gameObject);
		}

		if (GUILayout.Button ("Load TokinoPolis Theme", mStyleButton, GUILayout.Height (50))) 
		{
			Labyrinth.GetInstance().mJSONLabyrinthData.theme = "TokinoPolis";
			Labyrinth.GetInstance().PlayBGMForCurrentTheme();
			Labyrinth.GetInstance().SetFogColorForCurrentTheme();
			TileMapManager.GetInstance().LoadMasterXML("TokinoPolisMaster");
			ProfileManager.GetInstance().mJSONToLoad = JsonMapper.ToJson(Labyrinth.GetInstance().mJSONLabyrinthData);
			SerializeManager.GetInstance().SaveGame(false);
			SerializeManager.GetInstance().LoadGame();
			Destroy (transform.parent.gameObject);
		}

		if (GUILayout.Button ("Load SnowForest Theme", mStyleButton, GUILayout.Height (50))) 
		{
			Labyrinth.GetInstance().mJSONLabyrinthData.theme = "SnowForest";
			Labyrinth.GetInstance().PlayBGMForCurrentTheme();
			Labyrinth.GetInstance().SetFogColorForCurrentTheme();
			TileMapManager.GetInstance().LoadMasterXML("SnowForestMaster");
			ProfileManager.GetInstance().mJSONToLoad = JsonMapper.ToJson(Labyrinth.GetInstance().mJSONLabyrinthData);
			SerializeManager.GetInstance().SaveGame(false);
			SerializeManager.GetInstance().LoadGame();
			Destroy (transform.parent.gameObject);
		}

		// Shows one of two buttons depending on ignoresAttendability; each flips the flag, saves
		// the profile and closes the panel.
		if ( ! ProfileManager.GetInstance().currentProfile.ignoresAttendability )
		{
			if (GUILayout.Button ("Unlock all regions & labyrinths", mStyleButton, GUILayout.Height (50))) 
			{
				ProfileManager.GetInstance().currentProfile.ignoresAttendability = true ;
				ProfileManager.GetInstance().Save();
				Destroy (transform.parent.gameObject);
			}
		}
		else
		{
			if (GUILayout.Button ("Resume unlocking status", mStyleButton, GUILayout.Height (50))) 
			{
				ProfileManager.GetInstance().currentProfile.ignoresAttendability = false ;
				ProfileManager.GetInstance().Save();
				Destroy (transform.parent.gameObject);
			}

		}
	
		GUILayout.EndVertical ();
		GUILayout.EndArea ();

		// The right column starts at x 300 with a fixed 600-pixel height, whatever the screen
		// size.
		GUILayout.BeginArea (new Rect (300, 50, 200, 600));
		GUILayout.BeginVertical ();

		GUILayout.BeginHorizontal();
		// The page buttons ask for 200-entry ranges; the list below changes only when that reply
		// arrives.
		if(GUILayout.Button("1-200", GUILayout.Height(100)))
		{
			RequestLabyrinthList(1, 200);
		}
		if(GUILayout.Button("201-400", GUILayout.Height(100)))
		{
			RequestLabyrinthList(201, 400);
		}
		if(GUILayout.Button("401-600", GUILayout.Height(100)))
		{
			RequestLabyrinthList(401, 600);
		}
		GUILayout.EndHorizontal();

		if (mLabyrinthsContainer != null)
		{
			GUIStyle verticalScrollBarStyle = GUI.skin.verticalScrollbar;
			// Widens the vertical scroll bar to 75 pixels; the style object is taken from the
			// current skin.
			verticalScrollBarStyle.fixedWidth = 75.0f;
			verticalScrollBarStyle.stretchWidth = true;
			
			labyrinthScrollPosition = GUILayout.BeginScrollView(labyrinthScrollPosition, GUI.skin.horizontalScrollbar, 
			                                                    verticalScrollBarStyle
			                                                    , GUILayout.Width(300.0f));

			LabyrinthJSON[] labyrinthList = mLabyrinthsContainer.labyrinths;
			// Sorts the array in place by numeric ID on every pass, so IDs 10, 9 and 100 list as
			// 9, 10, 100 rather than in string order. Every ID must parse as an int.
			Array.Sort(labyrinthList, delegate(LabyrinthJSON x, LabyrinthJSON y) 
			           {
					return int.Parse(x.id) - int.Parse(y.id);
				});
			for (int i = 0; i < labyrinthList.Length; i++)
			{
				if (GUILayout.Button(labyrinthList[i].id.ToString() + " " + labyrinthList[i].name.ToString(), GUILayout.Height(100), GUILayout.Width (200)))
				{
					// Requests that labyrinth by ID, with null and 1 as the other arguments;
					// ProcessLabyrinthRequest takes the reply and enters the level.
					mLabyrinthJSONRequest = PLNetworkManager.Instance.DebugEnterLabyrinth(labyrinthList[i].id.ToString(), null, 1);
					mLabyrinthJSONRequest.Send(new Action<NetworkResponse>(ProcessLabyrinthRequest), null);
				}
			}
				GUILayout.EndScrollView();
		}

		GUILayout.Label("LUA Flag name:");
		luaFlag = GUILayout.TextField(luaFlag, 100);
		
		if ( GUILayout.Button ("Get LUA flag state", mStyleButton, GUILayout.Height(66) ) )
		{
			if( ! string.IsNullOrEmpty(luaFlag))
			{
				luaflagState = PLLuaManager.GetInstance().GetLuaFlag(luaFlag);
			}
		}

		// The toggle shows the last value read and lets it be changed locally; nothing is written
		// until Set is pressed.
		luaflagState = GUILayout.Toggle(luaflagState, "Current LUA flag state");


		if ( GUILayout.Button ("Set LUA flag state", mStyleButton, GUILayout.Height(66) ) )
		{
			if( ! string.IsNullOrEmpty(luaFlag))
			{
				PLLuaManager.GetInstance().SetLuaFlag(luaFlag, luaflagState);
			}
		}
		GUILayout.EndVertical ();
		GUILayout.EndArea ();
	}
}
