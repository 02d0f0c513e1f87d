/*
 * Runs a scripted dialog layer on top of the game. A script drives it through DoAction, which
 * finds a public method by name and passes it a string-to-string argument dictionary. Each action
 * reports completion through FinishActionIfNecessary, which either arms a wait for a tap or calls
 * didFinishActionDelegate, so the script advances one action at a time. Message text is typed out
 * a few characters per frame in Update and trimmed from the top once the label grows past a height
 * limit. Characters live in two fixed left and right layers plus named layers created on demand.
 * Show resets all visual state before a dialog starts; Hide tears it down and destroys the
 * on-demand layers.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

using LuaInterface;

/// <summary>
/// Attached to the dialog UI root. Most fields are scene references set in the inspector, and
/// almost every public method taking a Dictionary&lt;string, string&gt; is a script action
/// reachable through DoAction.
/// </summary>
public class DialogUIController : MonoBehaviour {
    // -------------------------------------------------------------------------
    [SerializeField]
    private Camera dialogCamera;

    /// <summary>
    /// Full-screen overlay. Its collider is enabled while the gameplay UI's input is disabled, and
    /// its alpha is faded between 0.001 and 1 by ShowOverlay and HideOverlay.
    /// </summary>
    [SerializeField]
    private GameObject overlay;

    /// <summary>
    /// Parent of on-demand character layers that have no parent layer. ShakeScreen and
    /// StartShakeScreen also shake it.
    /// </summary>
    [SerializeField]
    private GameObject characterPivot;

    /// <summary>
    /// Left and right pivots are what ShowCharacter and HideCharacter act on through their
    /// GameUILayout, and what the scale actions resize.
    /// </summary>
    [SerializeField]
    private GameObject leftCharacterPivot;

    [SerializeField]
    private GameObject rightCharacterPivot;

    /// <summary>
    /// Anchors sit under the pivots and receive the offset and color actions, so position and tint
    /// stay apart from pivot scale and visibility.
    /// </summary>
    [SerializeField]
    private GameObject leftCharacterAnchor;

    [SerializeField]
    private GameObject rightCharacterAnchor;

    /// <summary>
    /// Textures are loaded by URL in SetCharacterTexture and are dimmed or brightened by
    /// ChangeSpeakerToLayer.
    /// </summary>
    [SerializeField]
    private UITextureWithURL leftCharacterTexture;

    [SerializeField]
    private UITextureWithURL rightCharacterTexture;

    /// <summary>
    /// The speech balloon is moved under one of the three balloon pivots by ShowMessageWindow,
    /// faded and scaled when the window shows or hides, and shaken by ShoutMessage.
    /// </summary>
    [SerializeField]
    private GameObject messageBalloon;

    /// <summary>
    /// Chosen by the "position" argument. Top and bottom also decide which screen edge the query
    /// window is kept away from.
    /// </summary>
    [SerializeField]
    private GameObject bottomBalloonPivot;

    [SerializeField]
    private GameObject centerBalloonPivot;

    [SerializeField]
    private GameObject topBalloonPivot;

    /// <summary>
    /// The name plate is moved under the left or right title pivot. It is shown or hidden by
    /// enabling its widgets, not by activating the object.
    /// </summary>
    [SerializeField]
    private GameObject title;

    [SerializeField]
    private GameObject leftTitlePivot;

    [SerializeField]
    private GameObject rightTitlePivot;

    /// <summary>
    /// Receives the speaker name after TextFormatter substitution.
    /// </summary>
    [SerializeField]
    private UISysFontLabel titleLabel;

    /// <summary>
    /// Typed-out message text. Its localScale.y is read as the label height for line trimming.
    /// </summary>
    [SerializeField]
    private UISysFontLabel messageLabel;

    /// <summary>
    /// Used by CenteredMessage and ShoutMessage instead of messageLabel; only one of the two labels
    /// is active at a time.
    /// </summary>
    [SerializeField]
    private UISysFontLabel centeredMessageLabel;

    /// <summary>
    /// Added after the centered label is moved up by half its height in LayoutCenteredMessage.
    /// </summary>
    [SerializeField]
    private Vector3 centeredMessageLabelOffset;

    /// <summary>
    /// Fallback for a missing "time" argument in most actions, and the fade length used by Hide.
    /// </summary>
    [SerializeField]
    private float defaultAnimationDuration = 0.3f;

    /// <summary>
    /// Gap kept between the query window's background edge and the top or bottom of the UI root.
    /// </summary>
    [SerializeField]
    private float verticalMargin = 8.0f;

    /// <summary>
    /// Font size applied to the centered label by ShoutMessage. CenteredMessage copies
    /// messageLabel's size back, so it never keeps this size.
    /// </summary>
    [SerializeField]
    private int shoutFontSize = 36;

    /// <summary>
    /// When messageLabel's height grows past this value, AddMessageCharacters cuts text at the
    /// oldest recorded line start until it fits.
    /// </summary>
    [SerializeField]
    private float messageLabelHeightThreshold = 122.0f;

    /// <summary>
    /// CutOldestLine counts newline characters against this. With 4, a text holding 5 newlines
    /// loses everything up to its first newline.
    /// </summary>
    [SerializeField]
    private int maxCountOfLines = 4;

    /// <summary>
    /// Characters per second. At 100 and 60 fps, Update adds about 1.67 to the accumulator each
    /// frame, so one or two characters appear per frame.
    /// </summary>
    [SerializeField]
    private int defaultAddingMessageCharacterSpeed = 100;

    /// <summary>
    /// Current typing speed. SetMessageSpeed changes it and ClearMessageText restores the default,
    /// except when ShowMessage clears with resets turned off.
    /// </summary>
    private int addingMessageCharacterSpeed;

    /// <summary>
    /// Looping sound that StopMessageSound stops whenever typing ends. An empty name is skipped.
    /// </summary>
    [SerializeField]
    private string messageTextSoundEffect;

    /// <summary>
    /// Registered with SysFont in Awake after earlier highlight colors are cleared.
    /// </summary>
    [SerializeField]
    private Color[] textHighlightedColors;

    // ---
    [SerializeField]
    private GameObject tapToNext;

    /// <summary>
    /// Instantiated for each new on-demand layer. It must contain
    /// "CharacterAnchor/OtherCharacterTex" with a UITextureWithURL, or the Find calls in
    /// GetOtherCharacterLayer fail.
    /// </summary>
    [SerializeField]
    private GameObject otherCharacterPivotPrefab;

    // -------------------------------------------------------------------------
    private List<OtherCharacterLayer> otherCharacterLayer = new List<OtherCharacterLayer>();
    /// <summary>
    /// Entry 0 is named "left" and entry 1 "right". Both are filled in Start and wrap the fixed
    /// character objects so they can be found by layer name.
    /// </summary>
    private OtherCharacterLayer[]     baseCharacterLayer = new OtherCharacterLayer[2];

    /// <summary>
    /// Indices in messageLabel.Text where a new visual line started, oldest first.
    /// CutDecoratedTextBeforeIndex shifts them after each cut.
    /// </summary>
    private List<int> messageAnchorIndices = new List<int>();

    /// <summary>
    /// Full text of the current typing run. Characters are copied from it into messageLabel
    /// starting at addingMessageCharacterIndex.
    /// </summary>
    private string addingMessageText;
    /// <summary>
    /// Fractional characters owed by Update; only the whole part is handed to AddMessageCharacters
    /// each frame.
    /// </summary>
    private float addingCharacterCount;
    /// <summary>
    /// Position in addingMessageText of the next character to copy.
    /// </summary>
    private int addingMessageCharacterIndex;
    /// <summary>
    /// True while a typing run is in progress. Update only advances text while it is set, and tap
    /// handlers use it to skip instead of advancing.
    /// </summary>
    private bool isAddingMessageCharacters;
    /// <summary>
    /// Set by SkipAddingMessageText and used once by the next Update, which flushes the rest of the
    /// text.
    /// </summary>
    private bool isAddingMessageCharactersSkipped;

    /// <summary>
    /// Label height after the last added chunk. A larger height afterwards means the text wrapped
    /// onto a new line.
    /// </summary>
    private float prevMessageLabelHeight;
    /// <summary>
    /// Called once, when the last character of the typing run has been added.
    /// </summary>
    private System.Action didFinishAddingMessageTextDelegate;

    // ---
    private bool needsToLayoutCenteredMessage;

    // ---
    private bool isMessageWindowShown = true;

    /// <summary>
    /// Running show or hide animations. Every method that starts one stops the previous one first,
    /// so two fades never fight over the same object.
    /// </summary>
    private QUABERENAction showingAnimation;
    private QUABERENAction showingOverlayAnimation;

    /// <summary>
    /// Tracks whether the overlay was last faded in. ShowGuideArrow and ShowSpotlight copy it into
    /// resumesOverlay before hiding the overlay.
    /// </summary>
    private bool isOverlayShown;
    /// <summary>
    /// Tells HideGuideArrow or HideSpotlight to fade the overlay back in; they clear it afterwards.
    /// </summary>
    private bool resumesOverlay;
    /// <summary>
    /// Filled by HideBothCharacters with whether each side was visible, and used up by
    /// ResumeCharacters.
    /// </summary>
    private bool resumesLeftCharacter;
    private bool resumesRightCharacter;

    // ---
    private bool isWaitingForTap;

    /// <summary>
    /// Parents picked by the "align" argument for the tap area, guide arrow and spotlight; any
    /// value other than "top" or "bottom" picks the center.
    /// </summary>
    [SerializeField]
    private GameObject topAlignedPivot;

    [SerializeField]
    private GameObject centerAlignedPivot;

    [SerializeField]
    private GameObject bottomAlignedPivot;

    /// <summary>
    /// Shown and hidden by the guide-arrow actions; SwitchArrowToTutorial sets its isTutorial flag.
    /// </summary>
    [SerializeField]
    private GuideArrowController guideArrow;

    /// <summary>
    /// Invisible tap target whose BoxCollider is sized and placed by WaitForTapArea;
    /// DidPressTapArea handles taps on it.
    /// </summary>
    [SerializeField]
    private GameObject tapArea;

    /// <summary>
    /// True between WaitForTapArea and the next tap on the tap area.
    /// </summary>
    private bool isWaitingForTapArea;
    /// <summary>
    /// Object found by WaitForTapArea's "target". DidPressTapArea clicks it once and then clears
    /// it.
    /// </summary>
    private GameObject targetObj;
    /// <summary>
    /// Last object passed to ClickObject, including null, so outside code can ask
    /// IsLastClickedObject.
    /// </summary>
    private GameObject lastClickedObj;
    /// <summary>
    /// Set from "throwTapToLabyrinth"; when true the next tap-area press also becomes a tile click
    /// in the labyrinth.
    /// </summary>
    private bool throwsTapEventToLabyrinth;
    /// <summary>
    /// Set from "hideArrowAndSpotlight"; checked by the next tap-area press and again by Show.
    /// </summary>
    private bool hidesGuideArrowAndSpotlightWhenTapped;

    /// <summary>
    /// Two spotlight variants. ShowSpotlight activates one and deactivates the other, while
    /// HideSpotlight hides every active SpotlightController below this object.
    /// </summary>
    [SerializeField]
    private SpotlightController fixedSpotlight;

    [SerializeField]
    private RectangleSpotlightController rectangleSpotlight;

    /// <summary>
    /// Full-screen tint whose color comes from the "color" argument. It is deactivated only after
    /// its fade-out.
    /// </summary>
    [SerializeField]
    private GameObject coloredOverlay;

    /// <summary>
    /// Stopped before every show or hide of the colored overlay.
    /// </summary>
    private QUABERENAction coloredOverlayAnimation;

    /// <summary>
    /// Choice dialog. It is reparented to a balloon pivot, and its background is scaled to fit the
    /// number of choice buttons.
    /// </summary>
    [SerializeField]
    private GameObject queryWindow;

    [SerializeField]
    private GameObject queryWindowBackground;

    /// <summary>
    /// Holds one instantiated button per choice. Its cell size drives the background size and the
    /// grid's vertical centering.
    /// </summary>
    [SerializeField]
    private UIGrid queryChoicesGrid;

    [SerializeField]
    private GameObject queryChoicePrefab;

    /// <summary>
    /// Margins added around the grid when sizing the background: width gets twice the horizontal
    /// margin, height gets top plus bottom.
    /// </summary>
    [SerializeField]
    private float queryWindowHorizontalMargin = 62.0f;

    [SerializeField]
    private float queryWindowTopMargin = 16.0f;

    [SerializeField]
    private float queryWindowBottomMargin = 24.0f;

    /// <summary>
    /// Added to the grid's centered position in ShowQueryWindow.
    /// </summary>
    [SerializeField]
    private Vector3 queryChoicesGridOffset = new Vector3(0.0f, 4.0f, 0.0f);

    /// <summary>
    /// Current query text and the Lua event names per choice. DidPressQueryChoice reads them when a
    /// button is pressed.
    /// </summary>
    private QUABERENAction queryWindowAnimation;
    private string currentQuery;
    private List<string> queryCallbacks;

    /// <summary>
    /// May be left unassigned; ShowSkipButton and HideSkipButton then do nothing beyond stopping
    /// their animation.
    /// </summary>
    [SerializeField]
    private GameObject skipButton;

    /// <summary>
    /// Fade of the skip button. It is stopped before every new show or hide.
    /// </summary>
    private QUABERENAction showingSkipButtonAnimation;

    /// <summary>
    /// Stays null until SaveCurrentBGM runs, and PlaySavedBGM does nothing while it is null.
    /// </summary>
    private string saveBGMName;

    // -------------------------------------------------------------------------
    public System.Action didPressDelegate;
    /// <summary>
    /// Called each time an action completes without waiting for a tap; the script runner is
    /// expected to start the next action from it.
    /// </summary>
    public System.Action didFinishActionDelegate;
    /// <summary>
    /// Receives the "event" and "parameter" arguments of CallGameEvent.
    /// </summary>
    public System.Action<string, string> didCallGameEventDelegate;
    /// <summary>
    /// Called after the skip button is pressed and hidden.
    /// </summary>
    public System.Action didPressSkipButtonDelegate;

    // -------------------------------------------------------------------------
    // MonoBehaviour methods

    private void Awake() {
        // Typing starts at the inspector default; SetMessageSpeed can change it later.
        addingMessageCharacterSpeed = defaultAddingMessageCharacterSpeed;

        // SysFont's highlight colors are global, so they are cleared and refilled from this
        // dialog's list.
        SysFont.ClearHighlightedColors();
        foreach (Color color in textHighlightedColors) {
            SysFont.AddHighlightedColor(color);
        }
    }

    // Use this for initialization
    private void Start() {
        // Hide(false) runs before baseCharacterLayer is filled, which is why DidHide checks each
        // entry for null.
        Hide(false);

        // Builds the two fixed layers around the inspector objects, named so scripts can target
        // them with "layer" set to "left" or "right".
        baseCharacterLayer[0] = new OtherCharacterLayer();
        baseCharacterLayer[0].name = "left";
        baseCharacterLayer[0].pivot = leftCharacterPivot;
        baseCharacterLayer[0].texture = leftCharacterTexture;
        baseCharacterLayer[0].anchor = leftCharacterAnchor;

        baseCharacterLayer[1] = new OtherCharacterLayer();
        baseCharacterLayer[1].name = "right";
        baseCharacterLayer[1].pivot = rightCharacterPivot;
        baseCharacterLayer[1].texture = rightCharacterTexture;
        baseCharacterLayer[1].anchor = rightCharacterAnchor;
    }

    // Update is called once per frame
    private void Update() {
        // Typing advances only here, once per frame.
        if(isAddingMessageCharacters) {
            if(isAddingMessageCharactersSkipped) {
                // Skipping adds everything that is left in one call, which also ends the run and
                // fires its completion delegate.
                AddMessageCharacters(addingMessageText.Length - addingMessageCharacterIndex);
                isAddingMessageCharactersSkipped = false;
            } else {
                // Speed times frame time adds to the fractional total. At speed 100 and deltaTime
                // 0.016 the total grows by 1.6.
                addingCharacterCount += addingMessageCharacterSpeed * Time.deltaTime;
                // Only whole characters are added. With a total of 1.6, one character goes in.
                var addedCharacterCount = AddMessageCharacters((int)addingCharacterCount);
                // The rest carries over: 1.6 minus 1 leaves 0.6. AddMessageCharacters may add more
                // than asked to keep markup together, so the result is floored at zero.
                addingCharacterCount = Mathf.Max(addingCharacterCount - addedCharacterCount, 0.0f);
            }
        }
    }

    private void LateUpdate() {
        // 中央寄せのメッセージを再配置する
        if(needsToLayoutCenteredMessage) {
            // The flag is cleared before laying out, so each CenteredMessage or ShoutMessage
            // request is placed once, after that frame's Update.
            needsToLayoutCenteredMessage = false;
            LayoutCenteredMessage();
        }
    }

    /// <summary>
    /// Clears dialog content without reporting completion. "ignoreFinish" stops every called action
    /// from finishing, and "immediate" skips their animations.
    /// </summary>
    private void Reset() {
        var parameters = new Dictionary<string, string>();
        parameters.Add("ignoreFinish", "1");
        parameters.Add("immediate", "1");
        ClearMessage(parameters);
        HideTitle(parameters);
        HideColoredOverlay(parameters);
        HideMessageWindow(parameters);
        HideQueryWindow(false);
        tapToNext.SetActive(false);
        tapArea.SetActive(false);
        // The overlay is made almost fully transparent (alpha 0.001), the same alpha the hide
        // fades use.
        GameUIUtility.SetAlphaRecursively(overlay, 0.001f);
        // Resume flags and tap-area options from an earlier dialog are dropped so they cannot act
        // on the new one.
        resumesOverlay = false;
        resumesLeftCharacter = false;
        resumesRightCharacter = false;
        throwsTapEventToLabyrinth = false;
        hidesGuideArrowAndSpotlightWhenTapped = false;
    }

    /// <summary>
    /// The two inputs are opposite: when gameplay input is turned off, the overlay's collider is
    /// turned on and takes taps for the dialog.
    /// </summary>
    private void EnableInput(bool isEnabled) {
        overlay.collider.enabled = !isEnabled;
        if(GameplayUIController.GetInstance() != null) {
            GameplayUIController.GetInstance().EnableInput(isEnabled);
        }
    }

    // -------------------------------------------------------------------------
    // API methods

    public void Show(bool animated, System.Action didFinishDelegate=null) {
        // The grid UI is looked up by object name and hidden, if present, before the dialog
        // appears.
        var gridUI = GameObject.Find("GridUI");
        if (gridUI != null) {
            gridUI.GetComponent<GridUIManager>().Hide(false);
        }

        // Activating the camera makes IsHidden return false from here on.
        dialogCamera.gameObject.SetActive(true);
        EnableInput(false);

        // Any pending show or hide from an earlier call is stopped, so a Hide callback cannot run
        // DidHide after this Show.
        if(showingAnimation != null) {
            showingAnimation.Stop();
        }
        if(showingOverlayAnimation != null) {
            showingOverlayAnimation.Stop();
        }

        // A tap-area option still set from the last dialog hides the arrow and spotlight here,
        // before Reset clears the option.
        if (hidesGuideArrowAndSpotlightWhenTapped){
            HideGuideArrowAndSpotLight();
        }

        Reset();

        // The animated path plays an empty sequential action, so didFinishDelegate runs from the
        // action's completion instead of inside this call.
        if(animated) {
            showingAnimation = QUABERENActionSequential.Action()
             .Play(delegate() {
                if(didFinishDelegate != null) {
                    didFinishDelegate();
                }
            });
        } else {
            if(didFinishDelegate != null) {
                didFinishDelegate();
            }
        }
    }

    /// <summary>
    /// Final part of Hide: camera off, gameplay input back on, on-demand layers destroyed and the
    /// base layers' texture caches released.
    /// </summary>
    private void DidHide() {
        dialogCamera.gameObject.SetActive(false);
        EnableInput(true);
        ClearOtherAllCharacterImpl();

        if(baseCharacterLayer != null) {
            if(baseCharacterLayer[0] != null) {
                baseCharacterLayer[0].ClearTexCache();
            }
            if(baseCharacterLayer[1] != null) {
                baseCharacterLayer[1].ClearTexCache();
            }
        }
    }

    public void Hide(bool animated, System.Action didFinishDelegate=null) {
        if(showingAnimation != null) {
            showingAnimation.Stop();
        }
        if(showingOverlayAnimation != null) {
            showingOverlayAnimation.Stop();
        }
        // Every hide below gets "ignoreFinish" so none reports to the script. Their "immediate"
        // value follows the animated flag.
        var parameters = new Dictionary<string, string>();
        parameters.Add("ignoreFinish", "1");
        parameters.Add("immediate", animated ? "0" : "1");

        HideLeftCharacter(parameters);
        HideRightCharacter(parameters);
        HideOtherAllCharacter(parameters);
        HideGuideArrow(parameters);
        HideSpotlight(parameters);
        HideColoredOverlay(parameters);
        HideMessageWindow(parameters);
        HideQueryWindow(false);
        tapToNext.SetActive(false);
        tapArea.SetActive(false);

        if (animated) {
            // The set holds the overlay fade, the balloon fade, a shrink to half scale and a delay
            // of duration * 2 + 0.1 seconds (0.7 s at the 0.3 default); DidHide runs from the
            // set's completion.
            var duration = defaultAnimationDuration;
            showingAnimation = QUABERENActionSet.Action
                (QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(overlay, duration, 0.001f)
                , QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(messageBalloon, duration, 0.001f)
                , QUABERENActioniTween.Action(messageBalloon, "ScaleTo", "time", duration, "scale", Vector3.one * 0.5f, "islocal", true, "easetype", iTween.EaseType.easeInQuint)
                , QUABERENActionDelay.Action(duration * 2.0f + 0.1f)
                );
            showingAnimation.Play(delegate() {
                DidHide();
                if(didFinishDelegate != null) {
                    didFinishDelegate();
                }
            });
        } else {
            // Without animation the teardown and callback happen before Hide returns.
            DidHide();
            if(didFinishDelegate != null) {
                didFinishDelegate();
            }
        }
    }

    public bool IsHidden() {
        // Hidden means the dialog camera object is inactive.
        return !dialogCamera.gameObject.activeSelf;
    }

    /// <summary>
    /// delay is only used by the animated path, which waits that long and then fades the button in
    /// from 0.001 to 1.
    /// </summary>
    public void ShowSkipButton(bool animated = true, float delay=0.0f) {
        if(showingSkipButtonAnimation != null) {
            showingSkipButtonAnimation.Stop();
        }
        if(skipButton == null) {
            return;
        }
        // The button is activated before the fade so the fade is visible.
        skipButton.SetActive(true);
        if(animated) {
            var duration = defaultAnimationDuration;
            showingSkipButtonAnimation = QUABERENActionSequential.Action
                (QUABERENActionDelay.Action(delay)
                , QUABERENActionNGUITweenColorAlphaRecursive.Action(skipButton, duration, 0.001f, 1.0f))
                .Play(skipButton);
        } else {
            // Without animation the button's whole hierarchy jumps to full alpha.
            GameUIUtility.SetAlphaRecursively(skipButton, 1.0f);
        }
    }

    /// <summary>
    /// The button is deactivated only when the fade to 0.001 completes; without animation it is
    /// deactivated at once.
    /// </summary>
    public void HideSkipButton(bool animated = true) {
        if(showingSkipButtonAnimation != null) {
            showingSkipButtonAnimation.Stop();
        }
        if(skipButton == null) {
            return;
        }
        if(animated) {
            var duration = defaultAnimationDuration;
            showingSkipButtonAnimation = QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(skipButton, duration, 0.001f)
                .Play(skipButton, delegate() {
                    skipButton.SetActive(false);
                });
        } else {
            skipButton.SetActive(false);
        }
    }

    // -------------------------------------------------------------------------
    // methods for actions

    private void ShowOverlay(bool animated, float duration=0.3f, System.Action didFinishDelegate=null) {
        // Stopping the running overlay fade first means a quick show after a hide does not end
        // faded out.
        if(showingOverlayAnimation != null) {
            showingOverlayAnimation.Stop();
        }
        if(animated) {
            // The fade starts from 0.001 whatever alpha the overlay had, so a fade-in always goes
            // through the full range.
            GameUIUtility.SetAlphaRecursively(overlay, 0.001f);
            showingOverlayAnimation = QUABERENActionSet.Action(QUABERENActionNGUITweenColorAlphaRecursive.Action(overlay, duration, 0.001f, 1.0f))
                .Play(delegate() {
                    if(didFinishDelegate != null) {
                        didFinishDelegate();
                    }
                });
        } else {
            GameUIUtility.SetAlphaRecursively(overlay, 1.0f);
            if(didFinishDelegate != null) {
                didFinishDelegate();
            }
        }
        // The flag is set as soon as the fade starts, not when it ends, so guide arrow and
        // spotlight actions see the intended state.
        isOverlayShown = true;
    }

    private void HideOverlay(bool animated, float duration=0.3f, System.Action didFinishDelegate=null) {
        if(showingOverlayAnimation != null) {
            showingOverlayAnimation.Stop();
        }
        // Fades from the overlay's current alpha down to 0.001; the overlay object stays active.
        if(animated) {
            showingOverlayAnimation = QUABERENActionSet.Action(QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(overlay, duration, 0.001f))
                .Play(delegate() {
                    if(didFinishDelegate != null) {
                        didFinishDelegate();
                    }
                });
        } else {
            GameUIUtility.SetAlphaRecursively(overlay, 0.001f);
            if(didFinishDelegate != null) {
                didFinishDelegate();
            }
        }
        // Cleared at once, like ShowOverlay's flag.
        isOverlayShown = false;
    }

    private void ShowTitle(string text, GameObject pivot) {
        // Re-enables the widgets that HideTitle disabled, including those on inactive children.
        foreach (var widget in title.GetComponentsInChildren<UIWidget>(true)) {
            widget.enabled = true;
        }
        titleLabel.Text = text;
        // The title moves under the chosen pivot and sits at its origin, so left and right
        // placement comes from the pivots alone.
        title.transform.parent = pivot.transform;
        title.transform.localPosition = Vector3.zero;
    }

    private void SetCharacterTexture(UITextureWithURL texture, Dictionary<string, string> arguments, System.Action didFinishDelegate) {
        // "name" may include a folder. "Foo/Bar" loads Bar from Foo; a plain "Bar" loads from
        // "Characters".
        var name = StringFromArgument(arguments, "name");
        var directoryPath = Path.GetDirectoryName(name);
        if(string.IsNullOrEmpty(directoryPath)) {
            directoryPath = "Characters";
        }
        name = Path.GetFileName(name);
        // The URL is built for a png file with an empty third argument.
        var URL = FileUtility.ResourceURL(directoryPath, name, string.Empty, "png");
        texture.gameObject.SetActive(true);
        // The texture is made active and reset to white before loading, so an earlier tint or
        // speaker dimming does not carry over.
        GameUIUtility.SetColor(texture.gameObject, Color.white);
        // didFinishDelegate is handed to the loader; the SetLeft/Right and ShowLeft/Right actions
        // do their remaining work inside it.
        texture.BeginLoadingImage(URL, didFinishDelegate);
    }

    private void ShowCharacter(GameObject obj, Dictionary<string, string> arguments, bool animated, System.Action didFinishDelegate) {
        // A missing "time" becomes -1 and is passed on to GameUILayout as is.
        var duration = FloatFromArgument(arguments, "time", -1.0f);
        var allLayouts = obj.GetComponent<GameUILayout>();
        // Only objects with a GameUILayout are shown. Otherwise nothing happens and
        // didFinishDelegate is not called.
        if(allLayouts != null) {
            if(allLayouts.IsHidden()) {
                allLayouts.Show(animated, duration, -1.0f, didFinishDelegate);
            } else if(didFinishDelegate != null) {
                didFinishDelegate();
            }
        }
    }

    private void HideCharacter(GameObject obj, Dictionary<string, string> arguments, bool animated, System.Action didFinishDelegate=null) {
        // Same as ShowCharacter with the check reversed: only a visible layout is hidden, and an
        // already hidden one completes at once.
        var duration = FloatFromArgument(arguments, "time", -1.0f);
        var allLayouts = obj.GetComponent<GameUILayout>();
        if(allLayouts != null) {
            if(!allLayouts.IsHidden()) {
                allLayouts.Hide(animated, duration, -1.0f, didFinishDelegate);
            } else if(didFinishDelegate != null) {
                didFinishDelegate();
            }
        }
    }

    private void SetCharacterColor(GameObject obj, Dictionary<string, string> arguments, bool animated, System.Action didFinishDelegate=null) {
        // "color" is parsed as r,g,b[,a]. A missing argument gives white, which also clears an
        // earlier tint.
        var color = ColorFromArgument(arguments, "color");

        if(animated) {
            // The animated tint takes 0.15 s by default, shorter than other animations.
            var duration = FloatFromArgument(arguments, "time", 0.15f);
            QUABERENActionNGUITweenColorRecursive.ActionTo(obj, duration, color)
                .Play(delegate() {
                    if(didFinishDelegate != null) {
                        didFinishDelegate();
                    }
                });
        } else {
            // The immediate path does not call didFinishDelegate. Its callers complete through
            // their FinishActionIfNecessary(arguments, false) call, which finishes when
            // "immediate" is set.
            GameUIUtility.SetColor(obj, color);
        }
    }

    private void SetCharacterOffset(GameObject obj, Dictionary<string, string> arguments, bool animated, System.Action didFinishDelegate=null) {
        // "offset" is parsed as x,y[,z] with zero for missing parts, so a missing offset puts the
        // anchor back at its pivot.
        var offset = Vector3FromArgument(arguments, "offset");

        if(animated) {
            var duration = FloatFromArgument(arguments, "time", defaultAnimationDuration);
            // Moves in local space with an ease-out curve; the delegate runs when the tween
            // completes.
            QUABERENActioniTween.Action(obj, "MoveTo",
                                   "time", duration,
                                   "position", offset,
                                   "islocal", true,
                                   "easetype", iTween.EaseType.easeOutQuint)
                .Play(delegate() {
                    if(didFinishDelegate != null) {
                        didFinishDelegate();
                    }
                });
        } else {
            obj.transform.localPosition = offset;
        }
    }

    private void SetCharacterScale(GameObject obj, Dictionary<string, string> arguments, bool animated, System.Action didFinishDelegate=null) {
        // A missing "scale" gives Vector3.one, so scale actions without it restore normal size.
        var scale = Vector3FromArgument(arguments, "scale", Vector3.one);

        if(animated) {
            var duration = FloatFromArgument(arguments, "time", defaultAnimationDuration);
            QUABERENActioniTween.Action(obj, "ScaleTo",
                                   "time", duration,
                                   "scale", scale,
                                   "islocal", true,
                                   "easetype", iTween.EaseType.easeOutQuint)
                .Play(delegate() {
                    if(didFinishDelegate != null) {
                        didFinishDelegate();
                    }
                });
        } else {
            obj.transform.localScale = scale;
        }
    }

    private void WaitForTap() {
        // Sets the wait flag that DidPressOverlay checks and shows the tap prompt at full alpha.
        isWaitingForTap = true;
        tapToNext.SetActive(true);
        GameUIUtility.SetAlphaRecursively(tapToNext, 1.0f);
    }

    private void WaitForTapArea() {
        // Arms the tap area; DidPressTapArea clears the flag on the next press.
        isWaitingForTapArea = true;
        tapArea.SetActive(true);
        GameUIUtility.SetAlphaRecursively(tapToNext, 1.0f);
    }

    private void ClickObject(GameObject obj) {
        // The clicked object is recorded even when null, so IsLastClickedObject(null) can be true
        // afterwards.
        lastClickedObj = obj;
        if (obj != null){
            // Sends a press and then a click to the object, the message names an NGUI button
            // handles. Objects without handlers ignore them.
            obj.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
            obj.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
        }
    }

    public bool IsLastClickedObject(GameObject obj){
        return obj == lastClickedObj;
    }

    private void ThrowTapEventToLabyrinth(Vector3 pos) {
        // The labyrinth may not exist in the current scene, in which case the tap is dropped.
        var labyrinth = Labyrinth.GetInstance();
        if(labyrinth != null) {
            labyrinth.ClickTile(pos);
        }
    }

    private void HideGuideArrowAndSpotLight() {
        // Only "ignoreFinish" is set, so both hides are animated with their default times but
        // report nothing.
        var parameters = new Dictionary<string, string>();
        parameters.Add("ignoreFinish", "1");
        HideGuideArrow(parameters);
        HideSpotlight(parameters);
    }

    private string CutDecoratedTextBeforeIndex(string text, int index) {
        // An index below 1 leaves the text as it is.
        if(index < 1) {
            return text;
        }
        // The cut part runs up to, but not including, the character at index - 1. For "abc\ndef"
        // and index 4 it is "abc", and the kept part is "def".
        var cutted = text.Substring(0, index - 1);
        // Removes from the cut part every span that opens and closes with the same run of
        // asterisks, and every span opened by an asterisk, digits and a colon and closed by an
        // asterisk. What stays is an opener whose span goes on into the kept text.
        cutted = Regex.Replace(cutted, @"(((?!\\)\*)+).+?\1|((?!\\)\*)\d+:.+?\3", string.Empty);
        var anchor = string.Empty;
        // The first remaining opener, a run of asterisks or asterisk-digits-colon, is captured. If
        // none is found the group's value is empty and anchor stays empty.
        var match = Regex.Match(cutted, @"(((?!\\)\*)+|(?!\\)\*\d+:)");
        if(match != null) {
            anchor = match.Groups[1].Value;
        }
        for(var i = 0; i < messageAnchorIndices.Count; i++) {
            // Every recorded line start moves back by the number of removed characters minus the
            // re-added opener. In the "abc\ndef" example each index drops by 4.
            messageAnchorIndices[i] -= index - anchor.Length;
        }
        // The open opener is put back in front of the kept text, so its decoration still applies
        // to the text that remains.
        return anchor + text.Substring(index);
    }

    private string CutOldestLine(string text) {
        // Counts newlines as the length lost by removing them. "a\nb\nc" gives 2.
        var countOfLines = text.Length - text.Replace("\n", string.Empty).Length;

        if(countOfLines > maxCountOfLines) {
            // Cuts through the first newline; IndexOf + 1 is the index of the first character of
            // the second line.
            return CutDecoratedTextBeforeIndex(text, text.IndexOf("\n") + 1);
        }

        return text;
    }

    private void ClearMessageText(bool resetsAddingMessageCharacterSpeed=true) {
        // Both labels are emptied, so clearing works whichever label was showing.
        messageLabel.Text = string.Empty;
        centeredMessageLabel.Text = string.Empty;

        if(messageAnchorIndices != null) {
            // Old line starts point into text that no longer exists, so they are dropped with it.
            messageAnchorIndices.Clear();
        }

        // Resetting the last height means the first line of new text is not taken for a wrap.
        prevMessageLabelHeight = 0.0f;

        // ShowMessage passes false here, so a speed set by SetMessageSpeed lasts for its message.
        if(resetsAddingMessageCharacterSpeed) {
            addingMessageCharacterSpeed = defaultAddingMessageCharacterSpeed;
        }
    }

    /// <summary>
    /// The label is not cleared here, so new characters are appended after what messageLabel
    /// already holds. AddMessage and AddNewLine rely on this.
    /// </summary>
    private void StartAddingMessageText(string text, System.Action didFinishDelegate) {
        addingMessageText = text;
        didFinishAddingMessageTextDelegate = didFinishDelegate;
        addingMessageCharacterIndex = 0;
        isAddingMessageCharacters = true;
    }

    private int AddMessageCharacters(int characterCount) {
        // Zero or negative requests add nothing and return 0; Update keeps building its total
        // until a whole character is owed.
        if(!isAddingMessageCharacters || characterCount < 1) {
            return 0;
        }
        // The request is capped at the characters left, so asking for 50 when 3 remain adds 3.
        var substring = addingMessageText.Substring(addingMessageCharacterIndex, Mathf.Min(characterCount, addingMessageText.Length - addingMessageCharacterIndex));
        // If the chunk ends on an asterisk, the rest of that markup opener is pulled into the same
        // chunk so the label never holds half a marker.
        if(Regex.IsMatch(substring, @"(?!\\)\*$")) {
            // Looks right after the chunk for more asterisks or digits and a colon (group 1), and
            // for the single next character (group 2).
            var lookForward = Regex.Match(addingMessageText.Substring(addingMessageCharacterIndex + substring.Length), @"^(\*+|\d+:)?(.)?");
            if(lookForward != null) {
                // If the chunk was only the asterisk, the next visible character is added too. For
                // "*2:red*" from index 0 with a count of 1, the chunk becomes "*2:r" and the count
                // 4.
                var suffixText = substring.Length == 1 ? lookForward.Groups[2].Value : string.Empty;
                substring = substring + lookForward.Groups[1].Value + suffixText;
                // The count grows by whatever was pulled in, so the index advance and Update's
                // carried total stay correct.
                characterCount += lookForward.Groups[1].Value.Length + suffixText.Length;
            }
        }
        messageLabel.Text += substring;

        // A height increase after appending means the text wrapped or broke onto a new line.
        if(messageLabel.transform.localScale.y > prevMessageLabelHeight) {
            if(messageLabel.Text.Length > 1) {
                // The new line is taken to start where this chunk began. A lone newline chunk
                // instead records the end of the text, where the next line will start.
                var index = messageLabel.Text.Length - (substring != "\n" ? substring.Length : 0);
                messageAnchorIndices.Add(index);
                // While the label is taller than the threshold, text is cut at the oldest recorded
                // line start. Each cut shifts the remaining indices, and the loop stops once none
                // are left.
                while(messageLabel.transform.localScale.y > messageLabelHeightThreshold && messageAnchorIndices.Count > 0) {
                    index = messageAnchorIndices[0];
                    // Indices that fall outside the current text after earlier cuts are dropped
                    // without cutting.
                    if(index >= 0 && index <= messageLabel.Text.Length - 1) {
                        messageLabel.Text = CutDecoratedTextBeforeIndex(messageLabel.Text, index);
                    }
                    messageAnchorIndices.RemoveAt(0);
                }
            }
            // Saved even when nothing was cut, so the next wrap is measured from the current
            // height.
            prevMessageLabelHeight = messageLabel.transform.localScale.y;
        }

        addingMessageCharacterIndex += characterCount;
        // The run ends once the index passes the last character: for 10 characters, when it
        // reaches 10.
        if(addingMessageCharacterIndex > addingMessageText.Length - 1) {
            // Typing is stopped before the delegate runs, so the delegate can start a new typing
            // run without it being cancelled.
            StopAddingMessageText();
            if(didFinishAddingMessageTextDelegate != null) {
                didFinishAddingMessageTextDelegate();
            }
        }
        // Returns the adjusted count, which may be larger than requested.
        return characterCount;
    }

    private void StopAddingMessageText() {
        isAddingMessageCharacters = false;
        // The typing sound loop always ends together with the run.
        StopMessageSound();
    }

    private void SkipAddingMessageText() {
        // Only marks the skip; Update adds the remaining text on its next frame. With no run in
        // progress nothing changes.
        if(isAddingMessageCharacters) {
            isAddingMessageCharactersSkipped = true;
        }
    }

    private void StopMessageSound() {
        // Needs both an AudioManager and a non-empty sound name.
        if(AudioManager.GetInstance() != null && !string.IsNullOrEmpty(messageTextSoundEffect)) {
            AudioManager.GetInstance().StopLoop(messageTextSoundEffect);
        }
    }

    private void LayoutCenteredMessage() {
        // Keeps x and z and sets y to half the label's height plus the inspector offset. A label
        // 60 high gets y = 30 before the offset.
        centeredMessageLabel.transform.localPosition = new Vector3(centeredMessageLabel.transform.localPosition.x, centeredMessageLabel.transform.localScale.y / 2.0f, centeredMessageLabel.transform.localPosition.z) + centeredMessageLabelOffset;
    }

    private void ClearQueryChoices() {
        // Children are collected first and detached before destruction, so the loop does not
        // change the hierarchy it walks, and childCount is zero right away for the new buttons.
        var objectsToDestroy = new List<GameObject>();
        foreach(Transform child in queryChoicesGrid.transform) {
            objectsToDestroy.Add(child.gameObject);
        }
        queryChoicesGrid.transform.DetachChildren();
        foreach(var obj in objectsToDestroy) {
            DestroyImmediate(obj);
        }
    }

    private void ShowQueryWindow(string query, List<string> choices, List<string> callbacks, bool animated, float duration=0.3f, System.Action didFinishDelegate=null) {
        // Kept for DidPressQueryChoice, which sends the query text with the chosen answer.
        currentQuery = query;
        queryCallbacks = callbacks;

        if(queryWindowAnimation != null) {
            queryWindowAnimation.Stop();
        }

        ClearQueryChoices();
        // Buttons are named QueryButton_1, QueryButton_2 and so on in choice order.
        // DidPressQueryChoice reads the number back from the name.
        for(var i = 0; i < choices.Count; i++) {
            var choiceButton = Instantiate(queryChoicePrefab) as GameObject;
            choiceButton.transform.parent = queryChoicesGrid.transform;
            choiceButton.transform.localScale = queryChoicePrefab.transform.localScale;
            choiceButton.transform.localPosition = Vector3.zero;
            choiceButton.name = string.Format("QueryButton_{0}", i + 1);
            // Only the first label under the button gets the choice text.
            foreach(var choiceLabel in choiceButton.GetComponentsInChildren<UISysFontLabel>(true)) {
                choiceLabel.Text = choices[i];
                break;
            }
            var buttonMessage = choiceButton.GetComponent<UIButtonMessage>();
            if(buttonMessage != null) {
                // Button messages are aimed at this dialog so presses come back to it.
                buttonMessage.target = gameObject;
            }
        }
        // The grid re-lays out the new buttons; the sizes below use its cell size and child count.
        queryChoicesGrid.repositionNow = true;
        // Centers the grid vertically: y = cellHeight * (n - 1) / 2 plus the offset. With 3
        // choices and cells 60 high, that is 60 + 4 = 64.
        queryChoicesGrid.transform.localPosition = new Vector3(queryChoicesGrid.transform.localPosition.x, queryChoicesGrid.cellHeight * (queryChoicesGrid.transform.childCount - 1) / 2.0f, queryChoicesGrid.transform.localPosition.z) + queryChoicesGridOffset;
        // The background is the cell width plus both side margins wide, and n cells plus top and
        // bottom margins tall. With 3 cells of 60 that is 180 + 40 = 220.
        queryWindowBackground.transform.localScale = new Vector3(queryChoicesGrid.cellWidth + queryWindowHorizontalMargin * 2.0f, queryChoicesGrid.cellHeight * queryChoicesGrid.transform.childCount + queryWindowTopMargin + queryWindowBottomMargin, queryWindowBackground.transform.localScale.z);

        var rootObject = GameUIUtility.FindComponentInParents<UIRoot>(gameObject);
        // Under the top pivot the window's center may be at most half the background height plus
        // the margin below the UI's top edge, measured in the pivot's space.
        if(queryWindow.transform.parent.gameObject == topBalloonPivot) {
            var topPoint = GameUIUtility.TopPointInUI(rootObject);
            var maxY = topPoint.y - verticalMargin - queryWindowBackground.transform.localScale.y / 2.0f - topBalloonPivot.transform.localPosition.y;
            if(queryWindow.transform.localPosition.y > maxY) {
                queryWindow.transform.localPosition = new Vector3(queryWindow.transform.localPosition.x, maxY, queryWindow.transform.localPosition.z);
            }
        } else if(queryWindow.transform.parent.gameObject == bottomBalloonPivot) {
            var bottomPoint = GameUIUtility.BottomPointInUI(rootObject);
            var minY = bottomPoint.y + verticalMargin + queryWindowBackground.transform.localScale.y / 2.0f - bottomBalloonPivot.transform.localPosition.y;
            if(queryWindow.transform.localPosition.y < minY) {
                queryWindow.transform.localPosition = new Vector3(queryWindow.transform.localPosition.x, minY, queryWindow.transform.localPosition.z);
            }
        }

        queryWindow.SetActive(true);

        if(animated) {
            // The animated show grows from half scale and fades in from 0.001 together, with an
            // ease-out curve.
            queryWindow.transform.localScale = Vector3.one * 0.5f;
            GameUIUtility.SetAlphaRecursively(queryWindow, 0.001f);
            queryWindowAnimation = QUABERENActionSet.Action
                (QUABERENActioniTween.Action(queryWindow, "ScaleTo",
                                        "time", duration,
                                        "scale", Vector3.one,
                                        "islocal", true,
                                        "easetype", iTween.EaseType.easeOutQuint)
                , QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(queryWindow, duration, 1.0f))
                .Play(delegate() {
                    if(didFinishDelegate != null) {
                        didFinishDelegate();
                    }
                });
        } else {
            // The immediate path sets full size and alpha at once, undoing any state left by an
            // earlier hide animation.
            queryWindow.transform.localScale = Vector3.one;
            GameUIUtility.SetAlphaRecursively(queryWindow, 1.0f);
            if(didFinishDelegate != null) {
                didFinishDelegate();
            }
        }
    }

    private void HideQueryWindow(bool animated, float duration=0.3f, System.Action didFinishDelegate=null) {
        if(queryWindowAnimation != null) {
            queryWindowAnimation.Stop();
        }
        if(animated) {
            // Hiding grows the window to 1.5 times its size while fading it out, and deactivates
            // it when done.
            queryWindowAnimation = QUABERENActionSet.Action
                (QUABERENActioniTween.Action(queryWindow, "ScaleTo",
                                        "time", duration,
                                        "scale", Vector3.one * 1.5f,
                                        "islocal", true,
                                        "easetype", iTween.EaseType.easeInQuint)
                , QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(queryWindow, duration, 0.001f))
                .Play(delegate() {
                    queryWindow.SetActive(false);
                    if(didFinishDelegate != null) {
                        didFinishDelegate();
                    }
                });
        } else {
            queryWindow.SetActive(false);
            if(didFinishDelegate != null) {
                didFinishDelegate();
            }
        }
    }

    private void DidPressQueryChoice(GameObject sender) {
        if(AudioManager.GetInstance() != null) {
            // A confirm sound plays as soon as a choice is pressed, before the window closes.
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
        }
        var duration = defaultAnimationDuration;
        // The choice is resolved only after the window has faded out, so the Lua event fires with
        // the window already gone.
        HideQueryWindow(true, duration, delegate() {
                // Reads the last digit of the button name. ShowQueryWindow(Dictionary) allows at
                // most five choices, so QueryButton_1 to QueryButton_5 give 1 to 5.
                var index = int.Parse(Regex.Replace(sender.name, @"^.*(\d+)$", "$1"));
                // A choice with a non-empty callback raises that Lua event; one without raises the
                // generic "OnQueryButtonDown".
                if(queryCallbacks != null && index >= 1 && index <= queryCallbacks.Count && !string.IsNullOrEmpty(queryCallbacks[index - 1])) {
                    var choiceText = string.Empty;
                    foreach(var choiceLabel in sender.GetComponentsInChildren<UISysFontLabel>(true)) {
                        choiceText = choiceLabel.Text;
                        break;
                    }
                    // The callback gets the query text and the pressed button's first label text,
                    // both converted to Lua strings.
                    PLLuaManager.GetInstance().RaiseEvent(queryCallbacks[index - 1], 
                                                          new object[]{
                                                              QUABERENLuaManager.CSharpToLuaStringConverter(currentQuery),
                                                              QUABERENLuaManager.CSharpToLuaStringConverter(choiceText),
                                                          });
                } else {
                    // The generic event gets the query text and the 1-based choice number.
                    PLLuaManager.GetInstance().RaiseEvent("OnQueryButtonDown",
                                                          new object[]{
                                                              QUABERENLuaManager.CSharpToLuaStringConverter(currentQuery),
                                                              index,
                                                          });
                }
            });
    }

    // -------------------------------------------------------------------------
    // functions for actions

    private bool BoolFromArgument(Dictionary<string, string> arguments, string key, bool defaultValue=false) {
        // Flags are integer strings; "0" is false and any other integer true. A value such as
        // "true" makes int.Parse throw.
        if((arguments != null) && arguments.ContainsKey(key)) {
            return (int.Parse(arguments[key]) != 0);
        }
        return defaultValue;
    }

    private string StringFromArgument(Dictionary<string, string> arguments, string key, string defaultValue="") {
        // A null dictionary or missing key gives the default; present values are returned as they
        // are, even when empty.
        if((arguments != null) && arguments.ContainsKey(key)) {
            return arguments[key];
        }
        return defaultValue;
    }

    private int IntFromArgument(Dictionary<string, string> arguments, string key, int defaultValue=0) {
        // Non-integer values throw from int.Parse instead of falling back to the default.
        if((arguments != null) && arguments.ContainsKey(key)) {
            return int.Parse(arguments[key]);
        }
        return defaultValue;
    }

    private float FloatFromArgument(Dictionary<string, string> arguments, string key, float defaultValue=0.0f) {
        // Uses float.Parse with no fallback, so an unreadable value throws out of the calling
        // action.
        if((arguments != null) && arguments.ContainsKey(key)) {
            return float.Parse(arguments[key]);
        }
        return defaultValue;
    }

    private Vector3 Vector3FromArgument(Dictionary<string, string> arguments, string key, Vector3 defaultValue) {
        var vec = defaultValue;
        if((arguments != null) && arguments.ContainsKey(key)) {
            // Comma-separated parts fill x, y and z in order, and missing parts keep the default.
            // "1,2" with a zero default gives (1, 2, 0).
            var components = arguments[key].Split(',');
            try {
                if(components.Length >= 1) {
                    vec.x = float.Parse(components[0]);
                }
                if(components.Length >= 2) {
                    vec.y = float.Parse(components[1]);
                }
                if(components.Length >= 3) {
                    vec.z = float.Parse(components[2]);
                }
            } catch {
                Debug.LogWarning("Parse error.");
            }
        }
        return vec;
    }

    private Vector3 Vector3FromArgument(Dictionary<string, string> arguments, string key) {
        return Vector3FromArgument(arguments, key, Vector3.zero);
    }

    private Color ColorFromArgument(Dictionary<string, string> arguments, string key, Color defaultValue) {
        var color = defaultValue;
        if((arguments != null) && arguments.ContainsKey(key)) {
            // Parts fill r, g, b and a in order on top of the default, so "1,0,0" over white gives
            // opaque red.
            var components = arguments[key].Split(',');
            try {
                if(components.Length >= 1) {
                    color.r = float.Parse(components[0]);
                }
                if(components.Length >= 2) {
                    color.g = float.Parse(components[1]);
                }
                if(components.Length >= 3) {
                    color.b = float.Parse(components[2]);
                }
                if(components.Length >= 4) {
                    color.a = float.Parse(components[3]);
                }
            } catch {
                Debug.LogWarning("Parse error.");
            }
        }
        return color;
    }

    private Color ColorFromArgument(Dictionary<string, string> arguments, string key) {
        // A missing "color" gives white.
        return ColorFromArgument(arguments, key, Color.white);
    }

    public void DoAction(string action, Dictionary<string, string> arguments) {
        // どのタイミングでtapToNextが必要かわからないので、常に消しておく
        tapToNext.SetActive(false);
        // Looks up a public method with this exact name and a single Dictionary<string, string>
        // parameter, so private helpers and differently named overloads cannot be reached from
        // scripts.
        var method = typeof(DialogUIController).GetMethod(action,
                                                          new[] { typeof(Dictionary<string, string>) });
        if(method != null) {
            object[] parameters = new object[] { arguments };
            // The caller's dictionary itself is passed, so defaults that actions write into it,
            // such as "waitForTap", are visible to the caller afterwards.
            method.Invoke(this, parameters);
        } else {
            // Unknown action names are only logged and do not complete, so a script waiting on
            // them does not advance.
            Debug.LogWarning(string.Format("Action {0} not found", action));
        }
    }

    private void FinishActionIfNecessary(Dictionary<string, string> arguments) {
        // A null dictionary or a non-zero "ignoreFinish" reports nothing; internal calls use this
        // to reuse actions silently.
        if(arguments != null && !BoolFromArgument(arguments, "ignoreFinish")) {
            // With "waitForTap" the action ends only when the overlay is tapped, through
            // didPressDelegate; otherwise completion is reported right away.
            if(BoolFromArgument(arguments, "waitForTap")) {
                WaitForTap();
            } else {
                DidFinishAction();
            }
        }
    }

    /// <summary>
    /// Animated actions call this twice: with false right after starting and with true from the
    /// animation's callback. Exactly one call passes on, chosen by "immediate" and
    /// "dontWaitForCompletion".
    /// </summary>
    private void FinishActionIfNecessary(Dictionary<string, string> arguments, bool animationFinished) {
        if(arguments != null) {
            if(!BoolFromArgument(arguments, "immediate")) {
                // Normal case: completion waits for the animation to finish.
                if(!BoolFromArgument(arguments, "dontWaitForCompletion") && animationFinished) {
                    FinishActionIfNecessary(arguments);
                } else if(BoolFromArgument(arguments, "dontWaitForCompletion") && !animationFinished) {
                    FinishActionIfNecessary(arguments);
                }
            } else {
                // With "immediate" the first call completes, whether or not the action actually
                // animated.
                if(!animationFinished) {
                    FinishActionIfNecessary(arguments);
                }
            }
        }
    }

    private GameObject FindTargetObject(string target) {
        // NOTE: targetの書式でluaで文字列を取得できるようにする
        if(target.IndexOf("lua:") == 0) {
            object[] obj = PLLuaManager.GetInstance().luaContext.DoString(target.Substring(4));
            if(obj.Length >= 1) {
                // If the Lua code returns nothing, the original "lua:..." string is passed to
                // GameObject.Find.
                target = obj[0].ToString();
            }
        }
        return GameObject.Find(target);
    }

    // -------------------------------------------------------------------------
    // Actions

    public void EnableInput(Dictionary<string, string> arguments) {
        // 入力の有効・無効切り替え
        EnableInput(true);
        // Enables gameplay input and turns off the overlay's collider; DisableInput does the
        // opposite.
        FinishActionIfNecessary(arguments);
    }

    public void DisableInput(Dictionary<string, string> arguments) {
        EnableInput(false);
        FinishActionIfNecessary(arguments);
    }

    public void ShowOverlay(Dictionary<string, string> arguments) {
        // ダイアログのオーバーレイを表示する
        if(!BoolFromArgument(arguments, "immediate")) {
            // Fades in over "time", or the default duration, from near-transparent.
            var duration = FloatFromArgument(arguments, "time", defaultAnimationDuration);
            ShowOverlay(true, duration, delegate() {
                FinishActionIfNecessary(arguments, true);
            });
            // Reports completion now if "dontWaitForCompletion" is set; otherwise the fade's
            // callback reports it.
            FinishActionIfNecessary(arguments, false);
        } else {
            // "immediate" shows at full alpha and reports completion at once.
            ShowOverlay(false);
            FinishActionIfNecessary(arguments);
        }
    }

    public void HideOverlay(Dictionary<string, string> arguments) {
        // ダイアログのオーバーレイを消す
        if(!BoolFromArgument(arguments, "immediate")) {
            var duration = FloatFromArgument(arguments, "time", defaultAnimationDuration);
            HideOverlay(true, duration, delegate() {
                FinishActionIfNecessary(arguments, true);
            });
            FinishActionIfNecessary(arguments, false);
        } else {
            HideOverlay(false);
            FinishActionIfNecessary(arguments);
        }
    }

    public void ShowMessageWindow(Dictionary<string, string> arguments) {
        // メッセージウィンドウを表示する
        if(!BoolFromArgument(arguments, "keepPosition")) {
            var position = StringFromArgument(arguments, "position", "bottom");
            // Bottom is the default, and unknown "position" values also end up at the bottom
            // pivot.
            var pivot = bottomBalloonPivot;
            if(position == "bottom") {
                pivot = bottomBalloonPivot;
            } else if(position == "center") {
                pivot = centerBalloonPivot;
            } else if(position == "top") {
                pivot = topBalloonPivot;
            }
            messageBalloon.transform.parent = pivot.transform;
            Vector3 offset = Vector3FromArgument(arguments, "offset");
            // Only x and y of "offset" are used; z is forced to 0 in the pivot's space.
            messageBalloon.transform.localPosition = new Vector3(offset.x, offset.y, 0.0f);
        }

        // Clears both labels and restores the default typing speed.
        ClearMessageText();
        
        // The grow-and-fade plays only when the window was hidden; showing an already visible
        // window just completes.
        if(!isMessageWindowShown) {
            isMessageWindowShown = true;
            if(!BoolFromArgument(arguments, "immediate")) {
                var duration = FloatFromArgument(arguments, "time", defaultAnimationDuration);
                // The balloon starts at alpha 0.001 and half scale and grows to full size with an
                // ease-out curve while fading in.
                GameUIUtility.SetAlphaRecursively(messageBalloon, 0.001f);
                messageBalloon.transform.localScale = Vector3.one * 0.5f;
                QUABERENActionSet.Action(QUABERENActionNGUITweenColorAlphaRecursive.Action(messageBalloon, duration, 0.001f, 1.0f),
                    QUABERENActioniTween.Action(messageBalloon, "ScaleTo",
                        "time", duration,
                        "scale", Vector3.one,
                        "islocal", true,
                        "easetype", iTween.EaseType.easeOutQuint))
                    .Play(delegate() {
                        FinishActionIfNecessary(arguments, true);
                    });
                FinishActionIfNecessary(arguments, false);
            } else {
                // The immediate path sets full scale and alpha directly.
                messageBalloon.transform.localScale = Vector3.one;
                GameUIUtility.SetAlphaRecursively(messageBalloon, 1.0f);
                FinishActionIfNecessary(arguments);
            }
        } else {
            FinishActionIfNecessary(arguments);
        }
    }

    public void HideMessageWindow(Dictionary<string, string> arguments) {
        // メッセージウィンドウを隠す
        if(isMessageWindowShown) {
            isMessageWindowShown = false;
            if(!BoolFromArgument(arguments, "immediate")) {
                var duration = FloatFromArgument(arguments, "time", defaultAnimationDuration);
                // Fades the balloon to 0.001 while shrinking it to half scale with an ease-in
                // curve.
                QUABERENActionSet.Action(QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(messageBalloon, duration, 0.001f),
                        QUABERENActioniTween.Action(messageBalloon, "ScaleTo",
                            "time", duration,
                            "scale", Vector3.one * 0.5f,
                            "islocal", true,
                            "easetype", iTween.EaseType.easeInQuint))
                    .Play(delegate() {
                        // The title is hidden only after the fade, so it disappears with the
                        // balloon. The null dictionary keeps HideTitle from reporting.
                        HideTitle(null);
                        FinishActionIfNecessary(arguments, true);
                    });
                FinishActionIfNecessary(arguments, false);
            } else {
                // The immediate path changes only alpha and leaves the balloon's scale as it was.
                GameUIUtility.SetAlphaRecursively(messageBalloon, 0.001f);
                HideTitle(null);
                FinishActionIfNecessary(arguments);
            }
        } else {
            FinishActionIfNecessary(arguments);
        }
    }

    public void ShowTitleAtLeft(Dictionary<string, string> arguments) {
        // ダイアログの左側に名前を配置する
        ShowTitle(TextFormatter.Format(StringFromArgument(arguments, "title"), TextReplacements.GetDictionary()), leftTitlePivot);
        FinishActionIfNecessary(arguments);
    }

    public void ShowTitleAtRight(Dictionary<string, string> arguments) {
        // ダイアログの右側に名前を配置する
        ShowTitle(TextFormatter.Format(StringFromArgument(arguments, "title"), TextReplacements.GetDictionary()), rightTitlePivot);
        FinishActionIfNecessary(arguments);
    }

    public void HideTitle(Dictionary<string, string> arguments) {
        // 名前を隠す
        foreach (var widget in title.GetComponentsInChildren<UIWidget>(true)) {
            widget.enabled = false;
        }
        FinishActionIfNecessary(arguments);
    }

    public void ShowMessage(Dictionary<string, string> arguments) {
        // メッセージを表示する
        if(!arguments.ContainsKey("waitForTap")) {
            arguments["waitForTap"] = "1";
        }

        // Switches to the regular label at full alpha and turns off the centered one.
        messageLabel.gameObject.SetActive(true);
        GameUIUtility.SetAlphaRecursively(messageLabel.gameObject, 1.0f);
        centeredMessageLabel.gameObject.SetActive(false);

        // Clears text but keeps the current typing speed.
        ClearMessageText(false);

        var message = TextFormatter.Format(StringFromArgument(arguments, "message"), TextReplacements.GetDictionary());
        if(!BoolFromArgument(arguments, "immediate")) {
            // The animated path types the message out; completion comes from the end of typing or,
            // with "dontWaitForCompletion", right away.
            StartAddingMessageText(message, delegate() {
                FinishActionIfNecessary(arguments, true);
            });
            FinishActionIfNecessary(arguments, false);
        } else {
            // The immediate path sets the whole text at once. No line starts are recorded, so
            // height trimming does not apply to this text.
            messageLabel.Text = message;
            FinishActionIfNecessary(arguments);
        }
    }

    public void AddMessage(Dictionary<string, string> arguments) {
        // メッセージを追加表示する
        if(!arguments.ContainsKey("waitForTap")) {
            arguments["waitForTap"] = "1";
        }

        messageLabel.gameObject.SetActive(true);
        GameUIUtility.SetAlphaRecursively(messageLabel.gameObject, 1.0f);
        centeredMessageLabel.gameObject.SetActive(false);

        // The old text is kept, and typing continues at its end.
        var appendMessage = TextFormatter.Format(StringFromArgument(arguments, "message"), TextReplacements.GetDictionary());
        if(!BoolFromArgument(arguments, "immediate")) {
            StartAddingMessageText(appendMessage, delegate() {
                FinishActionIfNecessary(arguments, true);
            });
            FinishActionIfNecessary(arguments, false);
        } else {
            // The immediate path appends without typing or trimming.
            messageLabel.Text += appendMessage;
            FinishActionIfNecessary(arguments);
        }
    }

    public void AddNewLine(Dictionary<string, string> arguments) {
        // メッセージに改行を追加表示する
        if(!arguments.ContainsKey("waitForTap")) {
            arguments["waitForTap"] = "1";
        }

        messageLabel.gameObject.SetActive(true);
        GameUIUtility.SetAlphaRecursively(messageLabel.gameObject, 1.0f);
        centeredMessageLabel.gameObject.SetActive(false);

        // A newline is put before the formatted text, so the new text starts on its own line; the
        // newline is typed like any other character.
        var additionalMessage = "\n" + TextFormatter.Format(StringFromArgument(arguments, "message"), TextReplacements.GetDictionary());
        if(!BoolFromArgument(arguments, "immediate")) {
            StartAddingMessageText(additionalMessage, delegate() {
                FinishActionIfNecessary(arguments, true);
            });
            FinishActionIfNecessary(arguments, false);
        } else {
            messageLabel.Text += additionalMessage;
            FinishActionIfNecessary(arguments);
        }
    }

    public void ClearMessage(Dictionary<string, string> arguments) {
        // メッセージを消す
        ClearMessageText();
        FinishActionIfNecessary(arguments);
    }

    public void SetMessageSpeed(Dictionary<string, string> arguments) {
        // メッセージの速度を変更する
        addingMessageCharacterSpeed = IntFromArgument(arguments, "speed", defaultAddingMessageCharacterSpeed);
        if(addingMessageCharacterSpeed < 1) {
            addingMessageCharacterSpeed = defaultAddingMessageCharacterSpeed;
        }
        FinishActionIfNecessary(arguments);
    }

    public void CenteredMessage(Dictionary<string, string> arguments) {
        // メッセージを画面中央に表示する
        if(!arguments.ContainsKey("waitForTap")) {
            arguments["waitForTap"] = "1";
        }

        messageLabel.gameObject.SetActive(false);
        centeredMessageLabel.gameObject.SetActive(true);
        // Copies the regular label's font size, undoing a shout size left by an earlier
        // ShoutMessage.
        centeredMessageLabel.FontSize = messageLabel.FontSize;
        GameUIUtility.SetAlphaRecursively(centeredMessageLabel.gameObject, 1.0f);

        // Clearing comes before the new text is assigned, because ClearMessageText also empties
        // centeredMessageLabel.
        ClearMessageText();

        var message = TextFormatter.Format(StringFromArgument(arguments, "message"), TextReplacements.GetDictionary());
        centeredMessageLabel.Text = message;

        // The label is placed in LateUpdate.
        needsToLayoutCenteredMessage = true;

        FinishActionIfNecessary(arguments);
    }

    public void ShoutMessage(Dictionary<string, string> arguments) {
        // メッセージを叫ばせる
        if(!arguments.ContainsKey("waitForTap")) {
            arguments["waitForTap"] = "1";
        }

        messageLabel.gameObject.SetActive(false);
        centeredMessageLabel.gameObject.SetActive(true);
        // Same as CenteredMessage but with the inspector shout size and a shake of the balloon.
        centeredMessageLabel.FontSize = shoutFontSize;
        GameUIUtility.SetAlphaRecursively(centeredMessageLabel.gameObject, 1.0f);

        ClearMessageText();

        var message = TextFormatter.Format(StringFromArgument(arguments, "message"), TextReplacements.GetDictionary());
        centeredMessageLabel.Text = message;

        needsToLayoutCenteredMessage = true;

        if(!BoolFromArgument(arguments, "immediate")) {
            var duration = FloatFromArgument(arguments, "time", defaultAnimationDuration);
            // The shake goes "shakeAmount" units each way in x and y (10 by default) in local
            // space for "time" seconds.
            var shakeAmount = FloatFromArgument(arguments, "shakeAmount", 10.0f);
            QUABERENActioniTween.Action(messageBalloon, "ShakePosition",
                                   "time", duration,
                                   "x", shakeAmount,
                                   "y", shakeAmount,
                                   "islocal", true)
                .Play(delegate() {
                    // After shaking, the balloon is put back at its pivot origin, which also drops
                    // any offset given to ShowMessageWindow.
                    messageBalloon.transform.localPosition = Vector3.zero;
                    FinishActionIfNecessary(arguments, true);
                });
            FinishActionIfNecessary(arguments, false);
        } else {
            FinishActionIfNecessary(arguments);
        }
    }

    private OtherCharacterLayer GetOtherCharacterLayer(string name, bool isLeftRight) {
        // With isLeftRight the names "left" and "right" find the fixed layers before the on-demand
        // list is searched.
        if(isLeftRight == true) {
            if(baseCharacterLayer[0].name == name) {
                return baseCharacterLayer[0];
            } else if(baseCharacterLayer[1].name == name) {
                return baseCharacterLayer[1];
            }
        }
        // On-demand layers are matched by name in creation order; the first match wins.
        foreach(var layer in otherCharacterLayer) {
            if(layer.name == name) {
                return layer;
            }
        }
        return null;
    }

    public OtherCharacterLayer GetOtherCharacterLayer(Dictionary<string, string> arguments, bool isNewLayer, bool isLeftRight) {
        // 対象となるキャラクタレイヤーを返す
        var layerName = StringFromArgument(arguments, "layer", string.Empty);

        // The name "none" gives no layer, so the calling action does nothing to characters and
        // just completes.
        if(layerName == "none") {
            return null;
        }

        // A missing "layer" gives the empty name, which is looked up, and for creating calls
        // stored, like any other name.
        var layer = GetOtherCharacterLayer(layerName, isLeftRight);
        if(layer != null) {
            return layer;
        }

        if(isNewLayer == true) {
            // "parent" may name any layer, including "left" or "right". An unknown or missing
            // parent leaves the new layer at the top level.
            var parentName = StringFromArgument(arguments, "parent", string.Empty);
            var parent = GetOtherCharacterLayer(parentName, true);

            var newLayer = new OtherCharacterLayer();
            newLayer.pivot = Instantiate(otherCharacterPivotPrefab) as GameObject;
            newLayer.name = layerName;
            // The prefab's CharacterAnchor and its OtherCharacterTex texture become the new
            // layer's anchor and texture.
            newLayer.texture = newLayer.pivot.transform.Find("CharacterAnchor/OtherCharacterTex").gameObject.GetComponent<UITextureWithURL>();
            newLayer.anchor = newLayer.pivot.transform.Find("CharacterAnchor").gameObject;

            if(parent == null) {
                // A top-level layer sits under characterPivot at the left pivot's height and x =
                // 0.
                newLayer.pivot.transform.parent = characterPivot.transform;
                newLayer.pivot.transform.localPosition = new Vector3(0.0f, leftCharacterPivot.transform.localPosition.y, 0.0f);
            } else {
                // A child layer is attached to the parent's anchor, so it moves with the parent's
                // offset, at local z = -1.
                newLayer.pivot.transform.parent = parent.anchor.transform;
                newLayer.pivot.transform.localPosition = new Vector3(0.0f, 0.0f, -1.0f);
            }

            newLayer.pivot.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

            // The layer is registered only after setup, so lookups never see a half-built layer.
            otherCharacterLayer.Add(newLayer);
            return newLayer;
        }

        return null;
    }

    public void ShowOtherCharacter(Dictionary<string, string> arguments) {
        // 差分キャラを表示する
        var otherCharacterLayer = GetOtherCharacterLayer(arguments, true, true);

        if(otherCharacterLayer != null) {
            var animated = !BoolFromArgument(arguments, "immediate");

            SetCharacterOffset(otherCharacterLayer.anchor.gameObject, arguments, animated);
            SetCharacterScale(otherCharacterLayer.pivot, arguments, animated);
            // The load callback is empty, and completion below does not wait for the image or the
            // animations.
            SetCharacterTexture(otherCharacterLayer.texture, arguments,
                                delegate {
                                });
            SetCharacterColor(otherCharacterLayer.anchor.gameObject, arguments, animated);
        }
        FinishActionIfNecessary(arguments);
    }

    public void SetOtherCharacter(Dictionary<string, string> arguments) {
        // 差分キャラの設定を変更する     
        var otherCharacterLayer = GetOtherCharacterLayer(arguments, true, true);

        if(otherCharacterLayer != null)
        {
            var animated = !BoolFromArgument(arguments, "immediate");

            SetCharacterOffset(otherCharacterLayer.anchor.gameObject, arguments, animated);
            SetCharacterScale(otherCharacterLayer.pivot, arguments, animated);
            var name = StringFromArgument(arguments, "name", string.Empty);
            if (name != string.Empty) {
                SetCharacterTexture(otherCharacterLayer.texture, arguments,
                                    delegate {
                    });
            }
            SetCharacterColor(otherCharacterLayer.anchor.gameObject, arguments, animated);
        }
        FinishActionIfNecessary(arguments);
    }


    public void HideOtherCharacter(Dictionary<string, string> arguments) {
        // 差分キャラを隠す
        var otherCharacterLayer = GetOtherCharacterLayer(arguments, false, true);

        if(otherCharacterLayer != null)
        {
            HideCharacter(otherCharacterLayer.pivot, arguments, !BoolFromArgument(arguments, "immediate"));
        }
        FinishActionIfNecessary(arguments);
    }

    public void HideOtherAllCharacter(Dictionary<string, string> arguments) {
        //全ての差分キャラの隠す
        HideOtherAllCharacterImpl (arguments);
        FinishActionIfNecessary(arguments);
    }

    public void HideOtherAllCharacterImpl(Dictionary<string, string> arguments) {
        // Each on-demand layer is hidden, animated unless "immediate" is set; none of them reports
        // completion.
        foreach(var otherCharacterLayer in otherCharacterLayer) {
            HideCharacter(otherCharacterLayer.pivot, arguments, !BoolFromArgument(arguments, "immediate"));
        }
    }

    public void ClearOtherAllCharacter(Dictionary<string, string> arguments) {
        ClearOtherAllCharacterImpl();
        FinishActionIfNecessary(arguments);
    }

    public void ClearOtherAllCharacterImpl() {
        // Each layer's Clear runs before it is removed from the list, taking items from the front
        // until the list is empty.
        while(otherCharacterLayer.Count != 0) {
            otherCharacterLayer[0].Clear();
            otherCharacterLayer.RemoveAt(0);
        }
    }

    public void ClearOtherCharacter(Dictionary<string, string> arguments) {
        // 差分キャラを取り除く
        var otherCharacterLayer = GetOtherCharacterLayer(arguments, false, false);

        if(otherCharacterLayer != null) {
            otherCharacterLayer.Clear();
            // this. is needed because the local variable hides the field of the same name.
            this.otherCharacterLayer.Remove(otherCharacterLayer);
        }
        FinishActionIfNecessary(arguments);
    }

    public void SetOtherCharacterOffset(Dictionary<string, string> arguments) {
        // 差分キャラの表示位置を変更する

        var otherCharacterLayer = GetOtherCharacterLayer(arguments, false, true);

        if(otherCharacterLayer != null)
        {
            // The offset, scale and color actions target only existing layers and complete at
            // once, without waiting for their animations.
            SetCharacterOffset(otherCharacterLayer.anchor.gameObject, arguments, !BoolFromArgument(arguments, "immediate"), delegate() {});
        }
        FinishActionIfNecessary(arguments);
        
    }

    public void SetOtherCharacterScale(Dictionary<string, string> arguments) {
        // 差分キャラの大きさを変更する

        var otherCharacterLayer = GetOtherCharacterLayer(arguments, false, true);

        if(otherCharacterLayer != null) {
            SetCharacterScale(otherCharacterLayer.pivot, arguments, !BoolFromArgument(arguments, "immediate"), delegate() {});
        }
        FinishActionIfNecessary(arguments);
    }

    public void SetOtherCharacterColor(Dictionary<string, string> arguments) {
        // 差分キャラの色を設定する

        var otherCharacterLayer = GetOtherCharacterLayer(arguments, false, true);

        if(otherCharacterLayer != null) {
            SetCharacterColor(otherCharacterLayer.anchor.gameObject, arguments, !BoolFromArgument(arguments, "immediate"), delegate() {});
        }
        FinishActionIfNecessary(arguments);
    }

    public void ChangeSpeakerToOtherCharacter(Dictionary<string, string> arguments) {
        // 並べられたキャラのフォーカスを変更する
        var otherCharacterLayer = GetOtherCharacterLayer(arguments, false, true);

        var animated = !BoolFromArgument(arguments, "immediate");
        // Focus changes take 0.15 s by default.
        var duration = FloatFromArgument(arguments, "time", 0.15f);

        foreach(var layer in this.otherCharacterLayer) {
            ChangeSpeakerToLayer(layer, layer == otherCharacterLayer, animated, duration);
        }

        //LeftCharacterとRightCharacterにフォーカスが当たった時にも見栄え良くする
        ChangeSpeakerToLayer(baseCharacterLayer[0], baseCharacterLayer[0] == otherCharacterLayer, animated, duration);
        ChangeSpeakerToLayer(baseCharacterLayer[1], baseCharacterLayer[1] == otherCharacterLayer, animated, duration);

        FinishActionIfNecessary(arguments);
    }

    public void ChangeSpeakerToLayer(OtherCharacterLayer layer, bool isHilite, bool isAnim, float duration){
        // The speaker gets white and the others 50 % grey, applied to the texture object, not the
        // anchor that the color actions tint.
        var value = isHilite ? 1.0f : 0.5f;
        var color = new Color(value, value, value);
        if(isAnim) {
            QUABERENActionNGUITweenColor.ActionTo(layer.texture.gameObject, duration, color)
                .Play(delegate {});
        } else {
            GameUIUtility.SetColor(layer.texture.gameObject, color);
        }
    }

    public void SetLeftCharacter(Dictionary<string, string> arguments) {
        // Offset and scale are applied at once before the image loads; the color waits for the
        // load so it is not undone by the white reset in SetCharacterTexture.
        SetCharacterOffset(leftCharacterAnchor.gameObject, arguments, false);
        SetCharacterScale(leftCharacterPivot, arguments, false);
        SetCharacterTexture(leftCharacterTexture, arguments, delegate { 
            // The texture reference is set again on the left layer inside the load callback,
            // before the color is applied.
            baseCharacterLayer[0].texture = leftCharacterTexture;
            SetCharacterColor(leftCharacterAnchor.gameObject, arguments, false);
            FinishActionIfNecessary(arguments, true);
        });
        // Without "immediate" or "dontWaitForCompletion", completion waits for the image load in
        // the callback above.
        FinishActionIfNecessary(arguments, false);
    }

    public void SetRightCharacter(Dictionary<string, string> arguments) {
        SetCharacterOffset(rightCharacterAnchor.gameObject, arguments, false);
        SetCharacterScale(rightCharacterPivot, arguments, false);
        SetCharacterTexture(rightCharacterTexture, arguments, delegate { 
            baseCharacterLayer[1].texture = rightCharacterTexture;
            SetCharacterColor(rightCharacterAnchor.gameObject, arguments, false);
            FinishActionIfNecessary(arguments, true);
        });
        FinishActionIfNecessary(arguments, false);
    }

    public void ShowLeftCharacter(Dictionary<string, string> arguments) {
        // Placement is applied first, then the image loads; only after the load does the pivot's
        // layout show animate.
        SetCharacterOffset(leftCharacterAnchor.gameObject, arguments, false);
        SetCharacterScale(leftCharacterPivot, arguments, false);
        SetCharacterTexture(leftCharacterTexture, arguments, delegate {
            ShowCharacter(leftCharacterPivot, arguments, !BoolFromArgument(arguments, "immediate"), delegate {
                // Completion is reported when the show ends, or at once if the character was
                // already visible.
                baseCharacterLayer[0].texture = leftCharacterTexture;
                FinishActionIfNecessary(arguments, true);
            });
        });
        FinishActionIfNecessary(arguments, false);
    }

    public void ShowRightCharacter(Dictionary<string, string> arguments) {
        SetCharacterOffset(rightCharacterAnchor.gameObject, arguments, false);
        SetCharacterScale(rightCharacterPivot, arguments, false);
        SetCharacterTexture(rightCharacterTexture, arguments, delegate { 
            ShowCharacter(rightCharacterPivot, arguments, !BoolFromArgument(arguments, "immediate"), delegate {
                baseCharacterLayer[1].texture = rightCharacterTexture;
                FinishActionIfNecessary(arguments, true);
            });
        });
        FinishActionIfNecessary(arguments, false);
    }

    public void HideLeftCharacter(Dictionary<string, string> arguments) {
        // The hide reports through its callback; an already hidden side completes through the same
        // callback right away.
        HideCharacter(leftCharacterPivot, arguments, !BoolFromArgument(arguments, "immediate"), delegate {
            FinishActionIfNecessary(arguments, true);
        });
        FinishActionIfNecessary(arguments, false);
    }

    public void HideRightCharacter(Dictionary<string, string> arguments) {
        HideCharacter(rightCharacterPivot, arguments, !BoolFromArgument(arguments, "immediate"), delegate {
            FinishActionIfNecessary(arguments, true);
        });
        FinishActionIfNecessary(arguments, false);
    }

    public void HideBothCharacters(Dictionary<string, string> arguments) {
        // Records which sides were visible so ResumeCharacters can bring back just those.
        resumesLeftCharacter = false;
        resumesRightCharacter = false;
        var layout = leftCharacterPivot.GetComponent<GameUILayout>();
        if(layout != null) {
            resumesLeftCharacter = !layout.IsHidden();
        }
        layout = rightCharacterPivot.GetComponent<GameUILayout>();
        if(layout != null) {
            resumesRightCharacter = !layout.IsHidden();
        }
        // Only the left hide reports completion; the right side and all on-demand layers are
        // hidden without reporting.
        HideLeftCharacter(arguments);
        HideCharacter(rightCharacterPivot, arguments, !BoolFromArgument(arguments, "immediate"));
        HideOtherAllCharacterImpl(arguments);
    }

    public void ResumeCharacters(Dictionary<string, string> arguments) {
        var animated = !BoolFromArgument(arguments, "immediate");
        // A single shared completion callback for ResumeCharacters.
        var closure = new System.Action(delegate {
            FinishActionIfNecessary(arguments, true);
        });
        if(resumesLeftCharacter) {
            ShowCharacter(leftCharacterPivot, arguments, animated, closure);
        }
        if(resumesRightCharacter) {
            // The right side gets the callback only when the left side is not resumed, so the
            // finished completion is reported once.
            ShowCharacter(rightCharacterPivot, arguments, animated, resumesLeftCharacter ? null : closure);
        }
        FinishActionIfNecessary(arguments, false);
        // Resume flags are one-shot; a second ResumeCharacters shows nothing.
        resumesLeftCharacter = false;
        resumesRightCharacter = false;
    }

    public void SetLeftCharacterColor(Dictionary<string, string> arguments) {
        // 左側のキャラの色を設定する
        SetCharacterColor(leftCharacterAnchor.gameObject, arguments, !BoolFromArgument(arguments, "immediate"),
                          delegate {
                              FinishActionIfNecessary(arguments, true);
                          });
        FinishActionIfNecessary(arguments, false);
    }

    public void SetRightCharacterColor(Dictionary<string, string> arguments) {
        // 右側のキャラの色を設定する
        SetCharacterColor(rightCharacterAnchor.gameObject, arguments, !BoolFromArgument(arguments, "immediate"),
                          delegate {
                              FinishActionIfNecessary(arguments, true);
                          });
        FinishActionIfNecessary(arguments, false);
    }

    public void SetLeftCharacterOffset(Dictionary<string, string> arguments) {
        // 左側のキャラの表示位置を変更する
        SetCharacterOffset(leftCharacterAnchor.gameObject, arguments, !BoolFromArgument(arguments, "immediate"),
                           delegate {
                               FinishActionIfNecessary(arguments, true);
                           });
        FinishActionIfNecessary(arguments, false);
    }

    public void SetRightCharacterOffset(Dictionary<string, string> arguments) {
        // 右側のキャラの表示位置を変更する
        SetCharacterOffset(rightCharacterAnchor.gameObject, arguments, !BoolFromArgument(arguments, "immediate"),
                           delegate {
                               FinishActionIfNecessary(arguments, true);
                           });
        FinishActionIfNecessary(arguments, false);
    }

    public void SetLeftCharacterScale(Dictionary<string, string> arguments) {
        // 左側のキャラの大きさを変更する
        SetCharacterScale(leftCharacterPivot, arguments, !BoolFromArgument(arguments, "immediate"),
                          delegate {
                              FinishActionIfNecessary(arguments, true);
                          });
        FinishActionIfNecessary(arguments, false);
    }

    public void SetRightCharacterScale(Dictionary<string, string> arguments) {
        // 右側のキャラの大きさを変更する
        SetCharacterScale(rightCharacterPivot, arguments, !BoolFromArgument(arguments, "immediate"),
                          delegate {
                              FinishActionIfNecessary(arguments, true);
                          });
        FinishActionIfNecessary(arguments, false);
    }

    public void Wait(Dictionary<string, string> arguments) {
        // ウェイト
        QUABERENActionDelay.Action(FloatFromArgument(arguments, "time"))
            .Play(delegate() {
                FinishActionIfNecessary(arguments, true);
            });
        FinishActionIfNecessary(arguments, false);
    }

    public void WaitForTap(Dictionary<string, string> arguments) {
        // No completion is reported here; the action ends when the overlay is tapped and
        // didPressDelegate runs.
        WaitForTap();
    }

    public void WaitForTapArea(Dictionary<string, string> arguments) {
        // Center is the default alignment; unknown values also use the center pivot.
        var align = StringFromArgument(arguments, "align", "center");
        var pivot = centerAlignedPivot;
        if(align == "top") {
            pivot = topAlignedPivot;
        } else if(align == "bottom") {
            pivot = bottomAlignedPivot;
        }
        tapArea.transform.parent = pivot.transform;

        var offset = Vector3FromArgument(arguments, "offset");
        tapArea.transform.localPosition = new Vector3(offset.x, offset.y, tapArea.transform.localPosition.z);

        // Default tap size of 88 x 88 when no target collider supplies one.
        var targetSize = new Vector3(88.0f, 88.0f, 1.0f);
        var target = StringFromArgument(arguments, "target", string.Empty);
        if(!string.IsNullOrEmpty(target)) {
            targetObj = FindTargetObject(target);
            if(targetObj != null) {
                // Moving to the target's world x and y replaces the local offset set above, so the
                // offset is added again next.
                tapArea.transform.position = new Vector3(targetObj.transform.position.x, targetObj.transform.position.y, tapArea.transform.position.z);
                tapArea.transform.localPosition += offset;

                var collider = targetObj.collider as BoxCollider;
                if(collider != null) {
                    // The target's BoxCollider center is added in x and y, and its size becomes
                    // the default tap size.
                    tapArea.transform.localPosition += new Vector3(collider.center.x, collider.center.y, 0);
                    targetSize = collider.size;
                }
            }
        }

        var boxCollider = tapArea.collider as BoxCollider;
        // An explicit "size" overrides both the 88 x 88 default and the target collider's size.
        boxCollider.size = Vector3FromArgument(arguments, "size", targetSize);

        throwsTapEventToLabyrinth = BoolFromArgument(arguments, "throwTapToLabyrinth");
        hidesGuideArrowAndSpotlightWhenTapped = BoolFromArgument(arguments, "hideArrowAndSpotlight");

        // Like WaitForTap, the action is completed by the tap, not here.
        WaitForTapArea();
    }

    public void SwitchArrowToTutorial(Dictionary<string, string> arguments) {
        guideArrow.isTutorial = BoolFromArgument(arguments, "isTutorial");
        FinishActionIfNecessary(arguments);
    }

    public void ShowGuideArrow(Dictionary<string, string> arguments) {
        var align = StringFromArgument(arguments, "align", "center");
        var pivot = centerAlignedPivot;
        if(align == "top") {
            pivot = topAlignedPivot;
        } else if(align == "bottom") {
            pivot = bottomAlignedPivot;
        }
        guideArrow.transform.parent = pivot.transform;

        var offset = Vector3FromArgument(arguments, "offset");
        guideArrow.transform.localPosition = new Vector3(offset.x, offset.y, guideArrow.transform.localPosition.z);

        // Same placement as the tap area: pivot, offset, then the target's position plus the
        // offset and the collider's x-y center. The arrow has no size.
        var target = StringFromArgument(arguments, "target", string.Empty);
        if(!string.IsNullOrEmpty(target)) {
            var obj = FindTargetObject(target);
            if(obj != null) {
                guideArrow.transform.position = new Vector3(obj.transform.position.x, obj.transform.position.y, guideArrow.transform.position.z);
                guideArrow.transform.localPosition += offset;

                var collider = obj.collider as BoxCollider;
                if(collider != null) {
                    guideArrow.transform.localPosition += new Vector3(collider.center.x, collider.center.y, 0);
                }
            }
        }

        var direction = StringFromArgument(arguments, "direction", "up");
        // The overlay is hidden while the arrow shows, and its old state is saved for
        // HideGuideArrow to bring back.
        resumesOverlay = isOverlayShown;
        if(!BoolFromArgument(arguments, "immediate")) {
            // Arrow animations take 0.15 s by default; "direction" defaults to "up".
            var duration = FloatFromArgument(arguments, "time", 0.15f);
            HideOverlay(true, duration);
            guideArrow.Show(direction, true, duration, delegate() {
                FinishActionIfNecessary(arguments, true);
            });
            FinishActionIfNecessary(arguments, false);
        } else {
            HideOverlay(false);
            guideArrow.Show(direction, false);
            FinishActionIfNecessary(arguments);
        }
    }

    public void HideGuideArrow(Dictionary<string, string> arguments) {
        var animated = !BoolFromArgument(arguments, "immediate");
        var duration = FloatFromArgument(arguments, "time", 0.15f);
        if(animated) {
            guideArrow.Hide(true, duration, delegate() {
                FinishActionIfNecessary(arguments, true);
            });
            FinishActionIfNecessary(arguments, false);
        } else {
            guideArrow.Hide(false);
            FinishActionIfNecessary(arguments);
        }
        // The overlay returns only if ShowGuideArrow or ShowSpotlight saved it as shown. It uses
        // the same animated flag and duration as the hide.
        if(resumesOverlay) {
            ShowOverlay(animated, duration);
            resumesOverlay = false;
        }
    }

    public void ShowSpotlight(Dictionary<string, string> arguments) {
        var type = StringFromArgument(arguments, "type", "fixed");
        SpotlightController spotlight = null;
        // "rectangle" picks the resizable spotlight, and any other type the fixed one; the other
        // spotlight is deactivated.
        if(type == "rectangle") {
            spotlight = rectangleSpotlight;
            fixedSpotlight.gameObject.SetActive(false);
        } else {
            spotlight = fixedSpotlight;
            rectangleSpotlight.gameObject.SetActive(false);
        }

        var align = StringFromArgument(arguments, "align", "center");
        var pivot = centerAlignedPivot;
        if(align == "top") {
            pivot = topAlignedPivot;
        } else if(align == "bottom") {
            pivot = bottomAlignedPivot;
        }
        spotlight.transform.parent = pivot.transform;

        var offset = Vector3FromArgument(arguments, "offset");
        spotlight.transform.localPosition = new Vector3(offset.x, offset.y, spotlight.transform.localPosition.z);

        var targetSize = new Vector3(88.0f, 88.0f, 1.0f);
        var target = StringFromArgument(arguments, "target", string.Empty);
        if(!string.IsNullOrEmpty(target)) {
            var obj = FindTargetObject(target);
            if(obj != null) {
                spotlight.transform.position = new Vector3(obj.transform.position.x, obj.transform.position.y, spotlight.transform.position.z);
                spotlight.transform.localPosition += offset;

                var collider = obj.collider as BoxCollider;
                if(collider != null) {
                    // Unlike the arrow and tap area, the full collider center, z included, is
                    // added here.
                    spotlight.transform.localPosition += collider.center;
                    targetSize = collider.size;
                }
            }
        }

        if(type == "rectangle") {
            // Only the rectangle spotlight is resized: "size" if given, else the target's collider
            // size, else 88 x 88.
            targetSize = Vector3FromArgument(arguments, "size", targetSize);
            ((RectangleSpotlightController)spotlight).SetSize(targetSize.x, targetSize.y);
        }

        // Same overlay save as ShowGuideArrow; HideSpotlight brings it back.
        resumesOverlay = isOverlayShown;
        if(!BoolFromArgument(arguments, "immediate")) {
            var duration = FloatFromArgument(arguments, "time", defaultAnimationDuration);
            HideOverlay(true, duration);
            spotlight.Show(true, duration, delegate() {
                FinishActionIfNecessary(arguments, true);
            });
            FinishActionIfNecessary(arguments, false);
        } else {
            HideOverlay(false);
            spotlight.Show(false);
            FinishActionIfNecessary(arguments);
        }
    }

    public void HideSpotlight(Dictionary<string, string> arguments) {
        var animated = !BoolFromArgument(arguments, "immediate");
        var duration = FloatFromArgument(arguments, "time", defaultAnimationDuration);
        // Collects the active SpotlightControllers below this object, so the spotlight
        // ShowSpotlight deactivated is not hidden again.
        var spotlights = GetComponentsInChildren<SpotlightController>();
        for(var i = 0; i < spotlights.Length; i++) {
            if(animated) {
                System.Action onFinish = null;
                // Only the last spotlight carries the completion callback, so completion is
                // reported once. If none are found, nothing is reported.
                if(i == spotlights.Length - 1) {
                    onFinish = delegate() {
                        FinishActionIfNecessary(arguments, true);
                    };
                }
                spotlights[i].Hide(true, duration, onFinish);
                if(i == spotlights.Length - 1) {
                    FinishActionIfNecessary(arguments, false);
                }
            } else {
                spotlights[i].Hide(false);
                if(i == spotlights.Length - 1) {
                    FinishActionIfNecessary(arguments);
                }
            }
        }
        // Brings the overlay back if a show action saved it as shown.
        if(resumesOverlay) {
            ShowOverlay(animated, duration);
            resumesOverlay = false;
        }
    }

    public void ClickObject(Dictionary<string, string> arguments) {
        var target = StringFromArgument(arguments, "target", string.Empty);
        if(!string.IsNullOrEmpty(target)) {
            var obj = FindTargetObject(target);
            if(obj != null) {
                // The target gets the same press-and-click messages as a tap-area press;
                // completion follows without waiting for any reaction.
                ClickObject(obj);
            }
        }
        FinishActionIfNecessary(arguments);
    }

    public void ShowOpeningSelectMonsterUI(Dictionary<string, string> arguments) {
        // モンスター管理UIを表示する
        if(InGameUIController.GetInstance() != null){
            InGameUIController.GetInstance().OpenSelectMonsterUI();
        }
        FinishActionIfNecessary(arguments);
    }

    public void DecideFirstMonster(Dictionary<string, string> arguments) {
        // 選んだ初期モンスターで編成を決定する
        if(InGameUIController.GetInstance() != null){
            InGameUIController.GetInstance().DecideFirstMonster();
        }
        FinishActionIfNecessary(arguments);
    }

    public void ShowNameEntryUI(Dictionary<string, string> arguments) {
        // 名前入力ダイアログを表示する
        if(InGameUIController.GetInstance() != null){
            InGameUIController.GetInstance().ShowNameEntryUI();
        }
        FinishActionIfNecessary(arguments);
    }

    public void ShakeScreen(Dictionary<string, string> arguments) {
        // 画面を揺らす
        if(!BoolFromArgument(arguments, "immediate")) {
            var duration = FloatFromArgument(arguments, "time", defaultAnimationDuration);
            var shakeAmount = FloatFromArgument(arguments, "shakeAmount", 10.0f);

            // Shakes the UIAnchor child of the object named "GameplayCamera" along with
            // characterPivot. The anchor is disabled for the shake and turned back on in
            // DidEndShakeScreen.
            var objects = GameObject.Find("GameplayCamera");
            if(objects != null) {
                var target = objects.GetComponentInChildren<UIAnchor>();
                target.enabled = false;
                QUABERENActioniTween.Action(target.gameObject, "ShakePosition",
                                       "time", duration,
                                       "x", shakeAmount,
                                       "y", shakeAmount,
                                       "z", 0.0f,
                                       "islocal", true)
                    .Play();
            }
            // Completion follows the characterPivot shake; the camera shake runs with no callback.
            QUABERENActioniTween.Action(characterPivot, "ShakePosition",
                                   "time", duration,
                                   "x", shakeAmount,
                                   "y", shakeAmount,
                                   "z", 0.0f,
                                   "islocal", true)
                .Play(delegate() {
                    DidEndShakeScreen();
                    FinishActionIfNecessary(arguments, true);
                });
            FinishActionIfNecessary(arguments, false);
        } else {
            // With "immediate" nothing shakes and the action completes.
            FinishActionIfNecessary(arguments);
        }
    }

    public void StartShakeScreen(Dictionary<string, string> arguments) {
        var shakeAmount = FloatFromArgument(arguments, "shakeAmount", 10.0f);

        var objects = GameObject.Find("GameplayCamera");
        if(objects != null) {
            var target = objects.GetComponentInChildren<UIAnchor>();
            target.enabled = false;
            // time 0 with a loop type gives an endless shake named "ShakingScreen", kept until
            // StopShakeScreen stops it by that name.
            iTween.ShakePosition(target.gameObject, iTween.Hash("name", "ShakingScreen",
                                                     "time", 0.0f,
                                                     "x", shakeAmount,
                                                     "y", shakeAmount,
                                                     "z", 0.0f,
                                                     "islocal", true,
                                                     "looptype", iTween.LoopType.loop));
        }
        iTween.ShakePosition(characterPivot, iTween.Hash("name", "ShakingScreen",
                                                 "time", 0.0f,
                                                 "x", shakeAmount,
                                                 "y", shakeAmount,
                                                 "z", 0.0f,
                                                 "islocal", true,
                                                 "looptype", iTween.LoopType.loop));
        FinishActionIfNecessary(arguments);
    }

    public void StopShakeScreen(Dictionary<string, string> arguments) {
        var objects = GameObject.Find("GameplayCamera");
        if(objects != null) {
            var target = objects.GetComponentInChildren<UIAnchor>();
            // The anchor is turned back on before its shake is stopped by name; characterPivot's
            // loop is stopped as well.
            target.enabled = true;
            iTween.StopByName(target.gameObject, "ShakingScreen");
        }
        iTween.StopByName(characterPivot, "ShakingScreen");
        FinishActionIfNecessary(arguments);
    }

    private void DidEndShakeScreen() {
        var objects = GameObject.Find("GameplayCamera");
        if(objects != null) {
            // Re-enables the camera anchor after a one-shot ShakeScreen.
            var target = objects.GetComponentInChildren<UIAnchor>();
            target.enabled = true;
        }
    }

    public void DuckingBGM(Dictionary<string, string> arguments) {
        // BGMを避けさせる
        if(AudioManager.GetInstance() != null) {
            // Missing values give 0 for volume, length and delay, and all three go to
            // AudioManager.DuckingBGM.
            var volume = FloatFromArgument(arguments, "volume");
            var length = FloatFromArgument(arguments, "length");
            var delay = FloatFromArgument(arguments, "delay");
            AudioManager.GetInstance().DuckingBGM(volume, length, delay);
        }
        FinishActionIfNecessary(arguments);
    }

    public void PlayBGM(Dictionary<string, string> arguments) {
        // BGMを鳴らす
        if(AudioManager.GetInstance() != null) {
            var name = StringFromArgument(arguments, "name", string.Empty);
            AudioManager.GetInstance().PlayBGM(name);
        }
        FinishActionIfNecessary(arguments);
    }

    public void StopBGM(Dictionary<string, string> arguments) {
        // BGMを止める
        if(AudioManager.GetInstance() != null) {
            AudioManager.GetInstance().StopBGM();
        }
        FinishActionIfNecessary(arguments);
    }

    public void SaveCurrentBGM(Dictionary<string, string> arguments) {
        if(AudioManager.GetInstance() != null) {
            // Saves the current music name for PlaySavedBGM; a later save overwrites it.
            saveBGMName = AudioManager.GetInstance().GetCurrentPlayBGMName();
        }
        FinishActionIfNecessary(arguments);
    }

    public void PlaySavedBGM(Dictionary<string, string> arguments) {
        if(AudioManager.GetInstance() != null && saveBGMName != null) {
            AudioManager.GetInstance().PlayBGM(saveBGMName);
        }
        FinishActionIfNecessary(arguments);
    }

    public void PlaySE(Dictionary<string, string> arguments) {
        // SEを鳴らす
        if(AudioManager.GetInstance() != null) {
            var name = StringFromArgument(arguments, "name", string.Empty);
            // Plays the named effect once with fixed volume and pitch.
            AudioManager.GetInstance().PlaySE(name, 1.0f, 1.0f, 0, 0);
        }
        FinishActionIfNecessary(arguments);
    }

    public void PlaySELoop(Dictionary<string, string> arguments) {
        // SEのループを鳴らす
        if(AudioManager.GetInstance() != null) {
            var name = StringFromArgument(arguments, "name", string.Empty);
            AudioManager.GetInstance().PlayLoop(name, 1.0f);
        }
        FinishActionIfNecessary(arguments);
    }

    public void StopSELoop(Dictionary<string, string> arguments) {
        if(AudioManager.GetInstance() != null) {
            // Stops every looping sound, not just the ones started by PlaySELoop.
            AudioManager.GetInstance().StopAllLoop();
        }
        FinishActionIfNecessary(arguments);
    }

    public void CallGameEvent(Dictionary<string, string> arguments) {
        // ゲーム側に何かのイベントを投げる
        var eventName = StringFromArgument(arguments, "event", string.Empty);
        // Fires only when "event" is non-empty and a handler is set; "parameter" defaults to the
        // empty string.
        if(!string.IsNullOrEmpty(eventName) && (didCallGameEventDelegate != null)) {
            didCallGameEventDelegate(eventName, StringFromArgument(arguments, "parameter", string.Empty));
        }
        FinishActionIfNecessary(arguments);
    }

    public void ShowColoredOverlay(Dictionary<string, string> arguments) {
        // The color goes on the overlay first, but both paths then bring alpha to 1, so an alpha
        // in "color" does not stay.
        var color = ColorFromArgument(arguments, "color");
        GameUIUtility.SetColor(coloredOverlay, color);

        if(coloredOverlayAnimation != null) {
            coloredOverlayAnimation.Stop();
        }
        coloredOverlay.SetActive(true);

        if(!BoolFromArgument(arguments, "immediate")) {
            var duration = FloatFromArgument(arguments, "time", defaultAnimationDuration);
            // Fades the colored overlay from 0.001 to full.
            coloredOverlayAnimation = QUABERENActionSet.Action(QUABERENActionNGUITweenColorAlphaRecursive.Action(coloredOverlay, duration, 0.001f, 1.0f))
                .Play(delegate() {
                    FinishActionIfNecessary(arguments, true);
                });
            FinishActionIfNecessary(arguments, false);
        } else {
            GameUIUtility.SetAlphaRecursively(coloredOverlay, 1.0f);
            FinishActionIfNecessary(arguments);
        }
    }

    public void HideColoredOverlay(Dictionary<string, string> arguments) {
        if(coloredOverlayAnimation != null) {
            coloredOverlayAnimation.Stop();
        }

        if(!BoolFromArgument(arguments, "immediate")) {
            var duration = FloatFromArgument(arguments, "time", defaultAnimationDuration);
            // The overlay is deactivated after the fade-out, or at once with "immediate".
            coloredOverlayAnimation = QUABERENActionSet.Action(QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(coloredOverlay, duration, 0.001f))
                .Play(delegate() {
                    coloredOverlay.SetActive(false);
                    FinishActionIfNecessary(arguments, true);
                });
            FinishActionIfNecessary(arguments, false);
        } else {
            coloredOverlay.SetActive(false);
            FinishActionIfNecessary(arguments);
        }
    }

    public void ShowQueryWindow(Dictionary<string, string> arguments) {
        // Center is the default here, unlike the message window; unknown values use the bottom
        // pivot.
        var position = StringFromArgument(arguments, "position", "center");
        var pivot = bottomBalloonPivot;
        if(position == "bottom") {
            pivot = bottomBalloonPivot;
        } else if(position == "center") {
            pivot = centerBalloonPivot;
        } else if(position == "top") {
            pivot = topBalloonPivot;
        }
        queryWindow.transform.parent = pivot.transform;
        // The window starts at its pivot's origin, keeping z; ShowQueryWindow then keeps it away
        // from the screen edge.
        queryWindow.transform.localPosition = new Vector3(0.0f, 0.0f, queryWindow.transform.localPosition.z);

        var query = StringFromArgument(arguments, "query", string.Empty);
        var choices = new List<string>();
        var callbacks = new List<string>();

        // Reads choice1 to choice5 and skips empty ones. Each callbackN is stored with its choice,
        // so with only choice1 and choice3 the buttons are 1 and 2 and their callbacks are
        // callback1 and callback3.
        var maxChoiceCount = 5;
        for(var i = 0; i < maxChoiceCount; i++) {
            var choice = StringFromArgument(arguments, string.Format("choice{0}", i + 1), string.Empty);
            if(!string.IsNullOrEmpty(choice)) {
                choices.Add(choice);
                callbacks.Add(StringFromArgument(arguments, string.Format("callback{0}", i + 1), string.Empty));
            }
        }

        var animated = !BoolFromArgument(arguments, "immediate");
        if(animated) {
            var duration = FloatFromArgument(arguments, "time", defaultAnimationDuration);
            // Completion follows the window's appearance, not the player's pick; the pick is
            // reported through Lua events in DidPressQueryChoice.
            ShowQueryWindow(query, choices, callbacks, true, duration, delegate() {
                FinishActionIfNecessary(arguments, true);
            });
            FinishActionIfNecessary(arguments, false);
        } else {
            ShowQueryWindow(query, choices, callbacks, false);
            FinishActionIfNecessary(arguments);
        }
    }

    public void ShowGacha(Dictionary<string, string> arguments) {
        // ガチャを表示する
        if(LobbyUIController.GetInstance() == null) {
            FinishActionIfNecessary(arguments);
            return;
        }
        var categoryName = StringFromArgument(arguments, "gacha", string.Empty);
        if(!BoolFromArgument(arguments, "immediate")) {
            // The animated jump reports completion through its callback; the immediate one
            // completes right after the jump call.
            LobbyUIController.GetInstance().JumpToGacha(categoryName, true, delegate() {
                FinishActionIfNecessary(arguments, true);
            });
            FinishActionIfNecessary(arguments, false);
        } else {
            LobbyUIController.GetInstance().JumpToGacha(categoryName, false);
            FinishActionIfNecessary(arguments);
        }
    }

    public void ShowGachaForTutorial(Dictionary<string, string> arguments) {
        // Forces the "tutorial" gacha category, overwriting any "gacha" argument in the caller's
        // dictionary.
        if(arguments.ContainsKey("gacha")) {
            arguments["gacha"] = "tutorial";
        } else {
            arguments.Add("gacha", "tutorial");
        }
        ShowGacha(arguments);
    }

    public void ShowRewardDialog(Dictionary<string, string> arguments) {
        var animated = !BoolFromArgument(arguments, "immediate");
        var icon = StringFromArgument(arguments, "icon", string.Empty);
        var title = StringFromArgument(arguments, "title", string.Empty);
        var message = StringFromArgument(arguments, "message", string.Empty);
        // The reward dialog is set to its Normal type before one of three show variants is picked
        // from the icon name.
        RewardDialogController.GetInstance().SetType(RewardDialogController.Type.Normal);
        // Icons of "PL" plus four digits use the monster view and "MT" plus four digits the
        // material view; anything else is shown as a plain icon.
        if(Regex.IsMatch(icon, "^PL\\d{4}$")) {
            RewardDialogController.ShowWithMonster(icon, title, message, animated, 0.0f, null, delegate() {
                // Completion is reported through the dialog's final delegate argument, not when
                // the show call returns.
                FinishActionIfNecessary(arguments);
            });
        } else if(Regex.IsMatch(icon, "^MT\\d{4}$")) {
            RewardDialogController.ShowWithMaterial(icon, title, message, animated, 0.0f, null, delegate() {
                FinishActionIfNecessary(arguments);
            });
        } else {
            RewardDialogController.ShowWithIcon(icon, title, message, animated, 0.0f, null, delegate() {
                FinishActionIfNecessary(arguments);
            });
        }
    }

    public void PlayPrefabEffect(Dictionary<string, string> arguments) {
        Transform parentTransform = null;
        // Effects go under the top UI effect controller, or the lobby controller when the first is
        // missing. With neither, the action logs a warning and returns without completing.
        if (TopUIEffectController.GetInstance() != null){
            parentTransform = TopUIEffectController.GetInstance().transform;
        }else if (LobbyUIController.GetInstance () != null){
			parentTransform = LobbyUIController.GetInstance().transform;
        }else {
            Debug.LogWarning("No parent transform.");
            return;
        }

        var prefabName = StringFromArgument(arguments, "prefabName", string.Empty);
        var offset = Vector3FromArgument(arguments, "offset");
        // The effect is destroyed after "time" seconds (3 by default); a negative time keeps it
        // until DestroyPrefabEffect.
        var time = FloatFromArgument(arguments, "time", 3.0f);
        var name = StringFromArgument(arguments, "name", string.Empty);

        var prefab = FileUtility.LoadResource(prefabName);
        if(prefab != null) {
            var instantiated = Instantiate(prefab) as GameObject;
            instantiated.transform.parent = parentTransform;
            instantiated.transform.localPosition = new Vector3(offset.x, offset.y, 0.0f);
            instantiated.transform.localScale = Vector3.one;
            // Effects that carry an EffectAudioPlayer start their sound as soon as they are
            // created.
            if(instantiated.GetComponent<EffectAudioPlayer>() != null) {
                instantiated.GetComponent<EffectAudioPlayer>().PlaySE();
            }

            if(time >= 0.0f) {
                Destroy(instantiated, time);
            }
            
            if(!string.IsNullOrEmpty(name)) {
                // A "name" renames the instance so DestroyPrefabEffect can find it with
                // GameObject.Find.
                instantiated.name = name;
            }
        }
        FinishActionIfNecessary(arguments);
    }

    public void DestroyPrefabEffect(Dictionary<string, string> arguments) {
        var name = StringFromArgument(arguments, "name", string.Empty);

        // Only the first object found under that name is destroyed; a missing name destroys
        // nothing.
        var effect = GameObject.Find(name);
        if(effect != null) {
            Destroy(effect);
        }
        FinishActionIfNecessary(arguments);
    }

    public void ShowClearedContinentEffect(Dictionary<string, string> arguments) {
        var continentId = StringFromArgument(arguments, "continentID", string.Empty);
        if(LobbyUIController.GetInstance() != null) {
            LobbyUIController.GetInstance().ShowClearedContinentEffect(continentId);
        }
        FinishActionIfNecessary(arguments);
    }

    public void RunLuaScript(Dictionary<string, string> arguments) {
        string script = StringFromArgument(arguments, "script", string.Empty);
        if (!string.IsNullOrEmpty(script)){
            // Runs the script text in the shared Lua context and completes right after, whatever
            // the script does.
            PLLuaManager.GetInstance().luaContext.DoString(script);
        }
        FinishActionIfNecessary(arguments);
    }

    public void ShowAlertView(Dictionary<string, string> arguments) {
        var title = StringFromArgument(arguments, "title", string.Empty);
        var message = StringFromArgument(arguments, "message", string.Empty);
        var button1 = StringFromArgument(arguments, "button1", string.Empty);
        var button1Script = StringFromArgument(arguments, "button1Script", string.Empty);
        var button2 = StringFromArgument(arguments, "button2", string.Empty);
        var button2Script = StringFromArgument(arguments, "button2Script", string.Empty);
        // Shows a two-button alert. Each button plays the confirm sound, runs its Lua script if
        // one is given and then completes the action, so the script waits for the player's choice.
        QUABERENAlertView.Show(title, message,
                          button1, QUABERENAlertViewButtonColor.Default, delegate() {
                              if (AudioManager.GetInstance() != null){
                                  AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f,0f,0f);
                              }
                              if (!string.IsNullOrEmpty(button1Script)) {
                                  PLLuaManager.GetInstance().luaContext.DoString(button1Script);
                              }
                              FinishActionIfNecessary(arguments);
                          },
                          button2, QUABERENAlertViewButtonColor.Default, delegate() {
                              if (AudioManager.GetInstance() != null){
                                  AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f,0f,0f);
                              }
                              if (!string.IsNullOrEmpty(button2Script)) {
                                  PLLuaManager.GetInstance().luaContext.DoString(button2Script);
                              }
                              FinishActionIfNecessary(arguments);
                          }, true, -1);
    }

    // -------------------------------------------------------------------------
    // UI response methods

    private void DidFinishAction() {
        // Reports completion to the script runner, if one is listening.
        if(didFinishActionDelegate != null) {
            didFinishActionDelegate();
        }
    }

    private void DidPressOverlay() {
        // A tap during a wait advances the script; a tap while text is typing completes the text
        // instead.
        if(isWaitingForTap) {
            if(AudioManager.GetInstance() != null) {
                AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
            }
            // The wait is cleared and the prompt hidden before the delegate runs, so a new
            // WaitForTap from the delegate is kept.
            isWaitingForTap = false;
            tapToNext.SetActive(false);
            if(didPressDelegate != null) {
                didPressDelegate();
            }
        } else if(isAddingMessageCharacters) {
            SkipAddingMessageText();
        }
    }

    private void DidPressTapArea(){
        // A press outside a tap-area wait only skips typing, like the overlay.
        if(isWaitingForTapArea) {
            isWaitingForTapArea = false;
            tapArea.SetActive(false);
            // Arrow and spotlight are hidden if the wait asked for it, and the option is then
            // cleared.
            if(hidesGuideArrowAndSpotlightWhenTapped){
                HideGuideArrowAndSpotLight();
                hidesGuideArrowAndSpotlightWhenTapped = false;
            }
            // Follow-up work is gathered in an action set and played after didPressDelegate, so
            // the script is told about the tap before the target reacts.
            var sequence = QUABERENActionSet.Action();
            if(targetObj != null) {
                // The target is copied to a local so the closure keeps it after targetObj is
                // cleared below.
                var target = targetObj;
                sequence.AddAction(QUABERENActionMethod.Action(delegate() {
                    ClickObject(target);
                }));
                targetObj = null;
            }
            if(throwsTapEventToLabyrinth) {
                sequence.AddAction(QUABERENActionMethod.Action(delegate() {
                    // The tap area's local position is turned into a screen point before the
                    // labyrinth gets it as a tile click.
                    var localPosition = tapArea.transform.localPosition;
                    var rootObject = GameUIUtility.FindComponentInParents<UIRoot>(gameObject);
                    localPosition = GameUIUtility.UIToScreenPoint(localPosition, rootObject);
                    ThrowTapEventToLabyrinth(localPosition);
                }));
                throwsTapEventToLabyrinth = false;
            }
            if(didPressDelegate != null) {
                didPressDelegate();
            }
            sequence.Play();
        } else if(isAddingMessageCharacters) {
            SkipAddingMessageText();
        }
    }

    private void DidPressSkipButton() {
        if(AudioManager.GetInstance() != null) {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
        }
        // The button is hidden without animation before the handler runs.
        HideSkipButton(false);
        if(didPressSkipButtonDelegate != null) {
            didPressSkipButtonDelegate();
        }
    }
}
