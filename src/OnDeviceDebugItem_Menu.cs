/*
 * Draws an on-device debug menu with Unity's immediate-mode GUI: a grid of buttons that spawn
 * child debug items, three fixed columns of toggles and action buttons, and a labyrinth info
 * panel. Start turns off gameplay input and copies the global debug flags into the toggle fields.
 * Each time GUIMain runs, it writes every toggle straight back to those flags. OnDestroy saves the
 * debug editor status and turns input back on. Many action buttons end with Destroy(gameObject),
 * which closes the menu and runs that cleanup, while gacha buttons either summon at once or first
 * jump to the gacha screen and summon in a callback.
 */
using UnityEngine;
using NoahUnity;

public class OnDeviceDebugItem_Menu : OnDeviceDebugItem
{
    /// <summary>
    /// Number of columns in the child-item grid; it divides the button width in GUIMain, so it must
    /// be at least 1.
    /// </summary>
    public int mNumColumns = 2;

    public float mHeaderSpace = 80.0f;

    public float mOuterSpace = 50.0f;

    public float mInnerSpace = 10.0f;

    /// <summary>
    /// Pixel offset of the grid from the screen centre; GUI y grows downward, so the default -100
    /// together with mHeaderSpace 80 moves the grid's top edge up by 20.
    /// </summary>
    public Vector2 mCenter = new Vector2(0, -100.0f);

    public bool mbAllowSaveData = true;

    public bool mbDebugMode = true;

    public bool mbShowTouchLog = true;

    public bool mbAllowItems = true;

    /// <summary>
    /// Holds the pending UnloadUnusedAssets operation between button presses, so a new unload is
    /// not started while one is still running.
    /// </summary>
    AsyncOperation async = null;

    // Use this for initialization
    void Start ()
    {
        // Gameplay input stays off for as long as this menu exists; OnDestroy turns it back on.
        if(GameplayUIController.GetInstance() != null)
        {
            GameplayUIController.GetInstance().EnableInput(false);
        }

        // Seed the toggle fields from the current global values so the toggles open showing the
        // live state rather than the field defaults.
        mbAllowSaveData = DebugEditorStatus.GetInstance().allowSaveData;

        mbDebugMode = AppInfo.isDebugMode;

        mbShowTouchLog = AppInfo.isShowTouchLog;

        mbAllowItems = AppInfo.isAllowItems;

        Profiler.PrintResults();
    }

    // Update is called once per frame
    void Update ()
    {
        
    }

    /// <summary>
    /// Runs when any button calls Destroy(gameObject); it saves the debug editor status, which
    /// holds the save-data flag set by the toggle, and re-enables input only inside the
    /// DebugEditorStatus null check, so without that instance input stays off.
    /// </summary>
    void OnDestroy()
    {
        if(DebugEditorStatus.GetInstance() != null)
        {
            DebugEditorStatus.GetInstance().Save();
            if(GameplayUIController.GetInstance() != null)
            {
                GameplayUIController.GetInstance().EnableInput(true);
            }
        }
    }

    /// <summary>
    /// Instantiates the child prefab at inIndex, parents the copy under this menu and keeps it in
    /// mCurrentItem; an index at or past the end only logs an error.
    /// </summary>
    void CreateItem(int inIndex)
    {
        if(inIndex < mChildItems.Length)
        {
            mCurrentItem = (GameObject)GameObject.Instantiate(mChildItems[inIndex]);
            mCurrentItem.transform.parent = this.transform;
        }
        else
        {
            Debug.LogError("Out of range CreateItem(" + inIndex + ")");
        }
    }

    public override void GUIMain()
    {
        if(mChildItems.Length > 0)
        {
            // The grid fits a square on the shorter screen side. For example, on 1280x720 with the
            // defaults: shortest 720, total 620, button width (620 - 10) / 2 = 305, button height
            // 305 / 3 ≈ 101.7.
            float lShortestLen = Mathf.Min(Screen.width, Screen.height);
            float lTotalSize = lShortestLen - mOuterSpace *2;
            float lBtnSize = (lTotalSize - mInnerSpace * (mNumColumns - 1)) / mNumColumns;

            // Centre that square, then apply the offsets: on 1280x720, lX = 640 - 360 + 50 + 0 =
            // 330 and lY = 360 - 360 + 50 - 100 + 80 = 30. Screen.width/2 is integer division, so
            // an odd width drops the half pixel.
            float lX = Screen.width/2 - lShortestLen/2 + mOuterSpace + mCenter.x;
            float lY = Screen.height/2 - lShortestLen/2 + mOuterSpace + mCenter.y + mHeaderSpace;

            int lIndex = 0;
            Rect lRect = new Rect(lX, lY, lBtnSize, lBtnSize/3);
            // The outer loop runs once per item, and the inner loop shares lIndex across rows and
            // stops at the last item, so rows after the last item draw nothing and only move
            // lRect.y down.
            for(int lRow = 0; lRow < mChildItems.Length; lRow++)
            {
                lRect.x = lX;
                for(int lCol = 0; lCol < mNumColumns && lIndex < mChildItems.Length; lIndex++, lCol++)
                {
                    // Every child prefab must carry an OnDeviceDebugItem component, whose itemName
                    // labels its button.
                    if(GUI.Button(lRect, mChildItems[lIndex].GetComponent<OnDeviceDebugItem>().itemName, mStyleButton))
                    {
                        CreateItem(lIndex);
                    }
                    lRect.x += lBtnSize + mInnerSpace;
                }
                lRect.y += lBtnSize/3 + mInnerSpace;
            }
        }

        // Left column: 200 pixels wide, 10 pixels from the left edge.
        GUILayout.BeginArea(new Rect(10, 50, 200, 720));

        // Toggle returns the new state on every pass, and assigning it to the global at once makes
        // a change take effect on the same frame with no separate apply step.
        mbAllowSaveData = GUILayout.Toggle(mbAllowSaveData, "Allow Save Data");
        DebugEditorStatus.GetInstance().allowSaveData = mbAllowSaveData;

        mbDebugMode = GUILayout.Toggle(mbDebugMode, "Is Debug Mode");
        AppInfo.isDebugMode = mbDebugMode;

        mbShowTouchLog = GUILayout.Toggle(mbShowTouchLog, "Show touch log");
        AppInfo.isShowTouchLog = mbShowTouchLog;

        mbAllowItems = GUILayout.Toggle(mbAllowItems, "Allow Items");
        AppInfo.isAllowItems = mbAllowItems;

        if(GUILayout.Button("Show Debug Info", GUILayout.Height(44)))
        {
            // The generator is found by name on each press, so the scene must hold an object named
            // OnDeviceDebugGenerator with that component.
            GameObject.Find("OnDeviceDebugGenerator").GetComponent<OnDeviceDebugGenerator>().mbShowDebugData = true;
        }

        if(GUILayout.Button("Hide Debug Info", GUILayout.Height(44)))
        {
            GameObject.Find("OnDeviceDebugGenerator").GetComponent<OnDeviceDebugGenerator>().mbShowDebugData = false;
        }

        if(GUILayout.Button("Show Fog Indicators", GUILayout.Height(44)))
        {
            GameObject.Find("OnDeviceDebugGenerator").GetComponent<OnDeviceDebugGenerator>().showFogIndicators = true;
        }

        if(GUILayout.Button("Hide Fog Indicators", GUILayout.Height(44)))
        {
            GameObject.Find("OnDeviceDebugGenerator").GetComponent<OnDeviceDebugGenerator>().showFogIndicators = false;
        }

        if(GUILayout.Button("Force RedownloadAssets", GUILayout.Height(44)))
        {
            AssetManager.GetInstance().ForceUpdateAssets();
        }

        GUILayout.EndArea();


        // Middle column: its 200-pixel width starts 100 pixels left of the screen centre, so it is
        // centred.
        GUILayout.BeginArea(new Rect(Screen.width / 2 - 100, 50, 200, 720));

        if(GUILayout.Button("Toggle skip button", GUILayout.Height(33)))
        {
            // Flip the dialog skip-button flag, then close the menu.
            DialogController.GetInstance().showsSkipButton = !DialogController.GetInstance().showsSkipButton;
            Destroy(gameObject);
        }

        if(GUILayout.Button("Draw tutorial gacha 1x", GUILayout.Height(33)))
        {
            // If there is no lobby controller, nothing happens and the menu stays open.
            if(LobbyUIController.GetInstance() != null)
            {
                // If the gacha tab group is missing or hidden, the lobby first jumps to the gacha
                // screen and the summon runs in the callback; otherwise it runs at once. In both
                // paths the web view is hidden before OnSummonButton, and the menu closes
                // afterwards. The callback reads mGachaTabGroup again at call time, since it may
                // have been null when the button was pressed.
                string gachaID = "tutorial";
				bool shouldJump = false;
				if (LobbyUIController.GetInstance ().mGachaTabGroup == null || LobbyUIController.GetInstance ().mGachaTabGroup.IsHidden()) {
					shouldJump = true;
				} else {
					LobbyUIController.GetInstance().mGachaTabGroup.HideGachaWebView();
					// Arguments are the gacha id, the draw count and a currency string.
					LobbyUIController.GetInstance().mGachaTabGroup.OnSummonButton(gachaID, 1, "stone");
					Destroy(gameObject);
				}
				if (shouldJump) {
					LobbyUIController.GetInstance().JumpToGacha(gachaID, true, () => {
						LobbyUIController.GetInstance().mGachaTabGroup.HideGachaWebView();
						LobbyUIController.GetInstance().mGachaTabGroup.OnSummonButton(gachaID, 1, "stone");
						Destroy(gameObject);
					});
				}
            }
        }

        // Same flow as the tutorial draw, with id "premium", count 1 and currency "stone".
        if(GUILayout.Button("Draw premium gacha 1x", GUILayout.Height(33)))
        {
            if(LobbyUIController.GetInstance() != null)
            {
                string gachaID = "premium";
				bool shouldJump = false;
				if (LobbyUIController.GetInstance ().mGachaTabGroup == null || LobbyUIController.GetInstance ().mGachaTabGroup.IsHidden()) {
					shouldJump = true;
				} else {
					LobbyUIController.GetInstance().mGachaTabGroup.HideGachaWebView();
					LobbyUIController.GetInstance().mGachaTabGroup.OnSummonButton(gachaID, 1, "stone");
					Destroy(gameObject);
				}
				if (shouldJump) {
					LobbyUIController.GetInstance().JumpToGacha(gachaID, true, () => {
						LobbyUIController.GetInstance().mGachaTabGroup.HideGachaWebView();
						LobbyUIController.GetInstance().mGachaTabGroup.OnSummonButton(gachaID, 1, "stone");
						Destroy(gameObject);
					});
				}
            }
        }

        // Same flow with id "premium", count 10 and currency "stone".
        if(GUILayout.Button("Draw premium gacha 10x", GUILayout.Height(33)))
        {
            if(LobbyUIController.GetInstance() != null)
            {
                string gachaID = "premium";
				bool shouldJump = false;
				if (LobbyUIController.GetInstance ().mGachaTabGroup == null || LobbyUIController.GetInstance ().mGachaTabGroup.IsHidden()) {
					shouldJump = true;
				} else {
					LobbyUIController.GetInstance().mGachaTabGroup.HideGachaWebView();
					LobbyUIController.GetInstance().mGachaTabGroup.OnSummonButton(gachaID, 10, "stone");
					Destroy(gameObject);
				}

				if (shouldJump) {
					LobbyUIController.GetInstance().JumpToGacha(gachaID, true, () => {
						LobbyUIController.GetInstance().mGachaTabGroup.HideGachaWebView();
						LobbyUIController.GetInstance().mGachaTabGroup.OnSummonButton(gachaID, 10, "stone");
						Destroy(gameObject);
					});
				}
            }
        }

        // Same flow with id "friend", count 1 and currency "friend_point".
        if(GUILayout.Button("Draw friend gacha 1x", GUILayout.Height(33)))
        {
            if(LobbyUIController.GetInstance() != null)
            {
                string gachaID = "friend";
				bool shouldJump = false;
				if (LobbyUIController.GetInstance ().mGachaTabGroup == null || LobbyUIController.GetInstance ().mGachaTabGroup.IsHidden()) {
					shouldJump = true;
				} else {
					LobbyUIController.GetInstance().mGachaTabGroup.HideGachaWebView();
					LobbyUIController.GetInstance().mGachaTabGroup.OnSummonButton(gachaID, 1, "friend_point");
					Destroy(gameObject);
				}

				if (shouldJump) {
					LobbyUIController.GetInstance().JumpToGacha(gachaID, true, () => {
						LobbyUIController.GetInstance().mGachaTabGroup.HideGachaWebView();
						LobbyUIController.GetInstance().mGachaTabGroup.OnSummonButton(gachaID, 1, "friend_point");
						Destroy(gameObject);
					});
				}
            }
        }

        // Same flow with id "friend", count 10 and currency "friend_point".
        if(GUILayout.Button("Draw friend gacha 10x", GUILayout.Height(33)))
        {
            if(LobbyUIController.GetInstance() != null)
            {
                string gachaID = "friend";
				bool shouldJump = false;
				if (LobbyUIController.GetInstance ().mGachaTabGroup == null || LobbyUIController.GetInstance ().mGachaTabGroup.IsHidden()) {
					shouldJump = true;
				} else {
					LobbyUIController.GetInstance().mGachaTabGroup.HideGachaWebView();
					LobbyUIController.GetInstance().mGachaTabGroup.OnSummonButton(gachaID, 10, "friend_point");
					Destroy(gameObject);
				}

				if (shouldJump) {
					LobbyUIController.GetInstance().JumpToGacha(gachaID, true, () => {
						LobbyUIController.GetInstance().mGachaTabGroup.HideGachaWebView();
						LobbyUIController.GetInstance().mGachaTabGroup.OnSummonButton(gachaID, 10, "friend_point");
						Destroy(gameObject);
					});
				}
            }
        }

        // Opens an offer for the current profile's ID with automatic orientation, then closes the
        // menu.
        if(GUILayout.Button("Show Noah offer", GUILayout.Height(33)))
        {
            // NOAH STUFF
            Noah.Instance.Offer(ProfileManager.GetInstance().currentProfile.profileID, Noah.Orientation.Auto);
            Destroy(gameObject);
        }
        GUILayout.EndArea();


        // Right column: starts 210 pixels from the right edge, which leaves a 10-pixel margin
        // beside its 200-pixel width.
        GUILayout.BeginArea(new Rect(Screen.width - 210, 50, 200, 720));

        if(GUILayout.Button("ResetProfile", GUILayout.Height(33)))
        {
            // The profile is reset and the menu stays open.
            ProfileManager.GetInstance().ResetProfile();
        }

        if(GUILayout.Button("Unload unused assets", GUILayout.Height(33)))
        {
            // Press cycle: the first press starts an unload. A press while it runs does nothing. A
            // press after it finishes only clears async, so a third press is needed to start
            // another unload.
            if (async == null)
            {
                async = Resources.UnloadUnusedAssets();
            }
            else
            {
                if (async.isDone)
                {
                    async = null;
                }
            }
        }

        if(GUILayout.Button("Turn off audio.", GUILayout.Height(33)))
        {
            // The volumes go into PlayerPrefs first because SetVolumeFromPlayerPrefs reads them
            // back; in the reverse order the old values would be applied.
            PlayerPrefs.SetFloat("SEVolume", 0.0f);
            PlayerPrefs.SetFloat("BGMVolume", 0.0f);
            AudioManager.GetInstance().SetVolumeFromPlayerPrefs();
        }

        if(GUILayout.Button("Turn on audio", GUILayout.Height (33)))
        {
            PlayerPrefs.SetFloat("SEVolume", 1.0f);
            PlayerPrefs.SetFloat("BGMVolume", 1.0f);
            AudioManager.GetInstance().SetVolumeFromPlayerPrefs();
        }

        if(GUILayout.Button("Reload Lua", GUILayout.Height(33)))
        {
            PLLuaManager.GetInstance().LoadMainLua();
        }

        if(GUILayout.Button("Reset tutorial progress", GUILayout.Height(33)))
        {
            // Moves tutorial progress back to the ENTER_LABYRINTH step.
            AppInfo.tutorialProgress = (int)AppInfo.TutorialProgress.ENTER_LABYRINTH;
        }

        if(GUILayout.Button("Clear local cache", GUILayout.Height(33)))
        {
            // Deletes the caches folder and everything in it. If the folder does not exist,
            // Directory.Delete throws DirectoryNotFoundException, the Destroy line is not reached
            // and the menu stays open.
            System.IO.Directory.Delete(FileUtility.cachesFolder, recursive: true);
            Destroy(gameObject);
        }

        GUILayout.EndArea();

        // Info panel near the bottom, starting at (100, 700).
        GUILayout.BeginArea(new Rect(100, 700, 400, 720));
        GUILayout.Label("          Lua State: " + PLLuaManager.GetInstance().fullStatePath);
        // Labyrinth details are shown only when the loaded scene is named InGameLabyrinth and a
        // Labyrinth instance exists.
        if (Application.loadedLevelName.Equals("InGameLabyrinth") && Labyrinth.GetInstance() != null)
        {
            GUILayout.Label("Labyrinth ID: " + Labyrinth.GetInstance().mJSONLabyrinthData.id.ToString());
            GUILayout.Label("Labyrinth Name: " + Labyrinth.GetInstance().mJSONLabyrinthData.name.ToString());
            GUILayout.Label("          Lua Name: " + Labyrinth.GetInstance().mJSONLabyrinthData.lua_id);
            GUILayout.Label("Stage Count: " + Labyrinth.GetInstance().mJSONLabyrinthData.stages.Count.ToString());
            GUILayout.Label("Player Total Attack: " + Player.GetInstance().attack.ToString());
            GUILayout.Label("Player Total Health: " + Player.GetInstance().startingHealth.ToString());
            GUILayout.Label("Player Crit Rate: " + Player.GetInstance().criticalChance);
        }
        GUILayout.EndArea();
    }
}
