using UnityEngine;

public class TipsUIController : MonoBehaviour {

	[SerializeField]
    private UISysFontLabel tipsLabel;

	// Use this for initialization
	void Start () {
		string tipsCon = PLLuaManager.GetRandomTips();
		// Each "*9:" marker in the tip becomes "*2:" before display.
		tipsCon = tipsCon.Replace ("*9:","*2:");
		tipsLabel.Text = tipsCon;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	
}
