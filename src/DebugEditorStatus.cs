using UnityEngine;

/// <summary>
/// Settings of the on-device debug menu that outlive a level load: whether a run may be saved and
/// resumed, and a test labyrinth file to play. Save keeps them in PlayerPrefs.
/// </summary>
public class DebugEditorStatus
{
	private static DebugEditorStatus instance;

	public bool mbAllowSaveData = true;
	public bool mbUseTestJSON;
	public string mLabyrinthJSONFile;

	public static DebugEditorStatus GetInstance()
	{
		if(instance == null)
		{
			instance = new DebugEditorStatus();
			instance.mbAllowSaveData = PlayerPrefs.GetInt("DebugEditorStatus.allowSaveData", 1) == 1;
			instance.mbUseTestJSON = PlayerPrefs.GetInt("DebugEditorStatus.useTestJSON", 0) == 1;
			instance.mLabyrinthJSONFile = PlayerPrefs.GetString("DebugEditorStatus.labyrinthJSONFile", string.Empty);
			if(instance.mLabyrinthJSONFile.Length == 0)
			{
				instance.mLabyrinthJSONFile = null;
			}
		}
		return instance;
	}

	public bool allowSaveData
	{
		get
		{
			return mbAllowSaveData;
		}
		set
		{
			mbAllowSaveData = value;
		}
	}

	public void Save()
	{
		PlayerPrefs.SetInt("DebugEditorStatus.allowSaveData", mbAllowSaveData ? 1 : 0);
		PlayerPrefs.SetInt("DebugEditorStatus.useTestJSON", mbUseTestJSON ? 1 : 0);
		PlayerPrefs.SetString("DebugEditorStatus.labyrinthJSONFile", mLabyrinthJSONFile ?? string.Empty);
		PlayerPrefs.Save();
	}
}
