/// <summary>
/// Keeps a control from being clicked again for half a second: OnClick turns off this object's
/// collider and starts a delay action that restores it. Restoring, which also happens when the
/// object is disabled, copies the enabled state of the first GameUIButton found on this object or
/// its children, inactive ones included, and turns the collider on if there is none.
/// </summary>
public class GameUIButtonDisabler : UnityEngine.MonoBehaviour {
    private QUABERENAction disableAnimation;
    private float duration = 0.5f;
    
    void Start() {
    }
    
    void Update() {
    }
    
    private void ResumeCollider() {
        foreach (GameUIButton btn in GetComponentsInChildren<GameUIButton>(true))
        {
            collider.enabled = btn.IsEnabled();
            return;
        }
        collider.enabled = true;
    }
    
    void OnDisable() {
        if (disableAnimation != null) {
            disableAnimation.Stop();
        }
        ResumeCollider();
    }
    
    void OnClick() {
        collider.enabled = false;
        if (disableAnimation != null) {
            disableAnimation.Stop();
        }
        disableAnimation = QUABERENActionDelay.Action(duration).Play(gameObject, () => {
            ResumeCollider();
        });
    }
}
