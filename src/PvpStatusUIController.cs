/*
 * Fills one team's status panel in a PvP battle: the leader icon, name, rank and honor, taken from
 * either an opponent record or the player's profile, plus a grid of spare monster cards and a
 * skill gauge. The gauge is a row of UIFilledSprite bars, each standing for
 * PvPTeam.fogCostPerSkillPoint points. SetSkillPoints fills the whole bars, sets one partial bar
 * and hides the rest. It can also flash and play a sound when a bar has just been completed.
 */
using UnityEngine;
using System.Collections.Generic;

public class PvpStatusUIController : GameUIController
{
	[SerializeField]
	private CommonIcon			leaderMonsterIcon;
	[SerializeField]
	private UISysFontLabel		nameLabel;
	[SerializeField]
	private UISysFontLabel		rankLabel;
	[SerializeField]
	private UISysFontLabel		winCountLabel;
	[SerializeField]
	private UISysFontLabel		commentLabel;
	[SerializeField]
	private UISysFontLabel		honorLabel;
	[SerializeField]
	private CommonIcon			honorIcon;

	[SerializeField]
	private UIGrid				skillGaugeGrid;
	[SerializeField]
	private ParticleSystem		skillGaugeFlash;
	[SerializeField]
	private Vector3				skillGaugeFlashOffset = new Vector3( 0, 50, -1 );

	[SerializeField]
	private UIGrid				spareMonsterGrid;
	[SerializeField]
	private MonsterCard			monsterCardPrefab;



	private void Start()
	{}

	private void Update()
	{}

	/// <summary>
	/// ステータス情報をセットアップする(対戦相手用)
	/// </summary>
	public void SetUp( PvpOpponentJSON opponent )
	{
		if ( opponent == null )
		{
			return;
		}

		// リーダーモンスター表示を更新.
		foreach ( MonsterJSON json in opponent.monsters )
		{
			// The first non-null monster becomes the leader; an empty or all-null list leaves the
			// icon as it was.
			if ( json == null )
			{
				continue;
			}
			MonsterData monsterData = new MonsterData( json );
			leaderMonsterIcon.SetMonsterCard( monsterData );
			break;
		}

		// 名前の設定.
		nameLabel.Text = opponent.nickname;
		// 現在ランクを設定.
		rankLabel.Text = string.Format( "ランク {0}", opponent.rank );

		// 称号を更新.
		PvpRankTableJSON	rankTable = PvpManager.GetInstance().GetRankTable( opponent.pvp.rank );
		// The honor comes from opponent.pvp.rank, which is separate from the opponent.rank shown
		// above. For PvP rank 12 the icon name is PR0012.png; with no rank table entry, the honor
		// label and icon keep their old contents.
		if ( rankTable != null )
		{
			honorLabel.Text = rankTable.name;

			string nameExportHonor = string.Format( "PR{0:D4}", opponent.pvp.rank ) + ".png";
			honorIcon.SetIcon( nameExportHonor );
		}
	}

	/// <summary>
	/// ステータス情報をセットアップする(プレイヤー用)
	/// </summary>
	public void SetUp( Profile profile )
	{
		if ( profile == null )
		{
			return;
		}

		// リーダーモンスター表示を更新.
		if ( profile.pvp != null )
		foreach ( MonsterJSON json in profile.pvp.deck.monsters )
		{
			if ( json == null )
			{
				continue;
			}
			MonsterData monsterData = new MonsterData( json );
			leaderMonsterIcon.SetMonsterCard( monsterData );
			break;
		}

		// 名前の設定.
		nameLabel.Text = profile.name;
		// 現在ランクを設定.
		rankLabel.Text = string.Format( "ランク {0}", profile.rank );

		// With no pvp data, the unbraced if above skips the leader loop and the honor rank falls
		// back to 0.
		int	currentRank = profile.pvp != null ? profile.pvp.rank : 0;
		// 称号を更新.
		PvpRankTableJSON	rankTable = PvpManager.GetInstance().GetRankTable( currentRank );
		if ( rankTable != null )
		{
			honorLabel.Text = rankTable.name;

			string nameExportHonor = string.Format( "PR{0:D4}", currentRank ) + ".png";
			honorIcon.SetIcon( nameExportHonor );
		}
	}

	/// <summary>
	///  控えモンスターを表示する.
	/// </summary>
	public  void SetUpSpareMonsters( List<MonsterJSON> monsters )
	{
		// 一旦クリアを行ってから生成してください。
		foreach ( Transform childTransform in spareMonsterGrid.transform )
		{
			// 自分自身は除外する
			if ( childTransform == spareMonsterGrid.transform )
			{ continue;
			}
			// Destroy takes effect at the end of the frame, so old cards stay children of the grid
			// until then, while new ones are added after them.
			UnityEngine.GameObject.Destroy( childTransform.gameObject );
		}

		foreach ( MonsterJSON monsterJSON in monsters )
		{
			if ( monsterJSON == null )
			{
				continue;
			}
				
			// Each card is parented to the grid at the prefab's local scale and local position
			// zero; repositionNow afterwards has the grid lay them out.
			MonsterCard	monsterCard = GameObject.Instantiate( monsterCardPrefab ) as MonsterCard;
			monsterCard.transform.parent = spareMonsterGrid.transform;
			monsterCard.transform.localScale = monsterCardPrefab.transform.localScale;
			monsterCard.transform.localPosition = Vector3.zero;
			monsterCard.SetMonsterData(new MonsterData( monsterJSON ) );
		}
		spareMonsterGrid.repositionNow = true;
	}

	/// <summary>
	/// 控えモンスターを削除する
	/// </summary>
	/// <param name="index"></param>
	public void RemoveSpareMonsterAtIndex( int index )
	{
		Transform	targetTransform = spareMonsterGrid.transform.GetChild( index );
		// Unparenting first removes the card from the grid's children right away, so the child
		// indexes shift now rather than when the deferred Destroy runs; index must be a valid
		// child index.
		targetTransform.transform.parent = null;
		UnityEngine.GameObject.Destroy( targetTransform.gameObject );
		spareMonsterGrid.repositionNow = true;
	}

	/// <summary>
	///  SKILPTのゲージを更新する.
	/// </summary>
	public  void SetSkillPoints( float value, bool withEffect = false )
	{
		if ( !withEffect )
		{
			skillGaugeFlash.gameObject.SetActive( false );
		}

		int	fogCostPerSkillPoint = PvPTeam.fogCostPerSkillPoint;
		// Number of full bars. For a cost of 10 and a value of 25, bars 0 and 1 are full, bar 2 is
		// filled to 0.5 and any further bars are hidden; a value of 0 gives no full bar and bar 0
		// at fill 0.
		float fillBarToFill = Mathf.FloorToInt( value / fogCostPerSkillPoint );
		UIFilledSprite[] fillBars = skillGaugeGrid.GetComponentsInChildren<UIFilledSprite>( true );

		for ( int ii = 0; ii < fillBars.Length; ++ii )
		{
			UIFilledSprite fillBar			= fillBars[ ii ];
			GameUIController gameUIController	= fillBar.GetComponent<GameUIController>();
			if ( ii <= (fillBarToFill - 1) )
			{
				fillBar.gameObject.SetActive( true );
				fillBar.fillAmount = 1;
				// The flash below plays only with withEffect, only on the last full bar, and only
				// when floor(value) is an exact multiple of the cost; for a cost of 10, a value of
				// 20 flashes bar 1, while 25 does not.
				gameUIController.Enable( true, false );

				// ちょうどlastPointの値なら「スゲー！」演出.
				if ( (Mathf.FloorToInt( value ) % fogCostPerSkillPoint) == 0 && (ii == (fillBarToFill - 1)) && withEffect )
				{
					if ( skillGaugeFlash.isPlaying )
					{
						skillGaugeFlash.Stop();
					}
					skillGaugeFlash.transform.position = fillBar.transform.position;
					// The flash is placed on the bar in world space, then shifted by
					// skillGaugeFlashOffset in local space.
					skillGaugeFlash.transform.localPosition += skillGaugeFlashOffset;
					skillGaugeFlash.gameObject.SetActive( true );
					skillGaugeFlash.Play();

					if ( AudioManager.GetInstance() != null )
					{
						AudioManager.GetInstance().PlaySE( "SkillReady" );
					}
				}
			}
			else if ( ii == fillBarToFill )
			{
				fillBar.gameObject.SetActive( true );
				fillBar.fillAmount = (value % fogCostPerSkillPoint) / fogCostPerSkillPoint;
				gameUIController.Enable( false, false );
			}
			else
			{
				fillBar.gameObject.SetActive( false );
			}
		}
	}

	/// <summary>
	/// 指定のスキルポイント時のゲージの座標取得.
	/// </summary>
	public Vector3 GetGaugePositionForSkillPoints( float skillPoints )
	{
		UIFilledSprite[] fillBars = skillGaugeGrid.GetComponentsInChildren<UIFilledSprite>( true );
		// Here skillPoints indexes the bars directly, without dividing by the cost, and is clamped
		// to the last bar: 3.7 picks bar 3, and 9 with five bars picks bar 4. The result is that
		// bar's position raised by half its world-space height.
		int index = Mathf.Min( Mathf.FloorToInt( skillPoints ), fillBars.Length - 1 );
		// ゲージの高さを足して返す.
		return fillBars[ index ].transform.position + new Vector3( 0f, fillBars[ index ].transform.lossyScale.y / 2f , 0f );
	}
}
