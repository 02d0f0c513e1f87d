/*
 * Shows a one-shot floating attack multiplier, such as 1.5 shown as "x1.5", in the element's
 * color. After a delay it fades the content in, holds it, then fades it out while moving it from
 * the begin offset to the end offset. When that finishes it destroys its own GameObject. Only one
 * animation is kept in showingAnimation, and both a repeated Show and OnDestroy stop it first.
 */
using UnityEngine;
using System;

public class AttackRatioIndicator : MonoBehaviour 
{
	// アニメーションの開始位置オフセット
	[SerializeField]
	Vector3 showingBeginOffset = new Vector3(0.0f, -30.0f, 0.0f);
	
	// アニメーションの終了位置オフセット
	[SerializeField]
	Vector3 showingEndOffset = new Vector3(0.0f, 30.0f, 0.0f);

	// テキストを表示するまでの遅延
	[SerializeField]
	float showingAnimationDelay = 0.3f;

	// テキストを表示するアニメーションの継続時間
	[SerializeField]
	float showingAnimationDuration = 0.3f;

	// テキストを表示しつづける継続時間
	[SerializeField]
	float showingDuration = 1.0f;
	
	// コンテンツ
	[SerializeField]
	GameObject content;
	
	// ラベル
	[SerializeField]
	UILabel label;
	
	// 表示アニメーション
	QUABERENAction showingAnimation;

	void Start () 
	{
	}
	
	void Update () 
	{
	}

	// 破壊された時
	void OnDestroy()
	{
		// 表示アニメーションを停止する
		if(showingAnimation != null)
		{
			showingAnimation.Stop();
		}
	}
	
	// 表示する
	public void Show(float attackRatio, Element element)
	{
		// アニメーションを停止する
		if(showingAnimation != null)
		{
			showingAnimation.Stop();
		}
		
		// おまけ攻撃の確認
		label.text = string.Format("x{0:0.0}", attackRatio);
		label.color = MonsterManager.GetColorForElement(element);
		
		// Prepare
		content.transform.localPosition = showingBeginOffset;
		// Hides the content until the delayed fade-in, which starts from the same 0.001 alpha.
		GameUIUtility.SetAlphaRecursively(content, 0.001f);
		
		// The move lasts showingAnimationDuration * 2 + showingDuration, the same as fade-in, hold
		// and fade-out together: 0.3 + 1.0 + 0.3 = 1.6 s with the defaults.
		showingAnimation = QUABERENActionSequential.Action(
			QUABERENActionDelay.Action(showingAnimationDelay),
			QUABERENActionSet.Action(
				QUABERENActionSequential.Action(
					QUABERENActionNGUITweenColorAlphaRecursive.Action(
						content,
						showingAnimationDuration,
						0.001f,
						1.0f
					),
					QUABERENActionDelay.Action(showingDuration),
					QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(
						content,
						showingAnimationDuration,
						0.001f
					)
				),
				QUABERENActioniTween.Action(
					content,
					"MoveTo",
					new object[]
					{
						"time", showingAnimationDuration * 2 + showingDuration,
						"position", showingEndOffset,
						"islocal", true,
						"easetype", iTween.EaseType.linear
					}
				)
			)
		).Play(() => {
			showingAnimation = null;
			// The field is cleared first, so OnDestroy finds no animation to stop.
			Destroy(gameObject);
		});
	}
	
}
