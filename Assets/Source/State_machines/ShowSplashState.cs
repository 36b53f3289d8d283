/*
 * Entering this animator state runs no code of its own.
 */
using UnityEngine;

public class ShowSplashState : StateMachineBehaviour {

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
	}
}
