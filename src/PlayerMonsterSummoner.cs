/*
 * Plays the summon animation for a player monster's attack. Particles start at the first cage
 * slot, a sprite with the monster's texture is created, and it scales and fades in while moving
 * from the ring to a random spot near the target. A receiver is then told through SendMessage, an
 * attack effect is shown on the current target, and the sprite fades out and is destroyed. One
 * shared instance is registered in Awake and cleared in OnDestroy. iTween calls
 * DidEndFadeInAnimation and DidFadeOut by name. On a double attack, the first hit's sprite is kept
 * and reused for the second hit, which goes straight to the post-fade-in step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerMonsterSummoner : MonoBehaviour
{
	/// <summary>
	/// 召喚サークルから出てくるやつの画像
	/// </summary>
	public GameObject summonedSprite;

	/// <summary>
	/// リングから出てくる奴のセット
	/// </summary>
	public GameObject ringPivot;

    /// <summary>
    /// The texture on the current sprite, kept in a field so the load callback can size it once
    /// loading finishes.
    /// </summary>
    private UITextureWithURL currentTexture;

	// The sprite made for the current attack, reused on a double attack's second hit.
	private GameObject currentSprite;

	///
	/// 召喚演出完了を通知するイベントの送信先
	/// 
	GameObject eventReciever = null;
	
	///
	/// 召喚演出完了を通知するイベントのコールバックメソッド名
	/// 
	string callBack;
	
	// Wanderer battle scene 対応
	private static PlayerMonsterSummoner sharedInstance;

	// 攻撃側の属性を保存（状態異常中なのか、等）
	private Monster   currentAttackMonster;
	/// <summary>
	/// Attack state captured on the first hit and reused through the animation, including a double
	/// attack's second hit.
	/// </summary>
	private Enemy     currentTargetEnemy;
	private Element   currentAttackElement;

	/// <summary>
	/// Fade-in times are multiplied by speed, and fade-out and wait times by speed as well.
	/// </summary>
	public float fadeInDelay   = 0.3f;
	public float fadeInDuration = 0.5f;
	public float fadeOutDuration = 0.5f;
	public float waitTime      = 1.0f;
	
	public float appearScale   = 0.8f;
	public float fadeOutScale  = 1.5f;
	
	/// <summary>
	/// Changes during a summon: it is 0.8 for the fade-in and reset to 1 in Wait.
	/// </summary>
	public float speed = 1.0f;
	public float speedRatio = 0.15f;

	/**************************************************
	 * Public Functions
	 **************************************************/
	// Wanderer battle scene 対応
	public static PlayerMonsterSummoner GetInstance()
	{
		return sharedInstance;
	}
	
	// Methods:

	// Wanderer battle scene 対応
	void Awake()
	{
		sharedInstance = this;
	}
	
	// Wanderer battle scene 対応
	void OnDestroy()
	{
		sharedInstance = null;
	}

	public void StartSummonSequenceFromRing(Monster attackMonster, Enemy targetEnemy, GameObject reciever = null, string callBack = "")
	{
		// An mCurrentAttack of 1 or more on a double attack means the second hit.
		if (Player.GetInstance().doubleAttack && Player.GetInstance().mCurrentAttack >= 1)
		{
			// On a double attack's second hit, no ring or new sprite is made. The receiver and
			// callBack keep their earlier values, and the first hit's sprite is reused.
			DidEndFadeInAnimation(currentSprite);
		}
		else
		{
			// Whatever the subtraction gives, speed ends at 0.8, so a fade-in of 0.5 takes 0.4
			// seconds.
			speed -= speedRatio;

			// speed遅すぎるかな…。
			speed = 0.8f;
			
			// The ring is moved only when a first cage slot exists; otherwise it plays wherever it
			// already is.
			if(Player.GetInstance().GetMonsterCage().MonsterCageArray != null && Player.GetInstance().GetMonsterCage().MonsterCageArray.Count > 0 && Player.GetInstance().GetMonsterCage().MonsterCageArray[0] != null)
			{
				ringPivot.transform.position = Player.GetInstance().GetMonsterCage().MonsterCageArray[0].gameObject.transform.position;
			}
			
			ringPivot.GetComponent<ParticleSystem>().Play();
			
			currentAttackMonster  = attackMonster;
			currentTargetEnemy    = targetEnemy;
			currentAttackElement  = Player.GetInstance().GetAttackElement(attackMonster.mElement);
			
			this.eventReciever = reciever;
			this.callBack = callBack;

			// Starts at scale zero, so it stays invisible until FadeInSequence scales it up.
			GameObject spriteObject = Instantiate(summonedSprite) as GameObject;
			currentSprite = spriteObject;
			spriteObject.transform.parent = transform;
			spriteObject.transform.localScale = Vector3.zero;
			
			currentTexture = spriteObject.GetComponentInChildren<UITextureWithURL>();
            // Monster quest chars size Adjusted
            string urlPath = FileUtility.MonsterTextureURL(attackMonster.mMonsterData.mID);

			// The fade-in coroutine starts only after the image has loaded and been sized to its
			// pixels.
			currentTexture.BeginLoadingImage(urlPath, () => {
                currentTexture.MakePixelPerfect();
				StartCoroutine (FadeInSequence(spriteObject));
			});
		}
	}
	
	private IEnumerator FadeInSequence(GameObject spriteObject)
	{
		yield return new WaitForSeconds(fadeInDelay);

		if(Player.GetInstance().GetMonsterCage().MonsterCageArray != null && Player.GetInstance().GetMonsterCage().MonsterCageArray.Count > 0 && Player.GetInstance().GetMonsterCage().MonsterCageArray[0] != null)
		{
			Player.GetInstance().GetMonsterCage().MonsterCageArray[0].StartAttackAnimation();
			
			// Combo is capped at 5. For example, a combo of 7 with attackCounter 2 resets the
			// attack at index 3.
			int attackCount = Mathf.Min(Player.GetInstance().currentCombo, 5) - Player.GetInstance().attackCounter;
			Player.GetInstance().GetMonsterCage().ResetAttackAtIndex(attackCount);
		}

        if (eventReciever != null && !string.IsNullOrEmpty(callBack))
        {
            // DontRequireReceiver means a receiver without that method is skipped without an
            // error.
            eventReciever.SendMessage(callBack, SendMessageOptions.DontRequireReceiver);
        }

		// Scales from zero to appearScale, then passes the sprite to DidEndFadeInAnimation. At the
		// same time, the value tween below sends UpdateAlpha from 0 to 1 to the sprite object.
		iTween.ScaleTo(spriteObject, iTween.Hash("islocal", true, "time", fadeInDuration * speed, "scale", (Vector3.one * appearScale), "oncompletetarget", gameObject, "oncomplete", "DidEndFadeInAnimation", "oncompleteparams", spriteObject));
		iTween.ValueTo(spriteObject, iTween.Hash("from", 0.0f, "to", 1.0f, "time", fadeInDuration * speed, "onupdatetarget", spriteObject, "onupdate", "UpdateAlpha"));
		
		// 布陣内のランダム位置に配置
		if(currentTargetEnemy) {
			// どのへんに配置するか
			if(Random.Range(0, 2) == 0) {
				// Places the sprite by the target's column: above when it is past 3, below when it
				// is under 3, and a random side when it is exactly 3. A random horizontal offset
				// is then added.
				if(currentTargetEnemy.parentTile.col > 3) {
					spriteObject.transform.localPosition = Vector3.up * Random.Range(100.0f, 200.0f);
				} else if(currentTargetEnemy.parentTile.col < 3) {
					spriteObject.transform.localPosition = Vector3.down * Random.Range(100.0f, 150.0f);
				} else {
					if(Random.Range(0, 2) == 0) {
						spriteObject.transform.localPosition = Vector3.up * Random.Range(150.0f, 200.0f);
					} else {
						spriteObject.transform.localPosition = Vector3.down * Random.Range(100.0f, 150.0f);
					}
				}
				
				spriteObject.transform.localPosition += Vector3.right * Random.Range(-100.0f, 150.0f);
			} else {
				spriteObject.transform.localPosition = Vector3.up * Random.Range(-150.0f, 200.0f);
				
				// In this branch the height is random and the horizontal side follows the target's
				// row, with 2 as the dividing value.
				if(currentTargetEnemy.parentTile.row > 2) {
					spriteObject.transform.localPosition += Vector3.right * Random.Range(-100.0f, -150.0f);
				} else if(currentTargetEnemy.parentTile.row < 2) {
					spriteObject.transform.localPosition += Vector3.right * Random.Range(100.0f, 150.0f);
				} else {
					if(Random.Range(0, 2) == 0) {
						spriteObject.transform.localPosition += Vector3.right * Random.Range(-100.0f, -150.0f);
					} else {
						spriteObject.transform.localPosition += Vector3.right * Random.Range(100.0f, 150.0f);
					}
				}
			}
		}
		
		// Moves the sprite from the ring's world position to the local position just assigned,
		// taking the same time as the fade-in.
		iTween.MoveFrom(spriteObject, iTween.Hash("islocal", false, "position", ringPivot.transform.position, "time", fadeInDuration * speed));
	}
	
	private void DidEndFadeInAnimation(GameObject obj)
	{
		// Reached either from the fade-in tween or directly on a double attack's second hit.
		StartCoroutine("Wait", obj);
	}
	
	private IEnumerator Wait (GameObject obj)
	{
		// Passes the restored speed to the effect controller before the attack effect plays.
		speed = 1;

		TopUIEffectController.GetInstance().speed = speed;

		
		// 終わった後にターゲットを設定
		currentTargetEnemy = Player.GetInstance().mCurrentTarget;
		// The target is re-read from the player at this point, so the effect goes to whichever
		// enemy is targeted now.
		if(currentTargetEnemy != null && currentAttackMonster != null) {
			TopUIEffectController.GetInstance().ShowSingleAttackEffect(obj.transform.position, currentTargetEnemy.parentTile, currentAttackElement, Player.GetInstance().gameObject);
		}
		
		yield return new WaitForSeconds(waitTime * speed);
		
		// 2回目じゃ無かったら
		if(Player.GetInstance().doubleAttack && Player.GetInstance().mCurrentAttack < 1){

		}
		else
		{
			// Runs for single attacks and for a double attack's second hit. On the first hit the
			// sprite stays so it can be reused.
			StartFadeOutSequence(obj);
		}
	}
	
	private void StartFadeOutSequence(GameObject obj)
	{
		// Fades alpha from 1 to 0 and then calls DidFadeOut to destroy the sprite. The scale tween
		// below runs over 1.5 times the fade duration.
		iTween.ValueTo(obj, iTween.Hash("from", 1.0f, "to", 0.0f, "time", fadeOutDuration * speed, "onupdatetarget", obj, "onupdate", "UpdateAlpha", "oncompletetarget", gameObject, "oncomplete", "DidFadeOut", "easetype", iTween.EaseType.easeInExpo, "oncompleteparams", obj.gameObject));
		iTween.ScaleTo(obj, iTween.Hash("islocal", true, "x", obj.transform.localScale.x * fadeOutScale, "y", obj.transform.localScale.y * fadeOutScale, "time", fadeOutDuration * 1.5f * speed, "easetype", iTween.EaseType.easeInExpo));
	}

	private void DidFadeOut(GameObject obj)
	{
		// Destroys the summoned sprite once the fade-out tween completes.
		Destroy(obj);
	}
}
