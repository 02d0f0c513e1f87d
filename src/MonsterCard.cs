/*
 * Shows one card for a monster, a material, a bot or an empty slot, and turns NGUI press and drag
 * events into callbacks for select, deselect, drag, drop and long press. The data setters swap the
 * sprites and the stored data, and Enable and SetColor tint the card. OnPress starts a press and a
 * drag-detection window, Update times that window and then the long press, and OnDrag turns a
 * detected drag into a real one. The status and selected-number indicators are created from
 * prefabs on demand. The status calls do nothing until CreateStatusIndicator has run.
 */
using System;
using UnityEngine;

public partial class MonsterCard : MonoBehaviour
{
    private MonsterSlot slot;
    /// <summary>
    /// IsMonster and GetCost read this without a null check; SetMonsterData, SetMaterialData,
    /// SetAsBotCard and SetIsEmpty each leave it non-null.
    /// </summary>
    private MonsterData monsterData;
    /// <summary>
    /// Set to null by SetMonsterData, so a card holds either a monster or a material.
    /// </summary>
    private MaterialData materialData;
    [SerializeField]
    private GameObject content;
    [SerializeField]
    private UISysFontLabel overlayLabel;
    /// <summary>
    /// Set by SetOverlayLabel; Layout then runs in LateUpdate, or in Update when layoutsLater is
    /// set.
    /// </summary>
    private bool needsToLayout;
    /// <summary>
    /// Set by Enable with a reason, so the label is placed in the next Update instead of the next
    /// LateUpdate.
    /// </summary>
    private bool layoutsLater;
    [SerializeField]
    private UISprite cardSprite;
    [SerializeField]
    private UISprite frameSprite;
    [SerializeField]
    private UISprite backgroundSprite;
    [SerializeField]
    private UISprite rarityIcon;
    private bool isLeader;
    private bool isBot;
    private bool isEmpty;
    private ABGAction showingAttributeIconAnimation;
    [SerializeField]
    private GameObject newIcon;
    [SerializeField]
    private GameObject favoriteIcon;
    /// <summary>
    /// Long presses are timed only while this is true.
    /// </summary>
    private bool isHighlightable;
    [SerializeField]
    private GameObject statusIndicatorPrefab;
    /// <summary>
    /// Null until CreateStatusIndicator runs; until then the status methods do nothing.
    /// </summary>
    private MonsterCardStatusIndicator statusIndicator;
    private ABGAction enablingAnimation;
    /// <summary>
    /// Remembers the setting made by EnableRarityIcon, so ShowRarityIcon can restore it after
    /// HideRarityIcon.
    /// </summary>
    private bool isRarityIconEnabled;
    /// <summary>
    /// A non-null value marks the card as draggable. Its scale is kept at zero until a drag really
    /// starts, so it does not move the card during detection.
    /// </summary>
    private UIDragObject dragObject;
    private bool isDetectingDrag;
    private float dragDetectingTime;
    private bool isDragging;
    /// <summary>
    /// Adds up movement during detection, so when dragging starts the card jumps to where the
    /// pointer has already moved.
    /// </summary>
    private Vector2 dragDelta;
    public Action<MonsterCard> didDragDelegate;
    public Action<MonsterCard> didDropDelegate;
    private bool isSelectable;
    private bool isSelected;
    public Action<MonsterCard> didSelectDelegate;
    public Action<MonsterCard> didDeselectDelegate;
    private float pressingDuration;
    public Action<MonsterCard> didPressLongDelegate;
    public Action<MonsterCard> didPressDelegate;
    public Action<MonsterCard> didReleaseDelegate;
    private bool isPressing;
    /// <summary>
    /// True only after a release that ended an uncancelled press; every OnPress call resets it.
    /// </summary>
    private bool isClicked;
    [SerializeField]
    private GameObject selectedNumberIndicatorPrefab;
    private MonsterCardSelectedNumberIndicator selectedNumberIndicator;
    private ABGAction movingAnimation;
    private bool isEnabled = true;
    /// <summary>
    /// Captured by SetDraggable; drags start from here and ResetPosition returns here.
    /// </summary>
    private Vector3 originalPosition = Vector3.zero;
    /// <summary>
    /// Taken from content in Awake; ResetContentPosition returns the content here.
    /// </summary>
    private Vector3 contentOriginalPosition = Vector3.zero;
    [SerializeField]
    private Vector3 draggingOffset = new Vector3(0f, 35f, -40f);
    [SerializeField]
    public float draggingThresholdDistance = 4f;
    [SerializeField]
    public float dragDetectionTimeThreshold = 0.15f;
    [SerializeField]
    public float dragDetectionTimeLimit = 0.3f;
    [SerializeField]
    private float longPressThreshold = 0.5f;
    [SerializeField]
    private Vector3 movingOffset = new Vector3(0f, 0f, -35f);
    private void Awake()
    {
        this.HideOverlayLabel();
        if (this.content != null)
        {
            this.contentOriginalPosition = this.content.transform.localPosition;
        }
    }
    private void Start()
    {
    }
    private void Update()
    {
        // Drag detection and long-press timing are exclusive, because pressingDuration grows only
        // once detection has ended.
        if (this.isDetectingDrag)
        {
            this.dragDetectingTime += Time.deltaTime;
            if (this.dragDetectingTime > this.dragDetectionTimeLimit)
            {
                this.isDetectingDrag = false;
            }
        }
        else if (this.isPressing && this.isHighlightable)
        {
            this.pressingDuration += Time.deltaTime;
            if (this.pressingDuration >= this.longPressThreshold)
            {
                this.isPressing = false;
                this.DidPressLong();
            }
        }
        // A layout requested by Enable with a reason runs here, one step earlier than the
        // LateUpdate path.
        if (this.needsToLayout && this.layoutsLater)
        {
            this.needsToLayout = false;
            this.layoutsLater = false;
            this.Layout();
        }
    }
    private void LateUpdate()
    {
        if (this.needsToLayout && !this.layoutsLater)
        {
            this.needsToLayout = false;
            this.Layout();
        }
    }
    private void OnDestroy()
    {
        // movingAnimation is shared by ResetPosition and ResetContentPosition.
        if (this.movingAnimation != null)
        {
            this.movingAnimation.Stop();
        }
    }
    private void Layout()
    {
        // Sets the label's y to half its height scale, truncated to an integer, so a scale of 25
        // gives 12.
        this.overlayLabel.transform.localPosition = new Vector3(this.overlayLabel.transform.localPosition.x, (float)((int)(this.overlayLabel.transform.localScale.y / 2f)), this.overlayLabel.transform.localPosition.z);
    }
    public GameObject GetContent()
    {
        return this.content;
    }
    public void SetSlot(MonsterSlot slot)
    {
        this.slot = slot;
    }
    public MonsterSlot GetSlot()
    {
        return this.slot;
    }
    /// <summary>
    /// The archetype lookup must succeed, because its element and rarity are used at once. The
    /// thumbnail sprite name is the monster ID followed by "t".
    /// </summary>
    public void SetMonsterData(MonsterData monsterData, Action<MonsterCard> didFinishDelegate = null)
    {
        this.isEmpty = false;
        MonsterArchetype monsterArchetypeFromID = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterData.mID);
        this.monsterData = monsterData;
        this.materialData = null;
        this.EnableCardContent(true);
        this.frameSprite.enabled = true;
        this.backgroundSprite.enabled = true;
        // The frame, background and rarity icon all take the atlas of the thumbnail chosen here.
        this.cardSprite.atlas = MonsterManager.GetThumbnailAtlasForMonsterID(monsterData.mID);
        this.cardSprite.spriteName = monsterData.mID + "t";
        this.cardSprite.MakePixelPerfect();
        this.frameSprite.atlas = this.cardSprite.atlas;
        this.frameSprite.spriteName = "card_frame_" + monsterArchetypeFromID.mElement.ToString();
        this.backgroundSprite.atlas = this.cardSprite.atlas;
        this.backgroundSprite.spriteName = "card_frameBg_" + monsterArchetypeFromID.mElement.ToString();
        this.rarityIcon.enabled = true;
        this.rarityIcon.atlas = this.cardSprite.atlas;
        // The ranks map in order: Normal gives RareIcon1 and Legendary gives RareIcon7.
        switch (monsterArchetypeFromID.mRarity)
        {
        case Rarity.Normal:
            this.rarityIcon.spriteName = "RareIcon1";
            break;
        case Rarity.NormalPlus:
            this.rarityIcon.spriteName = "RareIcon2";
            break;
        case Rarity.Rare:
            this.rarityIcon.spriteName = "RareIcon3";
            break;
        case Rarity.RarePlus:
            this.rarityIcon.spriteName = "RareIcon4";
            break;
        case Rarity.SuperRare:
            this.rarityIcon.spriteName = "RareIcon5";
            break;
        case Rarity.SuperRarePlus:
            this.rarityIcon.spriteName = "RareIcon6";
            break;
        case Rarity.Legendary:
            this.rarityIcon.spriteName = "RareIcon7";
            break;
        default:
            this.rarityIcon.enabled = false;
            break;
        }
        this.EnableRarityIcon(true);
        // Does nothing unless CreateStatusIndicator has run.
        this.SetStatus(monsterData);
        // The delegate is called before this method returns.
        if (didFinishDelegate != null)
        {
            didFinishDelegate(this);
        }
    }
    public void SetIsNew(bool isNew)
    {
        this.newIcon.SetActive(isNew);
    }
    public void SetIsFavorite(bool isFavorite)
    {
        this.favoriteIcon.SetActive(isFavorite);
    }
    public void SetIsLeader(bool isLeader)
    {
        this.isLeader = isLeader;
    }
    public void SetIsBot(bool isBot)
    {
        this.isBot = isBot;
    }
    /// <summary>
    /// Keeps the previous atlas and only renames the frame and background sprites. The empty
    /// MonsterData makes IsMonster false, and SetIsBot makes GetCost return 0.
    /// </summary>
    public void SetAsBotCard()
    {
        this.isEmpty = false;
        this.monsterData = new MonsterData();
        this.monsterData = new MonsterData();
        this.EnableCardContent(false);
        this.frameSprite.enabled = true;
        this.backgroundSprite.enabled = true;
        this.frameSprite.spriteName = "card_frame_Guest";
        this.backgroundSprite.spriteName = "card_frameBg_Guest";
        this.EnableRarityIcon(false);
        this.SetIsBot(true);
    }
    /// <summary>
    /// isEmpty makes EnableStatusIndicator, ShowStatus and GetCurrentShowingStatusIndex skip the
    /// indicator.
    /// </summary>
    public void SetIsEmpty()
    {
        this.isEmpty = true;
        this.monsterData = new MonsterData();
        this.monsterData = new MonsterData();
        this.EnableCardContent(false);
        this.frameSprite.enabled = false;
        this.backgroundSprite.enabled = false;
        this.EnableRarityIcon(false);
    }
    public void SetIsUnknown()
    {
        // Only the card sprite is darkened. A later Lighten, Darken or SetColor overwrites this
        // tint.
        this.cardSprite.color = new Color(0.08f, 0.08f, 0.08f);
        this.frameSprite.spriteName = "card_frame_None";
        this.backgroundSprite.spriteName = "card_frameBg_None";
        this.EnableRarityIcon(false);
    }
    /// <summary>
    /// Swaps in an empty MonsterData, so IsMonster turns false and GetUID returns the material UID.
    /// The rarity icon gets the atlas but stays disabled.
    /// </summary>
    public void SetMaterialData(MaterialData materialData)
    {
        MaterialArchetype materialArchetypeFromID = MonsterManager.GetInstance().GetMaterialArchetypeFromID(materialData.mID);
        this.monsterData = new MonsterData();
        this.materialData = materialData;
        this.EnableCardContent(true);
        this.frameSprite.enabled = true;
        this.backgroundSprite.enabled = true;
        this.cardSprite.atlas = MonsterManager.GetThumbnailAtlasForMaterialID(materialData.mID);
        this.cardSprite.spriteName = materialData.mID;
        this.cardSprite.MakePixelPerfect();
        this.frameSprite.atlas = this.cardSprite.atlas;
        this.frameSprite.spriteName = "card_frame_" + materialArchetypeFromID.mElement.ToString();
        this.backgroundSprite.atlas = this.cardSprite.atlas;
        this.backgroundSprite.spriteName = "card_frameBg_" + materialArchetypeFromID.mElement.ToString();
        this.rarityIcon.atlas = this.cardSprite.atlas;
        this.EnableRarityIcon(false);
        this.SetIsBot(false);
    }
    public MonsterData GetMonsterData()
    {
        return this.monsterData;
    }
    public MaterialData GetMaterialData()
    {
        return this.materialData;
    }
    /// <summary>
    /// The monster check comes first. With neither kind of data this returns null, while the single
    /// getters below return an empty string.
    /// </summary>
    public string GetUID()
    {
        if (this.IsMonster())
        {
            return this.GetMonsterUID();
        }
        if (this.IsMaterial())
        {
            return this.GetMaterialUID();
        }
        return null;
    }
    public string GetMonsterUID()
    {
        return (this.monsterData == null) ? string.Empty : this.monsterData.mUID;
    }
    public string GetMaterialUID()
    {
        return (this.materialData == null) ? string.Empty : this.materialData.mUID;
    }
    public string GetMonsterID()
    {
        return (this.monsterData == null) ? string.Empty : this.monsterData.mID;
    }
    public string GetMaterialID()
    {
        return (this.materialData == null) ? string.Empty : this.materialData.mID;
    }
    /// <summary>
    /// Bots cost 0; otherwise the cost is read from the archetype of the monster ID.
    /// </summary>
    public int GetCost()
    {
        if (!this.IsBot())
        {
            MonsterArchetype monsterArchetypeFromID = MonsterManager.GetInstance().GetMonsterArchetypeFromID(this.monsterData.mID);
            return monsterArchetypeFromID.mCost;
        }
        return 0;
    }
    public bool IsMonster()
    {
        // True only after SetMonsterData, because the other setters store a MonsterData whose ID
        // is empty.
        return !string.IsNullOrEmpty(this.monsterData.mID);
    }
    public bool IsLeader()
    {
        return this.isLeader;
    }
    public bool IsBot()
    {
        return this.isBot;
    }
    public bool IsEmpty()
    {
        return this.isEmpty;
    }
    public bool IsMaterial()
    {
        return this.materialData != null && !string.IsNullOrEmpty(this.materialData.mID);
    }
    public void EnableCardContent(bool isEnabled)
    {
        this.cardSprite.enabled = isEnabled;
    }
    public void EnableRarityIcon(bool isEnabled)
    {
        this.isRarityIconEnabled = isEnabled;
        this.rarityIcon.enabled = isEnabled;
    }
    public void ShowRarityIcon()
    {
        this.rarityIcon.enabled = this.isRarityIconEnabled;
    }
    public void HideRarityIcon()
    {
        this.rarityIcon.enabled = false;
    }
    /// <summary>
    /// Clears any overlay label, then tints the card white when enabled or gray when disabled.
    /// </summary>
    public void Enable(bool isEnabled = true, bool animated = true)
    {
        this.isEnabled = isEnabled;
        this.HideOverlayLabel();
        if (isEnabled)
        {
            this.Lighten(animated);
        }
        else
        {
            this.Darken(animated);
        }
    }
    public void Enable(CanEnableCardReason reason, bool animated = true)
    {
        // Some reasons keep isEnabled true while darkening the card (fusion base, fusee, for
        // sale). Those cards look dimmed but still respond to drags and to selection.
        switch (reason)
        {
        case CanEnableCardReason.AvailableToSet:
            this.isEnabled = true;
            this.HideOverlayLabel();
            this.Lighten(animated);
            break;
        case CanEnableCardReason.UnavailableToSet:
            this.isEnabled = false;
            this.HideOverlayLabel();
            this.Darken(animated);
            break;
        case CanEnableCardReason.AlreadySet:
            this.isEnabled = false;
            this.HideOverlayLabel();
            this.Darken(animated);
            break;
        case CanEnableCardReason.AlreadySetInMonsterDeck:
            this.isEnabled = false;
            this.ShowOverlayLabel();
            this.SetOverlayLabel("デッキに\nセット中");
            this.Darken(animated);
            break;
        case CanEnableCardReason.AlreadySetAsFusionBase:
            this.isEnabled = true;
            this.ShowOverlayLabel();
            this.SetOverlayLabel("ベース\nモンスター");
            this.Darken(animated);
            break;
        case CanEnableCardReason.AlreadySetAsFusee:
            this.isEnabled = true;
            this.HideOverlayLabel();
            this.Darken(animated);
            break;
        case CanEnableCardReason.AlreadySetForSale:
            this.isEnabled = true;
            this.HideOverlayLabel();
            this.Darken(animated);
            break;
        case CanEnableCardReason.UnavailableToSetMonsterCard:
            this.isEnabled = false;
            this.ShowOverlayLabel();
            this.SetOverlayLabel("モンスター\nセット不可");
            this.Darken(animated);
            break;
        case CanEnableCardReason.UnavailableToSetMaterialCard:
            this.isEnabled = false;
            this.ShowOverlayLabel();
            this.SetOverlayLabel("進化素材\nセット不可");
            this.Darken(animated);
            break;
        case CanEnableCardReason.CostExceeds:
            this.isEnabled = false;
            this.ShowOverlayLabel();
            this.SetOverlayLabel("コスト\nオーバー");
            this.Darken(animated);
            break;
        case CanEnableCardReason.Favorite:
            this.isEnabled = false;
            this.ShowOverlayLabel();
            this.SetOverlayLabel("お気に入り");
            this.Darken(animated);
            break;
        case CanEnableCardReason.MaxLevel:
            this.isEnabled = false;
            this.ShowOverlayLabel();
            this.SetOverlayLabel("最大レベル");
            this.Darken(animated);
            break;
        case CanEnableCardReason.NotEnoughLevel:
            this.isEnabled = false;
            this.ShowOverlayLabel();
            this.SetOverlayLabel("レベル不足");
            this.Darken(animated);
            break;
        }
        // Set for every reason, even one the switch does not handle, which leaves the rest of the
        // card as it was.
        this.layoutsLater = true;
    }
    public bool IsEnabled()
    {
        return this.isEnabled;
    }
    public void Lighten(bool animated = true)
    {
        this.SetColor(Color.white, animated);
    }
    public void Darken(bool animated = true)
    {
        this.SetColor(Color.gray, animated);
    }
    public void SetColor(Color color, bool animated = true)
    {
        // Stops the previous tint tween, so two tweens do not fight over the same sprites.
        if (this.enablingAnimation != null)
        {
            this.enablingAnimation.Stop();
        }
        if (animated)
        {
            float duration = 0.15f;
            // All four sprites tween together to the target color over 0.15s.
            this.enablingAnimation = ABGActionSet.Action(new ABGAction[]
            {
                ABGActionNGUITweenColor.ActionTo(this.cardSprite.gameObject, duration, color),
                ABGActionNGUITweenColor.ActionTo(this.frameSprite.gameObject, duration, color),
                ABGActionNGUITweenColor.ActionTo(this.backgroundSprite.gameObject, duration, color),
                ABGActionNGUITweenColor.ActionTo(this.rarityIcon.gameObject, duration, color)
            }).Play(delegate
            {
            });
        }
        else
        {
            GameUIUtility.SetColor(this.cardSprite.gameObject, color);
            GameUIUtility.SetColor(this.frameSprite.gameObject, color);
            GameUIUtility.SetColor(this.backgroundSprite.gameObject, color);
            GameUIUtility.SetColor(this.rarityIcon.gameObject, color);
        }
    }
    public void SetHighlightable()
    {
        this.isHighlightable = true;
    }
    public void SetUnhighlightable()
    {
        this.isHighlightable = false;
    }
    /// <summary>
    /// Each call creates another indicator from the prefab. It is parented to content so it moves
    /// with the content, and it starts hidden.
    /// </summary>
    public void CreateStatusIndicator()
    {
        GameObject gameObject = UnityEngine.Object.Instantiate(this.statusIndicatorPrefab) as GameObject;
        gameObject.transform.parent = this.content.transform;
        gameObject.transform.localScale = this.statusIndicatorPrefab.transform.localScale;
        gameObject.transform.localPosition = this.statusIndicatorPrefab.transform.localPosition;
        this.statusIndicator = gameObject.GetComponent<MonsterCardStatusIndicator>();
        this.EnableStatusIndicator(false);
    }
    public void SetStatus(int level, int maxLevel, int health, int attack, int cost)
    {
        if (this.statusIndicator != null)
        {
            this.statusIndicator.SetStatus(level, maxLevel, health, attack, cost);
        }
    }
    public void SetStatus(MonsterData monsterData)
    {
        if (this.statusIndicator != null)
        {
            this.statusIndicator.SetStatus(monsterData);
        }
    }
    public void EnableStatusIndicator(bool isEnabled)
    {
        if (this.statusIndicator != null && !this.IsEmpty())
        {
            // Also reaches inactive children, because of the true argument.
            foreach (UIWidget current in this.statusIndicator.GetComponentsInChildren<UIWidget>(true))
            {
                current.enabled = isEnabled;
            }
        }
    }
    /// <summary>
    /// The default 15 is Level|Health|Attack|Cost (1+2+4+8), which equals StatusIndicatorKeys.All.
    /// Showing also starts the indicator's toggling animation.
    /// </summary>
    public void ShowStatus(int keys = 15, int startIndex = -1)
    {
        if (this.statusIndicator != null && !this.IsEmpty())
        {
            this.EnableStatusIndicator(true);
            this.statusIndicator.ShowStatus(keys, startIndex);
            this.statusIndicator.StartTogglingAnimation();
        }
    }
    public int GetCurrentShowingStatusIndex()
    {
        if (this.statusIndicator != null && !this.IsEmpty())
        {
            return this.statusIndicator.GetCurrentShowingStatusIndex();
        }
        // Without an indicator, or on an empty card, this returns 0, the same as the first index.
        return 0;
    }
    public void SetStatusText(string text)
    {
        if (this.statusIndicator != null)
        {
            this.statusIndicator.SetText(text);
        }
    }
    /// <summary>
    /// The drag component is added only once, but each call captures originalPosition again, so
    /// call this after the card has been placed.
    /// </summary>
    public void SetDraggable()
    {
        if (this.dragObject == null)
        {
            this.dragObject = base.gameObject.AddComponent<UIDragObject>();
            this.dragObject.target = base.transform;
        }
        this.originalPosition = base.transform.localPosition;
        this.dragObject.dragEffect = UIDragObject.DragEffect.None;
        // A zero scale stops the drag component from moving the card until OnDrag sets it to one.
        this.dragObject.scale = Vector3.zero;
    }
    public void SetUndraggable()
    {
        if (this.dragObject != null)
        {
            // Removed at once, so the dragObject checks in OnDrag and OnPress fail from this
            // point.
            UnityEngine.Object.DestroyImmediate(this.dragObject);
            this.dragObject = null;
        }
    }
    public void SetSelectable()
    {
        this.isSelectable = true;
    }
    public void SetUnselectable()
    {
        this.isSelectable = false;
    }
    /// <summary>
    /// With ignoresDelegate true the state changes quietly, without calling didSelectDelegate.
    /// </summary>
    public void Select(bool ignoresDelegate = false)
    {
        this.isSelected = true;
        if (!ignoresDelegate && this.didSelectDelegate != null)
        {
            this.didSelectDelegate(this);
        }
    }
    public void Deselect(bool ignoresDelegate = false)
    {
        this.isSelected = false;
        if (!ignoresDelegate && this.didDeselectDelegate != null)
        {
            this.didDeselectDelegate(this);
        }
    }
    public bool IsSelected()
    {
        return this.isSelected;
    }
    public void ShowSelectedNumber(int number)
    {
        if (this.selectedNumberIndicator == null)
        {
            GameObject gameObject = UnityEngine.Object.Instantiate(this.selectedNumberIndicatorPrefab) as GameObject;
            // Parented to the card itself, not to content, so it stays put when the content moves.
            gameObject.transform.parent = base.transform;
            gameObject.transform.localScale = this.selectedNumberIndicatorPrefab.transform.localScale;
            gameObject.transform.localPosition = this.selectedNumberIndicatorPrefab.transform.localPosition;
            this.selectedNumberIndicator = gameObject.GetComponent<MonsterCardSelectedNumberIndicator>();
        }
        this.selectedNumberIndicator.SetNumber(number);
    }
    public void HideSelectedNumber()
    {
        if (this.selectedNumberIndicator != null)
        {
            // The field is not cleared, but Unity reports a destroyed object as null, so a later
            // ShowSelectedNumber creates a new indicator.
            UnityEngine.Object.Destroy(this.selectedNumberIndicator.gameObject);
        }
    }
    public void ResetPosition(bool animated, Action didFinishDelegate = null)
    {
        // Stopping the shared movingAnimation also cancels a running ResetContentPosition.
        if (this.movingAnimation != null)
        {
            this.movingAnimation.Stop();
        }
        if (animated)
        {
            float time = 0.3f;
            this.movingAnimation = ABGActionSet.Action(new ABGAction[]
            {
                ABGActioniTween.Action(base.gameObject, "MoveTo", new object[]
                {
                    "time",
                    time,
                    "x",
                    this.originalPosition.x,
                    "y",
                    this.originalPosition.y,
                    "islocal",
                    true,
                    "easetype",
                    iTween.EaseType.easeOutQuint
                }),
                ABGActioniTween.Action(base.gameObject, "ScaleTo", new object[]
                {
                    "time",
                    time,
                    "x",
                    1f,
                    "y",
                    1f,
                    "islocal",
                    true,
                    "easetype",
                    iTween.EaseType.easeOutQuint
                })
            }).Play(delegate
            {
                // The tween moves only x and y, so this completion step sets the full position, z
                // included, and the scale exactly.
                base.transform.localPosition = this.originalPosition;
                base.transform.localScale = Vector3.one;
                if (didFinishDelegate != null)
                {
                    didFinishDelegate();
                }
            });
        }
        else
        {
            // Only the animated path calls didFinishDelegate.
            base.transform.localPosition = this.originalPosition;
            base.transform.localScale = Vector3.one;
        }
    }
    public void ResetContentPosition(bool animated, Action didFinishDelegate = null)
    {
        if (this.movingAnimation != null)
        {
            this.movingAnimation.Stop();
        }
        if (animated)
        {
            float time = 0.3f;
            // Replaces the shared movingAnimation, so it cancels a running ResetPosition as well.
            this.movingAnimation = ABGActioniTween.Action(this.content, "MoveTo", new object[]
            {
                "time",
                time,
                "x",
                this.contentOriginalPosition.x,
                "y",
                this.contentOriginalPosition.y,
                "islocal",
                true,
                "easetype",
                iTween.EaseType.easeOutQuint
            }).Play(delegate
            {
                this.content.transform.localPosition = this.contentOriginalPosition;
                if (didFinishDelegate != null)
                {
                    didFinishDelegate();
                }
            });
        }
        else
        {
            this.content.transform.localPosition = this.contentOriginalPosition;
        }
    }
    public Vector3 GetMovingOffset()
    {
        return this.movingOffset;
    }
    public void ShowOverlayLabel()
    {
        this.overlayLabel.gameObject.SetActive(true);
    }
    public void HideOverlayLabel()
    {
        this.overlayLabel.gameObject.SetActive(false);
    }
    public void SetOverlayLabel(string text)
    {
        this.overlayLabel.Text = text;
        // The label's position depends on its size, so a new text queues another Layout.
        this.needsToLayout = true;
    }
    public void CancelInteractions()
    {
        // Clears the touch state but leaves dragObject's scale as it is.
        this.isDragging = false;
        this.isDetectingDrag = false;
        this.isPressing = false;
    }
    private void OnDrag(Vector2 delta)
    {
        if (this.isEnabled && this.dragObject != null)
        {
            // Once dragging, the drag component moves the card and each event only calls
            // didDragDelegate.
            if (this.isDragging)
            {
                if (this.didDragDelegate != null)
                {
                    this.didDragDelegate(this);
                }
            }
            else if (this.isDetectingDrag)
            {
                this.dragDelta += delta;
                // Both conditions must hold in one event: at least 0.15s of detection and a single
                // delta longer than 4. Slow drift adds up in dragDelta but never starts a drag.
                if (this.dragDetectingTime >= this.dragDetectionTimeThreshold && delta.magnitude > this.draggingThresholdDistance)
                {
                    this.isDragging = true;
                    this.isDetectingDrag = false;
                    // Clearing isPressing means the release that follows will not count as a click
                    // or toggle selection.
                    this.isPressing = false;
                    this.dragObject.scale = Vector3.one;
                    base.transform.localPosition = this.originalPosition + new Vector3(this.dragDelta.x, this.dragDelta.y, 0f) + this.draggingOffset;
                    // Dragging a selected card deselects it and calls didDeselectDelegate.
                    this.Deselect(false);
                    if (AudioManager.GetInstance() != null)
                    {
                        AudioManager.GetInstance().PlaySE("CardDragStart", 1f, 1f, 0f, 0f);
                    }
                }
            }
        }
    }
    private void OnClick()
    {
        // Sends a down and an up press only when DialogController reports that this object was
        // clicked last.
        if (DialogController.GetInstance().IsLastClickedObject(base.gameObject))
        {
            this.OnPress(true);
            this.OnPress(false);
        }
    }
    private void OnPress(bool isDown)
    {
        this.isClicked = false;
        // Ends a drag on any press event, whatever isDown is, and calls didDropDelegate in place
        // of the release handling.
        if (this.isEnabled && this.dragObject != null && this.isDragging)
        {
            this.isDragging = false;
            this.dragObject.scale = Vector3.zero;
            if (this.didDropDelegate != null)
            {
                this.didDropDelegate(this);
            }
        }
        else if (isDown)
        {
            // isPressing is set even on cards that are not highlightable, so taps still work; only
            // the long-press timer needs highlightable.
            this.isPressing = true;
            if (this.isEnabled && this.dragObject != null)
            {
                this.isDetectingDrag = true;
                this.dragDetectingTime = 0f;
                this.dragDelta = Vector2.zero;
            }
            if (this.isHighlightable)
            {
                this.pressingDuration = 0f;
            }
            if (this.didPressDelegate != null)
            {
                this.didPressDelegate(this);
            }
        }
        else
        {
            this.isDetectingDrag = false;
            this.isDragging = false;
            // isPressing is still true only if neither a drag nor a long press took the press, so
            // only a plain tap sets isClicked and toggles selection.
            if (this.isPressing)
            {
                this.isPressing = false;
                this.isClicked = true;
                if (this.isEnabled && this.isSelectable)
                {
                    if (!this.isSelected)
                    {
                        this.Select(false);
                    }
                    else
                    {
                        this.Deselect(false);
                    }
                }
            }
            // Called on every release that is not a drop, whether it ended a tap or not.
            if (this.didReleaseDelegate != null)
            {
                this.didReleaseDelegate(this);
            }
        }
    }
    public bool IsClicked()
    {
        return this.isClicked;
    }
    /// <summary>
    /// Called from Update once the press has lasted longPressThreshold; Update clears isPressing
    /// first, so the release that follows is not a click.
    /// </summary>
    private void DidPressLong()
    {
        if (this.didPressLongDelegate != null)
        {
            this.didPressLongDelegate(this);
        }
    }
}
