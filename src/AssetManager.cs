/*
 * Holds the asset master list and brings local copies up to date one asset at a time. An asset
 * counts as changed when the updated_at saved in PlayerPrefs under its URL differs from the
 * master's, or when its file is missing from the caches folder. StartUpdateAssetsRequest resets
 * the shared counters and totals the size to fetch, then walks mAssetList by index. Unchanged
 * entries are skipped, changed ones go through StreamAssetDownloader, and the saved date is
 * written only after a success. PopulateAssetMaster must run first; otherwise the run finishes at
 * once with nothing to do.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;


public class AssetManager {

	static AssetManager instance = null;

	public static AssetManager GetInstance () {
		if (instance == null) {
			instance = new AssetManager ();
		}
		return instance;
	}

	#region Cache

	/// <summary>
	/// Deletes every subdirectory and file under the caches folder and ignores failures for each
	/// entry.
	/// </summary>
	public static void ClearCache () {
		// directory
		string[] directories = Directory.GetDirectories (FileUtility.cachesFolder);
		foreach (var directory in directories) {
			try {
				Directory.Delete (directory, true);
			} catch (Exception) {
				// クラッシュに関わるので無視で。ここ失敗しても動作に影響は無いので
			}
		}

		// file
		string[] files = Directory.GetFiles (FileUtility.cachesFolder);
		foreach (var file in files) {
			try {
				File.Delete (file);
			} catch (Exception) {
				// クラッシュに関わるので無視で。ここ失敗しても動作に影響は無いので
			}
		}

		// PlayerPrefs との整合性をとるため、
		// master リクエストの URL の PlayerPrefs エントリを削除する
		string url = NetworkRequest.GenerateUrl ("/master/assets/show", Format.JSON, false);
		PlayerPrefs.DeleteKey (url);
	}

	#endregion

	public List<AssetJSON> mAssetList = new List<AssetJSON>();
	public void PopulateAssetMaster(AssetJSON[] inContainers)
	{
		mAssetList.Clear ();
		Array.ForEach (inContainers, inContainer => {
			UpdateAssetMaster(inContainer);
		});
	}

	void UpdateAssetMaster(AssetJSON inContainer)
	{
		mAssetList.Add (inContainer);
	}

	public bool IsAssetUpdated(AssetJSON asset)
	{
		if (string.IsNullOrEmpty (asset.url)) {
			return false;
		}

		string loadAssetUpdateDate = LoadAssetUpdateDate (asset.url);
		string fileName = Path.GetFileName (asset.url);
		string savePath = FileUtility.cachesFolder + fileName;

		// A null updated_at never equals the stored string, so such an asset always counts as
		// changed. A never-downloaded asset loads "" and differs from any non-empty stamp.
		if (!loadAssetUpdateDate.Equals (asset.updated_at) || !File.Exists (savePath)) {
			return true;
		}

		return false;
	}

	public bool NeedUpdateAssets()
	{
		foreach (var asset in mAssetList) {
			if (string.IsNullOrEmpty (asset.url)) {
				continue;
			}

			if (IsAssetUpdated(asset)) {
				return true;
			}
		}

		return false;
	}	

	// 最初の一回だけは、強制アップデートが必要
	public void ForceUpdateAssets()
	{
		foreach (var asset in mAssetList) {
			if (!string.IsNullOrEmpty (asset.url)) {
				// Storing an empty date makes IsAssetUpdated report every asset with a non-empty
				// updated_at as changed on the next check.
				PlayerPrefs.SetString(asset.url, string.Empty);
			}
		}
		PlayerPrefs.Save();
	}

	public IEnumerator UnpackResources()
	{
		foreach(AssetJSON asset in mAssetList) {

			string file_name = Path.GetFileName (asset.url);
			Debug.Log ("Unpacking file " + file_name);

			StreamAssetDownloader.GetInstance ().UnpackResources (file_name, asset.directory);

			// Waits 0.3 seconds between files, so N assets take about 0.3·N seconds.
			yield return new WaitForSeconds(.3f);
		}
	}

	public string LoadAssetUpdateDate(string url)
	{
		return PlayerPrefs.GetString (url, string.Empty);
	}
	
	void SaveAssetUpdateDate(string url, string updated_at)
	{
		PlayerPrefs.SetString (url, updated_at);
	}

	/// <summary>
	/// Index of the asset being processed, and bytes of assets already downloaded in this run.
	/// _StartUpdateAssetsRequest resets both.
	/// </summary>
	int updateAssetProgress = 0;
	int currentDownloadAssetSize = 0;
	int totalAssetSize = 0;
	
	public bool bIsDownloading = false;
	
	public enum DownloadingStatus {
		NotYetStarted,
		InProgress,
		Finished
	}
	public DownloadingStatus downloadingStatus = AssetManager.DownloadingStatus.NotYetStarted;
	
	public void StartUpdateAssetsRequest(Action<float> progress, Action success) {
		bIsDownloading = true;

		// On the title screen before the tutorial is entered, tutorial files are moved first and
		// the update starts from that callback.
		if (AppInfo.tutorialProgress == (int)AppInfo.TutorialProgress.ENTER_LABYRINTH && Application.loadedLevelName.Equals ("TitleScreen")) {
			FileUtility.MoveTutorialFiles (() => {
				_StartUpdateAssetsRequest(progress, success);
			});
		} else {
			_StartUpdateAssetsRequest(progress, success);
		}
	}

	public void _StartUpdateAssetsRequest(Action<float> progress, Action success) {
		if (mAssetList.Count == 0) {
			bIsDownloading = false;
			downloadingStatus = DownloadingStatus.Finished;
			if (progress != null) {
				progress(100);
			}
			if (success != null) {
				success();
			}
			return;
		}
		
		if (StreamAssetDownloader.GetInstance () == null) {
			new GameObject { name = "StreamAssetDownloader" }.AddComponent<StreamAssetDownloader> ();
		}
		
		bIsDownloading = true;
		downloadingStatus = DownloadingStatus.InProgress;
		updateAssetProgress = 0;
		currentDownloadAssetSize = 0;
		
		totalAssetSize = GetTotalAssetSize ();
		
		UpdateAssetsRequest (progress, success);
	}
	
	void UpdateAssetsRequest(Action<float> progress, Action success) {
		if (updateAssetProgress >= mAssetList.Count) {
			Debug.Log ("Finished updating assets");

			// Once all assets are handled, a Lua context that is initialized and past GET_MONSTER
			// is saved, reset and given the Battle module again.
			if (QUABERENLuaManager.IsInitialized () && AppInfo.tutorialProgress >= (int)AppInfo.TutorialProgress.GET_MONSTER) {
				PLLuaManager.GetInstance ().SaveLuaFlag ();
				PLLuaManager.GetInstance ().ResetLuaContext ();
				PLLuaManager.GetInstance ().luaContext.DoString ("require \"Battle\"");
			}
			
			bIsDownloading = false;
			downloadingStatus = DownloadingStatus.Finished;
			
			if (progress != null) {
				progress (1);
			}
			if (success != null) {
				success ();
			}
			return;
		}
		
		bool isUpdate = false;
		AssetJSON asset = mAssetList [updateAssetProgress];
			// Entries lacking url, directory or updated_at are never downloaded and are simply
			// skipped.
			if (!string.IsNullOrEmpty (asset.url) && !string.IsNullOrEmpty (asset.directory) && !string.IsNullOrEmpty (asset.updated_at)) {
				isUpdate = IsAssetUpdated (asset);
			}
		
		// In that first-launch title state only URLs containing "lua" may download, matching
		// GetTotalAssetSize.
		if (AppInfo.tutorialProgress == (int)AppInfo.TutorialProgress.ENTER_LABYRINTH && Application.loadedLevelName.Equals ("TitleScreen")) {
			// 始めたばかりで，初回起動の最初の画面では、チュートリアルのアセットのみDL
			if(string.IsNullOrEmpty(asset.url) || !asset.url.Contains("lua"))
				isUpdate = false;
		}
		
		if (!isUpdate) {// ファイルが更新されていない時
			Debug.Log("<color=olive>[CACHE]</color> Request url:"+asset.url+" directory:"+asset.directory+" updated_at:"+asset.updated_at+" isUpdate:"+isUpdate+" currentDownloadAssetSize:"+currentDownloadAssetSize);
			// Skipping recurses directly, so a long run of unchanged assets nests one call per
			// asset.
			UpdateNextAsset (progress, success);
			return;
		}
		
		StreamAssetDownloader.GetInstance ().StartDownloadRequest (asset.url, asset.directory, () => {
			Debug.Log("<color=green>[SUCCEED]</color> Request url:"+asset.url+" directory:"+asset.directory+" updated_at:"+asset.updated_at+" isUpdate:"+isUpdate+" currentDownloadAssetSize:"+currentDownloadAssetSize);
			currentDownloadAssetSize += asset.size;
			
			// The date is saved only here, so a failed asset keeps its old date and is chosen
			// again on the next run.
			SaveAssetUpdateDate(asset.url, asset.updated_at);
			
			UpdateNextAsset (progress, success);
		}, error => {
			Debug.Log("<color=red>[FAILED]</color> Request url:"+asset.url+" directory:"+asset.directory+" updated_at:"+asset.updated_at+" isUpdate:"+isUpdate+" currentDownloadAssetSize:"+currentDownloadAssetSize);
			// メッセージの表示はリクエスト先で行うようにして下さい
			PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:008", error, () => {
				// updateAssetProgress was not advanced, so retry downloads the same asset again.
				RetryUpdateAssetsRequest (progress, success);
			}, null);
		}, downloadProgress => {
			// Example: with a total of 1000, 300 already done and a 200-byte asset half loaded,
			// the result is (300 + 100) / 1000 = 0.4.
			float prog = (currentDownloadAssetSize + (asset.size * downloadProgress)) / totalAssetSize;
			if (progress != null) {
				progress (prog);
			}
		}, false);
	}
	
	void UpdateNextAsset (Action<float> progress, Action success) {
		updateAssetProgress++;
		UpdateAssetsRequest (progress, success);
	}
	
	// MARK: Retry funcs
	void RetryUpdateAssetsRequest(Action<float> progress, Action success) {
		UpdateAssetsRequest (progress, success);
	}
	
	/// <summary>
	/// Sums only the sizes the run will download, using the same title-screen rule as
	/// UpdateAssetsRequest.
	/// </summary>
	int GetTotalAssetSize() {
		int total = 0;
		foreach (AssetJSON asset in mAssetList) {
			if (AppInfo.tutorialProgress == (int)AppInfo.TutorialProgress.ENTER_LABYRINTH && Application.loadedLevelName.Equals ("TitleScreen")) {
				if (!string.IsNullOrEmpty (asset.url) && asset.url.Contains ("lua")) {
					total += asset.size;
				}
			} else if (!string.IsNullOrEmpty (asset.url) && IsAssetUpdated (asset)) {
				total += asset.size;
			}
		}
		return total;
	}
}
