/*
 * Spawns the raid or normal victory effect under the pivot. It then starts an iTween MoveTo with a
 * 3 second delay, whose completion calls AnimationComplete on this object by name.
 */
using UnityEngine;
using System.Collections;

public class Victory : MonoBehaviour {

    private const float kAnimationDelay = 0.3f;

	/// <summary>
	/// Set by the caller. If it is left null, completion does nothing.
	/// </summary>
	public System.Action didFinishAnimationDelegate;

    [SerializeField] private GameObject effectPivot;
    [SerializeField] private GameObject normalEffectPrefab;
    [SerializeField] private GameObject raidEffectPrefab;

    private void Start() {
        GameObject prefab = Labyrinth.GetInstance().IsRaid() ? raidEffectPrefab : normalEffectPrefab;
        var instance = Instantiate(prefab) as GameObject;
        // Setting transform.parent keeps the world transform. The next two lines restore the
        // prefab's local scale and position under the pivot.
        instance.transform.parent = effectPivot.transform;
        instance.transform.localScale = prefab.transform.localScale;
        instance.transform.localPosition = prefab.transform.localPosition;

        Hashtable animationParams = new Hashtable();
        animationParams.Add("onComplete", "AnimationComplete");
        animationParams.Add("onCompleteTarget", this.gameObject);
        animationParams.Add("delay", 3.0f);

        iTween.MoveTo(this.gameObject, animationParams);

    }

	private void OnClick() {
	}
	
	private void AnimationComplete() {
		if (didFinishAnimationDelegate != null) {
			didFinishAnimationDelegate();
		}
	}
}
