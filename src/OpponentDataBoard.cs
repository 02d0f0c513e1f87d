/*
 * Fills the board's "FriendName" label with fixed text and places one monster card, built from a
 * fixed monster ID, at pivot 0 using OpponentListItem's shared helper and long-press handler.
 */
using UnityEngine;


public class OpponentDataBoard : MonoBehaviour {
    
    [SerializeField] private GameObject monsterCardPrefab;
    [SerializeField] private GameObject monsterCardPivot0;
    
	void Start () {
        
	}
	

	void Update () {
	}

    public void SetData(){
        var nameLabel = transform.Find("FriendName").gameObject.GetComponent<UISysFontLabel>();
        if( nameLabel != null )
        nameLabel.Text = "friend name !!!";

        OpponentListItem.SetMonsterData(new MonsterData("PL0012"), monsterCardPivot0,
            OpponentListItem.MonsterCardDidPressLong, monsterCardPrefab);

    }
}
