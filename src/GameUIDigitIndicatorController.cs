/// <summary>
/// Counts a number on a label linearly from one value to another over a set time, with an optional
/// looping sound. StartProgress records the start value and target. Each Update then computes from
/// + (to - from) * progress / duration, formats it with labelFormat and writes it to whichever
/// labels are assigned. When progress reaches the duration, FinishProgress stops the sound, snaps
/// to the target and calls didFinishDelegate; SkipProgress jumps straight there.
/// </summary>
public class GameUIDigitIndicatorController : UnityEngine.MonoBehaviour {
    [UnityEngine.SerializeField] private float currentValue = 0f;
    [UnityEngine.SerializeField] private float fromValue = 0f;
    [UnityEngine.SerializeField] private float toValue = 0f;
    public System.Action didFinishDelegate;
    
    [UnityEngine.SerializeField] private UILabel uiLabel;
    [UnityEngine.SerializeField] private UISysFontLabel sysFontLabel;
    [UnityEngine.SerializeField] private string soundEffect;
    
    private float progress = 0f;
    private bool isInProgress = false;
    
    public string labelFormat = "{0:0}";
    private float progressDuration = 1.0f;
    
    void Update() {
        if (isInProgress) {
            progress += UnityEngine.Time.deltaTime;
            
            // From 0 to 500 over 2 s, after 0.5 s this gives 125. On the last frame progress can
            // pass the duration, so the value overshoots briefly until FinishProgress snaps it to
            // toValue in the same frame.
            currentValue = fromValue + (toValue - fromValue) * (progress / progressDuration);
            ApplyCurrentValue();
            
            if (progress >= progressDuration) {
                FinishProgress();
            }
        }
    }
    
    /// <summary>
    /// Stops the loop when the counter is deactivated; isInProgress stays set, so the count resumes
    /// when the object is enabled again.
    /// </summary>
    void OnDisable() {
        if (!string.IsNullOrEmpty(soundEffect) && AudioManager.GetInstance() != null) {
            AudioManager.GetInstance().StopLoop(soundEffect);
        }
    }

    private void ApplyCurrentValue() {
        // labelFormat gets the float as its only argument; the default shows it rounded to a whole
        // number.
        string text = string.Format(labelFormat, currentValue);
        if (uiLabel != null) {
            uiLabel.text = text;
        }
        if (sysFontLabel != null) {
            sysFontLabel.Text = text;
        }
    }
    
    #region API
    public void SetValue(float value, float toValue) {
        // Does not stop a running count; the next Update recomputes from fromValue and overwrites
        // this value.
        currentValue = value;
        this.toValue = toValue;
        ApplyCurrentValue();
    }
    
    public void SetValue(float value) {
        SetValue(value, toValue);
    }
    
    public void StartProgress(float duration, float toValue) {
        fromValue = currentValue;
        this.toValue = toValue;
        
        // Equal start and target finish at once, calling the delegate without playing the sound.
        if (UnityEngine.Mathf.Approximately(currentValue, toValue)) {
            FinishProgress();
            return;
        }
        
        progressDuration = duration;
        progress = 0;
        isInProgress = true;
        
        if (!string.IsNullOrEmpty(soundEffect) && AudioManager.GetInstance() != null) {
            // The sound loop is given the same length as the count.
            AudioManager.GetInstance().PlayLoopWithLength(soundEffect, duration, 1f);
        }
    }
    
    public void StartProgress(float duration) {
        StartProgress(duration, toValue);
    }
    
    public bool IsInProgress() {
        return isInProgress;
    }
    
    public float GetCurrentValue() {
        return currentValue;
    }
    
    public float GetFromValue() {
        return fromValue;
    }
    
    public void StopProgress() {
        isInProgress = false;

        if (!string.IsNullOrEmpty(soundEffect) && AudioManager.GetInstance() != null) {
            AudioManager.GetInstance().StopLoop(soundEffect);
        }
    }
    
    /// <summary>
    /// Shared by natural completion and by skipping; didFinishDelegate is not cleared, so it also
    /// runs for later counts.
    /// </summary>
    private void FinishProgress() {
        StopProgress();
        currentValue = toValue;
        ApplyCurrentValue();
        if (didFinishDelegate != null) {
            didFinishDelegate();
        }
    }
    
    public void SkipProgress() {
        FinishProgress();
    }
    
    #endregion
}
