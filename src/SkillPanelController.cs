/*
 * Panel for a chosen skill that shows name, description and target texts, one of two target-type
 * groups, and a copy of a monster card. Show and Hide tween the local scale between full and half
 * size. They share showingAnimation, so each call stops the tween still running. Hide deactivates
 * the object after its tween, or at once when not animated. Start hides it instantly.
 */
using UnityEngine;
using System;

public class SkillPanelController : GameUIController
{
	[SerializeField] private GameObject				targetTypeSelfGroup;
	[SerializeField] private GameObject				targetTypeOtherGroup;
	[SerializeField] private MonsterCard			monsterCardPrefab;
	[SerializeField] private GameObject				monsterCardPivot;
	[SerializeField] private SysFontText			nameLabel;
	[SerializeField] private UISysFontLabel			descriptionLabel;
	[SerializeField] private SysFontText			targetLabel;

	
	/// <summary>
	/// Monster card
	/// </summary>
	[System.Obsolete]
	private Monster				selectedMonster;
	
	/// <summary>
	/// The scale tween in progress. The next Show or Hide stops it. It is not cleared afterwards.
	/// </summary>
	private QUABERENAction			showingAnimation;
	
	private void Start()
	{
		Hide( false );
	}
	
	private void Update()
	{
	}

	public override void Show ( bool animated = true, Action didFinishDelegate = null)
	{
		if ( showingAnimation != null )
		{
			showingAnimation.Stop();
		}
		
		// Activated before the tween so growth from the half scale left by Hide is visible.
		gameObject.SetActive( true );
		
		Vector3		targetScale	= Vector3.one;
		if ( animated == true )
		{
			float		duration	= 0.2f;
			
			showingAnimation		= QUABERENActioniTween.Action( gameObject, "ScaleTo",
																		"time", duration,
																		"scale", targetScale,
																		"islocal", true,
																		"easetype", iTween.EaseType.easeOutQuint
																		).Play();
		}
		else
		{			
			transform.localScale		= targetScale;
		}
	}

	public override void Hide ( bool animated = true, Action didFinishDelegate = null)
	{
		if ( showingAnimation != null )
		{
			showingAnimation.Stop();
		}
	
		Vector3		targetScale	= new Vector3( 0.5f, 0.5f, 1.0f );
		if ( animated == true )
		{
			float		duration	= 0.2f;
			
			showingAnimation		= QUABERENActioniTween.Action( gameObject, "ScaleTo",
																		"time", duration,
																		"scale", targetScale,
																		"islocal", true,
																		"easetype", iTween.EaseType.easeInQuint
																		).Play( delegate () {
																			// Deactivates only when the shrink ends, so the
																			// scale-down can be seen.
																			gameObject.SetActive( false );
																		}
																		);			
		}
		else
		{			
			transform.localScale		= targetScale;
			gameObject.SetActive( false );
		}
	}

	public void ButtonActivate( bool isSelf )
	{
		// Exactly one of the two groups is active.
		targetTypeSelfGroup.SetActive( isSelf );
		targetTypeOtherGroup.SetActive( !isSelf );	
	}

	public void SetSelectedMonster( Monster monster )
	{				
		// Removes earlier card copies. Destroy is deferred to the end of the frame.
		foreach ( Transform child in monsterCardPivot.transform )
		{
			Destroy( child.gameObject );
		}
		
		
		
		MonsterCard			tempCard		= monster.GetComponent< MonsterCard >();
		if ( tempCard != null )
		{
			// Removes the iTween from the source card immediately so Instantiate does not copy it
			// into the clone.
			if ( tempCard.GetComponent< iTween >() != null )
				DestroyImmediate( tempCard.GetComponent< iTween >() );
			
			MonsterCard			monsterCard	= Instantiate( tempCard ) as MonsterCard;
			
			// Puts the clone under the pivot at unit scale and centred.
			monsterCard.transform.parent			= monsterCardPivot.transform;
			monsterCard.transform.localScale		= Vector3.one;
			monsterCard.transform.localPosition		= Vector3.zero;
		}		
	}	

	
	public void SetSelectedMonster( PvPActor pvpEnemy )
	{
		foreach ( Transform child in monsterCardPivot.transform )
		{
			Destroy( child.gameObject );
		}	
		
		// The PvP overload builds a card from the prefab and the monster ID instead of copying an
		// existing card. It keeps the prefab's scale.
		if ( monsterCardPrefab != null )
		{
			MonsterCard			monsterCard	= Instantiate( monsterCardPrefab ) as MonsterCard;
			
			monsterCard.transform.parent			= monsterCardPivot.transform;
			monsterCard.transform.localScale		= monsterCardPrefab.transform.localScale;
			monsterCard.transform.localPosition		= Vector3.zero;
			
			MonsterData			data		= new MonsterData( pvpEnemy.monsterID );
			monsterCard.SetMonsterData( data, null );
		}
	}
	
	public void SetName( string text )
	{
		nameLabel.Text	= text;
	}
	
	public void SetDescription( string text )
	{
		descriptionLabel.Text	= text;
	}
	
	public void SetTarget( string text )
	{
		targetLabel.Text		= text;
	}

	[System.Obsolete]
	public Monster GetSelectedMonster()
	{
		return selectedMonster;
	}
}
