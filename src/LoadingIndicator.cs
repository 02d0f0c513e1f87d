/*
 * Runs a single, lazily created loading indicator that survives scene loads and can show one of
 * several styles: a full overlay or a simple indicator, each with or without a progress gauge, or
 * a PvP loading screen. The static Show, Hide, SetProgress and SetLabelText calls all go through
 * the shared instance. GetInstance builds that instance from a resource prefab on first use, and
 * Init leaves every container hidden. The SetBehavior methods choose which white or dark
 * containers, labels and gauges later shows use, along with the default type and whether tips
 * appear. Each show or hide first stops whatever delay or tween is stored in showingAnimation,
 * then stores its own there.
 */
using System;
using UnityEngine;

public class LoadingIndicator : MonoBehaviour
{
    /// <summary>
    /// White and dark variants of the overlay and simple containers. Each SetBehavior method copies
    /// one variant of each into overlayIndicatorContainer and simpleIndicatorContainer and
    /// deactivates the other variant.
    /// </summary>
    [SerializeField]
    private GameObject overlayIndicatorWhite;

    [SerializeField]
    private GameObject overlayIndicatorDark;

    [SerializeField]
    private GameObject simpleIndicatorWhite;

    [SerializeField]
    private GameObject simpleIndicatorDark;

    /// <summary>
    /// Only SetBehaviorForTitleToLobby activates these objects; every other SetBehavior method
    /// deactivates them.
    /// </summary>
    [SerializeField]
    private GameObject[] hideObjsForWhiteBG;

    [SerializeField]
    private BoxCollider overlayCollider;

    [SerializeField]
    private GameObject overlay;

    [SerializeField]
    private GameObject loadingTips;

    /// <summary>
    /// The SetBehavior methods replace the inspector values of both labels and both gauges with
    /// objects found under the chosen container, at LoadingIndicator/LoadingLabel and
    /// LoadingIndicator/PivotIndicator/indicator_gauge.
    /// </summary>
    [SerializeField]
    private UISysFontLabel overlayLabel;

    [SerializeField]
    private GameObject overlayProgressBar;

    [SerializeField]
    private UISysFontLabel simpleLabel;

    [SerializeField]
    private GameObject simpleProgressBar;

    /// <summary>
    /// Instantiated on the first ShowPvpIndicator call, then kept in pvpLoadingObj and reused.
    /// </summary>
    [SerializeField]
    private GameObject pvpLoadingPrefab;

    private GameObject pvpLoadingObj;

    private GameObject simpleIndicatorContainer;

    private GameObject overlayIndicatorContainer;

    /// <summary>
    /// label, progressBar and progressBarWidth point at the style chosen by the most recent Show
    /// method, and SetLabelText and SetProgress write through them.
    /// </summary>
    private UISysFontLabel label;

    private GameObject progressBar;

    private float progressBarWidth;

    /// <summary>
    /// The pending delay or tween of the latest show or hide. It is stopped before a new one starts
    /// and again in OnDestroy.
    /// </summary>
    private QUABERENAction showingAnimation;

    /// <summary>
    /// The Time.fixedTime at which the overlay was last shown from a hidden state. It is used to
    /// shorten the delay when the overlay is shown again while already visible.
    /// </summary>
    private float startTime;

    /// <summary>
    /// Cached after the first resource load, so a later instantiation skips the lookup.
    /// </summary>
    private static GameObject prefab;

    private static LoadingIndicator sharedInstance;

    /// <summary>
    /// The type used by the Show overload that takes no type. Awake sets it to Overlay; the other
    /// SetBehavior methods set it to Simple.
    /// </summary>
    private LoadingIndicatorType defaultType;

    /// <summary>
    /// When true, the overlay sprite is disabled and loadingTips is shown instead.
    /// </summary>
    public bool showTips;

    public bool fadeTips;

    /// <summary>
    /// blackOverlay and parentPanel are toggled together by ShowVisuals according to mbShowVisuals.
    /// </summary>
    public GameObject blackOverlay;

    public GameObject parentPanel;

    /// <summary>
    /// Full x scale of each gauge. SetProgress multiplies it by the clamped progress, so a progress
    /// of 0.25 with a width of 100 gives an x scale of 25.
    /// </summary>
    [SerializeField]
    private float overlayProgressBarWidth = 100f;

    [SerializeField]
    private float simpleProgressBarWidth = 100f;

    /// <summary>
    /// When the simple indicator last showed tips. A new random tip is picked only if more than 7
    /// seconds have passed since then.
    /// </summary>
    private DateTime lastTipsShowed = DateTime.Now;

    /// <summary>
    /// Length in seconds of the alpha fades used for showing and hiding.
    /// </summary>
    [SerializeField]
    private float showingAnimationDuration = 0.3f;

    public bool mbShowVisuals = true;

    private static string prefabName = "LoadingIndicatorUIRoot";

    /// <summary>
    /// Static, so the tip refresh is skipped only on the first simple show of the whole run.
    /// </summary>
    private static bool isFirstTips = true;

    /// <summary>
    /// Creates the shared indicator on the first call: it loads the prefab if needed, instantiates
    /// it, and runs Init, which marks the object DontDestroyOnLoad and leaves it inactive. Later
    /// calls return the same instance.
    /// </summary>
    public static LoadingIndicator GetInstance()
    {
        if (LoadingIndicator.sharedInstance == null)
        {
            if (LoadingIndicator.prefab == null)
            {
                LoadingIndicator.prefab = (FileUtility.LoadResource(LoadingIndicator.prefabName) as GameObject);
            }
            GameObject indicatorObject = UnityEngine.Object.Instantiate(LoadingIndicator.prefab) as GameObject;
            LoadingIndicator.sharedInstance = indicatorObject.GetComponent<LoadingIndicator>();
            LoadingIndicator.sharedInstance.Init();
        }
        return LoadingIndicator.sharedInstance;
    }

    /// <summary>
    /// Uses the default type set by the most recent SetBehavior method. delay is the number of
    /// seconds before the indicator appears.
    /// </summary>
    public static void Show(string labelText = "", bool animated = true, Action didFinishDelegate = null, float delay = 1f)
    {
        LoadingIndicator instance = LoadingIndicator.GetInstance();
        LoadingIndicator.Show(instance.defaultType, labelText, animated, didFinishDelegate, delay);
    }

    public static void Show(LoadingIndicatorType type, string labelText = "", bool animated = true, Action didFinishDelegate = null, float delay = 1f)
    {
        LoadingIndicator instance = LoadingIndicator.GetInstance();
        // Pvp always passes true for the progress flag. A value not listed here shows nothing.
        switch (type)
        {
            case LoadingIndicatorType.Overlay:
                instance.ShowOverlayIndicator(labelText, false, animated, didFinishDelegate, delay);
                return;
            case LoadingIndicatorType.OverlayWithProgress:
                instance.ShowOverlayIndicator(labelText, true, animated, didFinishDelegate, delay);
                return;
            case LoadingIndicatorType.Simple:
                instance.ShowSimpleIndicator(labelText, false, animated, didFinishDelegate, delay);
                return;
            case LoadingIndicatorType.SimpleWithProgress:
                instance.ShowSimpleIndicator(labelText, true, animated, didFinishDelegate, delay);
                return;
            case LoadingIndicatorType.Pvp:
                instance.ShowPvpIndicator(labelText, true, animated, didFinishDelegate, delay);
                return;
            default:
                return;
        }
    }

    /// <summary>
    /// Does nothing when no instance has been created yet, so it can be called without a prior
    /// Show.
    /// </summary>
    public static void Hide(bool animated = true, float delay = 0.1f, bool fadeTips = false)
    {
        if (LoadingIndicator.sharedInstance == null)
        {
            return;
        }
        LoadingIndicator.sharedInstance.HideIndicator(animated, delay, fadeTips);
    }

    /// <summary>
    /// Changes only the x scale. progress is clamped to the range 0 to 1 and multiplied by the
    /// width of the style that was shown last.
    /// </summary>
    public static void SetProgress(float progress)
    {
        if (LoadingIndicator.sharedInstance.progressBar != null)
        {
            LoadingIndicator.sharedInstance.progressBar.transform.localScale = new Vector3(LoadingIndicator.sharedInstance.progressBarWidth * Mathf.Clamp01(progress), LoadingIndicator.sharedInstance.progressBar.transform.localScale.y, LoadingIndicator.sharedInstance.progressBar.transform.localScale.z);
        }
    }

    public static void SetLabelText(string labelText)
    {
        if (LoadingIndicator.sharedInstance.label != null)
        {
            LoadingIndicator.sharedInstance.label.Text = labelText;
        }
    }

    /// <summary>
    /// Idling is the starting configuration: white containers, Overlay as the default type, and no
    /// tips.
    /// </summary>
    private void Awake()
    {
        this.SetBehaviorForIdling();
    }

    private void Start()
    {
    }

    private void Update()
    {
    }

    private void OnDisable()
    {
    }

    private void OnDestroy()
    {
        if (this.showingAnimation != null)
        {
            this.showingAnimation.Stop();
        }
    }

    /// <summary>
    /// Same white setup as idling, but with Simple as the default type and no tips. The colours are
    /// applied before the labels are looked up, so they go to whichever labels the fields held
    /// before this call.
    /// </summary>
    public void SetBehaviorForTutorial()
    {
        foreach (GameObject hideObj in this.hideObjsForWhiteBG)
        {
            hideObj.SetActive(false);
        }
        this.defaultType = LoadingIndicatorType.Simple;
        this.showTips = false;
        this.fadeTips = false;
        this.simpleIndicatorContainer = this.simpleIndicatorWhite;
        this.overlayIndicatorContainer = this.overlayIndicatorWhite;
        this.overlayLabel.FillColor = Color.white;
        this.overlayLabel.ShadowColor = Color.black;
        this.simpleLabel.FillColor = Color.white;
        this.simpleLabel.ShadowColor = Color.black;
        this.simpleLabel = this.simpleIndicatorWhite.transform.Find("LoadingIndicator").Find("LoadingLabel").GetComponent<UISysFontLabel>();
        this.overlayLabel = this.overlayIndicatorWhite.transform.Find("LoadingIndicator").Find("LoadingLabel").GetComponent<UISysFontLabel>();
        this.simpleProgressBar = this.simpleIndicatorWhite.transform.Find("LoadingIndicator").Find("PivotIndicator").Find("indicator_gauge").gameObject;
        this.overlayProgressBar = this.overlayIndicatorWhite.transform.Find("LoadingIndicator").Find("PivotIndicator").Find("indicator_gauge").gameObject;
        this.simpleIndicatorDark.SetActive(false);
        this.overlayIndicatorDark.SetActive(false);
    }

    /// <summary>
    /// The only setup that shows hideObjsForWhiteBG. Tips are enabled only when the Tips Lua
    /// contents file exists.
    /// </summary>
    public void SetBehaviorForTitleToLobby()
    {
        foreach (GameObject hideObj in this.hideObjsForWhiteBG)
        {
            hideObj.SetActive(true);
        }
        this.defaultType = LoadingIndicatorType.Simple;
        this.showTips = FileUtility.ExistsContentsFile("LuaScripts", "Tips", string.Empty, "lua");
        this.fadeTips = false;
        this.simpleIndicatorContainer = this.simpleIndicatorWhite;
        this.overlayIndicatorContainer = this.overlayIndicatorWhite;
        this.simpleLabel = this.simpleIndicatorWhite.transform.Find("LoadingIndicator").Find("LoadingLabel").GetComponent<UISysFontLabel>();
        this.overlayLabel = this.overlayIndicatorWhite.transform.Find("LoadingIndicator").Find("LoadingLabel").GetComponent<UISysFontLabel>();
        this.simpleProgressBar = this.simpleIndicatorWhite.transform.Find("LoadingIndicator").Find("PivotIndicator").Find("indicator_gauge").gameObject;
        this.overlayProgressBar = this.overlayIndicatorWhite.transform.Find("LoadingIndicator").Find("PivotIndicator").Find("indicator_gauge").gameObject;
        this.overlayLabel.FillColor = Color.white;
        this.overlayLabel.ShadowColor = Color.black;
        this.simpleLabel.FillColor = Color.white;
        this.simpleLabel.ShadowColor = Color.black;
        this.simpleIndicatorDark.SetActive(false);
        this.overlayIndicatorDark.SetActive(false);
    }

    /// <summary>
    /// Switches to the dark containers with black text and a white shadow, and hides the white
    /// containers.
    /// </summary>
    public void SetBehaviorBetweenLobbyAndGame()
    {
        foreach (GameObject hideObj in this.hideObjsForWhiteBG)
        {
            hideObj.SetActive(false);
        }
        this.defaultType = LoadingIndicatorType.Simple;
        this.showTips = FileUtility.ExistsContentsFile("LuaScripts", "Tips", string.Empty, "lua");
        this.fadeTips = false;
        this.simpleIndicatorContainer = this.simpleIndicatorDark;
        this.overlayIndicatorContainer = this.overlayIndicatorDark;
        this.simpleLabel = this.simpleIndicatorDark.transform.Find("LoadingIndicator").Find("LoadingLabel").GetComponent<UISysFontLabel>();
        this.overlayLabel = this.overlayIndicatorDark.transform.Find("LoadingIndicator").Find("LoadingLabel").GetComponent<UISysFontLabel>();
        this.simpleProgressBar = this.simpleIndicatorDark.transform.Find("LoadingIndicator").Find("PivotIndicator").Find("indicator_gauge").gameObject;
        this.overlayProgressBar = this.overlayIndicatorDark.transform.Find("LoadingIndicator").Find("PivotIndicator").Find("indicator_gauge").gameObject;
        this.overlayLabel.FillColor = Color.black;
        this.overlayLabel.ShadowColor = Color.white;
        this.simpleLabel.FillColor = Color.black;
        this.simpleLabel.ShadowColor = Color.white;
        this.simpleIndicatorWhite.SetActive(false);
        this.overlayIndicatorWhite.SetActive(false);
    }

    public void SetBehaviorForIdling()
    {
        foreach (GameObject hideObj in this.hideObjsForWhiteBG)
        {
            hideObj.SetActive(false);
        }
        this.defaultType = LoadingIndicatorType.Overlay;
        this.showTips = false;
        this.fadeTips = false;
        this.simpleIndicatorContainer = this.simpleIndicatorWhite;
        this.overlayIndicatorContainer = this.overlayIndicatorWhite;
        this.simpleLabel = this.simpleIndicatorWhite.transform.Find("LoadingIndicator").Find("LoadingLabel").GetComponent<UISysFontLabel>();
        this.overlayLabel = this.overlayIndicatorWhite.transform.Find("LoadingIndicator").Find("LoadingLabel").GetComponent<UISysFontLabel>();
        this.simpleProgressBar = this.simpleIndicatorWhite.transform.Find("LoadingIndicator").Find("PivotIndicator").Find("indicator_gauge").gameObject;
        this.overlayProgressBar = this.overlayIndicatorWhite.transform.Find("LoadingIndicator").Find("PivotIndicator").Find("indicator_gauge").gameObject;
        this.overlayLabel.FillColor = Color.white;
        this.overlayLabel.ShadowColor = Color.black;
        this.simpleLabel.FillColor = Color.white;
        this.simpleLabel.ShadowColor = Color.black;
        this.simpleIndicatorDark.SetActive(false);
        this.overlayIndicatorDark.SetActive(false);
    }

    /// <summary>
    /// Keeps the indicator across scene loads. All four containers and the root start inactive, and
    /// a show reactivates the root.
    /// </summary>
    private void Init()
    {
        UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
        this.overlayIndicatorWhite.SetActive(false);
        this.simpleIndicatorWhite.SetActive(false);
        this.overlayIndicatorDark.SetActive(false);
        this.simpleIndicatorDark.SetActive(false);
        base.gameObject.SetActive(false);
    }

    /// <summary>
    /// blackOverlay and parentPanel follow mbShowVisuals, and both simple containers are hidden in
    /// every case.
    /// </summary>
    public void ShowVisuals()
    {
        if (this.mbShowVisuals)
        {
            this.blackOverlay.SetActive(true);
            this.parentPanel.SetActive(true);
        }
        else
        {
            this.blackOverlay.SetActive(false);
            this.parentPanel.SetActive(false);
        }
        this.simpleIndicatorWhite.SetActive(false);
        this.simpleIndicatorDark.SetActive(false);
    }

    public void ShowOverlayIndicator(string labelText = "", bool isProgressEnabled = false, bool animated = true, Action didFinishDelegate = null, float delay = 1f)
    {
        if (this.showingAnimation != null)
        {
            this.showingAnimation.Stop();
        }
        UISprite overlaySprite = this.overlay.GetComponent<UISprite>();
        if (overlaySprite != null)
        {
            // When tips are shown, the overlay sprite is disabled so the tips take its place.
            overlaySprite.enabled = (this.showTips ? false : true);
        }
        // The overlay stays inactive while a GameObject named OpeningPrefab exists in the scene.
        this.overlay.SetActive(GameObject.Find("OpeningPrefab") == null);
        this.loadingTips.SetActive(this.showTips);
        // If the indicator is already visible, the delay is reduced by the time since it appeared,
        // so a repeated call does not wait the full delay again. For example, with a delay of 1:
        // shown 0.4 s ago gives 0.6, and shown 2 s ago gives 0.
        if (base.gameObject.activeSelf)
        {
            delay = Mathf.Max(0f, delay - (Time.fixedTime - this.startTime));
        }
        else
        {
            // On a fresh show, the start time is recorded and the overlay is made almost
            // transparent, so the fade-in begins from near zero.
            this.startTime = Time.fixedTime;
            GameUIUtility.SetAlpha(this.overlay, 0.001f);
        }
        this.progressBar = this.overlayProgressBar;
        this.progressBarWidth = this.overlayProgressBarWidth;
        this.label = this.overlayLabel;
        // The gauge stays hidden during the delay; the completion callback then sets its
        // visibility from isProgressEnabled.
        if (delay > 0f)
        {
            this.progressBar.transform.parent.gameObject.SetActive(false);
        }
        LoadingIndicator.SetLabelText(labelText);
        // The overlay activates the root right away, whereas the simple and PvP shows activate it
        // only in their delayed callbacks.
        base.gameObject.SetActive(true);
        if (animated)
        {
            // Waits for the delay, fades the overlay alpha to 1 over showingAnimationDuration,
            // then switches to the overlay container and calls didFinishDelegate.
            this.showingAnimation = QUABERENActionSequential.Action(new QUABERENAction[]
                {
                    QUABERENActionDelay.Action(delay),
                    QUABERENActionNGUITweenColorAlpha.ActionTo(this.overlay, this.showingAnimationDuration, 1f)
                }).Play(base.gameObject, delegate
                {
                    this.overlayIndicatorContainer.SetActive(true);
                    this.simpleIndicatorContainer.SetActive(false);
                    this.progressBar.transform.parent.gameObject.SetActive(isProgressEnabled);
                    if (didFinishDelegate != null)
                    {
                        didFinishDelegate();
                    }
                });
        }
        else
        {
            // Without animation, the alpha jumps straight to 1 once the delay ends.
            this.showingAnimation = QUABERENActionDelay.Action(delay).Play(delegate
            {
                GameUIUtility.SetAlpha(this.overlay, 1f);
                this.overlayIndicatorContainer.SetActive(true);
                this.simpleIndicatorContainer.SetActive(false);
                this.progressBar.transform.parent.gameObject.SetActive(isProgressEnabled);
                if (didFinishDelegate != null)
                {
                    didFinishDelegate();
                }
            });
        }
    }

    public void ShowSimpleIndicator(string labelText = "", bool isProgressEnabled = false, bool animated = true, Action didFinishDelegate = null, float delay = 1f)
    {
        if (this.showingAnimation != null)
        {
            this.showingAnimation.Stop();
        }
        UISprite overlaySprite = this.overlay.GetComponent<UISprite>();
        if (overlaySprite != null)
        {
            overlaySprite.enabled = (this.showTips ? false : true);
        }
        this.overlay.SetActive(GameObject.Find("OpeningPrefab") == null);
        this.loadingTips.SetActive(this.showTips);
        // Tip text is refreshed only when all of these hold: tips are visible, this is not the
        // first simple show of the run, the NeedsToLoadPreferences pref is not 1, and more than 7
        // seconds have passed. lastTipsShowed is updated whenever the outer test passes, even if
        // no new tip is picked.
        if (this.loadingTips.activeSelf && !LoadingIndicator.isFirstTips)
        {
            if (PlayerPrefs.GetInt("NeedsToLoadPreferences") != 1 && (DateTime.Now - this.lastTipsShowed).TotalSeconds > 7.0)
            {
                string randomTips = PLLuaManager.GetRandomTips();
                UISysFontLabel tipsLabel = this.loadingTips.transform.Find("TipsText").GetComponent<UISysFontLabel>();
                tipsLabel.Text = randomTips;
            }
            this.lastTipsShowed = DateTime.Now;
            GameUIUtility.SetAlphaRecursively(this.loadingTips, 1f);
        }
        LoadingIndicator.isFirstTips = false;
        // An indicator that is already visible switches style at once, with no delay.
        if (base.gameObject.activeSelf)
        {
            delay = 0f;
        }
        this.progressBar = this.simpleProgressBar;
        this.progressBarWidth = this.simpleProgressBarWidth;
        this.label = this.simpleLabel;
        if (delay > 0f)
        {
            this.progressBar.transform.parent.gameObject.SetActive(false);
        }
        LoadingIndicator.SetLabelText(labelText);
        // The animated flag is not used here. The root and the simple container appear together
        // after the delay.
        this.showingAnimation = QUABERENActionDelay.Action(delay).Play(delegate
            {
                base.gameObject.SetActive(true);
                this.simpleIndicatorContainer.SetActive(true);
                this.overlayIndicatorContainer.SetActive(false);
                this.progressBar.transform.parent.gameObject.SetActive(isProgressEnabled);
                if (didFinishDelegate != null)
                {
                    didFinishDelegate();
                }
            });
    }

    public void ShowPvpIndicator(string labelText = "", bool isProgressEnabled = false, bool animated = true, Action didFinishDelegate = null, float delay = 1f)
    {
        if (this.showingAnimation != null)
        {
            this.showingAnimation.Stop();
        }
        // The PvP screen is created once under Camera/Anchor at local z 20 and reused after that.
        // Its Init runs on every show.
        if (this.pvpLoadingObj == null)
        {
            GameObject anchor = base.gameObject.transform.FindChild("Camera/Anchor").gameObject;
            this.pvpLoadingObj = (UnityEngine.Object.Instantiate(this.pvpLoadingPrefab) as GameObject);
            this.pvpLoadingObj.transform.parent = anchor.transform;
            this.pvpLoadingObj.transform.localScale = Vector3.one;
            this.pvpLoadingObj.transform.localPosition = new Vector3(0f, 0f, 20f);
        }
        this.pvpLoadingObj.SetActive(true);
        PvpLoading pvpLoading = this.pvpLoadingObj.GetComponent<PvpLoading>();
        pvpLoading.Init();
        // As with the simple style, an indicator that is already visible switches at once. The
        // gauge and label are taken from the simple style.
        if (base.gameObject.activeSelf)
        {
            delay = 0f;
        }
        this.progressBar = this.simpleProgressBar;
        this.progressBarWidth = this.simpleProgressBarWidth;
        this.label = this.simpleLabel;
        if (delay > 0f)
        {
            this.progressBar.transform.parent.gameObject.SetActive(false);
        }
        LoadingIndicator.SetLabelText(labelText);
        this.showingAnimation = QUABERENActionDelay.Action(delay).Play(delegate
            {
                base.gameObject.SetActive(true);
                this.simpleIndicatorContainer.SetActive(true);
                this.overlayIndicatorContainer.SetActive(false);
                this.progressBar.transform.parent.gameObject.SetActive(isProgressEnabled);
                if (didFinishDelegate != null)
                {
                    didFinishDelegate();
                }
            });
    }

    [Obsolete]
    public void HideVsRoot()
    {
        if (this.pvpLoadingObj != null)
        {
            this.pvpLoadingObj.GetComponent<PvpLoading>().Close(null);
        }
    }

    /// <summary>
    /// Sends DidFinishDisappearAnimation to the PvP object with DontRequireReceiver, so no error is
    /// raised if no component handles it.
    /// </summary>
    public void ForceToHidePvpIndicator()
    {
        if (this.pvpLoadingObj != null)
        {
            this.pvpLoadingObj.SendMessage("DidFinishDisappearAnimation", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// There are four paths. Animated without fadeTips fades the overlay out. With fadeTips,
    /// animated or not, the tips fade out instead. Unanimated without fadeTips just waits for the
    /// delay. Every path ends by hiding both containers and deactivating the root; the next show
    /// reads that state through activeSelf.
    /// </summary>
    public void HideIndicator(bool animated = true, float delay = 0.1f, bool fadeTips = false)
    {
        if (this.showingAnimation != null)
        {
            this.showingAnimation.Stop();
        }
        if (animated)
        {
            if (!fadeTips)
            {
                this.showingAnimation = QUABERENActionSequential.Action(new QUABERENAction[]
                {
                    QUABERENActionDelay.Action(delay),
                    QUABERENActionNGUITweenColorAlpha.ActionTo(this.overlay, this.showingAnimationDuration, 0.001f)
                }).Play(base.gameObject, delegate
                {
                    this.overlayIndicatorContainer.SetActive(false);
                    this.simpleIndicatorContainer.SetActive(false);
                    base.gameObject.SetActive(false);
                });
            }
            else
            {
                this.showingAnimation = QUABERENActionSequential.Action(new QUABERENAction[]
                {
                    QUABERENActionDelay.Action(delay),
                    QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(this.loadingTips, this.showingAnimationDuration, 0.001f)
                }).Play(base.gameObject, delegate
                {
                    this.overlayIndicatorContainer.SetActive(false);
                    this.simpleIndicatorContainer.SetActive(false);
                    base.gameObject.SetActive(false);
                });
                fadeTips = false;
            }
        }
        else if (fadeTips)
        {
            this.showingAnimation = QUABERENActionSequential.Action(new QUABERENAction[]
            {
                QUABERENActionDelay.Action(delay),
                QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(this.loadingTips, this.showingAnimationDuration, 0.001f)
            }).Play(base.gameObject, delegate
            {
                this.overlayIndicatorContainer.SetActive(false);
                this.simpleIndicatorContainer.SetActive(false);
                base.gameObject.SetActive(false);
            });
            fadeTips = false;
        }
        else
        {
            this.showingAnimation = QUABERENActionDelay.Action(delay).Play(delegate
            {
                this.overlayIndicatorContainer.SetActive(false);
                this.simpleIndicatorContainer.SetActive(false);
                base.gameObject.SetActive(false);
            });
        }
    }
}
