using UnityEngine;

public class ShowPackagedImageSplash : StateMachineBehaviour {

	// OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// Shows the image splash and hides the video one before the image coroutine starts.
		Manager<SplashManager>.Instance.SetActiveVideoSplash(false);
		Manager<SplashManager>.Instance.SetActiveImageSplash(true);
		Manager<SplashManager>.Instance.StartCoroutine(Manager<SplashManager>.Instance.ShowImageSplash());
	}

	//OnStateExit is called when a transition ends and the state machine finishes evaluating this state
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		//Image slash is done so unload the images.
		Manager<SplashManager>.Instance.UnloadPrepackagedSplashImages();
	}
}
