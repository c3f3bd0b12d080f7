using UnityEngine;

/// <summary>
/// On leaving the attack state, chains into a run toward the target for ATTACK_IN_FRONT, otherwise
/// back to idle.
/// </summary>
public class CompanionAttackState : StateMachineBehaviour
{
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// Move the player to the attack location if he did not move it during the attack (by attacking a whimp for exemple)
		// This would not be necessary if all the attacks movement were planed at the beginning like the ATTACK_IN_FRONT.
		PlayerController playerController = PlayerController.OptionnalInstance;
		if (playerController != null)
		{
			// Runs before the companion's own follow-up so a pending player move is never left
			// unapplied after the attack.
			playerController.CompletePendingMoveAfterAction();
		}

		RootMovementController rootMovementController = animator.GetComponent<RootMovementController>();
		CompanionEntity comp = animator.GetComponentInParent<CompanionEntity>();
		FightAndDeathSkill compFightSkill = comp.GetComponent<FightAndDeathSkill>();


		// Only ATTACK_IN_FRONT plans its movement ahead, so only it has a target position to run
		// to here.
		if (compFightSkill != null && compFightSkill.ActionBeforeMove.ActionForThisTurn == FightAndDeathSkill.ActionType.ATTACK_IN_FRONT) 
		{
			rootMovementController.SetTargetDirectionAndPosition(rootMovementController.ActionDirection, rootMovementController.TargetPosition, true, CompanionEntity.RUN_HASH);
			rootMovementController.SetMoveModes(RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION, RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION);
			animator.SetTrigger(CompanionEntity.RUN_HASH);
		}
		else 
		{
			// Without a planned move, the idle animation's own translation drives the root instead
			// of a target position.
			rootMovementController.SetMoveModes(RootMovementController.TranslationMode.USE_ANIM_TRANSLATION, RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION);
			animator.SetTrigger(CompanionEntity.IDLE_HASH);
		}
	}
}
