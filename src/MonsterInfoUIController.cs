/*
 * Fills an information panel for a monster or a material and shows or hides it with a
 * scale-and-fade animation. Each public Show overload writes the labels (monsters through
 * SetMonsterData, materials directly), decides which buttons are visible, and then calls the
 * private Show(bool), which stops any running animation before starting its own. Init hides the
 * panel at once and clears both button flags. The close button runs Hide, and only when hiding
 * ends are the delegates cleared, didCloseDelegate called and CloseMonsterInfo sent. monsterData
 * is shared state: the favorite and evolution buttons act on whatever it last held, and it is null
 * after a material.
 */
using UnityEngine;
using System;

/// <summary>
/// The monster (or material) information panel opened by a long press on a card. Closing it calls
/// didCloseDelegate once and sends CloseMonsterInfo to mParentCallback.
/// </summary>
public class MonsterInfoUIController : MonoBehaviour
{
	/// <summary>
	/// Receives CloseMonsterInfo by SendMessage after the panel has closed; when null the message
	/// is skipped, and a receiver without that method is not an error.
	/// </summary>
	public GameObject mParentCallback;
	/// <summary>
	/// Called at most once per close, because DidPressCloseButton clears it before invoking it, so
	/// it has to be set again before each showing.
	/// </summary>
	public Action didCloseDelegate;
	/// <summary>
	/// When set, it receives the new favorite state and the profile is not changed here; it is
	/// cleared on close together with didCloseDelegate.
	/// </summary>
	public Action<bool> didPressFavoriteButtonDelegate;

	[SerializeField] GameObject window;
	[SerializeField] UITextureWithURL monsterTexture;
	[SerializeField] UISprite elementIconSprite;
	[SerializeField] UISysFontLabel nameLabel;
	[SerializeField] UISysFontLabel rarityLabel;
	[SerializeField] UISysFontLabel raceLabel;
	[SerializeField] UISysFontLabel descriptionLabel;
	// モンスターのみ
	[SerializeField] GameObject monsterStatusGroup;
	[SerializeField] UISysFontLabel levelLabel;
	[SerializeField] UISysFontLabel nextLevelLabel;
	[SerializeField] UISysFontLabel healthLabel;
	[SerializeField] UISysFontLabel attackLabel;
	[SerializeField] UISysFontLabel costLabel;
	[SerializeField] UISysFontLabel activeSkillNameLabel;
	[SerializeField] UISysFontLabel activeSkillLevelLabel;
	[SerializeField] UISysFontLabel activeSkillDescriptionLabel;
	[SerializeField] UISysFontLabel passiveSkillNameLabel;
	[SerializeField] UISysFontLabel passiveSkillDescriptionLabel;
	// ボタン
	[SerializeField] GameObject favoriteButton;
	[SerializeField] GameObject favoriteIcon;
	[SerializeField] GameObject evolvedMonsterButton;

	/// <summary>
	/// Tint for the picture of a monster whose summary is hidden, which leaves the picture nearly
	/// black.
	/// </summary>
	[SerializeField] Color unknownTextureColor = new Color(0.08f, 0.08f, 0.08f);

	/// <summary>
	/// Placeholder for the name, description and skill names while they are hidden.
	/// </summary>
	const string unknownText = "？？？";

	/// <summary>
	/// Last monster shown; null after a material, which makes the favorite and evolution handlers
	/// return early.
	/// </summary>
	private MonsterData monsterData;
	private bool isFavorite;
	/// <summary>
	/// A button enabled before a Show stays enabled through it; the end of Hide sets both flags
	/// back to false.
	/// </summary>
	private bool isFavoriteButtonEnabled;
	private bool isEvolvedMonsterButtonEnabled;
	/// <summary>
	/// The show or hide animation that is running; both Show(bool) and Hide stop it first, so the
	/// two never run at once.
	/// </summary>
	private QUABERENAction showingAnimation;

	void Start()
	{
	}

	void Update()
	{
	}

	/// <summary>
	/// Hide(false) runs its finish step at once, so the panel is inactive as soon as this returns.
	/// </summary>
	public void Init()
	{
		EnableFavoriteButton(false);
		EnableEvolvedMonsterButton(false);
		Hide(false);
	}

	public static string GetMonsterAttributeIconName(Element element)
	{
		// If GetStringFromElementType returns "Fire", the sprite name is "AttributeFire".
		return "Attribute" + MonsterManager.GetStringFromElementType(element);
	}

	public void EnableFavoriteButton(bool isEnabled)
	{
		isFavoriteButtonEnabled = isEnabled;
		favoriteButton.SetActive(isEnabled);
	}

	public void EnableEvolvedMonsterButton(bool isEnabled)
	{
		isEvolvedMonsterButtonEnabled = isEnabled;
		evolvedMonsterButton.SetActive(isEnabled);
	}

	/// <summary>
	/// The buttons show when enabled beforehand or asked for here. A monster missing from the
	/// encyclopedia hides its picture and name (hidesSummaryIfUnknown) and its skills and
	/// description (hidesDetailIfUnknown).
	/// </summary>
	public void Show(MonsterData monsterData, Monster monster, bool showsNextLevelInfo, bool hidesSummaryIfUnknown, bool hidesDetailIfUnknown, bool withFavoriteButton, bool withEvolvedMonsterButton = false)
	{
		MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterData.mID);
		// Unknown means the monster is missing from the current profile's encyclopedia; the two
		// hide flags only take effect when this is true.
		bool isUnknown = !ProfileManager.GetInstance().currentProfile.IsMonsterInEncyclopedia(monsterData.mID);

		SetMonsterData(monsterData, hidesSummaryIfUnknown && isUnknown, hidesDetailIfUnknown && isUnknown);
		// A live Monster's attack replaces the stored attack that SetMonsterData wrote; every
		// other label keeps the stored value.
		if (monster != null) {
			attackLabel.Text = string.Format("{0}", monster.attack);
		}
		// The experience line shows only when asked for and while the monster is below max level,
		// so at max it stays hidden even if requested.
		nextLevelLabel.gameObject.SetActive(showsNextLevelInfo && monsterData.mLevel < archetype.mMaxLevel);

		// The stored flag is ORed in, so a button enabled earlier stays shown even when this call
		// passes false.
		EnableFavoriteButton(isFavoriteButtonEnabled || withFavoriteButton);
		EnableEvolvedMonsterButton(isEvolvedMonsterButtonEnabled || withEvolvedMonsterButton);

		Show(true);
	}

	/// <summary>
	/// Shows the new monster with what it gained over the base: level, health and attack.
	/// </summary>
	public void Show(MonsterData baseMonsterData, MonsterData newMonsterData)
	{
		MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(newMonsterData.mID);
		// Writes the new monster's plain values first; the lines below overwrite level, health and
		// attack only where they changed.
		SetMonsterData(newMonsterData, false, false);

		string newLevel = newMonsterData.mLevel < archetype.mMaxLevel ? newMonsterData.mLevel.ToString() : "MAX";
		// Example: base level 5 and new level 10 with a max of 10 give "LV 5 → *MAX*"; an
		// unchanged level keeps the plain label.
		if (baseMonsterData.mLevel != newMonsterData.mLevel) {
			levelLabel.Text = string.Format("LV {0} → *{1}*", baseMonsterData.mLevel, newLevel);
		}
		int healthIncrease = newMonsterData.GetHealth(-1, true) - baseMonsterData.GetHealth(-1, true);
		// Only a rise is shown; a drop or no change keeps the plain value. Example: 120 new and
		// 100 base give "120 (*+20*)".
		if (healthIncrease > 0) {
			healthLabel.Text = string.Format("{0} (*+{1}*)", newMonsterData.GetHealth(-1, true), healthIncrease);
		}
		int attackIncrease = newMonsterData.GetAttack(-1, true) - baseMonsterData.GetAttack(-1, true);
		if (attackIncrease > 0) {
			attackLabel.Text = string.Format("{0} (*+{1}*)", newMonsterData.GetAttack(-1, true), attackIncrease);
		}
		nextLevelLabel.gameObject.SetActive(newMonsterData.mLevel < archetype.mMaxLevel);

		EnableFavoriteButton(isFavoriteButtonEnabled);
		EnableEvolvedMonsterButton(isEvolvedMonsterButtonEnabled);

		Show(true);
	}

	public void Show(MaterialData materialData)
	{
		MaterialArchetype archetype = MonsterManager.GetInstance().GetMaterialArchetypeFromID(materialData.mID);
		// With monsterData null, the favorite and evolution handlers do nothing while a material
		// is shown.
		monsterData = null;

		monsterTexture.color = Color.white;
		monsterTexture.BeginLoadingImage(FileUtility.EvolutionMaterialTextureURL(materialData.mID));
		elementIconSprite.spriteName = GetMonsterAttributeIconName(archetype.mElement);
		nameLabel.Text = archetype.mName;
		rarityLabel.Text = MonsterManager.GetLongStringFromRarityType(archetype.mRarity);
		raceLabel.Text = MonsterManager.GetStringFromRaceType(archetype.mRace);
		descriptionLabel.Text = archetype.mDescription;
		// Materials have no level, stats or skills, so the whole monster section is hidden;
		// SetMonsterData turns it on again.
		monsterStatusGroup.SetActive(false);

		EnableFavoriteButton(false);
		EnableEvolvedMonsterButton(false);

		Show(true);
	}

	private void SetMonsterData(MonsterData monsterData, bool hidesSummary, bool hidesDetail)
	{
		this.monsterData = monsterData;
		MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterData.mID);

		// The picture loads even when hidden; only its tint changes.
		monsterTexture.color = hidesSummary ? unknownTextureColor : Color.white;
		monsterTexture.BeginLoadingImage(FileUtility.MonsterTextureURL(monsterData.mID));
		elementIconSprite.spriteName = GetMonsterAttributeIconName(archetype.mElement);
		nameLabel.Text = hidesSummary ? unknownText : archetype.mName;
		rarityLabel.Text = MonsterManager.GetLongStringFromRarityType(archetype.mRarity);
		raceLabel.Text = MonsterManager.GetStringFromRaceType(archetype.mRace);
		descriptionLabel.Text = hidesDetail ? unknownText : archetype.mDescription;

		monsterStatusGroup.SetActive(true);
		// A level at or above the archetype's max reads MAX; for example, 10 of 10 gives "LV MAX".
		levelLabel.Text = string.Format("LV {0}", monsterData.mLevel < archetype.mMaxLevel ? monsterData.mLevel.ToString() : "MAX");
		nextLevelLabel.Text = string.Format("次のレベルまで {0}", monsterData.GetEXPToNextLevel());
		healthLabel.Text = string.Format("{0}", monsterData.GetHealth(-1, true));
		attackLabel.Text = string.Format("{0}", monsterData.GetAttack(-1, true));
		costLabel.Text = string.Format("{0}", archetype.mCost);

		ActiveSkillJSONContainer activeSkill = SkillManager.GetInstance().GetActiveSkillForID(archetype.mActiveSkillID);
		// Hidden detail takes precedence over real skill data; otherwise a missing skill shows なし
		// and "-".
		if (hidesDetail) {
			activeSkillNameLabel.Text = unknownText;
			activeSkillLevelLabel.Text = "-";
			activeSkillDescriptionLabel.Text = string.Empty;
		} else if (activeSkill != null) {
			activeSkillNameLabel.Text = activeSkill.name;
			activeSkillLevelLabel.Text = string.Format("{0}", monsterData.mActiveSkillLevel);
			activeSkillDescriptionLabel.Text = activeSkill.description;
		} else {
			activeSkillNameLabel.Text = "なし";
			activeSkillLevelLabel.Text = "-";
			activeSkillDescriptionLabel.Text = string.Empty;
		}

		PassiveSkill passiveSkill = SkillManager.GetInstance().GetPassiveSkillForID(archetype.mPassiveSkillID);
		if (hidesDetail) {
			passiveSkillNameLabel.Text = unknownText;
			passiveSkillDescriptionLabel.Text = string.Empty;
		} else if (passiveSkill != null) {
			passiveSkillNameLabel.Text = passiveSkill.mName;
			passiveSkillDescriptionLabel.Text = passiveSkill.mDescription;
		} else {
			passiveSkillNameLabel.Text = "なし";
			passiveSkillDescriptionLabel.Text = string.Empty;
		}

		// A monster without a UID is never a favorite, and the profile is not asked about it.
		isFavorite = !string.IsNullOrEmpty(monsterData.mUID) && ProfileManager.GetInstance().currentProfile.IsFavoriteMonster(monsterData.mUID);
		favoriteIcon.SetActive(isFavorite);
	}

	private void Show(bool animated)
	{
		if (showingAnimation != null) {
			showingAnimation.Stop();
			showingAnimation = null;
		}

		// The object is activated before any animation; only Hide's finish step deactivates it.
		gameObject.SetActive(true);

		if (animated) {
			float animationDuration = 0.15f;
			// The window starts at half size and grows to full over 0.15 seconds while its alpha
			// rises to 1.
			window.transform.localScale = Vector3.one * 0.5f;
			showingAnimation = QUABERENActionSet.Action(
				QUABERENActioniTween.Action(window, "ScaleTo",
					"time", animationDuration,
					"scale", Vector3.one,
					"islocal", true,
					"easetype", iTween.EaseType.easeOutQuint),
				QUABERENActionNGUITweenColorAlphaRecursive.Action(window, animationDuration, 0.001f, 1f)).Play(() => {
				showingAnimation = null;
			});
		} else {
			// Without animation, scale and alpha are set directly, which also resets a window left
			// partway through an animation.
			window.transform.localScale = Vector3.one;
			GameUIUtility.SetAlphaRecursively(window, 1f);
		}
	}

	private void Hide(bool animated, Action didFinishDelegate = null)
	{
		if (showingAnimation != null) {
			showingAnimation.Stop();
			showingAnimation = null;
		}

		// Runs when hiding ends, either at once or after the animation; it deactivates the panel
		// and clears the buttons before calling the caller's didFinishDelegate.
		Action didHideDelegate = () => {
			gameObject.SetActive(false);
			// Buttons enabled for this showing do not carry over to the next.
			EnableFavoriteButton(false);
			EnableEvolvedMonsterButton(false);
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		};

		if (animated) {
			float animationDuration = 0.15f;
			showingAnimation = QUABERENActionSet.Action(
				QUABERENActioniTween.Action(window, "ScaleTo",
					"time", animationDuration,
					"scale", Vector3.one * 0.5f,
					"islocal", true,
					"easetype", iTween.EaseType.easeInQuint),
				QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(window, animationDuration, 0.001f)).Play(() => {
				showingAnimation = null;
				didHideDelegate();
			});
		} else {
			didHideDelegate();
		}
	}

	private void DidPressCloseButton()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuCancel");
		}

		// The delegates are copied and cleared before they are invoked, so a callback that sets
		// new delegates or reopens the panel keeps the new ones.
		Hide(true, () => {
			Action closeDelegate = didCloseDelegate;
			didCloseDelegate = null;
			didPressFavoriteButtonDelegate = null;
			if (closeDelegate != null) {
				closeDelegate();
			}
			if (mParentCallback != null) {
				mParentCallback.SendMessage("CloseMonsterInfo", SendMessageOptions.DontRequireReceiver);
			}
		});
	}

	/// <summary>
	/// With a delegate the caller stores the change; without one the profile is changed here.
	/// </summary>
	private void DidPressFavoriteButton()
	{
		// A monster without a UID cannot be a favorite, so the press is ignored and no sound
		// plays.
		if (monsterData == null || string.IsNullOrEmpty(monsterData.mUID)) {
			return;
		}
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

		// The icon flips at once; without a delegate the profile is updated below to match it.
		isFavorite = !isFavorite;
		favoriteIcon.SetActive(isFavorite);

		if (didPressFavoriteButtonDelegate != null) {
			didPressFavoriteButtonDelegate(isFavorite);
		} else if (isFavorite) {
			ProfileManager.GetInstance().currentProfile.AddFavoriteMonster(monsterData.mUID);
		} else {
			ProfileManager.GetInstance().currentProfile.RemoveFavoriteMonster(monsterData.mUID);
		}
	}

	/// <summary>
	/// Shows the monster that this one evolves into, at level 1.
	/// </summary>
	private void DidPressEvolvedMonsterButton()
	{
		if (monsterData == null) {
			return;
		}
		MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterData.mID);
		// A monster with no next evolution ignores the press.
		if (string.IsNullOrEmpty(archetype.mNextEvolutionID)) {
			return;
		}
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

		MonsterArchetype evolvedArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(archetype.mNextEvolutionID);
		bool isUnknown = !ProfileManager.GetInstance().currentProfile.IsMonsterInEncyclopedia(evolvedArchetype.mID);
		// The summary is never hidden here; only the description and skills are hidden when the
		// evolved monster is unknown.
		SetMonsterData(new MonsterData(evolvedArchetype.mID), false, isUnknown);
		nextLevelLabel.gameObject.SetActive(false);
		EnableFavoriteButton(false);
		// The button stays while the evolved monster has its own next evolution, so a chain can be
		// followed one step per press.
		EnableEvolvedMonsterButton(!string.IsNullOrEmpty(evolvedArchetype.mNextEvolutionID));
	}
}
