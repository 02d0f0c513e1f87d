/*
 * Drives one continent button on the map through three display states: locked (grey, lock shown,
 * name hidden, unreachable fog), unlocked (white, name shown, not-cleared fog) and cleared (fog
 * removed, optionally by a one-shot clear animation that then fills in the star count).
 * SetIsLocked, SetIsUnlocked and SetIsCleared share the fog pivot, the isCleared flag and one
 * clear animation, which each new unlock or clear call stops before starting its own. Fog is
 * rebuilt only on first use or when forced. Its blend colour is reset from Update on a later
 * frame. ShowFog and HideFog separately scale the whole fog pivot in and out.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;

public class ContinentButtonController : GameUIButton {

	[SerializeField]
	private UISysFontLabel nameLabel;

	[SerializeField]
	private string iconName = null;
	[SerializeField]
	private CommonIcon icon = null;

	[SerializeField]
	private UISprite starSprite = null;
	[SerializeField]
	private UILabel starCountLabel = null;

	[SerializeField]
	private Vector3 fogScale = new Vector3(0.75f, 0.25f, 1f);

	[SerializeField]
	private GameObject fogPivot = null;
	[SerializeField]
	private GameObject notClearedFogPrefab = null;
	[SerializeField]
	private GameObject clearAnimationFogPrefab = null;
	[SerializeField]
	private GameObject unreachableFogPrefab = null;

	[SerializeField]
	private UISprite lineSprite = null;

	[SerializeField]
	private GameObject unlockSpotEffectPrefab = null;

	[SerializeField]
	private GameObject lockObj = null;

	private ContinentJSON _continentData;
	public ContinentJSON continentData {
		get {
			return _continentData;
		}
		set {
			_continentData = value;
		}
	}

	/// <summary>
	/// Scale tween shared by ShowFog and HideFog, so each stops the other before starting.
	/// </summary>
	private QUABERENAction showingAnimation = null;
	/// <summary>
	/// Delayed unlock or clear sequence; stopped on every SetIsUnlocked/SetIsCleared call so an
	/// older sequence cannot fire after a newer state is set.
	/// </summary>
	private QUABERENAction clearAnimation = null;

	private bool isCleared = false;

	/// <summary>
	/// Set whenever a fog object is created or shown; Update consumes it once and recolours the fog
	/// sprite.
	/// </summary>
	private bool needsToResetFogColor = false;
	private bool isFogInitialized = false;

	void Start () {
		// Ensures the icon name ends in ".png" before it is passed to the icon, e.g. "Forest"
		// becomes "Forest.png".
		if (Regex.IsMatch(iconName, ".png$") == false) {
			iconName += ".png";
		}
		icon.SetIcon(iconName);
	}

	void Update () {
		if(needsToResetFogColor) {
			needsToResetFogColor = false;
			// Done here rather than right after instantiating: GameObject.Destroy in ClearFog only
			// removes old children at the end of the frame.
			ResetFogColor();
		}
	}

	public string GetContinentID() {
		if(continentData != null) {
			return continentData.id;
		} else {
			return null;
		}
	}

	public void SetIsLocked(bool forceUpdateFog = false) {
		collider.enabled = false;
		ShowLock();
		nameLabel.Text = "?";
		isCleared = false;

		// Fog is only swapped on the first state change or when forced; otherwise the existing fog
		// object is kept.
		if(!isFogInitialized || forceUpdateFog) {
			ClearFog();
			var obj = GameObject.Instantiate(unreachableFogPrefab) as GameObject;
			obj.transform.parent = fogPivot.transform;
			obj.transform.localScale = unreachableFogPrefab.transform.localScale;
			obj.transform.localPosition = Vector3.zero;
			needsToResetFogColor = true;
			isFogInitialized = true;
		}

		// An inactive object is tinted after a 0.01 s delay; an active one is tinted at once to
		// half grey, keeping its current alpha.
		if(!gameObject.activeInHierarchy) {
			QUABERENActionDelay.Action(0.01f).Play(() => {
				GameUIUtility.SetColorRecursively(gameObject, new Color(0.5f, 0.5f, 0.5f, 1f));
			});
		} else {
			var alpha = GameUIUtility.GetAlpha(gameObject);
			GameUIUtility.SetColorRecursively(gameObject, new Color(0.5f, 0.5f, 0.5f, alpha));
		}
	}

	public void SetIsUnlocked(bool animated = false, float delay = 0, Action didUnlockDelegate = null, Action didFinishDelegate = null) {
		if(clearAnimation != null) {
			clearAnimation.Stop();
		}

		collider.enabled = true;

		isCleared = false;

		// Existing tweens are destroyed so they do not fight the colour tween below.
		if(animated) {
			foreach(var animator in gameObject.GetComponentsInChildren<UITweener>(true)) {
				GameObject.Destroy(animator);
			}

			var animationDuration = 0.6f;
			// Waits delay seconds, then at the same moment applies the unlocked state (forcing new
			// fog) and tweens the colour to white over 0.6 s; didFinishDelegate runs after the
			// tween.
			clearAnimation = QUABERENActionSequential.Action(new QUABERENAction[] {
				QUABERENActionDelay.Action(delay),
				QUABERENActionSet.Action(new QUABERENAction[] {
					QUABERENActionMethod.Action(() => {
						_SetIsUnlocked(true);
						if(didUnlockDelegate != null) {
							didUnlockDelegate();
						}
					}),
					QUABERENActionNGUITweenColorRecursive.ActionTo(gameObject, animationDuration, Color.white)
				})
			}).Play(() => {
				if(didFinishDelegate != null) {
					didFinishDelegate();
				}
			});
		} else {
			// Unforced, so fog is only created if none was set up yet.
			_SetIsUnlocked(false);
			var alpha = GameUIUtility.GetAlpha(gameObject);
			GameUIUtility.SetColorRecursively(gameObject, new Color(1f, 1f, 1f, alpha));
		}
	}

	private void _SetIsUnlocked(bool forceUpdateFog = false) {
		HideLock();
		// Turns literal backslash-n sequences in the continent name into real line breaks.
		nameLabel.Text = continentData.name.Replace("\\n", "\n");

		if(!isFogInitialized || forceUpdateFog) {
			ClearFog();
			var obj = GameObject.Instantiate(notClearedFogPrefab) as GameObject;
			obj.transform.parent = fogPivot.transform;
			obj.transform.localScale = notClearedFogPrefab.transform.localScale;
			obj.transform.localPosition = Vector3.zero;
			needsToResetFogColor = true;
			isFogInitialized = true;
		}
	}

	public void SetIsCleared(
		bool animated = false, 
		float delay = 0, 
		Action didFinishDelegate = null
	) {
		if(clearAnimation != null) {
			clearAnimation.Stop();
		}
		collider.enabled = true;

		HideLock ();
		nameLabel.Text = continentData.name.Replace("\\n", "\n");
		isCleared = true;

		if(animated) {
			// After delay, swaps in the clear-animation fog, which plays once and destroys itself,
			// and plays the sound effect; the stars are only set when the sequence finishes.
			clearAnimation = QUABERENActionSequential.Action(new QUABERENAction[] {
				QUABERENActionDelay.Action(delay),
				QUABERENActionSet.Action(new QUABERENAction[] {
					QUABERENActionMethod.Action(() => {
						ClearFog();
						var obj = GameObject.Instantiate(clearAnimationFogPrefab) as GameObject;
						SsSprite sprite = obj.GetComponent<SsSprite> ();
						sprite.PlayCount = 1;
						sprite.DestroyAtEnd = true;
						obj.transform.parent = fogPivot.transform;
						obj.transform.localScale = clearAnimationFogPrefab.transform.localScale;
						obj.transform.localPosition = Vector3.zero;
						needsToResetFogColor = true;

						if(AudioManager.GetInstance() != null) AudioManager.GetInstance().PlaySE("EnemyBeaten", 1f, 1f, 0f, 0f);
					}),
				})
			}).Play((Action)(() => {
				SetStars(continentData.region_cleared_count, continentData.region_count);
				if(didFinishDelegate != null) didFinishDelegate();
			}));
		} else {
			// Without animation the fog is simply removed and the star label is left as it was.
			ClearFog();
		}
	}

	public bool IsCleared() {
		return isCleared;
	}

	public void SetStars(int count, int maxCount) {
		// Centres the star icon and the count text as one group. E.g. star width 20 and text width
		// 30 give entire 50: the star sits at -15 (spanning -25..-5) and the text at 10 (spanning
		// -5..25).
		starCountLabel.text = string.Format("{0}/{1}", count, maxCount);
		var entire = starSprite.transform.localScale.x + (starCountLabel.relativeSize.x * starCountLabel.transform.localScale.x);
		starSprite.transform.localPosition = new Vector3(-(entire) / 2f + starSprite.transform.localScale.x / 2f, starSprite.transform.localPosition.y, starSprite.transform.localPosition.z);
		starCountLabel.transform.localPosition = new Vector3(entire / 2f - (starCountLabel.relativeSize.x * starCountLabel.transform.localScale.x) / 2f, starCountLabel.transform.localPosition.y, starCountLabel.transform.localPosition.z);
	}

	private void ResetFogColor() {
		var ssSprite = fogPivot.GetComponentInChildren<SsSprite>();
		if(ssSprite != null) {
			GameUIUtility.SetSsSpriteBlendColor(ssSprite, Color.black, "fog");
		}
	}

	private void ClearFog() {
		// GameObject.Destroy takes effect at the end of the frame, so these children still exist
		// for the rest of the current frame.
		foreach(Transform tr in fogPivot.transform) {
			GameObject.Destroy(tr.gameObject);
		}
	}

	public void ShowFog(bool animated) {
		if(showingAnimation != null) {
			showingAnimation.Stop();
		}
		fogPivot.SetActive(true);
		needsToResetFogColor = true;

		if(animated) {
			var animatedDelay = 0.3f;
			fogPivot.transform.localScale = Vector3.zero;
			// Grows the pivot from zero to fogScale in 0.3 s with a bounce.
			showingAnimation = QUABERENActioniTween.Action (fogPivot, "ScaleTo", new object[]{
				"time", animatedDelay,
				"scale", fogScale,
				"islocal", true,
				"easetype", iTween.EaseType.easeOutBounce
			}).Play ();
		} else {
			fogPivot.transform.localScale = fogScale;
		}
	}

	public void HideFog(bool animated) {
		if(showingAnimation != null) {
			showingAnimation.Stop();
		}

		// Already hidden: nothing to animate.
		if(!fogPivot.activeSelf) {
			return;
		}

		if(animated) {
			var animatedDelay = 0.3f;
			// Shrinks to zero in 0.3 s and only deactivates the pivot once the tween ends.
			showingAnimation = QUABERENActioniTween.Action (fogPivot, "ScaleTo", new object[]{
				"time", animatedDelay,
				"scale", Vector3.zero,
				"islocal", true,
				"easetype", iTween.EaseType.easeInQuint
			}).Play (() => {
				fogPivot.SetActive(false);
			});
		} else {
			fogPivot.SetActive(false);
		}
	}

	public void ConnectLineTo(GameObject target) {
		// A null target hides the line and also hides the lock.
		if(target == null) {
			lineSprite.enabled = false;
			HideLock ();
			return;
		}

		lineSprite.enabled = true;
		// Only the x/y offset in world space is used; the line is rotated to that angle and
		// stretched to its length.
		var diff = new Vector2(target.transform.position.x - transform.position.x, target.transform.position.y - transform.position.y);
		var length = diff.magnitude;
		var angle = 0f;
		if(Mathf.Approximately(diff.x, 0)) {
			if(Mathf.Approximately(diff.y, 0)) {
				angle = 0f;
			} else {
				// Used when the offset is vertical, where length and diff.y are about equal in
				// size, giving a quarter turn up or down.
				angle = Mathf.Asin(length / diff.y);
			}
		} else {
			angle = Mathf.Atan2(diff.y, diff.x);
		}

		lineSprite.transform.localEulerAngles = new Vector3(0, 0, angle / Mathf.PI * 180);
		// Dividing by the button's world scale turns the world distance into the line's local
		// length.
		lineSprite.transform.localScale = new Vector3(length / transform.lossyScale.x, lineSprite.transform.localScale.y, lineSprite.transform.localScale.z);
	}

	// 表示
	public void ShowLock () {

		// Lockビューを表示
		lockObj.SetActive(true);

	}

	// 非表示
	public void HideLock () {
		lockObj.SetActive(false);
	}

	// ロックのワールド座標取得
	public Vector3 GetLockPosition() {
		return lockObj.transform.position;
	}
		
}
