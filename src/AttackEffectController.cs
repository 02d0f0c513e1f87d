/*
 * Drives the on-screen sequence of a player monster attack through chained iTween callbacks.
 * PlaySkillAttackAnimation creates the attack effect under the shared AttackEffectGroups object
 * and starts the chain GrowMonster, GrowAttackEffectGroupe, CollapseMonster. CollapseMonster's
 * ShowElementCircle sends an element-colored circle to the target's tile, and the chain ends by
 * sending FinishSingleEffectAnimation to this GameObject. The steps share the
 * newMonsterAttackEffect, monsterComponent and elementCircle fields, which a new sequence
 * overwrites. Start must run first, since it caches the Player component, loads any unassigned
 * prefabs and finds the group object.
 */
using System;
using UnityEngine;

public class AttackEffectController : MonoBehaviour {
	public GameObject mDisappearEffectPrefab;
	public GameObject mSpawnEffectPrefab;
	public GameObject mMonsterCardPrefab;
	public GameObject mAttackCardSpawn;
	public GameObject elementEffect;
	/// <summary>
	/// The attack effect instance created by PlaySkillAttackAnimation; the grow, collapse and color
	/// callbacks all act on this object.
	/// </summary>
	GameObject newMonsterAttackEffect;
	/// <summary>
	/// Parent for every spawned effect, found by name in Start; its scale is animated from (0,0,1)
	/// up to 1 so all children appear together.
	/// </summary>
	GameObject attackEffectGroups;
	public float kMonsterMovement = 0.5f;
	public float kOriginalPositionOffset = 0.5f;
	public float kAttackTime = 0.5f;
	public float monsterGrowDuration = 0.3f;
	public float kMonsterStartGrowDelay = 0.3f;	
	public float kMonsterStartAttackDelay = 0.3f;
	public float kMonsterPostAttackWaitDelay = 0.3f;
	/// <summary>
	/// Total collapse time; the fade and shrink tweens each run for half of it, 0.25 s with the
	/// default 0.5.
	/// </summary>
	[SerializeField] float kMonsterCollapseTime = 0.5f;
	/// <summary>
	/// Target local scale of the element circle, multiplied onto Vector3.one in
	/// ScaleUpElementCircle.
	/// </summary>
	[SerializeField] float elementEffectScale = 256f;
	/// <summary>
	/// Delay applied before the circle grows and moves, before the collapse tweens start and before
	/// the swing sound plays.
	/// </summary>
	[SerializeField] float monsterShowTime = 0.5f;
	[SerializeField] float elementMoveTime = 0.5f;
	/// <summary>
	/// Per-element tint colors used by the circle and the fade tweens; Dark maps to
	/// elementEffectColorPurple.
	/// </summary>
	[SerializeField] Color elementEffectColorRed = Color.red;
	[SerializeField] Color elementEffectColorGreen = Color.green;
	[SerializeField] Color elementEffectColorBlue = Color.blue;
	[SerializeField] Color elementEffectColorYellow = Color.yellow;
	[SerializeField] Color elementEffectColorPurple = Color.black;
	Player player;
	Monster monsterComponent;
	GameObject elementCircle;
	UITextureWithURL circleTexture;
	
	/// <summary>
	/// Prefab fields left unassigned in the inspector are loaded by resource name here; the
	/// AttackEffectGroups object must exist in the scene for the later steps.
	/// </summary>
	void Start () { 
		player = GetComponent<Player> ();
		
		if (mSpawnEffectPrefab == null) { mSpawnEffectPrefab = (GameObject)FileUtility.LoadResource("Spawn_Appear_ssa"); }
		if (mDisappearEffectPrefab == null) { mDisappearEffectPrefab = (GameObject)FileUtility.LoadResource("Spawn_Disappear_ssa"); }
		if (mAttackCardSpawn == null) { mAttackCardSpawn = (GameObject)FileUtility.LoadResource("NormalAttackCardSpawnEffect_Motion_ssa"); }
		if (mMonsterCardPrefab == null) { mMonsterCardPrefab = (GameObject)FileUtility.LoadResource("MonsterCard"); }
		if (elementEffect == null) { elementEffect = (GameObject)FileUtility.LoadResource("ElementEffect"); }
		attackEffectGroups = GameObject.Find ("AttackEffectGroups");		
	}
	void ScaleUp(){
	}
	/// <summary>
	/// Spawns the element circle at the attack effect's local position with zero scale, so it stays
	/// invisible until ScaleUpElementCircle grows it. Elements outside the five cases keep the
	/// prefab's color.
	/// </summary>
	void ShowElementCircle(){
		elementCircle = Instantiate(elementEffect) as GameObject;
		elementCircle.transform.parent = attackEffectGroups.transform;
		elementCircle.transform.localPosition = newMonsterAttackEffect.transform.localPosition;
		elementCircle.transform.localScale = Vector3.zero;
		circleTexture = elementCircle.GetComponent<UITextureWithURL>();	
		switch (monsterComponent.mElement) {
			case Element.Fire:
				circleTexture.color = elementEffectColorRed;
			break;
			case Element.Water:
				circleTexture.color = elementEffectColorBlue;
			break;
			case Element.Green:
				circleTexture.color = elementEffectColorGreen;
			break;
			case Element.Light:
				circleTexture.color = elementEffectColorYellow;
			break;
			case Element.Dark:
				circleTexture.color = elementEffectColorPurple;
			break;
		}
		ScaleUpElementCircle();
		// The circle travels to the attack target's tile; with default values it starts at 0.5 s
		// and arrives at 1.0 s, when FinishSingleEffectAnimation is sent by name to this
		// GameObject, which carries the Player component.
		Tile t = player.AttackTargetEnemy.parentTile;
		iTween.MoveTo(elementCircle, iTween.Hash(	"delay",monsterShowTime,
													"islocal", true,
													"position",t.transform.localPosition,
													"easetype", iTween.EaseType.easeInOutExpo,
													"time",elementMoveTime,
													"onComplete","FinishSingleEffectAnimation",
													"onCompleteTarget",gameObject));
		// Its onComplete fires PlayElementEffect after monsterShowTime + 0.8 * elementMoveTime,
		// 0.9 s with defaults, shortly before the circle lands at 1.0 s.
		iTween.MoveTo(gameObject, iTween.Hash(		"delay",monsterShowTime,
													"time",elementMoveTime*0.8f,
													"onComplete","PlayElementEffect",
													"onCompleteTarget",gameObject));
		// The swing sound is delayed to the moment the circle starts moving, and is skipped when
		// no AudioManager instance exists.
		QUABERENActionDelay.Action(monsterShowTime).Play(()=>{
			if(AudioManager.GetInstance()!=null)
				AudioManager.GetInstance().PlaySE("AttackSwing3", 1f,1f, 0f, 0f);
		});
	}
	/// <summary>
	/// Grows the circle in a quarter of elementMoveTime after the same delay, then hands off to
	/// ScaleDownElementCircle, which shrinks it to zero in half of elementMoveTime; with defaults
	/// it is gone 0.375 s after its move starts.
	/// </summary>
	void ScaleUpElementCircle(){
		iTween.ScaleTo(	elementCircle, 
						iTween.Hash("delay",monsterShowTime,	
									"scale", Vector3.one*elementEffectScale,
									"islocal", true,
									"time",(elementMoveTime/4),
									"easetype", iTween.EaseType.linear,
									"oncompletetarget",gameObject,
									"oncomplete","ScaleDownElementCircle"));
	}
	void ScaleDownElementCircle(){
		iTween.ScaleTo(	elementCircle, 
						iTween.Hash("scale", Vector3.zero,	
									"islocal", true,
									"time",(elementMoveTime/2),
									"easetype", iTween.EaseType.linear));
	}
	/// <summary>
	/// First link of the chain: ScaleFrom snaps the effect to zero scale and tweens it back to its
	/// current scale over monsterGrowDuration, then calls GrowAttackEffectGroupe.
	/// </summary>
	void GrowMonster(){
		iTween.ScaleFrom(newMonsterAttackEffect.gameObject, 
							iTween.Hash("scale", Vector3.zero,
										"islocal", true,
										"time",monsterGrowDuration,
										"oncompletetarget",gameObject,
										"oncomplete","GrowAttackEffectGroupe",
										"easetype", iTween.EaseType.linear));
	}
	/// <summary>
	/// Scales the group, which PlaySkillAttackAnimation set to (0,0,1), up to 1 on x and y over
	/// kMonsterStartGrowDelay, then calls CollapseMonster.
	/// </summary>
	void GrowAttackEffectGroupe() {
		iTween.ScaleTo(	attackEffectGroups.gameObject, 
		                       	  iTween.Hash("x", 1.0f,
		                       				  "y", 1.0f,
											  "islocal", true,
		                       				  "time",kMonsterStartGrowDelay,
		                       				  "oncompletetarget",gameObject,
		                       				  "oncomplete","CollapseMonster",
		                       				  "easetype", iTween.EaseType.linear));		
	}
	/// <summary>
	/// Launches the circle and, after monsterShowTime, fades the effect towards its element color
	/// while shrinking it to zero; with defaults these run from 0.5 s to 0.75 s after this call.
	/// </summary>
	void CollapseMonster() {
		ShowElementCircle();
		
		// Drives UpdateAttackEnemyColor from 0 to 1; the tween lives on the group object, but its
		// callbacks go to this controller.
		iTween.ValueTo(attackEffectGroups.gameObject,
						iTween.Hash("delay",monsterShowTime,	
										"from",0.0f,
										"to",1.0f,
										"onupdate", "UpdateAttackEnemyColor",
										"onupdatetarget", gameObject,
										"oncompletetarget",gameObject,
										"time", kMonsterCollapseTime / 2.0f,
										"easetype", iTween.EaseType.easeInBack));
		iTween.ValueTo(newMonsterAttackEffect.gameObject,
				iTween.Hash("delay",monsterShowTime,	
								"from",0.0f,
								"to",1.0f,
								"onupdate", "UpdateAttackEffect",
								"onupdatetarget", gameObject,
								"time", kMonsterCollapseTime / 2.0f));

		iTween.ScaleTo(newMonsterAttackEffect.gameObject, 
		                       	  iTween.Hash("delay",monsterShowTime,	
											  "scale", Vector3.zero,
		                       				  "time", kMonsterCollapseTime / 2.0f,
		                       				  "easetype", iTween.EaseType.easeInBack));
	}
	
	/// <summary>
	/// Plain attack path: it marks the labyrinth as PlayerAttacking and hands the chosen monster
	/// and current target to the summoner instead of building the effect here.
	/// </summary>
	public void PlaySingleAttackAnimation() {
		AudioManager.GetInstance().PlaySE("CardSpawn", 1f,1f, 0f, 0f);
		Labyrinth.GetInstance().gameState = GameState.PlayerAttacking;

		monsterComponent = player.monsters[player.CurrentMonsterAttackElementIndex].GetComponent<Monster>();

		PlayerMonsterSummoner.GetInstance ().StartSummonSequenceFromRing (monsterComponent, Player.GetInstance ().mCurrentTarget, null, string.Empty);

		player.mMonsterAttackEffects.Add (newMonsterAttackEffect);		
	}
	void DidEndSingleAttackEffect() {
		Player.GetInstance().FinishAttackAnimation();
	}
	
	/// <summary>
	/// Sets monsterComponent before starting the chain, because GrowMonster's later callbacks read
	/// it.
	/// </summary>
	public void PlaySkillAttackAnimation() {
		AudioManager.GetInstance().PlaySE("CardSpawn", 1f,1f, 0f, 0f);
		Labyrinth.GetInstance().gameState = GameState.PlayerAttacking;
		monsterComponent = player.monsters[player.CurrentMonsterAttackElementIndex].GetComponent<Monster>();
		
		// create and move the monster attack effect group
		newMonsterAttackEffect = Instantiate(player.mAttackEffectPrefab) as GameObject;
		newMonsterAttackEffect.transform.parent = attackEffectGroups.transform;
		// Zero x and y hide the whole group until GrowAttackEffectGroupe scales it back; z stays
		// 1.
		attackEffectGroups.transform.localScale = new Vector3(0f, 0f, 1f);

		UITextureWithURL monsterAttackImage = newMonsterAttackEffect.GetComponent<UITextureWithURL>();
		string attackImage = FileUtility.MonsterTextureURL(monsterComponent.monsterArchetype.mID);
		monsterAttackImage.gameObject.SetActive(true);
		monsterAttackImage.BeginLoadingImage (attackImage);
		monsterAttackImage.MakePixelPerfect();
		// Placed slightly above world origin, then given the player sprite's local z so it draws
		// at the same depth.
		newMonsterAttackEffect.transform.position = Vector3.up * 0.1f;
		Vector3 p = newMonsterAttackEffect.transform.localPosition;
		p.z = player.playerSprite.transform.localPosition.z;
		newMonsterAttackEffect.transform.localPosition = p;
		GrowMonster();
		SpawnEffect();
		
		// Over 0.5 s the monster card grows to 1.2, slides to (0, -0.05) and tilts by a random -45
		// to -15 degrees. Its arrival triggers PlayCardSpawnEffect, and after 1 s it shrinks to
		// zero in 0.1 s.
		iTween.ScaleTo(player.monsters[player.CurrentMonsterAttackElementIndex], iTween.Hash("x",1.2f, "y",1.2f, 				"time",0.5f));
		iTween.MoveTo(player.monsters[player.CurrentMonsterAttackElementIndex],  iTween.Hash("x", 0.0f, "y", -0.05f, "time", 0.5f, "onComplete", "PlayCardSpawnEffect", "onCompleteTarget", this.gameObject));
		
		float z = UnityEngine.Random.Range(-45f, -15f);
		iTween.RotateTo(player.monsters[player.CurrentMonsterAttackElementIndex], iTween.Hash("z",z, 				"time",0.5f));
		iTween.ScaleTo(player.monsters[player.CurrentMonsterAttackElementIndex],  iTween.Hash("x", 0f, "y", 0f,	"time", 0.1f, 	"delay", 1f));	
		
		// Added before the card's 0.5 s move completes, so the list already holds it when
		// PlayCardSpawnEffect reads it.
		player.mMonsterAttackEffects.Add(newMonsterAttackEffect);
	}
	/// <summary>
	/// Plays two one-shot sprite effects that destroy themselves at the end: an appear effect at
	/// the group's position and a disappear effect at the attacking monster card's position, both
	/// set to world z 250.
	/// </summary>
	void SpawnEffect() {
		GameObject disappear = Instantiate(mSpawnEffectPrefab) as GameObject;
		// The prefab's scale is saved first because assigning transform.parent keeps the world
		// scale and alters localScale; it is restored right after parenting.
		Vector3 scale = disappear.transform.localScale;
		
		disappear.transform.parent = attackEffectGroups.transform;
		disappear.transform.localScale = scale;
		Vector3 p = Vector3.up * 0.1f;
		p.z = 250;
		disappear.transform.position = p;
		disappear.GetComponent<SsSprite>().PlayCount = 1;
		disappear.GetComponent<SsSprite>().DestroyAtEnd = true;
		// This replaces the world position set above with the group's local position, so only this
		// placement counts for the appear effect.
		disappear.transform.localPosition = attackEffectGroups.transform.localPosition;
		disappear = Instantiate(mDisappearEffectPrefab) as GameObject;
		disappear.transform.parent = attackEffectGroups.transform;
		disappear.transform.localScale = scale;
		
		p = player.monsters[player.CurrentMonsterAttackElementIndex].transform.position;
		p.z = 250;
		disappear.transform.position = p;
		disappear.GetComponent<SsSprite>().PlayCount = 1;
		disappear.GetComponent<SsSprite>().DestroyAtEnd = true;
	}
	/// <summary>
	/// Tints the effect from white towards the element color and fades it out in step: at val 0.5
	/// the color is halfway and alpha is 0.5. Unlisted elements fall to the Fire color.
	/// </summary>
	void UpdateAttackEnemyColor(float val) {
		UITextureWithURL effectTexture = newMonsterAttackEffect.GetComponent<UITextureWithURL>();

		Color elementColor;
		switch(monsterComponent.mElement){
			default:
			case Element.Fire:
				elementColor = elementEffectColorRed;
				break;
			case Element.Water:
				elementColor = elementEffectColorBlue;
				break;
			case Element.Green:
				elementColor = elementEffectColorGreen;
				break;
			case Element.Light:
				elementColor = elementEffectColorYellow;
				break;
			case Element.Dark:
				elementColor = elementEffectColorPurple;
				break;
		}
		effectTexture.color = Color.Lerp(Color.white, 
								 elementColor, 
								 val);
		
		effectTexture.alpha = 1f - val;
	}
	/// <summary>
	/// Same tint and fade as UpdateAttackEnemyColor, but reads the element from the currently
	/// indexed monster rather than the cached monsterComponent.
	/// </summary>
	void UpdateAttackEffect(float val) {
		Monster monster = player.monsters[player.CurrentMonsterAttackElementIndex].GetComponent<Monster>();
		UITextureWithURL effectTexture = newMonsterAttackEffect.GetComponent<UITextureWithURL>();
		Color elementColor;
		switch(monster.mElement){
			default:
			case Element.Fire:
				elementColor = elementEffectColorRed;
				break;
			case Element.Water:
				elementColor = elementEffectColorBlue;
				break;
			case Element.Green:
				elementColor = elementEffectColorGreen;
				break;
			case Element.Light:
				elementColor = elementEffectColorYellow;
				break;
			case Element.Dark:
				elementColor = elementEffectColorPurple;
				break;
		}
		
		effectTexture.color = Color.Lerp(Color.white, 
								 elementColor, 
								 val);
		
		effectTexture.alpha = 1f - val;
	}
	
	/// <summary>
	/// Called when the card's move finishes. The card-spawn sprite is parented to the grandparent
	/// of the current effect entry, placed at local z -92, played once and destroyed at the end;
	/// CurrentAttackAnimationIndex must point at a valid entry.
	/// </summary>
	public void PlayCardSpawnEffect() {
		GameObject spawnAttackCard = Instantiate(mAttackCardSpawn) as GameObject;
		spawnAttackCard.transform.parent = player.mMonsterAttackEffects[player.CurrentAttackAnimationIndex].transform.parent.parent;
		spawnAttackCard.transform.localScale = new Vector3(1f, 1f, 1f);
		spawnAttackCard.transform.localPosition = new Vector3(0f, 0f, -92f);
		spawnAttackCard.GetComponent<SsSprite>().PlayCount = 1;
		spawnAttackCard.GetComponent<SsSprite>().DestroyAtEnd = true;		
	}
}
