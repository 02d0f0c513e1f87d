/*
 * Shows a popup that sums up support rewards: the first supporting friend's name, a count of the
 * other supporters, the total friend points, and an animated experience bar for the monster that
 * received experience. SetUp must run first. It fills the level and experience fields that
 * StartExpIncreasing, DidFinishExpIncreasing and SkipExpIncreasing share. The bar advances one
 * level per tween and chains tweens until the final experience or the maximum level is reached.
 * After that, ShowMonsterInfo waits, then asks the lobby to show the monster before and after the
 * reward, and closing that view hides this window.
 */
using UnityEngine;

public class SupportBonusUIController : GameUIController
{
    /// <summary>
    /// Passed to Hide when the window closes, either from the monster info callback or from the
    /// close button.
    /// </summary>
    public System.Action didCloseDelegate;

	[SerializeField]
	float expIncreaseDuration = 1.0f;

	[SerializeField]
    string increaseSoundEffect = "UICountUp";

	[SerializeField]
	float showingAnimationDuration = 0.2f;

	[SerializeField]
	float showingMonsterInfoDelay = 0.2f;

	[SerializeField]
	GameObject window;
	
	[SerializeField]
	UISysFontLabel friendNameLabel;
	[SerializeField]
	UISysFontLabel friendCountLabel;

	[SerializeField]
	GameObject expContainer;
	[SerializeField]
	UISysFontLabel expLabel;
	[SerializeField]
	UISysFontLabel friendPointLabel;
	[SerializeField]
	GameObject expBar;
	/// <summary>
	/// The bar's x scale when the level is full; UpdateRestExp reads the experience back as the
	/// bar's x scale divided by this value.
	/// </summary>
	[SerializeField]
	float expBarLength;
	[SerializeField]
	GameUIDigitIndicatorController restExpIndicator;

	[SerializeField]
	GameObject monsterContainer;
	[SerializeField]
	UITextureWithURL monsterTexture;
	[SerializeField]
	GameObject monsterShadow;
	/// <summary>
	/// Indexed by the archetype's size cast to int, so it needs one entry for each size value.
	/// </summary>
	[SerializeField]
	float[] monsterTextureScales;

	/// <summary>
	/// The level-up animation now playing; it is replaced on each level-up and cleared when its
	/// animation ends.
	/// </summary>
	SsSprite levelUpLayer;
	[SerializeField]
	GameObject levelUpLayerPivot;
	[SerializeField]
	GameObject levelUpLayerPrefab;

	/// <summary>
	/// A copy of the monster reset to its level and experience before the reward; it is shown with
	/// newMonsterData as the before and after pair.
	/// </summary>
	MonsterData baseMonsterData;
    MonsterData newMonsterData;

	MonsterArchetype monsterArchetype;
	int currentLevel;
	int maxLevel;
	int currentExp;
	int newExp;
	/// <summary>
	/// currentLevelExp and nextLevelExp are the total experience at the start and end of the level
	/// the bar shows; bar fractions are measured between them.
	/// </summary>
	int currentLevelExp;
	int nextLevelExp;

	/// <summary>
	/// Set while a bar tween exists; Update then refreshes the remaining-experience indicator every
	/// frame.
	/// </summary>
	QUABERENAction expIncreasingAnimation = null;
	bool isExpIncreasing = false;

	/// <summary>
	/// The delayed request to show monster info; the close button checks it to skip the wait.
	/// </summary>
	QUABERENAction waitingShowingMonsterInfoAnimation = null;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		// The indicator follows the bar's scale as the tween changes it.
		if (expIncreasingAnimation != null) {
			UpdateRestExp();
		}
	}

	public override void Show (bool animated = true, System.Action didFinishDelegate = null)
	{
		gameObject.SetActive (true);
		
		if (animated) {
			// The window grows from half size to full size.
			window.transform.localScale = Vector3.one * 0.5f;
			
			QUABERENActioniTween.Action(window, "ScaleTo", new object[]{
				"time", showingAnimationDuration,
				"scale", Vector3.one,
				"islocal", true,
				"easetype", iTween.EaseType.easeOutQuint
			}).Play(() => { if (didFinishDelegate != null) {didFinishDelegate();} });
			
			if (AudioManager.GetInstance() != null) {
				AudioManager.GetInstance().PlaySE("GetItem", 1.0f, 1.0f, 0.0f, 0.0f);
			}
		} else {
			window.transform.localScale = Vector3.one;
			if (didFinishDelegate != null) {didFinishDelegate();}
		}
	}
	
	public override void Hide (bool animated, System.Action didFinishDelegate = null)
	{
		// The object is deactivated only after the shrink tween completes, and then the delegate
		// is called.
		if (animated) {
			QUABERENActioniTween.Action(window, "ScaleTo", new object[]{
				"time", showingAnimationDuration,
				"scale", Vector3.one * 0.5f,
				"islocal", true,
				"easetype", iTween.EaseType.easeInQuint
			}).Play(() => {
				gameObject.SetActive (false);
				if (didFinishDelegate != null) {didFinishDelegate();}
			});
		} else {
			gameObject.SetActive (false);
			if (didFinishDelegate != null) {didFinishDelegate();}
		}
	}

	public void SetUp (BotReward[] botRewards, BotRewardExpJSON botRewardExp)
	{
		var profile = ProfileManager.GetInstance().currentProfile;

		// With no experience reward, the monster and bar fields are left as they are and only the
		// friend section is filled.
		if (botRewardExp != null) {
			newMonsterData = profile.GetMonsterDataForUID(botRewardExp.monster_id.ToString());
			monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(newMonsterData.mID);
			SetUpMonsterTexture();

			maxLevel = monsterArchetype.mMaxLevel;
			newExp = botRewardExp.after.exp;
			currentExp = botRewardExp.before.exp;
			currentLevel = botRewardExp.before.level;
			// Example: if level 5 starts at 1000 and level 6 at 1500, the bar covers 1000 to 1500,
			// and an experience of 1200 fills 0.4 of it.
			currentLevelExp = MonsterManager.GetInstance().GetExpForLevel(monsterArchetype.mTNLTableID, currentLevel);
			nextLevelExp = MonsterManager.GetInstance().GetExpForLevel(monsterArchetype.mTNLTableID, currentLevel + 1);

			baseMonsterData = new MonsterData(newMonsterData);
			baseMonsterData.mLevel = currentLevel;
			baseMonsterData.mExperience = currentExp;

	        // Hides the experience section if the experience did not rise or the monster is at its
	        // maximum level after the reward.
	        if (newExp <= currentExp || newMonsterData.mLevel >= maxLevel) {
	            expContainer.SetActive(false);
	        } else {
	            expContainer.SetActive(true);
	        }
			// At maximum level alignsMin is false, so an empty level range shows a full bar
			// instead of an empty one.
			SetExpBarLength(currentExp, newMonsterData.mLevel < maxLevel);
			
			// Shows the gain with thousands separators; for example, 1200 to 2750 shows "1,550".
			expLabel.Text = string.Format("{0:#,0}", newExp - currentExp);
		}

		// Only maxLineCount names are listed, but every reward with content adds to the count and
		// the points. Rewards with null content are skipped entirely.
		int maxLineCount = 1;
		int currentFriendCount = 0;
		int totalFriendPoint = 0;
		string friendNames = string.Empty;
		foreach (var botReward in botRewards) {
			if (botReward.content != null) {
				if (currentFriendCount < maxLineCount) {
					friendNames += (string.IsNullOrEmpty(friendNames) ? string.Empty : "\n") + SysFont.EscapeMarkDown(botReward.bot.user.nickname);
				}
				totalFriendPoint += botReward.content.friend_point;
				currentFriendCount++;
			}
		}
		friendNameLabel.Text = friendNames;
		string friendCount = "のサポートを\nしました！";
		// Example: with 3 supporters, the prefix is formatted with 2 (3 − 1) before the fixed
		// suffix.
		if (currentFriendCount > maxLineCount) {
			friendCount = string.Format("他{0}人{1}", currentFriendCount - maxLineCount, friendCount);
		}
		friendCountLabel.Text = friendCount;

		friendPointLabel.Text = string.Format("{0:#,0}枚", totalFriendPoint);
	}

	public void SetUpMonsterTexture ()
	{
		if (monsterArchetype == null) {
			return;
		}

		// The container stays at almost zero alpha until the texture loads, then fades in over
		// showingAnimationDuration.
		System.Action showMonsterContainerAction = () => {
         	QUABERENActionNGUITweenColorAlphaRecursive.Action(monsterContainer, showingAnimationDuration, 0.001f, 1.0f).Play(() => {
			});
		};
		GameUIUtility.SetAlphaRecursively(monsterContainer, 0.001f);

		var url = FileUtility.MonsterTextureURL(monsterArchetype.mID);
		// If the object is inactive, the URL and callback are stored so loading starts when the
		// texture wakes.
		if (gameObject.activeInHierarchy) {
			monsterTexture.beginLoadingOnAwake = false;
			monsterTexture.BeginLoadingImage(url, showMonsterContainerAction);
		} else {
			monsterTexture.beginLoadingOnAwake = true;
			monsterTexture.imageURL = url;
			monsterTexture.didFinishLoadingImageDelegate = showMonsterContainerAction;
		}

		var monsterScale = monsterTextureScales[(int)monsterArchetype.mMonsterSize];
		monsterTexture.transform.parent.localScale = new Vector3 (monsterScale, monsterScale, 1.0f);
		monsterTexture.transform.parent.localPosition = new Vector3 (monsterArchetype.bodyPos.x, monsterArchetype.bodyPos.y, monsterTexture.transform.parent.localPosition.z);
		monsterShadow.transform.localPosition = new Vector3(monsterArchetype.shadowPos.x, monsterArchetype.shadowPos.y, monsterShadow.transform.localPosition.z);
		// The shadow scale is relative to a base of 0.5; a monsterScale of 0.75 multiplies the
		// shadow scale by 1.5.
		monsterShadow.transform.localScale = new Vector3(monsterArchetype.shadowScale.x * (monsterScale / 0.5f), monsterArchetype.shadowScale.y * (monsterScale / 0.5f), monsterShadow.transform.localScale.z);
	}

	public void StartExpIncreasing ()
	{
		// Targets the lower of the final experience and the next level's threshold, so one tween
		// covers at most one level.
		if (currentLevel >= maxLevel) {
			return;
		}
		StartExpIncreasing(Mathf.Min(newExp, nextLevelExp));
	}
	
	public void StartExpIncreasing (int toValue)
	{
		if (expIncreasingAnimation != null) {
			expIncreasingAnimation.Stop();
		}

		isExpIncreasing = true;
		PlayIncreaseSoundEffect();

		var duration = 0.0f;
		// When the tween reaches the level end, the time is the level's unfilled share from
		// currentExp (1.0 s with currentExp at 0.4 gives 0.6 s). Otherwise the time is toValue's
		// fraction measured from the level start.
		if (toValue >= nextLevelExp) {
			duration = expIncreaseDuration * (1.0f - ExpRateAgainstNextLevelExp(currentExp, true));
		} else {
			duration = expIncreaseDuration * ExpRateAgainstNextLevelExp(toValue, true);
		}
		var length = GetExpBarLength(toValue);

		expIncreasingAnimation = QUABERENActioniTween.Action(expBar.gameObject, "ScaleTo", new object[]{
			"time", duration,
			"x", length,
			"islocal", true,
			"easetype", iTween.EaseType.linear
		}).Play(() => {
			DidFinishExpIncreasing();
		});
	}

	public void SkipExpIncreasing ()
	{
		if (expIncreasingAnimation != null) {
			expIncreasingAnimation.Stop();
		}

		// Jumps straight to the final state, with the level bounds recomputed for the monster's
		// final level.
		currentLevelExp = MonsterManager.GetInstance().GetExpForLevel(monsterArchetype.mTNLTableID, newMonsterData.mLevel);
		nextLevelExp = MonsterManager.GetInstance().GetExpForLevel(monsterArchetype.mTNLTableID, newMonsterData.mLevel + 1);
		SetExpBarLength(newExp);
		// The level-up animation plays at most once here, even if several levels were gained.
		if (currentLevel < newMonsterData.mLevel) {
			currentLevel = newMonsterData.mLevel;
			ShowLevelUp();
		}
		isExpIncreasing = false;
		StopIncreaseSoundEffect();
        ShowMonsterInfo(showingMonsterInfoDelay);
	}
	
	void DidFinishExpIncreasing ()
	{
		// Each finished tween moves currentExp to the end of its segment.
		currentExp = Mathf.Min(newExp, nextLevelExp);
		SetExpBarLength(currentExp);

		if (currentExp >= nextLevelExp) {
			currentLevel++;
			ShowLevelUp();

			// Continues into the next level only if that level is below maximum and experience
			// remains. Since currentExp now equals the new level's start, alignsMin resets the bar
			// to empty.
			if (currentLevel < maxLevel && currentExp < newExp) {
				currentLevelExp = nextLevelExp;
				nextLevelExp = MonsterManager.GetInstance().GetExpForLevel(monsterArchetype.mTNLTableID, currentLevel + 1);
				SetExpBarLength(currentExp, true);
				StartExpIncreasing(Mathf.Min(newExp, nextLevelExp));
			} else {
				isExpIncreasing = false;
				StopIncreaseSoundEffect();
				ShowMonsterInfo(showingMonsterInfoDelay);
			}
		} else {
			isExpIncreasing = false;
			StopIncreaseSoundEffect();
			ShowMonsterInfo(showingMonsterInfoDelay);
		}
	}

	void PlayIncreaseSoundEffect ()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlayLoop(increaseSoundEffect, 1.0f);
		}
	}
	
	void StopIncreaseSoundEffect ()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().StopLoop(increaseSoundEffect);
		}
	}

	float GetExpBarLength (int exp, bool alignsMin = false)
	{
		return expBarLength * ExpRateAgainstNextLevelExp(exp, alignsMin);
	}

	void SetExpBarLength (int exp, bool alignsMin = false)
	{
		expBar.transform.localScale = new Vector3(GetExpBarLength(exp, alignsMin), expBar.transform.localScale.y, expBar.transform.localScale.z);
		UpdateRestExp();
	}

	/// <summary>
	/// Returns 0 when alignsMin is true and 1 when it is false, if the experience is at or below
	/// the level start or the range is empty.
	/// </summary>
	float ExpRateAgainstNextLevelExp (int exp, bool alignsMin = false)
	{
		if (nextLevelExp > currentLevelExp && exp > currentLevelExp) {
			return (float)(exp - currentLevelExp) / (float)(nextLevelExp - currentLevelExp);
		} else {
			return alignsMin ? 0.0f : 1.0f;
		}
	}

	void UpdateRestExp ()
	{
		// With 1000 to 1500 and the bar at half of expBarLength, this gives 1250, so the indicator
		// shows 250.
		var exp = Mathf.RoundToInt(currentLevelExp + (nextLevelExp - currentLevelExp) * (expBar.transform.localScale.x / expBarLength));
		restExpIndicator.SetValue(nextLevelExp - exp);
	}

	void ShowLevelUp ()
	{
		// Removes any earlier instance so that only one level-up animation plays.
		if (levelUpLayer != null) {
			DestroyImmediate(levelUpLayer.gameObject);
		}
		
		var prefab = Instantiate(levelUpLayerPrefab) as GameObject;
		prefab.transform.parent = levelUpLayerPivot.transform;
		prefab.transform.localScale = levelUpLayerPrefab.transform.localScale;
		prefab.transform.localPosition = Vector3.zero;
		levelUpLayer = prefab.GetComponent<SsSprite>();
		levelUpLayer.gameObject.SetActive(true);
		
		// The instance destroys itself when its animation finishes.
		levelUpLayer.AnimationFinished = (sender) => { DestroyImmediate(sender.gameObject); levelUpLayer = null; };

        // Sends an analytics event with the archetype ID and name.
        FiveRocksUnity.FiveRocks.TrackEvent("アセット", "モンスターレベルアップ", "サポートボーナス", monsterArchetype.mID + ":" + monsterArchetype.mName);
			
        if (AudioManager.GetInstance() != null) {
            AudioManager.GetInstance().PlayJingle("FusionLevelUp");
        }
	}

	void ShowMonsterInfo (float delay = 0.0f)
	{
		// Stops any earlier wait, so only one info request fires.
		if (waitingShowingMonsterInfoAnimation != null) {
			waitingShowingMonsterInfoAnimation.Stop();
		}

		waitingShowingMonsterInfoAnimation = QUABERENActionDelay.Action(delay).Play(() => {
	        // When the info view calls back, this window hides with animation and passes
	        // didCloseDelegate.
	        LobbyUIController.GetInstance ().ShowMonsterResultInfo (baseMonsterData, newMonsterData, () => {
				Hide(true, didCloseDelegate);
			}, null);
		});
	}

    void DidPressCloseButton ()
    {
        if (AudioManager.GetInstance() != null) {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
		}

		// Order of a press: skip the animation, then hurry the pending info, and only then hide.
		if (isExpIncreasing) {
			SkipExpIncreasing();
			return;
		}

		// The field is never cleared after it is set, so once info has been requested, later
		// presses show the info again with no delay instead of hiding.
		if (waitingShowingMonsterInfoAnimation != null) {
			ShowMonsterInfo();
			return;
		}

		Hide(true, didCloseDelegate);
    }
}
