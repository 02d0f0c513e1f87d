/*
 * Runs a filter dialog for a monster or material box and keeps the selection as one uint bitmask.
 * Attribute buttons use bits from 0, rarity buttons from bit 6, and other buttons from bit 14.
 * Setup chooses which groups are visible for the box type and stores the incoming mask. Button
 * presses toggle single bits and refresh the visuals. The close button passes the mask to the
 * enter delegate only when it differs from the one given to Setup. The static IsFiltering,
 * MonsterFiltering and MaterialFiltering read the same bit layout, so they apply a mask to lists
 * without needing a dialog instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FilterDialogUIContoller : GameUIController
{
	//ビットのそれぞれの位置
	private const int attributeBit	= 0;
	/// <summary>
	/// Each group's start bit; a button's bit is its index shifted by the group start, so rarity
	/// index 2 becomes 1 &lt;&lt; 8.
	/// </summary>
	private const int rarityBit		= 6;
	private const int Otherbit		= 14;
	
	//すべて反応するマスクの値
	public const uint attributeDefaultMask	= 63u;
	/// <summary>
	/// When a group has no bit set, MonsterFiltering and MaterialFiltering use these masks, so the
	/// group then accepts everything; 63 covers bits 0 to 5.
	/// </summary>
	public const uint rarityDefaultMask		= 16256u;
	public const uint otherDefaultMask		= ((uint)0);
	
	//ボタン反転時間
	private const float fadeDuration = 0.2f;
	
	//ボタンGrid
	[SerializeField]
	protected GameObject monsterBG;
	[SerializeField]
	protected GameObject materialBG;
	[SerializeField]
	protected GameObject rarityGroup;
	[SerializeField]
	protected GameObject otherGroup;
	[SerializeField]
	private UIGrid attributeGrid;
	[SerializeField]
	private int monsterGridWidth = 85;
	[SerializeField]
	private int marerialGridWidth = 68;
	
	[SerializeField]
	protected GameObject closeButton;
	[SerializeField]
	protected GameObject ResetButton;
	[SerializeField]
	protected GameObject[] attributeButton;
	[SerializeField]
	protected GameObject[] rarityButton;
	[SerializeField]
	protected GameObject[] otherButton;

	//wwwをbitの配列かする
	public static uint GetAttributeBit(int index)
	{
		// Valid only for indices small enough that the shifted bit stays inside 32 bits.
		return(((uint)1 << index));
	}
	public static uint GetRarityBit(int index)
	{
		return(((uint)1 << (rarityBit + index)));
	}
	public static uint GetOtherBit(int index)
	{
		return(((uint)1 << (Otherbit + index)));
	}
	
	//無効状態
	public static uint GetDefaultBit()
	{
		// otherDefaultMask is 0, so this returns 0; DidPressResetButton passes it to SetupButtons,
		// which turns every button off, and the filters read that as no narrowing.
		return(otherDefaultMask << Otherbit);
	}
	
	private MonsterBoxType	boxType;
	/// <summary>
	/// The mask given to Setup; DidPressCloseButton compares against it to see whether anything
	/// changed.
	/// </summary>
	private uint			saveFilterBitMask;
	/// <summary>
	/// Starts with bits 0 to 15 set and keeps them until Setup replaces the mask.
	/// </summary>
	private	uint			filterBitMask = (((uint)ushort.MaxValue));
	/// <summary>
	/// When false, the other buttons are drawn off even if their bits are set.
	/// </summary>
	private	bool			isOtherMenu = true;
	
	private System.Action<uint>		didEnterDelegate;
	
	public uint GetFilterBitmask()
	{
		return(filterBitMask);
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	/// <summary>
	/// Calls the base Show without animation, then either fades alpha from 0.001 to 1 over
	/// fadeDuration or sets it straight to 1, and finally syncs the close button indicator.
	/// </summary>
	public override void Show(bool animated, System.Action didFinishDelegate = null)
	{
		if(AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("Buckle");
		}
		gameObject.SetActive(true);
		
		base.Show(false, didFinishDelegate);

		//どうも初回位置不正になるので強制的に更新を走らせる
		attributeGrid.repositionNow = true;
		
		if(animated)
		{
			ABGActionNGUITweenColorAlphaRecursive.Action(gameObject,
			                                             fadeDuration,
			                                             0.001f,
			                                             1.0f)
				.Play();
		}
		else
		{
			GameUIUtility.SetAlphaRecursively(gameObject, 1.0f);
		}
		UpdateCloseButton();
	}

	/// <summary>
	/// On the animated path, the object is deactivated and the base Hide called only after the fade
	/// finishes, so didFinishDelegate fires after the fade.
	/// </summary>
	public override void Hide(bool animated, System.Action didFinishDelegate = null)
	{
		if(animated)
		{
			ABGActionNGUITweenColorAlphaRecursive.ActionTo(gameObject,
			                                               fadeDuration,
			                                               0.001f)
				.Play(delegate()
				      {
						gameObject.SetActive(false);
						base.Hide(false, didFinishDelegate);
					});
		}
		else
		{
			gameObject.SetActive(false);
			base.Hide(false, didFinishDelegate);
		}
	}
	
	/// <summary>
	/// Attribute button 0 is hidden for monsters and shown for materials, and the grid cell width
	/// changes to match; the other group appears only for monsters and only when isOther is true.
	/// The mask is applied without animation.
	/// </summary>
	public void Setup(MonsterBoxType setType, uint bitMask , bool isOther, System.Action<uint> enterDelegate = null)
	{
		didEnterDelegate = enterDelegate;
		boxType = setType;
		isOtherMenu = isOther;
		
		//重複するなぁ
		if(boxType == MonsterBoxType.MONSTER)
		{
			//属性枠
			monsterBG.SetActive(true);
			//素材枠
			materialBG.SetActive(false);
			//レアリティ枠
			rarityGroup.SetActive(true);
			otherGroup.SetActive(isOther);
			//素材の属性は1列固定。モンスター属性を追加したら変える_
			attributeButton[0].SetActive(false);
			attributeGrid.cellWidth = monsterGridWidth;
		}
		else
		{
			//属性枠
			monsterBG.SetActive(false);
			//素材枠
			materialBG.SetActive(true);
			//レアリティ枠
			rarityGroup.SetActive(false);
			otherGroup.SetActive(false);
			//素材の属性は1列固定。モンスター属性を追加したら変える
			attributeButton[0].SetActive(true);
			attributeGrid.cellWidth = marerialGridWidth;
		}
		
		saveFilterBitMask = bitMask;
		SetupButtons(bitMask, false);
	}
	
	private void SetupButtons(uint bitMask , bool isAnim = true)
	{
		// The whole mask is overwritten first; the setters below rewrite only bits that have
		// buttons, so any other bits keep the values given.
		filterBitMask = bitMask;
		
		for(int aIndex = 0;aIndex < attributeButton.Length;aIndex++)
		{
			bool isEnable = ((filterBitMask & GetAttributeBit(aIndex)) != 0);
			SetEnableAttributeButton(aIndex, isEnable, isAnim);
		}
		
		for(int rIndex = 0;rIndex < rarityButton.Length;rIndex++)
		{
			bool isEnable = ((filterBitMask & GetRarityBit(rIndex)) != 0);
			SetEnableRarityButton(rIndex, isEnable, isAnim);
		}
		
		for(int oIndex = 0;oIndex < otherButton.Length;oIndex++)
		{
			bool isEnable = ((filterBitMask & GetOtherBit(oIndex)) != 0);
			SetEnableOtherButton(oIndex, isEnable, isAnim);
		}
	}

	/////属性
	public bool IsEnableAttributeButton(int index)
	{
		return((filterBitMask & GetAttributeBit(index)) != 0);
	}

	/// <summary>
	/// Sets or clears the attribute bit, then recolors the icon and background; a null entry in
	/// attributeButton skips only the visuals.
	/// </summary>
	public void SetEnableAttributeButton(int index , bool isEnable , bool isAnim = true)
	{
		uint bit = GetAttributeBit(index);

		if(isEnable == true)
		{
			filterBitMask |= bit;
		}
		else
		{
			filterBitMask &= ~bit;
		}
		
		GameObject aButton = attributeButton[index];
		if(aButton != null)
		{
			ColorEnableButton(aButton, isEnable, isAnim);
		}
	}
	/////レアリティ
	public bool IsEnableRarityButton(int index)
	{
		return((filterBitMask & GetRarityBit(index)) != 0);
	}
	
	/// <summary>
	/// Same bit handling as the attribute setter, but the visual is the ON sprite of the rarity
	/// button.
	/// </summary>
	public void SetEnableRarityButton(int index , bool isEnable , bool isAnim = true)
	{
		uint bit = GetRarityBit(index);

		if(isEnable == true)
		{
			filterBitMask |= bit;
		}
		else
		{
			filterBitMask &= ~bit;
		}
		
		GameObject rButton = rarityButton[index];
		if(rButton != null)
		{
			TexturedEnableButton(rButton, isEnable, isAnim);
		}
	}
	/////その他
	public bool IsEnableOtherButton(int index)
	{
		return((filterBitMask & GetOtherBit(index)) != 0);
	}

	public void SetEnableOtherButton(int index , bool isEnable , bool isAnim = true)
	{
		uint bit = GetOtherBit(index);

		if(isEnable == true)
		{
			filterBitMask |= bit;
		}
		else
		{
			filterBitMask &= ~bit;
		}
		
		GameObject oButton = otherButton[index];
		if(oButton != null)
		{
			// The bit is stored whatever isOtherMenu is; only the ON sprite is suppressed when the
			// other menu is off.
			TexturedEnableButton(oButton, isEnable && isOtherMenu, isAnim);
		}
	}
	
	/// <summary>
	/// The close button's ON sprite shows while IsFiltering reports an active filter for the
	/// current box type.
	/// </summary>
	private void UpdateCloseButton()
	{
		//閉じるボタンはすべて反応状態を探知する
		GameObject bgButtonOn = closeButton.transform.FindChild("CustomSlicedSprite (ON)").gameObject;
		bgButtonOn.SetActive(IsFiltering(boxType, filterBitMask));
	}
	
	/// <summary>
	/// For monsters, 62 drops bit 0 (attribute index 0, hidden in monster mode), so only attributes
	/// 1 to 5 or any rarityDefaultMask bit count as filtering. For materials, any of bits 0 to 5
	/// counts. Other bits never affect the result.
	/// </summary>
	public static bool IsFiltering(MonsterBoxType checkType, uint bitMask)
	{
		if(checkType == MonsterBoxType.MONSTER)
		{
			//絞りこむがtrue
			return(((bitMask & 62u & attributeDefaultMask) != 0)
			|| ((bitMask & rarityDefaultMask) != 0));
		}
		else
		{
			//素材
			return((bitMask & attributeDefaultMask) != 0);
		}
	}
	
	/// <summary>
	/// Reports only when the mask changed since Setup, then hides with a fade.
	/// </summary>
	public void DidPressCloseButton()
	{
		//送り先の検査状態に影響はない
		if(filterBitMask != saveFilterBitMask
			&& didEnterDelegate != null)
		{
			didEnterDelegate(filterBitMask);
		}
		
		Hide(true);
		if(AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
	}
	
	public void DidPressResetButton()
	{
		if(AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		
		// Unlike the call in Setup, this SetupButtons call animates, because isAnim defaults to
		// true.
		SetupButtons(GetDefaultBit());
		UpdateCloseButton();
	}

	//属性
	public void DidPressAttributeButton(object targetOabject)
	{
		if(AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

		GameObject targetObject = (GameObject)targetOabject;
		for(int i = 0;i < attributeButton.Length;i++)
		{
			if(targetObject == attributeButton[i])
			{
				// The pressed object is matched by reference; an unknown object changes nothing,
				// but the indicator is still refreshed.
				SetEnableAttributeButton(i, !IsEnableAttributeButton(i));
				break;
			}
		}
		UpdateCloseButton();
	}

	//レアリティ
	public void DidPressParityButton(object targetOabject)
	{
		if(AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

		GameObject targetObject = (GameObject)targetOabject;
		for(int i = 0;i < rarityButton.Length;i++)
		{
			if(targetObject == rarityButton[i])
			{
				SetEnableRarityButton(i, !IsEnableRarityButton(i));
				break;
			}
		}
		UpdateCloseButton();
	}

	//その他
	public void DidPressOtherButton(object targetOabject)
	{
		if(AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

		// Unlike the attribute and rarity handlers, this does not refresh the close button, since
		// IsFiltering never reads the other bits.
		GameObject targetObject = (GameObject)targetOabject;
		for(int i = 0;i < otherButton.Length;i++)
		{
			if(targetObject == otherButton[i])
			{
				SetEnableOtherButton(i, !IsEnableOtherButton(i));
				break;
			}
		}
	}
	
	/// <summary>
	/// Requires children named exactly "CustomSlicedSprite (Icon)" and "CustomSlicedSprite (BG)",
	/// each with a GameUIController.
	/// </summary>
	private void ColorEnableButton(GameObject targetObject ,bool isEnable , bool isAnim = true)
	{
		//色反転
		GameUIController iconCtrl = targetObject.transform.FindChild("CustomSlicedSprite (Icon)").gameObject.GetComponent<GameUIController>();
		iconCtrl.Enable(isEnable, isAnim);
		
		GameUIController bgCtrl = targetObject.transform.FindChild("CustomSlicedSprite (BG)").gameObject.GetComponent<GameUIController>();
		bgCtrl.Enable(isEnable, isAnim);
	}
	
	//指定のテクスチャに変更
	private void TexturedEnableButton(GameObject targetObject ,bool isEnable , bool isAnim = true)
	{
		// isAnim is not used here; the ON child is switched at once.
		GameObject bgButtonOn = targetObject.transform.FindChild("CustomSlicedSprite (ON)").gameObject;
		bgButtonOn.SetActive(isEnable);
	}
	
	/// <summary>
	/// Removes failing monsters from the list in place, walking from the end so that RemoveAt never
	/// shifts entries not yet visited.
	/// </summary>
	public static void MonsterFiltering(List<MonsterData> listData , uint bitMask)
	{
		//後ろから検査してリストから削除する
		for(int i = listData.Count - 1 ; i >= 0 ; i--)
		{
			MonsterData data = listData[i];
			//モンスターの図鑑ナンバー？
			MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(data.mID);
			
			bool isEnable = false;
			//属性検査
			uint attributeMask = (bitMask & 62u & attributeDefaultMask);
			//下のBit計算よりモンスターデフォルトのほうが条件厳しいのでfalseに落とす傾向が多くなるのでこの設定
			if(attributeMask == 0)
			{
				// An empty attribute or rarity selection means no limit on that group. Example: a
				// mask with only bit 2 set gives attributeMask 4 and the full rarity default, so a
				// monster of element 2 stays if its rarity bit is in rarityDefaultMask.
				attributeMask = attributeDefaultMask;
			}
			uint rarityMask = (bitMask & rarityDefaultMask);
			if(rarityMask == 0)
			{
				rarityMask = rarityDefaultMask;
			}
			// Element and rarity are turned into bits with the same helpers the buttons use, so
			// enum values line up with button indices.
			if ((attributeMask & GetAttributeBit((int)archetype.mElement)) != 0
				//レアリティ検査
				&& (rarityMask & GetRarityBit((int)archetype.mRarity)) != 0
				)
			{
				//絞りこんでも大丈夫
				isEnable = true;
			}
			
			//ここまでの検査でtrueならその他の検査で絞りこむかどうか
			if(isEnable == true)
			{
				//強化中Bit
				if((bitMask & GetOtherBit(0)) != 0
					&& (data.mLevel < archetype.mMaxLevel))
				{
					// Other bit 0 keeps only monsters at their archetype's max level, bit 1 only
					// those the profile marks as new, and bit 2 only favorites; when several are
					// set, all must hold.
					isEnable = false;
				}
				//新規Bit
				if((bitMask & GetOtherBit(1)) != 0
					&& !ProfileManager.GetInstance().currentProfile.IsMonsterNew(data.mUID))
				{
					isEnable = false;
				}
				//お気に入りBit
				if((bitMask & GetOtherBit(2)) != 0
					&& !ProfileManager.GetInstance().currentProfile.IsFavoriteMonster(data.mUID))
				{
					isEnable = false;
				}
			}
			
			//削除
			if(isEnable == false)
			{
				listData.RemoveAt(i);
			}
		}
	}
	
	/// <summary>
	/// Uses the same backward in-place removal but checks only the attribute, and bit 0 counts here
	/// because the 62 mask used for monsters is not applied.
	/// </summary>
	public static void MaterialFiltering(List<MaterialData> listData , uint bitMask)
	{
		//ラストから応查
		int endIndex = 0;
		
		//属性検査
		uint attributeMask = (bitMask & attributeDefaultMask);
		//下のBit計算よりモンスターデフホルトのほうが検査厳しいのでfalseに落とす傾向が多くなるのでこの設定
		if(attributeMask == 0)
		{
			attributeMask = attributeDefaultMask;
		}
		
		// endIndex is 0, so the whole list is scanned.
		for(int i = listData.Count - 1 ; i >= endIndex ; i--)
		{
			MaterialData data = listData[i];
			//もんすたーの図鑑ナンバー？
			MaterialArchetype archetype = MonsterManager.GetInstance().GetMaterialArchetypeFromID(data.mID);
			
			bool isEnable = false;
			
			if((attributeMask & GetAttributeBit((int)archetype.mElement)) != 0)
			{
				//絞りこんで大丈夫
				isEnable = true;
			}
			
			//削除
			if(isEnable == false)
			{
				listData.RemoveAt(i);
			}
		}
	}
}
