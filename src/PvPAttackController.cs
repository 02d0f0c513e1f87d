/*
 * Runs one attack between two actors and supplies the field effects used around it: hit flashes,
 * damage and miss labels, death smoke, mana fog pickups and target scopes. StartAttak applies
 * damage first through a PvPAttackRecorder, then chains callbacks: attack animation, then attack
 * effect, then the target's damage animation, after which the attacker finishes. Separately, the
 * caller's end delegate fires after attackInterval seconds without waiting for that chain. One
 * live instance is reachable through GetInstance; it is set on Awake and cleared on destroy.
 * Target scopes are tracked in a list and an action set, so HideTargetScope can stop their
 * animations and remove them together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PvPAttackController : MonoBehaviour
{
	public enum PvPAttackStat
	{
		None,
		Start,
		AttackCalc = 3,
		AttackAnim,
		DamageCalc,
		DamageAnim,
		DeadAnim,
		Finish
	}

	private static PvPAttackController instance;

	public PvPAttackController.PvPAttackStat state;

	[SerializeField]
	private GameObject damageLabelEffect;

	[SerializeField]
	private GameObject attackBulletPrefab;

	[SerializeField]
	private GameObject manaFogGetEffectPrefab;

	[SerializeField]
	private GameObject playerScopePrefab;

	[SerializeField]
	private GameObject opponentScopePrefab;

	private List<GameObject> targetScopeObjects;

	private ABGActionSet showingScopeAnimation;

	/// <summary>
	/// Seconds from StartAttak until the caller's end delegate runs.
	/// </summary>
	private float attackInterval = 0.5f;

	/// <summary>
	/// Set by each StartAttak call, so a new attack replaces the delegate of one still pending.
	/// </summary>
	private Action endAttackDelegate;

	public float scopeStartScale = 2f;

	[SerializeField]
	private float showingScopeDuration = 0.15f;

	[SerializeField]
	private float hidingScopeDuration = 0.15f;

	private void DidEndAttackDelegate()
	{
		if (this.endAttackDelegate != null)
		{
			this.endAttackDelegate();
		}
	}

	private void Awake()
	{
		PvPAttackController.instance = this;
	}

	private void OnDestroy()
	{
		PvPAttackController.instance = null;
	}

	/// <summary>
	/// Returns null before any instance wakes and after it is destroyed.
	/// </summary>
	public static PvPAttackController GetInstance()
	{
		return PvPAttackController.instance;
	}

	public void Clean()
	{
		this.state = PvPAttackController.PvPAttackStat.None;
	}

	public void StartAttak(PvPActor inAttacker, PvPActor inTarget, Action endDelegate)
	{
		this.endAttackDelegate = endDelegate;
		this.state = PvPAttackController.PvPAttackStat.Start;
		PvPAttackRecorder pvpAttackRecorder = new PvPAttackRecorder(PvPInteractType.Attack, inAttacker, inTarget);
		// Damage is applied before any animation plays, so the death check below already sees the
		// result.
		pvpAttackRecorder.ApplyDamageToTarget();
		if (pvpAttackRecorder.target.IsDead())
		{
			pvpAttackRecorder.attacker.CheckKillupPassiveSkill();
		}
		pvpAttackRecorder.attacker.AttackAnimation(pvpAttackRecorder, new Action<PvPAttackRecorder>(this.FinishAttackAnimation));
		// The end delegate fires on this timer alone (0.5 s by default), whatever the animation
		// chain is doing.
		ABGActionDelay abgactionDelay = ABGActionDelay.Action(this.attackInterval);
		abgactionDelay.Play(delegate
		{
			this.DidEndAttackDelegate();
		});
	}

	private void FinishAttackAnimation(PvPAttackRecorder vsController)
	{
		vsController.attacker.AttackEffectAnimation(vsController, new Action<PvPAttackRecorder>(this.FinishAttackEffect));
	}

	private void FinishAttackEffect(PvPAttackRecorder vsController)
	{
		// The damage animation starts before the early returns below, so it plays even when no fog
		// is made.
		vsController.target.DamageAnimation(vsController, new Action<PvPAttackRecorder>(this.FinishDamageAnimation));
		// No fog is created when a confused attacker hits its own team, or for a counterattack.
		if (vsController.attacker.IsConfused() && vsController.attacker.myTeam.teamId == vsController.target.myTeam.teamId)
		{
			return;
		}
		if (vsController.attacker.isCounter)
		{
			return;
		}
		// The float range comes from Lua, with defaults of 2 and 6, and is truncated, so with the
		// defaults the count is in practice 2 to 5.
		int fogCount = (int)UnityEngine.Random.Range(PLLuaManager.GetInstance().GetFloatValue("createFogMin", 2f), PLLuaManager.GetInstance().GetFloatValue("createFogMax", 6f));
		PassiveSkill passiveSkill = vsController.attacker.passiveSkill;
		if (passiveSkill != null && passiveSkill.skillType == PassiveSkillType.SkillCostBonus)
		{
			// The bonus is raised to at least 1 and adds 20% per point. For example, a bonus of 3
			// and a rolled count of 4 give 4 * 1.6 = 6.4, which truncates to 6.
			int costBonus = ((PSSkillCostBonus)passiveSkill).value;
			costBonus = ((costBonus < 1) ? 1 : costBonus);
			float factor = 1f + costBonus * 0.2f;
			fogCount = (int)(fogCount * factor);
		}
		// When the labyrinth cannot generate fog, exactly one fog is still created instead of the
		// rolled count.
		fogCount = ((!PvPLabyrinth.GetInstance().IsAbleToGenerateFog()) ? 1 : fogCount);
		vsController.target.myTeam.CreateFog(vsController.target, fogCount);
	}

	private void FinishDamageAnimation(PvPAttackRecorder vsController)
	{
		vsController.attacker.FinishAttack();
	}

	private void FinishDeadAnimation(PvPAttackRecorder vsController)
	{
	}

	/// <summary>
	/// Spawns a bullet under this object, lets Init start its flight, and removes it once the
	/// flight ends. The returned duration lets the caller time the hit.
	/// </summary>
	public float ShowSingleAttackEffect(PvPActor attacker, PvPActor target)
	{
		GameObject bullet = UnityEngine.Object.Instantiate(this.attackBulletPrefab) as GameObject;
		bullet.transform.parent = base.transform;
		bullet.transform.localPosition = Vector3.zero;
		bullet.transform.localScale = Vector3.one;
		PvPAttackBulletController bulletController = bullet.GetComponent<PvPAttackBulletController>();
		float flightDuration = bulletController.Init(attacker, target);
		UnityEngine.Object.DestroyObject(bulletController.gameObject, flightDuration);
		return flightDuration;
	}

	public void ShowHitEffect(PvPActor inAttacker, PvPActor inTarget, bool isCritical = false)
	{
		this.ShowHitEffect(inAttacker.GetAttackElement(), inTarget, isCritical);
	}

	/// <summary>
	/// Any element not listed falls through to the Fire case. The sound name gets "2" for a
	/// critical hit and "1" otherwise, for example "AttackIceHit2".
	/// </summary>
	public void ShowHitEffect(Element element, PvPActor inTarget, bool isCritical = false)
	{
		GameObject hitEffect = null;
		string soundName = string.Empty;
		switch (element)
		{
		case Element.Fire:
		default:
			hitEffect = (UnityEngine.Object.Instantiate(TopUIEffectController.GetInstance().redEffect) as GameObject);
			soundName = "AttackFireHit";
			break;
		case Element.Water:
			hitEffect = (UnityEngine.Object.Instantiate(TopUIEffectController.GetInstance().blueEffect) as GameObject);
			soundName = "AttackIceHit";
			break;
		case Element.Green:
			hitEffect = (UnityEngine.Object.Instantiate(TopUIEffectController.GetInstance().greenEffect) as GameObject);
			soundName = "AttackGreenHit";
			break;
		case Element.Light:
			hitEffect = (UnityEngine.Object.Instantiate(TopUIEffectController.GetInstance().yellowEffect) as GameObject);
			soundName = "AttackThunderHit";
			break;
		case Element.Dark:
			hitEffect = (UnityEngine.Object.Instantiate(TopUIEffectController.GetInstance().purpleEffect) as GameObject);
			soundName = "AttackDarkHit";
			break;
		}
		if (hitEffect == null)
		{
			Debug.Log("ShowHitEffect() : Error !");
			return;
		}
		if (isCritical)
		{
			soundName += "2";
		}
		else
		{
			soundName += "1";
		}
		AudioManager.GetInstance().PlaySE(soundName, Vector3.zero);
		hitEffect.transform.parent = base.transform;
		hitEffect.transform.localScale = Vector3.one;
		Vector3 localPosition = hitEffect.transform.localPosition;
		Vector3 fieldPosition = inTarget.GetFieldPosition(PvPActor.Pivot.Center);
		localPosition.x = fieldPosition.x;
		localPosition.y = fieldPosition.y;
		// Depth is derived from the target's field y rather than its z; for example, y = 50 gives
		// z = -50.
		localPosition.z = fieldPosition.y - 100f;
		hitEffect.transform.localPosition = localPosition;
		UnityEngine.Object.Destroy(hitEffect.gameObject, 3f);
	}

	public void DeadSmokeEffect(PvPActor target)
	{
		// Reuses the smoke object the target provides and moves it to the target's centre on this
		// object's layer.
		GameObject deadSmoke = target.GetDeadSmoke();
		deadSmoke.transform.parent = base.transform;
		deadSmoke.transform.localScale = Vector3.one;
		Vector3 fieldPosition = target.GetFieldPosition(PvPActor.Pivot.Center);
		fieldPosition.z = -200f;
		deadSmoke.transform.localPosition = fieldPosition;
	}

	/// <summary>
	/// Critical and Miss are separate interact types, so a critical effect and a MISS label never
	/// appear together. Every non-miss result, including zero damage, gets a damage label.
	/// </summary>
	public void ShowDamageEffect(PvPAttackRecorder attackRecorder, Element element = Element.None, int affinity = 0, GameObject reciever = null, string callBack = "")
	{
		if (attackRecorder.interactType != PvPInteractType.Miss)
		{
			GameObject damageLabel = UnityEngine.Object.Instantiate(this.damageLabelEffect) as GameObject;
			damageLabel.transform.parent = base.transform;
			damageLabel.transform.localScale = Vector3.one;
			Vector3 fieldPosition = attackRecorder.target.GetFieldPosition(PvPActor.Pivot.Center);
			fieldPosition.z -= 200f;
			damageLabel.transform.localPosition = fieldPosition;
			damageLabel.GetComponent<DamageLabelController>().reciever = reciever;
			damageLabel.GetComponent<DamageLabelController>().Callback = callBack;
			damageLabel.GetComponent<DamageLabelController>().StartShowSequence(attackRecorder.targetDamage, element, attackRecorder.mbCritical, affinity, false, false);
		}
		if (attackRecorder.mbCritical)
		{
			Vector3 position = attackRecorder.target.transform.position;
			position.y += 0.04f;
			position.z -= 1f;
			TopUIEffectController.GetInstance().ShowCriticalEffect(position);
		}
		if (attackRecorder.interactType == PvPInteractType.Miss)
		{
			Vector3 missPosition = attackRecorder.target.transform.position;
			missPosition.z = -60f;
			// The MISS label is cloned from a scene object found by the name "DamageLabel", which
			// must exist and carry a UISysFontLabel.
			GameObject missLabel = UnityEngine.Object.Instantiate(GameObject.Find("DamageLabel"), missPosition, Quaternion.identity) as GameObject;
			missLabel.transform.parent = base.transform;
			missLabel.transform.localScale = Vector3.one;
			Vector3 missFieldPosition = attackRecorder.target.GetFieldPosition(PvPActor.Pivot.Center);
			missFieldPosition.z -= 200f;
			missLabel.transform.localPosition = missFieldPosition;
			missLabel.GetComponent<UISysFontLabel>().FontSize = 32;
			missLabel.GetComponent<UISysFontLabel>().Text = "MISS";
			missLabel.GetComponent<UISysFontLabel>().color = Color.red;
			iTween.MoveTo(missLabel, iTween.Hash(new object[]
			{
				"y",
				missLabel.transform.position.y + 0.01f,
				"time",
				2f
			}));
			// The label is destroyed at 1.5 s, before its 2 s rise can finish.
			UnityEngine.Object.Destroy(missLabel, 1.5f);
			if (AudioManager.GetInstance() != null)
			{
				AudioManager.GetInstance().PlaySE("Miss", 1f, 1f, 0f, 0f);
			}
		}
	}

	/// <summary>
	/// Converts both world positions into UI coordinates of the effect pivot's UIRoot and camera,
	/// parents the mist under that pivot at unit scale, and hands the path and hit callback to
	/// PvPInitialize.
	/// </summary>
	public void RecoveryFogEffect(Vector3 startPos, Vector3 endPos, float duration, Action<Vector3> hitDelegate = null)
	{
		GameObject effect = UnityEngine.Object.Instantiate(this.manaFogGetEffectPrefab) as GameObject;
		EF_ManaMistGetController mist = effect.GetComponent<EF_ManaMistGetController>();
		GameObject effectPivot = PvpInGameUIController.GetInstance().GetEffectPivot();
		UIRoot uiroot = GameUIUtility.FindComponentInParents<UIRoot>(effectPivot);
		Camera cam = GameUIUtility.FindComponentInParents<Camera>(effectPivot);
		startPos = GameUIUtility.WorldToUIPoint(startPos, uiroot, cam);
		endPos = GameUIUtility.WorldToUIPoint(endPos, uiroot, cam);
		mist.gameObject.SetActive(false);
		mist.transform.parent = effectPivot.transform;
		Vector3 localScale = mist.transform.localScale;
		localScale.x = (localScale.y = (localScale.z = 1f));
		mist.transform.localScale = localScale;
		mist.PvPInitialize(startPos, endPos, Vector3.zero, duration, hitDelegate);
	}

	/// <summary>
	/// An attack marks only the chosen target. Other commands mark every member of the target's
	/// team within range of the target's slot, as returned by GetTeamMemberInRange.
	/// </summary>
	public void ShowTargetScope(PvPActionSelectorContoller.ActionCommand actionCommand, int range, PvPActor targetEnemy, bool isAnim = true, bool autoHide = true, PvPActor sender = null)
	{
		if (actionCommand == PvPActionSelectorContoller.ActionCommand.Attack)
		{
			this.ShowTargetScopeImpl(targetEnemy, isAnim, autoHide, sender);
		}
		else
		{
			List<PvPActor> teamMemberInRange = targetEnemy.myTeam.GetTeamMemberInRange(targetEnemy.numberInTeam, range, false, PvPBuffState.None);
			this.ShowTargetScope(teamMemberInRange, isAnim, autoHide, sender);
		}
	}

	public void ShowTargetScope(List<PvPActor> list, bool isAnim = true, bool autoHide = true, PvPActor sender = null)
	{
		foreach (PvPActor target in list)
		{
			this.ShowTargetScopeImpl(target, isAnim, autoHide, sender);
		}
	}

	/// <summary>
	/// Creates the tracking list and action set on first use, since HideTargetScope sets the list
	/// back to null. The scope prefab is chosen by the sender's team, and the sender defaults to
	/// the target itself.
	/// </summary>
	public void ShowTargetScopeImpl(PvPActor targetEnemy, bool isAnim = true, bool autoHide = true, PvPActor sender = null)
	{
		if (this.targetScopeObjects == null)
		{
			this.targetScopeObjects = new List<GameObject>();
		}
		if (this.showingScopeAnimation == null)
		{
			this.showingScopeAnimation = ABGActionSet.Action(new ABGAction[0]);
		}
		if (sender == null)
		{
			sender = targetEnemy;
		}
		GameObject scope = null;
		if (sender.myTeam.teamId == PvPTeamId.OpponentTeamId)
		{
			scope = (UnityEngine.Object.Instantiate(this.opponentScopePrefab) as GameObject);
		}
		else
		{
			scope = (UnityEngine.Object.Instantiate(this.playerScopePrefab) as GameObject);
		}
		this.targetScopeObjects.Add(scope);
		scope.SetActive(true);
		// The triangle stays hidden until the scope has finished appearing.
		scope.transform.Find("Triangle").gameObject.SetActive(false);
		Vector3 fieldPosition = targetEnemy.GetFieldPosition(PvPActor.Pivot.Center);
		fieldPosition.z = -200f;
		scope.transform.parent = base.transform;
		scope.transform.localPosition = fieldPosition;
		if (isAnim)
		{
			// The scope shrinks from scopeStartScale (2) to 1 while fading in from alpha 0.001
			// over a fixed 0.15 s, not over showingScopeDuration; after that the triangle is
			// shown.
			scope.transform.localScale = Vector3.one * this.scopeStartScale;
			float duration = 0.15f;
			ABGActionSequential abgactionSequential = ABGActionSequential.Action(new ABGAction[]
			{
				ABGActionSet.Action(new ABGAction[]
				{
					ABGActioniTween.Action(scope, "ScaleTo", new object[]
					{
						"time",
						duration,
						"scale",
						Vector3.one,
						"islocal",
						true,
						"easetype",
						iTween.EaseType.easeInQuint
					}),
					ABGActionNGUITweenColorAlphaRecursive.Action(scope, duration, 0.001f, 1f)
				}),
				ABGActionMethod.Action(delegate
				{
					scope.transform.Find("Triangle").gameObject.SetActive(true);
				})
			});
			// With autoHide, the scope holds for showingScopeDuration, fades out over
			// hidingScopeDuration, and then removes itself from the list and is destroyed.
			if (autoHide)
			{
				abgactionSequential.AddAction(new ABGAction[]
				{
					ABGActionDelay.Action(this.showingScopeDuration),
					ABGActionNGUITweenColorAlphaRecursive.ActionTo(scope, this.hidingScopeDuration, 0.001f),
					ABGActionMethod.Action(delegate
					{
						this.targetScopeObjects.Remove(scope);
						UnityEngine.Object.Destroy(scope);
					})
				});
			}
			abgactionSequential.Play();
			// Adding the sequence to the shared set lets HideTargetScope stop it.
			this.showingScopeAnimation.AddAction(new ABGAction[]
			{
				abgactionSequential
			});
		}
		else
		{
			scope.transform.localScale = Vector3.one;
			scope.transform.Find("Triangle").gameObject.SetActive(true);
			if (autoHide)
			{
				// Without animation, autoHide only waits showingScopeDuration before removing and
				// destroying the scope.
				this.showingScopeAnimation.AddAction(new ABGAction[]
				{
					ABGActionSequential.Action(new ABGAction[]
					{
						ABGActionDelay.Action(this.showingScopeDuration),
						ABGActionMethod.Action(delegate
						{
							this.targetScopeObjects.Remove(scope);
							UnityEngine.Object.Destroy(scope);
						})
					}).Play()
				});
			}
		}
	}

	/// <summary>
	/// Stops every running scope sequence, starts a fresh empty set, destroys each tracked scope,
	/// and nulls the list so the next scope creates a new one.
	/// </summary>
	public void HideTargetScope()
	{
		if (this.showingScopeAnimation != null)
		{
			this.showingScopeAnimation.Stop();
		}
		this.showingScopeAnimation = ABGActionSet.Action(new ABGAction[0]);
		if (this.targetScopeObjects != null)
		{
			while (this.targetScopeObjects.Count != 0)
			{
				GameObject scope = this.targetScopeObjects[0];
				this.targetScopeObjects.RemoveAt(0);
				UnityEngine.Object.DestroyObject(scope);
			}
		}
		this.targetScopeObjects = null;
	}

	public float EvaluationOfAttackPriority(PvPActor attacker, PvPActor target)
	{
		return 0f;
	}

	public void PvPAIAttackEvaluation(PvPActor attacker, PvPActor target)
	{
	}
}
