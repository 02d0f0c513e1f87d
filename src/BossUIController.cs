/*
 * Plays a boss entry cut-in for one or more monsters. Show reuses or creates the background and
 * foreground animation instances. It attaches name labels, element card parts and URL-loaded
 * textures to named parts of the foreground, turns gameplay input off and arms the first wait
 * flag. Update then steps through three stages in order: it waits for the transition fog sprite to
 * stop, waits until every monster texture reports loaded, then plays the boss screen until the
 * background animation stops. At the end it calls didFinishDelegate, ends floor entry, restores
 * input, hides itself and removes everything Show attached, keeping the cached instances for the
 * next Show.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public class BossUIController : MonoBehaviour
{
	/// <summary>
	/// Called once from Update when the boss screen animation ends, before floor entry is ended and
	/// the object is hidden.
	/// </summary>
	public System.Action                didFinishDelegate;
	
	[SerializeField]
	GameObject                          backgroundAnimationPivot;
	[SerializeField]
	GameObject                          foregroundAnimationPivot;
	[SerializeField]
	GameObject                          normalBackgroundAnimationPrefab;
	[SerializeField]
	GameObject[]                        normalForegroundAnimationPrefabs;
	[SerializeField]
	GameObject                          raidBackgroundAnimationPrefab;
	[SerializeField]
	GameObject                          raidForegroundAnimationPrefab;
	
	public GameObject                   mBossTransitionFog;                         //Animation reference
	public GameObject                   mBossEntryBackground;                       //Animation reference
	public GameObject                   mBossEntryForeground;                       //Animation reference
	/// <summary>
	/// Prefab that the current foreground instance came from. Show compares it with the prefab it
	/// now needs and rebuilds the foreground when they differ, for example when the monster count
	/// changes.
	/// </summary>
	GameObject                          mBossEntryForegroundSource;                 //prefab used for mBossEntryForeground

	public GameObject                   mBossNameKanaPrefab;                        //Dynamic 
	public GameObject                   mBossNamePrefab;                            //Dynamic

	public string                       mCardNameToUse = "CardGreen";

    //Load texture reference;
    private UITextureWithURL            mMonsterTexture;
    
	/// <summary>
	/// Second stage flag. PlayFogOnEnemy sets it, and Update clears it once the entry animations
	/// can start.
	/// </summary>
	bool                                mbWaitingForFogFinish;
	public bool                         mbFinished = true;
	/// <summary>
	/// Third stage flag, true while the boss screen plays, until Update sees the background sprite
	/// stop.
	/// </summary>
	bool                                mbPlayingBossScreen;
	/// <summary>
	/// First stage flag, set by Show while the transition fog sprite is still playing.
	/// </summary>
	private bool                        mbWaitingOnTransitionFog;
    /// <summary>
    /// Set by the last texture-load callback from Show. Update will not start the boss screen until
    /// it is true.
    /// </summary>
    private bool                        isMonsterTextureLoaded = false;
	/// <summary>
	/// Update only starts the boss screen while this is null, and PlayFogOnEnemy clears it.
	/// </summary>
	GameObject                          mBossFogObject;                             //just a ref

	/// <summary>
	/// Part transforms of the current foreground instance, keyed by part name. Cleared when that
	/// instance is destroyed.
	/// </summary>
	Dictionary<string, Transform> partTransforms = new Dictionary<string, Transform>();

	/// <summary>
	/// Card parts shown by Show and hidden again in FinishAnimation.
	/// </summary>
	List<SsPart> cardParts = new List<SsPart>();

	/// <summary>
	/// Name labels and texture objects created by Show and destroyed in FinishAnimation.
	/// </summary>
	List<GameObject> createdObjects = new List<GameObject>();

	[SerializeField]
	public Color            		kBossFromColor              = new Color(1f, 1f, 1f, 1f);
	[SerializeField]
	public Color            		kBossToColor                = new Color(0.25f, 0.25f, 0.25f, 1f);
	[SerializeField]
	public float            		kBossKillColorDuration      = 2f;

	[SerializeField]
	public float            		kBossKillScale              = 0.75f;
	[SerializeField]
	public float            		kBossKillScaleDuration      = 2f;

	[SerializeField]
	public float            		kBossAlphaDelay             = 1f;
	[SerializeField]
	public float            		kBossAlphaDuration          = 2f;

	[SerializeField]
	public float            		kBossShakeAmount            = 0.05f;

	void Start()
	{
	}
		
	void OnEnable()
	{
	}
	
	/// <summary>
	/// Enters the second stage. With the fog reference cleared, Update moves on as soon as both
	/// animations exist and the textures are loaded.
	/// </summary>
	void PlayFogOnEnemy()
	{
		mBossFogObject = null;
		mbWaitingForFogFinish = true;
	}

    // Update is called once per frame
    void Update ()
    {
		// Only one stage is handled per frame, in the order fog, loading, playing.
		if(mbWaitingOnTransitionFog)
		{
			if ( !mBossTransitionFog.GetComponent<SsSprite>().IsPlaying() )
            {
				mbWaitingOnTransitionFog = false;
				PlayFogOnEnemy();
			}
		}
		else if(mbWaitingForFogFinish == true && mBossEntryBackground != null && mBossEntryForeground != null && isMonsterTextureLoaded == true)
		{
			if(mBossFogObject == null)
			{
				mbWaitingForFogFinish = false;

				// The transition fog is hidden before the entry animations start.
				mBossTransitionFog.SetActive(false);
				ShowBossScreen();
				mbPlayingBossScreen = true;
			}
		}
		else if(mbPlayingBossScreen == true && mBossEntryBackground.GetComponent<SsSprite>().IsPlaying() == false)
		{
            if(didFinishDelegate != null)
            {
                didFinishDelegate();
            }

			mbFinished = true;

			// Floor entry is ended only after the delegate has run.
			Labyrinth.GetInstance().EndEnteringFloor();
			mbPlayingBossScreen = false;

			// Deactivating the object does not stop this method, so the steps below still run in
			// this frame.
			this.gameObject.SetActive(false);
			if(GameplayUIController.GetInstance() != null)
				GameplayUIController.GetInstance().EnableInput(true);

			// A boss opening that was held back during the cut-in is carried out now.
			if(Labyrinth.GetInstance().mbDelayOpenBoss)
			{
                Debug.Log("Playing Boss Screen After Delay");
				Labyrinth.GetInstance().OpenBossTilesIfNecessary(false, true);
			}

			// Cleanup comes last, so the next Show starts with an empty foreground while the
			// cached instances are kept.
			FinishAnimation();
		}
	}
	
	void ShowTransitionFog()
	{
		mBossTransitionFog.SetActive(true);
		mBossTransitionFog.GetComponent<SsSprite>().PlayCount = 1;
		mBossTransitionFog.GetComponent<SsSprite>().Play();
		mbWaitingForFogFinish = true;
	}
	
	/// <summary>
	/// Starts hidden; Show activates the object.
	/// </summary>
	public void Init()
	{
		this.gameObject.SetActive ( false );
	}

	/// <summary>
	/// Returns the transform for a named part of the sprite, creating it on first request and
	/// caching it. A cached entry that Unity reports as null, such as a destroyed transform, is
	/// created again and replaces the old entry. Returns null when the sprite has no part of that
	/// name, and nothing is cached in that case.
	/// </summary>
	Transform GetPartTransform(SsSprite parentSprite, string partName)
	{
		if(partTransforms.ContainsKey(partName) && partTransforms[partName] != null)
		{
			return partTransforms[partName];
		}
		else
		{
			SsPart part = parentSprite.GetPart(partName);

			if(part != null)
			{
				Transform partTransform = part.CreateTransform();

				if(partTransforms.ContainsKey(partName) == false)
				{
					partTransforms.Add(partName, partTransform);
				}
				else
				{
					partTransforms[partName] = partTransform;
				}


				return partTransform;
			}
		}

		return null;
	}

    /// <summary>
    /// Starts the cut-in for the given monsters. Outside a raid the list must not be empty, because
    /// its count minus one indexes normalForegroundAnimationPrefabs; three monsters select index 2.
    /// </summary>
    public void Show(List<string> monsterIDs)
	{
        this.gameObject.SetActive(true);
		mbFinished = false;
		
		// These instances are created once and then kept. The raid state at first creation decides
		// the background prefab; the foreground is created again when its prefab changes.
		if(mBossEntryBackground == null)
		{
			//create at pivot
		    var background = Labyrinth.GetInstance().IsRaid() ? raidBackgroundAnimationPrefab : normalBackgroundAnimationPrefab;
			GameObject animObj = Instantiate(background) as GameObject;
			mBossEntryBackground = animObj;
			
			// Local scale and position are copied from the prefab after parenting, so the instance
			// keeps the prefab's layout relative to the pivot.
			mBossEntryBackground.transform.parent = backgroundAnimationPivot.transform;
			mBossEntryBackground.transform.localScale = background.transform.localScale;
			mBossEntryBackground.transform.localPosition = background.transform.localPosition;

			// Playback is held until ShowBossScreen and runs once, which Update relies on to
			// detect the end.
			mBossEntryBackground.GetComponent<SsSprite>().PlayAtStart = false;
			mBossEntryBackground.GetComponent<SsSprite>().PlayCount = 1;
		}

		var foreground = Labyrinth.GetInstance().IsRaid() ? raidForegroundAnimationPrefab : normalForegroundAnimationPrefabs[monsterIDs.Count - 1];
		// A foreground built from a different prefab is destroyed, and its cached part transforms
		// are dropped with it.
		if(mBossEntryForeground != null && mBossEntryForegroundSource != foreground)
		{
			Destroy(mBossEntryForeground);
			mBossEntryForeground = null;
			partTransforms.Clear();
		}

		if(mBossEntryForeground == null)
		{
			GameObject animObj = Instantiate(foreground) as GameObject;
			mBossEntryForeground = animObj;
			mBossEntryForegroundSource = foreground;
			
			mBossEntryForeground.transform.parent = foregroundAnimationPivot.transform;
			mBossEntryForeground.transform.localScale = foreground.transform.localScale;
			mBossEntryForeground.transform.localPosition = foreground.transform.localPosition;

			mBossEntryForeground.GetComponent<SsSprite>().PlayAtStart = false;
			mBossEntryForeground.GetComponent<SsSprite>().PlayCount = 1;
		}
		
		// Reset so that Update waits for the textures requested by this call.
		isMonsterTextureLoaded = false;
		var loadedTextureCount = 0;
        for (var i = 0; i < monsterIDs.Count; i++)
        {
		    // Part names depend on the count. A single monster uses the suffix Single for name,
		    // kana and boss parts but no suffix for card parts, e.g. BossNameSingle and CardFire.
		    // With two monsters the second uses _2, e.g. BossName_2 and CardFire_2.
		    var partQualifier = monsterIDs.Count == 1 && i == 0 ? "Single" : string.Format("_{0}", i + 1);
		    var partQualifierForNames = monsterIDs.Count == 1 && i == 0 ? string.Empty : string.Format("_{0}", i + 1);
            var monsterID = monsterIDs[i];
		    var monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterID);

			Transform t = GetPartTransform(mBossEntryForeground.GetComponent<SsSprite>(), "BossName" + partQualifier);
			if(t != null)
			{
				GameObject nameTemp = Instantiate(mBossNamePrefab) as GameObject;
				nameTemp.transform.parent = t;
				nameTemp.transform.localPosition = new Vector3(0,0,-2);
				createdObjects.Add(nameTemp);
			}
			
			t = GetPartTransform(mBossEntryForeground.GetComponent<SsSprite>(), "BossKanaName" + partQualifier);
			if(t != null)
			{
				GameObject kanaNameTemp = Instantiate(mBossNameKanaPrefab) as GameObject;
				kanaNameTemp.transform.parent = t;
				kanaNameTemp.transform.localPosition = new Vector3(0,0,-3);
				
				UISysFontLabel label = kanaNameTemp.GetComponent<UISysFontLabel>();
                label.Text = monsterArchetype.mName;

				createdObjects.Add(kanaNameTemp);
			}

			// Reset for each monster. An element not listed below keeps the green card.
			mCardNameToUse = "CardGreen";
			switch(monsterArchetype.mElement)
			{
				case Element.Green:
				{
					mCardNameToUse		= "CardGreen";
					break;
				}
				
				case Element.Dark:
				{
					mCardNameToUse		= "CardDark";
					break;
				}
				
				case Element.Fire:
				{
					mCardNameToUse		= "CardFire";
					break;
				}
				
				case Element.Light:
				{
					mCardNameToUse		= "CardLight";
					break;
				}
				
				case Element.Water:
				{
					mCardNameToUse		= "CardWater";
					break;
				}

				case Element.None:
				{
					mCardNameToUse		= "CardNone";
					break;
				}
			}

			// Shown card parts are recorded so FinishAnimation can hide them. A missing part is
			// skipped.
			SsPart card = mBossEntryForeground.GetComponent<SsSprite>().GetPart(mCardNameToUse + partQualifierForNames);
			if(card != null)
			{
				card.Show(true);
				card.SetToSubmeshArray(0);
				cardParts.Add(card);
			}

			t = GetPartTransform(mBossEntryForeground.GetComponent<SsSprite>(), "Boss" + partQualifier);
            if(t != null)
            {
				// Each texture gets its own object under the boss part. The z offsets -1, -2 and
				// -3 separate texture, name and kana in depth.
				GameObject textureObj = new GameObject();
				textureObj.transform.parent = t;
				textureObj.transform.localPosition = new Vector3(0,0,-1);
				UITextureWithURL monsterTexture = textureObj.AddComponent("UITextureWithURL") as UITextureWithURL;
				// Each completed load increments the shared counter. The flag turns true once the
				// count reaches the number of monsters, so with three monsters only the third
				// callback sets it. A monster whose boss part is missing starts no load.
				SetMonsterTexture(monsterTexture, monsterID, () => isMonsterTextureLoaded = ++loadedTextureCount >= monsterIDs.Count);
				createdObjects.Add(textureObj);
            }
		}

		// If the transition fog is still running, Update waits for it first. Otherwise the fog
		// stage is skipped and Update waits directly for the loads.
		if(mBossTransitionFog.activeSelf && mBossTransitionFog.GetComponent<SsSprite>().IsPlaying() )
		{
			mbWaitingOnTransitionFog = true;
		}
		else
		{
			mbWaitingOnTransitionFog = false;
			PlayFogOnEnemy();
		}
		
		// Input stays off until Update finishes the cut-in.
		if(GameplayUIController.GetInstance() != null)
			GameplayUIController.GetInstance().EnableInput(false);
	}

	/// <summary>
	/// Restarts both entry animations from the beginning, and plays the cut-in sound when an audio
	/// manager exists.
	/// </summary>
	void ShowBossScreen()
	{
		mBossEntryBackground.SetActive(true);
		mBossEntryBackground.GetComponent<SsSprite>().ResetAnimationStatus();
		mBossEntryBackground.GetComponent<SsSprite>().Play();

		mBossEntryForeground.SetActive(true);
		mBossEntryForeground.GetComponent<SsSprite>().ResetAnimationStatus();
		mBossEntryForeground.GetComponent<SsSprite>().Play();

		if (AudioManager.GetInstance() != null)
			AudioManager.GetInstance().PlaySE("BossCutin");
	}

    /// <summary>
    /// Starts loading the monster's texture from the URL built for the id and passes
    /// didFinishDelegate to the loader. A null texture returns at once, and the delegate is not
    /// called.
    /// </summary>
    public void SetMonsterTexture(UITextureWithURL texture, string id, System.Action didFinishDelegate = null)
    {
        if(texture == null)
        {
            return;
        }
        
        string url = FileUtility.MonsterTextureURL(id);
		texture.BeginLoadingImage (  url, didFinishDelegate );
        texture.makePixelPerfect = true;
    }

	/// <summary>
	/// Destroys every object Show created, hides the card parts and then empties both lists. The
	/// background and foreground instances are kept.
	/// </summary>
	void FinishAnimation()
	{
        foreach (GameObject go in createdObjects)
        {
            Destroy(go);
        }
        createdObjects.Clear();

		foreach(SsPart part in cardParts)
		{
			part.Show(false);
		}

		cardParts.Clear();


	}
}
