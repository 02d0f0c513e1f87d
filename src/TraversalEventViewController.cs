/*
 * Runs the map page of a looping, spot-by-spot event for one continent. SetUp places one pivot
 * object per spot, using positions and scales read from a Lua table. Show fetches the event status
 * and loads the map image, then builds the spot buttons, the related-content buttons and the title
 * before animating the layout in. DidShow then plays the clear, reward and unlock-next chain if
 * the profile records a newly cleared region; otherwise it raises an OnEnter Lua event. Afterwards
 * it raises one OnRelatedRegionAvailable event per related region. Steps are chained through
 * completion delegates, and Lua dialogs resume a chain through SetDidFinishDialogDelegate, which
 * is set just before the matching RaiseEvent.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using LuaInterface;

/// <summary>
/// continentID, spotDictionary, createdSpotButtons, spotButtonPrefab and the spot-button lookups
/// used below come from the ContinentUIController base class.
/// </summary>
public class TraversalEventViewController : ContinentUIController {
	/// <summary>
	/// Static, so it is shared by every instance; it is read only while
	/// traversalEventCountDebugFlag is true.
	/// </summary>
	public static int debugRoundCount = 0;

	[SerializeField]
	private GameUINavigationController navigationUI;			// 遷移コントローラへの参照

	[SerializeField]
	private UITextureWithURL mapTexture;					// マップのテクスチャへの参照

	[SerializeField]
	private GameObject spotButtonPivot;						// スポットボタンの親オブジェクト

	[SerializeField]
	private float spotButtonIntervalZ = 0.1f;				// スポットボタン同士のZ座標の間隔

	[SerializeField]
	private GameObject relatedRegionButtonPivot;			// 関連コンテンツボタンの親オブジェクト

	[SerializeField]
	private PlayerMarker playerMarker;						// プレイヤーを表すマーカー（ミカ）

	[SerializeField]
	private float playerMarkerScale = 0.5f;					// プレイヤーを表すマーカー（ミカ）のスケール

	[SerializeField]
	private float playerMarkerAnimationDuration = 0.5f;		// プレイヤーを表すマーカー（ミカ）のアニメーションの時間

	[SerializeField]
	private iTween.EaseType playerMarkerAnimationEaseType;	// プレイヤーを表すマーカー（ミカ）のアニメーションのイージングの種類

	/// <summary>
	/// The running move-and-scale animation of the marker, kept so that a new
	/// MovePlayerMarkerToSpot can stop it before starting another.
	/// </summary>
	private QUABERENAction playerMarkerAnimation;

	/// <summary>
	/// steps lists the event's stages, and step is a 1-based index into it; InitializeSpotButtons
	/// ignores values outside 1..steps.Length.
	/// </summary>
	private TraversalEventStatusJSON traversalEventStatus;			// 周遊イベントの状態
	/// <summary>
	/// Copied from the profile in PlayClearSpotEffectIfNecessary before the profile field is
	/// cleared, so ShowRewardForSpot can still read it later in the chain.
	/// </summary>
	private TraversalEventRewardJSON[] traversalEventRewards;		// クリア報酬

	[SerializeField]
	private GameObject unlockEffectPrefab;

	/// <summary>
	/// Created lazily by BeginUnlockEffect and destroyed by EndUnlockEffect.
	/// </summary>
	private UnlockEffectController unlockEffect;

	/// <summary>
	/// Filled in the order CreateRelatedRegionButton runs, and this order sets the order of the
	/// OnRelatedRegionAvailable events.
	/// </summary>
	private List<RegionJSON> relatedRegions = new List<RegionJSON>();

	/// <summary>
	/// Set in Show from the level of the last entry in steps, unless the debug flag is on.
	/// </summary>
	private int roundCount;

	/// <summary>
	/// Static switch that makes the round count read and write debugRoundCount instead of
	/// roundCount.
	/// </summary>
	public static bool traversalEventCountDebugFlag = false;

	//-------------------------------------------------------------------------
	void Start(){
	}

	void Update(){

	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// 初期化処理
	/// </summary>
	public void Init() {
		InitializeLayout();
	}

	/// <summary>
	/// セットアップを行います
	/// </summary>
	/// <param name="continentID">大陸ID</param>
	public void SetUp(string continentID) {
		// One try covers the whole loop, so an exception logs a warning and leaves the spots after
		// the failing one without pivots.
		try {
			this.continentID = continentID;

			ContinentJSON continent = ContinentManager.GetInstance().GetContinent(continentID);

			// Cleared first so that calling SetUp again does not fail on duplicate keys in Add.
			spotDictionary.Clear();

			for(int i = 0; i < continent.spots.Length; i++) {
				SpotJSON spot = continent.spots[i];

				// May be null if the Lua lookup fails; in that case the scale and position helpers
				// fall back to 1 and zero.
				ListDictionary spotInfo = GetSpotInfoFromLuaScript(spot.id);

				// A plain pivot object marks the spot's map position; the player marker and the
				// connecting lines are placed relative to these pivots through spotDictionary.
				GameObject spotButtonPivot = new GameObject();
				spotButtonPivot.transform.parent = this.spotButtonPivot.transform;
				spotButtonPivot.transform.localScale = GetScaleFromSpotInfo(spotInfo) * Vector3.one;
				spotButtonPivot.transform.localPosition = GetPositionFromSpotInfo(spotInfo) + new Vector3(0.0f, 0.0f, spotButtonIntervalZ * i);

				spotDictionary.Add(spot.id, spotButtonPivot);
			}
		}
		catch(Exception e) {
			Debug.LogWarning(e.Message);
		}
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// 周遊イベントのページを表示します
	/// </summary>
	/// <param name="animated">アニメーションするかどうか</param>
	/// <param name="didFinishDelegate">表示が完了した時に呼ばれるデリゲート</param>
	public override void Show(bool animated, Action didFinishDelegate = null) {
		// The overlay stays up until the map image has loaded, or until the status request fails.
		LoadingIndicator.Show(LoadingIndicatorType.Overlay, "ロード中...", true);
		ContinentManager.GetInstance().GetTraversalEventStatus(
			this.continentID,
			delegate(TraversalEventStatusJSON traversalEventStatus) {
				this.traversalEventStatus = traversalEventStatus;

				// With the debug flag off, the round count comes from the level of the last entry
				// in steps.
				if( this.traversalEventStatus != null){
					if(traversalEventCountDebugFlag == false){
						TraversalEventStepJSON nowStep = this.traversalEventStatus.steps[this.traversalEventStatus.steps.Length - 1];
						this.roundCount = nowStep.level;
					}else{
						this.roundCount = debugRoundCount;
					}
				}

				// Activated before the image load so that activeInHierarchy below is true, unless
				// a parent object is inactive.
				gameObject.SetActive(true);

				// Runs once the image is ready: it hides the loader, builds the spot UI, then the
				// related-content buttons, then the title, and finally animates the layout in.
				Action didFinishLoadingImage = delegate() {
					LoadingIndicator.Hide(true);
					SetupSpotUI(gameObject, delegate() {
						SetUpRelatedRegionButtons(delegate() {
							ContinentJSON continent = ContinentManager.GetInstance().GetContinent(this.continentID);
							if(continent != null) {
								// Lua-style "\n" sequences in the name become spaces for the
								// one-line title; an empty name falls back to the continent id.
								navigationUI.SetTitle(!string.IsNullOrEmpty(continent.name) ? continent.name.Replace("\\n", " ") : continent.id);
							}
							else {
								navigationUI.SetTitle(string.Empty);
							}
							navigationUI.ShowTitle(animated);

							if(animated) {
								// Buttons are blocked only during an animated show, but they are
								// unblocked in the completion either way.
								GameUIButton.BlockAllButtons();
							}
							GameUILayout layout = GetComponent<GameUILayout>();
							layout.Show(animated, delegate() {
								GameUIButton.UnblockAllButtons();
								if(didFinishDelegate != null) {
									didFinishDelegate();
								}
							});
						});
					});
				};

				// マップの画像を読み込みます
				if(gameObject.activeInHierarchy) {
					mapTexture.beginLoadingOnAwake = false;
					mapTexture.BeginLoadingImage(GetMapTextureURLFromLuaScript(), didFinishLoadingImage);
				}
				else {
					mapTexture.beginLoadingOnAwake = true;
					mapTexture.imageURL = GetMapTextureURLFromLuaScript();
					mapTexture.didFinishLoadingImageDelegate = didFinishLoadingImage;
				}
			},
			delegate() {
				// On a failed status request, the loader is hidden and the caller is told the show
				// is finished, even though the page was never activated.
				LoadingIndicator.Hide(true);

				if(didFinishDelegate != null) {
					didFinishDelegate();
				}
			});
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// 周遊イベントのページが表示された時の処理を行います
	/// </summary>
	/// <param name="playsClearSpotEffectIfNecessary">クリアしたスポットがある場合、クリアエフェクトを再生するかどうか</param>
	/// <param name="didFinishDelegate">終了時に呼ばれるデリゲート</param>
	public void DidShow(bool playsClearSpotEffectIfNecessary, Action didFinishDelegate = null) {
		// Raised on every call, before the choice between the clear-effect path and the plain
		// path.
		PLLuaManager.GetInstance().RaiseEvent("OnEnterTraversalEventView");

		if(playsClearSpotEffectIfNecessary) {
			// The related-content events always come last, after either the clear effect or the
			// OnEnter dialog.
			Action didShowDelegate = delegate() {
				ThrowRelatedRegionAvailableEvents(didFinishDelegate);
			};

			// When no clear effect plays, the OnEnter dialog is shown instead, and its finish
			// continues the chain.
			if(!PlayClearSpotEffectIfNecessary(didShowDelegate)) {
				ContinentJSON continent = ContinentManager.GetInstance().GetContinent(continentID);
				string continentName = continent != null ? continent.name : string.Empty;
				PLLuaManager.GetInstance().SetDidFinishDialogDelegate(delegate() {
					didShowDelegate();
				});
				PLLuaManager.GetInstance().RaiseEvent("OnEnter", continentID, QUABERENLuaManager.CSharpToLuaStringConverter(continentName));
			}
		}
		else {
			// Without effects, no OnEnter or related-content events are raised.
			if(didFinishDelegate != null) {
				didFinishDelegate();
			}
		}
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// 周遊イベントのページを非表示にします
	/// </summary>
	/// <param name="animated">アニメーションするかどうか</param>
	/// <param name="didFinishDelegate">表示が非表示になった時に呼ばれるデリゲート</param>
	public override void Hide(bool animated, Action didFinishDelegate = null) {
		// Same sequence as Show in reverse: block buttons, animate out, deactivate, unblock, then
		// notify the caller.
		if(animated) {
			GameUIButton.BlockAllButtons();
		}
		GameUILayout layout = GetComponent<GameUILayout>();
		layout.Hide(animated, delegate() {
			gameObject.SetActive(false);
			
			if(animated) {
				GameUIButton.UnblockAllButtons();
			}
			
			if(didFinishDelegate != null) {
				didFinishDelegate();
			}
		});
	}
	
	/// <summary>
	/// 周遊イベントのページを逆側に非表示にします
	/// </summary>
	/// <param name="animated">アニメーションするかどうか</param>
	/// <param name="didFinishDelegate">表示が非表示になった時に呼ばれるデリゲート</param>
	public override void HideToOppositeSide(bool animated, Action didFinishDelegate = null) {
		if(animated) {
			GameUIButton.BlockAllButtons();
		}
		GameUILayout layout = GetComponent<GameUILayout>();
		// Flipped for this hide only. Hide fixes its target when called, so the offset is flipped
		// back at once and a stopped hide cannot leave it flipped.
		layout.hideOffset = -layout.hideOffset;
		layout.Hide(animated, delegate() {
			gameObject.SetActive(false);
			
			if(animated) {
				GameUIButton.UnblockAllButtons();
			}
			
			if(didFinishDelegate != null) {
				didFinishDelegate();
			}
		});
		layout.hideOffset = -layout.hideOffset;
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// スポットボタンを初期化します
	/// </summary>
	protected override void InitializeSpotButtons() {
		// Without a loaded status there is nothing to map the buttons onto, so the buttons keep
		// their current state.
		if(traversalEventStatus == null) {
			return;
		}
		if(traversalEventStatus.step <= 0 || traversalEventStatus.step > traversalEventStatus.steps.Length) {
			return;
		}
		// A just-cleared spot is drawn as it was before the clear, so PlayClearSpotEffect can
		// animate the change.
		string lastClearedRegionID = ProfileManager.GetInstance().currentProfile.lastClearedRegionID;
		SpotJSON lastClearedSpot = ContinentManager.GetInstance().FindSpotIncludesRegion(lastClearedRegionID);
		TraversalEventStepJSON step = traversalEventStatus.steps[traversalEventStatus.step - 1];
		string stepSpotID = step.spot_id;
		TraversalEventStepJSON firstStep = traversalEventStatus.steps[0];
		string currentSpotID = firstStep.spot_id;
		bool findStep = false;
		// Walks the spot chain by to_spot_id, starting at the first step's spot. It stops on an
		// empty id, on a spot with no created button, or when a spot links to itself.
		while(!string.IsNullOrEmpty(currentSpotID) && createdSpotButtons.ContainsKey(currentSpotID)) {
			SpotButtonController spotButton = createdSpotButtons[currentSpotID];
			SpotButtonController previousSpotButton = GetPreviousSpotButton(spotButton.spotData.id);
			SpotJSON spot = spotButton.spotData;

			// FindLast picks the latest step entry that names this spot, so a spot repeated in
			// steps shows the reward of its last occurrence.
			TraversalEventStepJSON spotStep = Array.FindLast(traversalEventStatus.steps, delegate(TraversalEventStepJSON item) { return item.spot_id == spot.id; });

			// Includes inactive children, because a previous pass may have hidden the container.
			RewardContainer rewardContainer = Array.Find(spotButton.GetComponentsInChildren<RewardContainer>(true), delegate(RewardContainer item) { return (item != null); });
			if(rewardContainer != null) {
				if(spotStep.reward != null) {
					// Scale and alpha are reset because an earlier effect may have left the
					// container shrunk or faded.
					rewardContainer.gameObject.SetActive(true);
					rewardContainer.transform.localScale = Vector3.one;
					GameUIUtility.SetAlphaRecursively(rewardContainer.gameObject, 1.0f);
					rewardContainer.SetUp(spotStep.reward);
				}
				else {
					rewardContainer.gameObject.SetActive(false);
				}
			}
			
			// Cases are tried in order. For a chain A→B→C→D with the current step on C and no
			// recent clear, A and B hit the fourth case (one star, disabled), C gets the marker,
			// and D is locked.
			if(lastClearedSpot != null && spot.id == lastClearedSpot.id) {
				spotButton.SetIsUnlocked(false);
				spotButton.SetStars(0, false, 0.0f, null);
				if(rewardContainer != null) {
					rewardContainer.gameObject.SetActive(false);
				}
				ShowPlayerMarkerAtSpot(spot.id);
				findStep = true;
			}
			else if(lastClearedSpot != null && spot.id == lastClearedSpot.to_spot_id && previousSpotButton != null) {
				spotButton.SetIsLocked();
				spotButton.SetStars(0, false, 0.0f, null);
			}
			else if(spot.id == stepSpotID) {
				spotButton.SetIsUnlocked(false);
				spotButton.SetStars(0, false, 0.0f, null);
				ShowPlayerMarkerAtSpot(spot.id);
				findStep = true;
			}
			else if(!findStep) {
				spotButton.SetIsUnlocked(false);
				spotButton.SetStars(1, false, 0.0f, null);
				spotButton.Enable(false, false);
				if(rewardContainer != null) {
					rewardContainer.gameObject.SetActive(false);
				}
			}
			else {
				spotButton.SetIsLocked();
				spotButton.SetStars(0, false, 0.0f, null);
			}
			// Each button draws its line back to the previous spot's pivot; the first spot gets no
			// line.
			if(previousSpotButton != null) {
				spotButton.ConnectLineTo(GetSpotPivot(previousSpotButton.spotData.id));
			}
			else {
				spotButton.ConnectLineTo(null);
			}
			
			if(currentSpotID == spot.to_spot_id) {
				break;
			}
			
			currentSpotID = spot.to_spot_id;
		}

	}

	/// <summary>
	/// 関連コンテンツボタンをセットアップします
	/// </summary>
	/// <param name="didFinishDelegate">終了時に呼ばれるデリゲート</param>
	public void SetUpRelatedRegionButtons(Action didFinishDelegate = null) {
		Action iteration = null;

		relatedRegions.Clear();

		// 既存のボタンを削除します
		foreach(Transform child in relatedRegionButtonPivot.transform.GetComponentsInChildren<Transform>(true)) {
			if(child.gameObject != relatedRegionButtonPivot) {
				Destroy(child.gameObject);
			}
		}

		// The enumerator yields one asynchronous step at a time. iteration runs the current step
		// and passes itself as that step's completion, so each MoveNext happens only after the
		// previous request has answered.
		IEnumerator enumerator = _SetUpRelatedRegionButtons(didFinishDelegate).GetEnumerator();
		iteration = delegate() {
			// The final MoveNext runs the code after the loop in _SetUpRelatedRegionButtons,
			// including didFinishDelegate, then returns false here.
			if(!enumerator.MoveNext()) {
				return;
			}
			
			(enumerator.Current as Action<Action>)(iteration);
		};
		iteration();
	}

	/// <summary>
	/// 関連コンテンツボタンのセットアップ処理を順に返します
	/// </summary>
	/// <param name="didFinishDelegate">終了時に呼ばれるデリゲート</param>
	/// <returns>各処理</returns>
	private IEnumerable<Action<Action>> _SetUpRelatedRegionButtons(Action didFinishDelegate = null) {
		LuaTable relatedRegionTable = GetRelatedRegionsFromLuaScript();
		if(relatedRegionTable != null) {
			// Each key is a region id, and each value is the Lua table with that button's
			// position, scale, icon and urlScheme.
			ListDictionary relatedRegionTableDict = PLLuaManager.GetInstance().luaContext.GetTableDict(relatedRegionTable);
			foreach(DictionaryEntry pair in relatedRegionTableDict) {
				// Declared inside the loop, so each request's callback fills its own variable; the
				// code after yield reads it once the enumerator resumes.
				RegionJSON region = null;
				yield return delegate(Action callback) {
					RegionManager.GetInstance().ShowRegionRequest(pair.Key.ToString(), delegate(RegionJSON result) {
						region = result;
						callback();
					});
				};
				// A region the request could not return gets no button and is not added to
				// relatedRegions.
				if(region != null) {
					CreateRelatedRegionButton(region, (ListDictionary)pair.Value);
				}
			}
		}
		// Runs even when the Lua table is missing, so the Show chain still finishes with no
		// related buttons.
		if(didFinishDelegate != null) {
			didFinishDelegate();
		}
	}
	
	/// <summary>
	/// 関連コンテンツボタンを生成します
	/// </summary>
	/// <param name="region">リージョン情報</param>
	/// <param name="relatedRegionInfo">関連コンテンツ情報</param>
	private void CreateRelatedRegionButton(RegionJSON region, ListDictionary relatedRegionInfo) {
		// Reuses the spot button prefab; stars and lines are turned off below, so it works as a
		// plain link button.
		GameObject obj = Instantiate(spotButtonPrefab) as GameObject;
		obj.transform.parent = relatedRegionButtonPivot.transform;
		obj.transform.localScale = GetScaleFromSpotInfo(relatedRegionInfo) * Vector3.one;
		obj.transform.localPosition = GetPositionFromSpotInfo(relatedRegionInfo);
		SpotButtonController spotButton = obj.GetComponent<SpotButtonController>();
		spotButton.title = region.name;
		spotButton.SetIcon(GetIconFromSpotInfo(relatedRegionInfo));
		// A press calls DidPressRelatedRegionButton on this object, with the urlScheme from Lua as
		// its argument.
		spotButton.SetCallback(gameObject, "DidPressRelatedRegionButton", GetURLSchemeFromSpotInfo(relatedRegionInfo));
		spotButton.SetStarsEnabled(false);
		spotButton.ConnectLineTo(null);
		relatedRegions.Add(region);
	}

	/// <summary>
	/// 関連コンテンツの利用可能なイベントの発火を発生させます
	/// </summary>
	/// <param name="didFinishDelegate">終了時に呼ばれるデリゲート</param>
	private void ThrowRelatedRegionAvailableEvents(Action didFinishDelegate = null) {
		Action iteration = null;

		// Same step-by-step pattern as SetUpRelatedRegionButtons: each region's event must finish
		// its dialog before the next one is raised.
		IEnumerator enumerator = _ThrowRelatedRegionAvailableEvents(didFinishDelegate).GetEnumerator();

		iteration = delegate() {
			if(!enumerator.MoveNext()) {
				return;
			}
			
			(enumerator.Current as Action<Action>)(iteration);
		};
		
		iteration();
	}

	/// <summary>
	/// 関連コンテンツの利用可能なイベントの発火処理を順に返します
	/// </summary>
	/// <param name="didFinishDelegate">終了時に呼ばれるデリゲート</param>
	/// <returns>各処理</returns>
	private IEnumerable<Action<Action>> _ThrowRelatedRegionAvailableEvents(Action didFinishDelegate = null) {
		foreach(RegionJSON region in relatedRegions) {
			yield return delegate(Action callback) {
				// The dialog's finish calls callback, which is the iteration delegate, and this
				// advances to the next region.
				PLLuaManager.GetInstance().SetDidFinishDialogDelegate(delegate() {
					callback();
				});
				PLLuaManager.GetInstance().RaiseEvent("OnRelatedRegionAvailable", continentID, region.id, QUABERENLuaManager.CSharpToLuaStringConverter(region.name));
			};
		}
		// Reached on the last MoveNext, after all the dialogs; with no related regions it runs at
		// once.
		if(didFinishDelegate != null) {
			didFinishDelegate();
		}
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// 表示時にクリアしたスポットに対するクリアエフェクトを再生します
	/// </summary>
	/// <param name="didFinishDelegate">終了時に呼ばれるデリゲート</param>
	/// <returns>クリアエフェクトを再生したかどうか</returns>
	public bool PlayClearSpotEffectIfNecessary(Action didFinishDelegate = null) {
		// Any of the three checks failing returns false, and DidShow then falls back to the
		// OnEnter event.
		string lastClearedRegionID = ProfileManager.GetInstance().currentProfile.lastClearedRegionID;
		if(string.IsNullOrEmpty(lastClearedRegionID)) {
			return false;
		}

		SpotJSON lastClearedSpot = ContinentManager.GetInstance().FindSpotIncludesRegion(lastClearedRegionID);
		if(lastClearedSpot == null) {
			return false;
		}

		SpotButtonController spotButton = GetSpotButton(lastClearedSpot.id);
		if(spotButton == null) {
			return false;
		}

		float delay = 0.5f;

		// Captured before the profile field is cleared below, because ShowRewardForSpot reads it
		// later, after the reward dialog step.
		traversalEventRewards = ProfileManager.GetInstance().currentProfile.lastTraversalEventRewards;

		PlayClearSpotEffect(lastClearedSpot, delay, didFinishDelegate);

		// The effect has only started here. Clearing and saving now means it plays once per clear,
		// even if the page is shown again before it ends.
		ProfileManager.GetInstance().currentProfile.lastClearedRegionID = null;
		ProfileManager.GetInstance().currentProfile.lastTraversalEventRewards = null;
		ProfileManager.GetInstance().Save();

		return true;
	}

	/// <summary>
	/// スポットに対するクリアエフェクトを再生します
	/// </summary>
	/// <param name="spot">スポット</param>
	/// <param name="delay">再生前の遅延時間</param>
	/// <param name="didFinishDelegate">終了時に呼ばれるデリゲート</param>
	private void PlayClearSpotEffect(SpotJSON spot, float delay, Action didFinishDelegate = null) {
		SpotButtonController spotButton = GetSpotButton(spot.id);
		if(spotButton == null) {
			if(didFinishDelegate != null) {
				didFinishDelegate();
			}
			return;
		}

		// The unlock overlay stays up for the whole chain; both end branches finish through
		// EndUnlockEffect.
		BeginUnlockEffect();

		// Chain: cleared state after the delay, win animation, reward dialog, then the Lua clear
		// dialog.
		spotButton.SetIsCleared(true, delay, delegate() {
			PlayWinAnimation(delegate() {
				ShowRewardForSpot(spot, 0.0f, delegate() {
					// A spot with a successor leads on to unlocking the next spot; the last spot
					// raises OnClearLastSpot with the continent name instead.
					if(!string.IsNullOrEmpty(spot.to_spot_id)) {
						PLLuaManager.GetInstance().SetDidFinishDialogDelegate(delegate() {
							// The cleared button is re-enabled only after the OnClearSpot dialog
							// finishes.
							spotButton.Enable(false, true);
							PlayUnlockNextSpotEffect(spot, 0.0f, didFinishDelegate);
						});
						PLLuaManager.GetInstance().RaiseEvent("OnClearSpot", continentID, spot.id, QUABERENLuaManager.CSharpToLuaStringConverter(spot.name));
					}
					else {
						ContinentJSON continent = ContinentManager.GetInstance().GetContinent(continentID);
						string continentName = continent != null ? continent.name : string.Empty;
						PLLuaManager.GetInstance().SetDidFinishDialogDelegate(delegate() {
							EndUnlockEffect(didFinishDelegate);
						});
						PLLuaManager.GetInstance().RaiseEvent("OnClearLastSpot", continentID, QUABERENLuaManager.CSharpToLuaStringConverter(continentName));
					}
				});
			});
		});
	}

	/// <summary>
	/// クリアしたスポットの次のスポットをアンロックするエフェクトをプレイします
	/// </summary>
	/// <param name="spot">スポット</param>
	/// <param name="delay">再生前の遅延時間</param>
	/// <param name="didFinishDelegate">終了時に呼ばれるデリゲート</param>
	private void PlayUnlockNextSpotEffect(SpotJSON spot, float delay, Action didFinishDelegate = null) {
		// If there is no button for the successor, the overlay is still closed, so the caller's
		// delegate still runs.
		SpotButtonController nextSpotButton = GetSpotButton(spot.to_spot_id);
		if(nextSpotButton == null) {
			EndUnlockEffect(didFinishDelegate);
			return;
		}

		// Unlock animation, then the marker walks over, then the OnUnlockSpot dialog, and finally
		// the overlay closes.
		nextSpotButton.SetIsUnlocked(true, delay, delegate() {
			MovePlayerMarkerToSpot(nextSpotButton.spotData.id, delegate() {
				// 次の処理へ
				PLLuaManager.GetInstance().SetDidFinishDialogDelegate(delegate() {
					EndUnlockEffect(didFinishDelegate);
				});
				PLLuaManager.GetInstance().RaiseEvent("OnUnlockSpot", continentID, nextSpotButton.spotData.id, QUABERENLuaManager.CSharpToLuaStringConverter(nextSpotButton.spotData.name));
			});
		});
	}

	/// <summary>
	/// アンロックエフェクトを開始します
	/// </summary>
	private void BeginUnlockEffect() {
		if(unlockEffect == null) {
			GameObject obj = Instantiate(unlockEffectPrefab) as GameObject;
			// Placed under the UIAnchor above the lobby UI, not under this page.
			obj.transform.parent = GameUIUtility.FindComponentInParents<UIAnchor>(LobbyUIController.GetInstance().gameObject).transform;;
			// Assigning a parent keeps the world transform, so the local scale and position are
			// copied from the prefab again afterwards.
			obj.transform.localScale = unlockEffectPrefab.transform.localScale;
			obj.transform.localPosition = unlockEffectPrefab.transform.localPosition;
			unlockEffect = obj.GetComponent<UnlockEffectController>();
		}
		unlockEffect.Show(true);
	}

	/// <summary>
	/// アンロックエフェクトを終了します
	/// </summary>
	/// <param name="didFinishDelegate">終了時に呼ばれるデリゲート</param>
	private void EndUnlockEffect(Action didFinishDelegate = null) {
		if(unlockEffect != null) {
			unlockEffect.Hide(true, delegate() {
				// The field still points at the destroyed object, but Unity's null check treats
				// destroyed objects as null, so the next BeginUnlockEffect creates a new one.
				Destroy(unlockEffect.gameObject);
				if(didFinishDelegate != null) {
					didFinishDelegate();
				}
			});
		}
	}
	
	//-------------------------------------------------------------------------
	/// <summary>
	/// Luaスクリプトのオブジェクトへのパスを取得します
	/// </summary>
	/// <returns>Luaスクリプトのオブジェクトへのパス</returns>
	private string GetLuaObjectPath() {
		// For a continent id "A" the path is "App.TraversalEvents.A"; with no id the root table is
		// used.
		string objectPath = "App.TraversalEvents";
		if(!string.IsNullOrEmpty(continentID)) {
			objectPath += "." + continentID;
		}
		return objectPath;
	}
	
	/// <summary>
	/// Luaテーブルのフィールドから値を取得します
	/// </summary>
	/// <param name="tableDict">Luaテーブルのディクショナリ</param>
	/// <param name="key">キー</param>
	/// <param name="defaultValue">デフォルト値</param>
	/// <returns>取得した値</returns>
	private object GetValueFromLuaTableDict(ListDictionary tableDict, string key, object defaultValue = null) {
		// Callers pass a non-null dictionary; the defaults are strings so that the
		// ToString-and-Parse callers handle them the same way as Lua values.
		if(tableDict.Contains(key)) {
			return tableDict[key];
		}
		return defaultValue;
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// Luaから地図テクスチャのURLを取得します
	/// </summary>
	/// <returns>URL</returns>
	private string GetMapTextureURLFromLuaScript() {
		try {
			// A missing or failing Lua value logs a warning and yields an empty URL.
			return PLLuaManager.GetInstance().luaContext.GetString(GetLuaObjectPath() + ".mapTexture");
		}
		catch(Exception e) {
			Debug.LogWarning(e.Message);
		}

		return string.Empty;
	}

	/// <summary>
	/// Luaから指定したスポットの情報を取得します
	/// </summary>
	/// <param name="spotID">スポットのID</param>
	/// <returns></returns>
	private ListDictionary GetSpotInfoFromLuaScript(string spotID) {
		try {
			// The spot's table sits at "<object path>.spots.<spotID>"; on failure this returns
			// null, which the getters below treat as "use defaults".
			LuaTable spot = PLLuaManager.GetInstance().luaContext.GetTable(GetLuaObjectPath() + ".spots." + spotID);
			return PLLuaManager.GetInstance().luaContext.GetTableDict(spot);
		}
		catch(Exception e) {
			Debug.LogWarning(e.Message);
		}

		return null;
	}

	/// <summary>
	/// Luaから関連コンテンツテーブルを取得します
	/// </summary>
	/// <returns>関連コンテンツテーブル</returns>
	private LuaTable GetRelatedRegionsFromLuaScript() {
		try {
			return PLLuaManager.GetInstance().luaContext.GetTable(GetLuaObjectPath() + ".relatedRegions");
		}
		catch(Exception e) {
			Debug.LogWarning(e.Message);
		}

		return null;
	}

	/// <summary>
	/// スポット情報から座標を取得します
	/// </summary>
	/// <param name="luaTableDict">Luaテーブルのディクショナリ</param>
	/// <returns>座標</returns>
	private Vector3 GetPositionFromSpotInfo(ListDictionary luaTableDict) {
		try {
			if(luaTableDict != null) {
				// Values go through ToString and float.Parse, so numbers and numeric strings from
				// Lua both work; if either axis fails to parse, the whole result is zero.
				float x = float.Parse(GetValueFromLuaTableDict(luaTableDict, "x", "0.0").ToString());
				float y = float.Parse(GetValueFromLuaTableDict(luaTableDict, "y", "0.0").ToString());
				return new Vector3(x, y, 0.0f);;
			}
		}
		catch(Exception e) {
			Debug.LogWarning(e.Message);
		}
		
		return Vector3.zero;
	}

	/// <summary>
	/// スポット情報からスケールを取得します
	/// </summary>
	/// <param name="luaTableDict">Luaテーブルのディクショナリ</param>
	/// <returns>スケール</returns>
	private float GetScaleFromSpotInfo(ListDictionary luaTableDict) {
		try {
			if(luaTableDict != null) {
				// A missing key gives 1.0, which keeps the prefab's size.
				return float.Parse(GetValueFromLuaTableDict(luaTableDict, "scale", "1.0").ToString());
			}
		}
		catch(Exception e) {
			Debug.LogWarning(e.Message);
		}

		return 1.0f;
	}

	/// <summary>
	/// スポット情報からプレイヤーマーカーのオフセットを取得します
	/// </summary>
	/// <param name="luaTableDict">Luaテーブルのディクショナリ</param>
	/// <returns>プレイヤーマーカーのオフセット</returns>
	private Vector3 GetPlayerOffsetFromSpotInfo(ListDictionary luaTableDict) {
		try {
			if(luaTableDict != null) {
				// Added to the spot pivot's position, so the marker can stand beside the spot
				// instead of on it.
				float x = float.Parse(GetValueFromLuaTableDict(luaTableDict, "playerOffsetX", "0.0").ToString());
				float y = float.Parse(GetValueFromLuaTableDict(luaTableDict, "playerOffsetY", "0.0").ToString());
				return new Vector3(x, y, 0.0f);;
			}
		}
		catch(Exception e) {
			Debug.LogWarning(e.Message);
		}
		
		return Vector3.zero;
	}

	/// <summary>
	/// スポット情報からプレイヤーマーカーのスケールを取得します
	/// </summary>
	/// <param name="luaTableDict">Luaテーブルのディクショナリ</param>
	/// <returns>プレイヤーマーカーのスケール</returns>
	private float GetPlayerScaleFromSpotInfo(ListDictionary luaTableDict) {
		try {
			if(luaTableDict != null) {
				// Multiplied by playerMarkerScale: with 0.5 and a playerScale of 2 the marker ends
				// up at scale 1.0.
				return float.Parse(GetValueFromLuaTableDict(luaTableDict, "playerScale", "1.0").ToString());
			}
		}
		catch(Exception e) {
			Debug.LogWarning(e.Message);
		}
		
		return 1.0f;
	}

	/// <summary>
	/// スポット情報からアイコンを取得します
	/// </summary>
	/// <param name="luaTableDict">Luaテーブルディクショナリ</param>
	/// <returns>アイコン</returns>
	private string GetIconFromSpotInfo(ListDictionary luaTableDict) {
		try {
			if(luaTableDict != null) {
				// A non-string value fails the cast, is logged, and gives the empty string.
				return (string)GetValueFromLuaTableDict(luaTableDict, "icon", string.Empty);
			}
		}
		catch(Exception e) {
			Debug.LogWarning(e.Message);
		}
		
		return string.Empty;
	}

	/// <summary>
	/// スポット情報からURLスキームを取得します
	/// </summary>
	/// <param name="luaTableDict">Luaテーブルディクショナリ</param>
	/// <returns>URLスキーム</returns>
	private string GetURLSchemeFromSpotInfo(ListDictionary luaTableDict) {
		try {
			if(luaTableDict != null) {
				return (string)GetValueFromLuaTableDict(luaTableDict, "urlScheme", string.Empty);
			}
		}
		catch(Exception e) {
			Debug.LogWarning(e.Message);
		}
		
		return string.Empty;
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// スポットにプレイヤーマーカーを表示します
	/// </summary>
	/// <param name="spotID">スポットID</param>
	public void ShowPlayerMarkerAtSpot(string spotID) {
		// Needs SetUp to have run for this continent; an unknown spot leaves the marker where it
		// is.
		if(!spotDictionary.ContainsKey(spotID)) {
			return;
		}

		GameObject spot = spotDictionary[spotID];
		ListDictionary spotInfo = GetSpotInfoFromLuaScript(spotID);

		// Only x and y come from the spot; the marker keeps its own z so its depth against the
		// buttons stays the same.
		Vector3 position = new Vector3(spot.transform.localPosition.x, spot.transform.localPosition.y, playerMarker.transform.localPosition.z);
		position += GetPlayerOffsetFromSpotInfo(spotInfo);
		playerMarker.transform.localPosition = position;
		float scale = playerMarkerScale * GetPlayerScaleFromSpotInfo(spotInfo);
		// The z scale is kept, and only x and y change.
		playerMarker.transform.localScale = new Vector3(scale, scale, playerMarker.transform.localScale.z);
		playerMarker.Idle(PlayerMarker.Direction.Front);
	}

	/// <summary>
	/// スポットにプレイヤーを動かします
	/// </summary>
	/// <param name="spotID">スポットID</param>
	/// <param name="didFinishDelegate">終了時に呼ばれるデリゲート</param>
	public void MovePlayerMarkerToSpot(string spotID, Action didFinishDelegate = null) {
		// The completion still runs when the spot is unknown, so the caller's chain continues.
		if(!spotDictionary.ContainsKey(spotID)) {
			if(didFinishDelegate != null) {
				didFinishDelegate();
			}
			return;
		}
		
		GameObject spot = spotDictionary[spotID];
		ListDictionary spotInfo = GetSpotInfoFromLuaScript(spotID);
		
		Vector3 position = new Vector3(spot.transform.localPosition.x, spot.transform.localPosition.y, playerMarker.transform.localPosition.z);
		position += GetPlayerOffsetFromSpotInfo(spotInfo);
		
		Vector3 offset = position - playerMarker.transform.localPosition;
		// No movement is needed, so the completion runs at once without animation or a walking
		// pose.
		if(Mathf.Approximately(offset.magnitude, 0.0f)) {
			if(didFinishDelegate != null) {
				didFinishDelegate();
			}
			return;
		}

		float scale = playerMarkerScale * GetPlayerScaleFromSpotInfo(spotInfo);

		// Stops any move still running so that two tweens do not drive the marker at the same
		// time.
		if(playerMarkerAnimation != null) {
			playerMarkerAnimation.Stop();
		}

		float duration = playerMarkerAnimationDuration;

		playerMarkerAnimation = QUABERENActionSet.Action(
			QUABERENActioniTween.Action(playerMarker.gameObject,
				"MoveTo",
				"time",			duration,
				"position",		position,
				"islocal",		true,
				"easetype",		playerMarkerAnimationEaseType),
			QUABERENActioniTween.Action(playerMarker.gameObject,
				"ScaleTo",
				"time",			duration,
				"x",			scale,
				"y",			scale,
				"islocal",		true,
				"easetype",		playerMarkerAnimationEaseType))
		.Play(delegate() {
			playerMarker.Idle(PlayerMarker.Direction.Front);

			if(didFinishDelegate != null) {
				didFinishDelegate();
			}
		});
		
		// The facing follows the dominant axis of the move, with ties going vertical: (3, -4)
		// faces Front, (-5, 2) faces Left, and (4, 4) faces Back.
		PlayerMarker.Direction direction;
		if(Mathf.Abs(offset.x) <= Mathf.Abs(offset.y)) {
			if(offset.y < 0.0f) {
				direction = PlayerMarker.Direction.Front;
			}
			else {
				direction = PlayerMarker.Direction.Back;
			}
		}
		else if(offset.x < 0.0f) {
			direction = PlayerMarker.Direction.Left;
		}
		else {
			direction = PlayerMarker.Direction.Right;
		}
		// Set after Play starts; the Play completion switches back to idle facing front.
		playerMarker.Walk(direction);
	}

	/// <summary>
	/// プレイヤーマーカーで勝利時のアニメーションを行います
	/// </summary>
	/// <param name="didFinishDelegate">終了時に呼ばれるデリゲート</param>
	public void PlayWinAnimation(Action didFinishDelegate = null) {
		playerMarker.Win(delegate() {
			playerMarker.Idle(PlayerMarker.Direction.Front);
			if(didFinishDelegate != null) {
				didFinishDelegate();
			}
		});
	}

	/// <summary>
	/// スポットに対する報酬を表示します
	/// </summary>
	/// <param name="spot">スポット</param>
	/// <param name="delay">再生前の遅延時間</param>
	/// <param name="didFinishDelegate">終了時に呼ばれるデリゲート</param>
	private void ShowRewardForSpot(SpotJSON spot, float delay = 0.0f, Action didFinishDelegate = null) {
		// Without a status there is no step to pick a reward for, so the chain continues with no
		// dialog.
		if(traversalEventStatus == null) {
			if(didFinishDelegate != null) {
				didFinishDelegate();
			}
			return;
		}
		ContinentJSON continent = ContinentManager.GetInstance().FindContinentIncludesSpot(spot.id);
		TraversalEventRewardJSON reward = null;
		if(traversalEventRewards != null) {
			// Matches the step before the current one, wrapping around: with 5 steps, step 3 gives
			// (3+5-2)%5+1 = 2, and step 1 gives 4%5+1 = 5.
			reward = Array.Find(traversalEventRewards, delegate(TraversalEventRewardJSON item) { return (item.continent_id == continent.id && item.step == ((traversalEventStatus.step + traversalEventStatus.steps.Length) - 1 - 1) % traversalEventStatus.steps.Length + 1); });
		}
		if(reward == null) {
			if(didFinishDelegate != null) {
				didFinishDelegate();
			}
			return;
		}
		
		string spotName = string.Empty;
		// A middle spot is titled with its own name; the final spot uses the continent name.
		if(!string.IsNullOrEmpty(spot.to_spot_id)) {
			spotName = spot.name;
		}
		else {
			spotName = continent.name;
		}
		
		string title = string.Format("{0} クリア！", spotName);
		string message = "報酬を獲得！";
		RewardDialogController.GetInstance().SetType(RewardDialogController.Type.Clear);
		// The first delegate refreshes the social bar labels; the second passes the caller's
		// completion on to the dialog.
		RewardDialogController.ShowWithContent(reward.reward, true, title, message, true, delay, delegate() {
			SocialBarUIController.GetInstance().UpdateLabels();
		}, didFinishDelegate);
	}

	/// <summary>
	/// すべてのスポットをクリアし、真ん中のスポットのみを表示した状態に初期化します
	/// </summary>
	/// <param name="didFinishDelegate">終了時に呼ばれるデリゲート</param>
	private void ClearAllSpots(Action didFinishDelegate = null) {
		DialogController dialogController = DialogController.GetInstance();
		// The current receiver is saved here and put back when the scenario's dialog finishes.
		GameObject gameEventReceiver = dialogController.gameEventReceiver;

		dialogController.gameEventReceiver = gameObject;
		
		dialogController.didFinishDialogDelegate = delegate() {
			dialogController.gameEventReceiver = gameEventReceiver;

			if(didFinishDelegate != null) {
				didFinishDelegate();
			}
		};
		dialogController.BeginScenario(true);
		// Fades to black over one second, sends the InitializeSpotButtons game event, then fades
		// back, so the buttons reset while the screen is covered.
		dialogController.AddScenario("ShowColoredOverlay", "color", "0,0,0", "time", "1");
		dialogController.AddScenario("CallGameEvent", "event", "InitializeSpotButtons");
		dialogController.AddScenario("HideColoredOverlay", "color", "0,0,0", "time", "1");
		dialogController.EndScenario();
	}

	/// <summary>
	/// 現在の周回数を返す
	/// </summary>
	/// <returns>現在の周回数を返す</returns>
	public int GetCurrentTraversalEventRoundCount(){
		// The debug flag decides which counter is read; SetCurrentTraversalEventRoundCount writes
		// to the same one.
		if(traversalEventCountDebugFlag == false){
			return this.roundCount;
		}else{
			return debugRoundCount;
		}
	}

	/// <summary>
	/// デバッグ用にイベントの周回数を変更する。無効時は変更しても意味はないが、変更は可能
	/// </summary>
	public int SetCurrentTraversalEventRoundCount(int argRound){
		// Writes only the counter the flag selects and returns the value it now holds.
		if(traversalEventCountDebugFlag == false){
			this.roundCount = argRound;
			return this.roundCount;
		}else{
			debugRoundCount = argRound;
			Debug.Log("Set in TraversalEventRoundCount = " + debugRoundCount);
			return debugRoundCount;
		}
	}

	//-------------------------------------------------------------------------
	///<summary>
	///スポットが押された時に呼ばれるコールバック
	/// </summary>
	/// <param name="sender"></param>
	private void DidPressSpotButton(GameObject sender) {
		// Forwards the pressed button's controller to mLabyrinthTabGroup on the lobby.
		LobbyUIController.GetInstance().mLabyrinthTabGroup.DidPressSpotButton(sender.GetComponent<SpotButtonController>());
	}
	
	/// <summary>
	/// 関連コンテンツボタンが押された時に呼ばれるコールバック
	/// </summary>
	private void DidPressRelatedRegionButton(string urlScheme) {
		// The sound is skipped when there is no audio manager, but the URL is still opened.
		if(AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		LobbyUIController.GetInstance().OpenURL(urlScheme);
	}
	
	/// <summary>
	/// デバッグ：Round Count Debugフラグ参照
	/// </summary>
	/// <returns>盤面のデバッグ：Round CountのON/OFF</returns>
	public bool GetRoundCountDebugFlug(){
		return traversalEventCountDebugFlag;
	}

	/// <summary>
	/// round Count Debugフラグをセットして、結果を参照する
	/// </summary>
	/// <param name="argFlag">ON/OFF</param>
	/// <returns>現在の設定値</returns>
	public bool SetRoundCountDebugFlug(bool argFlag){
		// Static, so it changes the round-count source for every instance.
		traversalEventCountDebugFlag = argFlag;
		return traversalEventCountDebugFlag;
	}

}
