/*
 * Plays an enemy's attack as a timed chain of steps: StartAttackSequence cancels running iTween
 * tweens, enlarges the enemy and brings it forward. The tint then flashes, the circle effect is
 * shown, and last the hit effect, after which the enemy is notified and shrunk back. The move to
 * the flash is guarded by bWaitForFlush and bFlushStarted, so it happens once whether the iTween
 * callback or the Update fallback fires first.
 */
using UnityEngine;
using System.Collections;

public class EnemyAttackAnimationController : MonoBehaviour {
  private UITextureWithURL tex;
  private Enemy enemy;
  private bool bWaitForFlush;
  private bool bFlushStarted;
  private float currentFlushWait;
  public Vector2 expandScale = Vector2.one * 2;
  public float scalingDuration = .3f;
  public float flushDurationByOnce = .01f;
  public float flushEndDuration = .5f;
  public float showEffectDuration = 1.5f;

  void Start() {
    tex = GetComponentInChildren<UITextureWithURL>();
    enemy = GetComponent<Enemy>();
  }

  public void StartAttackSequence() {
    // Destroying the existing iTween components cancels any tween still running, such as an
    // earlier scale-down, so it cannot fight the new scale-up.
    iTween[] tweens = GetComponents<iTween>();
    foreach (iTween t in tweens) {
      Destroy(t);
    }
    iTween.ScaleTo(gameObject, iTween.Hash("islocal", true, "x", expandScale.x, "y", expandScale.y, "time", scalingDuration));
    // The scale is put back to 1 before the tween runs, so the growth starts from normal size.
    transform.localScale = new Vector3(1, 1, 1);
    // This RotateTo passes no rotation and serves only as a timer that calls StartFlushSequence
    // after scalingDuration.
    iTween.RotateTo(gameObject, iTween.Hash("time", scalingDuration, "oncomplete", "StartFlushSequence", "oncompletetarget", gameObject));
    Vector3 pastScale = transform.localPosition;
    pastScale.z = -300;
    transform.localPosition = pastScale;
    bWaitForFlush = true;
    bFlushStarted = false;
    // This is the fallback if the iTween callback never arrives: with scalingDuration 0.3 it fires
    // at 0.6 s.
    currentFlushWait = scalingDuration * 2;
  }

  void Update() {
    if (bWaitForFlush) {
      currentFlushWait -= Time.deltaTime;
      if (!bFlushStarted && currentFlushWait <= 0) {
        StartFlushSequence();
      }
    }
  }

  private void StartFlushSequence() {
    if (!bFlushStarted) {
      bWaitForFlush = false;
      bFlushStarted = true;
      StartCoroutine("FlushSequence");
    }
  }

  IEnumerator FlushSequence() {
    // Three quick tint swaps followed by a longer hold take 3×0.01+0.5 = 0.53 s with the defaults.
    // Without a texture or material the flash is skipped and the circle effect starts at once.
    if (tex != null && tex.material != null) {
      tex.material.SetColor("_TintColor", new Color(255,255,255,0));
      yield return new WaitForSeconds(flushDurationByOnce);
      tex.material.SetColor("_TintColor", new Color(0,0,0,0));
      yield return new WaitForSeconds(flushDurationByOnce);
      tex.material.SetColor("_TintColor", new Color(255,255,255,0));
      yield return new WaitForSeconds(flushDurationByOnce);
      tex.material.SetColor("_TintColor", new Color(0,0,0,0));
      yield return new WaitForSeconds(flushEndDuration);
    }
    StartShowCircleEffect();
  }

  private void StartShowCircleEffect() {
    TopUIEffectController.GetInstance().ShowSingleEnemyAttack(enemy.parentTile, enemy.mElement, gameObject);
  }
  
  void DidEndSingleEnemyAttackEffect() {
    StartCoroutine("EndAttackSequence");
  }

  void ScaleDownEnemy() {
    Hashtable hashScaleDown = new Hashtable();
    hashScaleDown.Add("x", 1f);
    hashScaleDown.Add("y", 1f);
    hashScaleDown.Add("time", scalingDuration);
    iTween.ScaleTo(gameObject, hashScaleDown);
  }

  IEnumerator EndAttackSequence() {
    TopUIEffectController.GetInstance().ShowEffect(Player.GetInstance().DamageHitCurrentPosition(), enemy.mElement, false);
    yield return new WaitForSeconds(showEffectDuration);
    enemy.DidEndAttackPlayerAnimation();
    // DontRequireReceiver keeps this from logging an error when nothing on the enemy handles
    // FinishAnimation.
    enemy.SendMessage("FinishAnimation", SendMessageOptions.DontRequireReceiver);
    yield return new WaitForSeconds(1);
    ScaleDownEnemy();
  }
}
