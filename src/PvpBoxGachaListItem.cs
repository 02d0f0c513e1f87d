using UnityEngine;


public class PvpBoxGachaListItem : MonoBehaviour
{
	
	[SerializeField]
	private UISysFontLabel rankLabel;		//どの順位の人が獲得したのか
	[SerializeField]
	private UISysFontLabel nameLabel;		//獲得したアイテムの名前
	[SerializeField]
	private UISysFontLabel remainLabel;		//残りの数
	
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
	
	/// <summary>
	/// Strings are shown exactly as given; any formatting is done by the caller.
	/// </summary>
	public void SetData(string rank, string itemname, string remain)
	{
		rankLabel.Text 		= rank;
		nameLabel.Text	 	= itemname;
		remainLabel.Text 	= remain;
	}
}
