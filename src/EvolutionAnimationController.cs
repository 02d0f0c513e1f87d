/*
 * Plays an evolution sequence. Initialize builds the layered sprite animations, the before and
 * after monster textures, a ring of material icons and rarity-specific effects. Update then polls
 * the foreground animation's frame and reveals the evolved monster, the rarity sign and the
 * success effect, each once, when its frame is reached. Revealing the monster calls ShowMonster,
 * which plays the appear effect and jingle and schedules the monster info panel after a delay.
 * Update does nothing until Initialize has created foregroundLayer. CloseMonsterInfo invokes
 * didFinishDelegate and then destroys this object.
 */
using System;
using UnityEngine;

public class EvolutionAnimationController : MonoBehaviour
{
	/// <summary>
	/// Invoked by CloseMonsterInfo just before this object is destroyed; may be left null.
	/// </summary>
	public Action didFinishDelegate;

	/// <summary>
	/// Foreground frame at or after which Update enables the evolved monster texture, compared
	/// against SsSprite.AnimFrame.
	/// </summary>
	[SerializeField]
	float evolvedMonsterAppearFrame = 338;

	[SerializeField]
	Vector3 evolvedMonsterOffset = new Vector3(0, 0, -15); // For avoiding monster position overlap

	[SerializeField]
	Vector3 monsterOffset = new Vector3(0, 0, -10); // For avoiding monster position overlap

	[SerializeField]
	Vector3 materialOffset = new Vector3(0, 0, -5); // For avoiding monster position overlap

	/// <summary>
	/// Semi-axes of the ellipse on which Initialize places material icons: x scales the cosine,
	/// while y and z both scale the sine.
	/// </summary>
	[SerializeField]
	Vector3 materialLayoutRadius = new Vector3(200, 100, 10);
	/// <summary>
	/// Start-angle adjustment in degrees, picked by material count minus one, so Initialize needs
	/// from one up to this array's length of materials.
	/// </summary>
	[SerializeField]
	float[] materialOffsetAngles = { 0, 90, 0, 0, 0 };
	/// <summary>
	/// Material scale range: an icon at the bottom of the ellipse gets maxMaterialScale, one at the
	/// top gets minMaterialScale.
	/// </summary>
	[SerializeField]
	float maxMaterialScale = 1.1f;
	[SerializeField]
	float minMaterialScale = 0.9f;



	SsSprite foregroundLayer;
	[SerializeField]
	GameObject foregroundLayerPivot;
	[SerializeField]
	GameObject foregroundLayerPrefab;

	UITextureWithURL evolvedMonsterTexture;

	[SerializeField]
	GameObject monsterAppearEffectPivot;
	[SerializeField]
	GameObject[] monsterAppearEffectPrefabs;

	UITextureWithURL monsterTexture;
	/// <summary>
	/// Indexed by the archetype's size value; SetMonsterTexture applies the entry to the texture's
	/// parent on x and y.
	/// </summary>
	[SerializeField]
	float[] monsterTextureScales;

	[SerializeField]
	GameObject materialPrefab;



	/// <summary>
	/// Frame at which Update activates the rarity sign layer and its label together.
	/// </summary>
	[SerializeField]
	float rarityTypeAppearFrame = 338;

	SsSprite rarityTypeLayer;
	[SerializeField]
	GameObject rarityTypeLayerPivot;
	[SerializeField]
	GameObject[] rarityTypeLayerPrefabs;

	[SerializeField]
	GameObject rarityLabelPrefab;
	[SerializeField]
	Vector3 rarityLabelOffset;
	UISysFontLabel rarityLabel;



	[SerializeField]
	GameObject effectPivot;
	[SerializeField]
	GameObject[] effectPrefabs;



	/// <summary>
	/// Frame at which Update activates the success effect; by default it comes later than the
	/// monster frame.
	/// </summary>
	[SerializeField]
	float successEffectAppearFrame = 347;

	SsSprite successEffect;
	[SerializeField]
	GameObject successEffectPivot;
	[SerializeField]
	GameObject successEffectPrefab;
	[SerializeField]
	GameObject skipSuccessEffectPrefab;



	SsSprite backgroundLayer;
	[SerializeField]
	GameObject backgroundLayerPivot;
	[SerializeField]
	GameObject backgroundLayerPrefab;
	/// <summary>
	/// Background blend colors indexed by the new monster's rarity value.
	/// </summary>
	[SerializeField]
	Color[] reactionColors;



	[SerializeField]
	GameObject monsterInfoUIPrefab;
	[SerializeField]
	GameObject monsterInfoUIPivot;
	MonsterInfoUIController monsterInfoUI;

	/// <summary>
	/// Pending delayed action that shows the info panel, kept so that a later request can stop it.
	/// </summary>
	ABGAction waitingShowingMonsterInfoAnimation;



	MonsterData baseMonsterData;
	MonsterData newMonsterData;
	/// <summary>
	/// Seconds ShowMonster waits before the info panel appears.
	/// </summary>
	[SerializeField]
	float showingMonsterInfoDelay = 1;



	void Start()
	{
	}

	void Update()
	{
		// Each check below also tests that its target is still hidden, so each reveal runs once
		// even though AnimFrame stays past the threshold on later frames.
		if (foregroundLayer != null)
		{
			// Show monster
			if (foregroundLayer.AnimFrame >= evolvedMonsterAppearFrame && evolvedMonsterTexture != null && !evolvedMonsterTexture.enabled)
			{
				// ShowMonster enables the texture, which makes this condition false from then on.
				ShowMonster();
			}

			// Show type layer
			if (foregroundLayer.AnimFrame >= rarityTypeAppearFrame && rarityTypeLayer != null && !rarityTypeLayer.gameObject.activeSelf)
			{
				rarityTypeLayer.gameObject.SetActive(true);
				// Initialize hides the label separately from its layer, so both have to be
				// re-enabled here.
				rarityLabel.gameObject.SetActive(true);
			}

			// Show effect
			if (foregroundLayer.AnimFrame >= successEffectAppearFrame && successEffect != null && !successEffect.gameObject.activeSelf)
			{
				successEffect.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Arrays indexed by rarity (rarityTypeLayerPrefabs, effectPrefabs, reactionColors) need an
	/// entry for the new monster's rarity value, and materials must not be empty because its length
	/// picks the angle adjustment.
	/// </summary>
	public void Initialize(MonsterData baseMonsterData, MonsterData newMonsterData, string[] materials)
	{
		this.baseMonsterData = baseMonsterData;
		this.newMonsterData = newMonsterData;

		// Foreground layer
		GameObject foregroundLayerObj = Instantiate(foregroundLayerPrefab) as GameObject;
		foregroundLayerObj.transform.parent = foregroundLayerPivot.transform;
		foregroundLayerObj.transform.localScale = foregroundLayerPrefab.transform.localScale;
		foregroundLayerObj.transform.localPosition = Vector3.zero;

		foregroundLayer = foregroundLayerObj.GetComponent<SsSprite>();
		foregroundLayer.gameObject.SetActive(true);

		// after evolution monster
		SsPart evolvedMonsterPivot = foregroundLayer.GetPart("MonsterPivot_After");
		Transform evolvedMonsterPivotObj = evolvedMonsterPivot.CreateTransform();

		GameObject evolvedMonsterObj = new GameObject();
		evolvedMonsterObj.transform.parent = evolvedMonsterPivotObj;
		evolvedMonsterObj.transform.localPosition = evolvedMonsterOffset;

		evolvedMonsterTexture = evolvedMonsterObj.AddComponent<UITextureWithURL>();
		SetMonsterTexture(evolvedMonsterTexture, newMonsterData.mID);
		// Loading has already started in SetMonsterTexture, but the texture stays hidden until
		// Update reaches evolvedMonsterAppearFrame.
		evolvedMonsterTexture.enabled = false;

		// baese monster
		SsPart monsterPivot = foregroundLayer.GetPart("MonsterPivot_Before");
		Transform monsterPivotObj = monsterPivot.CreateTransform();

		GameObject monsterObj = new GameObject();
		monsterObj.transform.parent = monsterPivotObj;
		monsterObj.transform.localPosition = monsterOffset;

		monsterTexture = monsterObj.AddComponent<UITextureWithURL>();
		// The base monster is left enabled, so it is visible from the start.
		SetMonsterTexture(monsterTexture, baseMonsterData.mID);

		// Material object
		SsPart materialPivot = foregroundLayer.GetPart("MaterialPivot");
		Transform materialPivotObj = materialPivot.CreateTransform();

		// Icons are spaced evenly around the ellipse, so with n materials the step is 2π/n.
		float materialOffsetAngle = 2 * Mathf.PI / (materials.Length);
		// 1.5 * Pi = 270°
		float currentAngle = 1.5f * Mathf.PI + materialOffsetAngles[materials.Length - 1] / 180 * Mathf.PI;
		// Example with two materials and default settings: the adjustment for count two is 90°, so
		// the first icon starts at 360°, at (200, 0, −5) with scale 1.0. The second sits at 180°,
		// at (−200, 0, −5), also with scale 1.0.
		for (int i = 0; i < materials.Length; i++)
		{
			GameObject materialObj = Instantiate(materialPrefab) as GameObject;
			materialObj.transform.parent = materialPivotObj;

			// Material scale
			float materialScale = (maxMaterialScale - minMaterialScale) * (1 - Mathf.Sin(currentAngle)) / 2 + minMaterialScale;
			// The scale formula maps sin from −1..1 onto max..min: at 270° sin is −1, giving 1.1
			// with the defaults, and at 90° it gives 0.9.
			materialObj.transform.localScale = materialPrefab.transform.localScale * materialScale;

			// Position
			float currentX = Mathf.Cos(currentAngle) * materialLayoutRadius.x;
			float currentY = Mathf.Sin(currentAngle) * materialLayoutRadius.y;
			// z follows the same sine as y, so icons lower on the ellipse also get a smaller z.
			float currentZ = Mathf.Sin(currentAngle) * materialLayoutRadius.z;
			materialObj.transform.localPosition = new Vector3(currentX, currentY, currentZ) + materialOffset;

			UITextureWithURL materialTexture = materialObj.GetComponentInChildren<UITextureWithURL>();
			// An icon whose prefab has no UITextureWithURL is still placed but loads no image.
			if (materialTexture != null)
			{
				string materialID = materials[i];
				// parentのscaleを考慮
				materialTexture.transform.parent.localScale = Vector3.one;
				materialTexture.BeginLoadingImage(FileUtility.EvolutionMaterialTextureURL(materialID));
			}

			currentAngle += materialOffsetAngle;
		}

		// Type layer
		MonsterArchetype newMonsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(newMonsterData.mID);
		Rarity rarityType = newMonsterArchetype.mRarity;

		// The rarity enum's integer value selects the prefab.
		GameObject rarityTypeLayerObj = Instantiate(rarityTypeLayerPrefabs[(int)rarityType]) as GameObject;
		rarityTypeLayerObj.transform.parent = rarityTypeLayerPivot.transform;
		rarityTypeLayerObj.transform.localScale = rarityTypeLayerPrefabs[(int)rarityType].transform.localScale;
		rarityTypeLayerObj.transform.localPosition = Vector3.zero;

		rarityTypeLayer = rarityTypeLayerObj.GetComponent<SsSprite>();
		rarityTypeLayer.gameObject.SetActive(true);

		SsPart rarityTypeLayerPart = rarityTypeLayer.GetPart("TypeSign");
		Transform rarityTypeLayerPartTransform = rarityTypeLayerPart.CreateTransform();

		GameObject rarityLabelObj = Instantiate(rarityLabelPrefab) as GameObject;
		rarityLabelObj.transform.parent = rarityTypeLayerPartTransform;
		rarityLabelObj.transform.localScale = rarityLabelPrefab.transform.localScale;
		rarityLabelObj.transform.localPosition = rarityLabelOffset;
		rarityLabelObj.transform.localEulerAngles = Vector3.zero;

		rarityLabel = rarityLabelObj.GetComponentInChildren<UISysFontLabel>();
		rarityLabel.Text = MonsterManager.GetLongStringFromRarityType(rarityType);
		// After setup, both the label and the rarity layer are hidden again; Update shows them
		// once rarityTypeAppearFrame is reached.
		rarityLabel.gameObject.SetActive(false);
		rarityTypeLayer.gameObject.SetActive(false);


		// Type effect
		GameObject effectPrefab = effectPrefabs[(int)rarityType];
		// A null entry for a rarity means that rarity gets no extra effect.
		if (effectPrefab != null)
		{
			GameObject effectObj = Instantiate(effectPrefab) as GameObject;
			effectObj.transform.parent = effectPivot.transform;
			effectObj.transform.localScale = effectPrefab.transform.localScale;
			effectObj.transform.localPosition = Vector3.zero;
		}

		// Success effect
		MonsterArchetype baseMonsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(baseMonsterData.mID);
		MonsterArchetype evolvedMonsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(newMonsterData.mID);
		// A rarity jump of two or more picks the skip variant, for example a base rarity value of
		// 1 evolving to 3. A jump of one or zero uses the normal success effect.
		if (evolvedMonsterArchetype.mRarity >= baseMonsterArchetype.mRarity + 2)
		{
			effectPrefab = skipSuccessEffectPrefab;
		}
		else
		{
			effectPrefab = successEffectPrefab;
		}
		if (effectPrefab != null)
		{
			GameObject effectObj = Instantiate(effectPrefab) as GameObject;
			effectObj.transform.parent = successEffectPivot.transform;
			effectObj.transform.localScale = effectPrefab.transform.localScale;
			effectObj.transform.localPosition = Vector3.zero;

			successEffect = effectObj.GetComponent<SsSprite>();
			// Hidden until Update reaches successEffectAppearFrame; if the chosen prefab is null,
			// successEffect stays null and Update skips it.
			successEffect.gameObject.SetActive(false);
		}

		// Background layer
		GameObject backgroundLayerObj = Instantiate(backgroundLayerPrefab) as GameObject;
		backgroundLayerObj.transform.parent = backgroundLayerPivot.transform;
		backgroundLayerObj.transform.localScale = backgroundLayerPrefab.transform.localScale;
		backgroundLayerObj.transform.localPosition = Vector3.zero;

		backgroundLayer = backgroundLayerObj.GetComponent<SsSprite>();
		backgroundLayer.gameObject.SetActive(true);

		// 背景の色を変更する
		GameUIUtility.SetSsSpriteBlendColor(backgroundLayer, reactionColors[(int)rarityType],"ReactionColor");

		//演出SE再生
		if(AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlayJingle("Evolution");
		}
	}

	/// <summary>
	/// A null texture returns at once; otherwise the parent is scaled from the archetype, and the
	/// texture is activated and starts loading from the monster URL.
	/// </summary>
	public void SetMonsterTexture(UITextureWithURL texture, string monsterID)
	{
		if (texture == null) return;

		MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterID);

		// モンスターに合わせて素材テクスチャのサイズをキープするように動かす
		float monsterScale = monsterTextureScales[(int)monsterArchetype.mMonsterSize];
		// In Initialize, this parent is the transform created for the animation pivot part, so the
		// scale applies to everything under that pivot; z stays 1.
		texture.transform.parent.localScale = new Vector3(monsterScale, monsterScale, 1);

		String monsterTextureURL = FileUtility.MonsterTextureURL(monsterID);
		texture.gameObject.SetActive(true);
		texture.BeginLoadingImage(monsterTextureURL);
	}

	/// <summary>
	/// Runs once, from Update, and ends by scheduling the info panel with showingMonsterInfoDelay.
	/// </summary>
	void ShowMonster()
	{
		evolvedMonsterTexture.enabled = true;

		MonsterArchetype newMonsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(newMonsterData.mID);
		Rarity rarityType = newMonsterArchetype.mRarity;
		if (monsterAppearEffectPrefabs[(int)rarityType] != null)
		{
			GameObject effectObj = Instantiate(monsterAppearEffectPrefabs[(int)rarityType]) as GameObject;
			effectObj.transform.parent = monsterAppearEffectPivot.transform;
			effectObj.transform.localScale = monsterAppearEffectPrefabs[(int)rarityType].transform.localScale;
			effectObj.transform.localPosition = Vector3.zero;
		}


		//演出SE再生
		if(AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlayJingle("EvolutionComplete");
		}

		ShowMonsterInfo(showingMonsterInfoDelay);
	}


	/// <summary>
	/// Stopping any pending delayed show means only the latest request runs; the panel is created
	/// on first use and reused afterwards.
	/// </summary>
	void ShowMonsterInfo(float delay = 0)
	{
		if (waitingShowingMonsterInfoAnimation != null)
		{
			waitingShowingMonsterInfoAnimation.Stop();
		}

		waitingShowingMonsterInfoAnimation = ABGActionDelay.Action(delay).Play(delegate()
		{
			if (monsterInfoUI == null)
			{
				GameObject monsterInfoUIObj = Instantiate(monsterInfoUIPrefab) as GameObject;
				monsterInfoUIObj.transform.parent = monsterInfoUIPivot.transform;
				monsterInfoUIObj.transform.localScale = monsterInfoUIPrefab.transform.localScale;
				monsterInfoUIObj.transform.localPosition = Vector3.zero;

				monsterInfoUI = monsterInfoUIObj.GetComponent<MonsterInfoUIController>();
				monsterInfoUI.Init();
				monsterInfoUI.mParentCallback = gameObject;
			}
			// Copies the new monster's UID and ID into baseMonsterData before both are passed to
			// Show.
			baseMonsterData.mUID = newMonsterData.mUID;
			baseMonsterData.mID  = newMonsterData.mID;

			MonsterArchetype newMonsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(newMonsterData.mID);
			monsterInfoUI.EnableFavoriteButton(true);
			// The evolve button is enabled only when the new archetype names a further evolution.
			monsterInfoUI.EnableEvolvedMonsterButton(!string.IsNullOrEmpty(newMonsterArchetype.mNextEvolutionID));
			monsterInfoUI.Show(baseMonsterData, newMonsterData);
		});
	}



	/// <summary>
	/// didFinishDelegate runs before Destroy, while this object still exists; Unity applies Destroy
	/// at the end of the frame.
	/// </summary>
	void CloseMonsterInfo()
	{
		if (didFinishDelegate != null)
		{
			didFinishDelegate();
		}

		Destroy(gameObject);
	}
}
