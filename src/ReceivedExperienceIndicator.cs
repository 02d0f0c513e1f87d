/*
 * Shows a floating experience-gain label that fades in, holds, and fades out while drifting to
 * showingOffset, then destroys its own game object. Show starts from near-transparent content and
 * builds one sequence: a delay, then the fade chain running in parallel with a linear move. The
 * move's time equals both fades plus the hold. Each instance is single use, since completion
 * destroys it.
 */
using UnityEngine;


public class ReceivedExperienceIndicator : MonoBehaviour
{
    [SerializeField]
    private GameObject content;
    [SerializeField]
    private UISysFontLabel label;

    private ABGAction showingAnimation = null;

    [SerializeField]
    private Vector3 showingOffset = new Vector3(0.0f, 30.0f, 0.0f);

    [SerializeField]
    private float showingAnimationDelay = 0.3f;
    [SerializeField]
    private float showingAnimationDuration = 0.3f;
    [SerializeField]
    private float showingDuration = 1.0f;

    #region Unity event handler
    private void Start()
    {
    }

    private void Update()
    {
    }

    /// <summary>
    /// Stops the animation if the object is destroyed before the sequence completes.
    /// </summary>
    private void OnDestroy()
    {
        if (showingAnimation != null)
        {
            showingAnimation.Stop();
        }
    }
    #endregion

    #region Public
    public void Show(int exp)
    {
        if (showingAnimation != null)
        {
            showingAnimation.Stop();
        }

        label.Text = string.Format("経験値 +{0}", exp);
        

        GameUIUtility.SetAlphaRecursively(content, 0.001f);

        // With the defaults the move lasts 0.3 * 2 + 1.0 = 1.6 seconds, matching fade in, hold and
        // fade out, so the whole run ends after 1.9 seconds counting the delay.
        showingAnimation = 
            ABGActionSequential.Action(
                ABGActionDelay.Action(showingAnimationDelay),
                ABGActionSet.Action(
                    ABGActionSequential.Action(
                    ABGActionNGUITweenColorAlphaRecursive.Action(content, showingAnimationDuration, 0.001f, 1.0f),
                        ABGActionDelay.Action(showingDuration),
                        ABGActionNGUITweenColorAlphaRecursive.ActionTo(content, showingAnimationDuration, 0.001f)
                    ),
                    ABGActioniTween.Action(content, "MoveTo", new object[]{
                        "time"       , showingAnimationDuration * 2 + showingDuration,
                        "position"   , showingOffset,
                        "islocal"    , true,
                        "easetype"   , iTween.EaseType.linear
                    })
                )
            )
            .Play(delegate()
            {
                showingAnimation = null;


                Destroy(gameObject);
            });

    }
    #endregion
}
