/*
 * Shows a gacha confirmation dialog that waits for its background image to load before running the
 * normal show animation. Setting backgroundTextureURL starts the load at once or hands the URL and
 * callback to the texture to load later. Show checks for a URL that is set but not yet loaded. In
 * that case it activates the dialog with gachaContents hidden and stores the finish callback.
 * DidFinishLoadingBackgroundTexture then reveals the contents and runs the base animated Show with
 * that stored callback.
 */
using System;
using UnityEngine;


public class ConfirmToDrawGachaViewController : ConfirmViewController {
	[SerializeField]
	private UITextureWithURL backgroundTexture = null;
	[SerializeField]
	private GameObject gachaContents = null;
	[SerializeField]
	private UISysFontLabel inventoryCountLabel = null;
	[SerializeField]
	private UISysFontLabel drawOneTimeButtonLabel = null;
	[SerializeField]
	private UISysFontLabel drawOneTimeButtonCostLabel = null;
	[SerializeField]
	private UISysFontLabel drawMultipleTimesButtonLabel = null;
	[SerializeField]
	private UISysFontLabel drawMultipleTimesButtonCostLabel = null;

	private Action didFinishShowingDelegate = null;

	/// <summary>
	/// Does nothing when backgroundTexture is null. The load starts immediately only when the
	/// texture is active in the hierarchy. Otherwise the URL and callback are stored and
	/// beginLoadingOnAwake is set.
	/// </summary>
	public string backgroundTextureURL {
		set {
			if (backgroundTexture != null) {
				if (backgroundTexture.gameObject.activeInHierarchy) {
					backgroundTexture.beginLoadingOnAwake = false;
					backgroundTexture.BeginLoadingImage(value, DidFinishLoadingBackgroundTexture);
				}
				else {
					backgroundTexture.beginLoadingOnAwake = true;
					backgroundTexture.imageURL = value;
					backgroundTexture.didFinishLoadingImageDelegate = DidFinishLoadingBackgroundTexture;
				}
			}
		}
	}
	public string inventoryCountLabelText { set { inventoryCountLabel.Text = value; } }
	public string drawOneTimeButtonText { set { drawOneTimeButtonLabel.Text = value; } }
	public string drawOneTimeButtonCostText { set { drawOneTimeButtonCostLabel.Text = value; } }
	public string drawMultipleTimesButtonText { set { drawMultipleTimesButtonLabel.Text = value; } }
	public string drawMultipleTimesButtonCostText { set { drawMultipleTimesButtonCostLabel.Text = value; } }


	// ----------------------------------------
	// Unity method
	// ----------------------------------------

	private void Start()
	{

	}

	private void Update()
	{

	}

	
	// ----------------------------------------
	// Interface
	// ----------------------------------------

	public override void Show(bool animated = true, Action didFinishDelegate = null)
	{
		// A texture with no URL, or one already loaded, skips the wait and shows normally.
		if (backgroundTexture != null && string.IsNullOrEmpty(backgroundTexture.imageURL) == false && backgroundTexture.IsLoaded() == false) {
			gachaContents.SetActive(false);

			gameObject.SetActive(true);

			// Base Show is not called here, so no animation runs and no buttons are blocked until
			// the load callback fires.
			didFinishShowingDelegate = didFinishDelegate;
		}
		else {
			gachaContents.SetActive(true);

			base.Show(animated, didFinishDelegate);
		}
	}


	// ----------------------------------------
	// Callback
	// ----------------------------------------

	public void DidFinishLoadingBackgroundTexture()
	{
		gachaContents.SetActive(true);

		// Always animates, whatever the animated argument passed to Show was.
		base.Show(true, didFinishShowingDelegate);
	}
}
