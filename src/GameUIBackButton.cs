/// <summary>
/// Back button that also fires on the Escape key. When CanPress allows it, Press replays an NGUI
/// press-down, press-up and click on this object so the inherited GameUIButton handlers run its
/// callback, then disallows further back presses on the DialogController. With hidesForAndroid set,
/// Show enables the button without the layout animation, and Hide deactivates it at once and calls
/// the delegate synchronously. Otherwise the base animations run, and the button is disabled and
/// deactivated only when hiding completes.
/// </summary>
public class GameUIBackButton : GameUIButton {
    [UnityEngine.SerializeField] private bool hidesForAndroid = false;

    void Start() {

    }

    void Update() {
        // Update runs only while the object is active, so a hidden button ignores Escape.
        if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Escape) && CanPress()) {
            Press();
        }
    }

    public override void Show(bool animated, System.Action didFinishDelegate = null) {
        gameObject.SetActive(true);
        SetIsEnabled(true);
        
        if (hidesForAndroid) {
            // 오브젝트를 숨기진 않음.
            return;
        }
        
        base.Show(animated, didFinishDelegate);
    }
    
    public override void Hide(bool animated, System.Action didFinishDelegate = null) {
        if (hidesForAndroid) {
            base.Hide(false, null);
            SetIsEnabled(false);
            gameObject.SetActive(false);
            if (didFinishDelegate != null) {
                didFinishDelegate();
            }
            return;
        }

        base.Hide(animated, () => {
            SetIsEnabled(false);
            gameObject.SetActive(false);
            if (didFinishDelegate != null) {
                didFinishDelegate();
            }
        });
    }

    public void Press() {
        gameObject.SendMessage("OnPress", true, UnityEngine.SendMessageOptions.DontRequireReceiver);
        gameObject.SendMessage("OnPress", false, UnityEngine.SendMessageOptions.DontRequireReceiver);
        gameObject.SendMessage("OnClick", null, UnityEngine.SendMessageOptions.DontRequireReceiver);
        DialogController.GetInstance().DisallowBackButton();
    }

    private bool CanPress() {
        // Refused while any alert view is open, or while a visible dialog disallows the back
        // button.
        if (QUABERENAlertView.GetCountOfAlertViews() >= 1) {
            return false;
        }

        if (DialogController.GetInstance() != null
            && !DialogController.GetInstance().IsDialogHidden()
            && !DialogController.GetInstance().IsBackButtonAllowed()) {
            return false;
        }
        // While the message list is open, only back buttons inside the message list or message
        // detail view may act.
        if (LobbyUIController.GetInstance() != null && !LobbyUIController.GetInstance().IsMessageListViewHidden()) {
            // don't allow back-button if other object is above the messages
            if (GameUIUtility.FindComponentInParents<MessageListViewController>(gameObject) != null) {
                return true;
            } else if (GameUIUtility.FindComponentInParents<MessageDetailViewController>(gameObject) != null) {
                return true;
            }
            return false;// 통신중이거나, new 표시가 되어있지않아 메세지 리스트뷰를 닫으면 오작동이 일어남. why? 메세지 리스트뷰를 열어두고 다른 프로세스(로비에서 캐릭터를 건드리던가 등)때문에 오작동 일어남.
        }
        return true;
    }
}
