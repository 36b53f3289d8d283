using UnityEngine;

public class LoadAppDataState : StateMachineBehaviour {

	// OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		Master master = Master.Instance;

		//We don't want to delay the splashscreens.
		master.StartCoroutine(master.AppDetails.InitializeAppDetails());
		master.StartCoroutine(master.ContactDetailsManager.Initialize());
		master.StartCoroutine(master.LanguageManager.Initialize());
		master.StartCoroutine(master.TileDocumentManager.Initialize());
	}
}
