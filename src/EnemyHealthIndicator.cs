/*
 * Shows the current enemy as a newly built monster card under a pivot, with its archetype name in
 * an optional label.
 */
using UnityEngine;

public class EnemyHealthIndicator : HealthIndicator
{
	[SerializeField]
    GameObject          monsterCardPrefab;
	
	[SerializeField]
    GameObject          monsterCardPivot;
	
	[SerializeField]
    UISysFontLabel      monsterNameLabel;
	
	// Use this for initialization
	void Start ()
    {
	    
	}
	
    public void SetMonster(string monsterID)
    {
		// Children are removed from the last index down with DestroyImmediate, so the pivot is
		// empty before the new card is added.
		for(int i = monsterCardPivot.transform.childCount - 1; i >= 0; i--)
		{
			DestroyImmediate( monsterCardPivot.transform.GetChild(i).gameObject );
		}

        var monsterCard = Instantiate(monsterCardPrefab) as GameObject;
        monsterCard.transform.parent = monsterCardPivot.transform;
        monsterCard.transform.localScale = Vector3.one;
        monsterCard.transform.localPosition = Vector3.zero;

        var monster = monsterCard.GetComponent<MonsterCard>();

        // The card receives a MonsterData that holds only the id.
        MonsterData monsterData = new MonsterData();
        monsterData.mID = monsterID;

        monster.SetMonsterData(monsterData);

        if(monsterNameLabel != null)
        {
            var archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterID);
            monsterNameLabel.Text = archetype.mName;
        }
    }
}
