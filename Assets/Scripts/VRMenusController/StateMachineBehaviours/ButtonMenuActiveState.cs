/*
 * On entering the animator's active state, finds and caches the VRButtonMenu on the same object
 * once, then shows its button holder at full opacity.
 */
using UnityEngine;

/// <summary>
/// StateMachineBehaviour for the ButtonMenu's Active/Deactive Animations
/// </summary>
public class ButtonMenuActiveState : StateMachineBehaviour
{
	private VRButtonMenu buttonMenu;
	
	public override void OnStateEnter( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
	{
		if( buttonMenu == null )
		{
			buttonMenu = animator.gameObject.GetComponent<VRButtonMenu>();
		}

		buttonMenu.ButtonCanvasGroup.alpha = 1.0f;
		buttonMenu.ButtonHolder.SetActive( true );
	}
}
