/*
 * Displays one reward as a treasure chest with three child states: unopened, partly opened and
 * opened. The last two also have an icon pivot. SetUp picks the chest skin and a single reward
 * icon from a ContentJSON and shows the requested state. Open and OpenPartly then switch states,
 * either at once or through a delayed scale animation with a sound. The running animation is kept
 * in openingAnimation, so a new call or destruction stops it first.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityObject = UnityEngine.Object;

public class RewardChest : MonoBehaviour {
	#region Types.

	/// <summary>
	/// Each value matches one of the three child chest objects that SetUp, Open, OpenPartly and
	/// Close activate one at a time.
	/// </summary>
	public enum Status
	{
		Unopened,
		PartlyOpened,
		Opened
	}

	/// <summary>
	/// Decides how the protected SetIcon fills the icon: by name, as a monster card or as a
	/// material card.
	/// </summary>
	public enum IconType : int
	{
		Normal,
		Monster,
		Material
	}

	#endregion

	#region Members.

	[SerializeField]
	private GameObject content;
	[SerializeField]
	private GameObject unopenedChest;
	[SerializeField]
	private UISprite unopenedChestSprite;
	[SerializeField]
	private GameObject openingChest;
	[SerializeField]
	private UISprite openingChestFrontSprite;
	[SerializeField]
	private UISprite openingChestBackSprite;
	[SerializeField]
	private GameObject openingChestIconPivot;
	[SerializeField]
	private GameObject openedChest;
	[SerializeField]
	private GameObject openedChestIconPivot;
	/// <summary>
	/// Icon under the opened-chest pivot, stored by SetIcon so Open can bounce it.
	/// </summary>
	private CommonIcon openedChestIcon;
	[SerializeField]
	private UISprite openedChestSprite;
	[SerializeField]
	private GameObject openChestEffect;
	[SerializeField]
	private GameObject iconPrefab;
	private ABGAction openingAnimation;
	/// <summary>
	/// Content from the last non-null SetUp; Open reads its stone amount.
	/// </summary>
	private ContentJSON mContentJSON;

	#endregion

	#region Public methods.

	private void Start() {
	}
	
	private void Update () {
	}

	/// <summary>
	/// Stops a running open sequence so it does not keep driving this chest after destruction.
	/// </summary>
	private void OnDestroy() {
		if(openingAnimation != null) {
			openingAnimation.Stop();
		}
	}

	public void SetUp(ContentJSON content, RewardChest.Status initialStatus = RewardChest.Status.Unopened, bool withCountLabel = true) {
		ClearIcon();
		// A null content leaves the icons cleared but keeps the earlier content and chest state.
		if(content == null) {
			return;
		}
		mContentJSON = content;
		// An empty or unknown chest key falls back to the normal skin; the four state sprites
		// share its prefix and differ by suffix.
		string chestName = (!String.IsNullOrEmpty(content.chest) && TreasureChestPrefix.prefixForKey.ContainsKey(content.chest)) ? content.chest : "normal";
		unopenedChestSprite.spriteName = TreasureChestPrefix.prefixForKey[chestName] + "Close";
		openingChestFrontSprite.spriteName = TreasureChestPrefix.prefixForKey[chestName] + "SemiOpenMask";
		openingChestBackSprite.spriteName = TreasureChestPrefix.prefixForKey[chestName] + "SemiOpen";
		openedChestSprite.spriteName = TreasureChestPrefix.prefixForKey[chestName] + "Open";
		// Only one icon is shown: the first non-empty category in this order wins, and within a
		// list only the first element is used because each loop breaks after one pass.
		if(content.inventories != null && content.inventories.Length >= 1) {
			foreach(InventoryJSON inventory in content.inventories) {
				InventoryMasterJSON inventoryMaster = InventoryManager.GetInstance().GetInventoryMasterWithID(inventory.master_id);
				// Inventory icons use the master's icon name when set, otherwise the master ID.
				// Counts below 2 pass 0, so a single item gets no label, while 1500 with this
				// format reads ×1,500.
				SetIcon(RewardChest.IconType.Normal, (!String.IsNullOrEmpty(inventoryMaster.icon)) ? inventoryMaster.icon : inventory.master_id, withCountLabel && inventory.count >= 2 ? inventory.count : 0, "×{0:#,0}");
				break;
			}
		} else if(content.monsters != null && content.monsters.Length >= 1) {
			foreach(string monster in content.monsters) {
				SetIcon(RewardChest.IconType.Monster, monster, 0, "{0:#,0}");
				break;
			}
		} else if(content.materials != null && content.materials.Length >= 1) {
			foreach(string material in content.materials) {
				SetIcon(RewardChest.IconType.Material, material, 0, "{0:#,0}");
				break;
			}
		} else if(content.stone > 0) {
			SetIcon(RewardChest.IconType.Normal, CommonIcon.CommonIconName(CommonIconIdentifier.PremiumCurrency), withCountLabel && content.stone >= 2 ? content.stone : 0, "×{0:#,0}");
		} else if(content.friend_point > 0) {
			SetIcon(RewardChest.IconType.Normal, CommonIcon.CommonIconName(CommonIconIdentifier.FriendPoint), withCountLabel && content.friend_point >= 2 ? content.friend_point : 0, "×{0:#,0}");
		} else if(content.exp > 0) {
			SetIcon(RewardChest.IconType.Normal, CommonIcon.CommonIconName(CommonIconIdentifier.Experience), withCountLabel ? content.exp : 0, "{0:#,0}");
		} else if(content.gold > 0) {
			SetIcon(RewardChest.IconType.Normal, CommonIcon.CommonIconName(CommonIconIdentifier.Gold), withCountLabel ? content.gold : 0, "{0:#,0}");
		} else if(content.stamina > 0) {
			SetIcon(RewardChest.IconType.Normal, CommonIcon.CommonIconName(CommonIconIdentifier.Stamina), withCountLabel ? content.stamina : 0, "{0:#,0}");
		} else if(content.monsterbox > 0) {
			SetIcon(RewardChest.IconType.Normal, CommonIcon.CommonIconName(CommonIconIdentifier.MonsterBox), withCountLabel ? content.monsterbox : 0, "×{0:#,0}");
		}
		// After a non-null SetUp exactly one chest object is active and the open effect is hidden.
		unopenedChest.SetActive(initialStatus == Status.Unopened);
		openingChest.SetActive(initialStatus == Status.PartlyOpened);
		openedChest.SetActive(initialStatus == Status.Opened);
		openChestEffect.SetActive(false);
	}
	
	/// <summary>
	/// The stone event is sent on every call while the content holds stone, including repeated
	/// opens.
	/// </summary>
	public virtual void Open(bool animated = true, float delay = 0f, System.Action didFinishDelegate = null) {
		if (mContentJSON != null && mContentJSON.stone > 0)
		{
			FiveRocksUnity.FiveRocks.TrackEvent("アセット", "獲得・賢者の石", "ログインボーナス", string.Empty, "Amount", (long)mContentJSON.stone);
		}
		if(openingAnimation != null) {
			openingAnimation.Stop();
		}
		// The animated path waits for delay, then scales the content to 1.5 in duration / 2. It
		// swaps to the opened chest at the peak and scales back to 1 while showing the effect and
		// bouncing the icon; the sound action sits beside that sequence.
		if(animated) {
			content.transform.localScale = Vector3.one;
			float duration = 0.3f;
			ABGAction iconAnimation = null;
			// The bounce lifts the icon to y 100 at scale 1.5 and back, each half taking duration
			// / 4, which is 0.075 s; with no icon the action stays null.
			if(openedChestIcon != null) {
				iconAnimation = ABGActionSequential.Action(
					ABGActionSet.Action(
						ABGActioniTween.Action(openedChestIcon.gameObject, "MoveTo", "time", duration / 4, "y", 100f, "islocal", true, "easetype", iTween.EaseType.easeOutSine),
						ABGActioniTween.Action(openedChestIcon.gameObject, "ScaleTo", "time", duration / 4, "x", 1.5f, "y", 1.5f, "islocal", true, "easetype", iTween.EaseType.easeOutSine)
					),
					ABGActionSet.Action(
						ABGActioniTween.Action(openedChestIcon.gameObject, "MoveTo", "time", duration / 4, "y", 0f, "islocal", true, "easetype", iTween.EaseType.easeInSine),
						ABGActioniTween.Action(openedChestIcon.gameObject, "ScaleTo", "time", duration / 4, "x", 1.0f, "y", 1.0f, "islocal", true, "easetype", iTween.EaseType.easeInSine)
					)
				);
			}
			openingAnimation = ABGActionSequential.Action(
				ABGActionDelay.Action(delay),
				ABGActionSet.Action(
					ABGActionSequential.Action(
						ABGActioniTween.Action(content, "ScaleTo", "time", duration / 2, "scale", Vector3.one * 1.5f, "islocal", true, "easetype", iTween.EaseType.easeInQuint),
						ABGActionMethod.Action(() => {
							unopenedChest.SetActive(false);
							openingChest.SetActive(false);
							openedChest.SetActive(true);
							GameUIUtility.SetAlphaRecursively(openedChest, 1);
						}),
						ABGActionSet.Action(
							ABGActioniTween.Action(content, "ScaleTo", "time", duration / 2, "scale", Vector3.one, "islocal", true, "easetype", iTween.EaseType.easeOutQuint),
							ABGActionActivate.Action(openChestEffect, true),
							iconAnimation
						)
					),
					ABGActionMethod.Action(() => {
						if(AudioManager.GetInstance() != null) {
							AudioManager.GetInstance().PlaySE("OpenChest", 1f , 1f , 0f , 0f);
						}
					})
				)
			).Play(() => {
				if(didFinishDelegate != null) {
					didFinishDelegate();
				}
			});
		}else {
			// The immediate path reaches the same opened state but keeps the effect hidden and
			// calls didFinishDelegate at once.
			unopenedChest.SetActive(false);
			openingChest.SetActive(false);
			openedChest.SetActive(true);
			openChestEffect.SetActive(false);
			content.transform.localScale = Vector3.one;
			GameUIUtility.SetAlphaRecursively(openedChest, 1);
			if(didFinishDelegate != null) {
				didFinishDelegate();
			}
		}
	}

	public virtual void OpenPartly(bool animated, float delay = 0f, System.Action didFinishDelegate = null) {
		if(openingAnimation != null) {
			openingAnimation.Stop();
		}
		if(animated) {
			content.transform.localScale = Vector3.one;
			// The zero-time scale only resets the content before the partly opened chest is shown,
			// and the sound plays alongside it.
			openingAnimation = ABGActionSequential.Action(
				ABGActionDelay.Action(delay),
				ABGActionSet.Action(
					ABGActionSequential.Action(
						ABGActioniTween.Action(content, "ScaleTo", "time", 0f, "scale", Vector3.one, "islocal", true, "easetype", iTween.EaseType.easeInQuint),
						ABGActionMethod.Action(() => {
							unopenedChest.SetActive(false);
							openingChest.SetActive(true);
							openedChest.SetActive(false);
							GameUIUtility.SetAlphaRecursively(openingChest, 1);
						})
					),
					ABGActionMethod.Action(() => {
						if(AudioManager.GetInstance() != null) {
							AudioManager.GetInstance().PlaySE("OpenChest", 1f , 1f , 0f , 0f);
						}
					})
				)
			).Play(() => {
				if(didFinishDelegate != null) {
					didFinishDelegate();
				}
			});
		} else {
			unopenedChest.SetActive(false);
			openingChest.SetActive(true);
			openedChest.SetActive(false);
			content.transform.localScale = Vector3.one;
			GameUIUtility.SetAlphaRecursively(openingChest, 1);
			if(didFinishDelegate != null) {
				didFinishDelegate();
			}
		}
	}

	/// <summary>
	/// Returns to the unopened state immediately, with the content at scale 1 and the unopened
	/// chest fully opaque.
	/// </summary>
	public virtual void Close(bool animated) {
		unopenedChest.SetActive(true);
		openingChest.SetActive(false);
		openedChest.SetActive(false);
		content.transform.localScale = Vector3.one;
		GameUIUtility.SetAlphaRecursively(unopenedChest, 1);
	}

	public void ClearIcon() {
		ClearIcon(openingChestIconPivot);
		ClearIcon(openedChestIconPivot);
	}

	#endregion

	#region Protected methods.

	/// <summary>
	/// Unity destroys the children at the end of the frame, so they are still found under the pivot
	/// until then.
	/// </summary>
	protected void ClearIcon(GameObject pivot) {
		foreach(Transform child in pivot.transform) {
			UnityObject.Destroy(child.gameObject);
		}
	}

	/// <summary>
	/// Builds the same icon under both pivots but keeps only the opened one, which Open animates.
	/// </summary>
	protected void SetIcon(RewardChest.IconType iconType, string iconName, int count = 0, string format = "{0:#,0}") {
		SetIcon(openingChestIconPivot, iconType, iconName, count, format);
		openedChestIcon = SetIcon(openedChestIconPivot, iconType, iconName, count, format);
	}

	/// <summary>
	/// Each call replaces whatever the pivot held.
	/// </summary>
	protected CommonIcon SetIcon(GameObject pivot, RewardChest.IconType iconType, string iconName, int count = 0, string format = "{0:#,0}") {
		ClearIcon(pivot);
		GameObject iconObject = UnityObject.Instantiate(iconPrefab) as GameObject;
		iconObject.transform.parent = pivot.transform;
		// Restores the prefab's local scale after parenting and centres the icon on the pivot.
		iconObject.transform.localScale = iconPrefab.transform.localScale;
		iconObject.transform.localPosition = Vector3.zero;
		CommonIcon icon = iconObject.GetComponent<CommonIcon>();
		if (iconType == RewardChest.IconType.Normal) {
			icon.SetIcon(iconName, count, format);
		} else if (iconType == RewardChest.IconType.Monster) {
			MonsterData monsterData;
			// A name such as PL0001, PL followed by four digits, is a master ID and builds a fresh
			// MonsterData; any other name is looked up as a UID in the current profile.
			if (Regex.IsMatch(iconName, @"^PL\d{4}$")) {
				monsterData = new MonsterData(iconName);
			} else {
				monsterData = ProfileManager.GetInstance().currentProfile.GetMonsterDataForUID(iconName);
			}
			// Monster and material cards are given count 0, so they show no count label.
			icon.SetMonsterCard(monsterData, 0, "{0:#,0}");
		} else if (iconType == RewardChest.IconType.Material) {
			MaterialData materialData;
			// MT followed by four digits is a master ID; other names are looked up as UIDs in the
			// current profile.
			if (Regex.IsMatch(iconName, @"^MT\d{4}$")) {
				materialData = new MaterialData(iconName);
			} else {
				materialData = ProfileManager.GetInstance().currentProfile.GetMaterialDataForUID(iconName);
			}
			icon.SetMaterialCard(materialData, 0, "{0:#,0}");
		}
		return icon;
	}

	#endregion
}
