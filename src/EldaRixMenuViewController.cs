/*
 * Sizes and shows a scrolling menu whose height follows the number of rows in its grid. Init sets
 * up the clip area, then runs Layout, which stretches the frame, background and scroll collider to
 * fit the rows before calling the base layout. Show hides the navigation title and resets the
 * scroll first. Each button handler opens a page and logs a tracking event.
 */
using UnityEngine;

public class EldaRixMenuViewController : GameUIScrollViewController {

	[SerializeField] private GameUINavigationController navigationUI;

	[SerializeField] private GameObject frame;
	[SerializeField] private GameObject background;

	[SerializeField] private float backgroundTopMargin;
	[SerializeField] private float backgroundBottomMargin;

	[SerializeField] private UIGrid contentsGrid;
	/// <summary>
	/// Border thickness is added once above and once below the rows. It is taken off the background
	/// height twice to give the mesh height.
	/// </summary>
	[SerializeField] private float frameBorderWidth = 36;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void Init() {
		InitializeClipArea();

		Layout();
	}

	protected override void Layout() {
		// Abs makes a negative cell height still count as positive height: cellHeight -100 with 5
		// rows gives 500.
		float contentsHeight = Mathf.Abs(contentsGrid.cellHeight) * contentsGrid.transform.childCount;
		float frameHeight = colliderTopMargin + frameBorderWidth + backgroundTopMargin
			// contents height
			+ contentsHeight
			+ backgroundBottomMargin + frameBorderWidth + colliderBottomMargin;
		// With 5 rows of 100, a border of 36, background margins of 10 and collider margins of 0,
		// the sum is 592. A clip area 800 high raises this to 800, so the background is 800 and
		// the mesh is 728.
		frameHeight = Mathf.Max(frameHeight, scrollView.clipRange.w);

		float backgroundHeight = frameHeight - colliderTopMargin - colliderBottomMargin;
		float meshHeight = backgroundHeight - frameBorderWidth * 2;

		frame.transform.localScale = new Vector3(frame.transform.localScale.x,
												 backgroundHeight,
												 frame.transform.localScale.z);
		background.transform.localScale = new Vector3(background.transform.localScale.x,
													  meshHeight,
													  background.transform.localScale.z);

		// Putting the centre half the height below the origin makes the collider extend downward
		// from the top.
		scrollCollider.center = new Vector2(0f, -frameHeight/2);
		scrollCollider.size = new Vector2(scrollCollider.size.x, frameHeight);

		base.Layout();
	}

	public override void Show(bool animated, System.Action didFinishDelegate = null) {
		navigationUI.HideTitle(animated);
		ResetScroll();
		base.Show(animated, didFinishDelegate);
	}

	private void DidPressIxreTixMovieButton() {
		Application.OpenURL("https://video.example/playlist");
		FiveRocksUnity.FiveRocks.TrackEvent("ソーシャル", "EldaRixメニュー", "サンプル司会者動画");
	}

	private void DidPressUltimateWalkThroughButton() {
		Application.OpenURL("http://www.portal.example");
		FiveRocksUnity.FiveRocks.TrackEvent("ソーシャル", "EldaRixメニュー", "究極攻略");
	}

	private void DidPressWalkThroughButton() {
		Application.OpenURL("http://link.example/article");
		FiveRocksUnity.FiveRocks.TrackEvent("ソーシャル", "EldaRixメニュー", "EldaRix記事");
	}

	private void DidPressOfficialTwitterButton() {
		Application.OpenURL("https://social.example/game_account");
		FiveRocksUnity.FiveRocks.TrackEvent("ソーシャル", "EldaRixメニュー", "Twitter");
	}

	private void DidPressOfficialSiteButton() {
		Application.OpenURL("http://game.example");
		FiveRocksUnity.FiveRocks.TrackEvent("ソーシャル", "EldaRixメニュー", "公式サイト");
	}

	private void DidPressWeeklyAsciiButton() {
		Application.OpenURL("http://magazine.example/game/");
		FiveRocksUnity.FiveRocks.TrackEvent("ソーシャル", "EldaRixメニュー", "週刊アスキー");
	}
}
