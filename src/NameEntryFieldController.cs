/*
 * Drives a name-entry panel. It starts inactive, with its child widgets and system-font texts
 * transparent. Open slides the content in from local y 780 while the overlay fades in, then fades
 * the contents in and focuses the input. The decision button trims and checks the name and shows
 * an alert if it is rejected. Otherwise it cuts the name to 20 characters and saves it behind the
 * loading indicator. After the save and the following login succeed, Hide slides and fades the
 * panel out, then raises OnDecideUserName to Lua. iTween invokes the private handlers by name, so
 * renaming them breaks the callbacks.
 */
using UnityEngine;

public class NameEntryFieldController : MonoBehaviour
{
    public UISysFontLabelInput labelInput;
    public UIWidget overlay;
    public UIWidget bg;
    public GameObject content;
    public float fadeDuration = 0.3f;
    public float bgFloatingDuration = 0.5f;
    private string defaultName = string.Empty;
    /// <summary>
    /// Set once Hide has played the confirm sound and reset by Open, so repeated Hide calls in one
    /// session play the sound only once.
    /// </summary>
    private bool isConfirmPlaySE;

    private void Awake()
    {
        this.Initialize();
    }

    /// <summary>
    /// Every widget except bg is made fully transparent, and every SysFontText becomes white with
    /// zero alpha, so the fade-in starts from invisible.
    /// </summary>
    private void Initialize()
    {
        UIWidget[] widgets = base.GetComponentsInChildren<UIWidget>();
        for (int i = 0; i < widgets.Length; i++)
        {
            UIWidget uIWidget = widgets[i];
            if (!(uIWidget == this.bg))
            {
                uIWidget.alpha = 0f;
                uIWidget.transform.localPosition += Vector3.zero;
            }
        }
        SysFontText[] texts = base.GetComponentsInChildren<SysFontText>();
        for (int j = 0; j < texts.Length; j++)
        {
            SysFontText sysFontText = texts[j];
            sysFontText.FontColor = new Color(1f, 1f, 1f, 0f);
        }
        base.gameObject.SetActive(false);
    }

    public void Open()
    {
        this.isConfirmPlaySE = false;
        base.gameObject.SetActive(true);
        this.bg.transform.localPosition = Vector3.zero;
        // MoveFrom starts the content at local y 780 and eases it back to its current position.
        // When the move finishes, iTween calls DidOpen on this object.
        iTween.MoveFrom(this.content, iTween.Hash(new object[]
                {
                    "islocal",
                    true,
                    "time",
                    this.bgFloatingDuration,
                    "y",
                    780,
                    "easetype",
                    iTween.EaseType.easeOutQuint,
                    "oncompletetarget",
                    base.gameObject,
                    "oncomplete",
                    "DidOpen"
                }));
        // Fades the overlay alpha from 0 to 1 over the same duration as the slide.
        iTween.ValueTo(base.gameObject, iTween.Hash(new object[]
                {
                    "from",
                    0f,
                    "to",
                    1f,
                    "time",
                    this.bgFloatingDuration,
                    "onupdate",
                    "UpdateOverlayColor"
                }));
    }

    private void DidOpen()
    {
        this.FadeInContents();
    }

    private void FadeInContents()
    {
        iTween.ValueTo(base.gameObject, iTween.Hash(new object[]
                {
                    "from",
                    0,
                    "to",
                    1f,
                    "time",
                    this.fadeDuration,
                    "onupdate",
                    "UpdateContentsAlpha",
                    "oncomplete",
                    "DidFadeIn"
                }));
    }

    /// <summary>
    /// The input gets focus only after the contents are fully visible. Its default text and value
    /// are both set to defaultName, and onSubmit is cleared.
    /// </summary>
    private void DidFadeIn()
    {
        this.labelInput.defaultText = this.defaultName;
        this.labelInput.text = this.defaultName;
        this.labelInput.selected = true;
        this.labelInput.onSubmit = null;
    }

    private void FadeOutContents()
    {
        iTween.ValueTo(base.gameObject, iTween.Hash(new object[]
                {
                    "from",
                    1f,
                    "to",
                    0,
                    "time",
                    this.fadeDuration,
                    "onupdate",
                    "UpdateContentsAlpha",
                    "oncomplete",
                    "DidFadeOut"
                }));
    }

    private void DidFadeOut()
    {
    }

    /// <summary>
    /// iTween onupdate callback that receives the tweened value.
    /// </summary>
    private void UpdateOverlayColor(float val)
    {
        this.overlay.alpha = val;
        this.overlay.transform.localPosition += Vector3.zero;
    }

    /// <summary>
    /// Sets every widget except overlay and bg, and every SysFontText, to alpha val. The overlay is
    /// faded by UpdateOverlayColor instead, and bg is left unchanged.
    /// </summary>
    private void UpdateContentsAlpha(float val)
    {
        UIWidget[] widgets = base.GetComponentsInChildren<UIWidget>();
        for (int i = 0; i < widgets.Length; i++)
        {
            UIWidget uIWidget = widgets[i];
            if (!(uIWidget == this.overlay))
            {
                if (!(uIWidget == this.bg))
                {
                    uIWidget.alpha = val;
                    uIWidget.transform.localPosition += Vector3.zero;
                }
            }
        }
        SysFontText[] texts = base.GetComponentsInChildren<SysFontText>();
        for (int j = 0; j < texts.Length; j++)
        {
            SysFontText sysFontText = texts[j];
            sysFontText.FontColor = new Color(1f, 1f, 1f, val);
        }
    }

    /// <summary>
    /// Moves this object to local y 780 while the contents and the overlay fade to 0. DidHide runs
    /// when the move finishes.
    /// </summary>
    public void Hide()
    {
        if (AudioManager.GetInstance() != null && !this.isConfirmPlaySE)
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
            this.isConfirmPlaySE = true;
        }
        this.FadeOutContents();
        iTween.MoveTo(base.gameObject, iTween.Hash(new object[]
                {
                    "islocal",
                    true,
                    "time",
                    this.bgFloatingDuration,
                    "y",
                    780,
                    "easetype",
                    iTween.EaseType.easeInQuint,
                    "oncompletetarget",
                    base.gameObject,
                    "oncomplete",
                    "DidHide"
                }));
        iTween.ValueTo(base.gameObject, iTween.Hash(new object[]
                {
                    "from",
                    1f,
                    "to",
                    0,
                    "time",
                    this.bgFloatingDuration,
                    "onupdate",
                    "UpdateOverlayColor"
                }));
    }

    /// <summary>
    /// Tells Lua through the OnDecideUserName event, then deactivates; Open must be called to show
    /// the panel again.
    /// </summary>
    private void DidHide()
    {
        PLLuaManager.GetInstance().RaiseEvent("OnDecideUserName", new object[0]);
        base.gameObject.SetActive(false);
    }

    /// <summary>
    /// The name is trimmed before it is checked. Empty and space-only names get one message and
    /// every other failure gets another. The alert's OK button plays a sound and reselects the
    /// input.
    /// </summary>
    private void OnPressDecisionButton()
    {
        string text = this.labelInput.text.Trim();
        NGWordCheck.Result result = NGWordCheck.CheckWords(text);
        if (result != NGWordCheck.Result.SUSCCESSFUL)
        {
            string message;
            switch (result)
            {
                case NGWordCheck.Result.IS_EMPTY_TEXT:
                case NGWordCheck.Result.IS_SPACE_ONLY:
                    message = "名前を入力してください。";
                    break;
                default:
                    message = "入力できない名前です。";
                    break;
            }
            QUABERENAlertView.Show(string.Empty, message, "OK", delegate
                {
                    if (AudioManager.GetInstance() != null)
                    {
                        AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
                    }
                    this.labelInput.selected = true;
                }, true, 0);
        }
        else
        {
            // Names longer than 20 characters keep only their first 20; for example, 25 characters
            // become 20.
            this.labelInput.text = string.Copy(text);
            if (this.labelInput.text.Length > 20)
            {
                this.labelInput.text = this.labelInput.text.Substring(0, 20);
            }
            // Hide runs only after both the save and the login succeed; the failure callback does
            // nothing.
            base.StartCoroutine(this.SaveProfileChanges(delegate
                {
                    this.Hide();
                }, delegate
                {
                }));
            // The event is tracked as soon as the save starts, not when it succeeds.
            FiveRocksUnity.FiveRocks.TrackEvent("進行度", "名前入力", this.labelInput.text, null, 0L);
        }
    }

    private void DidPressCancelButton()
    {
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuCancel", 1f, 1f, 0f, 0f);
        }
        this.labelInput.text = string.Empty;
    }

    /// <summary>
    /// Shows the overlay indicator, sends the name with a fixed profile message through UpdateUser,
    /// and hides the indicator once the request ends, whatever the result. An OK status goes on to
    /// LoginUser, whose callback calls didSucceedDelegate; any other status shows an alert and
    /// calls didFailDelegate.
    /// </summary>
    private System.Collections.IEnumerator SaveProfileChanges(System.Action didSucceedDelegate, System.Action didFailDelegate)
    {
        LoadingIndicator.Show(LoadingIndicatorType.Overlay, "通信中...", true, null, 1f);
        NetworkRequest request = PLNetworkManager.Instance.UpdateUser(this.labelInput.text, "よろしくお願いします。", null);
        yield return base.StartCoroutine(request.Send(null));
        LoadingIndicator.Hide(true, 0.1f, false);
        int status = request.response.meta.status;
        if (status == (int)MetaJSON.StatusCode.STATUS_OK)
        {
            yield return base.StartCoroutine(ProfileManager.GetInstance().LoginUser(delegate
                {
                    if (didSucceedDelegate != null)
                    {
                        didSucceedDelegate();
                    }
                }, true));
            yield break;
        }
        QUABERENAlertView.Show(string.Empty, "Failed to save changes.", "OK", true, 0);
        if (didFailDelegate != null)
        {
            didFailDelegate();
        }
    }

    /// <summary>
    /// Submitting the field behaves like pressing the decision button. The text argument is
    /// ignored, and the input's own text is read instead.
    /// </summary>
    private void OnSubmit(string text)
    {
        this.OnPressDecisionButton();
    }
}
