/*
 * Fills one pause-menu mission row from a MissionJSON, with flag colour, stamp and chest state all
 * following mission.cleared. For an uncleared mission, the progress text starts as a fixed string
 * and becomes current/goal only when the progress lookup succeeds and the goal parameter is
 * non-empty.
 */
using UnityEngine;

public class PauseMenuMissionListItem : MonoBehaviour {

	[SerializeField]
	private UISprite flagSprite;

	[SerializeField]
	private UISysFontLabel progressLabel;

	[SerializeField]
	private UISysFontLabel nameLabel;

	[SerializeField]
	private RewardContainer rewardContainer;

	[SerializeField]
	private GameObject stamp;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void SetUp(MissionJSON mission){
		flagSprite.spriteName = mission.cleared ? "MissionFlagBlue" : "MissionFlagRed";
		nameLabel.Text = mission.name;
		if(mission.cleared){
			progressLabel.Text = "クリア";
		}
		else{
			progressLabel.Text = "未達成";
			int current;
			if(LabyrinthMissionManager.GetLabyrinthMissionProgress(mission, out current)){
				var goal = mission.GetParameterString("goal", string.Empty);
				if(goal != string.Empty){
					// For example, current 3 and goal "10" show "3/10".
					progressLabel.Text = current.ToString()+"/"+goal;
				}
			}
		}
		stamp.SetActive(mission.cleared);

		rewardContainer.SetUp(mission.reward, true, true);
		RewardChest chest = rewardContainer.GetChest();
		// The chest is opened only for cleared missions.
		if(chest != null && mission.cleared)
			chest.Open(false, 0f, null);
	}
}
