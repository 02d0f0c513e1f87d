/*
 * Holds one monster card under cardPivot and manages the widgets around it. These are a leader
 * marker and its drop placeholder under leaderMonsterMarkerPivot, plus status, boost and
 * additional-attack indicators instantiated from prefabs as children of the slot. Most indicator
 * methods forward to the created component and do nothing while it is null. Selection is a flag
 * toggled on click release when the slot is selectable, and each change is reported through
 * didSelectDelegate or didDeselectDelegate. StartActiveAnimation loops a scale pulse until
 * StopActiveAnimation ends it and restores the scale to one.
 */
using UnityEngine;
using System;

public class MonsterSlot : MonoBehaviour
{
	// インデックス
	int index;
	
	// カードピボット
	[SerializeField]
	GameObject cardPivot;
	
	// カード
	MonsterCard card;
	
	// ステータスインジケータのプレハブ
	[SerializeField]
	GameObject statusIndicatorPrefab;
	
	// ステータスインジケータ
	MonsterSlotStatusIndicator statusIndicator;
	
	// 技ゲージのプレハブ
	[SerializeField]
	GameObject boostIndicatorPrefab;
	
	// 技ゲージ
	MonsterSlotBoostIndicator boostIndicator;
	
	// おまけ攻撃インジケータのプレハブ
	[SerializeField]
	GameObject additionalAttackIndicatorPrefab;
	
	// おまけ攻撃インジケータ
	AdditionalAttackIndicator additionalAttackIndicator;
	
	// アクティブアニメーション継続時間
	[SerializeField]
	float activeAnimationDuration = 1.0f;
	
	// アクティブアニメーションの拡大率
	[SerializeField]
	float activeAnimationScale = 1.1f;
	
	// アクティブアニメーション
	QUABERENAction activeAnimation;

	// 選択可能か
	bool isSelectable;
	
	// 選択されているか
	bool isSelected;
	public Action<MonsterSlot> didSelectDelegate;
	public Action<MonsterSlot> didDeselectDelegate;
	
	// リーダーマーカーピボット
	[SerializeField]
	GameObject leaderMonsterMarkerPivot;

	// リーダーマーカー
	protected LeaderMonsterMarker leaderMonsterMarker;
	
	// リーダーマーカープレースホルダプレハブ
	[SerializeField]
	GameObject leaderMonsterMarkerPlaceholderPrefab;
	
	// リーダーマーカープレースホルダ
	protected GameObject leaderMonsterMarkerPlaceholder;
	public Action<MonsterSlot> didPressLeaderMonsterMarkerPlaceholderDelegate;
	
	// リーダーマーカープレースホルダ表示アニメーション
	QUABERENAction showingLeaderMonsterMarlerPlaceholderAnimation;
	
	// リーダーか
	bool isLeader;

	/// <summary>
	/// Puts the slot in its idle state; StopActiveAnimation also sets the local scale back to one.
	/// </summary>
	void Awake()
	{
		// ゲージのOFF
		DisableBoostIndicator();
		
		// アクティブアニメーションの停止
		StopActiveAnimation();
	}
	
	// 破壊された時
	void OnDestroy()
	{
		// アクティブアニメーション停止
		if(activeAnimation != null)
		{
			// Stops the pulse, which otherwise keeps re-creating itself from its own completion
			// callback.
			activeAnimation.Stop();
		}
	}
	
	// インデックスの設定
	public void SetIndex(int index)
	{
		this.index = index;
	}
	
	// インデックスの取得
	public int GetIndex()
	{
		return index;
	}
	
	// カードをアタッチする
	public void AttachCard(MonsterCard card)
	{
		// Passing null only clears the reference; the previous card's GameObject stays under
		// cardPivot until Clear destroys the pivot's children.
		this.card = card;
		
		if(this.card != null)
		{
			// Reparents the card and resets its local scale, position and rotation, so it sits
			// exactly on the pivot whatever its old parent was.
			this.card.transform.parent = cardPivot.transform;
			this.card.transform.localScale = Vector3.one;
			this.card.transform.localPosition = Vector3.zero;
			this.card.transform.localEulerAngles = Vector3.zero;
			
			// Gives the card a back-reference to this slot.
			this.card.SetSlot(this);
		}
	}
	
	// カードを取得する
	public MonsterCard GetCard()
	{
		return card;
	}
	
	// リーダーマーカーをアタッチする
	public void AttachLeaderMonsterMarker(LeaderMonsterMarker leaderMonsterMarker)
	{
		this.leaderMonsterMarker = leaderMonsterMarker;

		if(this.leaderMonsterMarker != null)
		{
			this.leaderMonsterMarker.transform.parent = leaderMonsterMarkerPivot.transform;
			this.leaderMonsterMarker.transform.localScale = Vector3.one;
			this.leaderMonsterMarker.transform.localPosition = Vector3.zero;
			
			this.leaderMonsterMarker.SetSlot(this);
		}
		
		// The leader flag is set even when null is passed.
		SetIsLeader(true);
	}
	
	// リーダーマーカーを外す
	public void DetachLeaderMonsterMarker()
	{
		// Remove existing markers
		for(int i = leaderMonsterMarkerPivot.transform.childCount - 1; i >= 0; i--)
		{	
			// Iterates from the last child down, because DestroyImmediate removes the child at
			// once and would shift the indices of later children. This also destroys the
			// placeholder, which lives under the same pivot. Unity's null check then reports that
			// field as null, so ShowLeaderMonsterMarkerPlaceholder builds a new one.
			GameObject.DestroyImmediate(leaderMonsterMarkerPivot.transform.GetChild(i).gameObject);
		}
		
		leaderMonsterMarker = null;
		
		SetIsLeader(false);
	}
	
	// リーダーマーカーを取得する
	public LeaderMonsterMarker GetLeaderMonsterMarker()
	{
		return leaderMonsterMarker;
	}
	
	// 指定の位置にリーダーマーカーをアタッチ出来るか
	public bool CanAttachLeaderMonsterMarkerAtPoint(Vector3 worldPos)
	{
		// Uses the pivot's legacy collider property; without a BoxCollider, no point is ever
		// accepted.
		BoxCollider collider = leaderMonsterMarkerPivot.collider as BoxCollider;
		
		if(collider != null)
		{
			// Align with the bounds in the z axis
			worldPos.z = leaderMonsterMarkerPivot.transform.position.z;
			
			// z was copied from the pivot, so only x and y decide the result, whatever depth the
			// caller's point had.
			return collider.bounds.Contains(worldPos);
		}
		
		return false;
	}
	
	// リーダーマーカープレースホルダを表示する
	public void ShowLeaderMonsterMarkerPlaceholder(bool animated = true)
	{
		if(leaderMonsterMarkerPlaceholder == null)
		{
			// Built on the first show and reused after that; it takes the prefab's own local scale
			// and position.
			leaderMonsterMarkerPlaceholder = GameObject.Instantiate(leaderMonsterMarkerPlaceholderPrefab) as GameObject;
			leaderMonsterMarkerPlaceholder.transform.parent = leaderMonsterMarkerPivot.transform;
			leaderMonsterMarkerPlaceholder.transform.localScale = leaderMonsterMarkerPlaceholderPrefab.transform.localScale;
			leaderMonsterMarkerPlaceholder.transform.localPosition = leaderMonsterMarkerPlaceholderPrefab.transform.localPosition;
			
			UIButtonMessage buttonMessage = leaderMonsterMarkerPlaceholder.GetComponent<UIButtonMessage>();
			
			if(buttonMessage != null)
			{
				// Sends the placeholder's button message to this slot rather than to the
				// placeholder itself.
				buttonMessage.target = gameObject;
			}
		}
		
		// Stop animation
		if(showingLeaderMonsterMarlerPlaceholderAnimation != null)
		{
			// Stopping a running hide fade matters: its completion callback would otherwise
			// deactivate the placeholder after this method has shown it.
			showingLeaderMonsterMarlerPlaceholderAnimation.Stop();
		}
		
		leaderMonsterMarkerPlaceholder.SetActive(true);

		// Re-enables presses, which HideLeaderMonsterMarkerPlaceholder turns off.
		leaderMonsterMarkerPlaceholder.collider.enabled = true;
		
		if(animated == true)
		{
			float duration = 0.15f;
			// Fades from 0.001 to full alpha over 0.15 s; the non-animated path sets full alpha at
			// once.
			showingLeaderMonsterMarlerPlaceholderAnimation = QUABERENActionNGUITweenColorAlphaRecursive.Action(leaderMonsterMarkerPlaceholder, duration, 0.001f, 1.0f).Play();
		}
		else
		{
			GameUIUtility.SetAlphaRecursively(leaderMonsterMarkerPlaceholder, 1.0f);
		}
	}
	
	// リーダーマーカープレースホルダを非表示にする
	public void HideLeaderMonsterMarkerPlaceholder(bool animated = true)
	{
		if(leaderMonsterMarkerPlaceholder == null)
		{
			// There is nothing to hide before the placeholder has ever been shown.
			return;
		}
		
		// Stop animation
		if(showingLeaderMonsterMarlerPlaceholderAnimation != null)
		{
			showingLeaderMonsterMarlerPlaceholderAnimation.Stop();
		}

		// Presses are disabled before the fade, so the fading placeholder cannot be pressed.
		leaderMonsterMarkerPlaceholder.collider.enabled = false;
		
		if(animated == true)
		{
			float duration = 0.15f;
			showingLeaderMonsterMarlerPlaceholderAnimation = QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(leaderMonsterMarkerPlaceholder, duration, 0.001f)
				.Play(
					() =>
					{
						// The placeholder is deactivated only after the 0.15 s fade to 0.001 alpha
						// finishes.
						leaderMonsterMarkerPlaceholder.SetActive(false);
					}
			);
		}
		else
		{
			leaderMonsterMarkerPlaceholder.SetActive(false);
		}
	}
	
	// リーダーマーカープレースホルダが押された
	void DidPressLeaderMonsterMarkerPlaceholder()
	{
		if(didPressLeaderMonsterMarkerPlaceholderDelegate != null)
		{
			didPressLeaderMonsterMarkerPlaceholderDelegate(this);
		}
	}

	// リーダーか設定
	public void SetIsLeader(bool isLeader)
	{
		this.isLeader = isLeader;
	}

	// リーダーか取得
	public bool IsLeader()
	{
		return isLeader;
	}
	
	public bool IsBot()
	{
		// Without a card, the slot is treated as not a bot.
		if(card != null)
		{
			return card.IsBot();
		}
		
		return false;
	}
	
	// 空か
	public bool IsEmpty()
	{
		// Without a card, the slot counts as empty; with one, the card decides.
		if(card != null)
		{
			return card.IsEmpty();
		}
		
		return true;
	}
	
	// クリアする
	public void Clear()
	{
		// Uses the same backward destroy loop as DetachLeaderMonsterMarker; leadership and
		// indicators are left as they are.
		for(int i = cardPivot.transform.childCount - 1; i >= 0; i--)
		{	
			GameObject.DestroyImmediate(cardPivot.transform.GetChild(i).gameObject);
		}

		card = null;
	}
	
	// ステータスインジケータを作る
	public void CreateStatusIndicator()
	{
		// Each call instantiates a new indicator under the slot, and the field keeps only the
		// newest one.
		GameObject indicator = GameObject.Instantiate(statusIndicatorPrefab) as GameObject;
		indicator.transform.parent = transform;
		indicator.transform.localScale = statusIndicatorPrefab.transform.localScale;
		indicator.transform.localPosition = statusIndicatorPrefab.transform.localPosition;
		statusIndicator = indicator.GetComponent<MonsterSlotStatusIndicator>();
		
		// New indicators start with every widget off until UpdateStatus finds a card to show.
		EnableStatusIndicator(false);
	}
	
	// ステータスインジケータを取得する
	public MonsterSlotStatusIndicator GetStatusIndicator()
	{
		return statusIndicator;
	}

	// パーティスロットのステータスを更新する
	public void SetStatus(int attack)
	{
		// Update status
		if(statusIndicator != null)
		{
			statusIndicator.SetStatus(attack);
		}
	}
	
	public void SetStatus(MonsterData monsterData)
	{
		// Update status
		if(statusIndicator != null)
		{
			statusIndicator.SetStatus(monsterData);
		}
	}

	// ステータスを更新する
	public void UpdateStatus()
	{
		if(statusIndicator != null)
		{
			// Status is shown only for a non-empty card that is not a bot; every other case,
			// including no card, hides it.
			if(card != null && card.IsEmpty() == false && card.IsBot() == false)
			{
				SetStatus(card.GetMonsterData());
				EnableStatusIndicator(true);
			}
			else
			{
				EnableStatusIndicator(false);
			}
		}
	}
	
	// ステータスインジケータを有効にする
	public void EnableStatusIndicator(bool isEnabled)
	{
		if(statusIndicator != null)
		{
			// Toggles each UIWidget, including those on inactive children, instead of deactivating
			// the indicator's GameObject.
			foreach(UIWidget widget in statusIndicator.GetComponentsInChildren<UIWidget>(true))
			{
				widget.enabled = isEnabled;
			}
		}
	}
	
	// 技ゲージを作る
	public MonsterSlotBoostIndicator CreateBoostIndicator()
	{
		// Created once; later calls return the existing indicator.
		if(boostIndicator == null)
		{
			GameObject indicator = GameObject.Instantiate(boostIndicatorPrefab) as GameObject;
			indicator.transform.parent = transform;
			indicator.transform.localScale = boostIndicatorPrefab.transform.localScale;
			indicator.transform.localPosition = boostIndicatorPrefab.transform.localPosition;
			indicator.transform.localEulerAngles = Vector3.zero;
			boostIndicator = indicator.GetComponent<MonsterSlotBoostIndicator>();
		}
		
		return boostIndicator;
	}
	
	// 技ゲージを有効にする
	public void EnableBoostIndicator()
	{
		if(boostIndicator != null)
		{
			boostIndicator.Enable();
		}
	}
	
	// 技ゲージを無効にする
	public void DisableBoostIndicator()
	{
		if(boostIndicator != null)
		{
			boostIndicator.Disable();
		}
	}
	
	// ブーストゲージの光を開始する
	public void StartBoostGaugeGlowing()
	{
		if(boostIndicator != null)
		{
			boostIndicator.StartBoostGaugeGlowing();
		}
	}
	
	// ブーストゲージの光を停止する
	public void StopBoostGaugeGlowing()
	{
		if(boostIndicator != null)
		{
			boostIndicator.StopBoostGaugeGlowing();
		}
	}
	
	// ブーストゲージを更新する
	public void SetBoostValue(int value, int maxValue, bool animated, Action didFinishDelegate = null)
	{
		if(boostIndicator != null)
		{
			// The indicator stores didFinishDelegate. When not animated, it calls the delegate at
			// once; otherwise SetSkillGauge on the next line calls it. Either way, as long as
			// skillGauge is assigned, the delegate runs before this method returns.
			boostIndicator.SetBoostValue(value, maxValue, animated, didFinishDelegate);
			// The ratio uses float division, so 3 of 4 gives 0.75; a maxValue of 0 yields Infinity
			// or NaN rather than an exception.
			boostIndicator.SetSkillGauge((float)value / maxValue);
		}
	}
	
	// スキルが何回使えるかの表示を変更する
	public void SetSkillStockCount(int value, int maxValue, bool withEffect)
	{
		if(boostIndicator != null)
		{
			boostIndicator.SetSkillStockCount(value, maxValue, withEffect);
		}
	}
	
	// おまけ攻撃インジケータを作る
	public void CreateAdditionalAttackIndicator()
	{
		// Each call makes a new instance, and the field keeps only the newest one.
		GameObject indicator = GameObject.Instantiate(additionalAttackIndicatorPrefab) as GameObject;
		indicator.transform.parent = transform;
		indicator.transform.localScale = additionalAttackIndicatorPrefab.transform.localScale;
		indicator.transform.localPosition = additionalAttackIndicatorPrefab.transform.localPosition;
		additionalAttackIndicator = indicator.GetComponent<AdditionalAttackIndicator>();
		
		// The indicator starts hidden, without animation.
		additionalAttackIndicator.Hide(false);
	}
	
	// おまけ攻撃インジケータを表示
	public void ShowAdditionalAttackIndicator(bool animated, float delay = 0.0f)
	{
		if(additionalAttackIndicator != null)
		{
			additionalAttackIndicator.Show(animated, delay);
		}
	}
	
	// おまけ攻撃インジケータを非表示
	public void HideAdditionalAttackIndicator(bool animated, float delay = 0.0f)
	{
		if(additionalAttackIndicator != null)
		{
			additionalAttackIndicator.Hide(animated, delay);
		}
	}
	
	// アクティブ時のアニメーションを開始する
	public void StartActiveAnimation()
	{
		// Stop current animation
		if(activeAnimation != null)
		{
			activeAnimation.Stop();
		}
		
		// One cycle scales x and y up to activeAnimationScale over half the duration and back to 1
		// over the other half. With the defaults, that is 0.5 s up to 1.1 and 0.5 s back down.
		activeAnimation = QUABERENActionSequential.Action(
			QUABERENActioniTween.Action(gameObject,
					"ScaleTo",
					new object[] {
						"time", activeAnimationDuration / 2.0f,
						"x", activeAnimationScale,
						"y", activeAnimationScale,
						"islocal", true,
						"easetype", iTween.EaseType.easeInSine
					}
			),
			QUABERENActioniTween.Action(gameObject,
					"ScaleTo",
					new object[] {
						"time", activeAnimationDuration / 2.0f,
						"x", 1.0f,
						"y", 1.0f,
						"islocal", true,
						"easetype", iTween.EaseType.easeOutSine
					}
			)
		).Play(() => {
			// Clearing the field before restarting keeps the new call from stopping the cycle that
			// just ended. The restart makes the pulse loop until StopActiveAnimation.
			activeAnimation = null;
			StartActiveAnimation();
		});
	}
	
	// アクティブ時のアニメーションを停止する
	public void StopActiveAnimation()
	{
		if(activeAnimation != null)
		{
			activeAnimation.Stop();
			activeAnimation = null;
		}
		
		// A stop in mid-pulse would leave a partial scale, so the scale is reset even when no
		// animation was running.
		transform.localScale = Vector3.one;
	}
	
	// 選択を可能にする
	public void SetSelectable()
	{
		isSelectable = true;
		// Both selectability setters also deselect, so didDeselectDelegate fires on every change
		// of selectability.
		Deselect();
	}
	
	// 選択を不可能にする
	public void SetUnselectable()
	{
		isSelectable = false;
		Deselect();
	}
	
	// 選択する
	public void Select()
	{
		// Select and Deselect set the flag and fire their delegate even when the slot is already
		// in that state.
		isSelected = true;
		
		if(didSelectDelegate != null)
		{
			didSelectDelegate(this);
		}
	}
	
	// 選択を解除する
	public void Deselect()
	{
		isSelected = false;
		
		if(didDeselectDelegate != null)
		{
			didDeselectDelegate(this);
		}
	}
	
	// 選択しているか
	public bool IsSelected()
	{
		return isSelected;
	}

	private void OnClick()
	{
		// 最後に触れたオブジェクトか確認する
		if(DialogController.GetInstance().IsLastClickedObject(gameObject) == false)
		{
			// Ignores the click unless DialogController reports this object as the last one
			// clicked.
			return;
		}
		
		// The click is replayed as a press and a release, so it goes through OnPress's toggle.
		OnPress(true);
		OnPress(false);
	}

	// ユーザが押下して離した
	private void OnPress(bool isDown)
	{
		// 離した
		if(isDown == false && isSelectable == true)
		{
			// Only a release on a selectable slot toggles the selection; presses down are ignored.
			if(isSelected == false)
			{
				Select();
			}
			else
			{
				Deselect();
			}
		}
	}
}
