/*
 * Runs the first-monster choice screen: it fades and slides a panel in, lets the player dim the
 * two monsters not picked, and on confirmation registers the pick with the server before sliding
 * the panel out. Awake records which child widgets start partly transparent, so later fades scale
 * those widgets toward their own starting alpha rather than to full opacity. Open starts a chain
 * of value tweens whose onupdate messages land on the Update* methods here, and the three monster
 * widgets fade in only after the rest has finished. DecideFirstMonster must follow one of the
 * DidPress* handlers, because it reads the ID they store on the current profile.
 */
using UnityEngine;
using System.Collections.Generic;

public class OpeningSelectMonsterUIController : MonoBehaviour {
	public UIWidget fireMonster;
	public UIWidget waterMonster;
	public UIWidget grassMonster;
	public UIWidget blackBack;
	public UIWidget bg;
	[SerializeField]
	private GameObject content;
	[SerializeField]
	private string[] monsterIDs;
	[SerializeField]
	private GameObject[] monsterContainers;
	/// <summary>
	/// Widgets whose alpha was not 1 when Awake ran; alphaList holds their starting alphas at the
	/// same positions, so both lists must keep the same length and order.
	/// </summary>
	private List<UIWidget> transparentList = new List<UIWidget>();
	private List<float> alphaList = new List<float>();
	
	/// <summary>
	/// The capture loop must run before Initialize, which zeroes every widget's alpha; afterwards
	/// the panel is left hidden, with overlay and background at 0 and the object inactive until
	/// Open.
	/// </summary>
	private void Awake() {
		var widgets = GetComponentsInChildren<UIWidget>();
		foreach(UIWidget widget in widgets) {
			if(widget.alpha != 1) {
				transparentList.Add(widget);
				alphaList.Add(widget.alpha);
			}
		}		
		Initialize();
		blackBack.alpha = 0f;
		blackBack.transform.localPosition += Vector3.zero;
		bg.alpha = 0f;
		bg.transform.localPosition += Vector3.zero;
		gameObject.SetActive(false);
	}
	
	private void Initialize() {
		gameObject.SetActive(true);
		fireMonster.alpha = 0f;
		waterMonster.alpha = 0f;
		grassMonster.alpha = 0f;
		var widgets = GetComponentsInChildren<UIWidget>();
		foreach(UIWidget widget in widgets) {
			widget.alpha = 0f;
			widget.transform.localPosition += Vector3.zero;
		}
		var sysFontTexts = GetComponentsInChildren<SysFontText>();
		foreach(SysFontText text in sysFontTexts) {
			text.FontColor = new Color(1, 1, 1, 0);
		}
		blackBack.alpha = 1f;
		blackBack.transform.localPosition += Vector3.zero;
		bg.alpha = 1f;
		bg.transform.localPosition += Vector3.zero;
	}
	
	public void Open() {
		// Index -1 matches no slot, so each container is tweened back to full alpha, undoing
		// dimming from an earlier pick, even when the panel is already open.
		ColorOtherMonsters(-1, 1);
		// When the panel is already active, only that undimming happens and the slide and fades
		// are not replayed.
		if(gameObject.activeSelf) return;
		Initialize();
		bg.transform.localPosition = Vector3.zero;
		// The content starts 898 local units up and slides down to its placed position over 0.3 s
		// while the overlay fades in.
		iTween.MoveFrom(content, iTween.Hash("islocal", true, "time", 0.3f, "y", 898f, "easetype", iTween.EaseType.easeOutQuint, "oncompletetarget", gameObject, "oncomplete", "DidOpen"));
		iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", 1f, "time", 0.3f, "onupdate", "UpdateOverlayColor"));
		// Fades in every widget except the overlay, background and monsters; on completion
		// PopMonsterTexture fades in the monsters.
		PopTexture();
	}
	
	private void DidOpen() {
	}
	
	/// <summary>
	/// Fades the widgets out, slides the content back up 898 units and clears the overlay; the
	/// panel is deactivated before didFinishDelegate, which may be null, is called.
	/// </summary>
	public void Hide(System.Action didFinishDelegate = null) {
		HideMonsterTexture();
		ABGActionSet.Action(
			ABGActioniTween.Action(content, "MoveTo", iTween.Hash("islocal", true, "time", 0.3f, "y", 898f, "easetype", iTween.EaseType.easeInQuint)),
			ABGActioniTween.Action(gameObject, "ValueTo", iTween.Hash("from", 1f, "to", 0, "time", 0.3f, "onupdate", "UpdateOverlayColor"))
		).Play(() => {
			gameObject.SetActive(false);
			if(didFinishDelegate != null) {
				didFinishDelegate();
			}
		});
	}
	
	private void PopTexture() {
		iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f, "time", 0.3f, "onupdate", "UpdateTextureAlpha", "oncomplete", "PopMonsterTexture"));
		
	}
	
	private void PopMonsterTexture() {
		iTween.ValueTo(gameObject, iTween.Hash("from", 0.001f, "to", 1f, "time", 0.3f, "onupdate", "UpdateMonsterTexture"));
	}
	
	private void HideMonsterTexture() {
		iTween.ValueTo(gameObject, iTween.Hash("from", 1f, "to", 0f, "time", 0.3f, "onupdate", "UpdateAllTextureAlpha"));
	}
	
	private void UpdateOverlayColor(float val) {
		blackBack.alpha = val;
		blackBack.transform.localPosition += Vector3.zero;
	}
	
	/// <summary>
	/// Used when hiding; unlike UpdateTextureAlpha it also drives the three monster widgets.
	/// Transparent widgets are scaled toward their recorded alpha, so one captured at 0.5 is set to
	/// 0.25 when val is 0.5, and each SysFontText is set to white with alpha val.
	/// </summary>
	private void UpdateAllTextureAlpha(float val) {
		var widgets = GetComponentsInChildren<UIWidget>();
		foreach(UIWidget widget in widgets) {
			if(widget == blackBack || widget == bg || transparentList.Contains(widget)) {
				continue;
			}
			widget.alpha = val;
			widget.transform.localPosition += Vector3.zero;
		}
		var sysFontTexts = GetComponentsInChildren<SysFontText>();
		foreach(SysFontText text in sysFontTexts) {
			text.FontColor = new Color(1, 1, 1, val);
		}
		foreach(UIWidget widget in transparentList) {
			widget.alpha = Mathf.Lerp(0f, alphaList[transparentList.IndexOf(widget)], val);
			widget.transform.localPosition += Vector3.zero;
		}
	}
	
	private void UpdateTextureAlpha(float val) {
		var widgets = GetComponentsInChildren<UIWidget>();
		foreach(UIWidget widget in widgets) {
			// The monster widgets are skipped here so they stay at 0 until PopMonsterTexture runs.
			if(widget == blackBack || widget == bg || widget == fireMonster || widget == waterMonster || widget == grassMonster || transparentList.Contains(widget)) {
				continue;
			}
			widget.alpha = val;
			widget.transform.localPosition += Vector3.zero;
		}
		var sysFontTexts = GetComponentsInChildren<SysFontText>();
		foreach(SysFontText text in sysFontTexts) {
			text.FontColor = new Color(1, 1, 1, val);
		}
		foreach(UIWidget widget in transparentList) {
			widget.alpha = Mathf.Lerp(0f, alphaList[transparentList.IndexOf(widget)], val);
			widget.transform.localPosition += Vector3.zero;
		}
	}
	
	private void UpdateMonsterTexture(float val) {
		fireMonster.alpha = val;
		fireMonster.transform.localPosition += Vector3.zero;
		waterMonster.alpha = val;
		waterMonster.transform.localPosition += Vector3.zero;
		grassMonster.alpha = val;
		grassMonster.transform.localPosition += Vector3.zero;
	}
	
	/// <summary>
	/// Tweens every monster container except the one at index to alpha, then sets the final alpha
	/// recursively when the set completes. For example, index 0 with alpha 0.5 dims containers 1
	/// and 2 to half. The loop is bounded by monsterIDs, so monsterContainers needs at least as
	/// many entries.
	/// </summary>
	private void ColorOtherMonsters(int index, float alpha) {
		var actionSet = ABGActionSet.Action();
		float time = 0.3f;
		for (int i = 0; i < monsterIDs.Length; i++) {
			if (i == index) {
				continue;
			}
			actionSet.AddAction(ABGActionNGUITweenColorAlphaRecursive.ActionTo(monsterContainers[i], time, alpha));
		}
		actionSet.Play(() => {
			for (int i = 0; i < monsterIDs.Length; i++) {
				if (i == index) {
					continue;
				}
				GameUIUtility.SetAlphaRecursively(monsterContainers[i], alpha);
			}
		});
	}
	
	/// <summary>
	/// Slot 0 of monsterIDs and monsterContainers belongs to this button, slot 1 to the water
	/// button and slot 2 to the grass button; the choice is only stored on the profile until
	/// DecideFirstMonster sends it.
	/// </summary>
	private void DidPressFireMonsterButton() {
		if(AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm", 1f , 1f , 0f , 0f);
		}
		ColorOtherMonsters(0, 0.5f);
		ProfileManager.GetInstance().currentProfile.chosenMonsterID = monsterIDs[0];
		PLLuaManager.GetInstance().RaiseEvent("OnChooseFirstMonster");
	}
	
	private void DidPressWaterMonsterButton() {
		if(AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm", 1f , 1f , 0f , 0f);
		}
		ColorOtherMonsters(1, 0.5f);
		ProfileManager.GetInstance().currentProfile.chosenMonsterID = monsterIDs[1];
		PLLuaManager.GetInstance().RaiseEvent("OnChooseFirstMonster");
	}
	
	private void DidPressGrassMonsterButton() {
		if(AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm", 1f , 1f , 0f , 0f);
		}
		ColorOtherMonsters(2, 0.5f);
		ProfileManager.GetInstance().currentProfile.chosenMonsterID = monsterIDs[2];
		PLLuaManager.GetInstance().RaiseEvent("OnChooseFirstMonster");
	}
	
	/// <summary>
	/// On success the profile is saved, the panel is hidden, and only after the hide finishes is
	/// OnDecideFirstMonster raised.
	/// </summary>
	public void DecideFirstMonster() {
		AddMonsterRequest(ProfileManager.GetInstance().currentProfile.chosenMonsterID, () => {
			ProfileManager.GetInstance().Save();
			Hide(() => {
				PLLuaManager.GetInstance().RaiseEvent("OnDecideFirstMonster");
			});
		});
	}

	/// <summary>
	/// Each failure shows an error alert whose callback resends the same request with the same
	/// success action, so the request repeats until the server accepts it.
	/// </summary>
	private void AddMonsterRequest(string monsterID, System.Action success) {
		FiveRocksUnity.FiveRocks.TrackEvent("進行度", "御三家選択", monsterID);
		NetworkRequest request = PLNetworkManager.Instance.AddMonster(monsterID);
		request.Send((response) => {
			// Progress is only raised to GET_MONSTER; it is never lowered if it is already past
			// that step.
			if ((int)AppInfo.TutorialProgress.GET_MONSTER > AppInfo.tutorialProgress)
			{
				AppInfo.tutorialProgress = (int)AppInfo.TutorialProgress.GET_MONSTER;
			}

			// After the profile refresh, every monster in the box is recorded in the encyclopedia
			// before success is called.
			ProfileManager.GetInstance().UpdateProfile(() => {
				Profile current = ProfileManager.GetInstance().currentProfile;
				foreach (MonsterData m in current.monsterBox)
				{
					current.UpdateMonsterEncyclopedia(m.mUID);
				}
				success();
			});
		}, (response) => {
			PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:057", response.error, () => {
				RetryAddMonsterRequest(monsterID, success);
			});
		});
	}

	private void RetryAddMonsterRequest(string monsterID, System.Action success) {
		AddMonsterRequest(monsterID, success);
	}

	private void DidPressFireMonsterDetailButton() {
		if(AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm", 1f , 1f , 0f , 0f);
		}
		InGameUIController.GetInstance().ShowMonsterInfoByID("PL0116");
	}
	
	private void DidPressWaterMonsterDetailButton() {
		if(AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm", 1f , 1f , 0f , 0f);
		}
		InGameUIController.GetInstance().ShowMonsterInfoByID("PL0117");
	}
	
	private void DidPressGrassMonsterDetailButton() {
		if(AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm", 1f , 1f , 0f , 0f);
		}
		InGameUIController.GetInstance().ShowMonsterInfoByID("PL0118");
	}
}
