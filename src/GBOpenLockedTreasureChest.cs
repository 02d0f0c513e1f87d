/// <summary>
/// Shows the locked-chest dialog using title, body and key id strings read through player's Lua
/// lookups, and reacts to its two buttons. Opening with the key first looks the key up in the
/// profile inventory. With none, an alert offers the item shop or cancel, and both lead back to the
/// dialog. With a key, or when forcing it open, a single gacha draw is requested using a gacha id
/// from the Lua strings. The draw's first callback opens the chest and ends with a reward dialog or
/// an empty-chest alert, then calls Finish and PlayNextCommand; the second callback reopens the
/// dialog. The chain only advances after a draw's result dialog is closed.
/// </summary>
public class GBOpenLockedTreasureChest : GambitCommand
{
	public GBOpenLockedTreasureChest() {}

	public override void InitParams (string paramJson)
	{}

	public override void PlayAction ()
	{
		ShowUI();
	}

	private void ShowUI()
	{
		string titleMessage = player.GetLuaStringForKey("TitleMessage", string.Empty, string.Empty);
		string messageMessage = player.GetLuaStringForKey("BodyMessage", string.Empty, string.Empty);
		string keyInventoryID = player.GetLuaStringForKey("KeyInventoryID", string.Empty, string.Empty);

		var ui = InGameUIController.GetInstance().GetLockedTreasureChestUI();
		ui.Show(true, titleMessage, messageMessage, keyInventoryID, () => {
			DidPressOpenWithKeyButton();
		}, () => {
			DidPressForceOpenButton();
		});
	}

	// 「カギを使って開ける」
	private void DidPressOpenWithKeyButton()
	{
		var ui = InGameUIController.GetInstance().GetLockedTreasureChestUI();
		string keyInventoryID = player.GetLuaStringForKey("KeyInventoryID", string.Empty, string.Empty);

		// keyName keeps its default label unless a matching master entry has a non-empty name.
		// count stays 0 when no inventory entry matches keyInventoryID.
		string keyName = "鍵";
		int count = 0;
		foreach (InventoryJSON inventory in ProfileManager.GetInstance().currentProfile.inventories) {
			if (inventory.master_id == keyInventoryID) {
				InventoryMasterJSON inventoryMaster = InventoryManager.GetInstance().GetInventoryMasterWithID(inventory.master_id);
				if (inventoryMaster != null && !string.IsNullOrEmpty(inventoryMaster.name)) {
					keyName = inventoryMaster.name;
				}
				count = inventory.count;
				break;
			}
		}
		// With no key, both alert buttons return to ShowUI: the buy button once the shop view
		// closes, the cancel button at once. The command therefore keeps waiting here and never
		// advances.
		if (count < 1) {
			QUABERENAlertView.Show(
				string.Format("*{0}* がありません。", keyName), 
				"購入しますか？",
				"購入する", () => {
					if(AudioManager.GetInstance()) {
						AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
					}
					InGameUIController.GetInstance().ShowItemShopView(true, () => {
						ShowUI();
					});
				}, 
				"キャンセル", () => {
					if(AudioManager.GetInstance()) {
						AudioManager.GetInstance().PlaySE("MenuCancel", 1.0f, 1.0f, 0.0f, 0.0f);
					}
					ShowUI();
				}, true, 1);
			return;
		}



		// Draws once from the gacha named by OpenWithKeyGachaID, and the second callback reopens
		// the dialog.
		string gachaID = player.GetLuaStringForKey("OpenWithKeyGachaID", string.Empty, string.Empty);
		int requiredGachaCountForDraw = 1;
		
		GachaManager.GetInstance().DrawGachaRequest((content, gachaType) => {
			ui.OpenChest(true, 0f, () => {

				// 鍵を使った時の文章
				string bodyMessage = string.Format("*{0}* を使って宝箱を開けた！", keyName);
				// Non-empty content shows the reward dialog and calls Finish(true). Empty content
				// shows an alert and calls Finish(false).
				if (! Content.IsEmpty(content)) {
					RewardDialogController.GetInstance().SetType(RewardDialogController.Type.Normal);
					RewardDialogController.ShowWithContent(content, false, bodyMessage, null, true, 0f, null, () => {
						ui.Finish(true);
						PlayNextCommand();
					});
				} else {
					QUABERENAlertView.Show(
						string.Empty, 
						"中身はからっぽだった…",
						"OK", () => {
							ui.Finish(false);
							PlayNextCommand();
						}, 
						true, 0);
				}
			});
		}, () => {
			ShowUI();
		}, gachaID, requiredGachaCountForDraw);
	}

	// 「力づくで開ける」
	private void DidPressForceOpenButton()
	{
		var ui = InGameUIController.GetInstance().GetLockedTreasureChestUI();
		// Same flow as the key path, but with the ForceOpenGachaID gacha, no inventory check, and
		// a different empty-result message.
		string gachaID = player.GetLuaStringForKey("ForceOpenGachaID", string.Empty, string.Empty);
		int requiredGachaCountForDraw = 1;
		
		GachaManager.GetInstance().DrawGachaRequest((content, gachaType) => {
			ui.OpenChest(true, 0f, () => {

				// 鍵を使わなかった時の文章
				string bodyMessage = "力づくで宝箱を開けた！";
				if (! Content.IsEmpty(content)) {
					RewardDialogController.GetInstance().SetType(RewardDialogController.Type.Normal);
					RewardDialogController.ShowWithContent(content, false, bodyMessage, null, true, 0f, null, () => {
						ui.Finish(true);
						PlayNextCommand();
					});
				} else {
					QUABERENAlertView.Show(
						string.Empty, 
						" 宝箱は壊れてしまった… 何も手に入らなかった…",
						"OK", () => {
							ui.Finish(false);
							PlayNextCommand();
						}, 
						true, 0);
				}
			});
		}, () => {
			ShowUI();
		}, gachaID, requiredGachaCountForDraw);
	}

	public override void Log()
	{
		UnityEngine.Debug.Log("GBOpenLockedTreasureChest");
	}
}
