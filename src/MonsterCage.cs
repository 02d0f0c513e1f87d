/*
 * Holds one monster card in a battle slot, together with the effects around it. Awake builds a
 * skill particle and fixes the card pivot's depth, and Initialize then creates the card under that
 * pivot. The boost, additional-attack and popup objects are created on request, and each is
 * checked for null before use, so calls on a missing one do nothing. Fades and the attack lift use
 * iTween.ValueTo, which sends each tweened value to the method named in onupdate. MoveTo and
 * ScaleTo keep ABGAction handles and stop the previous one first.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public class MonsterCage : MonoBehaviour
{
    public enum CageState
    {
        Wait,
        Attack,
        AddtionalAttack,
    }

    public CageState state;
    /// <summary>
    /// Found in Awake by child name; the card and both indicators are parented under it.
    /// </summary>
    private Transform cardPivot;
    public MonsterCard monsterCardPrefab;
    public GameObject boostIndicatorPrefab;
    public GameObject skillStar;
    /// <summary>
    /// Instance of skillStar, switched on by EnableSkill and off by DisableSkill and
    /// StartAttackAnimation.
    /// </summary>
    private ParticleSystem particle;
    MonsterSlotBoostIndicator boostIndicator;

    [SerializeField]
    private GameObject additionalAttackIndicatorPrefab;
    AdditionalAttackIndicator additionalAttackIndicator;

    [SerializeField]
    private GameObject popupContainerPrefab;
    MonsterSlotPopupContainer popupContainer;

    MonsterCard monsterCard;

    /// <summary>
    /// localPosition recorded by StartAttackAnimation; UpdateAttackAnimation lifts from its y.
    /// </summary>
    Vector3 originalPosition;

    ABGAction moveAnimation;
    ABGAction scaleAnimation;


    /// <summary>
    /// Must run before Initialize and the Create methods, which all need cardPivot.
    /// </summary>
    void Awake()
    {
        GameObject lamp = Instantiate(skillStar) as GameObject;
        particle = lamp.GetComponent<ParticleSystem>();
        particle.gameObject.SetActive(false);

        cardPivot = transform.FindChild("CardPivot");

        // Parenting under the pivot gives the particle scale 1 and a spot 1 unit toward -z.
        // Reparenting to the pivot's parent keeps that world placement, since assigning
        // Transform.parent keeps world position, but the particle no longer follows the pivot.
        particle.transform.parent = cardPivot;
        particle.transform.localScale = Vector3.one;
        particle.transform.localPosition = -Vector3.forward * 1.0f;
        particle.transform.parent = cardPivot.transform.parent;

        // Only the pivot's local z changes, to -10; x and y are kept.
        Vector3 v = cardPivot.transform.localPosition;
        v.z = -10;
        cardPivot.transform.localPosition = v;
    }

    public MonsterCard GetMonsterCard()
    {
        return monsterCard;
    }

    public void InitDepth(int index)
    {
    }

    /// <summary>
    /// Every UIWidget in the new card has its depth raised by 20, e.g. 3 becomes 23, so the card
    /// draws above widgets of lower depth.
    /// </summary>
    public void Initialize(MonsterData monsterData)
    {
        monsterCard = Instantiate(monsterCardPrefab) as MonsterCard;
        monsterCard.transform.parent = cardPivot;
        monsterCard.transform.localPosition = Vector3.zero;
        monsterCard.transform.localScale = Vector3.one;

        monsterCard.SetMonsterData(monsterData, null);

        UIWidget[] widgetArray = monsterCard.GetComponentsInChildren<UIWidget>();
        foreach (UIWidget widget in widgetArray)
        {
            widget.depth += 20;
        }
    }

    /// <summary>
    /// Uses the prefab's own scale and position under the pivot, then hides the indicator
    /// immediately without animation until ShowAdditionalAttackIndicator runs.
    /// </summary>
    public void CreateAdditionalAttackIndicator()
    {
        GameObject indicatorObject = Instantiate(additionalAttackIndicatorPrefab) as GameObject;
        indicatorObject.transform.parent = cardPivot;
        indicatorObject.transform.localScale = additionalAttackIndicatorPrefab.transform.localScale;
        indicatorObject.transform.localPosition = additionalAttackIndicatorPrefab.transform.localPosition;
        indicatorObject.SetActive(true);

        additionalAttackIndicator = indicatorObject.GetComponent<AdditionalAttackIndicator>();
        additionalAttackIndicator.Hide(false, 0.0f);
    }

    /// <summary>
    /// Coroutine, so it must be started with StartCoroutine. It shows the indicator, waits 1 s,
    /// then starts an animated hide with a further 1 s delay. The wait still runs when no indicator
    /// exists.
    /// </summary>
    public IEnumerator ShowAdditionalAttackIndicator(bool animated, float delay = 0.0f)
    {
        if (additionalAttackIndicator != null)
            additionalAttackIndicator.Show(animated, delay);

        yield return new WaitForSeconds(1.0f);

        HideAdditionalAttackIndicator(true, 1.0f);
    }

    public void HideAdditionalAttackIndicator(bool animated, float delay = 0.0f)
    {
        if (additionalAttackIndicator != null)
            additionalAttackIndicator.Hide(animated, delay);
    }

    /// <summary>
    /// Creates the indicator only once, and later calls return the same instance. It sits 5 units
    /// toward -z in the pivot with zero rotation.
    /// </summary>
    public MonsterSlotBoostIndicator CreateBoostIndicator()
    {
        if (boostIndicator == null)
        {
            GameObject indicatorObject = Instantiate(boostIndicatorPrefab) as GameObject;
            indicatorObject.transform.parent = cardPivot;
            indicatorObject.transform.localScale = boostIndicatorPrefab.transform.localScale;
            indicatorObject.transform.localPosition = -Vector3.forward * 5.0f;
            indicatorObject.transform.localEulerAngles = Vector3.zero;

            boostIndicator = indicatorObject.GetComponent<MonsterSlotBoostIndicator>();
        }

        return boostIndicator;
    }

    /// <summary>
    /// Parented to the cage itself rather than the pivot. Each call creates a new container and
    /// keeps only the latest.
    /// </summary>
    public void CreatePopupContainer()
    {
        GameObject indicatorObject = Instantiate(popupContainerPrefab) as GameObject;
        indicatorObject.transform.parent = transform;
        indicatorObject.transform.localScale = popupContainerPrefab.transform.localScale;
        indicatorObject.transform.localPosition = popupContainerPrefab.transform.localPosition;

        popupContainer = indicatorObject.GetComponent<MonsterSlotPopupContainer>();
    }

    /// <summary>
    /// Does nothing until CreatePopupContainer has run.
    /// </summary>
    public void ShowPopup(MonsterSlotPopup.Type type, object parameter = null, float delay = 0.0f)
    {
        if (popupContainer != null)
            popupContainer.ShowPopup(type, parameter, delay);
    }

    void DidRetain()
    {
    }

    /// <summary>
    /// Activates the particle and tweens from 0 to 1 over 0.2 s into UpdateLampAlpha; DisableSkill
    /// runs the reverse.
    /// </summary>
    public void EnableSkill()
    {
        particle.gameObject.SetActive(true);
        iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", 1.0f, "time", 0.2f, "onupdate", "UpdateLampAlpha"));
    }

    public void DisableSkill()
    {
        particle.gameObject.SetActive(false);
        iTween.ValueTo(gameObject, iTween.Hash("from", 1.0f, "to", 0, "time", 0.2f, "onupdate", "UpdateLampAlpha"));
    }

    public void EnableBoostIndicator()
    {
        if (boostIndicator != null)
            boostIndicator.Enable();
    }

    public void DisableBoostIndicator()
    {
        if (boostIndicator != null)
            boostIndicator.Disable();
    }

    /// <summary>
    /// Toggles the skill particle only when a boost indicator exists; the indicator itself is not
    /// touched.
    /// </summary>
    public void StartBoostGaugeGlowing()
    {
        if (boostIndicator != null)
        {
            this.EnableSkill();
        }
    }

    public void StopBoostGaugeGlowing()
    {
        if (boostIndicator != null)
        {
            this.DisableSkill();
        }
    }

    /// <summary>
    /// The gauge gets value/maxValue, e.g. 3 of 4 gives 0.75; a maxValue of 0 yields infinity or
    /// NaN under float division.
    /// </summary>
    public void SetBoostValue(int value, int maxValue, bool animated, System.Action didFinishDelegate = null)
    {
        if (boostIndicator != null)
        {
            boostIndicator.SetBoostValue(value, maxValue, animated, didFinishDelegate);
            boostIndicator.SetSkillGauge((float)value / (float)maxValue);
        }
    }

    public void SetSkillStockCount(int value, int maxValue, bool withEffect)
    {
        if (boostIndicator != null)
        {
            boostIndicator.SetSkillStockCount(value, maxValue, withEffect);
        }
    }

    /// <summary>
    /// Sets the alpha of every UIWidget under the cage, the card included, to val.
    /// </summary>
    void InitAlpha(float val)
    {
        UIWidget[] widgetArray = GetComponentsInChildren<UIWidget>();
        foreach (UIWidget widget in widgetArray)
        {
            widget.alpha = val;
            widget.transform.localPosition += Vector3.zero;
        }
    }

    public void FadeIn()
    {
        iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", 1.0f, "time", 0.2f, "onupdate", "UpdateFadeAnimation"));
    }

    public void FadeOut()
    {
        iTween.ValueTo(gameObject, iTween.Hash("from", 1.0f, "to", 0, "time", 0.2f, "onupdate", "UpdateFadeAnimation"));
    }

    /// <summary>
    /// Two tweens start together: a 0.2 s fade out, and a fade in delayed 0.2 s whose onstart moves
    /// the cage, so the jump happens while it is invisible.
    /// </summary>
    public void FadeOutIn(Vector3 position)
    {
        iTween.ValueTo(gameObject, iTween.Hash("from", 1.0f, "to", 0, "time", 0.2f, "onupdate", "UpdateFadeAnimation"));
        iTween.ValueTo(gameObject, iTween.Hash("delay", 0.2f, "from", 0, "to", 1.0f, "time", 0.2f, "onstart", "OnStartFadeOut", "onstartparams", position, "onupdate", "UpdateFadeAnimation"));
    }

    /// <summary>
    /// Sets world position, so the argument must be in world space.
    /// </summary>
    void OnStartFadeOut(Vector3 position)
    {
        transform.position = position;
    }

    void UpdateFadeAnimation(float val)
    {
        InitAlpha(val);
    }


    /// <summary>
    /// Records the rest position, hides the particle and boost indicator, then tweens from 0 to 1
    /// over 0.2 s with easeInQuint.
    /// </summary>
    public void StartAttackAnimation()
    {
        originalPosition = transform.localPosition;
        this.particle.gameObject.SetActive(false);
        this.DisableBoostIndicator();
        iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", 1.0f, "time", 0.2f, "easetype", iTween.EaseType.easeInQuint, "onupdate", "UpdateAttackAnimation"));
    }

    /// <summary>
    /// Keeps the current x and z and sets y to originalPosition.y plus 100*val while alpha becomes
    /// 1-val; e.g. val 0.5 lifts 50 units at half alpha.
    /// </summary>
    void UpdateAttackAnimation(float val)
    {
        Vector3 pos = transform.localPosition;
        transform.localPosition = Vector3.Lerp(new Vector3(pos.x, originalPosition.y, pos.z),
                                               new Vector3(pos.x, originalPosition.y + 100, pos.z), val);
        InitAlpha(1.0f - val);
    }

    /// <summary>
    /// Stops any running move first. Only x and y are tweened, and the completion callback snaps
    /// the full position, z included, in the chosen space.
    /// </summary>
    public void MoveTo(Vector3 position, bool isLocal, float time, float delay = 0.0f)
    {
        if (this.moveAnimation != null)
            this.moveAnimation.Stop();

        this.moveAnimation = ABGActioniTween.Action(
            this.gameObject, "MoveTo",
            "delay", delay,
            "time", time,
            "x", position.x,
            "y", position.y,
            "islocal", isLocal,
            "easetype", iTween.EaseType.easeOutQuint
        ).Play(() =>
        {
            if (isLocal)
                this.transform.localPosition = position;
            else
                this.transform.position = position;
        });
    }

    /// <summary>
    /// Like MoveTo, but the scale vector is passed whole and there is no snap on completion.
    /// </summary>
    public void ScaleTo(Vector3 scale, bool isLocal, float time, float delay = 0.0f)
    {
        if (this.scaleAnimation != null)
            this.scaleAnimation.Stop();

        this.scaleAnimation = ABGActioniTween.Action(
            this.gameObject, "ScaleTo",
            "delay", delay,
            "time", time,
            "scale", scale,
            "islocal", isLocal,
            "easetype", iTween.EaseType.easeOutQuint
        ).Play();
    }
}
