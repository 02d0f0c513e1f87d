/*
 * A reward chest slot for one login-bonus day that keeps the day number and the reward content of
 * its cell.
 */
using UnityEngine;
using System;

public class LoginBonusSlot : RewardChest {
	
	private int day = 0;
	
	[SerializeField] private UISysFontLabel dayLabel = null;
	
	private PresentContentJSONContainer loginBonusContent = null;
	
	[SerializeField] private GameObject nextLoginBonusBalloon = null;

	void Start() {
	}
	
	void Update() {
	}
	
	public void SetDay(int day) {
		this.day = day;
		this.dayLabel.Text = string.Format("{0}日目", day);
	}
	
	public int GetDay() {
		return day;
	}
	
	public void SetLoginBonus(int index, LoginBonusCell loginBonusCell, RewardChest.Status initialStatus = Status.Unopened) {
		// Slot index 0 is day 1.
		SetDay(index + 1);
		
		loginBonusContent = loginBonusCell.content.content;
		
		// A cell without content clears the icon and skips SetUp, so initialStatus is not applied.
		if (loginBonusContent == null) {
			ClearIcon();
			return;
		}
		
		this.SetUp(loginBonusContent, initialStatus);
	}
	
	public PresentContentJSONContainer GetLoginBonusContent() {
		return loginBonusContent;
	}
	
	public override void OpenPartly (bool animated, float delay = 0.0f, Action didFinishDelegate = null)
	{
		// The next-bonus balloon appears after delay seconds, alongside the base call; a
		// non-animated call leaves it unchanged.
		if (animated) {
			QUABERENActionDelay.Action(delay).Play(delegate {
				this.nextLoginBonusBalloon.SetActive(true);
			});
		}
		
		base.OpenPartly(animated, delay, didFinishDelegate);
	}
}
