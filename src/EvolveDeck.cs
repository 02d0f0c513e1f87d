/*
 * Drives a deck screen for fusing or evolving a monster: slot 0 holds the base card and the other
 * slots hold fusees, while two status indicators show the base monster and the predicted result. A
 * shared gauge (a bar, a delta bar and two digit indicators) shows either experience toward the
 * next level or evolution points toward the next evolution, depending on which Set*Current* method
 * was called last. The matching Set*Delta* call then adds a gain on top of that state, so the
 * Current call must come first. Show and hide methods fade panels with cancellable actions, and a
 * flag recorded by the base-status methods decides how the fusee slots hide.
 */
using UnityEngine;
using System;

public class EvolveDeck : MonsterDeck
{
  /// <summary>
  /// Invoked by DidPressRemoveButton when it is assigned; left null, a press does nothing.
  /// </summary>
  public Action didPressRemoveButtonDelegate;

  [SerializeField]
  private GameObject    baseSlotPrefab;

  [SerializeField]
  private FusionMonsterStatusIndicator  baseMosnterStatusIndicator;

  [SerializeField]
  private FusionMonsterStatusIndicator  resultMosnterStatusIndicator;

  [SerializeField]
  private UISysFontLabel  baseMonsterTextLabel;

  [SerializeField]
  private GameObject      baseMonsterMessage;

  [SerializeField]
  private GameObject      removeButton;

  [SerializeField]
  private GameObject      fuseeContainer;

  [SerializeField]
  private UISysFontLabel  fuseeTextLabel;

  [SerializeField]
  private GameObject      fuseeMaterialMessage;

  [SerializeField]
  private GameObject      fuseeSlots;

  [SerializeField]
  private GameObject      fuseeSlotBGs;

  /// <summary>
  /// Full gauge width in local scale units; a gauge rate of 1.0 gives this width.
  /// </summary>
  [SerializeField]
  private float           expBarLength = 100.0f;

  [SerializeField]
  private UISysFontLabel  expCaptionLabel;
  
  [SerializeField]
  private GameUIDigitIndicatorController expIndicator;

  [SerializeField]
  private GameUIDigitIndicatorController expDeltaIndicator;

  [SerializeField]
  private GameObject      expBar;

  [SerializeField]
  private GameObject      expDeltaBar;

  [SerializeField]
  private GameUIDigitIndicatorController requiredGoldIndicator;

  [SerializeField]
  private Color               requiredGoldColor = Color.white;
  
  [SerializeField]
  private Color               notEnoughGoldColor = Color.red;

  /// <summary>
  /// Growth table ID of the base card's archetype, reused by SetFusionResultDeltaExp to look up
  /// level thresholds.
  /// </summary>
  private string    tableID;
  private int       currentLevel;
  private int       maxLevel;
  /// <summary>
  /// Holds experience in fusion mode and evolution points in evolution mode; newExp is this plus
  /// the last delta.
  /// </summary>
  private int       currentExp;
  private int       newExp;
  private int       currentLevelExp;    // このレベルになった時の経験値
  private int       nextLevelExp;       // 次のレベルに上がるのに必要な経験値

  private ABGAction    showingBaseMonsterStatusAnimation;
  private ABGAction    showingFuseeSlotsAnimation;
  private ABGAction    gaugeAnimation;
  /// <summary>
  /// Set by Show/HideBaseMonsterStatus and read by HideFuseeSlots to decide whether the material
  /// message stays visible.
  /// </summary>
  private bool         isShowBaseMonsterIndicator;

  /// <summary>
  /// Starts with both panels hidden instantly, so neither shows before it is asked for.
  /// </summary>
  void Start()
  {
    HideFuseeSlots(false);
    HideBaseMonsterStatus(false);
  }

  /// <summary>
  /// While the remaining-exp indicator animates, its value is the amount still needed, so
  /// nextLevelExp minus it is the exp reached, which the delta bar follows each frame; the gold
  /// label colour is also re-checked as the gold count moves.
  /// </summary>
  void Update()
  {
    if( expIndicator.IsInProgress() ) {
      SetExpDeltaBarLength( nextLevelExp - (int)expIndicator.GetCurrentValue(), true );
    }
    
    if( requiredGoldIndicator.IsInProgress() ) {
      UpdateRequiredGoldColor();
    }
  }

  /// <summary>
  /// Panels are reset only after the base hide completes, and the caller's callback runs after that
  /// reset.
  /// </summary>
  public override void Hide( bool animated, Action didFinishDelegate = null )
  {
    base.Hide( animated, delegate
               {
                 HideFuseeSlots(false);
                 HideBaseMonsterStatus(false);
                 
                 if (didFinishDelegate != null)
                 {
                   didFinishDelegate();
                 }
               });
  }

  /// <summary>
  /// Index 0 uses the base slot prefab and all others the normal prefab; each slot is parented to
  /// its pivot with unit scale and zero offset and appended to slots, so calls are expected in
  /// index order for slots[index] to line up.
  /// </summary>
  protected override MonsterSlot CreateSlotAtIndex( int index )
  {
    GameObject prefab = (index == 0) ? baseSlotPrefab : slotPrefab;
    
    GameObject slotObject = Instantiate(prefab) as GameObject;
    slotObject.name = string.Format("{0}_{1}", slotPrefix, index + 1);
    slotObject.transform.parent = slotPivots[index].transform;
    slotObject.transform.localScale = Vector3.one;
    slotObject.transform.localPosition = Vector3.zero;
    
    MonsterSlot monsterSlot = slotObject.GetComponent<MonsterSlot>();
    monsterSlot.SetIndex(index);
    
    slots.Add(monsterSlot);
    
    return monsterSlot;
  }

  /// <summary>
  /// True only when slot 0 holds a card whose UID equals monsterUID; false when there are no slots
  /// or slot 0 is empty.
  /// </summary>
  public bool IsBaseCardSet( string monsterUID )
  {
      if (slots.Count >= 1)
      {
          MonsterCard monsterCard = slots[0].GetCard();
          if (monsterCard != null && monsterCard.GetMonsterUID() == monsterUID)
              return true;
      }
      
      return false;
  }
  
  public bool IsBaseCardSet()
  {
      if (slots.Count >= 1)
          return slots[0].GetCard() != null;
      
      return false;
  }

  /// <summary>
  /// Looks only at the first occupied fusee slot (index 1 and up) and returns whether that card is
  /// a monster; later slots are not checked.
  /// </summary>
  public bool IsMonsterCardSet()
  {
    for (int index = 1; index < slots.Count; index++)
    {
      MonsterCard monsterCard = slots[index].GetCard();
      if (monsterCard != null)
      {
        return monsterCard.IsMonster();
      }
    }
    
    return false;
  }

  /// <summary>
  /// Same scan as IsMonsterCardSet, but answers whether the first occupied fusee is a material.
  /// </summary>
  public bool IsMaterialCardSet()
  {
    for (int index = 1; index < slots.Count; index++)
    {
      MonsterCard monsterCard = slots[index].GetCard();
      if (monsterCard != null)
      {
        return monsterCard.IsMaterial();
      }
    }
    
    return false;
  }

  /// <summary>
  /// Fusion preview: the result starts as a copy of the base data, and the gauge is built from its
  /// experience, which reads the archetype of the card already in slot 0.
  /// </summary>
  public void SetBaseMonsterData( MonsterData monsterData )
  {
    baseMosnterStatusIndicator.SetMonsterData(monsterData);
    resultMosnterStatusIndicator.SetMonsterData(monsterData);

    resultMosnterStatusIndicator.CreateMonsterCard(monsterData);
    
    SetEvolveResultCurrentExp(monsterData.mExperience);
  }
  
  /// <summary>
  /// Evolution preview: the result is a fresh MonsterData of the next evolution keeping the active
  /// skill level; if the archetype has no next evolution, only the base indicator is updated and
  /// the gauge is left unchanged.
  /// </summary>
  public void SetEvolutionMonsterData( MonsterData monsterData )
  {
    baseMosnterStatusIndicator.SetMonsterData(monsterData);
    
    MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterData.mID);
    if( monsterArchetype.mNextEvolutionID != null ) {
      MonsterData resultMonsterData = new MonsterData( monsterArchetype.mNextEvolutionID );
      resultMonsterData.mActiveSkillLevel = monsterData.mActiveSkillLevel;

      resultMosnterStatusIndicator.SetMonsterData(resultMonsterData);
      resultMosnterStatusIndicator.CreateMonsterCard(resultMonsterData);

      SetEvolutionResultCurrentEvo(monsterData.mEvolutionPoints);
    } else {
      Debug.Log("SetEvolutionMonsterData() : monsterArchetype.mNextEvolutionID == null");
    }
  }

  /// <summary>
  /// Derives level and thresholds by walking the growth table up from level 1. Example: thresholds
  /// of 100 for level 2 and 250 for level 3 with exp 180 step to level 2 (currentLevelExp 100),
  /// then stop at nextLevelExp 250; the indicator shows 70 remaining and the bar rate is
  /// (180-100)/(250-100)=0.53.
  /// </summary>
  public void SetEvolveResultCurrentExp( int value )
  {
    currentExp = value;
    
    currentLevel = 1;
    maxLevel = currentLevel;
    currentLevelExp = 0;
    nextLevelExp = 0;
    // With no base card the state stays at level 1 with both thresholds 0, so the indicator shows
    // 0 and the bar collapses to zero length.
    MonsterCard baseCard = GetCardAtIndex(0);
    if (baseCard != null)
    {
      string monsterID = baseCard.GetMonsterID();
      MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterID);
      
      maxLevel = monsterArchetype.mMaxLevel;

      tableID = monsterArchetype.mTNLTableID;

      // The condition assigns nextLevelExp before comparing, so on exit it holds the first
      // threshold not yet reached. If the walk stops at maxLevel, nextLevelExp equals
      // currentLevelExp, and the rate falls back to 0 with alignsMin.
      while (currentLevel < maxLevel && currentExp >= (nextLevelExp = MonsterManager.GetInstance().GetExpForLevel(tableID, currentLevel + 1))) {
        currentLevel ++;
        currentLevelExp = nextLevelExp;
      }
    }      
    
    expCaptionLabel.Text = "経験値";
    expIndicator.labelFormat = "{0:#,0}";
    expIndicator.SetValue( Mathf.Max( nextLevelExp - currentExp, 0 ) );
    SetExpBarLength( currentExp, true );
    SetExpDeltaBarLength( currentExp, true );
  }

  /// <summary>
  /// Running progress is stopped first so the new targets replace any earlier animation rather than
  /// racing it.
  /// </summary>
  public void SetFusionResultDeltaExp( int value, bool animated )
  {
    if (expIndicator.IsInProgress())
    {
        expIndicator.StopProgress();
    }
    if (expDeltaIndicator.IsInProgress())
    {
        expDeltaIndicator.StopProgress();
    }
    
    // Predicts the level after the gain. Example: exp 180 plus 50 is 230, which stays below 250,
    // so the level stays 2 and the remaining count becomes 20. The remaining count is measured
    // against the current nextLevelExp, not the new level's threshold.
    newExp = currentExp + value;

    int newLevel = currentLevel;
    while (newLevel < maxLevel && newExp >= MonsterManager.GetInstance().GetExpForLevel(tableID, newLevel + 1))
    {
      newLevel ++;
    }
    int deltaNextLevelExp = Mathf.Max( nextLevelExp - newExp, 0 );

    // When animated, the bars follow the indicator through Update and the finish callbacks instead
    // of being set here.
    if (animated)
    {
      StartExpIncreasing( deltaNextLevelExp );
      StartExpDeltaIncreasing( value );
    }
    else
    {
      SetExpDeltaBarLength(newExp, true);
      expIndicator.SetValue( deltaNextLevelExp );
      expDeltaIndicator.SetValue(value);
    }

    // The predicted HP and ATK come from the slot 0 card's data at the new level and are pushed to
    // the result indicator.
    MonsterCard resultCard = GetCardAtIndex(0);
    if (resultCard != null)
    {
      MonsterData resultMonsterData = resultCard.GetMonsterData();
      int resultHP = resultMonsterData.GetHealth(newLevel, true);
      int resultATK = resultMonsterData.GetAttack(newLevel, true);
      resultMosnterStatusIndicator.UpdateMonsterData(newLevel, newExp, resultHP, resultATK, true);
    }
  }
  
  /// <summary>
  /// Reuses the exp fields for evolution points: the range runs from 0 to the archetype's required
  /// points. Level and table fields are left untouched, so the fusion delta math is meaningless in
  /// this mode.
  /// </summary>
  public void SetEvolutionResultCurrentEvo( int value )
  {
    currentExp = value;
    
    currentLevelExp = 0;
    nextLevelExp = 0;
    MonsterCard baseCard = GetCardAtIndex(0);
    if (baseCard != null)
    {
      string monsterID = baseCard.GetMonsterID();
      MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterID);
      
      nextLevelExp = monsterArchetype.mEvolutionPointsRequired;
    }      
    
    expCaptionLabel.Text = "進化ポイント";
    expIndicator.labelFormat = "{0:#,0}";
    expIndicator.SetValue( Mathf.Max( nextLevelExp - currentExp, 0 ) );
    SetExpBarLength( currentExp, true );
    SetExpDeltaBarLength( currentExp, true );
  }
  
  /// <summary>
  /// Same flow as SetFusionResultDeltaExp without the level walk or the status update; e.g. 30 of
  /// 50 points plus 10 leaves 10 remaining.
  /// </summary>
  public void SetEvolutionResultDeltaEvo( int value, bool animated )
  {
    if (expIndicator.IsInProgress())
    {
        expIndicator.StopProgress();
    }
    if (expDeltaIndicator.IsInProgress())
    {
        expDeltaIndicator.StopProgress();
    }
    
    newExp = currentExp + value;
    
    int deltaNextLevelExp = Mathf.Max( nextLevelExp - newExp, 0 );

    if (animated)
    {
      StartExpIncreasing( deltaNextLevelExp );
      StartExpDeltaIncreasing( value );
    }
    else
    {
      SetExpDeltaBarLength(newExp, true);
      expIndicator.SetValue( deltaNextLevelExp );
      expDeltaIndicator.SetValue(value);
    }
  }
  
  /// <summary>
  /// The indicator counts remaining exp toward toValue over 0.3 s, and its finish callback fixes
  /// the final delta bar length.
  /// </summary>
  private void StartExpIncreasing( int toValue )
  {
    float animationTime = 0.3f;
    
    expIndicator.didFinishDelegate = delegate
    {
      DidFinishExpIncreasing();
    };
    expIndicator.StartProgress( animationTime, toValue );
  }
  
  /// <summary>
  /// When the remaining count rose rather than fell, alignsMin is true so an out-of-range rate
  /// gives an empty delta bar instead of a full one.
  /// </summary>
  private void DidFinishExpIncreasing()
  {
    SetExpDeltaBarLength( nextLevelExp - (int)expIndicator.GetCurrentValue(), (expIndicator.GetCurrentValue() > expIndicator.GetFromValue()) );
  }
  
  private float GetExpBarLength( int exp, bool alignsMin = false )
  {
    return expBarLength * ExpRateAgainstNextLevelExp( exp, alignsMin );
  }
  
  /// <summary>
  /// Only the x scale changes; the bar's width is its scale.
  /// </summary>
  private void SetExpBarLength( int exp, bool alignsMin = false )
  {
    expBar.transform.localScale = new Vector3( GetExpBarLength(exp, alignsMin), expBar.transform.localScale.y, expBar.transform.localScale.z );
  }
  
  /// <summary>
  /// Its finish also calls DidFinishExpIncreasing, which reads expIndicator, so whichever indicator
  /// finishes last sets the final bar.
  /// </summary>
  private void StartExpDeltaIncreasing( int toValue )
  {
    float animationTime = 0.3f;

    expDeltaIndicator.didFinishDelegate = delegate
    {
      DidFinishExpIncreasing();
    };
    expDeltaIndicator.StartProgress( animationTime, toValue );
  }
  
  /// <summary>
  /// The delta bar starts at the right end of the exp bar and spans from there up to exp clamped to
  /// nextLevelExp, so it shows only the gain and never runs past the gauge.
  /// </summary>
  private void SetExpDeltaBarLength( int exp, bool alignsMin = false )
  {
    expDeltaBar.transform.localPosition = new Vector3( expBar.transform.localPosition.x + expBar.transform.localScale.x, expDeltaBar.transform.localPosition.y, expDeltaBar.transform.localPosition.z );
    expDeltaBar.transform.localScale = new Vector3( GetExpBarLength( Mathf.Min(exp, nextLevelExp), alignsMin ) - expBar.transform.localScale.x, expBar.transform.localScale.y, expBar.transform.localScale.z );
  }
  
  /// <summary>
  /// Fraction of the current level range reached. When the range is empty or exp is at or below its
  /// start, it returns 0 with alignsMin and 1 without; values above nextLevelExp are not clamped
  /// here.
  /// </summary>
  private float ExpRateAgainstNextLevelExp( int exp, bool alignsMin = false )
  {
    return (nextLevelExp > currentLevelExp && exp > currentLevelExp) ? (float)(exp - currentLevelExp) / (float)(nextLevelExp - currentLevelExp) : alignsMin ? 0.0f : 1.0f;
  }

  /// <summary>
  /// Stops any running fade first so two tweens never fight over the same alpha. Objects are
  /// activated before fading in from 0.001, and the base prompt message is only deactivated once it
  /// has faded out.
  /// </summary>
  public void ShowBaseMonsterStatus( bool animated, Action didFinishDelegate = null )
  {
    isShowBaseMonsterIndicator = true;

    if (showingBaseMonsterStatusAnimation != null)
    {
      showingBaseMonsterStatusAnimation.Stop();
    }
    
    baseMosnterStatusIndicator.gameObject.SetActive(true);
    fuseeMaterialMessage.SetActive(true);
    resultMosnterStatusIndicator.gameObject.SetActive(true);
    removeButton.SetActive(true);

    if( animated ) {
      float animationTime = 0.3f;
      showingBaseMonsterStatusAnimation = ABGActionSet.Action
        (
          ABGActionNGUITweenColorAlphaRecursive.ActionTo( baseMonsterMessage, animationTime, 0.001f ),
          ABGActionNGUITweenColorAlphaRecursive.ActionTo( fuseeMaterialMessage, animationTime, 1.0f ),
          ABGActionNGUITweenColorAlphaRecursive.Action( baseMosnterStatusIndicator.gameObject, animationTime, 0.001f, 1.0f ),
          ABGActionNGUITweenColorAlphaRecursive.Action( resultMosnterStatusIndicator.gameObject, animationTime, 0.001f, 1.0f ),
          ABGActionNGUITweenColorAlphaRecursive.Action( removeButton, animationTime, 0.001f, 1.0f )
          ).Play
        ( delegate
          {
            baseMonsterMessage.SetActive(false);
            if( didFinishDelegate != null ) {
              didFinishDelegate();
            }
          });
    }else {
      baseMonsterMessage.SetActive(false);
      GameUIUtility.SetAlphaRecursively( baseMosnterStatusIndicator.gameObject, 1.0f );
      GameUIUtility.SetAlphaRecursively( resultMosnterStatusIndicator.gameObject, 1.0f );
      GameUIUtility.SetAlphaRecursively( removeButton, 1.0f );
      GameUIUtility.SetAlphaRecursively( fuseeMaterialMessage, 1.0f );
      fuseeMaterialMessage.SetActive(true);
      if( didFinishDelegate != null ) {
        didFinishDelegate();
      }
    }
  }

  /// <summary>
  /// Mirrors ShowBaseMonsterStatus: the prompt is activated before fading in, and the indicators
  /// and remove button are only deactivated after they fade out.
  /// </summary>
  public void HideBaseMonsterStatus( bool animated, Action didFinishDelegate = null )
  {
    isShowBaseMonsterIndicator = false;

    if (showingBaseMonsterStatusAnimation != null)
    {
      showingBaseMonsterStatusAnimation.Stop();
    }
    
    baseMonsterMessage.SetActive(true);

    if( animated ) {
      float animationTime = 0.3f;
      showingBaseMonsterStatusAnimation = ABGActionSet.Action
        (
          ABGActionNGUITweenColorAlphaRecursive.ActionTo( baseMosnterStatusIndicator.gameObject, animationTime, 0.001f ),
          ABGActionNGUITweenColorAlphaRecursive.ActionTo( resultMosnterStatusIndicator.gameObject, animationTime, 0.001f ),
          ABGActionNGUITweenColorAlphaRecursive.ActionTo( removeButton.gameObject, animationTime, 0.001f ),
          ABGActionNGUITweenColorAlphaRecursive.Action( baseMonsterMessage, animationTime, 0.001f, 1.0f )
          ).Play
        ( delegate
          {
            baseMosnterStatusIndicator.gameObject.SetActive(false);
            resultMosnterStatusIndicator.gameObject.SetActive(false);
            removeButton.SetActive(false);
            if( didFinishDelegate != null ) {
              didFinishDelegate();
            }
          });
    } else {
      baseMosnterStatusIndicator.gameObject.SetActive(false);
      resultMosnterStatusIndicator.gameObject.SetActive(false);
      removeButton.SetActive(false);
      // The instant path also makes the material message near-transparent, which the animated path
      // leaves as it was.
      GameUIUtility.SetAlphaRecursively( baseMonsterMessage, 1.0f );
      GameUIUtility.SetAlphaRecursively( fuseeMaterialMessage, 0.001f );
      if( didFinishDelegate != null ) {
        didFinishDelegate();
      }
    }
  }

  public void SetFuseeText( string text )
  {
    fuseeTextLabel.Text = text;
  }

  /// <summary>
  /// Shares showingFuseeSlotsAnimation with HideFuseeSlots, so a show cancels a pending hide and
  /// the reverse. The slots appear at once, while the material message fades out and is then
  /// deactivated.
  /// </summary>
  public void ShowFuseeSlots( bool animated, Action didFinishDelegate = null )
  {
    if (showingFuseeSlotsAnimation != null)
    {
      showingFuseeSlotsAnimation.Stop();
    }
    
    fuseeSlots.SetActive(true);

    if( animated ) {
      float animationTime = 0.3f;
      showingFuseeSlotsAnimation = ABGActionSet.Action
        (
          ABGActionNGUITweenColorAlphaRecursive.ActionTo( fuseeMaterialMessage, animationTime, 0.001f )
          ).Play
        ( delegate
          {
            fuseeMaterialMessage.SetActive(false);
            if( didFinishDelegate != null ) {
              didFinishDelegate();
            }
          });
    }else {
      fuseeMaterialMessage.SetActive(false);
      if( didFinishDelegate != null ) {
        didFinishDelegate();
      }
    }
  }

  public void HideFuseeSlots( bool animated, Action didFinishDelegate = null )
  {
    if (showingFuseeSlotsAnimation != null)
    {
      showingFuseeSlotsAnimation.Stop();
    }

    // If the base status is showing, the material message returns to full alpha and stays active;
    // otherwise it fades and is deactivated once the slots are hidden.
    float toAlpha = isShowBaseMonsterIndicator ? 1.0f : 0.001f;
    if (isShowBaseMonsterIndicator)
        fuseeMaterialMessage.SetActive(true);

    if( animated ) {
      float animationTime = 0.3f;
      showingFuseeSlotsAnimation = ABGActionSequential.Action
        (
          ABGActionNGUITweenColorAlphaRecursive.ActionTo( fuseeMaterialMessage, animationTime, toAlpha )
          );
      showingFuseeSlotsAnimation.Play
        ( delegate
          {
            fuseeSlots.gameObject.SetActive(false);
            if (!isShowBaseMonsterIndicator)
                fuseeMaterialMessage.SetActive(false);
            if( didFinishDelegate != null ) {
              didFinishDelegate();
            }
          });
    } else {
      fuseeSlots.gameObject.SetActive(false);
      GameUIUtility.SetAlphaRecursively( fuseeMaterialMessage, toAlpha );
      fuseeMaterialMessage.SetActive(isShowBaseMonsterIndicator);
      if( didFinishDelegate != null ) {
        didFinishDelegate();
      }
    }
  }

  /// <summary>
  /// The label turns notEnoughGoldColor while the displayed amount exceeds the current profile's
  /// money, and requiredGoldColor otherwise; without a child UILabel nothing changes.
  /// </summary>
  private void UpdateRequiredGoldColor()
  {
      UILabel label = requiredGoldIndicator.GetComponentInChildren<UILabel>();
      if (label != null)
      {
          if (requiredGoldIndicator.GetCurrentValue() > ProfileManager.GetInstance().currentProfile.money)
          {
              label.color = notEnoughGoldColor;
          }
          else
          {
              label.color = requiredGoldColor;
          }
      }
  }
  
  /// <summary>
  /// Stopping the current progress first lets a new target replace one still animating.
  /// </summary>
  public void SetRequiredGold(int value, bool animated)
  {
      if (requiredGoldIndicator.IsInProgress())
      {
          requiredGoldIndicator.StopProgress();
      }
      
      if (animated)
      {
          StartRequiredGoldIncreasing(value);
      }
      else
      {
          requiredGoldIndicator.SetValue (value);
          UpdateRequiredGoldColor();
      }
  }
  
  /// <summary>
  /// The colour is re-checked every frame by Update during the count and once more here on finish,
  /// so it matches the final value.
  /// </summary>
  private void StartRequiredGoldIncreasing(int toValue)
  {
      float animationTime = 0.3f;
      
      requiredGoldIndicator.didFinishDelegate = delegate
      {
          DidFinishRequiredGoldIncreasing();
      };
      requiredGoldIndicator.StartProgress( animationTime, toValue );
  }
  
  private void DidFinishRequiredGoldIncreasing()
  {
      UpdateRequiredGoldColor();
  }

  /// <summary>
  /// Forwards the press to didPressRemoveButtonDelegate when one is assigned.
  /// </summary>
  private void DidPressRemoveButton()
  {
    if( didPressRemoveButtonDelegate != null ) {
      didPressRemoveButtonDelegate();
    }
  }
}
