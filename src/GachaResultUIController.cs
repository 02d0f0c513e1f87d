/*
 * Builds and runs the gacha result screen. SetReceivedItems fills a book-style grid with one card
 * or reward icon per received item. Show fades in the overlay and title and then opens the book.
 * Tapping the overlay closes everything and reports through didCloseDelegate. Input is gated by
 * isInputEnabled, which turns on only after showing has finished, so taps during the fade are
 * ignored. Long-pressing a monster or material card opens an info panel; if none is assigned, the
 * panel is fetched from a GachaAnimationController found among the parents.
 */
using UnityEngine;
using System.Collections.Generic;

public class GachaResultUIController : GameUIController
{
	/// <summary>
	/// Invoked only from the overlay-tap path, after Hide has finished. Show, or a Hide started
	/// elsewhere, does not call it.
	/// </summary>
	public System.Action didCloseDelegate;

	// parameters
	[SerializeField]
	private GameObject overlay; // 背景のスプライトオブジェクト
	[SerializeField]
	private GameObject title;

	[SerializeField]
	private BookUIController bookUI;
	[SerializeField]
	private GameObject tapToNext;
	[SerializeField]
	private MonsterInfoUIController monsterInfoUI;
	[SerializeField]
	private MonsterInfoUIController materialInfoUI;

	/// <summary>
	/// Holds the overlay and title fade while it runs. Its completion callback sets it back to
	/// null.
	/// </summary>
	private QUABERENAction showingAnimation;

	// cards
	[SerializeField]
	private GameObject monsterCardPrefab;
	[SerializeField]
	private GameObject turnedCardPrefab;
	[SerializeField]
	private GameObject soulPrefab;
	[SerializeField]
	private GameObject iconPrefab;

	[SerializeField]
	private UIGrid receivedMonstersGrid;
	[SerializeField]
	private float showingReceivedMonstersDelay;
	[SerializeField]
	private float showingReceivedMonsterInterval;
	[SerializeField]
	private float showingReceivedMonsterDuration;

	private QUABERENAction showingReceivedMonstersAnimation;
	private int showingReceivedMonsterIndex;

	/// <summary>
	/// Set by Show only once the book has opened. Cleared by Hide and by the first overlay tap, so
	/// the close path in DidPressOverlay runs at most once per showing.
	/// </summary>
	private bool isInputEnabled;

	/////////////////////////////////////////////////////////////////////////////////
	//初期化
	/////////////////////////////////////////////////////////////////////////////////

	// レイアウト用ステータス
	[SerializeField]
	private Vector3 contentsOffset = Vector3.zero;
	[SerializeField]
	private float itemWidth = 90.0f;
	[SerializeField]
	private float itemHeight = 104.0f;
	[SerializeField]
	private int horizontalItemCount = 4;
	[SerializeField]
	private int verticalItemCount = 3;
	[SerializeField]
	private int maxVerticalMargin = 16;

	/////////////////////////////////////////////////////////////////////////////////
	//動作
	/////////////////////////////////////////////////////////////////////////////////
	void Start()
	{
		InitializeLayout();

		// Hides the book at start without animation, so it stays closed until Show opens it.
		bookUI.HideWithContents( false );
	}

	// Update is called once per frame
	void Update ()
	{
	}

	public override void Show( bool animated, System.Action didFinishDelegate = null )
	{
		// Stopping a running fade first keeps two tweens from driving the same alpha at once.
		if( showingAnimation != null )
		{
			showingAnimation.Stop();
		}

		gameObject.SetActive( true );

		// 演出付き
		if( animated )
		{
			// Buttons stay blocked from the start of the fade until the book has finished opening.
			// They are unblocked in the innermost callback.
			GameUIButton.BlockAllButtons();

			float fadeDuration = 0.3f;
			// Both fades run together over 0.3 seconds, taking alpha from 0.001 up to 1.0.
			showingAnimation = QUABERENActionSet.Action(
					QUABERENActionNGUITweenColorAlpha.Action( overlay, fadeDuration, 0.001f, 1.0f )
					,QUABERENActionNGUITweenColorAlphaRecursive.Action( title, fadeDuration, 0.001f, 1.0f )
				);
			showingAnimation.Play( delegate {
				showingAnimation = null;

				// The book opens only after the fade completes. The order is: fade, then book,
				// then input enabled and caller notified.
				bookUI.ShowWithContents( true, delegate {
						isInputEnabled = true;
						GameUIButton.UnblockAllButtons();

						if( didFinishDelegate != null )
						{
							didFinishDelegate();
						}
					} );
			} );
		}
		//演出なし
		else
		{
			// The instant path sets the final alpha directly and enables input at once. It does
			// not block buttons.
			GameUIUtility.SetAlpha( overlay, 1.0f );
			GameUIUtility.SetAlphaRecursively( title, 1.0f );

			bookUI.ShowWithContents( false );
			isInputEnabled = true;


			if( didFinishDelegate != null )
			{
				didFinishDelegate();
			}
		}
	}

	public override void Hide( bool animated, System.Action didFinishDelegate = null )
	{
		// Disabled first so that taps during the closing animation are ignored.
		isInputEnabled = false;

		if( animated )
		{
			float fadeDuration = 0.3f;

			showingAnimation = QUABERENActionSet.Action(
						QUABERENActionNGUITweenColorAlpha.ActionTo( overlay, fadeDuration, 0.001f )
						,QUABERENActionNGUITweenColorAlphaRecursive.ActionTo( title, fadeDuration, 0.001f )
						);
			// The fade and the book closing run at the same time. Deactivation and the caller's
			// callback wait on the book's completion, not on the fade.
			showingAnimation.Play( delegate {
				showingAnimation = null;
			} );

			bookUI.HideWithContents( true,
					delegate {
						gameObject.SetActive( false );

						if( didFinishDelegate != null )
						{
							didFinishDelegate();
						}
				} );
		}
		//演出なし
		else
		{
			bookUI.HideWithContents( false,
					delegate {
						gameObject.SetActive( false );

						if( didFinishDelegate != null )
						{
							didFinishDelegate();
						}
				} );
		}
	}

	// ガチャで獲得したアイテムのリストを渡す。
    public void SetReceivedItems(List<GachaReceivedItem> receivedItems)
	{
		// Clears the old contents and reapplies offset and geometry before adding, so a second
		// call replaces the items rather than appending. With the defaults, cells are 90 by 104,
		// arranged 4 across and 3 down.
		bookUI.ClearContents();
		bookUI.SetContentsGridOffset( contentsOffset );
		bookUI.SetContentsGridGeometry( itemWidth, itemHeight, horizontalItemCount, verticalItemCount, -1, maxVerticalMargin, -1, -1);
        foreach (GachaReceivedItem receivedItem in receivedItems)
		{
			GameObject target = null;
            // Monsters and materials both use the monster card prefab and the same long-press
            // handler, which tells them apart by the data the card holds. Every other item type
            // becomes a reward icon with no long-press.
            if (receivedItem.type == GachaReceivedItemType.Monster)
			{
				target = Instantiate(monsterCardPrefab) as GameObject;

                MonsterCard card = target.GetComponent<MonsterCard>();
                card.SetMonsterData(receivedItem.GetMonsterData());
                card.SetHighlightable();
				card.didPressLongDelegate = new System.Action<MonsterCard>( MonsterCardDidPressLong );
			}else if(receivedItem.type == GachaReceivedItemType.Material)
			{
				target = Instantiate(monsterCardPrefab) as GameObject;

                MonsterCard card = target.GetComponent<MonsterCard>();
                card.SetMaterialData(receivedItem.GetMaterialData());
                card.SetHighlightable();
				card.didPressLongDelegate = new System.Action<MonsterCard>( MonsterCardDidPressLong );
			}
			else
			{
				target = Instantiate( iconPrefab ) as GameObject;

				RewardContainer container = target.GetComponent<RewardContainer>();
                container.SetUp(receivedItem.GetContent(), false, true);
			}
			// Each item is parented to the grid with unit scale and zero position. Reposition
			// after the loop then lays them all out.
			target.transform.parent = receivedMonstersGrid.transform;
			target.transform.localScale = Vector3.one;
			target.transform.localPosition = Vector3.zero;

			bookUI.AddContent( target );
		}

		receivedMonstersGrid.Reposition();
	}

	private void ShowMonsterInfo( MonsterData monsterData )
	{
		// When no panel is assigned, it searches the parents for a GachaAnimationController and
		// caches the panel it returns. If that still yields nothing, the call returns without
		// showing anything.
		if( monsterInfoUI == null )
		{
			GachaAnimationController ctrl = GameUIUtility.FindComponentInParents<GachaAnimationController>( gameObject );

			if( ctrl != null )
			{
				monsterInfoUI = ctrl.GetMonsterInfoUI();
			}

			if( monsterInfoUI == null )
			{
				return;
			}
		}
		monsterInfoUI.mParentCallback = gameObject;
		monsterInfoUI.Show( monsterData, null, true, true, true, false);
	}

	private void ShowMaterialInfo( MaterialData materialData )
	{
		if( materialInfoUI == null )
		{
			GachaAnimationController ctrl = GameUIUtility.FindComponentInParents<GachaAnimationController>( gameObject );

			if( ctrl != null )
			{
				materialInfoUI = ctrl.GetMaterialInfoUI();
			}

			if( materialInfoUI == null )
			{
				return;
			}
		}
		materialInfoUI.mParentCallback = gameObject;
		materialInfoUI.Show( materialData );
	}

	private void MonsterCardDidPressLong( MonsterCard sender )
	{
		if( AudioManager.GetInstance() != null )
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

        // Monster data is checked first. A card holding neither kind of data only plays the sound.
        if( sender.GetMonsterData() != null ){
		    ShowMonsterInfo( sender.GetMonsterData() );
	    }else if(sender.GetMaterialData() != null ){
		    ShowMaterialInfo( sender.GetMaterialData() );

        }
	}

	
	private void CloseMonsterInfo()
	{
	}

	private void DidPressOverlay()
	{
		if( !isInputEnabled )
		{
			// まだ有効になってない。
			return;
		}

		// Cleared before Hide starts, so repeated taps while closing are rejected by the check
		// above.
		isInputEnabled = false;

		if( AudioManager.GetInstance() != null )
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

		Hide( true, delegate
				{
					if( didCloseDelegate != null )
					{
						didCloseDelegate();
					}
			} );
	}

}
