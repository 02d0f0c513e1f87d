/*
 * Shows a buff's icon and a remaining-turn label, and cycles through the buffs when there are two
 * or more. Show stops any running cycle, stores the list, shows the first buff and starts the
 * loop. The loop waits, fades out, shows the next buff, fades back in, and then calls
 * StartBuffToggling again. Only StopBuffToggling ends the loop, and OnDestroy calls it.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuffIndicator : MonoBehaviour
{
	[SerializeField] private UISprite			iconSprite;
	[SerializeField] private UILabel			remainingTurnCountLabel;
	
	[SerializeField] private float				togglingAnimationInterval		= 2;
	[SerializeField] private float				togglingAnimationDuration		= 0.3f;
	
	private List< Buff >						buffs;
	/// <summary>
	/// Index into buffs of the buff on screen. Show sets it to 0 and the loop advances it modulo
	/// Count.
	/// </summary>
	private int									currentBuffIndex;
	
	// To toggle between several Buffs
	private QUABERENAction							togglingAnimation;
	
	private void Start ()
	{					   
	}
	
	private void Update ()
	{		
    }

	private void OnDestroy()
	{				
		// Ends the self-restarting sequence so its callbacks stop touching this component.
		StopBuffToggling();		
	}

	private void SetBuffIcon( Buff buff )
	{
		// Null hides the icon and the label. Show passes null for an empty list.
		if ( buff == null )
		{
			iconSprite.enabled				= false;
			remainingTurnCountLabel.enabled	= false;
			return;
		}		
	
		iconSprite.enabled	= true;
		iconSprite.spriteName	= buff.SpriteName();
						
		remainingTurnCountLabel.enabled		= true;
		if ( buff.mbStageOnly == true )
		{
			remainingTurnCountLabel.text	= "S";
		}
		else
		{
			// Shows the remaining duration plus one, with a floor of zero. For example, 2 shows
			// "3" and -3 shows "0".
			int			count	= buff.mRemainingTurnDuration + 1;
			if ( count < 0 )
				count			= 0;

			// The hide flag blanks the text but leaves the label enabled.
			remainingTurnCountLabel.text	= buff.mIsHideStateIconLabel == false ? count.ToString() : string.Empty;	
		}	
	}
	
	public void Show( List< Buff > buffs )
	{
		// Stops the old cycle before the list and index are replaced.
		StopBuffToggling();
		// With a PlayerBuffIndicator only the child "Player_Buff_Parent" is toggled, and this
		// object stays active. Hide mirrors this.
		if( this.GetComponent<PlayerBuffIndicator>() != null )
		{
			this.gameObject.transform.Find("Player_Buff_Parent").gameObject.SetActive(true);
		}
		else
		{	
			gameObject.SetActive( true );
		}
		this.buffs						= buffs;
		
		currentBuffIndex				= 0;
		if ( this.buffs.Count >= 1 )
		{
			SetBuffIcon( this.buffs[ 0 ] );
		}
		else
		{
			SetBuffIcon( null );
		}
		

		// A single buff stays static. Only two or more buffs cycle.
		if ( this.buffs.Count >= 2 )
		{
			StartBuffToggling();
		}
	}
	
	public void Hide()
	{
		if( this.GetComponent<PlayerBuffIndicator>() == null )
		{
			gameObject.SetActive( false );
		}
		else
		{
			this.gameObject.transform.Find("Player_Buff_Parent").gameObject.SetActive(false);
		}
	}
	
	// To toggle between several Buffs
	public void StartBuffToggling()
	{
		// Called again from its own completion callback. Stopping first keeps a single sequence
		// referenced.
		StopBuffToggling();
		
		// Restores full alpha in case a previous cycle was stopped mid-fade.
		GameUIUtility.SetAlphaRecursively( gameObject, 1.0f );
		if( buffs.Count > 0 && buffs[ currentBuffIndex ] != null )
		{
			// With the defaults this waits 2 s, fades out over 0.15 s, swaps the icon, then fades
			// in over 0.15 s.
			togglingAnimation	= QUABERENActionSequential.Action( QUABERENActionDelay.Action( togglingAnimationInterval ),			                                     
			                                     QUABERENActionNGUITweenColorAlphaRecursive.ActionTo( gameObject, togglingAnimationDuration / 2, 0.001f ),
			                                     QUABERENActionMethod.Action( delegate () {
			                                                            // The stored list can be emptied after Show. In that
			                                                            // case the indicator hides.
			                                                            if ( buffs.Count > 0 )						
			                                                            {
			                                                            	// Wraps the index, so with 3 buffs index 2 goes to
			                                                            	// 0.
			                                                            	currentBuffIndex	= ( currentBuffIndex + 1 ) % buffs.Count;
			                                                            	
																			SetBuffIcon( buffs[ currentBuffIndex  ] );
			                                                            }
			                                                            else
			                                                            {
																			Hide();
			                                                            }
			                                                                   } ),
			                                     QUABERENActionNGUITweenColorAlphaRecursive.Action( gameObject, togglingAnimationDuration / 2, 0.001f, 1.0f ) ).Play( delegate() {
			                                                                   StartBuffToggling();
			                                                               } );
        }    
						   
	}
	
	public void StopBuffToggling()
	{					
		if ( togglingAnimation != null )
		{
			togglingAnimation.Stop();
			togglingAnimation	= null;
		}
	}	    	
}
