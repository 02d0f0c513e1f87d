/*
 * Rebuilds the raid list grid from raw raid JSON. Initialize activates the list, formats the
 * defeat-count label with the event's raid level, destroys the cells already present and
 * instantiates one listContents clone per entry. Each clone is parented to the grid, reset, filled
 * through RaidListCellController.Initialize and stripped of any UIPanel of its own, and then the
 * grid is asked to lay its children out again.
 */
using System;
using UnityEngine;

public class RaidListController : MonoBehaviour
{
	public UIGrid grid;

	public GameObject listContents;

	/// <summary>
	/// Format string whose {0} receives raidEvent.raidLevel.
	/// </summary>
	public string defeatCountText;

	public UISysFontLabel defeatCountLabel;

	public UISysFontLabel defeatInfoLabel;

	public void Initialize(RaidEvent raidEvent, RaidJSON[] raids)
	{
		base.gameObject.SetActive(true);
		RaidListCellController[] componentsInChildren = this.grid.GetComponentsInChildren<RaidListCellController>();
		this.defeatCountLabel.Text = string.Format(this.defeatCountText, raidEvent.raidLevel);
		foreach (RaidListCellController raidListCellController in componentsInChildren)
		{
			// Destroy is deferred, so the old cells disappear at the end of the frame rather than
			// during this loop.
			UnityEngine.Object.Destroy(raidListCellController.gameObject);
		}
		foreach (RaidJSON json in raids)
		{
			Raid raid = new Raid(json);
			GameObject gameObject = UnityEngine.Object.Instantiate(this.listContents) as GameObject;
			// Parenting through transform.parent keeps the world transform, so local position and
			// scale are reset afterwards for the grid to place the clone.
			gameObject.transform.parent = this.grid.transform;
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localScale = Vector3.one;
			RaidListCellController component = gameObject.GetComponent<RaidListCellController>();
			if (raid != null)
			{
				component.Initialize(raid);
			}
			else
			{
				Debug.LogError("RaidObject is null");
			}
			if (gameObject.GetComponent<UIPanel>() != null)
			{
				// Removed immediately so the clone has no panel of its own while it sits under the
				// grid.
				UnityEngine.Object.DestroyImmediate(gameObject.GetComponent<UIPanel>());
			}
		}
		// The grid repositions its children on its next update.
		this.grid.repositionNow = true;
	}

	private void OnClickBackButton()
	{
	}
}
