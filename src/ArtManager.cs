/*
 * Maps art IDs to URLs and keeps one downloaded file per URL in the caches folder, named by the
 * URL's file name. PopulateArt replaces the table and deletes any cached file for each entry, so
 * the next DownloadArtData for that ID fetches again. DownloadArtData is a coroutine that reports
 * through its callbacks. GetArtPath returns the cached path only when the file exists, and null
 * otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ArtManager : MonoBehaviour {

	static ArtManager instance = null;

	public static ArtManager GetInstance () {
		if (instance == null) {
			// The component lives on a new GameObject, and Awake marks that object to survive
			// scene loads.
			instance = new GameObject("ArtManager", typeof(ArtManager)).GetComponent<ArtManager>();
		}	
		return instance;
	}

	void Awake () {
		DontDestroyOnLoad (this.gameObject);
	}

	Dictionary<string, string> mArtTable = new Dictionary<string, string> ();
	public void PopulateArt(ArtJSONContainer[] inContainers)
	{
		mArtTable.Clear ();
		// Dictionary.Add throws on a duplicate id, which stops PopulateArt partway and leaves the
		// table half filled.
		Array.ForEach (inContainers, inContainer => {
			UpdateArtTable(inContainer);
		});
	}

	public IEnumerator DownloadArtData (string artID, Action success, Action<string> error, bool isUpdate) {
		if (!mArtTable.ContainsKey (artID)) {
			if (error != null) {
				error("fatal error");
			}
			yield break;
		}

		string directory = mArtTable [artID];
		string cachedFilePath = FileUtility.cachesFolder + Path.GetFileName (directory);

		// isUpdate true downloads even when a cached copy exists.
		if (!File.Exists (cachedFilePath) || isUpdate) {
			WWW www = new WWW (directory);
			yield return www;	
			if (www.error != null) {
				// メッセージの表示はリクエスト先で行うようにして下さい
				if (error != null) {
					error (www.error);
				}
			} else {
				SaveArtData (directory, www.bytes);
				if (success != null) {
					success ();
				}
			}
		} else {
			if (success != null) {
				success ();
			}
		}
	}
	
	public string GetArtPath (string artID)
	{
		if (mArtTable.ContainsKey (artID)) {
			string directory = mArtTable[artID];
			string cachedFilePath = FileUtility.cachesFolder + Path.GetFileName (directory);
			try {
				if (File.Exists(cachedFilePath)) {
					return cachedFilePath;
				}
			} catch {
				return null;
			}
		}
		return null;
	}

	bool SaveArtData (string url, byte[] bytes) {
		string path = FileUtility.cachesFolder + Path.GetFileName (url);
		try {
			FileStream fs = new FileStream (path, FileMode.Create);
			fs.Write (bytes, 0, bytes.Length);
			fs.Close ();
		} catch {
			return false;
		}
		return true;
	}

	void UpdateArtTable(ArtJSONContainer inContainer)
	{
		mArtTable.Add (inContainer.id, inContainer.url);
		ClearArtData (inContainer.url);
	}

	bool ClearArtData (string url) {
		string path = FileUtility.cachesFolder + Path.GetFileName (url);
		try {
			if (File.Exists(path)) {
				File.Delete(path);
			}
		} catch {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Clears the static reference so that the next GetInstance builds a new object.
	/// </summary>
	void OnDestroy()
	{
		if (instance != null) {
			instance.mArtTable = null;
			instance = null;
		}
	}

}
