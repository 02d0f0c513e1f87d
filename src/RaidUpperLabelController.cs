/*
 * Writes the event's stage and turn counts into the two round displays and shows or hides both
 * together, passing the same animation flag to each.
 */
using UnityEngine;

public class RaidUpperLabelController : MonoBehaviour
{
	public BPCountController bpCounter;

	public RaidRoundDisplayController stageDisplay;

	public RaidRoundDisplayController turnDisplay;

	public void Initialize(RaidEvent raidEvent)
	{
		this.stageDisplay.countLabel.Text = raidEvent.stage_count.ToString();
		this.turnDisplay.countLabel.Text = raidEvent.turn_count.ToString();
	}

	public void ShowRoundDisplay(bool animation)
	{
		this.stageDisplay.Show(animation);
		this.turnDisplay.Show(animation);
	}

	public void HideRoundDisplay(bool animation)
	{
		this.stageDisplay.Hide(animation);
		this.turnDisplay.Hide(animation);
	}
}
