using UnityEngine;

public class ShowPackagedVideoSplash : StateMachineBehaviour {

	// OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		Manager<SplashManager>.Instance.SetActiveVideoSplash(true);
		Manager<SplashManager>.Instance.SetActiveImageSplash(false);
		// Same setup as ShowMovieSplashState, but it plays the prepackaged video through
		// ShowPrepackagedVideoSplash.
		Screen.orientation = ScreenOrientation.AutoRotation;

		Manager<SplashManager>.Instance.StartCoroutine(Manager<SplashManager>.Instance.ShowPrepackagedVideoSplash());
	}

	// OnStateExit is called when a transition ends and the state machine finishes evaluating this state.
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// Only the video is hidden on exit. Orientation is left as AutoRotation until
		// ExitSplashState.
		Manager<SplashManager>.Instance.SetActiveVideoSplash(false);
	}
}
