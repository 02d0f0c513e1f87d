using UnityEngine;

/// <summary>
/// The scene object that opens the on-device debug menu (a touch with three or more fingers, in
/// debug mode) and holds the debug switches that the game reads.
/// </summary>
public class OnDeviceDebugGenerator : MonoBehaviour
{
	public bool showFogIndicators = false;
	public bool mbShowDebugData = false;

	[SerializeField] GameObject mDebugMenuPrefab;
	[SerializeField] int mTouchCountToOpen = 3;

	GameObject mDebugMenu;
	float mDeltaTime;

	void Start()
	{
	}

	void Update()
	{
		mDeltaTime += (Time.deltaTime - mDeltaTime) * 0.1f;

		if (mDebugMenu == null && mDebugMenuPrefab != null && (AppInfo.isDebugMode || Application.isEditor) && Input.touchCount >= mTouchCountToOpen) {
			mDebugMenu = (GameObject)Instantiate(mDebugMenuPrefab);
			mDebugMenu.transform.parent = transform;
		}
	}

	void OnGUI()
	{
		if (!mbShowDebugData) {
			return;
		}

		GUILayout.BeginArea(new Rect(10, Screen.height - 110, 400, 100));
		GUILayout.Label(string.Format("FPS: {0:0.0}", mDeltaTime > 0.0f ? 1.0f / mDeltaTime : 0.0f));
		GUILayout.Label("Scene: " + Application.loadedLevelName);
		GUILayout.EndArea();
	}
}
