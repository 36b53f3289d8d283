using UnityEngine;

public class ExitSplashState : StateMachineBehaviour {

	// OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		//Unload all the splashes, we don't need them anymore.
		Manager<SplashManager>.Instance.DestroyCanvas();
		// Portrait is restored after the video splash states switched to AutoRotation. The
		// app-init loading screen then covers the rest of loading.
		Manager<SplashManager>.Instance.IsSplashDone = true;
		Screen.orientation = ScreenOrientation.Portrait;
		Manager<LoadingScreen>.Instance.SetAppInitLoadingScreen(true);
	}
}
