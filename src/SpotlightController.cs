/*
 * Fades a GameObject's alpha in and out, recursively over its children. Show, Hide and OnDestroy
 * share showingAnimation, so a new call stops the fade still running. The optional callback runs
 * when the fade ends, or at once without animation.
 */
using UnityEngine;

public class SpotlightController : MonoBehaviour
{	
	private QUABERENAction		showingAnimation;
	
	private void Start ()
	{		
	}
	
	private void Update ()
	{		
	}

	private void OnDestroy()
	{		
		if ( showingAnimation != null )
		{
			showingAnimation.Stop();
			showingAnimation	= null;
		}
	}

	public void Show( bool animated, float duration = 0.3f, System.Action didFinishDelegate = null )
	{		
		if ( showingAnimation != null )
		{
			showingAnimation.Stop();
			showingAnimation	= null;
		}
		
		gameObject.SetActive( true );
		
		if ( animated == true )
		{
			// Fades from 0.001 up to 1, so the spotlight starts nearly invisible.
			showingAnimation	= QUABERENActionNGUITweenColorAlphaRecursive.Action( gameObject,
                                                                              duration,
																			  0.001f,
																			  1 ).Play( delegate () {
																				// Cleared on completion so a later call does not
																				// stop a finished action.
																				showingAnimation	= null;
																				if ( didFinishDelegate != null )
																					didFinishDelegate();
																				} );
		}
		else
		{
			// Without animation Hide only deactivates, so this full-alpha set is needed after an
			// animated Hide.
			GameUIUtility.SetAlphaRecursively( gameObject, 1 );
			
			if ( didFinishDelegate != null )
				didFinishDelegate();
		}
	}
	
	public void Hide( bool animated, float duration = 0.3f, System.Action didFinishDelegate = null )
	{	
		if ( showingAnimation != null )
		{
			showingAnimation.Stop();
			showingAnimation	= null;
		}
		
		if ( animated == true )
		{
			showingAnimation	= QUABERENActionNGUITweenColorAlphaRecursive.ActionTo( gameObject,
							                                                      duration,					
																			  	  0.001f
																				).Play( delegate () {
																				showingAnimation	= null;
																				// Deactivates only after the fade out completes.
																				gameObject.SetActive( false );
																				if ( didFinishDelegate != null )
																					didFinishDelegate();
																				} );
		}
		else
		{
			gameObject.SetActive( false );
			if ( didFinishDelegate != null )
				didFinishDelegate();			
		}
	}
}
