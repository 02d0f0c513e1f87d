/*
 * Shows one icon under this object: an atlas sprite, a loaded texture or a monster card prefab,
 * with an optional count label. SetIcon picks the kind from the name string, and CommonIconName
 * supplies such names for the identifier enum. Each Set call reuses the child cached for that
 * kind. When switching kinds it calls ClearIcon, which destroys every child except the count label
 * and drops all cached references, so at most one kind is cached at a time.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;

public enum CommonIconIdentifier {
	Unknown,
	Experience,
	Gold,
	PremiumCurrency,
	Stamina,
	FriendPoint,
	MonsterBox,
	MaterialBox,
}

public class CommonIcon: MonoBehaviour {
	
	[SerializeField] private UIAtlas iconSpriteAtlas;
	[SerializeField] private GameObject monsterCardPrefab;
	[SerializeField] private UISysFontLabel countLabel;
	
	private UITextureWithURL texture;
	private UISprite sprite;
	private MonsterCard card;
	
	void Start() {
	}
	
	void Update() {
	}
		
	// Interfaces
	
	public static string CommonIconName(CommonIconIdentifier identifier) {
		switch (identifier) {
	  	case CommonIconIdentifier.PremiumCurrency:
			return "SAGE_STONE.png";
		case CommonIconIdentifier.FriendPoint:
			return "friend_point.png";
		case CommonIconIdentifier.Experience:
			return "ExpPoint";
		case CommonIconIdentifier.Gold:
			return "GoldCoinIcon_LoginBonus";
		case CommonIconIdentifier.Stamina:
			return "IN0001.png";
		case CommonIconIdentifier.MonsterBox:
			return "ShopIcon03";
		case CommonIconIdentifier.MaterialBox:
			return "ShopIcon04";
		default:
			return string.Empty;
		}
	}
	
	public void SetCount(int count, string format = "{0:#,0}") {
		if (countLabel == null) { return; }
		// Counts of zero or below blank the label; with the default format, 1234 shows as 1,234.
		if (count >= 1) {
			countLabel.Text = string.Format(format, count);
		} else {
			countLabel.Text = string.Empty;
		}
	}
	
	public void ClearIcon() {
		// Destroy icons
		foreach (Transform child in transform) {
			if (countLabel == null || child.gameObject != countLabel.gameObject) {
				Destroy(child.gameObject);
			}
		}
		// Clearing the cache makes the next Set call build a fresh child instead of reusing a
		// destroyed one.
		texture = null; sprite = null; card = null;
	}
	
	public void SetIcon(string iconName, int count = 0, string format = "{0:#,0}") {
		if (!string.IsNullOrEmpty(iconName)) {
			if (Regex.IsMatch(iconName, @"^[^:]+://")) {
				// It's an URL
				SetIconTexture(iconName);
			} else if (Regex.IsMatch(iconName, @"\.png$")) {
				// It's a filename
				iconName = Regex.Replace(iconName, @"\.png$", string.Empty);
				SetIconTexture(FileUtility.ResourceURL("Icons", iconName));
			} else {
				// It's a sprite name
				SetIconSprite(iconName);
			}
			SetCount(count, format);
		} else {
			ClearIcon();
		}
	}
	
	public void SetMonsterCard(MonsterData monsterData, int count = 0, string format = "{0:#,0}") {
		// Monster and material cards share one MonsterCard child, so switching between them only
		// swaps its data.
		if (card == null) {
			ClearIcon();
			
			// Instantiate an icon
			GameObject obj = Instantiate(monsterCardPrefab) as GameObject;
			obj.transform.parent = transform;
			obj.transform.localScale = monsterCardPrefab.transform.localScale;
			obj.transform.localPosition = Vector3.zero;
			
			card = obj.GetComponent<MonsterCard>();
		}
		
		card.SetMonsterData(monsterData);
		SetCount(count, format);
	}
	
	public void SetMaterialCard(MaterialData materialData, int count = 0, string format = "{0:#,0}") {
		if (card == null) {
			ClearIcon();
			
			// Instantiate an icon
			GameObject obj = Instantiate(monsterCardPrefab) as GameObject;
			obj.transform.parent = transform;
			obj.transform.localScale = monsterCardPrefab.transform.localScale;
			obj.transform.localPosition = Vector3.zero;
			
			card = obj.GetComponent<MonsterCard>();
		}
		
		card.SetMaterialData(materialData);
		SetCount(count, format);
	}
	
	// Privates
	
	private void SetIconSprite(string iconName) {
		if (sprite == null) {
			ClearIcon();
			
			// Instantiate an icon
			GameObject obj = new GameObject();
			obj.transform.parent = transform;
			obj.transform.localPosition = Vector3.zero;
			
			sprite = obj.AddComponent<UISprite>();
		}

		// Set icon sprite
		sprite.atlas = iconSpriteAtlas;
		sprite.spriteName = iconName;
		sprite.depth = 3;
		sprite.MakePixelPerfect();
	}
	
	private void SetIconTexture(string iconUrl) {
		if (texture == null) {
			ClearIcon();
			
			// Instantiate an icon
			GameObject obj = new GameObject();
			obj.transform.parent = transform;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localScale = Vector3.one;
			
			texture = obj.AddComponent<UITextureWithURL>();
		}
		
		texture.makePixelPerfect = true;
		
		// An inactive object only has the URL stored, and loading is left to the texture's
		// load-on-awake flag.
		if (gameObject.activeInHierarchy) {
			texture.beginLoadingOnAwake = true;
			texture.BeginLoadingImage(iconUrl);
		} else {
			texture.beginLoadingOnAwake = true;
			texture.imageURL = iconUrl;
		}
	}
}
