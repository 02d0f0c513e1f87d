/*
 * Puts a number in a label and destroys its own GameObject after duration seconds. Show uses only
 * countValue.
 */
using UnityEngine;

public class SkillChargeIndicator : MonoBehaviour 
{
	[SerializeField] private UILabel	countLabel;
	[SerializeField] private float		countMargin;
	[SerializeField] private float		duration = 0.2f;

	private Vector3		lastPosition;

	private void Start()
	{
	}	
	
	private void Update()
	{
	}

	private void OnDestroy()
	{		
	}
	public void Show( int countValue, Vector3 lastPos, Vector3 newPos, bool isAnim )
	{
		countLabel.text	= string.Format( "{0}", countValue );
		
		Destroy( gameObject, duration );
	}
}
