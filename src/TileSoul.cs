/*
 * Soul on a tile. When claimed, it adds a monster card to the player's received list and profile
 * box, shows a popup and marks itself for destruction. SetRarity picks the card-back sprite from
 * the archetype's rarity and race.
 */
using UnityEngine;

public class TileSoul : TileObject
{
    [SerializeField]
    UISprite sprite;

    /// <summary>
    /// Applied in OnCreate, after the base setup.
    /// </summary>
    [SerializeField]
    Vector3 initialScale = Vector3.one * 0.5f;

	private TileSoul()
	{
		mTileObjectType = TileObjectType.Soul;
	}

	void Start()
	{
		mTileObjectType = TileObjectType.Soul;
	}

    public override void OnCreate(Tile inParentTileObject)
    {
        base.OnCreate(inParentTileObject);

        transform.localScale = initialScale;
    }

	public override bool OnClick()
	{
		Player player = Player.GetInstance();

		// An overlay soul is claimed without setting the target tile. mbSetDestroy prevents a
		// second claim.
		if(mbIsOverlay || player.SetTargetTile(this.mParentTile.gameObject, false, false))
		{
			if(!mbSetDestroy)
			{
				string naviCardId = string.Empty;

				// When the tile's createTileData is non-empty, it names the card. Otherwise one of
				// five ids is drawn, because the integer Random.Range excludes its upper bound of
				// 5.
				if(mParentTile.createTileData != null && mParentTile.createTileData.Length > 0)
					naviCardId = mParentTile.createTileData;
				else
				{
					naviCardId = "PL0006";
					int randInt = UnityEngine.Random.Range(0,5);
					if(randInt == 0)		naviCardId = "PL0006";
					else if(randInt == 1)	naviCardId = "PL0009";
					else if(randInt == 2)	naviCardId = "PL0012";
					else if(randInt == 3)	naviCardId = "PL0032";
					else if(randInt == 4)	naviCardId = "PL0044";
				}

				player.receivedMonsters.Add(naviCardId);
				
				ProfileManager.GetInstance().currentProfile.monsterBox.Add(new MonsterData(naviCardId));
	
				InGameUIController.GetInstance().AddReceivedCard(gameObject, true);
	
				mbSetDestroy = true;
				mDestroyDelay = 0f;
				
				AudioManager.GetInstance().PlaySE("PickupSoul", this.transform.position);
				
				MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(naviCardId);
				
				string receivedInfo = string.Empty;
				
				// Rarity 2 or above gets the rare-monster message.
				if((int)monsterArchetype.mRarity >= 2)
					receivedInfo = "レアモンスターを獲得した！";
				else
					receivedInfo = "モンスターを獲得した！";
				
				InGameUIController.GetInstance().ShowPopup(string.Empty, receivedInfo, 0.5f);
			}
		}

		return true;
	}

    public void SetRarity(string monsterID)
    {
        MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterID);

        // Rarity buckets: 3 and above map to 3, 2 maps to 2, and lower values map to 0.
        int rarity = 0;

        if((int)monsterArchetype.mRarity >= 3)
            rarity = 3;
        else if((int)monsterArchetype.mRarity >= 2)
            rarity = 2;

        // Races not listed below keep 0.
        int race = 0;

        switch(monsterArchetype.mRace)
        {
            case Race.DemiHuman:    race = 0;   break;
            case Race.Beast:        race = 2;   break;
            case Race.Elemental:    race = 1;   break;
            case Race.Celestial:    race = 4;   break;
            case Race.Magical:      race = 3;   break;
            case Race.Dragon:       race = 5;   break;
        }

        // Skipped when no sprite is assigned. {0:00} pads rarity to two digits: a rarity 3 Dragon
        // gives CardBack03_5, and a rarity 1 DemiHuman gives CardBack00_0.
        if(sprite != null)
            sprite.spriteName = string.Format("CardBack{0:00}_{1}", rarity, race);
    }
}
