/*
 * Shows an attack value as a sprite and a label laid out side by side and centered. It can also
 * move itself to a world position, optionally with a tween that reports completion. For example, a
 * sprite 20 wide and a label rendering 30 wide give a total of 50. That puts the sprite's center
 * at -15 and the label's at 10, so the pair spans -25 to 25.
 */
using UnityEngine;
using System;

public class MonsterSlotStatusIndicator : MonoBehaviour
{
	//アタック部分のスプライト
	[SerializeField] UISprite attackSprite;
	//アタック値
	[SerializeField] UILabel attackLabel;
	//バックグラウンド
	[SerializeField] UISprite bgSprite;
	
	// 動きのアニメーション
	QUABERENAction movingAnimation;
	
	void Start()
	{	
	}
	
	void Update()
	{
	}
	
	//パーティスロットのステータスセット部分
	public void SetStatus(int attack)
	{
		//アタック力を入れる
		attackLabel.text = string.Format("{0}", attack);
		//スプライトとラベルのスケールを取得
		float width = attackSprite.transform.localScale.x + attackLabel.relativeSize.x * attackLabel.transform.localScale.x;
		//スプライトのローカルポジションを左寄せにする
		attackSprite.transform.localPosition = new Vector3(-width / 2.0f + attackSprite.transform.localScale.x / 2.0f, attackSprite.transform.localPosition.y, attackSprite.transform.localPosition.z);
		//アタック力の数値を右寄せにする
		attackLabel.transform.localPosition = new Vector3(width / 2.0f - attackLabel.relativeSize.x * attackLabel.transform.localScale.x / 2.0f, attackLabel.transform.localPosition.y, attackLabel.transform.localPosition.z);
	}

	/// <summary>
	/// Takes the attack from monsterData.GetAttack(-1, true) and lays it out like the int overload.
	/// </summary>
	public void SetStatus(MonsterData monsterData)
	{
		SetStatus(monsterData.GetAttack(-1, true));
	}

	// 座標を設定する
	public void SetPosition(Vector3 worldPos, bool animated = true, Action didFinishDelegate = null)
	{
		// アニメーションを歩止めする
		if(movingAnimation != null)
		{
			// A new move replaces one in progress.
			movingAnimation.Stop();
			movingAnimation = null;
		}

		if(animated == true)
		{
			float duration = 0.3f;
			// Tweens only x and y in world space over 0.3 s.
			movingAnimation = 
			QUABERENActioniTween.Action(gameObject,
					"MoveTo",
					new object[]
					{
						"time", duration,
						"x", worldPos.x,
						"y", worldPos.y,
						"islocal", false,
						"easetype", iTween.EaseType.easeOutQuint
					}
			).Play(() => {
				movingAnimation = null;
				// Snaps the full position, including z, once the tween ends.
				transform.position = worldPos;
				
				if(didFinishDelegate != null)
				{
					didFinishDelegate();
				}
			});
		}
		else
		{
			// This immediate path does not call didFinishDelegate.
			transform.position = worldPos;
		}
	}
}
