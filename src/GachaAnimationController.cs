/*
 * Plays the reveal sequence for one gacha draw and steps through each received item. Initialize
 * turns the content into a list of items, builds the foreground and background sprite animations,
 * and preloads one hidden texture per item. Update watches the foreground frame and fires one-shot
 * steps: the pot stars and the currency reparent, then the rarity sign, then the item reveal.
 * ShowItem starts a timer into FinishShowingItem, which shows an info UI or a reward dialog, or
 * advances directly. RepeatAnimation moves currentItemIndex forward, sets up the next item and
 * rewinds the foreground, until a result UI or an overlay press ends the sequence and destroys the
 * object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ガチャ演出コントローラー
/// </summary>
public class GachaAnimationController : MonoBehaviour
{
	/// <summary>
	/// Called, when set, just before this object destroys itself: from the result UI's close
	/// callback, or from an overlay press after the last item.
	/// </summary>
	public Action didFinishDelegate;

	//	全体のアニメーション
	private SsSprite foregroundLayer;
	[SerializeField]
	private GameObject foregroundLayerPivot;
	[SerializeField]
	private GameObject foregroundLayerPrefab;

	//	Rare以上獲得時のアニメーション
	private SsSprite rarityTypeLayer;
	[SerializeField]
	private GameObject rarityTypeLayerPivot;
	[SerializeField]
	private GameObject[] rarityTypeLayerPrefabs;

	//	モンスター登場時のレアリティに依存したエフェクト
	[SerializeField]
	private GameObject rarityEffectPivot;
	[SerializeField]
	private GameObject[] rareGachaEffectPrefabs;
	[SerializeField]
	private GameObject[] normalGachaEffectPrefabs;

	[SerializeField]
	private string[] raritySoundEffects;

	//	背景
	private SsSprite backgroundLayer;
	[SerializeField]
	private GameObject backgroundLayerPivot;
	/// <summary>
	/// Indexed by the rarity of the first received item only.
	/// </summary>
	[SerializeField]
	private GameObject[] rareGachaBackgroundLayerPrefabs;
	[SerializeField]
	private GameObject[] normalGachaBackgroundLayerPrefabs;

	/// <summary>
	/// Indexed by the first item's rarity and blended into the background's "ReactionColor" part.
	/// </summary>
	[SerializeField]
	private Color[] rareGachaReactionColors;
	[SerializeField]
	private Color[] normalGachaReactionColors;

	/// <summary>
	/// Indexed by the monster archetype's size value; only monster items are scaled, and other
	/// items keep scale 1.
	/// </summary>
	[SerializeField]
	private float[] monsterTextureScales;
	[SerializeField]
	private Vector3 itemOffset;

	//	レアリティ名ラベル
	[SerializeField]
	private GameObject rarityLabelPrefab;
	[SerializeField]
	private Vector3 rarityLabelOffset;
	private UISysFontLabel rarityLabel;

	//	モンスター登場時エフェクト
	[SerializeField]
	private GameObject monsterAppearEffectPivot;
	[SerializeField]
	private GameObject[] rareGachaMonsterAppearEffectPrefabs;
	[SerializeField]
	private GameObject[] normalGachaMonsterAppearEffectPrefabs;

	[SerializeField]
	private UITextureWithURL currencyTexture;
	/// <summary>
	/// Set once and never cleared, so the pot stars and currency move happen once per controller
	/// even though the foreground is rewound for later items.
	/// </summary>
	private bool isCurrencyParentChanged;

	[SerializeField]
	private GameObject monsterInfoUIPrefab;
	[SerializeField]
	private GameObject materialInfoUIPrefab;
	[SerializeField]
	private GameObject monsterInfoUIPivot;
	[SerializeField]
	private GameObject materialInfoUIPivot;

	[SerializeField]
	private float loopFrame = 360f;
	[SerializeField]
	private float rarityTypeAppearFrame = 373f;
	/// <summary>
	/// One texture per received item, in the same order, so index i belongs to receivedItems[i].
	/// </summary>
	private List<UITextureWithURL> monsterTextures = new List<UITextureWithURL>();
	[SerializeField]
	private float itemAppearFrame = 453f;
	[SerializeField]
	private float changeCurrencyParentFrame = 115f;
	[SerializeField]
	private float showingItemDuration = 2f;

	//	pot
	[SerializeField]
	private float starOrbitRange = 90f;
	[SerializeField]
	private float starInitDelay = 1f;
	[SerializeField]
	private float starAppearingTime = 0.5f;
	[SerializeField]
	private float starAppearInterval = 0.3f;
	[SerializeField]
	private string starAppearSE = "CriticalStrike";
	[SerializeField]
	private float starRotateSpeed = 0.4f;
	[SerializeField]
	private float starRotatingTime = 4f;
	[SerializeField]
	private float starExplosionDelay = 3f;
	[SerializeField]
	private float starExplosionTo = 400f;
	[SerializeField]
	private float starExplosionScaleTo = 3f;
	[SerializeField]
	private float starExplosionRotateTo = 3f;
	/// <summary>
	/// Upper bound of the random extra delay given to the last star, multiplied by the same
	/// 3/rarityCount factor as the interval.
	/// </summary>
	[SerializeField]
	private float jirasi = 0.3f;
	[SerializeField]
	private float starExplosionTime = 0.1f;
	[SerializeField]
	private iTween.EaseType starEaseType = iTween.EaseType.easeOutElastic;
	[SerializeField]
	private iTween.EaseType starExplosionEaseType = iTween.EaseType.easeOutElastic;

	private MonsterInfoUIController		monsterInfoUI;
	private MonsterInfoUIController		materialInfoUI;

	private GachaType					gachaType;
	private List<GachaReceivedItem>		receivedItems;
	private int							currentItemIndex;
	/// <summary>
	/// Stops Update from calling ShowItem on every frame past itemAppearFrame; ResetMonster clears
	/// it for the next item.
	/// </summary>
	private bool						isItemShown;
	/// <summary>
	/// Pending delay that leads to FinishShowingItem; DidPressOverlay stops it when the player
	/// skips.
	/// </summary>
	private QUABERENAction					showingItemAnimation;
	/// <summary>
	/// True only while an item is on screen or after the single-item sequence has ended; gates
	/// DidPressOverlay.
	/// </summary>
	private bool						isInputEnabled;

	//	結果演出
	[SerializeField]
	private GameObject gachaResultUIPrefab;
	[SerializeField]
	private GameObject gachaResultUIPivot;

	/// <summary>
	/// Counter for the star sound pitch, raised by each PlayStarAppearSE call; separate from the
	/// local of the same name in ShowRarityStarsInPot.
	/// </summary>
	private int rarityCount;
	[SerializeField]
	private GameObject gachaRareStar;

	/// <summary>
	/// 初期化
	/// </summary>
	void Start ()
	{
	}
	
	/// <summary>
	/// 更新
	/// </summary>
	void Update ()
	{
		// foregroundLayer stays null until Initialize, so nothing is polled before then.
		if (foregroundLayer != null)
		{
			// The rarity layer is created inactive by SetUpItem; this turns it on once the frame
			// passes the sign's frame.
			if (foregroundLayer.AnimFrame >= rarityTypeAppearFrame && rarityTypeLayer != null && !rarityTypeLayer.gameObject.activeSelf)
			{
				rarityTypeLayer.gameObject.SetActive(true);
			}

			// The index check keeps ShowItem from running after the last item while the foreground
			// is still playing.
			if (foregroundLayer.AnimFrame >= itemAppearFrame && !isItemShown && currentItemIndex < receivedItems.Count)
			{
				ShowItem();
			}


			// Runs once, guarded by isCurrencyParentChanged, which ChangeCurrencyParent sets.
			if (foregroundLayer.AnimFrame >= changeCurrencyParentFrame && !isCurrencyParentChanged)
			{
				ShowRarityStarsInPot();
				
				ChangeCurrencyParent ();
			}
				
		}
		
	}

	/// <summary>
	/// potの演出
	/// 全獲得アイテムのrarityによって演出の大きさを変える
	/// </summary>
	public void ShowRarityStarsInPot()
	{
		// Star count is the highest rarity value among all items, starting from 1. For rarities 0,
		// 2 and 3 it gives 3 stars; if no item is above 1, no stars are made.
		int rarityCount = 1;
		
		for ( int i = 0 ; i < receivedItems.Count ; ++i )
		{
			int rarity = (int)receivedItems[i].GetRarity ();
			rarityCount = ( rarityCount < rarity ) ? rarity : rarityCount ;
		}
		
		// Restarts the pitch counter so the first star sound plays at pitch 1.0.
		this.rarityCount = 0;

		SsPart starParentPart = foregroundLayer.GetPart( gachaType == GachaType.Rare ? "GachaItemPivot_Rare" : "GachaItemPivot_Normal");
		// Stars attach to the "GachaItemPivot_Sink" part of the foreground.
		starParentPart = foregroundLayer.GetPart( "GachaItemPivot_Sink" );

		if( rarityCount > 1 )
		{

			for( int i = 0 ; i < rarityCount ; i++ )
			{
				GameObject star = Instantiate (gachaRareStar) as GameObject;
				// Each star is destroyed after the explosion ends (3 + 0.1 seconds with the
				// defaults), whatever its own appear delay.
				Destroy( star, starExplosionDelay + starExplosionTime );
				star.transform.parent = starParentPart.CreateTransform();
				star.transform.localScale = gachaResultUIPrefab.transform.localScale ;
				// Stars are fanned evenly around the pivot. With 4 stars the angles are 0, 90, 180
				// and 270 degrees.
				star.transform.localEulerAngles = new Vector3 (0, 0, 360f / rarityCount * i );
				star.transform.localPosition = new Vector3 (0, 0, 1);
				
				//	星を実際に操作するオブジェクト
				GameObject starTarget = star.transform.GetChild(0).gameObject;
				
				//	アニメーション
				//	レア度が大きいほど狭い間隔で星を出すようにする
				float scale = 3f / rarityCount;
				// More stars means tighter spacing. With rarityCount 4, scale is 0.75 and the
				// interval is 0.225, so the delays are 1, 1.225, 1.45 and 1.675 plus up to 0.225
				// random for the last star.
				float delayInterval = starAppearInterval * scale;
				float delay = starInitDelay + delayInterval * i + ( i == rarityCount -1 ? UnityEngine.Random.Range( 0f, jirasi * scale ) : 0f );
				// Moves the inner child along its local x axis. Because the parent is rotated,
				// this pushes each star out radially to the orbit radius.
				iTween.MoveTo (starTarget, iTween.Hash ("delay", delay, "x", starOrbitRange, "isLocal", true, "time", starAppearingTime, "easeType", starEaseType ));
				// The explosion delay is not added to the appear delay, so all stars burst at the
				// same moment.
				iTween.MoveTo (starTarget, iTween.Hash ("delay", starExplosionDelay, "x", starExplosionTo, "isLocal", true, "time", starExplosionTime, "easeType", starExplosionEaseType ));
				
				// The sound is scheduled by method name with the same delay as that star's
				// appearance.
				Invoke("PlayStarAppearSE", delay);
				
				// Slow spin of the whole star ring until the explosion, then a larger rotation
				// after it.
				iTween.RotateBy (star, iTween.Hash ("z", starRotateSpeed, "time", starExplosionDelay));
				iTween.RotateBy (star, iTween.Hash ("delay", starExplosionDelay, "z", starExplosionRotateTo, "time", starRotatingTime ));
				
				iTween.ScaleTo (star, iTween.Hash ("delay", starExplosionDelay,"x",starExplosionScaleTo,"y",starExplosionScaleTo,"isLocal",true,"time",starExplosionTime, "easeType", starExplosionEaseType ));
			}
		}
	}
	
	/// <summary>
	/// 星drop時のSE
	/// </summary>
	public void PlayStarAppearSE()
	{
		// Post-increment raises the pitch per star: 1.0, then about 1.083, then about 1.167.
		AudioManager.GetInstance().PlaySE(starAppearSE, 1.0f, 1.0f + rarityCount++ / 12f, 0.0f, 0.0f);
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public void Initialize ( ContentJSON receivedContent, GachaType gachaType, string currencyIconName = null, string gachaID = "" )
	{
		// Splits one content into single-item entries so each is revealed separately. The order is
		// monsters, then materials, then inventories, then stone, friend points and gold. Each
		// currency becomes one entry with its full amount, and amounts below 1 are skipped.
		List<ContentJSON> contents = new List<ContentJSON>();

		// monsters, materials and inventories are iterated directly, so they must be non-null.
		foreach ( string monster in receivedContent.monsters )
		{
			ContentJSON content = new ContentJSON();
			content.monsters = new string[]{ monster };
			contents.Add(content);
		}
		
		foreach ( string material in receivedContent.materials )
		{
			ContentJSON content = new ContentJSON();
			content.materials = new string[]{ material };
			contents.Add(content);
		}
		
		foreach ( InventoryJSON inventory in receivedContent.inventories )
		{
			ContentJSON content = new ContentJSON();
			content.inventories = new InventoryJSON[]{ inventory };
			contents.Add(content);
		}

		if( receivedContent.stone >= 1 )
		{
			ContentJSON content = new ContentJSON();
			content.stone = receivedContent.stone;
			contents.Add(content);
		}
		
		if( receivedContent.friend_point >= 1 )
		{
			ContentJSON content = new ContentJSON();
			content.friend_point = receivedContent.friend_point;
			contents.Add(content);
		}
		
		if( receivedContent.gold >= 1 )
		{
			ContentJSON content = new ContentJSON();
			content.gold = receivedContent.gold;
			contents.Add(content);
		}


		Initialize (contents.ToArray (), gachaType, currencyIconName, gachaID);
	}


	/// <summary>
	/// 初期化
	/// </summary>
	public void Initialize ( object[] receivedContents, GachaType gachaType, string currencyIconName = null, string gachaID = "" )
	{
		// Each object is wrapped in a GachaReceivedItem; later code also handles PvpLotteryJSON
		// content.
		this.gachaType = gachaType;
		
		//	獲得アイテム
		receivedItems = new List<GachaReceivedItem>();
		
		foreach ( object receivedContent in receivedContents )
		{
			receivedItems.Add( new GachaReceivedItem( receivedContent ) );
		}	

		//////////////////////////////////////////////////
		//
		//	レアリティ別獲得数
		//
		
		string gachaName = "ノーマルガチャ";
		
		// Checks are case-sensitive and run in order. An ID containing "premium" wins over
		// "friend", only exactly "pvp" matches the PvP name, and anything else, including the
		// empty default, counts as an event gacha.
		string lowerId = gachaID;
		if( lowerId.Contains("premium") )
		{
			gachaName = "レアガチャ";
		}
		else if( lowerId.Contains("friend") )
		{
			gachaName = "ノーマルガチャ";
		}
		else if( lowerId == "pvp" )
		{
			gachaName = "PvP BOXガチャ";
		}
		else
		{
			gachaName = "イベントガチャ";
		}
		
		
		
		// Logs one analytics event per item with its rarity string. Any multi-item result uses the
		// fixed ten-pull label instead of gachaName.
		for ( int i = 0 ; i < receivedItems.Count ; i++ )
		{
			string rarity = MonsterManager.GetStringFromRarityType (receivedItems[i].GetRarity());
			FiveRocksUnity.FiveRocks.TrackEvent("アセット", "レア度別・ガチャ結果", receivedItems.Count > 1 ? "レア１０連ガチャ" : gachaName , rarity , 0 );
		}
		
		//	前景
		{
			GameObject go = Instantiate (foregroundLayerPrefab) as GameObject;
			go.transform.parent = foregroundLayerPivot.transform;
			go.transform.localScale = foregroundLayerPrefab.transform.localScale;
			go.transform.localPosition = Vector3.zero;
			
			foregroundLayer = go.GetComponent<SsSprite>();
			foregroundLayer.gameObject.SetActive (true);
			
			
			// Old children under the monster pivot are destroyed so textures do not pile up on a
			// second Initialize.
			SsPart monsterPivot = foregroundLayer.GetPart( "MonsterPivot_After" );	//Foregroundの、ガチャ獲得したモンスター表示用のプレビュー
			
			Transform monsterPivotTransform = monsterPivot.CreateTransform ();
			monsterTextures.Clear ();
			foreach ( Transform child in monsterPivotTransform )
			{
				GameObject.Destroy (child.gameObject);
			}
			// Every texture starts loading now but stays disabled; ShowItem enables only the
			// current one.
			foreach ( GachaReceivedItem receivedItem in receivedItems )
			{
				GameObject container = new GameObject();
				container.transform.parent = monsterPivotTransform;
				container.transform.localScale = Vector3.one;
				container.transform.localPosition = itemOffset;
				
				go = new GameObject();
				go.transform.parent = container.transform;
				go.transform.localPosition = itemOffset;
				
				string monsterTextureURL = receivedItem.GetTextureURL ();
				
				UITextureWithURL texture = go.AddComponent<UITextureWithURL>();
				texture.gameObject.SetActive (true);
				texture.BeginLoadingImage (monsterTextureURL);
				texture.enabled = false;
				
				monsterTextures.Add( texture );
			}
			
			//	背景
			Rarity rarity = receivedItems[0].GetRarity();
			
			GameObject backGroundPrefub;
			if (gachaType == GachaType.Rare) {
				backGroundPrefub = rareGachaBackgroundLayerPrefabs [(int)rarity];
			} else {
				backGroundPrefub = normalGachaBackgroundLayerPrefabs [(int)rarity];
			}
			
			go = Instantiate (backGroundPrefub) as GameObject;
			go.transform.parent = backgroundLayerPivot.transform;
			go.transform.localScale = backGroundPrefub.transform.localScale;
			go.transform.localPosition = Vector3.zero;
			
			backgroundLayer = go.GetComponent<SsSprite>();
			backgroundLayer.gameObject.SetActive (true);
			
			//	演出レイヤー
			Color reactionColor;
			if( gachaType == GachaType.Rare )
			{
				//	レア
				reactionColor = rareGachaReactionColors[(int)rarity];
			}
			else
			{
				//	ノーマル
				reactionColor = normalGachaReactionColors[(int)rarity];
			}
			
			GameUIUtility.SetSsSpriteBlendColor (backgroundLayer, reactionColor, "ReactionColor");
			
			
			//	ガチャのジュエル詰め
			SsPart currencyPivot = foregroundLayer.GetPart( "GachaItemPivot" );	//Foreground内の、権利表示用のプレビュー
			
			// The currency icon starts on "GachaItemPivot" and is moved to the rare or normal
			// pivot by ChangeCurrencyParent at its frame.
			Transform currencyTransform = currencyPivot.CreateTransform ();
			currencyTexture.transform.parent = currencyTransform;
			currencyTexture.transform.localPosition = Vector3.zero;
			currencyTexture.BeginLoadingImage( FileUtility.ResourceURL( "Icons", currencyIconName, "f", "png" ) );
			
			// Prepares item 0 before the foreground reaches the reveal frame.
			currentItemIndex = 0;
			
			ResetMonster();
			
			SetUpItem();
			
			if( AudioManager.GetInstance () != null )
			{
				AudioManager.GetInstance ().PlayJingle ("Gacha");
			}
			
		}
	}

	/// <summary>
	/// 表示リセット
	/// </summary>
	private void ResetMonster()
	{
		// Clearing this lets Update reveal the next item once the rewound animation reaches
		// itemAppearFrame again.
		isItemShown = false;

		if ( rarityLabel != null )
		{
			GameObject.Destroy (rarityLabel.gameObject);
		}

		if ( rarityTypeLayer != null )
		{
			Destroy( rarityTypeLayer.gameObject );
		}
	}

	/// <summary>
	/// 表示繰り返し
	/// </summary>
	private void RepeatAnimation()
	{
		// Advances to the next item. After the last one it either opens the result UI (two or more
		// items) or waits for an overlay press.
		currentItemIndex ++;

		if ( currentItemIndex >= receivedItems.Count )
		{
			if (	receivedItems.Count >= 2 )	//2以上表示
			{
				ShowResult();
				return;
			}


			// Single-item case: the overlay press in DidPressOverlay sees the index past the end
			// and closes.
			isInputEnabled = true;
			
			return;
		}

		ResetMonster();

		SetUpItem();

		// Rewinds the foreground to loopFrame to replay the reveal part for the next item.
		foregroundLayer.AnimFrame = loopFrame;
	}

	/// <summary>
	/// currencyテクスチャのparent付け替え
	/// </summary>
	public void ChangeCurrencyParent()
	{
		// Moves the currency icon from its starting pivot to the part that matches gachaType and
		// resizes it to pixel size.
		isCurrencyParentChanged = true;

		SsPart currencyPivot = foregroundLayer.GetPart(gachaType == GachaType.Rare ? "GachaItemPivot_Rare" : "GachaItemPivot_Normal");
		Transform currencyTransform = currencyPivot.CreateTransform ();
		currencyTexture.transform.parent = currencyTransform;
		currencyTexture.transform.localPosition = Vector3.zero;
		currencyTexture.MakePixelPerfect();


	}

	/// <summary>
	/// モンスターテクスチャを設定
	/// </summary>
	public void SetMonsterTexture( UITextureWithURL texture, string monsterID )
	{
		// A null texture is ignored; otherwise it is activated and starts loading the monster
		// image for the ID.
		if ( texture == null )
		{
			return;
		}
		
		string monsterTextureURL = FileUtility.MonsterTextureURL( monsterID );
		
		texture.gameObject.SetActive( true );
		texture.BeginLoadingImage( monsterTextureURL );
	}
	
	/// <summary>
	/// 素材テクスチャを設定
	/// </summary>
	public void SetMaterialTexture( UITextureWithURL texture, string materialID )
	{
		// Same as SetMonsterTexture but loads the evolution material image.
		if ( texture == null )
		{
			return;
		}
		
		string materialTextureURL = FileUtility.EvolutionMaterialTextureURL( materialID );
		
		texture.gameObject.SetActive( true );
		texture.BeginLoadingImage( materialTextureURL );
	}

	/// <summary>
	/// Item表示セットアップ
	/// </summary>
	private void SetUpItem()
	{
		Rarity rarity = receivedItems[currentItemIndex].GetRarity();
		GameObject go;
		// Hides every preloaded texture so nothing shows until ShowItem enables the current one.
		for (int i = 0; i < monsterTextures.Count; i++)
		{
			monsterTextures[i].enabled = false;
		}

		// Common items get no rarity sign or label; only the effect below is spawned.
		if ( rarity != Rarity.Common )	//Rare以上
		{
			//	獲得演出
			go = Instantiate (rarityTypeLayerPrefabs[(int)rarity]) as GameObject;
			go.transform.parent = rarityTypeLayerPivot.transform;
			go.transform.localScale = rarityTypeLayerPrefabs[(int)rarity].transform.localScale;
			go.transform.localPosition = Vector3.zero;
			
			rarityTypeLayer = go.GetComponent<SsSprite>();
			rarityTypeLayer.gameObject.SetActive (true);
			
			//	エフェクトラベル追加
			
			SsPart labelPivot = rarityTypeLayer.GetPart( "TypeSign" );
			Transform labelPivotTransform = labelPivot.CreateTransform ();
			
			go = Instantiate( rarityLabelPrefab ) as GameObject;
			go.transform.parent = labelPivotTransform;
			go.transform.localScale = rarityLabelPrefab.transform.localScale;
			go.transform.localPosition = rarityLabelOffset;
			go.transform.localEulerAngles = Vector3.zero;
			
			// The label text is the long rarity name. Both label and layer are hidden here: Update
			// activates the layer at rarityTypeAppearFrame, and ShowItem enables the label.
			rarityLabel = go.GetComponentInChildren<UISysFontLabel>();
			
			rarityLabel.Text = MonsterManager.GetLongStringFromRarityType( rarity );

			rarityLabel.enabled = false;
			
			rarityTypeLayer.gameObject.SetActive( false );
		}
		
		//	モンスターのレア度に対するエフェクト
		GameObject goPrefab;
		if (gachaType == GachaType.Rare) {
			goPrefab = rareGachaEffectPrefabs [(int)rarity];
		} else {
			goPrefab = normalGachaEffectPrefabs [(int)rarity];
		}
		// This rarity effect appears right away, before the item reveal.
		go = Instantiate (goPrefab) as GameObject;
		go.transform.parent = rarityEffectPivot.transform;
		go.transform.localScale = goPrefab.transform.localScale;
		go.transform.localPosition = Vector3.zero;

	}
	
	/// <summary>
	/// アイテム表示
	/// </summary>
	private void ShowItem()
	{
		isItemShown = true;
		// Enabling input here lets an overlay press skip the display timer.
		isInputEnabled = true;
		
		Rarity rarity = receivedItems[currentItemIndex].GetRarity();
		float scale = 1f;
		if ( receivedItems[currentItemIndex].type == GachaReceivedItemType.Monster )
		{
			MonsterData monsterData = receivedItems [currentItemIndex].GetMonsterData ();
			MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterData.mID);
			scale = monsterTextureScales[(int)archetype.mMonsterSize];
		}


		// Shows only the current item's texture and scales its container, leaving z at 1.
		for (int i = 0; i < monsterTextures.Count; i++)
		{
			monsterTextures[i].enabled = (i == currentItemIndex);
			if(i == currentItemIndex){
				monsterTextures[i].transform.parent.localScale = new Vector3(scale, scale, 1f);
			}
		}

		

		//	モンスター登場時のレアリティに依存したエフェクト
		GameObject goPrefab = null;
		if (gachaType == GachaType.Rare) {
			goPrefab = rareGachaMonsterAppearEffectPrefabs [(int)rarity];
		} else
		{
			goPrefab = normalGachaMonsterAppearEffectPrefabs[(int)rarity];
		}
		// A null slot in the appear-effect arrays means no effect for that rarity.
		if (goPrefab != null)
		{
			GameObject go = Instantiate (goPrefab) as GameObject;
			go.transform.parent = monsterAppearEffectPivot.transform;
			go.transform.localScale = goPrefab.transform.localScale;
			go.transform.localPosition = Vector3.zero;
		}

		//	ラベル
		if( rarityTypeLayer != null && rarityLabel != null )
		{
			rarityLabel.enabled = true;
		}


		//　レア度に応じたサウンドエフェクト
		if (AudioManager.GetInstance () != null && (raritySoundEffects.Length - 1) >= (int)rarity)
		{
			AudioManager.GetInstance ().PlayJingle (raritySoundEffects [(int)rarity]);
		}

			
		// With the default 2 seconds, FinishShowingItem runs unless an overlay press stops this
		// first.
		showingItemAnimation = QUABERENActionDelay.Action(showingItemDuration)
			.Play(() => {
				FinishShowingItem();
			});
			
		
	}

	/// <summary>
	/// アイテム表示終了
	/// </summary>
	private void FinishShowingItem()
	{
		// Input is closed so a press cannot trigger a second finish for the same item.
		isInputEnabled = false;
		
		if ( receivedItems[currentItemIndex].type == GachaReceivedItemType.Monster )
		{
			MonsterData monsterData = receivedItems[currentItemIndex].GetMonsterData();

			// Info is shown only for a first-time monster. Otherwise the sequence moves straight
			// to the next item.
			if ( ! ProfileManager.GetInstance ().currentProfile.IsMonsterFirstReceived( monsterData.mID ) )
			{
				RepeatAnimation();
				return;
			}

			// Clears the first-received mark so this monster's info is not shown again.
			ProfileManager.GetInstance ().currentProfile.RemoveFirstReceivedMonster( monsterData.mID );

			ShowMonsterInfo(monsterData);
		}
		else if ( receivedItems[currentItemIndex].type == GachaReceivedItemType.Material )
		{
			MaterialData materialData = receivedItems[currentItemIndex].GetMaterialData();
			
			if ( ! ProfileManager.GetInstance ().currentProfile.IsMaterialFirstReceived( materialData.mID ) )
			{
				RepeatAnimation();
				return;
			}
			
			ProfileManager.GetInstance ().currentProfile.RemoveFirstReceivedMaterial( materialData.mID );
			
			ShowMaterialInfo(materialData);
		}
		else
		{
			// Other content opens a reward dialog, and its close callback advances to the next
			// item.
			ContentJSON content = receivedItems[currentItemIndex].GetContent();

			string subTitle = string.Empty;

			string titleText = string.Format("*{0}* を獲得！", Content.GetContentName( content, null, "、" ));
			
			// An exact type match on PvpLotteryJSON adds its rank name as the subtitle.
			if ( receivedItems[currentItemIndex].content.GetType() == typeof(PvpLotteryJSON) )
			{
				subTitle = string.Format("{0}", ((PvpLotteryJSON)receivedItems[currentItemIndex].content).rank_name);
			}
			
			RewardDialogController.GetInstance().SetType(RewardDialogController.Type.Normal);
			RewardDialogController.ShowWithContent(content, false, subTitle, titleText, true, 0f, null, () => {
				RepeatAnimation();
			});
		}
	}

	/// <summary>
	/// モンスター情報UI表示
	/// </summary>
	public void ShowMonsterInfo( MonsterData monsterData )
	{
		// Created on first use and reused for later monsters in the same sequence.
		if ( monsterInfoUI == null )
		{
			GameObject go = Instantiate(monsterInfoUIPrefab) as GameObject;
			go.transform.parent = monsterInfoUIPivot.transform;
			go.transform.localScale = monsterInfoUIPrefab.transform.localScale;
			go.transform.localPosition = Vector3.zero;
			
			monsterInfoUI = go.GetComponent<MonsterInfoUIController>();
			monsterInfoUI.mParentCallback = this.gameObject;

			monsterInfoUI.Init();
		}

		MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterData.mID);

		monsterInfoUI.EnableFavoriteButton(true);
		// The evolve button is enabled only when the archetype has a next evolution ID.
		monsterInfoUI.EnableEvolvedMonsterButton( ! string.IsNullOrEmpty( archetype.mNextEvolutionID) );
		monsterInfoUI.Show( monsterData, (Monster)null, true, true, true, false, false );
	}

	/// <summary>
	/// Uses the same info controller type as monsters, lazily created once, with the favorite and
	/// evolve buttons off.
	/// </summary>
	public void ShowMaterialInfo( MaterialData materialData )
	{
		if ( materialInfoUI == null )
		{
			GameObject go = Instantiate(materialInfoUIPrefab) as GameObject;
			go.transform.parent = materialInfoUIPivot.transform;
			go.transform.localScale = materialInfoUIPrefab.transform.localScale;
			go.transform.localPosition = Vector3.zero;
			
			materialInfoUI = go.GetComponent<MonsterInfoUIController>();
			materialInfoUI.mParentCallback = this.gameObject;

			materialInfoUI.Init();
		}

		materialInfoUI.EnableFavoriteButton(false);
		materialInfoUI.EnableEvolvedMonsterButton( false );
		materialInfoUI.Show( materialData );
	}
	
	/// <summary>
	/// モンスター情報UI終了.
	/// </summary>
	private void CloseMonsterInfo()
	{
		// Advances to the next item; the info screens do not advance the sequence on their own.
		RepeatAnimation();
	}

	public MonsterInfoUIController GetMonsterInfoUI()
	{
		return monsterInfoUI;
	}

	public MonsterInfoUIController GetMaterialInfoUI()
	{
		return materialInfoUI;
	}

	/// <summary>
	/// 結果表示
	/// </summary>
	private void ShowResult()
	{
		// Reached only after the last item when there were at least two; closing it ends the
		// sequence.
		GameObject go = Instantiate(gachaResultUIPrefab) as GameObject;
		go.transform.parent = gachaResultUIPivot.transform;
		go.transform.localScale = gachaResultUIPrefab.transform.localScale;
		go.transform.localPosition = Vector3.zero;
		
		GachaResultUIController resultUI = go.GetComponent<GachaResultUIController>();
		resultUI.didCloseDelegate = () => 
		{
			if (didFinishDelegate != null)
			{
				didFinishDelegate();
			}
			
			Destroy(gameObject);
		};
		
		resultUI.SetReceivedItems (receivedItems);
		
		resultUI.Show( true );
	}
	
	/// <summary>
	/// オーバーレイ押下
	/// </summary>
	private void DidPressOverlay()
	{
		// Presses are ignored unless an item is showing or the single-item sequence has finished.
		if ( !isInputEnabled )
		{
			return;
		}
		
		isInputEnabled = false;
		
		// Past the last item, the press finishes and destroys the controller.
		if ( currentItemIndex >= receivedItems.Count )
		{
			if (didFinishDelegate != null)
			{
				didFinishDelegate();
			}
			
			Destroy(gameObject);
			return;
		}
		
		// Stops the pending timer so FinishShowingItem does not run a second time.
		if ( showingItemAnimation != null )
		{
			showingItemAnimation.Stop();
		}
		
		FinishShowingItem();
	}
}
