/*
 * Runs InitializeUI on Master when entered, since a StateMachineBehaviour cannot host coroutines
 * itself.
 */
using UnityEngine;

public class InitializeUIState : StateMachineBehaviour {

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		Master.Instance.StartCoroutine(Manager<AppInitialization>.Instance.InitializeUI());
	}
}
