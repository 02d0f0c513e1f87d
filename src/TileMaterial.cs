/*
 * An evolution material card on a tile. SetRarity picks a card-back sprite from the material's
 * rarity. A click adds one material to the player, hands the object to the received-card UI, flags
 * it for immediate destruction and shows a message that differs for super rare and above.
 */
using UnityEngine;
using MonsterRarity = Rarity;

public class TileMaterial : TileObject
{
	[SerializeField] UISprite sprite = null;
	/// <summary>
	/// Applied in OnCreate after the base class sets scale 116, replacing it.
	/// </summary>
	[SerializeField] Vector3 initialScale = Vector3.one * 0.5f;

	private TileMaterial()
	{
		mTileObjectType = TileObjectType.Material;
	}
	void Start()
	{
		mTileObjectType = TileObjectType.Material;
	}

	public override void OnCreate(Tile inParentTileObject) {
		base.OnCreate(inParentTileObject);
		transform.localScale = this.initialScale;
	}

	public override bool OnClick()
	{
		Player.GetInstance().AddMaterial(1);

		InGameUIController.GetInstance().AddReceivedCard( gameObject, true );

		mbSetDestroy = true;
		mDestroyDelay = 0.0f;

		AudioManager.GetInstance().PlaySE("PickupMaterial", transform.position);

		MaterialArchetype lArc = MonsterManager.GetInstance().GetMaterialArchetypeFromID( mParentTile.createTileData );
		string message = string.Empty;
		if( lArc.mRarity >= MonsterRarity.SuperRare )
		{
			message = "レア進化素材を獲得した！";
		}
		else
		{
			message = "進化素材を獲得した！";
		}
		InGameUIController.GetInstance().ShowPopup(string.Empty, message, 0.5f, -1f);

		return true;
	}

	public void SetRarity( string materialID )
	{
		//素材取得
		MaterialArchetype archetype = MonsterManager.GetInstance().GetMaterialArchetypeFromID( materialID );

		//レア度取得
		int rarity = archetype.mRarity >= MonsterRarity.SuperRare ? 3 :  archetype.mRarity >= MonsterRarity.Rare ? 2 : 0;
		int type = 6; // 素材専用
		//素材の絵を後付け
		if( sprite != null )
		{
			sprite.spriteName = string.Format( "CardBack{0:00}_{1}", rarity, type );
		}
	}
}
