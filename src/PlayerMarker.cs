/*
 * Plays the character sprite animations for a player marker. Awake loads each named animation
 * resource into a dictionary once, and Idle, Walk and Win then pick one by name. The Right
 * direction reuses the side animation with the sprite mirrored.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerMarker : MonoBehaviour
{
    [SerializeField] private SsSprite sprite;
    [SerializeField] private string[] animationNames;
    /// <summary>
    /// Keyed by resource name. PlayAnimation silently ignores any name not loaded here, so
    /// animationNames must contain every name used below.
    /// </summary>
    private Dictionary<string, SsAnimation> animations = new Dictionary<string, SsAnimation>();

    public enum Direction {
        Front,
        Back,
        Left,
        Right,
    }

    void Awake() {
        LoadAnimations();
    }

    // Use this for initialization
    void Start()
    {
        
    }
    
    // Update is called once per frame
    void Update()
    {
        
    }

    void LoadAnimations() {
        animations.Clear();
        // A name listed twice is loaded again and overwrites its earlier entry instead of
        // throwing.
        foreach (string animationName in animationNames) {
            if (!animations.ContainsKey(animationName)) {
                animations.Add(animationName, (SsAnimation)FileUtility.LoadResource(animationName, typeof(SsAnimation)));    
            }
            else {
                animations[animationName] = (SsAnimation)FileUtility.LoadResource(animationName, typeof(SsAnimation));    
            }
        }
    }

    void PlayAnimation(string animationName) {
        if (animations.ContainsKey(animationName)) {
            sprite.Animation = animations[animationName];
            sprite.Play();
        }
    }

    public void Idle(Direction direction = Direction.Front) {
        // Clearing AnimationFinished means a pending Win callback won't fire after switching to
        // idle. hFlip is reset so only Right ends up mirrored.
        sprite.PlayCount = 0;
        sprite.AnimationFinished = null;
        sprite.hFlip = false;

        switch (direction) {
            case Direction.Front:
                PlayAnimation("Idle_F_ssa");
                break;
            case Direction.Back:
                PlayAnimation("Idle_B_ssa");
                break;
            case Direction.Left:
                PlayAnimation("Idle_S_ssa");
                break;
            case Direction.Right:
                sprite.hFlip = true;
                PlayAnimation("Idle_S_ssa");
                break;
        }
    }

    public void Walk(Direction direction = Direction.Front) {
        // The same reset as Idle, with PlayCount 0 here and 1 in Win.
        sprite.PlayCount = 0;
        sprite.AnimationFinished = null;
        sprite.hFlip = false;

        switch (direction) {
            case Direction.Front:
                PlayAnimation("Walk_F_ssa");
                break;
            case Direction.Back:
                PlayAnimation("Walk_B_ssa");
                break;
            case Direction.Left:
                PlayAnimation("Walk_S_ssa");
                break;
            case Direction.Right:
                sprite.hFlip = true;
                PlayAnimation("Walk_S_ssa");
                break;
        }
    }

    public void Win(System.Action didFinishDelegate = null) {
        sprite.PlayCount = 1;
        // The wrapper lets a null delegate be passed, and the single play count makes the callback
        // fire once the win animation ends.
        sprite.AnimationFinished = (sender) => {
            if (didFinishDelegate != null) {
                didFinishDelegate();
            }
        };

        sprite.hFlip = false;
        PlayAnimation("Win01_ssa");
    }

}
