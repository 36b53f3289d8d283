/*
 * On entering the animator's inactive state, caches the VRButtonMenu from the animator's object on
 * first use, then makes its buttons transparent and hides the holder.
 */
using UnityEngine;

/// <summary>
/// StateMachineBehaviour for the ButtonMenu's Active/Deactive animations.
/// </summary>
public class ButtonMenuInactiveState : StateMachineBehaviour
{
	private VRButtonMenu buttonMenu;
	
	public override void OnStateEnter( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
	{
		if( buttonMenu == null )
		{
			buttonMenu = animator.gameObject.GetComponent<VRButtonMenu>();
		}

		buttonMenu.ButtonCanvasGroup.alpha = 0.0f;
		buttonMenu.ButtonHolder.SetActive( false );
	}
}
