/*
 * Draws a debug column that adds material entries to the current profile, from either a typed ID
 * or a random material picked by MonsterManager.
 */
using UnityEngine;
using LitJson;
using System;


public class OnDeviceDebugItem_Materials : OnDeviceDebugItem
{
	private string	materialToAdd = "MT0001";

	void Start ()
	{
	
	}
	
	void Update ()
	{
	
	}

	public override void GUIMain ()
	{
		GUILayout.BeginArea (new Rect (44, 44, 200, Screen.height - 88));
		GUILayout.BeginVertical ();

		if (materialToAdd.Length > 0 && GUILayout.Button ("Add Specific Material", mStyleButton, GUILayout.Height(33) ) )
		{
			// Each click adds a new entry, so repeated clicks add duplicates; the button is hidden
			// while the ID field is empty.
			ProfileManager.GetInstance().currentProfile.materials.Add(new MaterialData(materialToAdd));
		}

		if ( GUILayout.Button ("Add Random Material", mStyleButton, GUILayout.Height(33) ) )
		{
			ProfileManager.GetInstance().currentProfile.materials.Add(new MaterialData(MonsterManager.GetInstance().GetRandomMaterial().mID));
		}


		GUILayout.Label ("Material ID To Add");
		materialToAdd = GUILayout.TextField (materialToAdd, 100);

		GUILayout.EndVertical ();
		GUILayout.EndArea ();
	}
}
