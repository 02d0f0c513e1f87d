/*
 * Shows a single effect prefab at an enemy's sprite centre, or at the owning object when no enemy
 * is found. InitParams reads optional sound, offset and scale tokens, then resolves the effect
 * resource from the first token, falling back to entry 0. PlayAction spawns the effect at once,
 * places it, optionally plays its sound, schedules its removal and moves to the next command.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// 적의 위치에 이펙트를 출력합니다.
/// GBShowEnemyEffect (index)
/// index 혹은 id 입력만 필수 입니다
/// (,OPT:Sound,X,Y,ScaleX,ScaleY)
/// Sound  : true 혹은 false
/// x,y :위치 더해줄 값입니다.
/// Scale X Y 형태로 오브젝트의 크기를 조절합니다. (기본)
/// </summary>
public class GBShowEnemyEffectPos : GambitCommand
{
	public int index;
	string prefabName;
	public UnityEngine.Object resource;
	bool isRequredSound;
	float posAddX, posAddY;
	float scaleX = 1f, scaleY = 1f;

	public GBShowEnemyEffectPos ()	{	}

	public override void InitParams(string paramJson) {
		string[] data = paramJson.Split(',');
		// Options sit at fixed positions after the effect token: sound at 1, X and Y offsets at 2
		// and 3, and scale at 4 and 5. float.Parse throws on a token it cannot read.
		if (data.Length > 1) {
			if (data [1].Equals ("true")) {
				isRequredSound = true;
			} else {
				isRequredSound = false;
			}
		} else {
			isRequredSound = false;
		}

		if (data.Length > 2) {
			posAddX = float.Parse(data[2]);
		}
		
		if (data.Length > 3) {
			posAddY = float.Parse(data[3]);
		}
		
		if (data.Length > 4) {
			scaleX = float.Parse(data[4]);
		}
		
		if (data.Length > 5) {
			scaleY = float.Parse(data[5]);
		}

		base.InitParams(paramJson);
		if (int.TryParse(data[0], out index))
		{
			var entry = GambitEffectManager.GetInstance().GetEntryByIndex(index);
			resource = entry != null ? entry.effectObject : null;
		}
		else
		{
			var entry = GambitEffectManager.GetInstance ().GetEntryByID (data [0]);
			resource = entry != null ? entry.effectObject : null;
		}
		if (resource == null) {
			resource = GambitEffectManager.GetInstance ().GetEntryByIndex (0).effectObject;
		}
	}

	public override void PlayAction ()
	{
		GameObject obj = UnityEngine.Object.Instantiate(resource) as GameObject;
		obj.transform.parent = TopUIEffectController.GetInstance().transform;
		Vector3 pos = Vector3.zero;
		Enemy enemy = this.GetComponent<Enemy> ();
		// In PvP, the PvPActor's first skill target replaces any Enemy on this object. Outside
		// PvP, the selected object's Enemy is used only when this object has none.
		if (Labyrinth.GetInstance ().IsPvp ()) {
			PvPActor self = this.GetComponent<PvPActor> ();
			List<Enemy> tgs = self.GetSkillTargets ();
			if (tgs != null && tgs.Count >= 1) {
				enemy = tgs [0];
			}
		} else {
			if (enemy == null) {
				GameObject selected = Labyrinth.GetInstance ().selectedObject;
				if (selected != null) {
					enemy = selected.GetComponent<Enemy> ();
				}
			}
		}
		if ((bool)enemy) {
			pos = new Vector3 (enemy.GetCenterOfSpriteInWorldPosition ().x + posAddX, enemy.GetCenterOfSpriteInWorldPosition ().y + posAddY, this.transform.position.z);
		} else {
			// Without an enemy, the X and Y offsets are not applied.
			pos = this.gameObject.transform.position;
		}
		
		// Zeroing world z and then local z keeps the effect on the parent layer's plane, because a
		// world z of 0 need not give a local z of 0 under a parent.
		pos.z = 0f;
		obj.transform.position = pos;
		Vector3 localPos = obj.transform.localPosition;
		localPos.z = 0f;
		obj.transform.localPosition = localPos;
		obj.transform.localScale = new Vector3(scaleX, scaleY);
		EffectAudioPlayer eap = obj.GetComponent<EffectAudioPlayer> ();
		if ((bool)eap && isRequredSound) {
			eap.PlaySE ();
		}
		UnityEngine.Object.Destroy (obj, 5f);

		PlayNextCommand ();
	}

	public override void Log ()
	{
		Debug.Log ("PlayGambitShowEffect :" + index);
	}
}
