/*
 * Plays the raid boss entry animation. Awake moves the boss texture and two labels under
 * transforms created from named parts of the nameLine animation, so they follow it, then hides
 * both animations. StartAnimation shows them again, sets the boss name from its archetype and
 * loads the boss texture from a URL built from the master ID. PlayingAnimation reports whether
 * nameLine is still running.
 */
using System;
using UnityEngine;

public class RaidBossEntryController : MonoBehaviour {
	public SsSprite background;
	public SsSprite nameLine;
	public UITextureWithURL monsterTexture;
	public UISysFontLabel nameLabel;
	public UISysFontLabel findBossLabel;

	private SsPart monsterTexturePart;
	private SsPart monsterNameLabelPart;
	private SsPart findRaidBossLabelPart;


	#region properties

	public bool PlayingAnimation {
		get {
			return !nameLine.IsAnimationFinished();
		}
	}

	#endregion


	private void Awake() {
		//オブジェクトを図形に応じて初期化する.
		monsterTexturePart = nameLine.GetPart("BossSingle");
		monsterNameLabelPart = nameLine.GetPart("BossKanaNameSingle");
		findRaidBossLabelPart = nameLine.GetPart("FindRaidBossText");
		
		if (monsterTexturePart != null) {
            // Texture
            Transform monsterTextureTransform = monsterTexturePart.CreateTransform();
            monsterTexture.transform.parent = monsterTextureTransform;
			monsterTexture.transform.localPosition = Vector3.back * 10;
		}

		if (monsterNameLabelPart != null) {
            // Text Label
            Transform monsterNameLabelTransform =  monsterNameLabelPart.CreateTransform();
			nameLabel.transform.parent = monsterNameLabelTransform;
			nameLabel.transform.localPosition = Vector3.back * 20;
		}

		if (findRaidBossLabelPart != null) {
			// Find Boss Label
			Transform findRaidBossLabelTransform =  findRaidBossLabelPart.CreateTransform();
			findBossLabel.transform.parent = findRaidBossLabelTransform;
			findBossLabel.transform.localPosition = Vector3.back * 20;;
		}

		background.gameObject.SetActive(false);
		nameLine.gameObject.SetActive(false);
	}

	#region public

	public void StartAnimation(Raid raid) {
		gameObject.SetActive(true);
		background.gameObject.SetActive(true);
		nameLine.gameObject.SetActive(true);
		String iconURL = FileUtility.MonsterTextureURL(raid.boss.master_id);

        //UILabel
        MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(raid.boss.master_id);
        nameLabel.Text = archetype.mName;
        // MakePixelPerfect runs in the load callback, after the image has arrived, so the size
        // matches the loaded texture.
        monsterTexture.BeginLoadingImage(iconURL, ()=>{
            monsterTexture.MakePixelPerfect();
        });
	}
	#endregion
}
