/*
 * Keeps a stack of content controllers above a root controller. PushUI first hides the current
 * top, or the root when the stack is empty, toward the opposite side. It then adds and shows the
 * new controller and shows the back button. PopUI hides and removes the top, reshows the
 * controller below or the root, and hides the back button once the stack is empty. PopToRoot
 * clears the stack and reshows the root. Completion callbacks fire after the last Show, or at once
 * when nothing needs showing.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GameUINavigationController : GameUIController {
	[SerializeField] protected GameUIController rootUI;
	[SerializeField] protected GameUIBackButton backButton;
	[SerializeField] protected GameObject title;
	[SerializeField] UISysFontLabel titleLabel;

	protected List<GameUIController> contentUIs = new List<GameUIController>();
	GameUIController nextUI;

	#region Public Methods
	/// <summary>
	/// nextUI holds the incoming controller while the previous top is hiding. When the previous top
	/// is already hidden or absent, the controller is added at once and the back button is not
	/// shown.
	/// </summary>
	public virtual void PushUI(GameUIController ui, bool animated, Action didFinishDelegate = null) {
		nextUI = ui;
		
		Action pushDelegate = ()=>{
			nextUI = null;
			contentUIs.Add(ui);
			
			if(ui.IsHidden()) {
				ui.Show(animated, didFinishDelegate);
			}
			else if(didFinishDelegate != null) {
				didFinishDelegate();
			}
		};
		
		GameUIController lastUI = (contentUIs.Count < 1) ? rootUI : contentUIs[contentUIs.Count - 1];
		if(lastUI != null && lastUI.IsHidden() == false) {
			lastUI.HideToOppositeSide(animated, ()=>{
				pushDelegate();
				ShowBackButton(animated);
			});
		}
		else {
			pushDelegate();
		}
	}
	
	/// <summary>
	/// Returns the controller that will be shown, right away, even while an animated hide is still
	/// running. On an empty stack lastUI is null and the root is reshown if it is hidden.
	/// </summary>
	public virtual GameUIController PopUI(bool animated = true, Action didFinishDelegate = null, bool hidesBackButtonIfNecessary = true) {
		GameUIController lastUI = (contentUIs.Count < 1) ? null : contentUIs[contentUIs.Count - 1];
		GameUIController prevUI = (contentUIs.Count < 2) ? rootUI : contentUIs[contentUIs.Count - 2];

		Action popDelegate = ()=>{
			if(prevUI != null && prevUI.IsHidden()) {
				prevUI.Show(animated, didFinishDelegate);
			}
			else if(didFinishDelegate != null) {
				didFinishDelegate();
			}
		};

		if(lastUI != null && lastUI.IsHidden() == false) {
			lastUI.Hide(animated, ()=>{
				// Removal happens only after the hide finishes, so until then the stack still
				// contains lastUI.
				contentUIs.Remove(lastUI);
				
				if(contentUIs.Count < 1 && hidesBackButtonIfNecessary) {
					HideBackButton(animated);
				}
				popDelegate();
			});
			return prevUI;
		}
		else {
			if(lastUI != null) {
				contentUIs.Remove(lastUI);
				if(contentUIs.Count < 1 && hidesBackButtonIfNecessary) {
					HideBackButton(animated);
				}
			}
			popDelegate();
			return prevUI;
		}
	}
	
	public virtual void PopToRoot(bool animated, Action didFinishDelegate = null) {
		Action popDelegate = ()=>{
			if(rootUI != null && rootUI.IsHidden()) {
				rootUI.Show(animated, didFinishDelegate);
			}
			else if(didFinishDelegate != null) {
				didFinishDelegate();
			}
		};

		GameUIController lastUI = (contentUIs.Count < 1) ? null : contentUIs[contentUIs.Count - 1];
		// Every entry except the last is hidden instantly; only the top one animates.
		for(int i = 0; i < contentUIs.Count - 1; i++) {
			contentUIs[i].Hide(false);
		}
		
		contentUIs.Clear();
		HideBackButton(animated);
		
		if(lastUI != null) {
			if(lastUI.IsHidden() == false) {
				lastUI.Hide(animated, popDelegate);
			}
			else {
				popDelegate();
			}
		}
		else {
			popDelegate();
		}
	}
	
	public virtual void ShowBackButton(bool animated = true) {
		if(backButton == null) {
			return;
		}
		
		backButton.Show(animated);
	}
	
	public virtual void HideBackButton(bool animated = true) {
		if(backButton == null) {
			return;
		}
		
		backButton.Hide(animated);
	}
	
	public void PressBackButton() {
		if(backButton == null) {
			return;
		}

		backButton.Press();
	}
	
	public virtual void SetTitle(string text) {
		if(titleLabel == null) {
			return;
		}

		titleLabel.Text = text;
	}

	public virtual void ShowTitle(bool animated) {
		if(title == null) {
			return;
		}
		
		title.SetActive(true);
	}

	public virtual void HideTitle(bool animated) {
		if(title == null) {
			return;
		}
		
		title.SetActive(false);
	}

	public GameUIController GetNextUI() {
		return nextUI;
	}

	/// <summary>
	/// True while the root is visible, meaning nothing is covering it.
	/// </summary>
	public bool IsRootUI() {
		return rootUI != null && rootUI.IsHidden() == false;
	}

	public virtual void CheckIfBackButtonIsPressed() {
		// The Escape key is forwarded to the lobby only when the root is visible and this
		// controller is shown.
		if(Input.GetKeyDown(KeyCode.Escape) && LobbyUIController.GetInstance() != null) {
			if(IsRootUI()
			   && IsHidden() == false
			   && LobbyUIController.GetInstance().CanPressBackButton()) {
				LobbyUIController.GetInstance().DidPressBackButton();
			}
		}
	}
	#endregion

	#region GameUIController Methods
	#endregion
}
