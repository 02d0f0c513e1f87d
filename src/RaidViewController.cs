/*
 * Coordinates the raid screens: detail cell, title label, raid list, an optional bot chooser and a
 * smoke backdrop. Each Show method deactivates the views it does not use, fades the smoke in or
 * out, and for the map, list and detail views slides the label to a pivot position. HideAllView
 * slides the label 600 units right of the map pivot, then deactivates every view and fades the
 * smoke out. chooseBotController may be null and is checked before each use.
 */
using UnityEngine;

public class RaidViewController : MonoBehaviour
{
	public RaidDetailCellController detailCellController;

	public RaidLabelController labelController;

	public RaidListController listController;

	public RaidChooseBotController chooseBotController;

	public GameObject bg;

	public GameObject labelMapPivot;

	public GameObject labelUpperPivot;

	public RaidJSON[] raids;

	public RaidEvent raidEvent;

	private float smokeAlpha;

	public float animationDuration = 0.3f;

	private void Awake()
	{
		// Zeroes x and y but keeps the original z.
		base.transform.localPosition = new Vector3(0f, 0f, base.transform.localPosition.z);
		this.HideAllView(false);
		// 200 / 255 ≈ 0.784, the alpha used for full smoke.
		this.smokeAlpha = 200f / byte.MaxValue;
	}

	private void EnableSmokeBG()
	{
		// If the smoke is already visible, it snaps to full smoke alpha and any running "smoke"
		// fade is stopped. From zero, it fades in over 1 s through UpdateSmokeColor.
		if (this.bg.GetComponent<UISprite>().alpha != 0f)
		{
			this.bg.GetComponent<UISprite>().alpha = this.smokeAlpha;
			iTween.StopByName(base.gameObject, "smoke");
		}
		else
		{
			iTween.ValueTo(base.gameObject, iTween.Hash(new object[]
			{
				"name",
				"smoke",
				"from",
				0f,
				"to",
				1f,
				"time",
				1f,
				"onupdate",
				"UpdateSmokeColor"
			}));
		}
	}

	private void DisableSmokeBG()
	{
		// If the smoke is already hidden, any running fade is stopped. Otherwise the fade runs
		// from full smoke alpha to 0, whatever the current alpha is.
		if (this.bg.GetComponent<UISprite>().alpha == 0f)
		{
			this.bg.GetComponent<UISprite>().alpha = 0f;
			iTween.StopByName(base.gameObject, "smoke");
		}
		else
		{
			iTween.ValueTo(base.gameObject, iTween.Hash(new object[]
			{
				"name",
				"smoke",
				"from",
				1f,
				"to",
				0f,
				"time",
				1f,
				"onupdate",
				"UpdateSmokeColor"
			}));
		}
	}

	private void UpdateSmokeColor(float val)
	{
		// Maps the tween value onto 0..smokeAlpha: 0.5 gives about 0.392.
		this.bg.GetComponent<UISprite>().alpha = Mathf.Lerp(0f, this.smokeAlpha, val);
		this.bg.transform.localPosition += Vector3.zero;
	}

	public void HideAllView(bool animation)
	{
		if (animation)
		{
			// The tween moves the label's object, so oncompletetarget points the DidHideAllView
			// callback back at this object.
			iTween.MoveTo(this.labelController.gameObject, iTween.Hash(new object[]
			{
				"islocal",
				true,
				"position",
				this.labelMapPivot.transform.localPosition + Vector3.right * 600f,
				"time",
				this.animationDuration,
				"oncomplete",
				"DidHideAllView",
				"oncompletetarget",
				base.gameObject
			}));
		}
		else
		{
			this.DidHideAllView();
		}
	}

	private void DidHideAllView()
	{
		this.detailCellController.gameObject.SetActive(false);
		this.labelController.gameObject.SetActive(false);
		this.listController.gameObject.SetActive(false);
		if (this.chooseBotController != null)
		{
			this.chooseBotController.gameObject.SetActive(false);
		}
		// Parks the label at the same off-screen point the hide tween targets, so the animated and
		// instant paths end in the same place.
		this.labelController.transform.localPosition = this.labelMapPivot.transform.localPosition + Vector3.right * 600f;
		this.DisableSmokeBG();
	}

	public void ShowLabelInMap()
	{
		// The map layout needs raidEvent, so nothing changes when it is null.
		if (this.raidEvent == null)
		{
			Debug.LogWarning("RaidObject is Null");
			return;
		}
		this.detailCellController.gameObject.SetActive(false);
		this.labelController.LayoutInMap(this.raidEvent);
		this.listController.gameObject.SetActive(false);
		if (this.chooseBotController != null)
		{
			this.chooseBotController.gameObject.SetActive(false);
		}
		this.DisableSmokeBG();
		iTween.MoveTo(this.labelController.gameObject, iTween.Hash(new object[]
		{
			"islocal",
			true,
			"position",
			this.labelMapPivot.transform.localPosition,
			"time",
			this.animationDuration
		}));
	}

	public void ShowList()
	{
		this.detailCellController.gameObject.SetActive(false);
		if (this.chooseBotController != null)
		{
			this.chooseBotController.gameObject.SetActive(false);
		}
		this.labelController.LayoutInList();
		// The list is rebuilt from raids on every ShowList.
		this.listController.Initialize(this.raidEvent, this.raids);
		this.EnableSmokeBG();
		iTween.MoveTo(this.labelController.gameObject, iTween.Hash(new object[]
		{
			"islocal",
			true,
			"position",
			this.labelUpperPivot.transform.localPosition,
			"time",
			this.animationDuration
		}));
	}

	public void ShowDetailCell(Raid raid, Bot bot)
	{
		this.detailCellController.Initialize(raid, bot);
		// The label is activated again here because DidHideAllView may have deactivated it.
		this.labelController.gameObject.SetActive(true);
		this.listController.gameObject.SetActive(false);
		if (this.chooseBotController != null)
		{
			this.chooseBotController.gameObject.SetActive(false);
		}
		this.EnableSmokeBG();
		iTween.MoveTo(this.labelController.gameObject, iTween.Hash(new object[]
		{
			"islocal",
			true,
			"position",
			this.labelUpperPivot.transform.localPosition,
			"time",
			this.animationDuration
		}));
	}

	/// <summary>
	/// The label stays where it is; only the views are switched and the smoke is faded in.
	/// </summary>
	public void ShowChooseBotView(Raid raid)
	{
		if (this.chooseBotController != null)
		{
			this.chooseBotController.Initialize(raid);
		}
		this.labelController.gameObject.SetActive(true);
		this.listController.gameObject.SetActive(false);
		this.detailCellController.gameObject.SetActive(false);
		this.EnableSmokeBG();
	}
}
