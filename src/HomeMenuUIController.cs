/*
 * Home screen showing the player's monster deck above a news list, with its scroll area sized to
 * fit. Start wires the deck buttons and swipes to the deck-switching methods, fills the deck, sets
 * the scroll panel's clip range from two marker objects, and runs Layout once. Each time the deck
 * builds a card, MonsterDeckDidCreateCard adds status, long-press info and leader marking, and
 * routes the card's own swipes to the same handler. Show refreshes the deck and enables its
 * panels; Hide disables them once hiding finishes.
 */
using UnityEngine;
using System.Collections.Generic;

public class HomeMenuUIController : GameUIController
{
	#region parameters
	[SerializeField]
	private UIPanel scrollView;
	[SerializeField]
	private GameObject clipTopLeft;
	[SerializeField]
	private GameObject clipBottomRight;

	[SerializeField]
	private BoxCollider scrollCollider;
	[SerializeField]
	private float colliderTopMargin;
	[SerializeField]
	private float colliderBottomMargin;
	[SerializeField]
	private GameObject scrollBottomInset;
	[SerializeField]
	private GameObject frame;
	[SerializeField]
	private GameObject background;
	[SerializeField]
	private float backgroundTopMargin;
	[SerializeField]
	private float backgroundBottomMargin;
	[SerializeField]
	private float backgroundMinHeight;

	[SerializeField]
	private MonsterDeck monsterDeck;
	[SerializeField]
	private UIGrid newsListItemGrid;
	/// <summary>
	/// Set in the inspector and multiplied by the cell height in Layout. It is not read from the
	/// grid's children.
	/// </summary>
	[SerializeField]
	private float newsListItemCount;

	[SerializeField]
	private float frameBorderWidth = 36.0f;
	#endregion

	/////////////////////////////////////////////////////////////////////////////////
	//動作
	/////////////////////////////////////////////////////////////////////////////////
	// Use this for initialization
	void Start()
	{
		monsterDeck.didPressPrevDeckButtonDelegate = delegate {
			MonsterDeckDidPressPrevDeckButton();
		};
		monsterDeck.didPressNextDeckButtonDelegate = delegate {
			MonsterDeckDidPressNextDeckButton();
		};

		// MonsterDeck 全体への GameUISwipeDetector は、panel のイベントを
		// バブリングでとる都合で、各ノードに GameUISwipeDetector がいると
		// 親に当該ノードのイベントがいかないため、特定ノードを排除する必要
		// があることが判明したので個々のモンスターノードに GameUISwipeDetector
		// を作るようにしておく。

		// というわけで、まずは MonsterDeck 自体への GameUISwipeDetector の
		// 設定を作る。

		GameUISwipeDetector detector = monsterDeck.GetComponentInChildren<GameUISwipeDetector>();
		// Handles swipes on the deck itself. Each card gets its own detector wiring in
		// MonsterDeckDidCreateCard.
		if( detector != null )
		{
			detector.didDetectDelegate = delegate( Vector2 delta ) {
				MonsterDeckDidDetectSwipe(delta);
			};
		}

		UpdateMonsterDeck();

		//モンスターカード内の余白が気になったため、初期化処理を変える
		monsterDeck.Show(false);

		// 計算式として、panelHeight - colliderHeight で colliderTopMargin が常に出ていることを前提条件にしている。
		// 足りなくなった場合、早めに対策を検討する。

		//以下で計算すると、定位置に表示されるようになります。

		float x = (clipTopLeft.transform.localPosition.x + clipBottomRight.transform.localPosition.x) / 2.0f - scrollView.transform.localPosition.x;
		float y = (clipTopLeft.transform.localPosition.y + clipBottomRight.transform.localPosition.y) / 2.0f - scrollView.transform.localPosition.y;
		float width = clipBottomRight.transform.localPosition.x - clipTopLeft.transform.localPosition.x;
		float height = -(clipBottomRight.transform.localPosition.y - clipTopLeft.transform.localPosition.y);
		scrollView.clipRange = new Vector4( x, y, width, height );


		Layout();
	}

	void OnEnable()
	{
	}

	void OnDestroy()
	{
	}

	// 縦幅を調整する
	private void Layout()
	{
		// ニュースリストのアイテムの数*タイルのtYサイズ
		float mainContentHeight = Mathf.Abs( newsListItemGrid.cellHeight ) * newsListItemCount;

		// 背景は基本的にはニュースリストのサイズ。最低でもデッキよりは大きいと嬉しいので、最小サイズをあらかじめ定義しておいてそれよりもコンテンツサイズが小さい時は背景を広げる。
		float backgroundHeight = Mathf.Max( mainContentHeight + backgroundTopMargin + backgroundBottomMargin, backgroundMinHeight );

		// フレームは背景に左右と下の分を足して大きくなる。
		float frameHeight = ( backgroundHeight ) + frameBorderWidth * 2;

		// 項目領域の当たり判定は枠に上下のコリジョン分だけ足して大きくなる。
		float clipAreaHeight = frameHeight + colliderTopMargin + colliderBottomMargin;

		frame.transform.localScale = new Vector3( frame.transform.localScale.x, frameHeight, frame.transform.localScale.z );
		background.transform.localScale = new Vector3( background.transform.localScale.x, backgroundHeight, background.transform.localScale.z );

		// Centred half its height below its origin, so the collider extends downward from its top
		// edge.
		scrollCollider.center = new Vector2( 0.0f, -clipAreaHeight / 2.0f );
		scrollCollider.size = new Vector2( scrollCollider.size.x, clipAreaHeight );

		// Placed at the collider's y minus the full height, which is the collider's bottom edge.
		scrollBottomInset.transform.localPosition = new Vector3(
				scrollBottomInset.transform.localPosition.x,
				scrollCollider.transform.localPosition.y - clipAreaHeight,
				scrollBottomInset.transform.localPosition.z );
	}

	public void UpdateMonsterDeck( List<string> monsterUIDs = null )
	{
		Profile profile = ProfileManager.GetInstance().currentProfile;
		// Null means showing the profile's current deck.
		if( monsterUIDs == null )
		{
			monsterUIDs = profile.monsterDeck.monsterIDs;
		}

		monsterDeck.SetDeckIndex( profile.monsterDeckIndex, profile.monsterDeckList.Count );
		monsterDeck.UpdateMonsterCards(
				monsterUIDs,
				delegate( MonsterCard card ) {
					MonsterDeckDidCreateCard(card);
				}
		);
	}

	private void MonsterDeckDidCreateCard( MonsterCard card )
	{
		Profile profile = ProfileManager.GetInstance().currentProfile;

		// Empty cards and bot cards get no status and no long-press.
		if( !card.IsEmpty() && !card.IsBot() )
		{
			// ステータスを作る。
			card.CreateStatusIndicator();
			card.SetStatus( card.GetMonsterData() );

			card.SetHighlightable();
			card.didPressLongDelegate = delegate( MonsterCard sender ) {
				MonsterCardDidPressLong( sender );
			};

			card.ShowStatus( 15 );
		}

		if( !card.IsBot() )
		{
			// リーダーを設定する。
			string monsterUID = card.GetMonsterUID();
			// An explicit leaderMonster is matched by UID. Without one, the card in slot 0 is the
			// leader.
			if( !string.IsNullOrEmpty( profile.monsterDeck.leaderMonster ) )
			{
				// ユーザーがタップしたリーダー
				card.SetIsLeader( monsterUID == profile.monsterDeck.leaderMonster );
			}
			else {
				// リーダーの指定がないとき 0 番目のやつがリーダー
				MonsterSlot slot = card.GetSlot();
				if( slot.GetIndex() == 0 ) {
					card.SetIsLeader( true );
				} else {
					card.SetIsLeader( false );
				}
			}
		}

		// ここのセットはじゃまなので消しちゃう。
		GameUISwipeDetector detector = card.GetComponent<GameUISwipeDetector>();
		if( detector != null )
		{
			// A swipe on a card first cancels that card's interactions, then is handled the same
			// way as a swipe on the deck.
			detector.didDetectDelegate = delegate( Vector2 delta ) {
				card.CancelInteractions();

				MonsterDeckDidDetectSwipe(delta);
			};
		}
	}

	public override void Show( bool animated, System.Action didFinishDelegate = null )
	{
		// Panels are enabled before refreshing. They are disabled only after the hide has
		// finished.
		monsterDeck.EnablePanels(true);

		UpdateMonsterDeck();

		base.Show( animated, didFinishDelegate );
	}

	public override void Hide( bool animated, System.Action didFinishDelegate = null )
	{
		base.Hide( animated, delegate {
			monsterDeck.EnablePanels(false);

			if( didFinishDelegate != null )
			{
				didFinishDelegate();
			}
		} );
	}

	private void MonsterCardDidPressLong( MonsterCard sender )
	{
		if( AudioManager.GetInstance() != null )
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

		// モンスター詳細画面を開く。
		LobbyUIController.GetInstance().ShowMonsterCardInfo( sender );
	}

	private void MonsterDeckDidPressPrevDeckButton()
	{
		monsterDeck.SwitchToPrevDeck( delegate( MonsterCard card ) {
			// モンスターデッキ内のモンスターカードが生成されたら呼ばれる。
			MonsterDeckDidCreateCard(card);
		});
	}

	private void MonsterDeckDidPressNextDeckButton()
	{
		monsterDeck.SwitchToNextDeck( delegate( MonsterCard card ) {
			// モンスターデッキ内のモンスターカードが生成されたら呼ばれる。
			MonsterDeckDidCreateCard(card);
		});
	}

	private void MonsterDeckDidDetectSwipe( Vector2 delta )
	{
		// Only mostly horizontal swipes count: negative x goes to the next deck, positive x to the
		// previous one. For example, (-30, 10) goes to the next deck, (5, 20) is ignored, and
		// equal magnitudes are ignored.
		if( Mathf.Abs( delta.x ) > Mathf.Abs( delta.y ) )
		{
			if( delta.x < 0 )
			{
				MonsterDeckDidPressNextDeckButton();
			}
			else
			{
				MonsterDeckDidPressPrevDeckButton();
			}
		}
	}
}
