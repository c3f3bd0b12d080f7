using UnityEngine;

/// <summary>
/// Sets run movement modes and re-aims the run once the scheduler has supplied the real target.
/// </summary>
public class CompanionRunState : StateMachineBehaviour 
{
	// OnStateEnter is called when entering a state, before any position/rotation is applied.
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		RootMovementController rootMovementController = animator.GetComponent<RootMovementController>();

		// The Run state uses animation translation; other states attached here slide to the target
		// position.
		if (stateInfo.shortNameHash == CompanionEntity.RUN_HASH) 
		{
			rootMovementController.SetMoveModes(RootMovementController.TranslationMode.USE_ANIM_TRANSLATION, RootMovementController.RotationMode.ROTATE_TOWARD_TARGET_POSITION);
		}
		else
		{
			rootMovementController.SetMoveModes(RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION, RootMovementController.RotationMode.ROTATE_TOWARD_TARGET_POSITION);
		}

		// We have to reenter the state with the correct target direction and position because we don't
		// know it when transitionning , and this is done, in CharacterDisplacementsScheduler.Update
		// after the trigger has been armed and the IdleState OnStateEnter has been called.
		// Do not remove that.
		if (!MathHelper.AreAlmostEqual (rootMovementController.TargetPosition, animator.transform.position, 0.01f))
		{
			Vector3 newPos = rootMovementController.TargetPosition;

			// The controller lock all on the Y axis, and if we receive target position at the height of the entity,
			// we are sure it remain at the same height. 
			newPos.y = animator.transform.position.y;

			// Snaps the heading to a face direction; e.g. a target at (1, 0, 0.2) from the origin
			// gives the nearest face direction, presumably +X.
			Vector3 newDir = NavigationCube.FACE_DIRECTIONS[NavigationCube.GetDirectionFromVector((newPos - animator.transform.position).normalized)];
			rootMovementController.SetTargetDirectionAndPosition(newDir, rootMovementController.TargetPosition, true);
		}
	}
}
