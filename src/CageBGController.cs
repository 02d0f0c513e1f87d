/*
 * Switches a cage between three child displays (attack, value and buff), forwards value updates to
 * the value display, and fades a background and a separate attack-ratio container. After Awake and
 * after each Show*Display call, exactly one of the three displays is active. Each of the two
 * panels keeps one action handle, which is stopped before a new show or hide starts. Fades run
 * between alpha 0.001 and 1, and a panel is deactivated only once its fade-out ends; Hide also
 * hides the ratio container with the same flag and delay.
 */
using UnityEngine;

using System;

public class CageBGController : MonoBehaviour
{
    public UILabel attackRatio;
    public UILabel cross;

    [SerializeField]
    private GameObject attackRatioContainer;
    [SerializeField]
    private UILabel attackRatioLabel;

    [SerializeField]
    private GameObject background;
    /// <summary>
    /// Background fade or delay started by Show and Hide; it is stopped before either starts
    /// another.
    /// </summary>
    private ABGAction showingAnimation;
    /// <summary>
    /// Separate handle so the ratio container animates independently of the background.
    /// </summary>
    private ABGAction showingAttackRatioAnimation;

    public CageAttackDisplayController attackDisplay;
    public CageValueDisplayController valueDisplay;
    public CageBuffDisplayController buffDisplay;

    /// <summary>
    /// Starts with only the value display active and cleared, until a Show*Display call picks
    /// another mode.
    /// </summary>
    void Awake()
    {
        attackDisplay.gameObject.SetActive(false);
        valueDisplay.gameObject.SetActive(true);
        valueDisplay.ClearValue();
        buffDisplay.gameObject.SetActive(false);
    }

    /// <summary>
    /// Writes val with one decimal to attackRatio, e.g. 2 becomes "2.0", then shows the attack
    /// display; a negative val skips InitRate there.
    /// </summary>
    public void InitRatio(float val)
    {
        attackRatio.text = val.ToString("0.0");
        ShowAttackDisplay(val);
    }

    /// <summary>
    /// The default -1 means no rate: any negative value only switches the attack display on and
    /// leaves its rate untouched. Non-negative values, 0 included, go to InitRate.
    /// </summary>
    public void ShowAttackDisplay(float value = -1.0f)
    {
        attackDisplay.gameObject.SetActive(true);

        if (value >= 0.0f)
            attackDisplay.InitRate(value);

        valueDisplay.gameObject.SetActive(false);
        buffDisplay.gameObject.SetActive(false);
    }

    public void ShowValueDisplay(int value)
    {
        attackDisplay.gameObject.SetActive(false);
        valueDisplay.gameObject.SetActive(true);
        valueDisplay.InitValue(value);
        buffDisplay.gameObject.SetActive(false);
    }

    public void ShowBuffDisplay()
    {
        attackDisplay.gameObject.SetActive(false);
        valueDisplay.gameObject.SetActive(false);
        buffDisplay.gameObject.SetActive(true);
    }

    /// <summary>
    /// An animated call is ignored while the background is already active, but an unanimated one
    /// always runs. didFinishDelegate fires after the fade or delay, or at once when neither
    /// applies.
    /// </summary>
    public void Show(bool animated, float delay = 0.0f, System.Action didFinishDelegate = null)
    {
        if (animated && background.activeSelf)
            return;

        if (showingAnimation != null)
            showingAnimation.Stop();

        background.SetActive(true);

        if (animated)
        {
            // 애니메이션을 재생한다.
            float animationDuration = 0.15f;

            // Alpha starts near zero so the tween rises from invisible; with delay 0.5 the panel
            // stays transparent for 0.5 s, then reaches 1 after 0.15 s more.
            GameUIUtility.SetAlphaRecursively(background, 0.001f);

            showingAnimation = ABGActionSequential.Action(
                ABGActionDelay.Action(delay),
                ABGActionNGUITweenColorAlphaRecursive.ActionTo(background, animationDuration, 1.0f)
            ).Play(() => {
                if (didFinishDelegate != null)
                    didFinishDelegate();
            });
        }
        else
        {
            // A positive delay still defers the alpha reset and callback through a stored delay
            // action, so a later Show or Hide can stop it.
            if (delay > 0.0f)
            {
                showingAnimation = ABGActionDelay.Action(delay).Play(() => {
                    GameUIUtility.SetAlphaRecursively(background, 1.0f);
                    if (didFinishDelegate != null)
                        didFinishDelegate();
                });
            }
            else
            {
                // Alpha is reset here because an earlier fade can leave it at 0.001.
                GameUIUtility.SetAlphaRecursively(background, 1.0f);
                if (didFinishDelegate != null)
                    didFinishDelegate();
            }
        }
    }

    /// <summary>
    /// Mirror of Show: animated calls are ignored when the background is already inactive, and it
    /// is deactivated only when the fade or delay ends, just before the callback.
    /// </summary>
    public void Hide(bool animated, float delay = 0.0f, System.Action didFinishDelegate = null)
    {
        if (animated && !background.activeSelf)
            return;

        if (showingAnimation != null)
            showingAnimation.Stop();

        if (animated)
        {
            // 애니메이션을 재생한다.
            float animationDuration = 0.15f;

            showingAnimation = ABGActionSequential.Action(
                ABGActionDelay.Action(delay),
                ABGActionNGUITweenColorAlphaRecursive.ActionTo(background, animationDuration, 0.001f)
            ).Play(() => {
                background.SetActive(false);
                if (didFinishDelegate != null)
                    didFinishDelegate();
            });
        }
        else
        {
            if (delay > 0.0f)
            {
                showingAnimation = ABGActionDelay.Action(delay).Play(() => {
                    background.SetActive(false);
                    if (didFinishDelegate != null)
                        didFinishDelegate();
                });
            }
            else
            {
                background.SetActive(false);
                if (didFinishDelegate != null)
                    didFinishDelegate();
            }
        }

        // Scheduled immediately rather than after the background finishes, so both panels use the
        // same delay and disappear together.
        HideAttackRatio(animated, delay);
    }

    /// <summary>
    /// These four methods pass straight to valueDisplay, so its rules, such as ShowForElement
    /// ignoring an already active display, apply unchanged.
    /// </summary>
    public void ShowValueForElement(Element element, bool animated, System.Action didFinishDelegate = null)
    {
        this.valueDisplay.ShowForElement(element, animated, didFinishDelegate);
    }

    public void HideValue(bool animated, System.Action didFinishDelegate = null)
    {
        this.valueDisplay.Hide(animated, didFinishDelegate);
    }

    public void SetValueForElement(int value, Element element, bool animated, bool withEffect = true)
    {
        this.valueDisplay.SetValueForElement(value, element, animated, withEffect);
    }

    public void ClearValue()
    {
        this.valueDisplay.ClearValue();
    }

    /// <summary>
    /// Puts one decimal after an x, e.g. 1.5 gives "x1.5"; the public attackRatio label is not
    /// touched here.
    /// </summary>
    public void SetAttackRatio(float attackRatio)
    {
        this.attackRatioLabel.text = string.Format("x{0:0.0}", attackRatio);
    }

    /// <summary>
    /// An already active container returns at once, so repeat calls never restart the fade.
    /// </summary>
    public void ShowAttackRatio(bool animated, float delay = 0.0f)
    {
        if (this.attackRatioContainer.activeSelf)
            return;

        if (this.showingAttackRatioAnimation != null)
            this.showingAttackRatioAnimation.Stop();

        this.attackRatioContainer.SetActive(true);

        if (animated)
        {
            // 애니메이션을 재생한다.
            float animationDuration = 0.15f;

            GameUIUtility.SetAlphaRecursively(attackRatioContainer, 0.001f);

            this.showingAttackRatioAnimation = ABGActionSequential.Action(
                ABGActionDelay.Action(delay),
                ABGActionNGUITweenColorAlphaRecursive.ActionTo(attackRatioContainer, animationDuration, 1.0f)
            ).Play();
        }
        else
        {
            // The container is already active at this point; only the alpha reset to 1 goes
            // through the delay action, even when delay is 0.
            this.showingAttackRatioAnimation = ABGActionDelay.Action(delay).Play(() => {
                GameUIUtility.SetAlphaRecursively(attackRatioContainer, 1.0f);
            });
        }
    }

    /// <summary>
    /// Returns if the container is already inactive. Both branches deactivate it only from the
    /// completion callback, so it stays active through the delay and fade.
    /// </summary>
    public void HideAttackRatio(bool animated, float delay = 0.0f)
    {
        if (!this.attackRatioContainer.activeSelf)
            return;

        if (this.showingAttackRatioAnimation != null)
            this.showingAttackRatioAnimation.Stop();

        if (animated)
        {
            float animationDuration = 0.15f;

            this.showingAttackRatioAnimation = ABGActionSequential.Action(
                ABGActionDelay.Action(delay),
                ABGActionNGUITweenColorAlphaRecursive.ActionTo(attackRatioContainer, animationDuration, 0.001f)
            ).Play(() => {
                this.attackRatioContainer.SetActive(false);
            });
        }
        else
        {
            this.showingAttackRatioAnimation = ABGActionDelay.Action(delay).Play(() => {
                this.attackRatioContainer.SetActive(false);
            });
        }
    }
}
