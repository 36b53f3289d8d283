/*
 * On entering, shows the video splash, hides the image splash, allows auto-rotation and starts
 * ShowVideoSplash on SplashManager; leaving the state hides the video splash again.
 */
using UnityEngine;

public class ShowMovieSplashState : StateMachineBehaviour {

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		Manager<SplashManager>.Instance.SetActiveVideoSplash(true);
		Manager<SplashManager>.Instance.SetActiveImageSplash(false);
		Screen.orientation = ScreenOrientation.AutoRotation;

		Manager<SplashManager>.Instance.StartCoroutine(Manager<SplashManager>.Instance.ShowVideoSplash());
	}
	
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		//Unload the medium.
		Manager<SplashManager>.Instance.SetActiveVideoSplash(false);
	}
}
