/*
 * Attached to an Animator state, sets the animator's "turning" bool to true when the state is
 * entered and back to false when it is left.
 */
using UnityEngine;

public class PlayerTurnAnimationStateBehaviour : StateMachineBehaviour {
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.SetBool("turning", true);
	}
	
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.SetBool("turning", false);
	}
}
