/*
 * Drives the player sprite's visual responses: deck element effects toggled by element, combo
 * particles gated on player invisibility, a per-frame depth offset derived from the anchor's
 * parent height, ambient effects spawned on trigger entry, and click handling that routes either
 * to player selection or to the current tile's objects. The click and trigger handlers read shared
 * state from the Player and Labyrinth singletons and return early when that state is absent or
 * busy.
 */
using UnityEngine;

public class PlayerSprite : MonoBehaviour
{
	[SerializeField] public float mMonsterFadeOutTime;

	public GameObject mComboParticleA;
    public GameObject mComboParticleB;

	public GameObject mSpriteObject;
	public GameObject mPlayerYSortAnchor;

	public GameObject deckDarkElement;
	public GameObject deckFireElement;
	public GameObject deckGreenElement;
	public GameObject deckLightElement;
	public GameObject deckWaterElement;

	/// <summary>
	/// Turns on only the object for the given element and leaves the others as they are, so
	/// switching elements needs DeactivateDeckEffect first to avoid two effects showing; an element
	/// outside these five cases does nothing.
	/// </summary>
	public void ActivateDeckEffect(Element inElement){
		switch(inElement){

		case Element.Dark:
			deckDarkElement.SetActive(true);
			break;

		case Element.Fire:
			deckFireElement.SetActive(true);
			break;

		case Element.Green:
			deckGreenElement.SetActive(true);
			break;

		case Element.Light:
			deckLightElement.SetActive(true);
			break;

		case Element.Water:
			deckWaterElement.SetActive(true);
			break;

		}
	}

	/// <summary>
	/// Hides all five element objects, whichever one was active.
	/// </summary>
	public void DeactivateDeckEffect(){
			deckDarkElement.SetActive(false);
			deckFireElement.SetActive(false);
			deckGreenElement.SetActive(false);
			deckLightElement.SetActive(false);
			deckWaterElement.SetActive(false);

	}

    void Start()
    {
        // Combo particles start hidden until SetComboParticle shows them.
        mComboParticleA.SetActive(false);
        mComboParticleB.SetActive(false);
    }

    public void SetComboParticle(bool bShow)
    {
        // Invisibility overrides the request, so both particles are hidden even when bShow is
        // true.
        if (Player.GetInstance().invisible)
        {
            mComboParticleA.SetActive(false);
            mComboParticleB.SetActive(false);
            return;
        }
        mComboParticleA.SetActive(bShow);
        mComboParticleB.SetActive(bShow);
    }

    void OnClick()
    {
        // Clicks are ignored while an object named OpeningPrefab exists in the scene.
        if (GameObject.Find("OpeningPrefab") != null)
            return;
        Player player = Player.GetInstance();
        // These checks guard the tile lookups below, which dereference the current tile.
        if (Labyrinth.GetInstance() == null || Player.GetInstance().GetCurrentTile() == null)
            return;
        // In selection mode this sprite counts as a pick only when the labyrinth expects the
        // player as the target; otherwise the click does nothing.
        if (player.selecting)
        {
            if (Labyrinth.GetInstance().mSelectTarget == SelectTarget.Player)
            {
                player.SelectObject(gameObject);
            }
        }
        else 
        {
            if (Labyrinth.GetInstance().gameState == LabyrinthState.Normal)
            {
                // Tile objects are clicked only in the Normal state, and only when the tile holds
                // at least one item, coin, chest or down stairs.
                if (Player.GetInstance().GetCurrentTile().GetObjectsOfType(TileObjectType.Item).Count > 0
                    || Player.GetInstance ().GetCurrentTile().GetObjectsOfType(TileObjectType.Coin).Count > 0
                    || Player.GetInstance ().GetCurrentTile().GetObjectsOfType(TileObjectType.Chest).Count > 0
                    || Player.GetInstance ().GetCurrentTile().GetObjectsOfType(TileObjectType.StairsDown).Count > 0)
                {
                    Player.GetInstance().GetCurrentTile().ClickObjects();
                }
            }
        }
    }


    void Update()
    {
        // Maps the anchor parent's local y linearly onto z as -40 + 10 * (y + 261) / 654, so y =
        // -261 gives -40 and y = 393 gives -30; values outside that range are not clamped.
        float fPerspectiveAdjustedOffset = -40.0f - -10.0f * ((mPlayerYSortAnchor.transform.parent.localPosition.y - 47f + 308f) / 654f);
        // Only z varies; x and y are pinned to zero every frame.
        mSpriteObject.transform.localPosition = new Vector3(0f, 0f, fPerspectiveAdjustedOffset);
    }

    void OnTriggerEnter(Collider other)
    {
        AmbientEffectCollider ambientEffectCollider = other.gameObject.GetComponent<AmbientEffectCollider>();
        if (ambientEffectCollider != null)
        {
            // Ambient effects are not spawned while a floor is being initialized.
            if (!Labyrinth.GetInstance().mbInitializingFloor)
            {
                // The collider names the resource to load; if the resource is missing, nothing is
                // spawned.
                GameObject obj = FileUtility.LoadResource(ambientEffectCollider.mAmbientEffectToPlay) as GameObject;
                if (obj != null)
                {
                    GameObject ambientEffect = GameObject.Instantiate(obj) as GameObject;
                    // Scale is read before reparenting and written back afterwards, so the prefab
                    // keeps its own local scale under the new parent.
                    Vector3 vScale = ambientEffect.transform.localScale;
                    // The effect goes under this object's grandparent, at the parent's local
                    // position, with z fixed at -3.
                    ambientEffect.transform.parent = transform.parent.transform.parent;
                    Vector3 vPosition = transform.parent.transform.localPosition;
                    vPosition.z = -3f;
                    ambientEffect.transform.localPosition = vPosition;
                    ambientEffect.transform.localScale = vScale;

                    if (ambientEffect.GetComponent<SsSprite>() != null)
                    {
                        // Sprite-based effects play once and then remove themselves.
                        ambientEffect.GetComponent<SsSprite>().PlayCount = 1;
                        ambientEffect.GetComponent<SsSprite>().DestroyAtEnd = true;
                    }
                }
            }
        }
    }

	[SerializeField] public float mStartAttackAnimationDelay = 0.001f;
	[SerializeField] public float mMonsterStartGrowDelay = 0.15f;
	[SerializeField] public float mMonsterStartAttackDelay = 0.15f;
	[SerializeField] public float mMonsterAttackMoveTime = 0.15f;
	[SerializeField] public float mMonsterPostAttackWaitDelay = 0.5f;
	[SerializeField] public float mMonsterMovement = 35;
	[SerializeField] public float mMonsterOriginalOffset = 15f;
	
}
