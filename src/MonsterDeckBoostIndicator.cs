/*
 * Shows how much boost remains, as maxValue minus value, on a digit indicator, either set at once
 * or counted toward.
 */
using UnityEngine;

public class MonsterDeckBoostIndicator : MonoBehaviour
{
	#region public members: exposure to inspector
	[SerializeField] private GameUIDigitIndicatorController valueIndicator = null;
	#endregion


	#region public members
	public float animationInterval = 0.1F;
	#endregion


	#region mono behaviour implementation
	void Start()
	{
		// UI描画がおかしくなっている要素があるので、パネル深度制御が有効になっているのを無効にする
		UIPanel panel = GetComponent<UIPanel>();
		panel.enabled = false;	
	}
	#endregion


	#region public methods
	public void SetBoostValue(int value, int maxValue, bool animated)
	{
		// Animation time grows with distance: going from a shown 10 to 4 at 0.1 per step takes
		// 0.6s.
		int leftValue = maxValue - value;
		if(animated)
		{
			int cur = (int)this.valueIndicator.GetCurrentValue();
			float duration = Mathf.Abs(leftValue - cur) * this.animationInterval;
			this.valueIndicator.StartProgress(duration, (float)leftValue);
		}
		else
		{
			this.valueIndicator.SetValue((float)leftValue);
		}
	}
	#endregion
}
