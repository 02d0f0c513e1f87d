/*
 * Lays out received cards as a row of prefab copies under this object. AddCard places each new
 * card at its index times interval. Once the row reaches maxWidth, it switches to shortInterval
 * and moves the earlier cards to the tighter spacing. With animation, cards tween from the source
 * object's position and scale, and the running sets are kept so ResetCards and OnDestroy can stop
 * them.
 */
using UnityEngine;
using System.Collections.Generic;

public class ReceivedCardIndicator : MonoBehaviour
{
    [SerializeField]
    private GameObject receivedCardPrefab;
    [SerializeField]
    private Vector3 receivedCardScale = new Vector3(0.66f, 0.66f, 1.0f);
    [SerializeField]
    private float maxWidth = 192.0f;
    [SerializeField]
    private Vector3 interval = new Vector3(32.0f, 0.0f, 0.1f);
    [SerializeField]
    private Vector3 shortInterval = new Vector3(8.0f, 0.0f, 0.1f);

    /// <summary>
    /// Set when the row first reaches maxWidth and cleared only by ResetCards, so the row stays in
    /// short spacing until then.
    /// </summary>
    private bool isShortMode = false;

    /// <summary>
    /// Action sets started by animated AddCard calls, stopped by ResetCards and OnDestroy.
    /// </summary>
    private List<ABGActionSet> addingCardAnimations = new List<ABGActionSet>();

    #region Unity event handler
    private void Start()
    {
    }

    private void Update()
    {
    }

    private void OnDestroy()
    {
        foreach (var animation in addingCardAnimations)
        {
            if (animation != null)
            {
                animation.Stop();
            }
        }
    }
    #endregion

    #region Public
    public void ResetCards()
    {
        foreach (var animation in addingCardAnimations)
        {
            if (animation != null)
            {
                animation.Stop();
            }
        }

        // Destroys from the last index down, because DestroyImmediate removes each child at once
        // and would shift the indices on a forward pass.
        for (var i = transform.childCount - 1; i >= 0; --i)
        {
            DestroyImmediate(transform.GetChild(i).gameObject);
        }

        isShortMode = false;
    }

    /// <summary>
    /// srcObj supplies the starting position and scale and a sprite to copy; a non-empty
    /// inSpriteName takes priority over the source sprite.
    /// </summary>
    public void AddCard(GameObject srcObj = null, bool animated = false, string inSpriteName = "")
    {
        int childCount = transform.childCount;

		bool changedShortMode = false;

        // Uses the count before the new card is added. With interval 32 and maxWidth 192, the
        // switch happens when the seventh card is added, since 32 * 6 = 192.
        if (!isShortMode && (interval.x * childCount) >= maxWidth)
        {
            isShortMode = true;
			changedShortMode = true;
        }

        GameObject newCard = Instantiate(receivedCardPrefab) as GameObject;
        newCard.transform.parent = this.transform;

        if (srcObj != null)
        {
            newCard.transform.localScale = srcObj.transform.localScale;
			// The card starts at the source's world x and y but keeps this indicator's z.
			newCard.transform.position = new Vector3(srcObj.transform.position.x, srcObj.transform.position.y, transform.position.z);
        }
        else
        {
            // Without a source, the card starts at a third of full scale.
            newCard.transform.localScale = new Vector3(0.33f, 0.33f, 1.0f);
        }

        if (!string.IsNullOrEmpty(inSpriteName))
        {
            UISprite sprite = newCard.GetComponentInChildren<UISprite>();
            sprite.spriteName = inSpriteName;
        }
        else if (srcObj != null) {
            
            UISprite srcSprite = srcObj.GetComponentInChildren<UISprite>();
            UISprite sprite = newCard.GetComponentInChildren<UISprite>();

            if (srcSprite != null && sprite != null)
            {
                sprite.spriteName = srcSprite.spriteName;
            }
        }

		// The slot index is the previous child count, so the new card lands after the existing
		// ones; in wide mode the third card goes to 32 * 2, giving (64, 0, 0.2).
		var newPos = isShortMode ? shortInterval * childCount : interval * childCount;

        if (animated)
        {
            float duration = 0.5f;
            var action = ABGActionSet.Action();

			if( changedShortMode )
			{
				// childCount now includes the new card, so only the earlier cards move to their
				// short-spacing slots.
				for( int i = 0; i < transform.childCount - 1; ++i )
				{
					action.AddAction(ABGActioniTween.Action(transform.GetChild(i).gameObject, "MoveTo", new object[]{
						"time"       , duration,
						"position"   , shortInterval * i,
						"islocal"	 , true,
						"easetype"   , iTween.EaseType.easeOutQuint
					}));
				}
			}

			action.AddAction(ABGActioniTween.Action(newCard, "MoveTo", new object[]{
					"time"       , duration,
					"position"   , newPos,
					"islocal"	 , true,
					"easetype"   , iTween.EaseType.easeOutQuint
				}),
				ABGActioniTween.Action(newCard, "ScaleTo", new object[]{
					"time"       , duration,
					"scale"   , receivedCardScale,
					"islocal"	 , true,
					"easetype"   , iTween.EaseType.easeOutQuint
				})
			);

            addingCardAnimations.Add(action);

            // The final values are set again when the set finishes, so the card rests exactly at
            // its slot.
            action.Play(delegate()
			{
                newCard.transform.localPosition = newPos;
                newCard.transform.localScale = receivedCardScale;
			});
        }
        else
        {
            if (changedShortMode)
			{
				for( int i = 0; i < transform.childCount - 1; ++i)
				{
					transform.GetChild(i).localPosition = shortInterval * i;

				}
			}

            newCard.transform.localPosition = newPos;
            newCard.transform.localScale = receivedCardScale;
        }
    }
    #endregion
}
