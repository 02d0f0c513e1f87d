/*
 * Shows an action selector for one PvPActor. SetUp sets up the skill label and skill-point gauges
 * from the actor. SetActionCommand moves the cursor to attack or skill and blinks it through a
 * chain of delay actions. Show and Hide scale the widget in and out, and Highlight and Unhighlight
 * move its alpha between 0.5 and full. SetUp ends by reapplying the stored highlight state, and a
 * tap sends an event for the owner through the labyrinth singleton.
 */
using System;
using UnityEngine;

public class PvPActionSelectorContoller : MonoBehaviour
{
	public enum ActionCommand
	{
		None,
		Attack,
		Skill,
	}

	[SerializeField]
	private GameObject attackCursor=null;
	[SerializeField]
	private GameObject skillCursor=null;
	[SerializeField]
	private GameObject skillLabel=null;
	[SerializeField]
	private GameObject disabledSkillLabel=null;
	[SerializeField]
	private GameObject skillPointGaugeContainer=null;
	[SerializeField]
	private GameObject skillPointGauges3=null;
	[SerializeField]
	private GameObject skillPointGauges6=null;
	[SerializeField]
	private GameObject skillPointGauges4orLarger=null;
	[SerializeField]
	private UILabel skillPointLabel=null;

	[SerializeField]
	private Vector2 skillPointGaugeSize = new Vector2(7,20);
	[SerializeField]
	private int skillPointLabelSize = 28;
	[SerializeField]
	private int shrinkedSkillPointLabelSize = 18;
	
	[SerializeField]
	private Color skillLabelEnabledColor = Color.white;
	[SerializeField]
	private Color skillLabelDisabledColor = Color.gray;
	
	/// <summary>
	/// Starts as Attack, so GetActionCommand returns Attack until SetActionCommand is called.
	/// </summary>
	ActionCommand actionCommand=ActionCommand.Attack;

	public int numBlink = 4;
	System.Action endBlinkDelegate;

	/// <summary>
	/// blinkCounter counts the on/off steps done so far; numBlinkCounter is the step count to
	/// reach, twice the requested blink count.
	/// </summary>
	int blinkCounter = 0, numBlinkCounter = 0;

	ABGAction blinkAnim;

	bool isActive = false;
	
	/// <summary>
	/// Static, so every selector shares this per-step delay in seconds, and SetBlinkSpeed on any
	/// instance changes it for all of them.
	/// </summary>
	public static float blinkSpeed = 0.075f;

	PvPActor owner;

	GameObject selected;
	
	// Use this for initialization
	void Start ()
	{

	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	public void SetUp(PvPActor pvpEnemy)
	{
		owner = pvpEnemy;
		// The skill UI is turned off when the actor has no active skill data or its skill type is
		// NONE.
		if (pvpEnemy.activeSkillData == null ||
		    pvpEnemy.activeSkillData.skillType_ == NSSkillData.AttackType.NONE) {
			skillLabel.SetActive (false);
			disabledSkillLabel.SetActive (true);
			skillPointGauges3.SetActive (false);
			skillPointGauges4orLarger.SetActive (false);
		} else {
			skillLabel.SetActive (true);
			disabledSkillLabel.SetActive (false);
			float requiredSkillPoints = pvpEnemy.requiredSkillPoints;
			if (requiredSkillPoints <= 3) {
				skillPointGauges3.SetActive (true);
				skillPointGauges4orLarger.SetActive (false);
				UISprite[] gauges = skillPointGauges3.GetComponentsInChildren<UISprite>(true);
				for (int i=0; i<gauges.Length; i++) {
					// Example with 2.5 required points: for i = 0 and 1 the remainder is 2.5 and
					// 1.5, so the gauges are full height; for i = 2 it is 0.5, so that gauge is
					// half height. CeilToInt(2.5) = 3, so all three gauges stay active.
					float gaugeHeight = this.skillPointGaugeSize.y * (Mathf.Approximately (requiredSkillPoints - i, 0.5f) ? 0.5f : 1.0f);
					gauges [i].gameObject.SetActive (i + 1 <= Mathf.CeilToInt(requiredSkillPoints));
					gauges [i].transform.localScale = new Vector3 (gauges [i].transform.localScale.x, gaugeHeight, gauges [i].transform.localScale.z);
				}
			} else {
				skillPointGauges3.SetActive (false);
				skillPointGauges4orLarger.SetActive (true);
				
				skillPointLabel.text=string.Format("{0}",requiredSkillPoints);
				// Checks only the first decimal digit. For 4.5, FloorToInt(45) % 10 = 5, so the
				// label shrinks. For 5.0 the result is 0 and the label keeps its normal size, and
				// 4.05 gives FloorToInt(40.5) = 40, also normal size.
				if(Mathf.FloorToInt(requiredSkillPoints*10.0f)%10!=0)
				{
					skillPointLabel.transform.localScale=new Vector3(this.shrinkedSkillPointLabelSize,skillPointLabel.transform.localScale.y,skillPointLabel.transform.localScale.z);
				}else{
					skillPointLabel.transform.localScale=new Vector3(this.skillPointLabelSize,skillPointLabel.transform.localScale.y,skillPointLabel.transform.localScale.z);
				}
			}
			// The skill label and gauges use the enabled colour if the actor either will use or
			// can use its skill.
			Color color = pvpEnemy.willUseSkill || pvpEnemy.canUseSkill ? this.skillLabelEnabledColor : this.skillLabelDisabledColor;
			GameUIUtility.SetColorRecursively (this.skillLabel, color);
			GameUIUtility.SetColorRecursively (this.skillPointGaugeContainer, color);
		} 
		
		// Reapplies the stored highlight alpha at once, after the colours above have been set.
		if (isHighlighted) {
			this.Highlight (false);
		} else {
			this.Unhighlight (false);
		}
	}
	
	public ActionCommand GetActionCommand ()
	{
		return actionCommand;
	}
	
	public void SetBlinkSpeed (int val)
	{
		// The int parameter is stored into a float, so this call cannot set a fractional delay.
		blinkSpeed = val;
	}
	
	public void SetActionCommand (ActionCommand command, int numBlink=1, System.Action endDelegate=null)
	{
		actionCommand = command;
		switch (actionCommand) {
		case ActionCommand.Attack:
		// None falls into this branch too, so it shows the attack cursor.
		default:
			attackCursor.SetActive (true);
			skillCursor.SetActive (false);
			selected = attackCursor;
			break;
		case ActionCommand.Skill:
			attackCursor.SetActive (false);
			skillCursor.SetActive (true);
			selected = skillCursor;
			break;
		}
		endBlinkDelegate = endDelegate;

		// !NOTE! set on - off - on
		numBlinkCounter = numBlink * 2;
		blinkCounter = 0;
		
		// Starting false makes the first step hide the cursor.
		isActive = false;
		
		BlinkAnim ();
	}
	
	void BlinkAnim ()
	{
		// Stops any earlier delay chain, so a new SetActionCommand call restarts the blink and
		// does not run beside the old one.
		if (blinkAnim != null) {
			blinkAnim.Stop ();
			blinkAnim = null;
		}
		if (blinkCounter >= numBlinkCounter) {
			selected.SetActive (true);
			if (endBlinkDelegate != null) {
				// The field is cleared before the call, so the callback fires only once. A
				// callback that calls SetActionCommand again keeps its newly stored delegate.
				var callback = endBlinkDelegate; 
				endBlinkDelegate=null;
				callback ();
			}
			return;
		}
		
		selected.SetActive (isActive);
		// Each delay counts one step, flips the visibility and recurses until the step count is
		// reached.
		blinkAnim = ABGActionDelay.Action (blinkSpeed).Play (() => {
			blinkAnim=null;
			blinkCounter++;
			isActive = !isActive;
			BlinkAnim ();	
		});
	}
	
	/// <summary>
	/// Stops the select animation.
	/// </summary>
	public void StopSelectAnimation ()
	{
		// Leaves the cursor visible. The stored end callback is not run here.
		selected.SetActive (true);
		if (blinkAnim != null) {
			blinkAnim.Stop ();
			blinkAnim = null;
		}
	}
	
	public static float showingAnimationDuration = 0.15f;
	public static float hidingAnimationDuration = 0.15f;
	
	/// <summary>
	/// Show and Hide share this field, so each one stops the other's running scale tween.
	/// </summary>
	ABGAction showingAnimation;

	public void Show (bool animated, float delay, System.Action didFinishDelegate=null)
	{
		if (showingAnimation != null) {
			showingAnimation.Stop ();
		}
		
		// The object is activated before the tween starts, so it can scale up from its hidden
		// size.
		this.gameObject.SetActive (true);
		Vector3 targetScale = Vector3.one;
		if (animated) {
			var duration = PvPActionSelectorContoller.showingAnimationDuration;
			this.showingAnimation = ABGActioniTween
				.Action (this.gameObject, "ScaleTo", new object[]{ "delay", delay, "time", duration, "scale", targetScale, "islocal", true, "easetype", iTween.EaseType.easeOutQuint })
				.Play (didFinishDelegate);
		} else {
			this.transform.localScale = targetScale;
			if (didFinishDelegate != null) {
				didFinishDelegate (); 
			}
		}
	
	}

	public void Hide (bool animated, System.Action didFinishDelegate=null)
	{
		if (showingAnimation != null) {
			showingAnimation.Stop ();
		}
		
		// Hide shrinks to half size, and Show scales back to one.
		Vector3 targetScale = new Vector3 (0.5f, 0.5f, 1.0f);
		if (animated) {
			var duration = PvPActionSelectorContoller.hidingAnimationDuration;
			this.showingAnimation = ABGActioniTween
				.Action (this.gameObject, "ScaleTo", new object[]{ "time", duration, "scale", targetScale, "islocal", true, "easetype", iTween.EaseType.easeInQuint })
				.Play (() => {
				// Deactivation waits for the shrink tween to finish.
				this.gameObject.SetActive (false);
				if (didFinishDelegate != null) {
					didFinishDelegate (); 
				}
			});
		} else {
			this.transform.localScale = targetScale;
			this.gameObject.SetActive (false);
			if (didFinishDelegate != null) {
				didFinishDelegate (); 
			}
		}

	}

	ABGAction highlightingAnimation;

	private bool isHighlighted = false;

	public void Highlight (bool animated)
	{
		this.isHighlighted = true;
		if(highlightingAnimation!=null)
		{
				highlightingAnimation.Stop();
		}
		// Destroys every UITweener under this object, including those on inactive children, before
		// the new fade starts.
		foreach (var tweener in gameObject.GetComponentsInChildren<UITweener>(true)) {
				UnityEngine.Object.Destroy (tweener);
		}
		if (animated) {
			this.highlightingAnimation = ABGActionNGUITweenColorAlphaRecursive
				.Action (this.gameObject, 0.05f, 0.5f, 1.0f)
				.Play();
		} else {
			// A highlighted selector is fully opaque; Unhighlight sets alpha 0.5 instead.
			GameUIUtility.SetAlphaRecursively (this.gameObject, 1.0f);
		}
	}

	public void Unhighlight (bool animated)
	{
		this.isHighlighted = false;
		if(highlightingAnimation!=null)
		{
			highlightingAnimation.Stop();
		}
		foreach (var tweener in gameObject.GetComponentsInChildren<UITweener>(true)) {
				UnityEngine.Object.Destroy (tweener);
		}
		if (animated) {
			this.highlightingAnimation = ABGActionNGUITweenColorAlphaRecursive
				.Action (this.gameObject, 0.2f, 1.0f, 0.5f)
				.Play ();
		} else {
			GameUIUtility.SetAlphaRecursively (this.gameObject, 0.5f);
		}
	}

	public bool IsHighlighted ()
	{
		return isHighlighted;
	}

	void OnClick ()
	{
		// Uses owner, which only SetUp assigns, so SetUp must run before the selector can be
		// tapped.
		PvPLabyrinth.GetInstance ().CallEvent (this.owner.gameObject, "EvTapActionSelector");
	}
}
