/*
 * Drives a slot's gauge display: a cost counter, a fill bar that tweens up as skill stock rises, a
 * stock-count sprite, a pulsing glow and a one-shot absorbing effect. SetBoostValue stores a
 * finish delegate that DidSetBoostValue runs at most once, whether it is reached from
 * SetBoostValue itself or from SetSkillGauge. While isBoostGaugeGlowing is set, Update starts a
 * glow pulse on each whole second that is a multiple of the interval. Disable saves that flag and
 * Enable restores it.
 */
using System;
using System.Collections;
using UnityEngine;

/**
 * モンスタースロットの資格ゲージに対するコンポーネント
 * 技ゲージの上げ下げや、光るアニメーションを司る
 * 
 */
public class MonsterSlotBoostIndicator : MonoBehaviour
{
	[SerializeField] float boostGaugeGlowingAnimationInterval = 2;
	[SerializeField] float absorbingEffectDelay = 0.1f;

	[SerializeField] GameObject boostGaugeGlow;
	[SerializeField] ParticleSystem boostGaugeGlowEffect;
	
	// ブーストゲージ光るアニメーション
	QUABERENAction boostGaugeGlowingAnimation;

	// ブーストゲージが光っているか
	bool isBoostGaugeGlowing;

	// ブーストゲージが光っているかを退避しておくもの
	bool savedIsBoostGaugeGlowing;

	// ブースト光のための時間保持
	int boostGaugeGlowingTime;

	// 吸われるエフェクトの根っこ
	[SerializeField] GameObject absorbingEffectPivot;

	// 吸われるエフェクトのprefabのひな形
	[SerializeField] GameObject absorbingEffectPrefab;

	// スキルゲージ
	[SerializeField] GameObject skillGauge;
	// スキルゲージの数値表示
	[SerializeField] UISprite skillStockCountSprite;
	// スキルゲージの数値表示の背景
	[SerializeField] UISprite skillStockCountBG;
	// コスト表示
	[SerializeField] UILabel counter;
	// コスト表示の背景
	[SerializeField] UISprite counterBGSprite;

	// Action for SetBoostValue
	Action didSetBoostValueDelegate;

	void Start()
	{
		// ゲージを下に
		UIFilledSprite sp = skillGauge.transform.Find("Bar").GetComponent<UIFilledSprite>();
		// Starts the bar almost empty until SetSkillStockCount tweens it.
		sp.fillAmount = 0.01f;
	}
	void Update()
	{
		// ブーストが光っているかどうか
		if (isBoostGaugeGlowing) {
			// Counts whole seconds of game time; boostGaugeGlowingTime keeps the pulse from firing
			// again on later frames of the same second.
			int time = (int)Mathf.Floor (Time.time);

			// ブーストのアニメーション周期になったらアニメーションを実行する
			if (time != boostGaugeGlowingTime && time % boostGaugeGlowingAnimationInterval == 0) {
				// With the default interval of 2, a pulse starts at seconds 2, 4, 6 and so on. The
				// modulo is taken in float, so an interval of 1.5 fires only at 3, 6, 9 and so on.
				PlayBoostGaugeGlowingAnimation ();
				boostGaugeGlowingTime = time;
			}
		}
	}

	// フィールド（？）にキャラ出してゲージ見える状態にする
	public void Enable ()
	{
		skillGauge.SetActive (true);

		// ブーストゲージが光っていたなら
		if (savedIsBoostGaugeGlowing) {
			// Restores a glow saved by Disable once, then clears the saved flag.
			StartBoostGaugeGlowing ();
			savedIsBoostGaugeGlowing = false;
		}
	}

	public void Disable ()
	{
		// The flag is saved before StopBoostGaugeGlowing clears isBoostGaugeGlowing, so the order
		// of these two lines matters.
		savedIsBoostGaugeGlowing = isBoostGaugeGlowing;

		StopBoostGaugeGlowing ();

		boostGaugeGlow.SetActive (false);
		boostGaugeGlowEffect.gameObject.SetActive (false);

		skillGauge.SetActive (false);
	}

	/**
	 * 画面の下で使われるっぽい
	 * スキル使えるようになった時に、キラッキラするエフェクト？の処理
	 */
	public void SetBoostValue(int value, int maxValue, bool animated, Action didFinishDelegate = null)
	{
		didSetBoostValueDelegate = didFinishDelegate;

		// Shows the remaining cost: maxValue 5 with value 2 shows 3. A full gauge (value 5) shows
		// 5 rather than 0, and a negative value hides the counter and its background.
		int counterVal = maxValue - value;

		// 表示数値をコスト用に
		if (value < 0)
		{
			counter.enabled = false;
			counterBGSprite.enabled = false;
		}
		else if (counterVal != 0)
		{
			counter.text = counterVal.ToString();
			counter.enabled = true;
			counterBGSprite.enabled = true;
		}
		else
		{	// valueとmaxが一緒（技ゲージ消化）
			counter.text = maxValue.ToString();
			counter.enabled = true;
			counterBGSprite.enabled = true;
		}

		// ゲージ貯まるアニメーション
		if (animated)
		{
			// The coroutine never calls DidSetBoostValue, so in this branch the stored delegate
			// waits for SetSkillGauge.
			StartCoroutine(CreateAbsorbingEffect());
		}
		else
		{
			DidSetBoostValue();
		}
	}

	// カウンターの名前をセット
	public void SetSkillCounterName(string name)
	{
		// Renames the counter label's GameObject.
		counter.name = name;
	}

	// カウンターの名前取得
	public string GetSkillCounterName()
	{
		return counter.name;
	}

	// 下ゲージの量を設定
	public void SetSkillGauge(float inPercent)
	{
		// ゲージオブジェクトがない時
		if (skillGauge == null)
		{
			return;
		}

		// ゲージの量を取得
		UIFilledSprite sp = skillGauge.transform.Find("Bar").GetComponent<UIFilledSprite>();

		// 入ってきた量がゲージの量より大きいか小さいかで条件分岐
		if (inPercent < sp.fillAmount)
		{
			//減る時
			DidSetBoostValue ();
		}
		else
		{
			//増える時
			if(gameObject.GetComponent<iTween> () != null)
			{
				// Removes the iTween component that SetSkillStockCount's ValueTo adds to this
				// object, ending a fill tween still in progress.
				GameObject.DestroyImmediate(gameObject.GetComponent<iTween> ());
			}

			// Both branches report completion; the fill amount itself is not changed here.
			DidSetBoostValue ();
		}
	}

	// ゲージの比率を書き換え
	private void UpdateSkillGauge(float val)
	{
		// Called by name through iTween's onupdate in SetSkillStockCount, so renaming this method
		// breaks the fill tween.
		if (skillGauge == null)
		{
			return;
		}
		UIFilledSprite sp = skillGauge.transform.Find("Bar").GetComponent<UIFilledSprite>();
		sp.fillAmount = val;
	}

	// ゲージを減らす終わるのを知らせる処理が動く
	private void DidSetBoostValue()
	{
		if (didSetBoostValueDelegate != null)
		{
			didSetBoostValueDelegate();
			// Cleared after the call, so each stored delegate runs at most once.
			didSetBoostValueDelegate = null;
		}
	}

	// ブーストが光る
	public void StartBoostGaugeGlowing()
	{
		// ブーストオン
		boostGaugeGlow.SetActive(true);

		// ブーストが光っている
		isBoostGaugeGlowing = true;

		// 色をセットする
		GameUIUtility.SetAlphaRecursively(boostGaugeGlow, 0.0f);
	}

	// ブーストが光ってるアニメーション再生
	private void PlayBoostGaugeGlowingAnimation()
	{
		if (boostGaugeGlowingAnimation != null) {
			boostGaugeGlowingAnimation.Stop ();
			boostGaugeGlowingAnimation = null;
		}
		
		// One pulse fades in and grows to 1.05 in 0.25 s, then fades out and shrinks back over the
		// interval minus 0.25 (1.75 s by default). The pulse therefore fills the time until the
		// next one.
		float duration = 0.25f;
		float scale = 1.05f;

		/**
		 * 画面下に出てくる光るやつのやつのアニメーション処理
		 */
		boostGaugeGlowingAnimation = QUABERENActionSequential.Action (
			QUABERENActionSet.Action (
				QUABERENActionNGUITweenColorAlphaRecursive.ActionTo (boostGaugeGlow, duration, 1.0f, UITweener.Method.EaseIn),
				QUABERENActioniTween.Action (
					boostGaugeGlow,
					"ScaleTo",
					new object[] {
						"time", duration,
						"x", scale,
						"y", scale,
						"islocal", true,
						"easetype", iTween.EaseType.easeInSine
					})
			),
			QUABERENActionSet.Action (
				QUABERENActionNGUITweenColorAlphaRecursive.ActionTo (boostGaugeGlow, boostGaugeGlowingAnimationInterval - duration, 0.0f, UITweener.Method.EaseOut),
				QUABERENActioniTween.Action (
					boostGaugeGlow,
					"ScaleTo",
					new object[] {
						"time", boostGaugeGlowingAnimationInterval - duration,
						"x", 1.0f,
						"y", 1.0f,
						"islocal", true,
						"easetype", iTween.EaseType.easeOutSine
					})
			)
		);
		
		boostGaugeGlowingAnimation.Play(() => {
			boostGaugeGlowingAnimation = null;
		});
	}

	// 下ゲージが光るのをやめる処理
	public void StopBoostGaugeGlowing()
	{
		// ブーストオフ
		boostGaugeGlow.SetActive(false);

		// ブーストが光ってない
		isBoostGaugeGlowing = false;

		// アニメーション削除
		if (boostGaugeGlowingAnimation != null)
		{
			boostGaugeGlowingAnimation.Stop ();
			boostGaugeGlowingAnimation = null;
		}
	}

	// ゲージが貯まるアニメーションを再生
	private IEnumerator CreateAbsorbingEffect()
	{
		// nullの時の処理
		if (absorbingEffectPrefab == null)
		{
			yield return false;
		}

		// Waits absorbingEffectDelay (0.1 s by default) before spawning the effect under
		// absorbingEffectPivot.
		yield return new WaitForSeconds (absorbingEffectDelay);

		GameObject obj = GameObject.Instantiate (absorbingEffectPrefab) as GameObject;
		obj.transform.parent = absorbingEffectPivot.transform;
		obj.transform.localPosition = absorbingEffectPrefab.transform.localPosition;
		obj.transform.localScale = absorbingEffectPrefab.transform.localScale;
		
		SsSprite sprite = obj.GetComponent<SsSprite>();

		// ドット絵表示設定
		if (sprite)
		{
			// The spawned effect destroys itself when its sprite animation ends; one without an
			// SsSprite stays.
			sprite.AnimationFinished = (SsSprite sender) => 
			{
				GameObject.Destroy (sender.gameObject);
			};
		}
	}

	// スキルゲージの数値表示の切替
	public void SetSkillStockCount(int value, int maxValue, bool withEffect)
	{
		// 点灯が1つ以上の時
		if (value > 0)
		{
			skillStockCountBG.enabled = true;
			skillStockCountSprite.enabled = true;
			// Picks a sprite for the count; value 2 uses "SkillCharge_2".
			skillStockCountSprite.spriteName = string.Format ("SkillCharge_{0}", value);
		}
		else
		{	// 点灯が0個の時
			skillStockCountBG.enabled = false;
			skillStockCountSprite.enabled = false;
		}

		// 1つ以上点灯で光るアニメーションを開始したりしている
		// 点灯が1つ以上の時
		if (value >= 1)
		{
			// The bar tweens over 1 s from the previous stock level to the current one; value 2
			// with maxValue 3 goes from 0.333 to 0.667.
			float from = ((float)(value - 1) / maxValue);
			float to = ((float)(value) / maxValue);

			iTween.ValueTo(gameObject, iTween.Hash (
				"from", from,
				"to", to,
				"easetype", iTween.EaseType.easeOutQuint,
				"time", 1.0f,
				"onupdate", "UpdateSkillGauge"
			));

			// エフェクト
			if (withEffect)
			{
				// サウンド
				if (AudioManager.GetInstance())
					AudioManager.GetInstance().PlaySE("SkillReady", 1.0f, 1.0f, 0.0f, 0.0f);

				// アニメ
				boostGaugeGlowEffect.gameObject.SetActive(true);
				// The sound and particle burst play only when withEffect is set, and the sound is
				// skipped when there is no AudioManager.
				boostGaugeGlowEffect.Play();
			}

			// 光ってない時
			if (isBoostGaugeGlowing == false)
			{
				// Any stock of one or more keeps the glow on.
				StartBoostGaugeGlowing();
			}
		}
		// 点灯ゼロで光るのを停止
		else if (isBoostGaugeGlowing)
		{
			// Zero stock turns the glow off.
			StopBoostGaugeGlowing();
		}
	}
}
