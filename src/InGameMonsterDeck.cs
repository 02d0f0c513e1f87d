/*
 * Drives the deck of monster slots during play. It rotates the slots so that the one at a chosen
 * index sits on pivot 0, plays a rise-and-fade attack tween on one card, and shows or hides the
 * boost, skill and icon UI around those moves. activeSlotIndex is the shared state:
 * ActivateSlotAtIndex changes it, and ShowUIsForActiveSlot and the skill handler read it. Each new
 * activation or attack first stops any running attackAnimation or slotActivatingAnimation, so only
 * one of each is alive. OnDestroy stops those still running.
 */
using UnityEngine;
using System;

public class InGameMonsterDeck : MonsterDeck
{
    /** Member variables */

    // Inspector
    [SerializeField] float attackAnimationDelay = 0.5f;
    /// <summary>
    /// With attackAnimationDelay, these fields set the attack sequence. With the defaults it waits
    /// 0.5 s, rises to attackAnimationOffset while fading for 0.3 s, holds for 2.0 s, then returns
    /// for 0.3 s, about 3.1 s in all.
    /// </summary>
    [SerializeField] float attackAnimationDuration = 0.3f;
    [SerializeField] Vector3 attackAnimationOffset = new Vector3(0.0f, 100.0f, 0.0f);
    [SerializeField] float attackAnimationWaitDuration = 2.0f;
    /// <summary>
    /// Optional, like the two icons; each method that touches them checks for null first.
    /// </summary>
    [SerializeField] MonsterDeckBoostIndicator boostIndicator;
    [SerializeField] GameObject leaderIcon;
    [SerializeField] GameObject botIcon;
    [SerializeField] UseSkillButton useSkillButton;
    
    // Internal
    int activeSlotIndex;
    /// <summary>
    /// Holds the running attack sequence, or null; it is cleared in its completion callback and
    /// wherever it is stopped.
    /// </summary>
    QUABERENAction attackAnimation;
    /// <summary>
    /// Holds the rotation from ActivateSlotAtIndex's animated path, or null once that finishes or
    /// is replaced.
    /// </summary>
    QUABERENActionSequential slotActivatingAnimation;



    /** Lyfecycle methods */

    void Awake()
    {
        // Init is inherited. The icons then start hidden, and nothing in this class turns them
        // back on.
        Init();                
        
        // Internals
        if (leaderIcon != null)
        {
            leaderIcon.SetActive(false);
        }
        
        if (botIcon != null)
        {
            botIcon.SetActive(false);
        }
    }

    void OnDestroy()
    {
        if (attackAnimation != null)
        {
            attackAnimation.Stop();
        }

        if (slotActivatingAnimation != null)
        {
            slotActivatingAnimation.Stop();
        }

        if (switchDeckAnimation != null)
        {
            switchDeckAnimation.Stop();
        }
    }



    /** Public methods */

    public void StopAllAnimations()
    {
        for (int i = 0; i < slots.Count; ++i)
        {
            slots[i].DisableBoostIndicator();
            slots[i].StopActiveAnimation();
        }
    }

    public void EnableBoostIndicator()
    {
        if (boostIndicator != null)
        {
            boostIndicator.gameObject.SetActive(true);
        }
    }

    public void DisableBoostIndicator()
    {
        if (boostIndicator != null)
        {
            boostIndicator.gameObject.SetActive(false);
        }
    }

    public void SetBoostValue(int value, int maxValue, bool animated)
    {
        if (boostIndicator != null)
        {
            if (TopUIEffectController.GetInstance() != null)
            {
                boostIndicator.animationInterval = TopUIEffectController.GetInstance().fogGenerateInterval;
            }
            boostIndicator.SetBoostValue(value, maxValue, animated);
        }
    }

    /// <summary>
    /// Reads activeSlotIndex, so callers must set it first. It refreshes the card's Monster
    /// displays only when the slot has a card carrying a Monster component.
    /// </summary>
    void ShowUIsForActiveSlot()
    {
        MonsterSlot activeSlot = slots[activeSlotIndex];
        activeSlot.StartActiveAnimation();

        MonsterCard activeCard = activeSlot.GetCard();
        if (activeCard != null)
        {
            Monster activeCardMonster = activeCard.GetComponent<Monster>();
            if (activeCardMonster != null)
            {
                activeCardMonster.UpdateBoostIndicator(false);
                activeCardMonster.UpdateSkillStockCount(false);
            }
        }
    }

    /// <summary>
    /// Hides the deck-level UI only; each slot's own boost indicator is left as it is.
    /// </summary>
    void HideUIsForActiveSlot()
    {
        if (leaderIcon != null)
        {
            leaderIcon.SetActive(false);
        }
        
        if (botIcon != null)
        {
            botIcon.SetActive(false);
        }

        DisableUseSkillButton();
        DisableBoostIndicator();
    }

    public void PlayAttackAnimationForCardAtIndex(int index)
    {
        // Cancelling leaves the content wherever the old tween had reached; when the card has
        // content, the new sequence still ends it at local zero and full alpha.
        if (attackAnimation != null)
        {
            attackAnimation.Stop();
            attackAnimation = null;
        }

        DisableUseSkillButton();
        {
            // 念のため

            MonsterSlot slot = slots[index];
            slot.DisableBoostIndicator();
            slot.StopActiveAnimation();
        }

        MonsterCard cardToAnimate = slots[index].GetCard();

        // Without content nothing is animated and attackAnimation stays null, so the slot's boost
        // indicator stays off.
        GameObject cardContent = cardToAnimate.GetContent();
        if (cardContent != null)
        {
            // アニメーション
            float duration = attackAnimationDuration;
            // Targets are local, so the content rises by the offset from its slot and returns to
            // the slot's origin rather than to where it started.
            attackAnimation = QUABERENActionSequential.Action
            (
                QUABERENActionDelay.Action(attackAnimationDelay),
                QUABERENActionSet.Action
                (
                    QUABERENActioniTween.Action(cardContent, "MoveTo", "time", duration, "position", attackAnimationOffset, "islocal", true, "easetype", iTween.EaseType.easeInQuint),
                    QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(cardContent, duration, 0.001f)
                ),
                QUABERENActionDelay.Action(attackAnimationWaitDuration),
                QUABERENActionSet.Action
                (
                    QUABERENActioniTween.Action(cardContent, "MoveTo", "time", duration, "position", Vector3.zero, "islocal", true, "easetype", iTween.EaseType.easeOutQuint),
                    QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(cardContent, duration, 1.0f)
                )
            ).Play(delegate
            {
                // The boost indicator comes back only when the player is not muted, the same check
                // the activation path uses.
                attackAnimation = null;
                if (!Player.GetInstance().mute)
                {
                    MonsterSlot slot = slots[index];
                    slot.EnableBoostIndicator();
                }
            });
        }
    }

    /// <summary>
    /// Lays the slots out so that pivot i holds slot (newIndex + i) mod Count. With 4 slots and
    /// newIndex 2, pivots 0 to 3 hold slots 2, 3, 0, 1. didFinishDelegate runs when the tween ends,
    /// or before returning when not animated.
    /// </summary>
    public void ActivateSlotAtIndex(int newIndex, bool animated, Action didFinishDelegate = null)
    {
        if (slotActivatingAnimation != null)
        {
            slotActivatingAnimation.Stop();
            slotActivatingAnimation = null;
        }

        if (attackAnimation != null)
        {
            attackAnimation.Stop();
            attackAnimation = null;
        }

        // Set before any UI call, since ShowUIsForActiveSlot, including the delayed call, reads
        // it.
        activeSlotIndex = newIndex;
        
        if (animated)
        {
            HideUIsForActiveSlot();

            slotActivatingAnimation = QUABERENActionSequential.Action();
            float duration = 0.5f;
            QUABERENActionSet actionSet = QUABERENActionSet.Action();
            // Starting at -1 handles the slot before newIndex twice. At i = -1 it becomes a
            // leaving copy, and at i = Count - 1 the real slot slides onto the last pivot. With 3
            // slots and newIndex 1, both give slot 0.
            for (int i = -1; i < slots.Count; ++i)
            {
                int slotIndex = (newIndex + i + slots.Count) % slots.Count;
                MonsterSlot slot = slots[slotIndex];
                
                // カード
                MonsterCard card = slot.GetCard();
                // Slots without a card get no tween and keep their position.
                if (card == null)
                {
                    continue;
                }
                

                // アニメーション
                
                if (i == -1)
                {
                    // 親からはみ出さないように一時的に親を親の親に変更

                    GameObject animationCard = Instantiate(cardPrefab) as GameObject;
                    animationCard.transform.parent = slotPivots[0].transform.parent;
                    animationCard.transform.localScale = slotPivots[0].transform.localScale;
                    animationCard.transform.localPosition = slotPivots[0].transform.localPosition;
                    animationCard.transform.localEulerAngles = slotPivots[0].transform.localEulerAngles;
                    
                    // The copy shows the same monster, or a bot card when the original is empty or
                    // a bot.
                    MonsterCard animationCardComponent = animationCard.GetComponent<MonsterCard>();
                    if (!card.IsEmpty() && !card.IsBot())
                    {
                        animationCardComponent.SetMonsterData(card.GetMonsterData());
                    }
                    else
                    {
                        animationCardComponent.SetAsBotCard();
                    }
                    animationCardComponent.HideOverlayLabel();
                    animationCardComponent.EnableRarityIcon(false);

                    // アニメーションするカードは、いったん最後尾スロットのさらに後ろに移動させておく
                    float x = slotPivots[0].transform.localPosition.x - (slotPivots[1].transform.localPosition.x - slotPivots[0].transform.localPosition.x);
                    // The copy ends one pivot spacing beyond pivot 0, at pivot 1's height. With
                    // pivot 0 at x 0 and pivot 1 at x 100, it ends at x -100.
                    float y = slotPivots[1].transform.localPosition.y;
                    // The real slot jumps, unrotated and at unit scale, to one slotInterval past
                    // the last pivot. Its later tween then brings it in from behind the line while
                    // the copy leaves from the front.
                    slot.transform.localScale = Vector3.one;
                    slot.transform.localPosition = slotPivots[slots.Count - 1].transform.localPosition + slotInterval;
                    slot.transform.localEulerAngles = Vector3.zero;
                    if (!Player.GetInstance().mute)
                    {
                        slot.EnableBoostIndicator();
                    }

                    Monster monster = card.GetComponent<Monster>();
                    if (monster != null)
                    {
                        monster.UpdateBoostIndicator(false);
                        monster.UpdateSkillStockCount(false);
                    }
                    
                    // Recentres the content, since an attack tween stopped above may have left it
                    // offset.
                    GameObject animationCardContent = card.GetContent();
                    if (animationCardContent != null)
                    {
                        animationCardContent.transform.localPosition = Vector3.zero;
                    }


                    // actionセットに追加    
                    actionSet.AddAction
                    (
                        QUABERENActionSequential.Action
                        (
                            QUABERENActionSet.Action
                            (
                                QUABERENActioniTween.Action(animationCard, "MoveTo",
                                                       "time", duration,
                                                       "x", x,
                                                       "y", y,
                                                       "islocal", true,
                                                       "easetype", iTween.EaseType.easeOutQuint),
                                QUABERENActionNGUITweenColorAlphaRecursive.Action(animationCard, duration, 1.0f, 0.001f)
                            ),
                            QUABERENActionMethod.Action( delegate {
                                Destroy(animationCard);
                            })
                        )
                    );
                }
                else
                {
                    GameObject slotPivot = slotPivots[i];
                    
                    // actionセットに追加    
                    actionSet.AddAction
                    (
                        QUABERENActioniTween.Action(slot.gameObject, "MoveTo", "time", duration, "position", slotPivot.transform.localPosition, "islocal", true, "easetype", iTween.EaseType.easeOutQuint)
                    );
                    
                    // 最後尾の要素の回転を変える
                    if (i == 0)
                    {
                        // Only the slot landing on pivot 0, the new active one, is rotated.
                        actionSet.AddAction
                        (
                            QUABERENActioniTween.Action(slot.gameObject, "RotateTo", "time", duration, "z", slotPivot.transform.localEulerAngles.z, "islocal", true, "easetype", iTween.EaseType.easeOutQuint)
                        );
                        slot.HideAdditionalAttackIndicator(true);
                    }

                    // 最後の要素だけはみ出ていて不自然なのでアルファでフェード
                    if (i == slots.Count - 1)
                    {
                        actionSet.AddAction
                        (
                            QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(slot.gameObject, duration, 1.0f)
                        );
                    }
                }
            }

            // tweenの開始、終了タイミングに合わせて、UIの表示、非表示
            actionSet.AddAction
            (
                QUABERENActionSequential.Action
                (
                    QUABERENActionDelay.Action(duration / 2),
                    QUABERENActionMethod.Action
                    (
                        delegate {
                            // With the 0.5 s duration this fires 0.25 s in, after
                            // HideUIsForActiveSlot has cleared the UI at the start.
                            ShowUIsForActiveSlot();
                        }
                    )
                )
            );
            
            slotActivatingAnimation.AddAction(actionSet);

            // The reference is cleared before didFinishDelegate runs, so the delegate can start
            // another activation without stopping anything.
            slotActivatingAnimation.Play(delegate ()
            {
                slotActivatingAnimation = null;

                if (didFinishDelegate != null)
                {
                    didFinishDelegate();
                }
            });            
        }
        else
        {
            // Snaps each slot to its pivot at full alpha. Unlike the animated path, slots without
            // a card are placed too, and the UI is not hidden first.
            for (int i = 0; i < slots.Count; ++i)
            {
                int slotIndex = (newIndex + i + slots.Count) % slots.Count;
                MonsterSlot slot = slots[slotIndex];
                GameObject slotPivot = slotPivots[i];

                // スロット自体
                slot.transform.localPosition = slotPivot.transform.localPosition;
                slot.transform.localEulerAngles = slotPivot.transform.localEulerAngles;
                GameUIUtility.SetAlphaRecursively(slot.gameObject, 1.0f);

                if (i == 0)
                {
                    slot.HideAdditionalAttackIndicator(false);
                }
                else
                {
                    slot.StopActiveAnimation();
                }
                
                // activeSlotIndex was set above, so every pass acts on the same new active slot.
                ShowUIsForActiveSlot();
            }

            if (didFinishDelegate != null)
            {
                didFinishDelegate();
            }
        }
    }

    public int GetActiveSlotIndex()
    {
        return activeSlotIndex;
    }

    public void EnableUseSkillButton()
    {
        useSkillButton.Enable(true, true);
    }

    public void DisableUseSkillButton()
    {
        useSkillButton.Enable(false, true);
    }



    /** Delegate methods */

    void DidPressUseSkillButton()
    {
        // Uses the skill of whichever card is active now; the slot must hold a card with a Monster
        // component.
        MonsterCard card = GetCardAtIndex(activeSlotIndex);
        Monster cardMonster = card.GetComponent<Monster>();
        cardMonster.UseSkill();
    }
}
