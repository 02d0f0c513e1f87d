/// <summary>
/// Base for UI panels that show and hide through a GameUILayout on the same object and can be
/// dimmed and made unclickable. The layout is found lazily on the first Show, Hide or
/// HideToOppositeSide, and if none is found these calls return without calling the delegate.
/// Animated transitions block every GameUIButton until the layout reports completion.
/// HideToOppositeSide negates the layout's hideOffset for one hide, and hideOffsetFlipped records
/// that so the offset is restored before any later transition.
/// </summary>
public class GameUIController : UnityEngine.MonoBehaviour {
    private GameUILayout layout;
    private QUABERENAction enablingAnimation;
    /// <summary>
    /// True while layout.hideOffset holds its negated value.
    /// </summary>
    private bool hideOffsetFlipped;

    /// <summary>
    /// Negates the offset back once: if the stored offset was 100, the flipped -100 returns to 100.
    /// A second call does nothing.
    /// </summary>
    private void RestoreHideOffset() {
        if (hideOffsetFlipped) {
            layout.hideOffset = -layout.hideOffset;
            hideOffsetFlipped = false;
        }
    }
    [UnityEngine.SerializeField] private UnityEngine.Color enabledColor = UnityEngine.Color.white;
    [UnityEngine.SerializeField] private UnityEngine.Color disabledColor = UnityEngine.Color.gray;
    
    void Start() {
    }
    
    void Update() {
    }
    
    #region API
    protected bool InitializeLayout() {
        // Initialize is called on every GameUILayout below, inactive ones included; only one on
        // this same object whose Initialize returns true is kept, the last such one if several
        // match.
        foreach (GameUILayout layout in GetComponentsInChildren<GameUILayout>(true)) {
            if (layout.Initialize() && layout.gameObject == gameObject) {
                this.layout = layout;
            }
        }
        if (layout != null) {
            return true;
        }
        return false;
    }
    
    public virtual void Show(bool animated, System.Action didFinishDelegate = null) {
        if (layout == null) {
            if (!InitializeLayout()) {
                return;
            }
        }
        RestoreHideOffset();
        if (animated) {
            // Buttons stay blocked until the layout's completion callback; an instant Show leaves
            // the block as it is.
            GameUIButton.BlockAllButtons();
        }
        layout.Show(animated, () => {
            if (animated) {
                GameUIButton.UnblockAllButtons();
            }
            if (didFinishDelegate != null) {
                didFinishDelegate();
            }
        });
    }

    public virtual void Hide(bool animated = true, System.Action didFinishDelegate = null) {
        if (layout == null) {
            if (!InitializeLayout()) {
                return;
            }
        }
        if (animated) {
            GameUIButton.BlockAllButtons();
        }
        RestoreHideOffset();
        layout.Hide(animated, () => {
            if (animated) {
                GameUIButton.UnblockAllButtons();
            }
            if (didFinishDelegate != null) {
                didFinishDelegate();
            }
        });
    }

    public virtual void HideToOppositeSide(bool animated, System.Action didFinishDelegate = null) {
        if (layout == null) {
            if (!InitializeLayout()) {
                return;
            }
        }
        if (animated) {
            GameUIButton.BlockAllButtons();
        }
        // Flips hideOffset just for this hide. It is flipped back in the completion callback or before the next Show or Hide.
        RestoreHideOffset();
        layout.hideOffset = -layout.hideOffset;
        hideOffsetFlipped = true;
        layout.Hide(animated, () => {
            RestoreHideOffset();
            if (animated) {
                GameUIButton.UnblockAllButtons();
            }
            if (didFinishDelegate != null) {
                didFinishDelegate();
            }
        });
    }
    
    public virtual bool IsHidden() {
        // Unity's bool check treats a missing or destroyed layout as false, and the panel then
        // reports not hidden.
        if (!layout) {
            return false;
        }
        return layout.IsHidden();
    }
    public void EnablePanels(bool isEnabled) {
        foreach (UIPanel panel in GetComponentsInChildren<UIPanel>(true)) {
            panel.enabled = isEnabled;
        }
    }
    
    public virtual void Enable(bool isEnabled, bool animated = true, System.Action didFinishDelegate = null) {
        // A running tint tween is stopped first so it cannot overwrite the new colour.
        if (enablingAnimation != null) {
            enablingAnimation.Stop();
            enablingAnimation = null;
        }
        // Without the include-inactive flag, colliders on inactive children keep their state.
        foreach (UnityEngine.Collider collider in GetComponentsInChildren<UnityEngine.Collider>()) {
            collider.enabled = isEnabled;
        }
        if (animated) {
            float duration = 0.3f;
            // Tweens the colour of the whole hierarchy over 0.3 s; the delegate waits for the
            // tween to end.
            enablingAnimation = QUABERENActionNGUITweenColorRecursive.ActionTo(gameObject, duration, isEnabled ? enabledColor : disabledColor).Play(() => {
                enablingAnimation = null;
                if (didFinishDelegate != null) {
                    didFinishDelegate();
                }
            });
        } else {
            GameUIUtility.SetColorRecursively(gameObject, isEnabled ? enabledColor : disabledColor);
            if (didFinishDelegate != null) {
                didFinishDelegate();
            }
        }
    }

    #endregion
}
