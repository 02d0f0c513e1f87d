/*
 * On-device debug panel for auditioning audio through AudioManager. Start flattens every sound
 * list into one sound-effect array and fetches the BGM and ambience lists before setting initGUI.
 * GUIMain draws nothing until then, creates its styles on first draw, and lays out three
 * scrollable columns for ambience, sound effects and BGM. Clicking a name stores it as that
 * column's selection, and that column's play buttons pass it to AudioManager.
 */
using UnityEngine;
using System.Collections.Generic;

public class OnDeviceDebugItem_Sounds : OnDeviceDebugItem
{
	/// <summary>
	/// Every entry from every sound list, flattened in dictionary key order.
	/// </summary>
	private SoundListEntry[] soundListEntries;
	private SoundSequenceList ambienceList;
	private SoundList bgmList;
	
	private bool						initGUI;
	private GUIStyle					styleBox;
	private GUIStyle					styleButton;
	private GUIStyle					styleLabel;
	private GUIStyle					styleTextArea;
	// BGM
	private Vector2						bgmScroll;
	/// <summary>
	/// Selected names stay null until a name is clicked, and the play buttons pass whatever value
	/// is stored.
	/// </summary>
	private string						bgmSelectName;
	
	// SE
	private Vector2						seScroll;
	private string						seSelectName;
	// Ambience
	private Vector2						ambienceScroll;
	private string						ambienceSelectName;
	
	private AudioManager audioManager;

    void Start()
    {
		// Builds the lists only once. GUIMain draws nothing until initGUI is set at the
		// end of this block.
		if(!initGUI)
		{
			// The lists are read from the AudioManager instance straight away, so one must exist
			// when Start runs.
			audioManager = AudioManager.GetInstance();
			Dictionary<string, SoundList> tmp = audioManager.GetSoundLists();
			// The first pass sizes the flat array: lists of 3 and 5 entries give totalCount 8.
			SoundList[] values = new SoundList[tmp.Keys.Count];
			int count = 0;
			int totalCount = 0;
			foreach(string k in tmp.Keys)
			{
				values[count] = tmp[k];
				totalCount += values[count].GetEntryCount();
				count++;
			}
			
			soundListEntries = new SoundListEntry[totalCount];
			count = 0;
			for(int i=0; i<values.Length; ++i)
			{
				for(int j=0; j<values[i].GetEntryCount(); ++j)
				{
					// The second pass copies in the same order, so entries from one list stay
					// together.
					soundListEntries[count] = values[i].sounds[j];
					count++;
				}
			}
			bgmList = audioManager.GetBGMList();
			ambienceList = audioManager.GetAmbienceList();

			GUIStart();
			initGUI = true;
		}
    }

	public override void GUIMain()
	{
		if(!initGUI)
		{
			return;
		}
		
		// Styles are created from GUI.skin on the first draw and reused afterwards; all use
		// 14-point text.
		if(styleButton == null)
		{
			styleButton = new GUIStyle( GUI.skin.button );
		    styleButton.fontSize = 14;
			
			styleBox = new GUIStyle( GUI.skin.box );
		    styleBox.fontSize = 14;
			
		    styleLabel = new GUIStyle( GUI.skin.label );
		    styleLabel.wordWrap = false;
		    styleLabel.fontSize = 14;
		
		    styleTextArea = new GUIStyle( GUI.skin.textArea );
		    styleTextArea.wordWrap = false;
		    styleTextArea.fontSize = 14;
		}
		
		// The panel fills the screen less a 44-pixel margin on each side.
		GUILayout.BeginArea( new Rect(44, 44, Screen.width - 88, Screen.height - 88) );
		{
			GUILayout.BeginHorizontal();
			{
				// Ambience
				GUILayout.BeginVertical("box");
				{
					DisplayAmbience();
				}
				GUILayout.EndVertical();

				// SE
				GUILayout.BeginVertical("box");
				{
					DisplaySE();
				}
				GUILayout.EndVertical();

				// BGM
				GUILayout.BeginVertical("box");
				{
					DisplayBGM();
				}
				GUILayout.EndVertical();
			}
			GUILayout.EndHorizontal();
		}
		GUILayout.EndArea();
	}
	
	void DisplayAmbience()
	{
		GUILayout.BeginHorizontal();
		{
			GUILayout.Label("Ambience", styleTextArea);
		}
		GUILayout.EndHorizontal();
		
		// create a scroll box
		ambienceScroll = GUILayout.BeginScrollView(ambienceScroll, GUILayout.Height(400f));
		GUILayout.BeginVertical();
		{
			// A null list leaves the scroll view empty, but the buttons below are still drawn.
			if(ambienceList != null)
			{
				for(int i=0; i<ambienceList.sequences.Length; ++i)
				{
					SoundSequenceEntry entry = ambienceList.sequences[i];
					string name = entry.name;
					GUIStyle style = styleLabel;
					// The selected name is drawn in the text-area style so it stands out from the
					// plain-label rows.
					if(name == ambienceSelectName)
					{
						style = styleTextArea;
					}
					// Concatenating with "" turns a null name into an empty label.
					if (GUILayout.Button("" + name, style))
					{
						ambienceSelectName = name;
					}
				}
			}
		}
		GUILayout.EndVertical();
		GUILayout.EndScrollView();
		
		GUILayout.BeginHorizontal();
		{
			if (GUILayout.Button("PlayAmbience", GUILayout.Height(60f)))
			{
				audioManager.PlayAmbience(ambienceSelectName);
			}
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		{
			if (GUILayout.Button("StopAmbience", GUILayout.Height(60f)))
			{
				// The stop buttons need no selection.
				audioManager.StopAmbience();
			}
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
        {
            if (GUILayout.Button("SoundTest", GUILayout.Height(60f)))
            {
                // SoundTest sets a Lua flag and then calls a floor-enter event function in the Lua
                // context, so it runs that event's script instead of playing a sound directly.
                PLLuaManager.GetInstance().luaContext.DoString("Flag.onTest = true");
                PLLuaManager.GetInstance().luaContext.DoString("App.Levels.Event_Tokineko.OnFloorEnter1()");
            }
        }
        GUILayout.EndHorizontal();
	}

	void DisplaySE()
	{
		GUILayout.BeginHorizontal();
		{
			GUILayout.Label("SE", styleTextArea);
		}
		GUILayout.EndHorizontal();
		
		// create a scroll box
		seScroll = GUILayout.BeginScrollView(seScroll, GUILayout.Height(400f));
		GUILayout.BeginVertical();
		{
			if(soundListEntries != null)
			{
				for(int i=0; i<soundListEntries.Length; ++i)
				{
					SoundListEntry entry = soundListEntries[i];
					string name = entry.name;
					GUIStyle style = styleLabel;
					if(name == seSelectName)
					{
						style = styleTextArea;
					}
					if (GUILayout.Button("" + name, style))
					{
						seSelectName = name;
					}
				}
			}
		}
		GUILayout.EndVertical();
		GUILayout.EndScrollView();
		
		GUILayout.BeginHorizontal();
		{
			if (GUILayout.Button("PlayOneShot", GUILayout.Height(60f)))
			{
				audioManager.PlaySE(seSelectName);
			}
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		{
			if (GUILayout.Button("PlayLoop", GUILayout.Height(60f)))
			{
				audioManager.PlayLoop(seSelectName);
			}
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		{
			if (GUILayout.Button("StopLoop", GUILayout.Height(60f)))
			{
				audioManager.StopAllLoop();
			}
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		{
			if (GUILayout.Button("PlayJingle", GUILayout.Height(60f)))
			{
				audioManager.PlayJingle(seSelectName, false);
			}
		}
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		{
			// Up and Down move the SE list's scroll offset by 100 pixels per press.
			if (GUILayout.Button("Up", GUILayout.Height(60f)))
			{
				seScroll.y -= 100f;
			}
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		{
			if (GUILayout.Button("Down", GUILayout.Height(60f)))
			{
				seScroll.y += 100f;
			}
		}
		GUILayout.EndHorizontal();
	}
	
	void DisplayBGM()
	{
		GUILayout.BeginHorizontal();
		{
			GUILayout.Label("BGM", styleTextArea);
		}
		GUILayout.EndHorizontal();
		
		// create a scroll box
		bgmScroll = GUILayout.BeginScrollView(bgmScroll, GUILayout.Height(260f));
		GUILayout.BeginVertical();
		{
			if(bgmList != null)
			{
				// Unlike the SE column, names are read straight from the BGM list's entries every
				// draw.
				foreach(SoundListEntry name in bgmList.sounds)
				{
					string nameStr = name.name;
					GUIStyle style = styleLabel;
					if(nameStr == bgmSelectName)
					{
						style = styleTextArea;
					}
					if (GUILayout.Button("" + nameStr, style))
					{
						bgmSelectName = nameStr;
					}
				}
			}
		}
		GUILayout.EndVertical();
		GUILayout.EndScrollView();
		
		GUILayout.BeginHorizontal();
		{
			if (GUILayout.Button("Play", GUILayout.Height(60f)))
			{
				audioManager.PlayBGM(bgmSelectName);
			}
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		{
			if (GUILayout.Button("Stop", GUILayout.Height(60f)))
			{
				audioManager.StopBGM();
			}
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		{
			if (GUILayout.Button("FadeOut", GUILayout.Height(60f)))
			{
				audioManager.FadeOutBGM();
			}
		}
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		{
			if (GUILayout.Button("Ducking0", GUILayout.Height(60f)))
			{
				// Ducking0 and Ducking1 pass the fixed values 0 and 1 to DuckingBGM.
				audioManager.DuckingBGM(0f);
			}
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		{
			if (GUILayout.Button("Ducking1", GUILayout.Height(60f)))
			{
				audioManager.DuckingBGM(1f);
			}
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		{
			if (GUILayout.Button("Up", GUILayout.Height(60f)))
			{
				bgmScroll.y -= 100f;
			}
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		{
			if (GUILayout.Button("Down", GUILayout.Height(60f)))
			{
				// Same 100-pixel step as the SE column's Up and Down.
				bgmScroll.y += 100f;
			}
		}
		GUILayout.EndHorizontal();
	}
}
