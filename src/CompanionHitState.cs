/*
 * When a state tagged "Dead" exits, tells the parent companion that its death animation has
 * finished. Exits of other states are ignored.
 */
using UnityEngine;

// Handles the death animation end of the companion
public class CompanionHitState : StateMachineBehaviour 
{
	private static readonly int DEAD_TAG_HASH = Animator.StringToHash("Dead");

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (stateInfo.tagHash == DEAD_TAG_HASH)
		{
			CompanionEntity companion = animator.GetComponentInParent<CompanionEntity>();
			companion.OnDieAnimCompleted();
		}
	}
}
