using UnityEngine;

public class DummyMissionWindowController : MonoBehaviour {
	[SerializeField]
	private UISysFontLabel m_labelMissionContents;

	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Shows only the id number; no other mission data is read here.
	/// </summary>
	public void SetMissionData(int nMissionId) {
		m_labelMissionContents.Text = string.Format("ミッション番号 {0}", nMissionId);
	}
}
