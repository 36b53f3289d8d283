using UnityEngine;

public class ShowClientImageSplash : StateMachineBehaviour {

	// OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		//Load the local images
		Manager<SplashManager>.Instance.UnloadPrepackagedSplashImages();	//Just in case.
		Manager<SplashManager>.Instance.LoadLocalImageSplashScreen();
		Manager<SplashManager>.Instance.SetActiveVideoSplash(false);
		Manager<SplashManager>.Instance.SetActiveImageSplash(true);
		Manager<SplashManager>.Instance.StartCoroutine(Manager<SplashManager>.Instance.ShowImageSplash());

	}

	//OnStateExit is called when a transition ends and the state machine finishes evaluating this state
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{

		// The local images are unloaded whichever transition leaves this state.
		Manager<SplashManager>.Instance.UnloadLocalLoadedSplashImages();
	}
}
