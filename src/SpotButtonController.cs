/*
 * Drives one spot button on a map: its title, its icon, a fog overlay chosen by state, a lock
 * marker, a row of stars and a line sprite stretched toward another object. SetIsLocked,
 * SetIsUnlocked and SetIsCleared move between three states, each replacing the fog under fogPivot.
 * Unlocked and cleared also show spotData.name, so spotData must be set before either is called.
 * Each fog child created under fogPivot raises needsToResetFogColor, and the next Update tints it
 * black. State animations share clearAnimation, fog show/hide share showingAnimation, and starting
 * a new one stops the previous.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using Stopwatch = System.Diagnostics.Stopwatch;

public class SpotButtonController : GameUIButton
{
	[SerializeField]
	private UISysFontLabel titleLabel;

	[SerializeField]
	private UISysFontLabel questLabel;

	[SerializeField]
	private GameObject fogPivot;

	[SerializeField]
	private GameObject notClearedFogPrefab;

	[SerializeField]
	private GameObject clearAnimationFogPrefab;

	[SerializeField]
	private GameObject unreachableFogPrefab;

	[SerializeField]
	private Vector3 fogScale = new Vector3(0.75f, 0.25f, 1);

	[SerializeField]
	private CommonIcon icon;

	[SerializeField]
	private UISprite lineSprite;

	[SerializeField]
	private GameObject starContainer;

	[SerializeField]
	private GameObject[] stars;

	[SerializeField]
	private GameObject[] starEffectPivots;

	[SerializeField]
	private GameObject starEffectPrefab;

	[SerializeField]
	private GameObject unlockSpotEffectPrefab;

	[SerializeField]
	private GameObject lockObj;

	private SpotJSON _spotData;
	public SpotJSON spotData
	{
		get
		{
			return this._spotData; 
		}
		set
		{
			this._spotData = value;
		}
	}
	
	private string mSubContinentID;

	private ABGAction showingAnimation;
	private ABGAction clearAnimation;

	/// <summary>
	/// Set only by SetIsCleared; the locked and unlocked states both reset it.
	/// </summary>
	private bool isCleared = false;

	/// <summary>
	/// Raised whenever a fog child is created or the fog is shown; consumed once by the next
	/// Update.
	/// </summary>
	private bool needsToResetFogColor = false;

	void Start()
	{
	}

	void Update()
	{
		if (needsToResetFogColor)
		{
			needsToResetFogColor = false;
			ResetFogColor();
		}
	}

	public string title
	{
		get { return titleLabel.Text; }
		// Literal backslash-n sequences in the text become real line breaks.
		set { titleLabel.Text = value.Replace("\\n", "\n"); }
	}
	public string quest
	{
		get { return questLabel.Text; }
		set { questLabel.Text = value; }
	}
	public string subContinentID
	{
		get { return mSubContinentID; }
		set { mSubContinentID = value; }
	}
	public void SetIcon(string iconName)
	{
		// Appends the extension when it is missing: "forest" becomes "forest.png", while
		// "forest.png" is passed unchanged.
		if (!Regex.IsMatch(iconName, ".png$"))
		{
			iconName = iconName + ".png";
		}
		icon.SetIcon(iconName);
	}

	public void SetIsLocked()
	{	
		// With the collider disabled, the locked button ignores touches until SetIsUnlocked or
		// SetIsCleared re-enables it.
		collider.enabled = false;

		ShowLock();

		// タイトルは ? に見せる
		title = "?";
		
		isCleared = false;
		ClearFog();
		// 不達成フォグ
		GameObject fog = Instantiate(unreachableFogPrefab) as GameObject;
		fog.transform.parent = fogPivot.transform;
		fog.transform.localScale = unreachableFogPrefab.transform.localScale;
		fog.transform.localPosition = Vector3.zero;
		needsToResetFogColor = true;

		// 色を半分に
		float alpha = GameUIUtility.GetAlpha(gameObject);
		// Grey at half brightness while keeping the current alpha, so a faded button stays faded.
		GameUIUtility.SetColorRecursively(gameObject, new Color(0.5f, 0.5f, 0.5f, alpha));
	}
	/// <summary>
	/// When animated, the fog swap and didUnlockDelegate run after delay while the colour tweens to
	/// white over 0.6 s, and didFinishDelegate runs when the sequence ends. The non-animated path
	/// sets white immediately and invokes neither delegate.
	/// </summary>
	public void SetIsUnlocked(bool animated= false, float delay = 0, Action didUnlockDelegate = null, Action didFinishDelegate = null)
	{
		// Any running unlock or clear sequence is stopped before this state change starts its own.
		if (clearAnimation != null)
		{
			clearAnimation.Stop();
		}
		
		collider.enabled = true;
		
		isCleared = false;

		if (animated)
		{
			float duration = 0.6f;
			
			clearAnimation = ABGActionSequential.Action(
				ABGActionDelay.Action(delay),
				ABGActionSet.Action(
					ABGActionMethod.Action(() =>
					{
						_SetIsUnlocked();
						if (didUnlockDelegate != null)
						{
							didUnlockDelegate();
						}
					}),
					ABGActionNGUITweenColorRecursive.ActionTo(gameObject, duration, Color.white))
			).Play(() =>
			{
				if (didFinishDelegate != null)
				{
					didFinishDelegate();
				}
			});
		}
		else
		{
			_SetIsUnlocked();

			// 色を1に
			float alpha = GameUIUtility.GetAlpha(gameObject);
			GameUIUtility.SetColorRecursively(gameObject, new Color(1, 1, 1, alpha));
		}
	}

	/// <summary>
	/// Shared by both unlock paths: hides the lock, restores the real name and swaps in the regular
	/// fog.
	/// </summary>
	private void _SetIsUnlocked()
	{
		HideLock();
		
		title = spotData.name;
		
		ClearFog();
		// 通常カバー
		GameObject fog = Instantiate(notClearedFogPrefab) as GameObject;
		fog.transform.parent = fogPivot.transform;
		fog.transform.localScale = notClearedFogPrefab.transform.localScale;
		fog.transform.localPosition = Vector3.zero;
		needsToResetFogColor = true;
	}

	/// <summary>
	/// When animated, after delay the fog is replaced by a clear-animation sprite that plays once
	/// and destroys itself, and a sound plays. When that sequence ends, SetStars animates up to
	/// region_cleared_count with a 0.5 s delay and receives didFinishDelegate. When not animated,
	/// the fog is only removed, and the stars and didFinishDelegate are left untouched.
	/// </summary>
	public void SetIsCleared(bool animated = false, float delay = 0, Action didFinishDelegate = null)
	{
		if (clearAnimation != null)
		{
			clearAnimation.Stop();
		}
		
		collider.enabled = true;

		HideLock();

		title = spotData.name;
		
		isCleared = true;

		if (animated)
		{
			clearAnimation = ABGActionSequential.Action(
				ABGActionDelay.Action(delay),
				ABGActionSet.Action(
					ABGActionMethod.Action(() =>
					{
						ClearFog();
						GameObject fog = Instantiate(clearAnimationFogPrefab) as GameObject;
						SsSprite sprite = fog.GetComponent<SsSprite>();
						sprite.PlayCount = 1;
						sprite.DestroyAtEnd = true;
						fog.transform.parent = fogPivot.transform;
						fog.transform.localScale = clearAnimationFogPrefab.transform.localScale;
						fog.transform.localPosition = Vector3.zero;
						needsToResetFogColor = true;
						if (AudioManager.GetInstance() != null)
						{
							AudioManager.GetInstance().PlaySE("EnemyBeaten");
						}
					})
				)
			).Play(() =>
			{
				SetStars(spotData.region_cleared_count, true, 0.5f, didFinishDelegate);
			});
		}
		else
		{
			ClearFog();
		}
	}
	
	public bool IsCleared()
	{
		return isCleared;
	}

	public void SetStarsEnabled(bool isEnabled)
	{
		starContainer.SetActive(isEnabled);
	}

	/// <summary>
	/// Activates the first count stars and deactivates the rest; when animated, only the star at
	/// count-1 grows in from 2.5x scale and zero alpha over 0.5 s while the effect spawns. The
	/// sequence then waits out the particle duration, removes the effect and calls
	/// didFinishDelegate. That call exists only in the animated sequence, so with animated false,
	/// count 0 or count above stars.Length it never runs.
	/// </summary>
	public void SetStars(int count, bool animated = false, float delay = 0, Action didFinishDelegate = null)
	{
		for (int i=0; i<stars.Length; ++i)
		{
			GameObject star = stars[i];
			if (i < count)
			{
				// Removes any leftover effect under this star's pivot; starEffectPivots needs an
				// entry for every index below count.
				foreach (Transform child in starEffectPivots[i].transform)
				{
					Destroy(child.gameObject);
				}
				star.SetActive(true);
				if (animated && i == count-1) // 二つ以上同時に増えることはないと仮定して処理
				{
					star.transform.localScale = Vector3.one * 2.5f;
					GameUIUtility.SetAlphaRecursively(star, 0);
					GameObject starEffectPivot = starEffectPivots[i];
					float starEffectDuration = 0f;
					ParticleSystem particleSystem = starEffectPrefab.GetComponent<ParticleSystem>();
					if (particleSystem != null)
					{
						// Without a ParticleSystem on the prefab, the trailing wait is zero.
						starEffectDuration = particleSystem.duration;
					}
					const float starScaleAnimationDuration = 0.5f;
					ABGActionSequential.Action(
						ABGActionDelay.Action(delay),
						ABGActionSet.Action(
							ABGActioniTween.Action(star, "ScaleTo", "time", starScaleAnimationDuration, "scale", Vector3.one, "islocal", true, "easetype", iTween.EaseType.easeInQuint),
							ABGActionNGUITweenColorAlphaRecursive.ActionTo(star, starScaleAnimationDuration, 1),
							ABGActionMethod.Action(() =>
							{
								GameObject fog = Instantiate(starEffectPrefab) as GameObject;
								fog.transform.parent = starEffectPivot.transform;
								fog.transform.localScale = starEffectPrefab.transform.localScale;
								fog.transform.localPosition = Vector3.zero;
								if (AudioManager.GetInstance() != null)
								{
									AudioManager.GetInstance().PlaySE("OpenSoulFirstTime");
								}
							})
						),
						ABGActionDelay.Action(starEffectDuration)
					).Play(() =>
					{
						foreach (Transform child in starEffectPivot.transform)
						{
							Destroy(child.gameObject);
						}
						if (didFinishDelegate != null)
						{
							didFinishDelegate();
						}
					});
				}
			}
			else
			{
				star.SetActive(false);
			}
		}
	}

	private void ResetFogColor()
	{
		// Only the first SsSprite found under fogPivot is tinted.
		var sprite = fogPivot.GetComponentInChildren<SsSprite>();
		if (sprite != null)
		{
			GameUIUtility.SetSsSpriteBlendColor(sprite, Color.black, "fog");
		}
	}
	
	private void ClearFog()
	{
		foreach (Transform child in fogPivot.transform)
		{
			Destroy(child.gameObject);
		}
	}

	public void ShowFog(bool animated)
	{
		if (showingAnimation != null)
		{
			showingAnimation.Stop();
		}
		
		fogPivot.SetActive(true);

		needsToResetFogColor = true;

		if (animated)
		{
			float duration = 0.3f;
			fogPivot.transform.localScale = Vector3.zero;
			// The pivot pops from zero to fogScale over 0.3 s with a bounce.
			showingAnimation = ABGActioniTween.Action(fogPivot, "ScaleTo", "time", duration, "scale", fogScale, "islocal", true, "easetype", iTween.EaseType.easeOutBounce).Play();
		}
		else
		{
			fogPivot.transform.localScale = fogScale;
		}
	}
	public void HideFog(bool animated)
	{
		if (showingAnimation != null)
		{
			showingAnimation.Stop();
		}
		
		// Nothing to hide when already inactive, though any running show animation has still been
		// stopped above.
		if (!fogPivot.activeSelf)
		{
			return;
		}

		if (animated)
		{
			float duration = 0.3f;
			showingAnimation = ABGActioniTween.Action(fogPivot, "ScaleTo", "time", duration, "scale", Vector3.zero, "islocal", true, "easetype", iTween.EaseType.easeInQuint).Play(() =>
			{
				// Deactivated only after the shrink completes.
				fogPivot.SetActive(false);
			});
		}
		else
		{
			fogPivot.SetActive(false);
		}
	}
	
	public void ConnectLineTo(GameObject target)
	{
		// A null target hides both the line and the lock.
		if (target == null)
		{
			lineSprite.enabled = false;
			HideLock();
			return;
		}

		lineSprite.enabled = true;

		// Only the x/y offset in world space is used.
		Vector2 vector = new Vector3(target.transform.position.x - transform.position.x, target.transform.position.y - transform.position.y);
		float length = vector.magnitude;

		// Example: offset (0, 3) gives length 3 and Asin(3/3) = π/2, i.e. 90°, while (0, -3) gives
		// Asin(-1) = -90°. Other offsets use Atan2, so (1, 1) gives 45°.
		float angle = 0.0f;

		// NOTE: ゼロ除算になる分岐は避ける
		if (Mathf.Approximately(vector.x, 0.0f))
		{
			if (Mathf.Approximately(vector.y, 0.0f))
			{
				// Zero offset: the angle is 0 and the length is 0.
				angle = 0.0f;
			}
			else
			{
				angle = Mathf.Asin(length / vector.y);
			}
		}
		else
		{
			angle = Mathf.Atan2(vector.y, vector.x);
		}

		lineSprite.transform.localEulerAngles = new Vector3(0, 0, angle / Mathf.PI * 180);
		// Divides by the button's world scale so the sprite spans the world distance; e.g. length
		// 200 at lossyScale.x 2 gives a local x scale of 100.
		lineSprite.transform.localScale = new Vector3(length / transform.lossyScale.x, lineSprite.transform.localScale.y, lineSprite.transform.localScale.z);
	}

	public void ShowLock()
	{
		lockObj.SetActive(true);
	}

	public void HideLock()
	{
		lockObj.SetActive(false);
	}

	public Vector3 GetLockPosition()
	{
		return lockObj.transform.position;
	}
	
}
