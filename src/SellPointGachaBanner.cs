/*
 * Runs a gacha banner that fades in once its panel image has loaded and jumps to that gacha when
 * pressed. SetUp stores the gacha, starts the image load with a callback that calls Show(true),
 * and fills the caption, cost and count labels. Start keeps the banner nearly see-through until
 * then, or hides it if no gacha was set.
 */
using UnityEngine;

public class SellPointGachaBanner : MonsterMenuButton {

	[SerializeField] private UITextureWithURL texture;

	[SerializeField] private UISysFontLabel inventoryCountCaptionLabel;

	[SerializeField] private UILabel inventoryCountLabel;

	[SerializeField] private UISysFontLabel costCaptionLabel;

	[SerializeField] private UISysFontLabel costLabel;

	[SerializeField] private float animationDuration = 0.3f;

	private QUABERENAction showingAnimation;

	private GachaJSON sellPointGacha;
	private static System.Action bff;

	void Start()
	{
		if (sellPointGacha == null)
			Hide(false);
		else
			GameUIUtility.SetAlphaRecursively(gameObject, 0.001f);
	}

	void Update()
	{
		
	}

	public void SetUp(GachaJSON gacha)
	{
		sellPointGacha = gacha;

		if (!string.IsNullOrEmpty(gacha.monstermenu_gachapanel))
		{
			System.Action cb = () =>
			{
				Show(true);
			};
			gameObject.SetActive(true);

			// An inactive object cannot load now, so the URL and callback are handed to the
			// texture to use on its Awake.
			if(true == gameObject.activeInHierarchy)
			{
				texture.beginLoadingOnAwake = false;
				texture.BeginLoadingImage(gacha.monstermenu_gachapanel, cb);
			}
			else
			{
				texture.beginLoadingOnAwake = true;
				texture.imageURL = gacha.monstermenu_gachapanel;
				texture.didFinishLoadingImageDelegate = cb;	//NOTE: avvio se viene attivato ...
			}

			// The captions are set only when the inventory master entry exists, while cost and
			// owned count are always written.
			var inventoryMasterJSON = InventoryManager.GetInstance().GetInventoryMasterWithID(gacha.currencyKey);
			if (inventoryMasterJSON != null)
			{
				inventoryCountCaptionLabel.Text = inventoryMasterJSON.name;
				costCaptionLabel.Text = string.Format("{0}×", inventoryMasterJSON.name);
			}
			costLabel.Text = gacha.cost.ToString();
			UpdateInventoryCountLabel();
		}
	}

	public void UpdateInventoryCountLabel()
	{
		inventoryCountLabel.text = ProfileManager.GetInstance().currentProfile.GetTotalSellPoint().ToString();
	}

	public void Show(bool animated)
	{
		// Any running fade is stopped first so two tweens never drive the alpha at once.
		if (showingAnimation != null)
			showingAnimation.Stop();
		if (animated)
		{
			showingAnimation = QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(gameObject, animationDuration, 1f).Play(() =>
			{
				// Do nothing.
			});
		}
		else
		{
			GameUIUtility.SetAlphaRecursively(gameObject, 1f);
		}
	}

	public void Hide(bool animated)
	{
		if (showingAnimation != null)
			showingAnimation.Stop();
		if (animated)
		{
			// The animated hide switches the object off only when the fade completes.
			showingAnimation = QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(gameObject, animationDuration, 0.001f).Play(() =>
			{
				gameObject.SetActive(false);
			});
		}
		else
		{
			GameUIUtility.SetAlphaRecursively(gameObject, 0.001f);
			gameObject.SetActive(false);
		}
	}


	private void DidPress()
	{
		if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
		}

		// This needs SetUp to have stored a gacha.
		LobbyUIController.GetInstance().JumpToGacha(sellPointGacha.gachaID, true, null);
	}
}
