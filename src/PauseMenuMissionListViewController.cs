/*
 * Builds the pause menu's mission list from the current Labyrinth's missions and reports its
 * height. SetUp hides every row, then shows and fills one row per mission in order, and any
 * mission beyond the row count is not shown.
 */
using UnityEngine;

public class PauseMenuMissionListViewController : MonoBehaviour {

	[SerializeField]
	private PauseMenuMissionListItem[] listItems;

	// Use this for initialization
	void Start () {
		
	}

	// Update is called once per frame
	void Update () {
	
	}

	public void SetUp(){
		foreach(PauseMenuMissionListItem item in listItems){
			item.gameObject.SetActive(false);
		}

		Labyrinth labyrinth = Labyrinth.GetInstance();
		if(labyrinth != null && labyrinth.mJSONLabyrinthData != null && labyrinth.mJSONLabyrinthData.missions != null)
		{
			//mission
			for(int i=0; i<labyrinth.mJSONLabyrinthData.missions.Length;i++)
			{
				// Stops when missions outnumber the serialized rows.
				if(i >= listItems.Length){
					break;
				}
				MissionJSON mission = labyrinth.mJSONLabyrinthData.missions[i];
				listItems[i].gameObject.SetActive(true);
				listItems[i].SetUp(mission);
			}
		}
	}

	[SerializeField]
	private float cellHeight = 95;
	public float GetHeight(){
		int count = 0;
		foreach(PauseMenuMissionListItem item in listItems){
			if(item.gameObject.activeSelf){
				count++;
			}
		}
		// Counts rows that are active after the last SetUp, so 3 rows at the default 95 give 285.
		return cellHeight * count;
	}

	public float GetCellHeight(){
		return cellHeight;
	}
}
