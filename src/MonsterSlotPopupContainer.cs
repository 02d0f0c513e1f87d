/*
 * Queues slot popups created from prefabs chosen by MonsterSlotPopup.Type and shows them through
 * ShowNextPopup after an optional delay. The popups list is the queue, and its front entry is the
 * one shown. When two or more are queued, the front is destroyed before the next front is shown.
 */
using UnityEngine;
using System.Collections.Generic;

public class MonsterSlotPopupContainer : MonoBehaviour
{
	// ポップアップのプレハブ
	[SerializeField]
	GameObject[] popupPrefabs;
	
	// ポップアップリスト
	List<MonsterSlotPopup> popups = new List<MonsterSlotPopup>();
	
	void Start()
	{
	}
	
	void Update()
	{
	}
	
	// ポップアップ表示する
	public void ShowPopup(MonsterSlotPopup.Type type, object parameter = null, float delay = 0.0f)
	{
		int index = (int)type;
		
		// A type without a prefab is ignored; Ability (1) needs at least two prefabs.
		if(index >= popupPrefabs.Length)
		{
			return;
		}
		
		GameObject obj = GameObject.Instantiate(popupPrefabs[index]) as GameObject;
		obj.transform.parent = transform;
		obj.transform.localScale = popupPrefabs[index].transform.localScale;
		obj.transform.localPosition = popupPrefabs[index].transform.localPosition;
		
		MonsterSlotPopup monsterSlotPopup = obj.GetComponent<MonsterSlotPopup>();
		
		switch(type)
		{
			// The Ability prefab must carry MonsterSlotPopupAbility, and parameter must be a
			// PassiveSkill or null, or the casts throw.
			case MonsterSlotPopup.Type.Ability:
				{
					((MonsterSlotPopupAbility)monsterSlotPopup).SetAbility((PassiveSkill)parameter);
				}
				break;
		}
		
		popups.Add(monsterSlotPopup);
		
		if(popups.Count >= 2)
		{
			// A popup queued behind another starts inactive; ShowNextPopup activates it through
			// Show.
			obj.SetActive(false);
			ShowNextPopup(delay);
		}
		else
		{
			// Display immediately
			ShowNextPopup(delay);
		}
	}

	public void ShowNextPopup(float delay = 0.0f)
	{
		QUABERENActionDelay.Action(delay).Play(() => {
			// 上にあるものは消す
			if(popups.Count >= 2)
			{
				MonsterSlotPopup oldPopup = popups[0];
				popups.RemoveAt(0);
				Destroy(oldPopup.gameObject);
			}

			// 表示する
			if(popups.Count >= 1)
			{
				MonsterSlotPopup newPopup = popups[0];
				newPopup.Show(() => {
					// Each shown popup's finish delegate calls ShowNextPopup again with no delay.
					ShowNextPopup();
				});
			}
		});
	}
}
