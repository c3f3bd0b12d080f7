/*
 * When an ability animation state exits, clears the companion's pending usable, then ends either
 * its action or its inner turn, depending on the current turn phase.
 */
using UnityEngine;

public class CompanionAbilityState : StateMachineBehaviour
{
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		CompanionEntity companion = animator.GetComponentInParent<CompanionEntity>();
		companion.ResetPendingUsable();

		if (TurnManager.Instance.IsActionPhase)
		{
			companion.FinishAction();
		}
		else if (TurnManager.Instance.IsInnerPhase)
		{
			companion.FinishInnerTurn();
		}
	}
}
