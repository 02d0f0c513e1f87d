/*
 * Shows one participant row, a name and a damage number, and on every Update removes any UIPanel
 * on its object, including one added later.
 */
using System;
using UnityEngine;

public class RaidParticipantContents : MonoBehaviour
{
	public UISysFontLabel nameLabel;

	public UILabel damageLabel;

	public void Initialize(string name, int damage)
	{
		this.nameLabel.Text = name;
		this.damageLabel.text = damage.ToString();
	}

	private void Update()
	{
		UIPanel component = base.GetComponent<UIPanel>();
		if (component != null)
		{
			UnityEngine.Object.Destroy(component);
		}
	}
}
