/*
 * A map button showing one labyrinth's name, description, stamina cost, level and icon, plus a
 * cleared marker. Numeric setters store the value and write it as text to their label at once.
 * title and description read and write the label text directly. A press passes this button to
 * didPressDelegate.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class MapButtonUIController : GameUIButton
{
	private LabyrinthJSON _labyrinthData;
	public LabyrinthJSON labyrinthData
	{
		get
		{
			return _labyrinthData;
		}
		set
		{
			_labyrinthData = value;
		}
	}
		
	[SerializeField] private UISysFontLabel staminaCostLabel = null;
	private int _staminaCost = 0;
	public int staminaCost
	{
		get
		{
			return _staminaCost;
		}
		set
		{
			_staminaCost = value;
			staminaCostLabel.Text = string.Format("{0}", _staminaCost);
		}
	}
	
	[SerializeField] private UISysFontLabel stageCountLabel = null;
	private int _stageCount = 0;
	public int stageCount
	{
		get
		{
			return _stageCount;
		}
		set
		{
			_stageCount = value;
			stageCountLabel.Text = string.Format("{0}", _stageCount);
		}
	}
	
	[SerializeField] private UISysFontLabel titleLabel = null;
	public string title
	{
		get
		{
			return titleLabel.Text;
		}
		set
		{
			titleLabel.Text = value.ToString();
		}
	}
	
	[SerializeField] private UISysFontLabel descriptionLabel = null;
	public string description
	{
		get
		{
			return descriptionLabel.Text;
		}
		set
		{
			descriptionLabel.Text = value;
		}
	}
	
	[SerializeField] private GameObject clearedIcon = null;
	
	/// <summary>
	/// Stays "-1" until assigned.
	/// </summary>
	private string mLabyrinthID = "-1";
	public string labyrinthID
	{
		get
		{
			return mLabyrinthID;
		}
		set
		{
			mLabyrinthID = value;
		}
	}
	
	[SerializeField] private UISysFontLabel labyrinthLevelLabel = null;
	private int _labyrinthLevel = 0;
	public int labyrinthLevel
	{
		get
		{
			return _labyrinthLevel;
		}
		set
		{
			_labyrinthLevel = value;
			labyrinthLevelLabel.Text = string.Format("{0}", _labyrinthLevel);
		}
	}
	
	[SerializeField] private CommonIcon labyrinthIcon = null;
	public string icon
	{
		set
		{
			// Appends ".png" only when it is missing, so "LocationIcon_Forest" becomes
			// "LocationIcon_Forest.png" and a name already ending in ".png" passes through
			// unchanged.
			if (! Regex.IsMatch(value, ".png$"))
			{
				value = value + ".png";
			}
			labyrinthIcon.SetIcon(value);
		}
	}
	
	public System.Action<MapButtonUIController> didPressDelegate = null;
	
#region MonoBehaviour

	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
#endregion
	
	public void SetIsCleared(bool isCleared)
	{
		clearedIcon.SetActive(isCleared);
	}
	
	/// <summary>
	/// Passes this button so the handler can read labyrinthID or labyrinthData; nothing happens
	/// when no delegate is set.
	/// </summary>
	private void DidPressButton()
    {
		if (didPressDelegate != null)
		{
			didPressDelegate(this);
		}
    }
}
