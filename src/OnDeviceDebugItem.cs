using UnityEngine;

/// <summary>
/// Base of the on-device debug panels. A panel draws itself with GUIMain while none of its child
/// panels is open, and a button in the corner closes it, which returns to the panel above.
/// </summary>
public class OnDeviceDebugItem : MonoBehaviour
{
	public string itemName = string.Empty;
	// 子パネルのプレハブ
	public GameObject[] mChildItems = new GameObject[0];
	// 開いている子パネル
	public GameObject mCurrentItem;

	public static GUIStyle mStyleButton;

	/// <summary>
	/// Prepares the shared styles. It runs before the first GUIMain; panels that build their own
	/// styles may call it earlier.
	/// </summary>
	public void GUIStart()
	{
		if (mStyleButton == null) {
			mStyleButton = new GUIStyle(GUI.skin.button);
			mStyleButton.fontSize = 20;
			mStyleButton.wordWrap = true;
		}
	}

	public virtual void GUIMain()
	{
	}

	void OnGUI()
	{
		if (mCurrentItem != null) {
			return;
		}

		GUIStart();
		GUIMain();

		bool isChild = transform.parent != null && transform.parent.GetComponent<OnDeviceDebugItem>() != null;
		if (GUI.Button(new Rect(Screen.width - 120, 0, 120, 44), isChild ? "Back" : "Close", mStyleButton)) {
			Destroy(gameObject);
		}
	}
}
