/*
 * Drives one monster's battle indicator. It reuses two HealthIndicator bars, one for health and
 * one for skill charge, and also sets the level label, the attribute icon and a debug label. Each
 * Init method first sets the bar's per-bar maximum and then an unanimated value. Each Set method
 * changes only the current value and can animate it.
 */
using UnityEngine;
using System;

public class PvPEnemyIndicator : MonoBehaviour
{
	[SerializeField]
	GameObject monsterCardPrefab;
	
	[SerializeField]
	GameObject monsterCardPivot;
	
	[SerializeField]
	UISysFontLabel monsterNameLabel;
	
	[SerializeField]
	HealthIndicator healthIndicator;
	
	[SerializeField]
	HealthIndicator skillIndicator;
	
	[SerializeField]
	UILabel levelLabel;
	
	[SerializeField]
	UISysFontLabel debugText;
	
	
	void Start ()
	{
	}
	
	
	public void Init ()
	{
	}
	
	
	
	public void InitHealthIndicator (int inMax, int inHealth)
	{
		// Only the health bar is flagged health-only. The skill bar uses the same HealthIndicator
		// type without this flag.
		healthIndicator.isHealthOnly = true;
		// The per-bar maximum is set before the value, so the starting value is laid out against
		// the new maximum.
		healthIndicator.SetHealthValuePerBar (inMax);
		healthIndicator.SetHealthValue (inHealth, false, false, null);
	}
	
	
	public void SetHealthIndicator (int inHealth, bool isAnim = false, Action finishDelegate = null)
	{
		// The finish callback goes to the indicator and is not run here.
		healthIndicator.SetHealthValue (inHealth, isAnim, false, finishDelegate);
	}
	
	
	public void InitSkillIndicator (int inMax, int inCharge)
	{
		// No health-only flag is set here, so the skill bar keeps the indicator's default mode.
		skillIndicator.SetHealthValuePerBar (inMax);
		skillIndicator.SetHealthValue (inCharge, false, false, null);
	}
	
	
	public void SetSkillIndicator (int inCharge, bool isAnim = false)
	{
		skillIndicator.SetHealthValue (inCharge, isAnim, false, null);
	}
	
	
	public void SetAttributeIconElement (Element element)
	{
		var attributeIcon = transform.Find ("Indicator/AttributeIcon_Parent/AttributeIcon").GetComponent<UISprite> ();
		
		// Covers a found object that has no UISprite; in that case the icon is left unchanged.
		if (attributeIcon != null) {
			attributeIcon.spriteName = MonsterInfoUIController.GetMonsterAttributeIconName (element);
		}
	}
	
	
	public void SetMonsterLevel (int level)
	{
		levelLabel.text = level.ToString ();
	}
	
	
	/// <summary>
	/// FOR DEBUG
	/// </summary>
	public void SetDebugText (string text)
	{
		debugText.Text = text;
		// The debug label stays hidden until text has been set at least once.
		debugText.gameObject.SetActive (true);
	}
}
