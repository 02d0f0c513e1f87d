/*
 * Shows one monster reward on the result screen and animates its experience bar from the
 * pre-reward value up to the new value, one level at a time. Initialize works backward from the
 * profile's monster data: it subtracts the reward exp and replays the level table to find the
 * starting level and its bounds. It also keeps a copy at that state as baseMonsterData.
 * StartExpIncreasing tweens the bar toward the lower of the target and the next threshold, and
 * DidFinishExpIncreasing levels up and chains further tweens until the target, then calls
 * didFinishDelegate.
 */
using UnityEngine;
using System;

public class ResultMonsterSlot : MonoBehaviour
{
    public Action<ResultMonsterSlot> didPressLongDelegate;
    public Action didFinishDelegate;

    [SerializeField]
    private GameObject monsterCardPrefab;
    [SerializeField]
    private GameObject cardPivot;
    [SerializeField]
    private UISysFontLabel levelLabel;
    [SerializeField]
    private UISprite expBar;
    [SerializeField]
    private GameObject levelUp;

    private MonsterData _baseMonsterData = null;
    private MonsterData _newMonsterData = null;

    public MonsterData baseMonsterData { get { return _baseMonsterData; } }
    public MonsterData newMonsterData { get { return _newMonsterData; } }

    private MonsterArchetype monsterArchetype = null;

    private int currentLevel = 0;
    private int maxLevel = 0;

    private int currentExp = 0;
    private int newExp = 0;
    /// <summary>
    /// currentLevelExp is the exp at which currentLevel starts and nextLevelExp the exp at which
    /// the next level starts; the bar shows progress between them.
    /// </summary>
    private int currentLevelExp = 0;
    private int nextLevelExp = 0;

    private ABGAction expIncreasingAnimation = null;
    private bool isInputEnabled = false;

    /// <summary>
    /// x scale of the bar when a level is full.
    /// </summary>
    [SerializeField]
    private float expBarLength = 90.0f;
    /// <summary>
    /// Time to fill one whole level; partial fills take a proportional share.
    /// </summary>
    [SerializeField]
    private float expIncreaseDuration = 1.0f;

    #region Unity event handler
    private void Start()
    {
    }

    private void Update()
    {
    }
    #endregion

    #region Public
    public void Initialize(ContentMonsterRewardJSON monsterReward)
    {
        var profile = ProfileManager.GetInstance().currentProfile;

        _newMonsterData = profile.GetMonsterDataForUID(monsterReward.monster_id);

        var card = Instantiate(monsterCardPrefab) as GameObject;
        card.transform.parent = cardPivot.transform;
        card.transform.localScale = monsterCardPrefab.transform.localScale;
        card.transform.localPosition = Vector3.zero;
        var monsterCard = card.GetComponent<MonsterCard>();
        monsterCard.SetMonsterData(_newMonsterData);
        monsterCard.SetHighlightable();
        monsterCard.didPressLongDelegate = MonsterCardDidPressLong;

        monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(_newMonsterData.mID);
        maxLevel = monsterArchetype.mMaxLevel;


        newExp = _newMonsterData.mExperience;
        // Monsters already at max level get no subtraction, so the bar starts at the final exp.
        // For example, new exp 250 with reward 80 starts the bar at 170.
        currentExp = newExp - (_newMonsterData.mLevel < maxLevel ? monsterReward.exp : 0);

        currentLevel = 1;
        currentLevelExp = 0;
        nextLevelExp = 0;
        // Climbs from level 1 while the start exp reaches the next threshold. With thresholds of
        // 100 for level 2 and 200 for level 3, exp 170 stops at level 2 with bounds 100 and 200.
        // At maxLevel the short circuit skips the lookup, leaving nextLevelExp equal to
        // currentLevelExp.
        while (currentLevel < maxLevel && currentExp >= (nextLevelExp = MonsterManager.GetInstance().GetExpForLevel(monsterArchetype.mTNLTableID, currentLevel + 1)))
        {
            currentLevel++;
            currentLevelExp = nextLevelExp;
        }

        // Copies the new data and overrides level and exp, so baseMonsterData holds the pre-reward
        // state.
        _baseMonsterData = new MonsterData(_newMonsterData);
        _baseMonsterData.mLevel = currentLevel;
        _baseMonsterData.mExperience = currentExp;

        // alignsMin is true only below max level, so exp at the level start draws an empty bar
        // there but a full bar at max level.
        SetExpBarLength(currentExp, _newMonsterData.mLevel < maxLevel);

        levelLabel.Text = string.Format("LV {0}", currentLevel < maxLevel ? currentLevel.ToString() : "MAX");
    }

    /// <summary>
    /// Does nothing at max level; otherwise it tweens toward the nearer of the final exp and the
    /// next threshold.
    /// </summary>
    public void StartExpIncreasing()
    {
        if (currentLevel >= maxLevel)
        {
            return;
        }

        StartExpIncreasing(Mathf.Min(newExp, nextLevelExp));
    }

    public void StartExpIncreasing(int toValue)
    {
        if (expIncreasingAnimation != null)
        {
            expIncreasingAnimation.Stop();
        }

        float interval = 0.0f;

        // Duration scales with the part of the level covered: filling from 170 to the threshold
        // 200 in a 100-to-200 level takes 0.3 of expIncreaseDuration. Otherwise it is the target's
        // fraction measured from the level start.
        if (toValue >= nextLevelExp)
        {
            interval = expIncreaseDuration * (1.0f - ExpRateAgainstNextLevelExp(currentExp, true));
        }
        else
        {
            interval = expIncreaseDuration * ExpRateAgainstNextLevelExp(toValue, true);
        }

        var length = GetExpBarLength(toValue);

        expIncreasingAnimation = ABGActioniTween.Action(expBar.gameObject, "ScaleTo", new object[]{
            "time"       , interval,
            "x"			 , length,
            "islocal"    , true,
            "easetype"   , iTween.EaseType.linear
        }).Play(delegate()
        {
            DidFinishExpIncreasing();
        });

    }



    /// <summary>
    /// Stops the tween, sets the bounds around the monster's final level and draws the bar at the
    /// final exp; the level-up effect plays only when the displayed level was behind.
    /// </summary>
    public void SkipExpIncreasing()
    {
        if (expIncreasingAnimation != null)
        {
            expIncreasingAnimation.Stop();
        }

        currentLevelExp = MonsterManager.GetInstance().GetExpForLevel(monsterArchetype.mTNLTableID, _newMonsterData.mLevel);
        nextLevelExp = MonsterManager.GetInstance().GetExpForLevel(monsterArchetype.mTNLTableID, _newMonsterData.mLevel + 1);

        SetExpBarLength(newExp);

        if (currentLevel < _newMonsterData.mLevel)
        {
            currentLevel = _newMonsterData.mLevel;
            levelLabel.Text = string.Format("LV {0}", currentLevel < maxLevel ? currentLevel.ToString() : "MAX");
            ShowLevelUp();
        }
    }

    #endregion

    #region Private
    /// <summary>
    /// Commits the tweened value. On reaching the threshold it raises the level and shows the
    /// level-up; if exp remains below max level, it moves the bounds up one level, redraws the bar
    /// empty and starts the next tween. In every other case it reports completion.
    /// </summary>
    private void DidFinishExpIncreasing()
    {

        currentExp = Mathf.Min(newExp, nextLevelExp);

        SetExpBarLength(currentExp);

        if (currentExp >= nextLevelExp)
        {
            currentLevel++;
            levelLabel.Text = string.Format("LV {0}", currentLevel < maxLevel ? currentLevel.ToString() : "MAX");

            ShowLevelUp();

            if (currentLevel < maxLevel && currentExp < newExp)
            {
                currentLevelExp = nextLevelExp;
                nextLevelExp = MonsterManager.GetInstance().GetExpForLevel(monsterArchetype.mTNLTableID, currentLevel + 1);
                SetExpBarLength(currentExp, true);
                StartExpIncreasing(Mathf.Min(newExp, nextLevelExp));
            }
            else
            {
                if (didFinishDelegate != null)
                {
                    didFinishDelegate();
                }
            }
        }
        else
        {
            if (didFinishDelegate != null)
            {
                didFinishDelegate();
            }
        }
    }

    private float GetExpBarLength(int exp, bool alignsMin = false)
    {
        return expBarLength * ExpRateAgainstNextLevelExp(exp, alignsMin);
    }

    private void SetExpBarLength(int exp, bool alignsMin = false)
    {
        expBar.transform.localScale = new Vector3(GetExpBarLength(exp, alignsMin), expBar.transform.localScale.y, expBar.transform.localScale.z);
    }

    /// <summary>
    /// Fraction of the current level reached; for example, 170 between 100 and 200 gives 0.7. When
    /// the bounds are equal or exp is at or below the level start, it returns 0 with alignsMin and
    /// 1 without.
    /// </summary>
    private float ExpRateAgainstNextLevelExp(int exp, bool alignsMin = false)
    {
        return
            (nextLevelExp <= currentLevelExp) || (exp <= currentLevelExp) ?
        (alignsMin ? 0.0f : 1.0f) :
        (float)(exp - currentLevelExp) / (float)(nextLevelExp - currentLevelExp);
    }

	/// <summary>
	/// Resets the level-up tweeners so the effect replays each time. It logs a FiveRocks event with
	/// the labyrinth region, name and id and the monster id and name, then activates the effect.
	/// </summary>
	private void ShowLevelUp()
	{
	    if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("RankUp");
		}

        foreach (var tweener in levelUp.GetComponentsInChildren<UITweener>(true))
        {
            tweener.Reset();
        }

        MonsterArchetype m = MonsterManager.GetInstance().GetMonsterArchetypeFromID( baseMonsterData.mID );

        JSONLabyrinthData labyrinthData = Labyrinth.GetInstance().mJSONLabyrinthData;
        FiveRocksUnity.FiveRocks.TrackEvent(
             "アセット",
             "モンスターレベルアップ",
             labyrinthData.region_id + ":" +
             labyrinthData.name + ":" +
             labyrinthData.id,
             baseMonsterData.mID + ":" +
             m.mName);

        levelUp.SetActive(true);
    }

    private void DidShowLevelUp()
    {
        levelUp.SetActive(false);
    }
    #endregion

    #region Event handler
    /// <summary>
    /// Forwards a long press on the card, passing this slot so the listener knows which reward was
    /// pressed.
    /// </summary>
    private void MonsterCardDidPressLong(MonsterCard sender)
    {
        if (didPressLongDelegate != null)
        {
            didPressLongDelegate(this);
        }
    }
	#endregion

}
