/*
 * Plays a raid boss arrival effect built from a configuration chosen by effect type. SetUp must
 * run before Show: it instantiates the sprite animation under this object, attaches a monster
 * card, a name label and an optional extra label to named animation parts, and leaves the
 * animation paused. Show activates the object and, after a delay, starts the sprite and schedules
 * its sound effects. Update then fades the card by animation frame and calls Hide at the last
 * frame. Hide destroys the sprite with everything attached, clears the configuration and invokes
 * the finish callback.
 */
using UnityEngine;

public class RaidBossArrivalEffectController : GameUIController {
	// MARK: - Debug
	
	public bool isDebug;
	
	// MARK: - Callbacks
	
	public System.Action didFinishAnimationDelegate = null;
	
	// MARK: - Objects
	
	[SerializeField] private RaidBossArrivalEffectConfiguration[] configurations;
	
	/// <summary>
	/// Set by SetUp and cleared by Hide; while null, Update does no fading and never reaches the
	/// end-of-animation check.
	/// </summary>
	private RaidBossArrivalEffectConfiguration configuration;
	
	private SsSprite spriteAnimation;
	
	/// <summary>
	/// Passed to ABGActionDelay in Show before the sprite and sounds start.
	/// </summary>
	[SerializeField] private float animationDelay;
	
	[SerializeField] private MonsterCard monsterCardPrefab;
	
	private MonsterCard monsterCard;
	
	[SerializeField] private GameObject bossNameLabelPrefab;
	
	[SerializeField] private GameObject additionalTextLabelPrefab;
	
	/// <summary>
	/// The pending delayed start from Show; Show and Hide stop it so a repeated Show or an early
	/// Hide cannot start the sprite afterwards.
	/// </summary>
	private ABGAction showingAnimation;
	
	// MARK: - Use this for initialization
	
	void Start() {
	}
	
	// MARK: - MonoBehaviour
	
	void Update() {
		// set alpha for parts
		if (this.configuration != null && this.spriteAnimation != null) {
			float fadeInBeginFrame = this.configuration.fadeInBeginFrame;
			float fadeInEndFrame = this.configuration.fadeInEndFrame;
			float fadeOutBeginFrame = this.configuration.fadeOutBeginFrame;
			float fadeOutEndFrame = this.configuration.fadeOutEndFrame;
			
			// Fade-in range: with begin 10, end 20 and frame 15, alpha is (15-10)/(20-10) = 0.5;
			// at frame 10 it would be 0, so the floor keeps it at 0.001, the same value SetUp
			// starts with.
			if (this.spriteAnimation.AnimFrame >= fadeInBeginFrame && this.spriteAnimation.AnimFrame <= fadeInEndFrame) {
				GameUIUtility.SetAlphaRecursively(this.monsterCard.gameObject, Mathf.Max((this.spriteAnimation.AnimFrame - fadeInBeginFrame) / (fadeInEndFrame - fadeInBeginFrame), 0.001f));
			} else if (this.spriteAnimation.AnimFrame >= fadeOutBeginFrame && this.spriteAnimation.AnimFrame <= fadeOutEndFrame) {
				// Fade-out range: with begin 40, end 50 and frame 45, alpha is 1 - 0.5 = 0.5; at
				// frame 50 it reaches the 0.001 floor.
				GameUIUtility.SetAlphaRecursively(this.monsterCard.gameObject, Mathf.Max(1.0f - (this.spriteAnimation.AnimFrame - fadeOutBeginFrame) / (fadeOutEndFrame - fadeOutBeginFrame), 0.001f));
			} else if (this.spriteAnimation.AnimFrame >= this.spriteAnimation.EndFrame) {
				// Checked only when the frame lies outside both fade ranges; Hide disables this
				// object, so Update stops after this call.
				this.Hide(true, this.didFinishAnimationDelegate);
			}
		}
	}
	
	// MARK: - Method

	public void Init() {
		this.InitializeLayout();
	}
	
	/// <summary>
	/// Each entry with a non-empty name gets its own independent delayed call; entries with a null
	/// or empty name are skipped.
	/// </summary>
	private void PlaySoundEffects(RaidBossArrivalSoundEffect[] soundEffects) {
		foreach (RaidBossArrivalSoundEffect soundEffect in soundEffects) {
			if (string.IsNullOrEmpty(soundEffect.name)) {
				continue;
			}
			float delay = soundEffect.delay;
			string name = soundEffect.name;
			ABGActionDelay.Action(delay).Play(() => {
				// Checked when the delayed call runs, not when it is scheduled.
				if (AudioManager.GetInstance() != null) {
					AudioManager.GetInstance().PlaySE(name, 1.0f, 1.0f, 0.0f, 0.0f);
				}
			});
		}
	}
	
	// MARK: - GameUIController
	
	public override void Show(bool animated = true, System.Action didFinishDelegate = null) {
		if (this.showingAnimation != null) {
			this.showingAnimation.Stop();
		}
		
		this.gameObject.SetActive(true);
			
		this.showingAnimation = ABGActionDelay.Action(this.animationDelay).Play(delegate {
			if (this.spriteAnimation != null) {
				this.spriteAnimation.Play();
			}
			
			// Reads the configuration set by SetUp, so Show before SetUp has nothing to read here.
			if (this.configuration.soundEffects != null) {
				this.PlaySoundEffects(this.configuration.soundEffects);
			}
		});
	}
	
	public override void Hide(bool animated = true, System.Action didFinishDelegate = null) {
		if (this.showingAnimation != null) {
			this.showingAnimation.Stop();
		}
		
		this.gameObject.SetActive(false);

		if (this.spriteAnimation != null) {
			// The sprite object is destroyed here, together with the objects created under it by SetUp.
			GameObject.Destroy(this.spriteAnimation.gameObject);
		}
		
		// Makes Update skip its frame checks until the next SetUp.
		this.configuration = null;
		
		if (didFinishDelegate != null) {
			didFinishDelegate();
		}
	}
	
	// MARK: - Raid Boss Arrival Effect
	
	public void SetUp(RaidBossArrivalEffectType type,
	                  string monsterID,
	                  int level,
	                  string additionalText = null) {
		// The enum's integer value is used as an index, so the array order must match the enum
		// order.
		this.configuration = this.configurations[(int)type];

		// instantiate and set sprite animation
		this.spriteAnimation = GameObject.Instantiate(this.configuration.animationPrefab) as SsSprite;
		this.spriteAnimation.transform.parent = this.transform;
		this.spriteAnimation.transform.localScale = this.configuration.animationPrefab.transform.localScale;
		// Copies the prefab's local scale and position so the instance sits under this object as
		// the prefab is laid out.
		this.spriteAnimation.transform.localPosition = this.configuration.animationPrefab.transform.localPosition;
		
		// create transform for monster card
		SsPart part = this.spriteAnimation.GetPart(this.configuration.monsterCardPartName);
		Transform cardTrans = part.CreateTransform();
		
		// instantiate monster card to the card part
		this.monsterCard = GameObject.Instantiate(this.monsterCardPrefab) as MonsterCard;
		this.monsterCard.transform.parent = cardTrans;
		this.monsterCard.transform.localScale = this.monsterCardPrefab.transform.localScale;
		this.monsterCard.transform.localPosition = new Vector3(
			0.0f,
			0.0f,
			-1.0f
		);
		
		// create transform for boss name label
		part = this.spriteAnimation.GetPart(this.configuration.bossNameLabelPartName);
		Transform labelTrans = part.CreateTransform();
		
		// instantiate boss name label to the name label part
		GameObject bossNameLabelObj = GameObject.Instantiate(this.bossNameLabelPrefab) as GameObject;
		bossNameLabelObj.transform.parent = labelTrans;
		bossNameLabelObj.transform.localScale = this.bossNameLabelPrefab.transform.localScale;
		bossNameLabelObj.transform.localPosition = this.bossNameLabelPrefab.transform.localPosition;
		
		UISysFontLabel bossNameLabel = bossNameLabelObj.GetComponentInChildren<UISysFontLabel>();

		MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterID);
		this.monsterCard.SetMonsterData(
			new MonsterData(monsterID, level),
			delegate(MonsterCard card) {
				// Runs as the card's data callback and turns the rarity icon off.
				card.EnableRarityIcon(false);
			}
		);
		
		// Starts almost transparent so the card stays hidden until the fade-in range.
		GameUIUtility.SetAlphaRecursively(this.monsterCard.gameObject, 0.001f);
		
		string text = string.Empty;
		
		// For a monster named Golem at level 12, Raid gives "Golem LV 12" on one line and Rescue
		// gives "Golem" and "LV 12" on two lines; any other type leaves the label empty.
		if (type == RaidBossArrivalEffectType.Raid) {
			text = string.Format("{0} LV {1}", monsterArchetype.mName, level);
		} else if (type == RaidBossArrivalEffectType.Rescue) {
			text = string.Format("{0}\nLV {1}", monsterArchetype.mName, level);
		}
		
		bossNameLabel.Text = text;
		
		// instantiate additional text label to the additional text part
		if (!string.IsNullOrEmpty(additionalText) && !string.IsNullOrEmpty(this.configuration.additionalTextLabelPartName)) {
			part = this.spriteAnimation.GetPart(this.configuration.additionalTextLabelPartName);
			labelTrans = part.CreateTransform();
		
			GameObject additionalTextLabelObj = GameObject.Instantiate(this.additionalTextLabelPrefab) as GameObject;
			additionalTextLabelObj.transform.parent = labelTrans;
			additionalTextLabelObj.transform.localScale = this.additionalTextLabelPrefab.transform.localScale;
			additionalTextLabelObj.transform.localPosition = this.additionalTextLabelPrefab.transform.localPosition;
			
			UISysFontLabel additionalTextLabel = additionalTextLabelObj.GetComponentInChildren<UISysFontLabel>();
			
			additionalTextLabel.Text = additionalText;
		}
		
		// reset animation status
		this.spriteAnimation.ResetAnimationStatus();
		// Paused so the sprite stays still until Show's delay elapses.
		this.spriteAnimation.Pause();
	}
}
