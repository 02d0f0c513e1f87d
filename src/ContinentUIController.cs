/*
 * Builds the spot buttons of one continent screen from continent data fetched through
 * ContinentManager and shows or hides the screen with a short delay. Each spot pivot listed in
 * spotList gets one button: an existing one already placed under the pivot, or a new one from the
 * prefab. InitializeSpotButtons then chooses each button's locked, unlocked or cleared state and
 * star count from the spot data and the profile's last cleared region. It also links each button
 * by a line to the button whose to_spot_id points at it. createdSpotButtons persists across
 * setups, so later calls only add buttons for spots not yet created.
 */
using UnityEngine;
using System;
using System.Collections.Generic; // Dictionaryを使うのに必要

public class ContinentUIController : GameUIController {

	[SerializeField]
	protected string continentID;
	[SerializeField]
	private string debugRegionName = null;
	[SerializeField]
	protected SpotObject[] spotList;

	[SerializeField]
	protected GameObject spotButtonPrefab;
	/// <summary>
	/// Spot ID to the button created for it; a spot ID gets a button at most once.
	/// </summary>
	protected Dictionary<string, SpotButtonController> createdSpotButtons = new Dictionary<string, SpotButtonController>();
	/// <summary>
	/// Spot ID to the pivot object from spotList, filled in Awake.
	/// </summary>
	protected Dictionary<string, GameObject> spotDictionary = new Dictionary<string, GameObject>();
	private ContinentJSON targetContinent = new ContinentJSON();

	private QUABERENAction showingAnimation = null;

	private void Awake() {
		foreach(var obj in spotList) {
			// Dictionary.Add throws if spotList holds the same spotID twice.
			spotDictionary.Add(obj.spotID, obj.spotPivot);
		}
	}

	public override void Show(bool animated, Action didFinishDelegate = null) {
		base.Show(animated);

		// Stops any pending Show or Hide sequence so a late callback cannot toggle activation
		// afterwards.
		if(showingAnimation != null) {
			showingAnimation.Stop();
			showingAnimation = null;
		}

		if (animated) {
			var animatedDelay = 0.3f;
			// Activates the object on the next action step and reports completion 0.3 s later.
			showingAnimation = QUABERENActionSequential.Action(new QUABERENAction[] {
				QUABERENActionDelay.Action(0),
				QUABERENActionActivate.Action(gameObject, true),
				QUABERENActionDelay.Action(animatedDelay)
			}).Play(() => {
				showingAnimation = null;
				if (didFinishDelegate != null) {
					didFinishDelegate();
				}
			});
		} else {
			gameObject.SetActive(true);
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		}
	}

	public override void Hide(bool animated, Action didFinishDelegate = null) {
		base.Hide(animated);

		if(showingAnimation != null) {
			showingAnimation.Stop();
			showingAnimation = null;
		}

		if (animated) {
			var animatedDelay = 0.3f;
			// Waits 0.3 s, then deactivates the object and calls back.
			showingAnimation = QUABERENActionSet.Action(new QUABERENAction[] {
				QUABERENActionDelay.Action(animatedDelay)
			}).Play(() => {
				showingAnimation = null;
				gameObject.SetActive(false);
				if (didFinishDelegate != null) {
					didFinishDelegate();
				}
			});
		} else {
			gameObject.SetActive(false);
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		}
	}

	public void SetupSpotUI(GameObject target, System.Action callback) {
		// The request is asynchronous; everything below runs when the continent data arrives.
		ContinentManager.GetInstance().GetContinentRequest(continentID, (continent) => {
			targetContinent = continent;
			// With no spots the screen cannot be built: an alert sends the player back to the
			// title scene, and callback is never called.
			if(targetContinent.spots == null || targetContinent.spots.Length == 0) {
				if(targetContinent.spots == null) {
					Debug.LogError("SetupSpotUI Fatal error targetContinent.spots == null");
				} else if(targetContinent.spots.Length == 0) {
					Debug.LogError("SetupSpotUI Fatal error targetContinent.spots.Length == 0");
				}
				LoadingIndicator.GetInstance().SetBehaviorForTitleToLobby();

				// Alertの表示
				QUABERENAlertView.Show(
					"Fatal error", 
					"Back to title", "ok",
					() => {
						Application.LoadLevel("TitleScreen");
					}
				);
				return;
			}

			CreateSpotButtons(targetContinent.spots, target);

			if (callback != null)
				callback();
		});
	}

	private void CreateSpotButtons(SpotJSON[] spots, GameObject target) {
		foreach(var spot in spots) {
			// Skips spots that have no pivot in this scene, that already have a button, or whose
			// pivot is null.
			if(!spotDictionary.ContainsKey(spot.id)) continue;
			if(createdSpotButtons.ContainsKey(spot.id)) continue;

			var targetSpot = spotDictionary[spot.id];
			if(targetSpot == null) continue;

			createdSpotButtons.Add(spot.id, CreateSpotButton(spot, target, targetSpot));
		}

		// Re-evaluates every created button, not just the new ones.
		InitializeSpotButtons();
	}

	private SpotButtonController CreateSpotButton(SpotJSON spot, GameObject target, GameObject pivot) {
		GameObject spotButtonObj = null;
		SpotButtonController spotButtonController = null;

		// 設置されてる既存のSpotButtonを探す
		foreach(var comp in pivot.GetComponentsInChildren<SpotButtonController>(true)) {
			if(comp != null) {
				spotButtonObj = comp.gameObject;
				spotButtonController = comp;
				break;
			}
		}

		// 見つからなかったらPrefabから生成する
		if(spotButtonController == null) {
			spotButtonObj = GameObject.Instantiate(spotButtonPrefab) as GameObject;
			spotButtonController = spotButtonObj.GetComponent<SpotButtonController>();
		}

		spotButtonObj.name = string.Format("SpotButton_{0}", spot.id);
		// Reparents under the pivot and resets local scale and position so the button sits exactly
		// on the spot.
		spotButtonObj.transform.parent = pivot.transform;
		spotButtonObj.transform.localScale = Vector3.one;
		spotButtonObj.transform.localPosition = Vector3.zero;

		// 謎のUIPanelが付いてるので削除しておく
		GameObject.Destroy(spotButtonObj.GetComponent<UIPanel>());

		// Presses are sent to target as the "DidPressSpotButton" message.
		spotButtonController.SetCallback(target, "DidPressSpotButton", null);
		spotButtonController.spotData = spot;
		spotButtonController.subContinentID = spot.to_continent_id;
		if(! System.String.IsNullOrEmpty(spot.icon)){
			spotButtonController.SetIcon(spot.icon);
		}else{
			// デフォルトは森
			spotButtonController.SetIcon("LocationIcon_Forest");
		}
            
		return spotButtonController;
	}


	// 全ボタン初期化処理
	protected virtual void InitializeSpotButtons() {
		foreach (var key in createdSpotButtons.Keys) {
			var button = createdSpotButtons[key];
			// The previous button is the one whose to_spot_id names this spot.
			var previousButton = GetPreviousSpotButton(button.spotData.id);
			SpotJSON spotData = button.spotData;
			string lastClearedRegionID = ProfileManager.GetInstance().currentProfile.lastClearedRegionID;
			SpotJSON lastClearedSpot = ContinentManager.GetInstance().FindSpotIncludesRegion(lastClearedRegionID);

			// The spot holding the last cleared region is shown with one star less than its count.
			// A first clear (count 1) shows it unlocked with 0 stars; a count of 3 shows it
			// cleared with 2.
			if(lastClearedSpot != null && spotData.id == lastClearedSpot.id) {
				if(spotData.region_cleared_count == 1) {
					button.SetIsUnlocked ();
					button.SetStars (spotData.region_cleared_count - 1);
				} else {
					button.SetIsCleared ();
					button.SetStars (spotData.region_cleared_count - 1);
				}
			} else if(lastClearedSpot != null && lastClearedSpot.region_cleared_count == 1 && spotData.id == lastClearedSpot.to_spot_id && previousButton != null) {
				button.SetIsLocked ();
				button.SetStars (0);
			} else if(spotData.attendable || ProfileManager.GetInstance().currentProfile.ignoresAttendability) {
				if(spotData.region_cleared_count >= 1) {
					button.SetIsCleared();
				} else {
					button.SetIsUnlocked();
				}
				button.SetStars(spotData.region_cleared_count);
            } else {
				button.SetIsLocked();
				button.SetStars(0);
            }

			// 前のボタンとライン接続する
			if(previousButton != null) {
				// The line is drawn toward the previous spot's pivot; a null pivot hides the line.
				button.ConnectLineTo(GetSpotPivot(previousButton.spotData.id));
			} else {
				button.ConnectLineTo(null);
			}
		}
	}

	protected void ShowFogOnSpotButtons(bool animated) {
		// Includes inactive buttons, and skips cleared ones so they stay without fog.
		foreach(var button in GetComponentsInChildren<SpotButtonController>(true)) {
			if(!button.IsCleared()) {
				button.ShowFog(animated);
			}
		}
	}

	protected void HideFogOnSpotButtons(bool animated) {
		// Without the true argument, inactive buttons are not found and keep their fog state.
		foreach(var button in GetComponentsInChildren<SpotButtonController>()) {
			button.HideFog(animated);
		}
	}

	public string GetContinentID() {
		return continentID;
	}

	public GameObject GetSpotPivot(string spotID) {
		if(spotDictionary.ContainsKey(spotID)) {
			return spotDictionary[spotID];
		} else {
			return null;
		}
	}

	public SpotButtonController GetSpotButton(string spotID) {
		if(createdSpotButtons.ContainsKey(spotID)) {
			return createdSpotButtons[spotID];
		}
		return null;
	}


	public SpotButtonController GetPreviousSpotButton(string spotID) {
		// Null or empty IDs have no previous spot.
		if(string.IsNullOrEmpty(spotID)) return null;

		// Linear search; if several buttons point at the same spot, the first one in dictionary
		// order wins.
		foreach(var key in createdSpotButtons.Keys) {
			var button = createdSpotButtons[key];
			if(button.spotData.to_spot_id == spotID) {
				return button;
			}
		}
		return null;
	}
}
