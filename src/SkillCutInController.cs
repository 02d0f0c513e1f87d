/*
 * Plays a skill cut-in built from sprite animations, in one of two forms. The short form shows
 * only the foreground and the skill name. The full form shows foreground and background, a belt
 * tinted by element and a monster image loaded from a URL. Awake attaches the name and monster
 * anchors to transforms created for animated parts and hides all three sprites.
 * PlayPlayerSkillCutIn and PlayEnemySkillCutIn set the facing, then StartCutInSequence fills the
 * labels and starts the animation, which hides the sprites again when it finishes.
 */
using UnityEngine;

public class SkillCutInController : MonoBehaviour
{
	public SsSprite	spriteForground;
	public SsSprite	spriteForgroundOnly;
	public SsSprite	spriteBackground;

	public GameObject		namePosition;
	public GameObject		nameOnlyPosition;
	public GameObject		monsterPosition;
	
	public UISysFontLabel		monsterNameLabel;
	public UISysFontLabel		monsterNameOnlyLabel;

	public UITextureWithURL		monsterTexture;

	public Color fogColorFire = Color.red;
	public Color fogColorGreen = Color.green;
	public Color fogColorWater = Color.blue;
	public Color fogColorDark = Color.black;
	public Color fogColorLight = Color.yellow;
	public Color fogColorWhite = Color.white;

	private SsPart texturePart  = null;
	private SsPart skillNamePart = null;
	private SsPart skillNameOnlyPart = null;
	
	/// <summary>
	/// The background part that is tinted by element in the full form.
	/// </summary>
	private SsPart belt;

	// Use this for initialization
	void Awake ()
	{
		texturePart  = spriteBackground.GetPart("MonsterPos");
		skillNamePart = spriteForground.GetPart("SkilNamePos");
		skillNameOnlyPart = spriteForgroundOnly.GetPart("SkilNamePos");
		
		belt = spriteBackground.GetPart("SkillEntryBelt");
		
		// The anchors are parented to these part transforms so the labels and the texture move
		// with the animated parts.
		Transform textureTransform = texturePart.CreateTransform();
		Transform skillNameTransform = skillNamePart.CreateTransform();
		Transform skillNameOnlyTransform = skillNameOnlyPart.CreateTransform();
		
		monsterPosition.transform.parent = textureTransform;
		monsterPosition.transform.localPosition = -Vector3.forward * 60;
		// Scale is reset to 1 after reparenting so the anchor takes the part's scale unchanged. In
		// part space the monster anchor sits at z -60 and the name anchors at z -100.
		monsterPosition.transform.localScale = Vector3.one;
		
		namePosition.transform.parent = skillNameTransform;
		namePosition.transform.localPosition = -Vector3.forward * 100;
		namePosition.transform.localScale = Vector3.one;
		
		nameOnlyPosition.transform.parent = skillNameOnlyTransform;
		nameOnlyPosition.transform.localPosition = -Vector3.forward * 100;
		nameOnlyPosition.transform.localScale = Vector3.one;
		
		
		// All sprites start hidden; StartCutInSequence activates only the ones a cut-in needs.
		spriteForground.gameObject.SetActive(false);
		spriteBackground.gameObject.SetActive(false);
		spriteForgroundOnly.gameObject.SetActive(false);
	}
	
	void StartCutInSequence(string id, string skillName, bool shortCutIn)
	{
		// The short form never loads the monster texture and starts animating at once.
		if (shortCutIn)
		{
			spriteForgroundOnly.gameObject.SetActive(true);
			
			//텍스쳐 깔리는 높이
			spriteForgroundOnly.transform.localPosition = new Vector3(0, -284, 0);
			monsterNameOnlyLabel.Text = skillName;
			StartAnimation(shortCutIn);	
		}
		else
		{
			spriteForground.gameObject.SetActive(true);
			
			//텍스쳐 깔리는 높이
			spriteForground.transform.localPosition = Vector3.zero;
			
			spriteBackground.gameObject.SetActive(true);
			
			string	url = FileUtility.MonsterTextureURL(id);
			
			MonsterArchetype data =  MonsterManager.GetInstance().GetMonsterArchetypeFromID(id);
			
			
			// Fire, Green, Dark, Light and Water each get their own colour; any other element
			// falls back to fogColorWhite.
			switch(data.mElement)
			{
				case Element.Fire:
					GameUIUtility.SetSsPartBlendColor(belt, fogColorFire);
					break;
				case Element.Green:
					GameUIUtility.SetSsPartBlendColor(belt, fogColorGreen);
					break;
				case Element.Dark:
					GameUIUtility.SetSsPartBlendColor(belt, fogColorDark);
					break;
				case Element.Light:
					GameUIUtility.SetSsPartBlendColor(belt, fogColorLight);
					break;
				case Element.Water:
					GameUIUtility.SetSsPartBlendColor(belt, fogColorWater);
					break;
				default:
					GameUIUtility.SetSsPartBlendColor(belt, fogColorWhite);
					break;
			}
			
			monsterNameLabel.Text = skillName;
			// The animation starts only in the load callback, so the full cut-in waits for the
			// image to arrive.
			monsterTexture.BeginLoadingImage(url, () => {
				monsterTexture.MakePixelPerfect();
				StartAnimation(shortCutIn);	
			} );
		}
	}
	
	public void PlayPlayerSkillCutIn(string id, string skillName, bool shortCutIn)
	{
		// The background is flipped for both forms; otherwise only the sprite and label of the
		// chosen form are changed.
		spriteBackground.hFlip = true;
		
		if (shortCutIn)
		{
			spriteForgroundOnly.hFlip = true;
			monsterNameOnlyLabel.pivot = UIWidget.Pivot.Right;
			// On the player side the labels and the texture are turned 180° about y, with a right
			// pivot. PlayEnemySkillCutIn restores zero rotation and a left pivot.
			monsterNameOnlyLabel.transform.rotation = Quaternion.Euler(Vector3.up * 180);
		}
		else
		{
			spriteForground.hFlip = true;
			monsterNameLabel.pivot = UIWidget.Pivot.Right;
			monsterNameLabel.transform.rotation = Quaternion.Euler(Vector3.up * 180);
		}
		monsterTexture.transform.rotation = Quaternion.Euler (Vector3.up * 180);
		StartCutInSequence(id, skillName, shortCutIn);
	}
	
	public void PlayEnemySkillCutIn (string id, string skillName, bool shortCutIn)
	{
		spriteBackground.hFlip = false;
		if (shortCutIn)
		{
			spriteForgroundOnly.hFlip = false;
			monsterNameOnlyLabel.pivot = UIWidget.Pivot.Left;
			monsterNameOnlyLabel.transform.rotation = Quaternion.Euler(Vector3.zero);
		}
		else
		{
			spriteForground.hFlip = false;
			monsterNameLabel.transform.rotation = Quaternion.Euler(Vector3.zero);
		}
		// This runs for both forms, so the full form's label is switched to a left pivot even
		// during a short cut-in.
		monsterNameLabel.pivot = UIWidget.Pivot.Left;
		monsterTexture.transform.rotation = Quaternion.Euler (Vector3.zero);
		StartCutInSequence(id, skillName, shortCutIn);
	}
	
	private void StartAnimation(bool shortCutIn)
	{
		if (shortCutIn)
		{
			// PlayCount 1 together with ResetAnimationStatus plays the animation once from the
			// start each time a cut-in is triggered.
			spriteForgroundOnly.PlayCount = 1;
			spriteForgroundOnly.ResetAnimationStatus();
			spriteForgroundOnly.Play();
			// The handler is assigned, not added, so each call replaces the previous finish
			// handler.
			spriteForgroundOnly.AnimationFinished = (SsSprite callback) => {
				spriteForgroundOnly.gameObject.SetActive(false);
			};
		}
		else
		{
			spriteForground.PlayCount = 1;
			spriteForground.ResetAnimationStatus();
			spriteForground.Play();
			
			spriteBackground.PlayCount = 1;
			spriteBackground.ResetAnimationStatus();
			spriteBackground.Play();
			
			// In the full form, the end of the background animation hides both sprites; the
			// foreground has no finish handler of its own.
			spriteBackground.AnimationFinished = (SsSprite callback) => {
				spriteForground.gameObject.SetActive(false);
				spriteBackground.gameObject.SetActive(false);
			};
		}
	}
}
