using UnityEngine;

/// <summary>
/// Chains the start, loop, fall and end states of a wind push, and aims each step's root motion at
/// the next tile.
/// </summary>
public class CompanionPushedByWindState : StateMachineBehaviour 
{
	private static readonly int PUSHED_BY_WIND_START_HASH = Animator.StringToHash("Pushed by Wind (Start)");
	private static readonly int PUSHED_BY_WIND_LOOP_HASH = Animator.StringToHash("Pushed by Wind (Loop)");
	private static readonly int PUSHED_BY_WIND_STOP_HASH = Animator.StringToHash("Pushed by Wind (End)");

	
	private static readonly int PUSHED_BY_WIND_HASH = Animator.StringToHash("Pushed by Wind");
	private static readonly int START_BEING_PUSHED_BY_WIND_HASH = Animator.StringToHash("Pushed by Wind Start");
	private static readonly int STOP_BEING_PUSHED_BY_WIND_HASH = Animator.StringToHash("Pushed by Wind End");
	private static readonly int TRIGGER_FALL_HASH = Animator.StringToHash("Fall");		// fall state starts here
	private static readonly int PUSHED_BY_WIND_FALL_AND_LAND_HASH = Animator.StringToHash("Fall (End)");	// fall state ends here
    private static readonly int PUSHED_BY_WIND_TRANSITION_HASH = Animator.StringToHash("Pushed by wind transition");

    // AdHoc needed for decorative moves on the top of the targeted position.
    // We don't use the direction computed by Windreader because we want to move on top of the expected position instead of straight toward it.
    private Vector3 m_LastInTilePositionShift = Vector3.zero;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
	{
		int stateHash = animatorStateInfo.shortNameHash;

		// Start
		if (stateHash == PUSHED_BY_WIND_START_HASH) 
		{
            m_LastInTilePositionShift = Vector3.zero;
			SetRootTarget(animator, animatorStateInfo, false);
        }
        else if (stateHash == PUSHED_BY_WIND_TRANSITION_HASH) 
        {
            // Resets the model's offset from its parent so the loop's per-step shift does not
            // accumulate across pushes.
            animator.transform.localPosition = Vector3.zero;
        }
    }
	
	// OnStateExit is called when leaving a state.
	public override void OnStateExit(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
	{
		MoveableByWind moveableByWind = animator.GetComponentInParent<MoveableByWind>();
		// Once the wind move is done, idle is triggered unless already idle, so no further push
		// states are scheduled.
		if (moveableByWind.IsWindMoveFinished()) 
		{
			if (animator.GetCurrentAnimatorStateInfo(layerIndex).shortNameHash != CompanionEntity.IDLE_HASH) 
			{
				animator.SetTrigger(CompanionEntity.IDLE_HASH);				
			}
			return;
		}
		else
		{
			int stateHash = animatorStateInfo.shortNameHash;

			// Order matters: empty space wins over being blocked, which wins over reaching the
			// last tile; a later check never overrides an earlier one.
			if (stateHash == PUSHED_BY_WIND_START_HASH || stateHash == PUSHED_BY_WIND_LOOP_HASH || stateHash == PUSHED_BY_WIND_FALL_AND_LAND_HASH)
			{
				int nextTrigger = PUSHED_BY_WIND_HASH;

				if (moveableByWind.IsMovingTowardAnEmptySpace())
				{
					nextTrigger = TRIGGER_FALL_HASH;
				}
				else if (moveableByWind.IsBlockedInTheWind())
				{
					nextTrigger = STOP_BEING_PUSHED_BY_WIND_HASH;
				}
				else if (moveableByWind.IsMovingTowardTheLastTile() || moveableByWind.IsMovingTowardTheLastTileIgnoreBlocked()) 
				{
					if (stateHash == PUSHED_BY_WIND_FALL_AND_LAND_HASH || moveableByWind.IsFallingToDeath()) 
					{
						// Means we just finished last Fall or moving inside a tile to bash into a wall

						// We shift nextNode because we decrement with the else condition.
						// Since this is not computed above, the shift is missing when fallling at in the last tile row
						moveableByWind.ToNextNode();

						nextTrigger = CompanionEntity.IDLE_HASH;
					}
					else 
					{
						nextTrigger = STOP_BEING_PUSHED_BY_WIND_HASH;
					}
				}
				else if (stateHash == PUSHED_BY_WIND_FALL_AND_LAND_HASH) 
				{
					nextTrigger = START_BEING_PUSHED_BY_WIND_HASH;
				}

				if (stateHash == PUSHED_BY_WIND_LOOP_HASH)
				{
                    // Each loop exit nudges the model one unit forward locally, compensating
                    // before the next target is computed.
                    animator.transform.localPosition = animator.transform.localPosition + new Vector3(0, 0, 1); 
				}
						
				// position setter in RootMovementController must not interfer with the the external wind effect system
				// InterruptMatchTarget apply this mechanic.
				animator.InterruptMatchTarget(false);

				// Trigger is armed before the new root target is set, so the target matches the
				// state being entered.
				animator.SetTrigger(nextTrigger);
						
				// In order to animate the state by doing offset on the root
				// to avoid the "in tile" effect.
				SetRootTarget(animator, animatorStateInfo, true);
			}
			else if (stateHash == PUSHED_BY_WIND_STOP_HASH)
			{
				// We shift nextNode because we decrement with the else condition.
				// Since this is not computed above, the shift is missing when falling and going to the last tile
				moveableByWind.ToNextNode();
			}
		}
	}

	/// <summary>
	/// Computes the root target and movement mode for the next wind step; may advance the wind node
	/// as a side effect.
	/// </summary>
	private void SetRootTarget(Animator animator, AnimatorStateInfo animatorStateInfo, bool shouldMoveToTargetPos)
	{
		int stateHash = animatorStateInfo.shortNameHash;		
		MoveableByWind moveableByWind = animator.GetComponentInParent<MoveableByWind>();

		Vector3 preCaculedNextWindDirection = moveableByWind.PreCaculateNextWindDirection();

		bool fallEnd = stateHash == PUSHED_BY_WIND_FALL_AND_LAND_HASH;
		bool isMovingTowardTheLastTile = moveableByWind.IsMovingTowardTheLastTile();


		// Advances the node except after a fall end, where the exit handler already advanced it.
		if (!isMovingTowardTheLastTile || moveableByWind.IsFallingToDeath()) 
		{
			// Means we are falling to the next cube (no idea why we can't rely on the fallEnd state because we can't.)
			if (!fallEnd)
			{
				moveableByWind.ToNextNode();
			}
		}

		RootMovementController rootMovementController = animator.GetComponent<RootMovementController>();

		// Doing decal forward if nothing on its next trajectory
		// (We use -direction because the gust is aiming the target face, 
		// so we are not coming from the right side)
		bool isMovingTowardAnEmptySpace = moveableByWind.IsMovingTowardAnEmptySpace();

		Vector3 toEdgeWindDirection = fallEnd
			? -moveableByWind.PreCaculateNextWindDirection()
			: -moveableByWind.CurrentWindDirection;

		// A vertical current wind is replaced by the next horizontal one, so the character never
		// faces up or down.
		if (toEdgeWindDirection.y != 0)
		{
			toEdgeWindDirection = -preCaculedNextWindDirection;
		}

		Vector3 targetPos = moveableByWind.GetTargetPosition();
		NavigationCube.Face targetFace = moveableByWind.GetTargetFace ();

		if (targetFace.IsValid && !isMovingTowardAnEmptySpace) 
		{
			if (isMovingTowardTheLastTile)
			{
				// Target the center for the last tile.
				GameObject compEntity = moveableByWind.gameObject;
				NavigationCube.Face f = NavigationCube.GetCubeFaceOwningEntity(compEntity);
				targetPos = f.Cube.GetComponent<InTilePositioning>().GetMoveArrivalPosition(compEntity);
			}
			else
			{
				// Set a offseted target position in order to move
				// in order to give the 3D depth impression.
				GameObject compEntity = moveableByWind.gameObject;
				targetPos = targetFace.Cube.GetComponent<InTilePositioning>().GetMoveArrivalPositionInWind(compEntity, 
					toEdgeWindDirection, 
					moveableByWind.IsFallingOntoATile() && !fallEnd);
				// Stored so a later step without a valid target face can reuse the same in-tile
				// offset.
				m_LastInTilePositionShift = targetPos - targetFace.GetWorldPositionAwayFromFace ();
			}
		}
		else 
		{
			if (!shouldMoveToTargetPos)
			{
				// Set a offseted target position in order to move
				// in order to give the 3D depth impression.

				// We do that by finding the next position. Then, we shift it from the wind.
				GameObject compEntity = moveableByWind.gameObject;
				NavigationCube.Face f = NavigationCubeConnector.FindNearestCubeFace(compEntity.transform, NavigationCube.Direction.DOWN);
				targetPos = f.Cube.GetComponent<InTilePositioning>().GetMoveArrivalPositionInWind(compEntity, 
					toEdgeWindDirection, 
					false);
				m_LastInTilePositionShift = targetPos - f.GetWorldPositionAwayFromFace ();
				// Pushed 2 units back along the direction the character faces, so it leaves the
				// cube diagonally.
				targetPos -= (toEdgeWindDirection * 2.0f); // Exit by 2 cubes diagonal. (we can't see the air on diagonal with front camera.)
			}
			else
			{
                // Target the same in-tile position as a cube (but not the cube) because when the secondary
				// cube is being destroyed, we need to make sure there is no "in tile" effect.
                targetPos = targetPos + m_LastInTilePositionShift;
			}
		}

		rootMovementController.SetTargetDirectionAndPosition(toEdgeWindDirection, targetPos, true, PUSHED_BY_WIND_HASH);

		// Only the start call animates freely; exits from push states follow the computed target
		// position.
		RootMovementController.TranslationMode translationMode = shouldMoveToTargetPos ? 
			RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION :
			RootMovementController.TranslationMode.USE_ANIM_TRANSLATION;

		rootMovementController.SetMoveModes(translationMode, RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION);	
	}
}
