/*
 * Opens the detail panel for whichever card the parent highlight controller has selected when this
 * button is clicked. A monster UID on the card takes priority; failing that, a material UID is
 * looked up, and a card with neither opens nothing.
 */
using UnityEngine;

public class MoreInfoButton : MonoBehaviour
{
	public	GameObject	mMonsterInfoGroup;
	public	string		mMonsterUID;

	// Use this for initialization
	void	Start ()
	{
	}
	
	// Update is called once per frame
	void	Update ()
	{
	}

	void	OnClick()
	{
		if(mMonsterInfoGroup == null)
			return;

		if(AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

		// Needs an InventoryHighlightUIController on the direct parent, whose selected object
		// carries a MonsterCard.
		InventoryHighlightUIController hController = this.transform.parent.GetComponent<InventoryHighlightUIController>();

		MonsterCard card = hController.mCurrentSelectedObject.GetComponent<MonsterCard>();
		string uid = card.GetMonsterUID ();
		if (!string.IsNullOrEmpty (uid))
		{
			MonsterData monsterData = ProfileManager.GetInstance().currentProfile.GetMonsterDataForUID(uid);
			mMonsterInfoGroup.GetComponent<MonsterInfoUIController>().Show(monsterData, null, true, true, true, false, false);
		}
		else
		{
			string materialUid = card.GetMaterialUID();
			if (!string.IsNullOrEmpty(materialUid))
			{
				MaterialData materialData = ProfileManager.GetInstance().currentProfile.GetMaterialDataForUID(materialUid);
				mMonsterInfoGroup.GetComponent<MonsterInfoUIController>().Show(materialData);
			}
		}
	}
}
