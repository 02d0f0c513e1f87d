/*
 * Maps script ids to download URLs and keeps one cached copy of each script in the caches folder,
 * named after the last segment of its URL. PopulateLua replaces the table and deletes any cached
 * file for each listed URL, so the next DownloadLuaScript fetches it again. GetLuaPath then
 * returns the cached file's path, or null when the id is unknown or the file is absent.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LuaJSONContainer
{
		public string id;
		public string url;
}

public class LuaManager : MonoBehaviour
{
		Dictionary<string, string> mLuaTable = new Dictionary<string, string> ();
	
		private static LuaManager instance = null;
	
		public static LuaManager GetInstance ()
		{
				if (instance == null) {
						// Lives on its own GameObject; Awake keeps that object across scene loads.
						instance = new GameObject ("LuaManager", typeof(LuaManager)).GetComponent<LuaManager> ();
				}
		
				return instance;
		}
	
		void Awake ()
		{
				DontDestroyOnLoad (this.gameObject);
		}
		
		public void PopulateLua (LuaJSONContainer[] inContainers)
		{
				this.mLuaTable.Clear ();
				// Entries go in with Add, so two containers with the same id make this throw.
				Array.ForEach (inContainers, container => {
						this.UpdateLuaTable (container);
				});
		}

		/// <summary>
		/// A coroutine, so it must be run through StartCoroutine. An unknown id reports "fatal
		/// error"; an existing cached file is reused unless isUpdate forces a new download.
		/// </summary>
		public IEnumerator DownloadLuaScript (string luaID, Action success, Action<string> error, bool isUpdate)
		{	
				if (!this.mLuaTable.ContainsKey (luaID)) {
						if (error != null) {
								error ("fatal error");
						}
						yield break;
				}
		
				string directory = this.mLuaTable [luaID];
				
				// Two URLs ending in the same file name share one cache file.
				string cachedFilePath = FileUtility.cachesFolder + Path.GetFileName (directory);
		
				if (!File.Exists (cachedFilePath) || isUpdate) {
						WWW www = new WWW (directory);
						yield return www;

						if (www.error != null) {
								if (error != null) {
										error (www.error);
								}
						} else {
								this.SaveLuaScript (directory, www.bytes);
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
	
		public string GetLuaPath (string luaID)
		{
				if (mLuaTable.ContainsKey (luaID)) {
						string directory = mLuaTable [luaID];
			
						string cachedFilePath = FileUtility.cachesFolder + Path.GetFileName (directory);
			
						try {
								if (File.Exists (cachedFilePath)) {
										return cachedFilePath;
								}
						} catch {
								return null;
						}
				}
				
				return null;
		}
	
		bool SaveLuaScript (string url, byte[] bytes)
		{
				string filename = FileUtility.cachesFolder + Path.GetFileName (url);
				try {
						FileStream stream = new FileStream (filename, FileMode.Create);
						stream.Write (bytes, 0, bytes.Length);
						stream.Close ();
				} catch {
						return false;
				}
				return true;
		}
	
		void UpdateLuaTable (LuaJSONContainer inContainer)
		{
				this.mLuaTable.Add (inContainer.id, inContainer.url);

				// Deleting the old cached copy here means a script listed again is downloaded
				// fresh rather than read from a stale file.
				this.ClearLuaScript (inContainer.url);
		}

		bool ClearLuaScript (string url)
		{
				string filename = FileUtility.cachesFolder + Path.GetFileName (url);
				try {
						if (File.Exists (filename)) {
								File.Delete (filename);
						}
				} catch {
						return false;
				}
				return true;
		}

		/// <summary>
		/// Clearing the static reference lets the next GetInstance build a new object.
		/// </summary>
		void OnDestroy ()
		{
				if (instance != null) {
						instance.mLuaTable = null;
						instance = null;
				}
		}
}
