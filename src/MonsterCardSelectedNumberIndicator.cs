using UnityEngine;

/// <summary>
/// The number shown on a card to tell the order in which it was selected.
/// </summary>
public class MonsterCardSelectedNumberIndicator : MonoBehaviour
{
	[SerializeField] UILabel numberLabel;

	void Start()
	{
	}

	void Update()
	{
	}

	public void SetNumber(int number)
	{
		numberLabel.text = number.ToString();
	}
}
