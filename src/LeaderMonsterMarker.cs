/*
 * Turns a leader marker into a press, drag and select target driven by NGUI's OnPress and OnDrag
 * messages. A press arms a short drag window timed in Update, and a large enough move inside it
 * switches to dragging. The next press event ends the drag as a drop. A plain release toggles
 * selection when selectable, and each stage is reported through the public delegates. SetDraggable
 * must run before dragging works, and it records the position that ResetPosition returns to.
 */
using System;
using UnityEngine;

public class LeaderMonsterMarker : MonoBehaviour
{
    /** Member variables */

    // Inspector
    [SerializeField] public float dragDetectionTimeLimit = 0.3f;
    /// <summary>
    /// A drag can start only after at least 0.15 s from the press, and only before Update ends
    /// detection at 0.3 s.
    /// </summary>
    [SerializeField] public float dragDetectionTimeThreshold = 0.15f;
    [SerializeField] Vector3 draggingOffset = new Vector3(0, 35, -40);
    [SerializeField] public GameObject selectedFrame;
    /// <summary>
    /// Compared with a single drag event's delta, not with the accumulated movement.
    /// </summary>
    [SerializeField] public float draggingThresholdDistance = 4.0f;
    
    // Internal
    public Action<LeaderMonsterMarker> didDragDelegate;
    public Action<LeaderMonsterMarker> didDropDelegate;
    public Action<LeaderMonsterMarker> didPressDelegate;
    public Action<LeaderMonsterMarker> didReleaseDelegate;

    /// <summary>
    /// Null while undraggable; its presence is what lets OnPress arm detection and OnDrag act.
    /// </summary>
    UIDragObject dragObject;
    bool isDetectingDrag = false;
    float dragDetectingTime = 0.0f;
    bool isDragging = false;
    Vector2 dragDelta = new Vector2();
    /// <summary>
    /// Set by SetDraggable, so it stays zero until that runs.
    /// </summary>
    Vector3 originalPosition = Vector3.zero;
    MonsterSlot slot;

    bool isPressing = false;
    bool isSelectable = false;
    bool isSelected = false;
    public Action<LeaderMonsterMarker> didSelectDelegate;
    public Action<LeaderMonsterMarker> didDeselectDelegate;

    QUABERENAction movingAnimation;
    
    
    
    /** Lifecycle methods */

    void Start()
    {
    }
    
    void Update()
    {
        // Once the window passes dragDetectionTimeLimit, moves are ignored until the next press.
        if (isDetectingDrag)
        {
            dragDetectingTime += Time.deltaTime;
            if (dragDetectingTime > dragDetectionTimeLimit)
            {
                isDetectingDrag = false;
            }
        }
    }

    void OnDestroy()
    {
        if (movingAnimation != null)
        {
            movingAnimation.Stop();
            movingAnimation = null;
        }
    }
    
    

    /** Public methods */

    public void SetSlot(MonsterSlot slot)
    {
        this.slot = slot;
    }

    public MonsterSlot GetSlot()
    {
        return this.slot;
    }
    
    public void SetDraggable()
    {
        if (dragObject == null)
        {
            // Added only once; later calls just refresh originalPosition and the settings.
            dragObject = gameObject.AddComponent<UIDragObject>();
            dragObject.target = transform;
        }
        
        originalPosition = transform.localPosition;
        dragObject.dragEffect = UIDragObject.DragEffect.None;
        // A zero scale keeps UIDragObject from moving the marker until OnDrag decides that a real
        // drag has begun.
        dragObject.scale = Vector3.zero;
    }

    public void SetUndraggable()
    {
        if (dragObject != null)
        {
            DestroyImmediate(dragObject);
            dragObject = null;
        }
    }

    public void SetSelectable()
    {
        isSelectable = true;
    }

    public void SetUnselectable()
    {
        isSelectable = false;
    }
    
    public void Select(bool ignoresDelegate = false)
    {
        isSelected = true;
        
        selectedFrame.SetActive(true);
        GameUIUtility.SetAlpha(selectedFrame.gameObject, 1.0f);

        if (!ignoresDelegate && didSelectDelegate != null)
        {        
            didSelectDelegate(this);
        }
    }

    public void Deselect(bool ignoresDelegate = false)
    {
        isSelected = false;
        
        selectedFrame.SetActive(false);

        if (!ignoresDelegate && didDeselectDelegate != null)
        {        
            didDeselectDelegate(this);
        }
    }

    public bool IsSelected()
    {
        return isSelected;
    }
    
    public void ResetPosition(bool animated)
    {
        if (movingAnimation != null)
        {
            movingAnimation.Stop();
            movingAnimation = null;
        }
        
        if (animated)
        {
            float duration = 0.3f;
            movingAnimation = QUABERENActioniTween.Action(gameObject, "MoveTo", "time", duration, "x", originalPosition.x, "y", originalPosition.y, "islocal", true, "easetype", iTween.EaseType.easeOutQuint).Play(
                delegate
                {
                    movingAnimation = null;
                    // Sets the exact position, z included, since the tween moves only x and y.
                    transform.localPosition = originalPosition;
                }
            );
        }
        else
        {
            transform.localPosition = originalPosition;
        }
    }



    /** Delegate methods */

    void OnDrag(Vector2 delta)
    {
        if (dragObject != null)
        {
            if (isDragging)
            {
                if (didDragDelegate != null)
                {        
                    didDragDelegate(this);
                }
            }
            else if (isDetectingDrag)
            {
                // All movement since the press is summed, so when a drag starts the marker jumps
                // by the whole amount.
                dragDelta += delta;

                // For example, a 5-unit move 0.2 s after the press starts a drag, while the same
                // move at 0.1 s only adds to dragDelta.
                if (dragDetectingTime >= dragDetectionTimeThreshold &&
                    delta.magnitude > draggingThresholdDistance)
                {
                    isDetectingDrag = false;
                    isDragging = true;
                    
                    dragObject.scale = Vector3.one;
                    this.transform.localPosition = originalPosition + new Vector3(dragDelta.x, dragDelta.y, 0) + draggingOffset;

                    if (AudioManager.GetInstance() != null)
                    {
                        AudioManager.GetInstance().PlaySE("CardDragStart", 1.0f, 1.0f, 0.0f, 0.0f);
                    }
                }
            }
        }
    }

    void OnPress(bool isDown)
    {
        // Any press event during a drag counts as a drop. It fires no selection toggle or release
        // delegate, and isPressing keeps its value.
        if (dragObject != null && isDragging)
        {
            // isDownを無視して、ドラッグ中なら現在のドラッグを終了する
            isDragging = false;
            dragObject.scale = Vector3.zero;
            
            if (didDropDelegate != null)
            {        
                didDropDelegate(this);
            }
        }
        else if (isDown)
        {
            isPressing = true;

            if (dragObject != null)
            {
                isDetectingDrag = true;
                dragDetectingTime = 0.0f;
                dragDelta = Vector2.zero;
            }
            
            if (didPressDelegate != null)
            {        
                didPressDelegate(this);
            }
        }
        else
        {
            isDetectingDrag = false;
            isDragging = false;

            // Toggling needs a press recorded on this marker; a press that became a drag does not
            // toggle.
            if (isPressing)
            {
                isPressing = false;
                
                if (isSelectable)
                {
                    if (!isSelected)
                    {
                        Select();
                    }
                    else
                    {
                        Deselect();
                    }
                }
            }
            
            // Fires on every release that is not a drop, even when no press was recorded.
            if (didReleaseDelegate != null)
            {        
                didReleaseDelegate(this);
            }
        }
    }
}
