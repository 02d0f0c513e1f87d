/*
 * Shows a floating damage or heal number built from one digit sprite per character.
 * StartShowSequence stores the value, element, affinity and heal flag in fields, works out the
 * number to show first, builds the digits through InitDamageLabel and starts the Pop coroutine.
 * Pop bounces each digit in turn. When the last bounce ends, iTween calls StartAffinityEffect,
 * which either counts the number up or down while the label grows or shrinks, or goes straight to
 * Kill. Kill fades the digits, optionally messages reciever, and destroys the object.
 */
using UnityEngine;
using System.Collections.Generic;

public class DamageLabelController : MonoBehaviour {
    
    /// <summary>
    /// Digit tints for damage, picked by GetColorByElement; the field named Purple is the Dark
    /// colour and defaults to black.
    /// </summary>
    [SerializeField] private Color elementEffectColorNone = Color.white;
    [SerializeField] private Color elementEffectColorRed = Color.red;
    [SerializeField] private Color elementEffectColorGreen = Color.green;
    [SerializeField] private Color elementEffectColorBlue = Color.blue;
    [SerializeField] private Color elementEffectColorYellow = Color.yellow;
    [SerializeField] private Color elementEffectColorPurple = Color.black;
    /// <summary>
    /// Tint for every digit of a heal, used in place of the element colour.
    /// </summary>
    [SerializeField] Color elementEffectColorPink = new Color32(245, 143, 152, 255);

    
    /// <summary>
    /// Template digit sprite: it is cloned once per character, and its local position is the centre
    /// the digits are laid out around.
    /// </summary>
    public UISprite labelObject;

    /// <summary>
    /// Horizontal spacing between digits, and with unitHeight the value written into each clone's
    /// localScale.
    /// </summary>
    public int unitWidth;
    public int unitHeight;

    
    /// <summary>
    /// Number currently shown; the scale updates interpolate away from it without changing it.
    /// </summary>
    private int damage;
    /// <summary>
    /// Read by StartAffinityEffect: -1 and 1 start a scale effect, and any other value goes
    /// straight to the fade-out.
    /// </summary>
    private int affinity;
    private Element element;
    /// <summary>
    /// Local position when the sequence starts, the anchor for the rise or drop in the scale
    /// updates.
    /// </summary>
    private Vector3 initialPosition;
    private bool isHeal;
    
    /// <summary>
    /// Optional object that receives the Callback message when the fade-out completes.
    /// </summary>
    public GameObject reciever;
    public string Callback;

    public float popTime = 0.2f;
    public float delay = 0.1f;
    public float popUpHeight = 30.0f;

    public float scalingDuration = 0.5f;
    public iTween.EaseType scalingEaseType = iTween.EaseType.linear;

    public float fadeOutTime = 0.3f;

    /// <summary>
    /// Digit clones from the latest InitDamageLabel call, in left-to-right order.
    /// </summary>
    private List<GameObject> labels = new List<GameObject>();

    /// <summary>
    /// Scale each sequence starts at; a critical hit multiplies it by 1.8 and the field keeps that
    /// product.
    /// </summary>
    private Vector3 initialScale = Vector3.one;
    public float scalingDistance = 40.0f;
    public float scalingDelay = 0.2f;
    public float scaleUpRatio = 1.5f;
    public float scaleDownRatio = .75f;

    public float fadeOutScale = 1.5f;
    public float fadeOutDelay = 0.4f;

    
    /// <summary>
    /// Elements without a case fall back to the None colour.
    /// </summary>
    private Color GetColorByElement(Element element) {
        switch (element) {
            case Element.None:
                return elementEffectColorNone;
            case Element.Fire:
                return elementEffectColorRed;
            case Element.Green:
                return elementEffectColorGreen;
            case Element.Water:
                return elementEffectColorBlue;
            case Element.Light:
                return elementEffectColorYellow;
            case Element.Dark:
                return elementEffectColorPurple;
            default:
                return elementEffectColorNone;
        }
    }
    
    private void InitDamageLabel(int damage, bool allowZero = false) {
        // With allowZero false, a zero leaves the existing digits untouched; otherwise all
        // previous clones are destroyed before the new ones are made.
        if (damage != 0 || allowZero) {
            foreach (var g in labels) {
                Destroy(g);
            }
            labels.Clear();
            string text = damage.ToString();
            Vector3 unitTargetPosition = labelObject.transform.localPosition;
            // Shifts the start left by half a unit per extra digit so the row is centred on the
            // template: "123" with unitWidth 20 starts at -20 and places digits at -20, 0 and 20.
            // unitWidth/2 is integer division, so an odd width rounds down.
            unitTargetPosition -= (new Vector3(this.unitWidth/2, 0, 0)) * (text.Length - 1);
            for (int i = 0; i < text.Length; i++) {        
                GameObject g = Instantiate(labelObject.gameObject) as GameObject;
                g.transform.parent = this.transform;
                g.transform.localPosition = unitTargetPosition + new Vector3(unitWidth, 0, 0) * i;
                // The sprite name is the prefix plus the character; heals ignore the element and
                // take the pink tint.
                g.GetComponent<UISprite>().spriteName = "num_damage_" + text[i];
                if (!isHeal) {
                    g.GetComponent<UISprite>().color = GetColorByElement(element);
                } else {
                    g.GetComponent<UISprite>().color = elementEffectColorPink;
                }
                g.transform.localScale = new Vector3(unitWidth, unitHeight, 0);
                labels.Add(g);
                g.SetActive(true);
            }
        }
    }
    
    /// <summary>
    /// For outgoing damage (not to the player, not a heal), the first number is val with the
    /// affinity multiplier undone, and the scale effect then counts back to about val. For example,
    /// val 90 with affinity 1 shows 60 and ScaleUp counts to 90. Affinity -1 shows 180 and
    /// ScaleDown counts to 90. Dark or Light with affinity -1 shows 100 and counts to 90.
    /// </summary>
    public void StartShowSequence(int val, Element element, bool isCritical, int affinity = 0, bool isHeal = false, bool inbToPlayer = false) {
        this.damage = val;
        this.affinity = affinity;
        this.element = element;
        this.isHeal = isHeal;
        initialPosition = transform.localPosition;
        // Inside this block the unqualified damage is the field, and affinity is the parameter.
        if (!inbToPlayer && !isHeal) {
            if ((element == Element.Dark || element == Element.Light) && affinity == -1) {
                this.affinity = -1;
                damage = (int) Mathf.Round(damage * 1.1111112f); // 10 / 9
            }
            else {
                if (affinity== 1) {
                    damage = (int) Mathf.Round(damage * 0.6666667f); // 2 / 3
                }
                else {
                    if (affinity== -1) {
                        damage = (int) Mathf.Round(damage *2f);
                    }
                }
            }
        }
        var forceZeroesOnBosses = false;
        // A result below 1 becomes 1, or 0 in PvP with zero display forced on; affinity is cleared
        // so StartAffinityEffect goes straight to Kill.
        if (damage < 1) {
            // asynchronous pvp 에서 보스 히트시 데미지 1 올라가는 문제때문에 하는 임시방편 코드
            if (Labyrinth.GetInstance().IsPvp()) {
                this.damage = 0;
                forceZeroesOnBosses = true;
            } else {
                this.damage = 1;
            }
            this.affinity = 0;
        }
        if (isCritical) {
            initialScale = initialScale * 1.8f;
        }
        transform.localScale = initialScale;
        
        // Depth is set on the template before cloning, so every digit clone inherits it.
        labelObject.depth = 10;
        InitDamageLabel(this.damage, forceZeroesOnBosses);
        // The forced-zero flag is passed on so Pop also animates a 0.
        StartCoroutine(Pop(forceZeroesOnBosses));
    }
    
    private System.Collections.IEnumerator Pop(bool allowZero = false) {
        foreach (var label in labels) { // 나오자마자 보이지 않도록 처리.
            label.SetActive(false);
        }
        // Digits appear one at a time, delay seconds apart; each rises popUpHeight over popTime
        // and returns over the next popTime. With three digits, delay 0.1 and popTime 0.2, the
        // last digit starts at 0.2 s and StartAffinityEffect runs at about 0.6 s.
        if (damage>0 || allowZero) {
            // index counts from 1 so it equals lastIndex on the final digit, the only one whose
            // return tween carries the completion callback.
            int index = 1;
            int lastIndex = labels.Count;
            foreach (var label in labels) {
                label.SetActive(true);
                if (index == lastIndex) {// 마지막 숫자가 시작하는 타이밍을 정확하게 잡기 위해 딜레이되는 시간까지 포함.
                    iTween.MoveTo(label, iTween.Hash("islocal",true,
                                                     "position", label.transform.localPosition + new Vector3(0, popUpHeight, 0),
                                                     "time", popTime,
                                                     "easetype", iTween.EaseType.easeOutCubic));
                    iTween.MoveTo(label, iTween.Hash("delay", popTime, "islocal", true, "position", label.transform.localPosition, "time", popTime, "oncompletetarget", gameObject, "oncomplete", "StartAffinityEffect",
                                                                    "easetype", iTween.EaseType.easeInCubic));
                } else {
                    iTween.MoveTo(label, iTween.Hash("islocal",true,
                                                     "position", label.transform.localPosition + new Vector3(0, popUpHeight, 0),
                                                     "time", popTime,
                                                     "easetype", iTween.EaseType.easeOutCubic));
                    iTween.MoveTo(label, iTween.Hash("delay", popTime,
                                                     "islocal", true,
                                                     "position", label.transform.localPosition,
                                                     "time", popTime,
                                                     "easetype", iTween.EaseType.easeInCubic));
                }
                index++;
                yield return new WaitForSeconds(delay);
            }
        }
        else {
            // With nothing to show, the whole object bounces instead, so the sequence still
            // reaches StartAffinityEffect.
            iTween.MoveTo(this.gameObject, iTween.Hash("islocal",true,
                                             "position", this.gameObject.transform.localPosition + new Vector3(0, popUpHeight, 0),
                                             "time", popTime,
                                             "easetype", iTween.EaseType.easeOutCubic));
            iTween.MoveTo(this.gameObject, iTween.Hash("delay", popTime,
                                             "islocal", true,
                                             "position", this.gameObject.transform.localPosition,
                                             "time", popTime,
                                             "oncompletetarget", this.gameObject,
                                             "oncomplete", "StartAffinityEffect",
                                             "easetype", iTween.EaseType.easeInCubic));
        }
    }
    
    /// <summary>
    /// Called by iTween when the last bounce ends.
    /// </summary>
    private void StartAffinityEffect() {
        switch (affinity) {
            default:
                Kill();
                break;
            case -1:
                ScaleDown();
                break;
            case 1:
                ScaleUp();
                break;
        } 
    }
    
    /// <summary>
    /// After scalingDelay, counts the number up by 1.5x while rising scalingDistance and growing to
    /// scaleUpRatio; DidScale then starts the fade.
    /// </summary>
    private void ScaleUp() {
        iTween.ValueTo(gameObject, iTween.Hash(
            "delay", scalingDelay,
            "from", 0.0f,
            "to", 1.0f,
            "time", scalingDuration,
            "onupdate", "ScaleUpUpdate",
            "oncompletetarget", gameObject,
            "easetype", scalingEaseType,
            "oncomplete", "DidScale"
        ));
    }

    /// <summary>
    /// val runs from 0 to 1 on the scalingEaseType curve; every update destroys and rebuilds the
    /// digit clones for the interpolated number.
    /// </summary>
    private void ScaleUpUpdate(float val) {
        InitDamageLabel((int)Mathf.Lerp(this.damage, this.damage * 1.5f, val), false);
        transform.localPosition = Vector3.Lerp(initialPosition, initialPosition + Vector3.up * scalingDistance, val);
        transform.localScale = initialScale * Mathf.Lerp(1.0f, scaleUpRatio, val);
    }


    private void ScaleDown() {
        iTween.ValueTo(gameObject, iTween.Hash(
            "delay", scalingDelay,
            "from", 0.0f,
            "to", 1.0f,
            "time", scalingDuration,
            "onupdate", "ScaleDownUpdate",
            "oncompletetarget", gameObject,
            "easetype", scalingEaseType,
            "oncomplete", "DidScale"
        ));
    }

    /// <summary>
    /// Dark and Light count down by 1.1, and other elements by half, matching the multipliers
    /// StartShowSequence undid; the label sinks scalingDistance and shrinks to scaleDownRatio.
    /// </summary>
    private void ScaleDownUpdate(float val) {
        if (element == Element.Dark || element == Element.Light) {
            InitDamageLabel((int)Mathf.Lerp(this.damage, this.damage / 1.1f, val), false);
        }
        else {
            InitDamageLabel((int)Mathf.Lerp(this.damage, this.damage / 2.0f, val), false);
        }
        transform.localPosition = Vector3.Lerp(initialPosition, initialPosition + Vector3.down * scalingDistance, val);
        transform.localScale = initialScale * Mathf.Lerp(1.0f, scaleDownRatio, val);
    }

    private void DidScale() {
        Kill();
    }

    /// <summary>
    /// Fades every digit after fadeOutDelay over fadeOutTime; the Callback message goes out only
    /// when reciever is set.
    /// </summary>
    private void Kill() {
        if (reciever != null) { 
            iTween.ValueTo(gameObject, iTween.Hash(
                "delay", fadeOutDelay,
                "from", 0.0f,
                "to", 1.0f,
                "onupdate", "FadeOutUpdate",
                "oncompletetarget", reciever,
                "oncomplete", Callback,
                "time", fadeOutTime));
        }
        else {
            iTween.ValueTo(gameObject, iTween.Hash(
                "delay", fadeOutDelay,
                "from", 0.0f,
                "to", 1.0f,
                "onupdate", "FadeOutUpdate",
                "time", fadeOutTime));
        }
        // Scheduled 0.1 s after the fade should end (0.4 + 0.3 + 0.1 = 0.8 s with the defaults),
        // so the fade and its callback run first.
        Destroy(this.gameObject, fadeOutDelay + fadeOutTime + 0.1f);
    }

    /// <summary>
    /// Alpha goes from 1 at val 0 to 0 at val 1 on all current digit clones.
    /// </summary>
    private void FadeOutUpdate(float val) {
        foreach (var label in labels) {
            label.GetComponent<UISprite>().alpha = 1.0f - val;
        }
    }
    
    
}
