/*
 * Runs a modal form that moves user data onto this device using a migration ID and password. Show
 * and Hide fade the overlay and drive the content's GameUILayout. They share showingAnimation, so
 * a new transition stops the running one and IsHidden reports false mid-fade. The migrate button
 * validates both fields and asks for confirmation, then DoMigrateIn calls MigrationManager. On
 * success it wipes local PlayerPrefs, stores the returned session values and closes the form
 * through didCloseDelegate.
 */
using UnityEngine;
using System;
using LitJson;

public class InMigrationUIController : GameUIScrollViewController {
	
	[SerializeField] private GameObject overlay;
	[SerializeField] private GameObject content;
	[SerializeField] private UISysFontLabelInput migrationIDField;
	[SerializeField] private UISysFontLabelInput passwordField;

	private QUABERENAction showingAnimation = null;

	public Action didCloseDelegate = null;
	
	void Start() {
		Init();
	}
	
	void Update() {
	}
	
	public void Init() {
		InitializeLayout();
		// Hiding without animation at Start leaves the form inactive, with the overlay near
		// transparent, until Show is called.
		Hide(false);
	}
	
	// Interfaces for Layout
	public override void Show(bool animated, Action didFinishDelegate = null) {
		// Stop animation
		if (showingAnimation != null) {
			showingAnimation.Stop();
			showingAnimation = null;
		}
		
		gameObject.SetActive(true);
		
		// Fields are cleared on every show, so a previous ID or password is not kept.
		migrationIDField.text = string.Empty;
		passwordField.text = string.Empty;
		
		// Layout
		GameUILayout layout = content.GetComponent<GameUILayout>();
		if (layout != null) {
			layout.Show(animated);
		}
		// Animation
		if (animated) {
			// Buttons stay blocked until the 0.3 second fade ends, and the ID field is only
			// focused after that.
			GameUIButton.BlockAllButtons();
			float duration = 0.3f;
			showingAnimation = QUABERENActionNGUITweenColorAlpha.Action(overlay, duration, 0.001f, 1.00f)
				.Play(delegate {
					showingAnimation = null;
					migrationIDField.selected = true;
					GameUIButton.UnblockAllButtons();
					
					// Callback
					if (didFinishDelegate != null) { didFinishDelegate(); }
				});
		} else {
			// Overlay
			GameUIUtility.SetAlphaRecursively(overlay, 1.00f);
			
			// Contents
			migrationIDField.selected = true;
			
			// Callback
			if (didFinishDelegate != null) { didFinishDelegate(); }
		}
	}
	
	public override void Hide(bool animated, Action didFinishDelegate = null) {
		// Stop animation
		if (showingAnimation != null) {
			showingAnimation.Stop();
			showingAnimation = null;
		}
		
		// Layout
		GameUILayout layout = content.GetComponent<GameUILayout>();
		if (layout != null) {
			layout.Hide(animated);
		}
		
		// Animation
		if (animated) {
			GameUIButton.BlockAllButtons();
			float duration = 0.3f;
			// Fades to 0.001 rather than zero, the same floor Show starts from.
			showingAnimation = QUABERENActionNGUITweenColorAlpha.ActionTo(overlay, duration, 0.001f)
				.Play(delegate {
					showingAnimation = null;
					gameObject.SetActive(false);
					GameUIButton.UnblockAllButtons();
					
					// Callback
					if (didFinishDelegate != null) { didFinishDelegate(); }
				});
		} else {
			// Overlay
			GameUIUtility.SetAlphaRecursively(overlay, 0.001f);	
			gameObject.SetActive(false);
			GameUIButton.UnblockAllButtons();
			if (didFinishDelegate != null) { didFinishDelegate(); }
		}
	}
	
	public override bool IsHidden() {
		// A running fade counts as visible, and a missing layout also reports not hidden.
		if (showingAnimation != null) { return false; }
		GameUILayout layout = content.GetComponent<GameUILayout>();
		if (layout == null) { return false; }
		return layout.IsHidden();
	}
	
	// Privates
	
	private void DoMigrateIn() {
		// Show loader
		LoadingIndicator.Show(LoadingIndicatorType.Simple, "通信中...", true);
		
		MigrationManager migrationManager = MigrationManager.GetInstance();
		migrationManager.MigrateIn(migrationIDField.text, passwordField.text, delegate(NetworkResponse response) {
			AssetManager.ClearCache();
			// DeleteAll has to run before the new values below are written, or they would be wiped
			// too. It also removes any stored campaign keys.
			PlayerPrefs.DeleteAll();
			
			// Either key may be absent from the result, in which case the network manager keeps
			// its current value.
			JsonData result = JsonMapper.ToObject(response.result);
			if (result.Keys.Contains("access_token")) {
				PLNetworkManager.Instance.accessToken = (string) result["access_token"];
			}
			if (result.Keys.Contains("uiid")) {
				PLNetworkManager.Instance.uiid = (string) result["uiid"];
			}
			PlayerPrefs.SetString("LastAPITimestamp", response.meta.timestamp);
			PlayerPrefs.SetString("SequenceId", response.meta.seq_id);
			
			// Skip tutorials
			AppInfo.tutorialProgress = (int)AppInfo.TutorialProgress.GET_MONSTER;
			
			// Load
			PlayerPrefs.SetInt("LoadOnStart", 0);
			PlayerPrefs.SetInt("NeedsToLoadPreferences", 1);
			
			PlayerPrefs.Save();
			
			// The success alert appears only after the tutorial files are moved. Its OK button
			// closes the form and passes didCloseDelegate to Hide.
			FileUtility.MoveTutorialFiles(
				delegate {
					// Dismiss loader
					LoadingIndicator.Hide(true, 0.1f, false);
			
					QUABERENAlertView.Show(string.Empty, "ユーザーデータを移行しました。", "OK", delegate {
						// Sound
						if (AudioManager.GetInstance() != null) {
							AudioManager.GetInstance().PlaySE("MenuConfirm");
						}
						
				
						Hide(true, didCloseDelegate);
					});
			
				}
			);
		}, delegate {
			// Dismiss loader
			LoadingIndicator.Hide(true, 0.1f, false);
		});
	}
	
	private void DidPressMigrateButton() {
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

		// An empty ID is reported before the password is checked, and the alert refocuses
		// whichever field was empty.
		if (string.IsNullOrEmpty(migrationIDField.text)) {
			QUABERENAlertView.Show(string.Empty, "移行IDを入力してください。", "OK", delegate {
				if (AudioManager.GetInstance() != null) {
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				migrationIDField.selected = true;
			});
			return;
		}
		
		if (string.IsNullOrEmpty(passwordField.text)) {
			QUABERENAlertView.Show(string.Empty, "パスワードを入力してください。", "OK", delegate {
				if (AudioManager.GetInstance() != null) {
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				passwordField.selected = true;
			});
			return;
		}
		
		// Only the second button runs DoMigrateIn; the first just plays the cancel sound and
		// leaves the form open.
		QUABERENAlertView.Show("ユーザーデータを移行します", "**移行が完了すると、移行元の端末ではプレイできなくなります。**\nよろしいですか？", "キャンセル", delegate {
			// Sound
			if (AudioManager.GetInstance() != null) {
				AudioManager.GetInstance().PlaySE("MenuCancel");
			}
		}, "移行する", delegate {
			// Sound
			if (AudioManager.GetInstance() != null) {
				AudioManager.GetInstance().PlaySE("MenuConfirm");
			}
			
			DoMigrateIn();
		});
	}
	
	private void DidPressBackButton() {
		// Sound
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuCancel");
		}
		
		Hide(true, didCloseDelegate);
	}
}
