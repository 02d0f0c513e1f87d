/*
 * Displays a non-negative integer as odometer-style rolling digits. Start builds one group per
 * decimal place, each with three stacked labels for the previous, current and next digit, and
 * derives the largest value that fits. SetValue clamps the target and scrolls the ones place by
 * one step. iTween completion callbacks then count the value by one, re-label and re-center the
 * group, and start the next step until the target is reached.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIRollingDigits : MonoBehaviour
{
	public int mNumDigits = 1;
	private int mMaxValue = 9;
	private int mDigitWidth;
	private int mDigitHeight;
	private float mMoveSpeed = 0.1f;
	private int mCurrentValue = 0;
	private int mTargetValue = 0;
	/// <summary>
	/// Indexed first by place (0 = ones), then by row: 0 is the label above, 1 the centered one, 2
	/// the one below.
	/// </summary>
	private List<List<UISysFontLabel>> mDigitGroupLabels = new List<List<UISysFontLabel>>();
	private List<GameObject> mDigitGroups = new List<GameObject>();
	public GameObject mDigitPrefab;
	
	// Use this for initialization
	void Start()
	{
		GameObject digitSprite = mDigitPrefab.transform.Find("DigitSprite").gameObject;
		mDigitWidth = (int)digitSprite.transform.localScale.x;
		mDigitHeight = (int)digitSprite.transform.localScale.y;
		
		string name = "0";
		// Place 0 sits rightmost, and each higher place sits one width further left; e.g. 3 digits
		// of width 20 give x = 40, 20, 0.
		float xPos = (mNumDigits - 1) * mDigitWidth;
		for(int i = 0; i < mNumDigits; i++)
		{
			GameObject digitGroup = new GameObject(name);
			digitGroup.transform.parent = gameObject.transform;
			digitGroup.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			digitGroup.transform.localPosition = new Vector3(xPos, 0.0f, 0.0f);

			List<UISysFontLabel> groupLabels = new List<UISysFontLabel>();

			int yPos = mDigitHeight;
			for(int j = 0; j < 3; j++)
			{
				GameObject digit = Instantiate(mDigitPrefab) as GameObject;
				digit.transform.parent = digitGroup.transform;
				digit.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				digit.transform.localPosition = new Vector3(0, yPos, 0.0f);

				
				UISysFontLabel sysFontLabel = digit.transform.Find("DigitText").gameObject.GetComponent<UISysFontLabel>();

				if(j==0)
				{
					sysFontLabel.Text = "9";
				}
				else
				{
					sysFontLabel.Text = (j - 1).ToString();
				}

				groupLabels.Add(sysFontLabel);

				yPos -= mDigitHeight;
			}
			mDigitGroupLabels.Add(groupLabels);
			mDigitGroups.Add(digitGroup);

			name += "0";
			xPos -= mDigitWidth;
		}

		string maxName = "";
		for(int i = 0; i < mNumDigits; i++)
		{
			maxName += "9";
		}
		
		// For 3 digits the string is "999", so SetValue clamps targets to 0..999.
		int.TryParse(maxName, out mMaxValue);
	}
	
	// Update is called once per frame
	void Update()
	{
	}

	public void SetValue(int inValue)
	{
		if(mTargetValue==inValue)
		{
			return;
		}

		mTargetValue = inValue;
		
		if(mTargetValue > mMaxValue)
		{
			mTargetValue = mMaxValue;
		}
		else if(mTargetValue < 0)
		{
			mTargetValue = 0;
		}
		
		if(mTargetValue > mCurrentValue)
		{
			AnimateDigit(0, true);
		}
		else if(mTargetValue < mCurrentValue)
		{
			AnimateDigit(0, false);
		}
	}

	private void RealignDigit(int inPlace, bool inbIncrement)
	{
		int divideNumber = (int)Mathf.Pow(10, mNumDigits);
		divideNumber = divideNumber / divideNumber;

		
		int digit = 9;

		if(mCurrentValue > 0)
		{
			// Labels are rebuilt from the value one below current, so the centered second label
			// (digit+1) shows the current digit; e.g. current 20 at place 0 reads 9 from 19,
			// giving rows 9, 0, 1.
			string currentValueStr = (mCurrentValue - divideNumber).ToString().PadLeft(mNumDigits, '0');
			int.TryParse(currentValueStr.Substring(currentValueStr.Length - 1 - inPlace, 1), out digit);
			
			// After a decrement, a higher place reads one too high from current-1, so it is
			// lowered; e.g. 20 to 19 at tens reads 1 from 18, becomes 0, giving rows 0, 1, 2.
			if(inPlace>0 && !inbIncrement)
			{
				digit--;
			}
		}
		
		for(int i = 0; i < 3; i++)
		{
			if(digit < 0)
			{
				digit = 9;
			}
			else if(digit > 9)
			{
				digit = 0;
			}
			
			mDigitGroupLabels[inPlace][i].Text = digit.ToString();
			
			digit++;
		}
		
		float p_relative_x = mDigitGroups[inPlace].transform.localPosition.x;
		// Snapping y back to 0 undoes the tween's move so the re-labeled middle row is centered
		// again.
		mDigitGroups[inPlace].transform.localPosition = new Vector3(p_relative_x, 0.0f, 0.0f);
	}

	private void AnimateDigit(int inPlace, bool inbIncrement)
	{
		if(mDigitGroups.Count == 0)
		{
			return;
		}
		
		Hashtable animeArgs = new Hashtable();
	
		if(inbIncrement)
		{
			// Moving the group up one height brings the lower "next" label to the center; moving
			// down brings the upper "previous" label.
			animeArgs.Add("y", mDigitHeight);
			animeArgs.Add("onComplete", "FinishMoveUp");
		}
		else
		{
			animeArgs.Add("y", -mDigitHeight);
			animeArgs.Add("onComplete", "FinishMoveDown");
		}
		
		animeArgs.Add("isLocal", true);
		
		animeArgs.Add("time", mMoveSpeed);
		animeArgs.Add("easetype", iTween.EaseType.linear);
		animeArgs.Add("onCompleteTarget", gameObject);
		animeArgs.Add("onCompleteParams", inPlace);

		iTween.MoveTo(mDigitGroups[inPlace], animeArgs);
		
		// Cascade upward only when this step changes the next place's digit; e.g. 19 to 20 changes
		// tens from 1 to 2, while 12 to 13 does not.
		if(inPlace < mNumDigits - 1)
		{
			string currentValueStr = mCurrentValue.ToString().PadLeft(mNumDigits, '0');
			currentValueStr = currentValueStr.Substring(currentValueStr.Length - 1 - (inPlace + 1), 1);

			string targetValueStr = string.Empty;
			
			if(inbIncrement)
			{
				targetValueStr = (mCurrentValue + 1).ToString().PadLeft(mNumDigits, '0');
			}
			else
			{
				targetValueStr = (mCurrentValue - 1).ToString().PadLeft(mNumDigits, '0');
			}

			targetValueStr = targetValueStr.Substring(targetValueStr.Length - 1 - (inPlace + 1), 1);

			int currentValue = 0;
			int targetValue = 0;
			int.TryParse(currentValueStr, out currentValue);
			int.TryParse(targetValueStr, out targetValue);

			if(currentValue != targetValue)
			{
				AnimateDigit(inPlace + 1, inbIncrement);
			}
		}
	}
	
	private void FinishMoveUp(int inPlace)
	{
		// Reset update the value only after the first one has finished
		if(inPlace==0)
		{
			mCurrentValue++;
			
			if(mCurrentValue != mTargetValue)
			{
				AnimateDigit(inPlace, true);
			}
		}
		RealignDigit(inPlace, true);
	}
	
	private void FinishMoveDown(int inPlace)
	{
		// Reset update the value only after the first one has finished
		if(inPlace==0)
		{
			mCurrentValue--;

			if(mCurrentValue != mTargetValue)
			{
				AnimateDigit(inPlace, false);
			}
		}
		RealignDigit(inPlace, false);
	}
}
