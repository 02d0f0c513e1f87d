/*
 * Shows a number in an element's colour and animates changes to it. SetValueForElement first stops
 * any running value animation and tints the label. It then either plays a pop of the label
 * container (scale up and lift, then back) beside a glitter sprite that rises while fading in and
 * out, or sets the value at once. While animating, the digit indicator counts to the new value
 * over the same duration. ResetEffect restores the scale and the rest position captured in Awake
 * and hides the glitter, and every path through SetValueForElement reaches it. ShowForElement and
 * Hide fade the label and toggle this object's active state.
 */
using UnityEngine;

using System;

public class CageValueDisplayController : MonoBehaviour
{
    /// <summary>
    /// Reassigned in Awake to the first UILabel found under this object, which replaces any
    /// inspector assignment.
    /// </summary>
    public UILabel label;

    [SerializeField]
    private GameObject labelContainer;
    /// <summary>
    /// Total length of the value animation; each half takes half of it, so 0.4 gives two 0.2 s
    /// phases while the digit indicator runs the full 0.4.
    /// </summary>
    [SerializeField]
    private float valueAnimationDuration = 0.4f;
    [SerializeField]
    private float valueAnimationScale = 2.0f;
    /// <summary>
    /// Only y is used: the container rises by this much at the peak of the pop.
    /// </summary>
    [SerializeField]
    private Vector3 valueAnimationOffset = new Vector3(0.0f, 20.0f, 0.0f);

    [SerializeField]
    private GameUIDigitIndicatorController valueIndicator;

    [SerializeField]
    private UISprite glitterSprite;
    /// <summary>
    /// Only y is used: the glitter rises half of it in the first phase and all of it by the end,
    /// e.g. 102 gives +51 then +102.
    /// </summary>
    [SerializeField]
    private Vector3 glitterSpriteAnimationOffset = new Vector3(0.0f, 102.0f, 0.0f);

    /// <summary>
    /// Rest positions captured in Awake; both animations aim relative to them, and ResetEffect
    /// returns the container to its own.
    /// </summary>
    private Vector3 labelContainerOriginalPosition;
    private Vector3 glitterSpriteOriginalPosition;

    /// <summary>
    /// Handle for the running value animation; each SetValueForElement call stops it first.
    /// </summary>
    private ABGAction valueAnimation;

    /// <summary>
    /// Reads both positions before any animation has moved the objects, so later resets return to
    /// where they were when this component woke.
    /// </summary>
    void Awake()
    {
        this.label = this.GetComponentInChildren<UILabel>();

        this.labelContainerOriginalPosition = this.labelContainer.transform.localPosition;
        this.glitterSpriteOriginalPosition = this.glitterSprite.transform.localPosition;
    }

    /// <summary>
    /// Writes the integer as label text only; the digit indicator is not touched, unlike in
    /// SetValueForElement.
    /// </summary>
    public void InitValue(int val)
    {
        this.label.text = val.ToString();
    }

    /// <summary>
    /// value goes to the digit indicator, not to the label text. With animated false the indicator
    /// jumps to value and the pop is cleared. With animated true but withEffect false, only the
    /// counting runs.
    /// </summary>
    public void SetValueForElement(int value, Element element, bool animated, bool withEffect = true)
    {
        if (this.valueAnimation != null)
            this.valueAnimation.Stop();

        this.label.color = MonsterManager.GetColorForElement(element);

        if (animated)
        {
            float animationDuration = valueAnimationDuration;

            if (withEffect)
            {
                // The glitter starts at its rest position and nearly transparent. The set below
                // runs two tracks at once. The label container scales to valueAnimationScale and
                // rises by the offset, then returns to scale 1 and its rest y. Meanwhile the
                // glitter rises half its offset while fading in, then the rest of the offset while
                // fading out. Each phase lasts half of animationDuration.
                this.glitterSprite.gameObject.SetActive(true);
                this.glitterSprite.transform.localPosition = this.glitterSpriteOriginalPosition;
                GameUIUtility.SetAlphaRecursively(this.glitterSprite.gameObject, 0.001f);

                // 패널을 애니메이션한다.
                this.valueAnimation = ABGActionSet.Action(
                    // 라벨 애니메이션
                    ABGActionSequential.Action(
                        ABGActionSet.Action(
                            // 라벨 스케일 애니메이션
                            ABGActioniTween.Action(
                                this.labelContainer,
                                "ScaleTo",
                                "time", animationDuration / 2.0f,
                                "x", this.valueAnimationScale,
                                "y", this.valueAnimationScale,
                                "islocal", true,
                                "easetype", iTween.EaseType.easeOutQuart
                            ),
                            // 라벨 이동 애니메이션 
                            ABGActioniTween.Action(
                                this.labelContainer,
                                "MoveTo",
                                "time", animationDuration / 2.0f,
                                "y", labelContainerOriginalPosition.y + this.valueAnimationOffset.y,
                                "islocal", true,
                                "easetype", iTween.EaseType.easeOutQuart
                            )
                        ),
                        ABGActionSet.Action(
                             // 라벨 스케일 애니메이션
                            ABGActioniTween.Action(
                                this.labelContainer,
                                "ScaleTo",
                                "time", animationDuration / 2.0f,
                                "x", 1.0f,
                                "y", 1.0f,
                                "islocal", true,
                                "easetype", iTween.EaseType.easeInQuart
                            ),
                            // 라벨 이동 애니메이션 
                            ABGActioniTween.Action(
                                this.labelContainer,
                                "MoveTo",
                                "time", animationDuration / 2.0f,
                                "y", labelContainerOriginalPosition.y,
                                "islocal", true,
                                "easetype", iTween.EaseType.easeInQuart
                            )
                        )
                    ),
                    // 반짝이 애니메이션
                    ABGActionSequential.Action(
                        ABGActionSet.Action(
                            // 반짝이 이동 애니메이션
                            ABGActioniTween.Action(
                                this.glitterSprite.gameObject,
                                "MoveTo",
                                "time", animationDuration / 2.0f,
                                "y", glitterSpriteOriginalPosition.y + this.glitterSpriteAnimationOffset.y / 2.0f,
                                "islocal", true,
                                "easetype", iTween.EaseType.easeInQuint
                            ),
                            ABGActionNGUITweenColorAlphaRecursive.ActionTo(this.glitterSprite.gameObject, animationDuration / 2.0f, 1.0f, UITweener.Method.EaseIn)
                        ),
                        ABGActionSet.Action(
                            // 반짝이 이동 애니메이션
                            ABGActioniTween.Action(
                                this.glitterSprite.gameObject,
                                "MoveTo",
                                "time", animationDuration / 2.0f,
                                "y", glitterSpriteOriginalPosition.y + this.glitterSpriteAnimationOffset.y,
                                "islocal", true,
                                "easetype", iTween.EaseType.easeOutQuint
                            ),
                            ABGActionNGUITweenColorAlphaRecursive.ActionTo(this.glitterSprite.gameObject, animationDuration / 2.0f, 0.001f, UITweener.Method.EaseOut)
                        )
                    )
                ).Play(() =>
                {
                    // On completion the rest scale and position are restored and the glitter is
                    // hidden.
                    ResetEffect();
                });
            }
            else
            {
                // Without the effect, any scale or offset left on the container is cleared at
                // once.
                ResetEffect();
            }

            // Counts over the full animationDuration, matching the two half-length phases above.
            this.valueIndicator.StartProgress(animationDuration, value);
        }
        else
        {
            // Stops a count that may still be running from an earlier animated call, then sets the
            // final value directly.
            this.valueIndicator.StopProgress();
            this.valueIndicator.SetValue(value);
            ResetEffect();
        }
    }

    /// <summary>
    /// Snaps the container back to scale 1 and its captured rest position and deactivates the
    /// glitter.
    /// </summary>
    public void ResetEffect()
    {
        this.labelContainer.transform.localScale = Vector3.one;
        this.labelContainer.transform.localPosition = labelContainerOriginalPosition;
        this.glitterSprite.gameObject.SetActive(false);
    }

    /// <summary>
    /// Zeroes the digit indicator and empties the label; CageBGController.Awake calls this so the
    /// value display starts blank.
    /// </summary>
    public void ClearValue()
    {
        this.valueIndicator.SetValue(0.0f);
        this.label.text = string.Empty;
    }

    /// <summary>
    /// Does nothing, callback included, when this object is already active.
    /// </summary>
    public void ShowForElement(Element element, bool animated, System.Action didFinishDelegate = null)
    {
        if (this.gameObject.activeSelf)
            return;

        this.gameObject.SetActive(true);

        this.label.color = MonsterManager.GetColorForElement(element);
        // Scale is reset because an animated Hide leaves the container at scale 2.
        this.labelContainer.transform.localScale = Vector3.one;

        if (animated)
        {
            // 애니메이션을 재생한다.
            float animationDuration = 0.2f;

            // Fades the label to alpha 1 over 0.2 s; this action is not kept in valueAnimation.
            ABGActionNGUITweenColorAlpha.ActionTo(this.label.gameObject, animationDuration, 1.0f).Play(() => {
                if (didFinishDelegate != null)
                    didFinishDelegate();
            });
        }
        else
        {
            // Set directly because an earlier animated Hide leaves the label alpha at 0.001.
            GameUIUtility.SetAlpha(label.gameObject, 1.0f);

            if (didFinishDelegate != null)
                didFinishDelegate();
        }
    }

    /// <summary>
    /// Returns without calling the delegate when already inactive. The animated path grows the
    /// container to 2x while fading the label, and deactivates this object only when that set
    /// completes.
    /// </summary>
    public void Hide(bool animated, System.Action didFinishDelegate = null)
    {
        if (!this.gameObject.activeSelf)
            return;

        if (animated)
        {
            float animationDuration = 0.2f;

            ABGActionSet.Action(
                ABGActioniTween.Action(
                    this.labelContainer,
                    "ScaleTo",
                    "time", animationDuration,
                    "scale", Vector3.one * 2.0f,
                    "islocal", true,
                    "easetype", iTween.EaseType.easeInSine
                ),
                ABGActionNGUITweenColorAlpha.ActionTo(this.label.gameObject, animationDuration, 0.001f, UITweener.Method.EaseIn)
            ).Play(() => {
                this.gameObject.SetActive(false);
                if (didFinishDelegate != null)
                    didFinishDelegate();
            });
        }
        else
        {
            this.gameObject.SetActive(false);
            if (didFinishDelegate != null)
                didFinishDelegate();
        }
    }
}
