/*
 * Hosts the menu view as its root screen and sends its own titles to the social bar's subtitle.
 * Init must run first: it sets the root, lays out both controllers, then hides at once. Update
 * checks the back button every frame, and each enable requests placement content.
 */
using UnityEngine;
using FiveRocksUnity;

public class EldaRixTabUIController : GameUINavigationController {

	[SerializeField] private EldaRixMenuViewController eldarixMenuView;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		CheckIfBackButtonIsPressed();
	}

	void OnEnable() {
		FiveRocks.RequestPlacementContent("enter@eldarix");
	}
	
	void OnDestroy() {
	}

	public void Init() {
		rootUI = eldarixMenuView;

		InitializeLayout();
		eldarixMenuView.Init();
		Hide(false);
	}

	public override void Show(bool animated, System.Action didFinishDelegate = null) {

		SocialBarUIController.GetInstance().SetTitle("EldaRix");
		SocialBarUIController.GetInstance().HideSubTitle(animated);
		base.Show(animated, didFinishDelegate);
	}

	public override void Hide(bool animated, System.Action didFinishDelegate = null) {
		// Once hiding finishes, the menu is reset to shown and the back button hidden, so the next
		// Show starts at the root. The caller's callback runs last.
		base.Hide(animated, () => {
			eldarixMenuView.Show(false);
			HideBackButton(false);
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		});
	}

	public override void SetTitle(string text) {
		SocialBarUIController.GetInstance().SetSubTitle(text);
	}

	public override void ShowTitle(bool animated) {
		SocialBarUIController.GetInstance().ShowSubTitle(animated);
	}

	public override void HideTitle(bool animated) {
		SocialBarUIController.GetInstance().HideSubTitle(animated);
	}

	/// <summary>
	/// The cancel sound plays only if an audio manager exists. Popping always happens and is
	/// animated.
	/// </summary>
	private void DidPressBackButton() {
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuCancel");
		}
		PopUI(true);
	}
}
