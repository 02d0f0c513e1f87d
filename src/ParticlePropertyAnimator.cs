/*
 * Tweens a float from fromValue to toValue after delay over duration with the chosen easing, and
 * writes each step into the ParticleSystem property named by propertyName, which is looked up by
 * reflection once in Start.
 */
using UnityEngine;
using System.Reflection;

public class ParticlePropertyAnimator : MonoBehaviour {
	[SerializeField]
	private ParticleSystem target;
	[SerializeField]
	private string propertyName;
	[SerializeField]
	private iTween.EaseType easeType = iTween.EaseType.linear;
	[SerializeField]
	private float fromValue;
	[SerializeField]
	private float toValue;
	[SerializeField]
	private double delay;
	[SerializeField]
	private double duration;
	
	private PropertyInfo propertyInfo;
	
	private void Start() {
		propertyInfo = typeof(ParticleSystem).GetProperty(propertyName);
		iTween.ValueTo(gameObject, iTween.Hash(
			"delay", delay, "time", duration, "from", fromValue, "to", toValue, "easetype", easeType,
			"onupdatetarget", gameObject, "onupdate", "DidUpdateValue"));
	}
	
	private void Update() {
	}
	
	/// <summary>
	/// Only int, float and double properties are written, and the int cast truncates, so 2.9
	/// becomes 2. An unknown name leaves propertyInfo null and every update does nothing.
	/// </summary>
	private void DidUpdateValue(float value) {
		if (target != null && propertyInfo != null) {
			if (propertyInfo.PropertyType == typeof(int)) {
				propertyInfo.SetValue(target, (int)value, null);
			} else if (propertyInfo.PropertyType == typeof(float)) {
				propertyInfo.SetValue(target, (float)value, null);
			} else if (propertyInfo.PropertyType == typeof(double)) {
				propertyInfo.SetValue(target, (double)value, null);
			}
		}
	}
}
