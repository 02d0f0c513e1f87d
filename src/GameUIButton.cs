/// <summary>
/// Button that sends a SendMessage callback on click, with a blocking flag shared by every
/// instance. OnPress records a press in the static pressedButtons list. OnClick acts only for a
/// button that was pressed: it cancels all recorded presses, blocks all buttons for blockDuration,
/// and sends callbackMessage to callbackTarget with callbackParameter, or with this button's
/// GameObject when the parameter is null. Disabled or blocked buttons ignore both events;
/// GameUIController also blocks buttons during its layout animations.
/// </summary>
public class GameUIButton : GameUIController {
    private bool isPressed = false;
    [UnityEngine.SerializeField] private UISysFontLabel textLabel;
    [UnityEngine.SerializeField] private BadgeUIController badgeUI;
    [UnityEngine.SerializeField] private UnityEngine.GameObject callbackTarget;
    [UnityEngine.SerializeField] private string callbackMessage;
    [UnityEngine.SerializeField] private object callbackParameter;
    private QUABERENAction blockAnimation;

    /// <summary>
    /// Static, so one block or unblock affects every button, including the one that set it.
    /// </summary>
    private static bool isBlocked = false;
    private static System.Action bwt;
    [UnityEngine.SerializeField] private float blockDuration = 1.0f;
    private bool isEnabled = true;

    public static void BlockAllButtons() {
        isBlocked = true;
    }
    
    public static void UnblockAllButtons() {
        isBlocked = false;
    }

    void Start() {
    }

    void Update() {
    }
    
    
    #region API

    public void SetTextLabel(string text) {
        if (textLabel != null) {
            // Turns a literal backslash-n in the text into a line break.
            textLabel.Text = text.Replace("\\n", "\n");
        }
    }
    
    public void SetCallback(UnityEngine.GameObject target, string message, object parameter = null) {
        callbackTarget = target;
        callbackMessage = message;
        callbackParameter = parameter;
    }
    
    public void SetBadgeValue(int value) {
        if (badgeUI != null) {
            badgeUI.SetValue(value);
        }
    }
    
    /// <summary>
    /// Disabling turns off the collider so no press or click arrives, and dims the whole hierarchy
    /// to half alpha.
    /// </summary>
    public void SetIsEnabled(bool isEnabled) {
        this.isEnabled = isEnabled;
        collider.enabled = isEnabled;
        GameUIUtility.SetAlphaRecursively(gameObject, isEnabled ? 1.0f : 0.5f);
    }
    
    public bool IsEnabled() {
        return isEnabled;
    }
    
    public void CancelPress() {
        isPressed = false;
    }
    #endregion
    
    /// <summary>
    /// Unblocks all buttons, not only this one, so deactivating a button during a block ends the
    /// block for every button.
    /// </summary>
    void OnDisable() {
        if (blockAnimation != null) {
            blockAnimation.Stop();
        }
        UnblockAllButtons();
    }

    void OnPress(bool isDown) {
		if (!isEnabled) {
			return;
		}
		
		if (isBlocked) {
			return;
		}

		if (isDown) {
            isPressed = true;
            // Nothing stops a button being added twice before a click; the clear in OnClick
            // removes every entry.
            pressedButtons.Add(this);
        }
    }
    
    private static System.Collections.Generic.List<GameUIButton> pressedButtons =
        new System.Collections.Generic.List<GameUIButton>();

    void OnClick() {
        // ※OnClick 이벤트는 마우스 버튼을 누르지 않아도 발생할 수 있다.
        if (!isEnabled) {
            return;
        }
		
		if (isBlocked) {
			return;
		}

        if (isPressed) {
            // 중첩클릭이 발생할 수 잇으므로, 다음 클릭전까지 취소한다. && 볼륨버튼으로 누르다 터치로 동시에 OnPress가 발생할 수도 있음.
            foreach (var button in pressedButtons) {
                button.CancelPress();
            }
            pressedButtons.Clear();
			
			// 액션을 재생하고 버튼을 비활성화한다.
			if (blockDuration > 0) {
			    BlockAllButtons();

			    if (blockAnimation != null) {
			        blockAnimation.Stop();
			    }
			    blockAnimation = QUABERENActionDelay.Action(blockDuration).Play(gameObject, () => {
				    // 액션 종료시에 버튼을 활성화한다.
				    UnblockAllButtons();
			    });
			}
			
            if (callbackTarget != null && !string.IsNullOrEmpty(callbackMessage)) {
                callbackTarget.SendMessage(callbackMessage,
                    callbackParameter != null ? callbackParameter : gameObject,
                    UnityEngine.SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
