/*
 * On entry it runs the labyrinth's Init and waits for Init's callback. If a PvP loading screen
 * exists, that screen closes at once when its VS animation has finished, or is scheduled to close
 * afterwards. Either way the loading indicator is then hidden and PvPIntroState begins.
 */
using UnityEngine;
using LitJson;

public class PvPMainState : StateMachine
{
	protected override void EvStateEnter ()
	{
		PvPLabyrinth pvpLabyrinth = PvPLabyrinth.GetInstance ();
		pvpLabyrinth.SetTurnMessage ("PvPMainState");
		pvpLabyrinth.Init (delegate() {
			PvpLoading pvpLoading = LoadingIndicator.GetInstance().GetComponentInChildren<PvpLoading>();
			if (pvpLoading != null) {
				if (pvpLoading.HasVSAppearAnimationFinished()) {
					pvpLoading.Close(() => {
						LoadingIndicator.Hide();
						ChangeSubState ("PvPIntroState");
					});
				}
				else {
					pvpLoading.ScheduleToClose(() => {
						LoadingIndicator.Hide();
						ChangeSubState ("PvPIntroState");
					});
				}
			}
			else {
				// Without a PvP loading screen, the indicator is hidden at once.
				LoadingIndicator.Hide();
				ChangeSubState ("PvPIntroState");
			}
		});
	}
}
