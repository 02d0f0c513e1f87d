/*
 * Shows a health value as a row of stacked UI bars, each holding healthValuePerBar points, with an
 * optional label of the value. SetHealthValuePerBar must be called first; until then
 * SetHealthValue does nothing. Each SetHealthValue call compares the new value with
 * prevHealthValue and either sets bar widths at once, or builds an ABGActionSequential that tweens
 * the label and bars up on a gain or shows shrinking damage bars on a loss. Crossing
 * dangerThresholdRate starts or stops a looping color blink on the first bar and toggles the
 * Labyrinth dying effect. Bar widths are set through localScale.x, in the same units as barLength.
 */
using UnityEngine;
using System;

public class HealthIndicator : MonoBehaviour {

	[SerializeField] private UISprite[] bars;
	[SerializeField] private UISprite[] damageBars;	// 本体のbarより上に重なるように配置する
	[SerializeField] private float barLength = 476;	// 本体、damageBarsのWidthと同じ値を指定する
	[SerializeField] private float minBarLength = 2;	// 値が空になっても表示される本体のバー最小長さ、再生時に"Trim Border"に設定しているとその倍ほど表示が長くなる
	[SerializeField] private UnityEngine.Color[] barColors;		// 先頭から減る順に変更していける部分の色を設定する
	
	[SerializeField] private float recoverAnimationDelay = 0.3f;	// アニメーションで値が増えた時、何秒後から始めるか
	[SerializeField] private float recoverAnimationDuration = 1;	// アニメーションで値が増えた時、増加が何秒で終わるか、減るよりもどう再生も必ずこの時間で終わる
	[SerializeField] private float damageAnimationDelay = 0.3f;	// アニメーションで値が減った時、何秒後から始めるか
	[SerializeField] private float displayDamageBarsDuration = 0.3f;
	[SerializeField] private float damageAnimationDuration = 1;	// アニメーションで値が減った時、減少が何秒で終わるか
	[SerializeField] private float damageAnimationFinishDelay = 0;		// アニメーションで値が減った時、終了後何秒後の最後に処理を走らせるか
	
	[SerializeField] private float dangerThresholdRate = 0.2f;		// バーのどのくらいの割合以下になったら危険とするか
	[SerializeField] private float dangerBarAnimationInterval = 0.25f;	// 危機的状態の色の点滅間隔
	[SerializeField] private UILabel label;
	[SerializeField] private UnityEngine.Color[] dangerBarColors;	// 危機的状態の色の配色

	/// <summary>
	/// Stays 0 until SetHealthValuePerBar is called, and SetHealthValue returns at once while it is
	/// 0 or less.
	/// </summary>
	private int healthValuePerBar;	// バー1本当たりの値
	/// <summary>
	/// Start point for the direction and size of the next change; SetHealthValue overwrites it at
	/// the end of each call.
	/// </summary>
	private int prevHealthValue;		// 1つ前に指定した値

	// Use this for initialization
	private void Start () {
		Reset ();
	}

	/// <summary>
	/// Looks up the child named Pos as the object that is shown while a value is set and, with
	/// fadeOnFinish, hidden again; without that child nothing is shown or hidden.
	/// </summary>
	public void Reset() {
		if (transform.Find ("Pos") != null) {
			barsParent = transform.Find ("Pos").gameObject;
		}
		HideDamageBars ();
		
		if (fadeOnFinish && barsParent != null) {
			barsParent.SetActive (false);
		}
	}
	
	private ABGActionSequential barAnimation;
	private ABGActionSequential dangerBarAnimation;
	
	/// <summary>
	/// Either sequence may still be null if no value change or danger state was ever shown.
	/// </summary>
	private void OnDestroy() {
		if (barAnimation != null) {
			barAnimation.Stop();
		}
		if (dangerBarAnimation != null) {
			dangerBarAnimation.Stop();
		}
		DestroyImmediate(barAnimation);
		DestroyImmediate(dangerBarAnimation);
	}
	
	private void HideDamageBars () {
		for (int i = 0; i < damageBars.Length; ++i) {
			if (damageBars [i] != null) {
				damageBars [i].gameObject.SetActive (false);
			}
		}
	}

	/// <summary>
	/// Also sets the previous value to one full bar, so the first SetHealthValue call measures its
	/// change from a single full bar.
	/// </summary>
	public void SetHealthValuePerBar (int value) {
		healthValuePerBar = value;
		prevHealthValue = value;
	}
	
	private void SetHealthLabel (string labelText) {
		if (label != null) {
			label.text = labelText;
		}
	}

	public bool fadeOnFinish;
	public bool isHealthOnly;
	private GameObject barsParent;
	/// <summary>
	/// 左上の体力バーをマスターデータの処理に合わせた値の出し方に更新
	/// </summary>
	/// <param name="value">体力失ったらマイナス、など不具合な値が表示される</param>
	/// <param name="animated">体力減ってからのアニメ挟みたい時のみ</param>
	public void SetHealthValue (int value, bool animated = false, bool dontStartDamageAnimation = false, Action didFinishDelegate = null) {
		// Returning while healthValuePerBar is 0 or less also keeps the divisions and remainders
		// below from dividing by zero.
		if (healthValuePerBar <= 0 || (prevHealthValue <= 0 && value == 0) /*クパー戦に入る前の表示が「04/00」となる*/) {
			return;
		}
		if (value < 0) {
			value = 0;
		}
		if (barsParent != null) {
			barsParent.SetActive (true);
		}

		// Example with healthValuePerBar 100 and barLength 476: value 250 gives barNum 2 and
		// amountPerBar 476 * 50 / 100 = 238; value 200 gives barNum 2 with amountPerBar 0.
		int barNum = (int)Mathf.Floor (value / healthValuePerBar);
		float amountPerBar = barLength * (value % healthValuePerBar) / healthValuePerBar;
		// An earlier sequence is stopped and the label and bars jump to the new value before any
		// new sequence is built.
		if (barAnimation != null) {
			barAnimation.Stop ();
			if (!isHealthOnly) {
				SetHealthLabel (string.Format("{0}/{1}", value, healthValuePerBar));
			} else {
				SetHealthLabel (string.Format("{0}", value));
			}
			for (int i = 0; i < bars.Length; ++i) {
				if (bars [i] != null) {
					if (i <= barNum) {
						bars[i].gameObject.SetActive(true);
						if (i == barNum) {
							bars [i].transform.localScale = new Vector3 (amountPerBar, bars[i].transform.localScale.y, bars[i].transform.localScale.z);
						} else {
							bars [i].transform.localScale = new Vector3 (barLength, bars[i].transform.localScale.y, bars[i].transform.localScale.z);
						}
					} else {
						bars [i].gameObject.SetActive(false);
					}
				}
			}
		}

		if (value < 0) {
			value = 0;
		}
		
		int valueMovement = value - prevHealthValue;
		int prevBarNum = (int)Mathf.Floor(prevHealthValue / healthValuePerBar);
		// Keeps a small positive value visible: with healthValuePerBar 1000 and barLength 476,
		// value 3 gives 1.428, raised to minBarLength 2. The jump above already used the unraised
		// width.
		if (value > 0 && barNum == 0) {
			amountPerBar = Mathf.Max(amountPerBar, minBarLength);
		}
		if (animated) {
			// Gain: after recoverAnimationDelay the label counts up through OnUpdateHealthValue
			// while barScaleAnimation fills bars one after another from prevBarNum to barNum.
			if (valueMovement > 0) {
				HideDamageBars();
				barAnimation = ABGActionSequential.Action();
				ABGActionSequential barScaleAnimation = ABGActionSequential.Action();
				barAnimation.AddAction (new ABGAction[] {
					ABGActionDelay.Action(recoverAnimationDelay),
					ABGActionSet.Action(new ABGAction[] {
						ABGActioniTween.Action(this.gameObject, "ValueTo", new object[] {
							"time", recoverAnimationDuration,
							"from", (float)prevHealthValue, "to", (float)value, 
							"onupdatetarget", this.gameObject, "onupdate", "OnUpdateHealthValue"}),
						barScaleAnimation
					})
				});
				for (int i = prevBarNum; i <= barNum; ++i) {
					if (i > bars.Length - 1) {
						continue;
					}
					// barValue is the fill the bar ends at and valueAmount the health it gains;
					// each tween time is that share of valueMovement, so the times add to
					// recoverAnimationDuration. Example with 100 per bar, 50 to 230: bar 0 gains
					// 50 and ends full, bar 1 gains 100, bar 2 gains 30 and ends at 30; times are
					// 50/180, 100/180 and 30/180 of the duration.
					float barValue = (barNum == prevBarNum || i == barNum ? value % healthValuePerBar : healthValuePerBar);
					float valueAmount = barNum == prevBarNum ? valueMovement : i == barNum ? value % healthValuePerBar : i == prevBarNum ? healthValuePerBar - prevHealthValue % healthValuePerBar : healthValuePerBar;
					float delayTime = recoverAnimationDuration * valueAmount / valueMovement;
					if (valueAmount == 0 || bars[i] == null) {
						continue;
					}
					
					bars[i].gameObject.SetActive(true);
					
					// Bars above the starting bar were empty before, so they grow from zero width.
					if (i > prevBarNum) {
						bars[i].transform.localScale = new Vector3(0, bars[i].transform.localScale.y, bars[i].transform.localScale.z);
					}
					
					iTween.EaseType easeType = (i == barNum ? iTween.EaseType.easeOutQuad : iTween.EaseType.easeOutSine);
					barScaleAnimation.AddAction (new ABGAction[] {
						ABGActioniTween.Action(bars[i].gameObject, "ScaleTo", new object[] {
							"time", delayTime,
							"x", barLength * barValue / healthValuePerBar,
							"islocal", true,
							"easetype", easeType}
						)});
				}
			} else if (valueMovement < 0) {
				// Loss: after damageAnimationDelay the label jumps to the new value, bars jump to
				// their new widths, and damage bars over the lost part stay for
				// displayDamageBarsDuration before shrinking to zero one by one from the top bar
				// down.
				barAnimation = ABGActionSequential.Action();
				ABGActionSet damageAnimations = ABGActionSet.Action();
				ABGActionSequential damageScaleAnimation = ABGActionSequential.Action();
				barAnimation.AddAction (new ABGAction[] {
					ABGActionDelay.Action(damageAnimationDelay),
					ABGActionMethod.Action(() => {
						if (!isHealthOnly) {
							SetHealthLabel (string.Format("{0}/{1}", value, healthValuePerBar));
						} else {
							SetHealthLabel (string.Format("{0}", value));
						}
					}),
					damageAnimations,
					ABGActionDelay.Action(displayDamageBarsDuration)
				});
				
				for (int i = prevBarNum; i >= barNum; --i) {
					if (i < 0 || i > bars.Length - 1 || bars[i] == null) {
						continue;
					}
					if (i == barNum) {
						damageAnimations.AddAction(new ABGAction[] {
							ABGActionActivate.Action(bars[i].gameObject, true),
							ABGActioniTween.Action(bars[i].gameObject, "ScaleTo", new object[] {
								"time", 0f,
								"x", amountPerBar,
								"islocal", true
							})
						});
					} else {
						damageAnimations.AddAction(new ABGAction[] {
							ABGActionActivate.Action(bars[i].gameObject, false)
						});
					}
					// barValue is where the damage bar starts, at the end of the remaining fill,
					// and valueAmount is the health this bar lost, with times shared out of
					// damageAnimationDuration. Example with 100 per bar and barLength 476, 80 to
					// 30: one bar, damage bar at x 142.8 with width 238, shrinking over the whole
					// duration.
					float barValue = (barNum == prevBarNum || i == barNum) ? amountPerBar : 0;
					float valueAmount = barNum == prevBarNum ? -valueMovement : i == barNum ? healthValuePerBar - value % healthValuePerBar : i == prevBarNum ? prevHealthValue % healthValuePerBar : healthValuePerBar;
					float delayTime = damageAnimationDuration * valueAmount / -valueMovement;

					// A bar that lost nothing gets no damage bar, as with the top bar when the old
					// value was an exact multiple of healthValuePerBar.
					if (Mathf.Approximately(valueAmount, 0)) {
						damageBars[i].gameObject.SetActive(false);
						continue;
					} else {
						damageAnimations.AddAction(new ABGAction[] {
							ABGActionActivate.Action(damageBars[i].gameObject, true)
						});
						// Position and width are set now, while the damage bar is only switched on
						// when damageAnimations runs after the delay.
						damageBars[i].transform.localPosition = new Vector3(barValue, damageBars[i].transform.localPosition.y, damageBars[i].transform.localPosition.z);
						damageBars [i].transform.localScale = new Vector3 (barLength * valueAmount / healthValuePerBar, damageBars[i].transform.localScale.y, damageBars[i].transform.localScale.z);
						iTween.EaseType easeType = (i == barNum ? iTween.EaseType.easeOutQuad : iTween.EaseType.easeOutSine);
						damageScaleAnimation.AddAction (new ABGAction[] {
							ABGActioniTween.Action(damageBars [i].gameObject, "ScaleTo", new object[] {
								"time", delayTime,
								"x", 0f,
								"islocal", true,
								"easetype", easeType
							})});
					}
				}
				// With dontStartDamageAnimation the damage bars stay at full width and are not
				// hidden when the sequence ends.
				if (!dontStartDamageAnimation) {
					barAnimation.AddAction(new ABGAction[] {
						damageScaleAnimation
					});
				}
				barAnimation.AddAction (new ABGAction[] {
					ABGActionDelay.Action(damageAnimationFinishDelay)
				});
			}
			if (barAnimation != null) {
				// On completion didFinishDelegate runs and, with fadeOnFinish, the bars are hidden
				// again.
				barAnimation.Play (() => {
					if (!dontStartDamageAnimation) {
						HideDamageBars();
					}
					if (didFinishDelegate != null) {
						didFinishDelegate();
					}
					if (fadeOnFinish && barsParent != null) {
						barsParent.SetActive(false);
					}
				});
			} else {
				// Without a sequence the delegate and fade run right away.
				if (didFinishDelegate != null) {
					didFinishDelegate();
				}
				if (fadeOnFinish && barsParent != null) {
					barsParent.SetActive(false);
				}
			}
		} else {
			// Without animation everything is set at once and damage bars left from an earlier
			// call are hidden.
			HideDamageBars ();
			if (!isHealthOnly) {
				SetHealthLabel (string.Format("{0}/{1}", value, healthValuePerBar));
			} else {
				SetHealthLabel (string.Format("{0}", value));
			}
			for (int i = 0; i < bars.Length; ++i) {
				if (bars [i] != null) {
					if (i <= barNum) {
						bars[i].gameObject.SetActive(true);
						if (i == barNum) {
							bars [i].transform.localScale = new Vector3 (amountPerBar, bars[i].transform.localScale.y, bars[i].transform.localScale.z);
						} else {
							bars [i].transform.localScale = new Vector3 (barLength, bars[i].transform.localScale.y, bars[i].transform.localScale.z);
						}
					} else {
						bars [i].gameObject.SetActive(false);
					}
				}
			}
		}
		
		// Danger state changes only when the ratio value / healthValuePerBar crosses
		// dangerThresholdRate; with 0.2 and 100 per bar, 30 to 15 starts the blink, 15 to 40 stops
		// it, 15 to 10 does nothing. Entering also needs the value on the first bar.
		if (barNum == 0 && (float)value / (float)healthValuePerBar <= dangerThresholdRate && (float)prevHealthValue / (float)healthValuePerBar > dangerThresholdRate) {
			StartDangerBarAnimation();
			// The dying effect is only turned on for a non-enemy indicator outside PvP and before
			// victory; turning it off skips the victory check.
			if (!Labyrinth.GetInstance().IsPvp() && GetComponent<EnemyHealthIndicator>() == null && !Labyrinth.GetInstance().mbVictory) {
				Labyrinth.GetInstance ().mDyingEffect.SetActive (true);
			}
		} else if ((float)value / (float)healthValuePerBar > dangerThresholdRate && (float)prevHealthValue / (float)healthValuePerBar <= dangerThresholdRate) {
			StopDangerBarAnimation();
			if (!Labyrinth.GetInstance().IsPvp() && GetComponent<EnemyHealthIndicator>() == null) {
				Labyrinth.GetInstance ().mDyingEffect.SetActive (false);
			}
		}
		// A loss set with dontStartDamageAnimation leaves prevHealthValue unchanged, so a later
		// call measures its change from the older value.
		if (valueMovement < 0 && dontStartDamageAnimation) {
		} else {
			prevHealthValue = value;
		}
	}
	
	/// <summary>
	/// Receives the tweened float from the ValueTo tween; the {0:0} format rounds it to a whole
	/// number for the label.
	/// </summary>
	private void OnUpdateHealthValue (float value) {
		string healthString = isHealthOnly ? "{0:0}" : "{0:0}/{1}";
		SetHealthLabel (string.Format(healthString, value, healthValuePerBar));
	}
	
	/// <summary>
	/// Blinks bar 0 from dangerBarColors[0] to dangerBarColors[1] and back, half the interval each
	/// way, then restarts itself from the completion callback, so it repeats until stopped.
	/// dangerBarColors needs at least two entries.
	/// </summary>
	private void StartDangerBarAnimation () {
		if (dangerBarAnimation != null) {
			dangerBarAnimation.Stop ();
		}
		if (bars[0] == null) {
			return;
		}
		dangerBarAnimation = ABGActionSequential.Action (
		new ABGAction[] {
			ABGActionNGUITweenColor.Action(bars[0].gameObject, dangerBarAnimationInterval / 2.0f, dangerBarColors[0], dangerBarColors[1]),
			ABGActionNGUITweenColor.Action(bars[0].gameObject, dangerBarAnimationInterval / 2.0f, dangerBarColors[1], dangerBarColors[0])
		});
		dangerBarAnimation.Play (StartDangerBarAnimation);
	}
	
	private void StopDangerBarAnimation () {
		if (dangerBarAnimation != null) {
			dangerBarAnimation.Stop ();
		}
		if (bars[0] == null) {
			return;
		}
		// Removes the ABGTweenColor component found on bar 0 before its color is restored.
		if (bars[0].gameObject.GetComponent<ABGTweenColor>() != null) {
			DestroyImmediate(bars[0].gameObject.GetComponent<ABGTweenColor>());
		}
		// After 0.01 s bar 0 gets barColors[0] back, through UITiledSprite when present, otherwise
		// UISprite.
		ABGActionDelay.Action (0.01f).Play (() => {
			if (bars[0].gameObject.GetComponent<UITiledSprite>() != null) {
				bars[0].gameObject.GetComponent<UITiledSprite>().color = barColors[0];
			} else {
				bars[0].gameObject.GetComponent<UISprite>().color = barColors[0];
			}
		});
	}
}
