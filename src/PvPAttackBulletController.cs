/*
 * Animates an attack as a trail of element-colored circles that fly from the attacker to the
 * target along a Hermite curve. Init spawns the circles and sizes them from the attacker's and
 * target's elements. It also starts an iTween value tween that calls UpdateSingleAttackEffect
 * every frame with a progress value, and each circle trails the one before it by stepDuration. The
 * start point, end point, tangents and circle array are set in Init and read by the update
 * callback, so Init must run before the tween fires. Init returns the flight time so the caller
 * can time its own cleanup.
 */
using System;
using UnityEngine;

public class PvPAttackBulletController : MonoBehaviour
{
	private PvPAttackRecorder vcController;

	public GameObject attackElementEffect;

	public GameObject singleAttackPivot;

	private Vector3 lastSingleAttackEffectTarget;

	private Vector3 lastSingleEnemyAttackEffectStartPosition;

	private GameObject elementCircle;

	private GameObject[] elementCircleList;

	private Vector3 currentStartPosition;

	private Vector3 dir1;

	private Vector3 dir2;

	/// <summary>
	/// Every duration is multiplied by this value, so 2 doubles the flight and scale-up times
	/// instead of speeding them up.
	/// </summary>
	public float speed = 1f;

	public float singleAttackCircleScaleUpDuration = 0.3f;

	public float singleAttackDuration = 0.3f;

	public float singleEnemyAttackDuration = 0.3f;

	public float singleAttackRoundScale = 1f;

	public float elementCircleFirstScale = 10f;

	public float elementCircleLastScale = 256f;

	/// <summary>
	/// Number of circles in the trail; it also sets the length of elementCircleList and stretches
	/// the progress tween's end value.
	/// </summary>
	public int step = 4;

	public float scaleRatio = 0.1f;

	/// <summary>
	/// Progress gap between neighbouring circles; circle i evaluates the curve at val - i *
	/// stepDuration.
	/// </summary>
	public float stepDuration = 0.01f;

	/// <summary>
	/// Circle size multiplier when the attacker's element beats the target's;
	/// non_effectiveScaleRatio below applies when the target resists.
	/// </summary>
	public float effectiveScaleRatio = 2f;

	public float non_effectiveScaleRatio = 0.5f;

	public iTween.EaseType circleEaseType = iTween.EaseType.linear;

	private void Start()
	{
	}

	private void Update()
	{
	}

	public float Init(PvPActor attacker, PvPActor target)
	{
		this.currentStartPosition = attacker.GetFieldPosition(PvPActor.Pivot.Center);
		// dir1 and dir2 become the curve's start and end tangents. dir1 points from the target
		// back toward the attacker with length 10, and dir2 points the opposite way. Each gets a
		// random offset of up to 1 on x and y, so repeated attacks bend differently.
		this.dir1 = this.currentStartPosition - target.GetFieldPosition(PvPActor.Pivot.Center);
		this.dir1.Normalize();
		this.dir1 *= 10f;
		this.dir2 = -this.dir1;
		this.dir1 += Vector3.right * UnityEngine.Random.Range(-1f, 1f) + Vector3.up * UnityEngine.Random.Range(-1f, 1f);
		this.dir1 *= this.singleAttackRoundScale;
		this.dir2 += Vector3.right * UnityEngine.Random.Range(-1f, 1f) + Vector3.up * UnityEngine.Random.Range(-1f, 1f);
		this.dir2 *= this.singleAttackRoundScale;
		// With the defaults this is 0.3 * 1 = 0.3 seconds, which is used for the circle lifetime,
		// the progress tween and the return value.
		float flightDuration = this.singleAttackDuration * this.speed;
		float circleScale = 1f;
		// Fire beats Green, Green beats Water and Water beats Fire, each resisted the other way
		// round; Light and Dark only beat each other. For example, a Fire attacker against a Green
		// target gets circleScale 2, so the circles grow twice as large.
		switch (attacker.GetAttackElement())
		{
		case Element.Fire:
			if (target.mElement == Element.Water)
			{
				circleScale = this.non_effectiveScaleRatio;
			}
			else if (target.mElement == Element.Green)
			{
				circleScale = this.effectiveScaleRatio;
			}
			break;
		case Element.Water:
			if (target.mElement == Element.Fire)
			{
				circleScale = this.effectiveScaleRatio;
			}
			else if (target.mElement == Element.Green)
			{
				circleScale = this.non_effectiveScaleRatio;
			}
			break;
		case Element.Green:
			if (target.mElement == Element.Fire)
			{
				circleScale = this.non_effectiveScaleRatio;
			}
			else if (target.mElement == Element.Water)
			{
				circleScale = this.effectiveScaleRatio;
			}
			break;
		case Element.Light:
			if (target.mElement == Element.Dark)
			{
				circleScale = this.effectiveScaleRatio;
			}
			break;
		case Element.Dark:
			if (target.mElement == Element.Light)
			{
				circleScale = this.effectiveScaleRatio;
			}
			break;
		}
		this.elementCircleList = new GameObject[this.step];
		Vector3 fieldPosition = target.GetFieldPosition(PvPActor.Pivot.Center);
		for (int i = 0; i < this.step; i++)
		{
			// Later circles are smaller: with the defaults, circle 0 is 256, circle 1 is 256/1.1 ≈
			// 233, and circle 3 is 256/1.3 ≈ 197 (times circleScale).
			float circleSize = this.elementCircleLastScale * circleScale;
			circleSize /= (float)i * this.scaleRatio + 1f;
			GameObject circle = UnityEngine.Object.Instantiate(this.attackElementEffect) as GameObject;
			this.elementCircleList[i] = circle;
			// Each circle removes itself when the flight ends; UpdateSingleAttackEffect skips
			// entries that are already destroyed.
			UnityEngine.Object.Destroy(circle, flightDuration);
			circle.transform.parent = base.transform;
			circle.transform.localPosition = attacker.transform.localPosition - Vector3.forward * 60f;
			circle.transform.localScale = Vector3.zero;
			UITextureWithURL circleTexture = circle.GetComponent<UITextureWithURL>();
			this.lastSingleAttackEffectTarget = new Vector3(fieldPosition.x, fieldPosition.y, fieldPosition.z);
			switch (attacker.GetAttackElement())
			{
			case Element.Fire:
				circleTexture.color = TopUIEffectController.GetInstance().elementEffectColorRed;
				break;
			case Element.Water:
				circleTexture.color = TopUIEffectController.GetInstance().elementEffectColorBlue;
				break;
			case Element.Green:
				circleTexture.color = TopUIEffectController.GetInstance().elementEffectColorGreen;
				break;
			case Element.Light:
				circleTexture.color = TopUIEffectController.GetInstance().elementEffectColorYellow;
				break;
			case Element.Dark:
				circleTexture.color = TopUIEffectController.GetInstance().elementEffectColorPurple;
				break;
			}
			circle.transform.localScale = Vector3.one * this.elementCircleFirstScale;
			// Grows the circle from elementCircleFirstScale (10) to its computed size while it
			// flies.
			iTween.ScaleTo(circle, iTween.Hash(new object[]
			{
				"islocal",
				true,
				"scale",
				Vector3.one * circleSize,
				"time",
				this.singleAttackCircleScaleUpDuration * this.speed
			}));
		}
		// Drives the flight. With the defaults the value runs from 0 to 1 + 4 * 0.01 = 1.04, which
		// is enough for the last circle, offset by 0.03, to reach the end of the curve.
		iTween.ValueTo(base.gameObject, iTween.Hash(new object[]
		{
			"time",
			flightDuration,
			"from",
			0f,
			"to",
			1f + this.step * this.stepDuration,
			"onupdate",
			"UpdateSingleAttackEffect",
			"easetype",
			this.circleEaseType
		}));
		iTween.ValueTo(base.gameObject, iTween.Hash(new object[]
		{
			"time",
			flightDuration * 0.15f,
			"from",
			0f,
			"to",
			1f + this.step * this.stepDuration,
			"onupdate",
			"BlankUpdate",
			"easetype",
			this.circleEaseType
		}));
		return flightDuration;
	}

	private void BlankUpdate(float val)
	{
		val++;
	}

	private void UpdateSingleAttackEffect(float val)
	{
		int circleCount = this.elementCircleList.Length;
		for (int i = 0; i < circleCount; i++)
		{
			if (!(this.elementCircleList[i] == null))
			{
				// Each circle's curve parameter is clamped to [0, 1]. At val 0.5, circle 2 sits at
				// 0.48, and circles that have not started yet stay at the start point.
				this.elementCircleList[i].transform.localPosition = HermiteCalculator.GetPointByHermite(this.currentStartPosition, this.lastSingleAttackEffectTarget, this.dir1, this.dir2, Mathf.Min(1f, Mathf.Max(0f, val - i * this.stepDuration)));
				Vector3 localPosition = this.elementCircleList[i].transform.localPosition;
				// z is overwritten after the curve is evaluated, so the curve's own z has no
				// effect on draw depth.
				localPosition.z = -250f;
				this.elementCircleList[i].transform.localPosition = localPosition;
			}
		}
	}
}
