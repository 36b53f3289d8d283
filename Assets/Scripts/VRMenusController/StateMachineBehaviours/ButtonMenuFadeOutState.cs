using UnityEngine;

/// <summary>
/// StateMachineBehaviour to fade the ButtonMenu out.
/// </summary>
public class ButtonMenuFadeOutState : StateMachineBehaviour
{
	private readonly int FadeEnd = Animator.StringToHash( "Finished" );
	private VRButtonMenu buttonMenu;
	private float currentTime;
	private const float beginAlpha = 1.0f;
	private const float endAlpha = 0.0f;
	public override void OnStateEnter( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
	{
		// The component is looked up once and cached for later entries into this state.
		if( buttonMenu == null )
		{
			buttonMenu = animator.gameObject.GetComponent<VRButtonMenu>();
		}

		buttonMenu.ButtonCanvasGroup.alpha = beginAlpha;
		buttonMenu.ButtonHolder.SetActive( true );
		currentTime = 0.0f;
	}

	/// <summary>
	/// Lerps out the ButtonMenu's alpha value and when it finishes
	/// fading out, sets the "Finished" trigger. 
	/// </summary>
	public override void OnStateUpdate( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
	{
		if( buttonMenu != null && buttonMenu.ButtonCanvasGroup.alpha != endAlpha )
		{
			// Alpha falls at 2 per second. For example, after 0.2 s it is 0.6. Lerp clamps, so
			// alpha reaches exactly 0 after about 0.5 s.
			currentTime += Time.deltaTime * 2.0f;
			buttonMenu.ButtonCanvasGroup.alpha = Mathf.Lerp( beginAlpha, endAlpha, currentTime );
		}
		else if( buttonMenu.ButtonCanvasGroup.alpha == endAlpha )
		{
			animator.SetTrigger( FadeEnd );
		}
	}
}
