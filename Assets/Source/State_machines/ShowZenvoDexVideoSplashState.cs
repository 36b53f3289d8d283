/*
 * Starts ShowZenvoDexMovieSplash on entry, hosted by SplashManager since state behaviours cannot
 * run coroutines.
 */
using UnityEngine;

public class ShowZenvoDexVideoSplashState : StateMachineBehaviour {

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		Manager<SplashManager>.Instance.StartCoroutine(Manager<SplashManager>.Instance.ShowZenvoDexMovieSplash());
	}
}
