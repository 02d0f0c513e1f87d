using UnityEngine;

public class PvpTestController : MonoBehaviour
{
	/* Mono messages
	*/

	/** Called after all objects are initialized. */
	private void Start()
	{
	}

	/** Called per one frame. */
	private void Update()
	{
	}

	/** Called when rendering GUI. */
	private void OnGUI()
	{
		if (GUI.Button(new Rect(4.0f, 4.0f, 128.0f, 32.0f), "GetOpponentList"))
		{
			this.GetOpponentList();
		}
	}

	/* Commands
	*/

	/** Gets oppoent list. */
	private void GetOpponentList()
	{
		PvpManager.GetInstance().GetOpponentList(
				false,
				false,
				(PvpOpponentJSON[] opponents) =>
				{
					Debug.LogWarning("Succeeded.");

					// Only the first opponent in server order becomes the selected one; the rest
					// are just logged.
					int index = 0;
					foreach (PvpOpponentJSON opponent in opponents)
					{
						Debug.Log(opponent.ToString());

						if (index == 0)
						{
							// Overwrites any earlier selection; an empty list logs nothing and
							// leaves the previous selection in place.
							LobbyUIController.GetInstance().mLabyrinthTabGroup.selectedPvpOpponent = opponent;
						}

						++index;
					}
				},
				() =>
				{
					Debug.LogWarning("Failed.");
				});
	}
}
