using UnityEngine;

public class DoneInitializingState : StateMachineBehaviour {

	// OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// The loading screen is hidden before FinishedInitializing, which may start the tutorial
		// or open the first tile.
		Manager<LoadingScreen>.Instance.SetAppInitLoadingScreen(false);
		Manager<AppInitialization>.Instance.FinishedInitializing();
	}

	//OnStateExit is called when a transition ends and the state machine finishes evaluating this state
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{

		//After leaving this state all the loading screen stuff should be gone, this includes the video, this includes the GameObject itself, so destroy it.
		Destroy(animator.gameObject);
	}
}
