/*
 * Shows the screen that moves user data off this device: it displays a migration ID and sends a
 * password the player sets for it. Show asks MigrationManager for the ID, puts it in the ID field
 * and then reveals the scroll view. If that request fails, the view is not shown, but the caller's
 * callback still runs. The migrate button checks the password, asks for confirmation and then
 * calls DoMigrateOut, which sends the ID and password. Init must run before the view is laid out,
 * so the clip area exists when Layout reads clipRange.
 */
using UnityEngine;
using System;

public class OutMigrationViewController : GameUIScrollViewController {
	[SerializeField]
	private GameUINavigationController navigationUI;
	[SerializeField]
	private GameObject frame;
	[SerializeField]
	private GameObject background;
	[SerializeField]
	private float frameBorderWidth = 36f;
	[SerializeField]
	private float backgroundTopMargin;
	[SerializeField]
	private float backgroundBottomMargin;
	[SerializeField]
	private UIGrid contentsGrid;
	[SerializeField]
	private UISysFontLabelInput migrationIDField;
	[SerializeField]
	private UISysFontLabelInput passwordField;
	
	
	#region Cycle
	private void Start() {
	}
	
	private void Update() {
	}
	#endregion
	
	#region Initialize
	public void Init() {
		this.InitializeClipArea();
		this.Layout();
	}
	
	/// <summary>
	/// Sizes the frame, background and scroll collider to fit the grid rows. Example: cellHeight
	/// -100 with 3 rows gives 300; with zero margins totalH is 372. If clipRange.w is 500, totalH
	/// becomes 500, the frame is 500 and the background is 428.
	/// </summary>
	protected override void Layout() {
		float contentsHeight =
			Mathf.Abs(this.contentsGrid.cellHeight) * this.contentsGrid.transform.childCount;
		float totalH = this.colliderTopMargin + this.frameBorderWidth +
			this.backgroundTopMargin + contentsHeight + this.backgroundBottomMargin +
			this.frameBorderWidth + this.colliderBottomMargin;
		
		// The content is never shorter than the visible clip area, so the frame always fills the
		// viewport.
		totalH = Mathf.Max(totalH, this.scrollView.clipRange.w);
		
		float frameH = totalH - colliderTopMargin - colliderBottomMargin;
		float backgroundH = frameH - this.frameBorderWidth * 2f;
		this.frame.transform.localScale = new Vector3(
			this.frame.transform.localScale.x, frameH, this.frame.transform.localScale.z);
		this.background.transform.localScale = new Vector3(
			this.background.transform.localScale.x, backgroundH, this.background.transform.localScale.z);
		
		// The center sits half the height below the origin, so the collider reaches downward from
		// the top of the view.
		this.scrollCollider.center = new Vector2(0, -totalH/2);
		this.scrollCollider.size = new Vector2(this.scrollCollider.size.x, totalH);
		
		base.Layout();
	}
	#endregion
	
	#region Show/Hide
	public override void Show(bool animated, System.Action didFinishDelegate = null) {
		this.navigationUI.SetTitle("ユーザーデータ移行");
		this.navigationUI.ShowTitle(animated);
		
		var migrationManager = MigrationManager.GetInstance();
		migrationManager.GetMigrationID(
			delegate(string migrationID) {
				// The scroll position is reset before the view appears, so it always opens at the
				// top.
				this.ResetScroll();
				this.migrationIDField.text = migrationID;
				
				base.Show(animated, delegate {
					
					// The Lua event is raised only when the navigation bar is visible.
					if(!this.navigationUI.IsHidden()) {
						PLLuaManager.GetInstance().RaiseEvent("OnEnterOutMigration");
					}
					
					if(didFinishDelegate != null) {
						didFinishDelegate();
					}
				});
		}, delegate {
			if(didFinishDelegate != null) {
				didFinishDelegate();
			}
		});
	}
	#endregion
	
	private void DoMigrateOut() {
		var migrationManager = MigrationManager.GetInstance();
		migrationManager.MigrateOut(this.migrationIDField.text, this.passwordField.text,
			delegate {
				// サーバーへの送信が成功した場合のみ
				ABGAlertView.Show("移行用パスワードを設定しました",
					"移行先の端末でアプリをダウンロードして\nタイトル画面の「*ユーザーデータ移行*」から\n移行IDとパスワードを入力してください。",
					"OK", delegate {
						if(AudioManager.GetInstance() != null) {
							AudioManager.GetInstance().PlaySE("MenuConfirm");
						}
				}, true);
		}, delegate {
		});
	}
	
	
	#region UI
	private void DidPressMigrateButton() {
		if(AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		
		// The empty check runs before the length check, so each case gets its own message.
		// Pressing OK focuses the password field again.
		if(string.IsNullOrEmpty(this.passwordField.text)) {
			ABGAlertView.Show(
				string.Empty, 
				"パスワードを入力してください。",
				"OK", delegate {
					if(AudioManager.GetInstance() != null) {
						AudioManager.GetInstance().PlaySE("MenuConfirm");
					}
					
					this.passwordField.selected = true;
			}, true);
			
			return;
		}
		
		// Both limits are inclusive: 6 and 16 characters pass, while 5 or 17 characters show this
		// alert.
		if(this.passwordField.text.Length < 6 || this.passwordField.text.Length > 16) {
			ABGAlertView.Show(
				string.Empty, 
				"パスワードは半角英数字6文字〜16文字で\n入力してください。",
				"OK", delegate {
					if(AudioManager.GetInstance() != null) {
						AudioManager.GetInstance().PlaySE("MenuConfirm");
					}
					
					this.passwordField.selected = true;
			}, true);
			
			return;
		}
		
		ABGAlertView.Show(
			string.Empty, 
			"移行用パスワードを設定します。\nよろしいですか？",
			"設定する", delegate {
				if(AudioManager.GetInstance() != null) {
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				
				// Data is sent only after the player confirms; cancelling only plays a sound.
				this.DoMigrateOut();
						
		}, "キャンセル", delegate {
			if(AudioManager.GetInstance() != null) {
				AudioManager.GetInstance().PlaySE("MenuCancel");
			}
		}, true, 1);
	}
	
	private void DidPressCopyButton() {
		if(AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		
		// Copies the displayed ID so the player can paste it on the new device.
		ClipboardHelper.clipBoard = this.migrationIDField.text;
		ABGAlertView.Show(
			string.Empty, 
			"移行IDをコピーしました。",
			"OK", delegate {
				if(AudioManager.GetInstance() != null) {
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
		}, true);
	}
	
	#endregion
}
