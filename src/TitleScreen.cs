/*
 * Runs the startup sequence and waits for each step before the next. The steps are application
 * settings, login or account creation, preference loading when flagged, master data, asset update
 * with unpacking, and the Lua manager. It then stores the login date and whether the lobby should
 * unpack the remaining assets. Finally it loads the labyrinth to resume, the tutorial labyrinth or
 * the lobby.
 */
using UnityEngine;
using System;
using System.Collections;
using LitJson;

/**
 * タイトル画面管理クラス
 */
public class TitleScreen : MonoBehaviour
{
	void Start ()
	{
		StartCoroutine (StartGame ());
	}

	public void DestroySelf ()
	{
		Destroy (gameObject);
	}

	IEnumerator StartGame ()
	{
		bool isDone = false;
		Debug.Log ("TitleScreen: application settings");
		ApplicationManager.GetInstance ().ShowApplicationSettings (() => {
			isDone = true;
		});
		// Callback steps are awaited by polling their flag once per frame.
		while (!isDone) {
			yield return 0;
		}

		if (PLNetworkManager.Instance.hasUIID) {
			Debug.Log ("TitleScreen: login user");
			yield return StartCoroutine (ProfileManager.GetInstance ().LoginUser (() => {}, false));
		} else {
			Debug.Log ("TitleScreen: create user");
			yield return StartCoroutine (ProfileManager.GetInstance ().CreateUser (() => {}));
		}

		// Preferences load only when flagged, and the flag is cleared only on success, so a
		// failure leaves it set for the next start while startup still continues.
		if (PlayerPrefs.GetInt ("NeedsToLoadPreferences") == 1) {
			Debug.Log ("TitleScreen: load preferences");
			isDone = false;
			PreferencesManager.GetInstance ().LoadPreferences (() => {
				PlayerPrefs.SetInt ("NeedsToLoadPreferences", 0);
				isDone = true;
			}, () => {
				isDone = true;
			});
			while (!isDone) {
				yield return 0;
			}
		}

		Debug.Log ("TitleScreen: master data");
		isDone = false;
		MasterDataManager.GetInstance ().StartUpdateMasterDataRequest (() => {
			isDone = true;
		});
		while (!isDone) {
			yield return 0;
		}

		Debug.Log ("TitleScreen: assets");
		isDone = false;
		AssetManager.GetInstance ().StartUpdateAssetsRequest (null, () => {
			isDone = true;
		});
		while (!isDone) {
			yield return 0;
		}
		yield return StartCoroutine (AssetManager.GetInstance ().UnpackResources ());

		Debug.Log ("TitleScreen: lua");
		PLLuaManager.GetInstance ();

		PlayerPrefs.SetString ("LastLoginDate", DateTime.Today.ToString ());
		// チュートリアル後のロビーで残りのアセットを展開する
		PlayerPrefs.SetInt ("UnpackResources", AppInfo.tutorialProgress == (int)AppInfo.TutorialProgress.ENTER_LABYRINTH ? 1 : 0);
		PlayerPrefs.Save ();

		// A pending resume takes priority over the tutorial labyrinth.
		if (PlayerPrefs.GetInt ("LoadOnStart") == 1) {
			Debug.Log ("TitleScreen: resume labyrinth");
			Application.LoadLevel ("InGameLabyrinth");
		} else if (AppInfo.tutorialProgress == (int)AppInfo.TutorialProgress.ENTER_LABYRINTH) {
			Debug.Log ("TitleScreen: tutorial labyrinth");
			EnterTutorialLabyrinth ();
		} else {
			Debug.Log ("TitleScreen: lobby");
			Application.LoadLevel ("Lobby");
		}
	}

	void EnterTutorialLabyrinth ()
	{
		RegionManager.GetInstance ().ShowRegionRequest (AppInfo.tutorialRegionID, region => {
			int teamNumber = ProfileManager.GetInstance ().currentProfile.monsterDeck.number;
			NetworkRequest request = PLNetworkManager.Instance.EnterLabyrinth (region.labyrinths [0].id, null, null, teamNumber);
			request.Send (response => {
				// The entered labyrinth's JSON is stored in ProfileManager and the
				// LoadLevelFromJSON flag is saved before the scene loads.
				ProfileManager.GetInstance ().mJSONToLoad = JsonMapper.ToObject (response.result) ["labyrinth"].ToJson ();
				PlayerPrefs.SetInt ("LoadLevelFromJSON", 1);
				PlayerPrefs.Save ();
				Application.LoadLevel ("InGameLabyrinth");
			}, response => {
				// Any failure starts the region request and the entry over again.
				EnterTutorialLabyrinth ();
			});
		});
	}
}
