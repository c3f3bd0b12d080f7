/*
 * Drives an enemy's wind-push animation from the Animator's state entries and exits, using the
 * entered state's tag to pick a step. A WindCheck entry decides whether the push is over, while
 * other tagged entries aim root motion at the next node through UpdateRootTarget. Check, start and
 * loop entries advance MoveableByWind along its blow path, turn the wind into a Direction integer
 * relative to the entity, and fire a fall, move-loop or move-end trigger. m_IsWindEnd carries the
 * "last tile reached" flag between entries, and leaving WindMoveStop advances the path once or
 * twice.
 */
using UnityEngine;

public class EnemyWindState : StateMachineBehaviour
{
	/// <summary>
	/// Compared with stateInfo.tagHash to tell which wind state was entered; an untagged state has
	/// tagHash 0 and returns right after Direction is reset.
	/// </summary>
	static readonly int WIND_CHECK_TAG_HASH = Animator.StringToHash("WindCheck");
	static readonly int WIND_START_TAG_HASH = Animator.StringToHash("WindMoveStart");
	static readonly int WIND_LOOP_TAG_HASH = Animator.StringToHash("WindMoveLoop");
	static readonly int WIND_STOP_TAG_HASH = Animator.StringToHash("WindMoveStop");

	/// <summary>
	/// Animator integer set on entry: 0 reset, 1 back, 2 right, 3 front, 4 left.
	/// </summary>
	static readonly int WIND_DIRECTION_INTEGER_HASH = Animator.StringToHash("Direction");

	public static readonly int WIND_START_STATE_HASH = Animator.StringToHash("WindStart");

	public static readonly int WIND_MOVELOOP_TRIGGER_HASH = Animator.StringToHash("MoveLoop (Wind)");
	public static readonly int WIND_MOVEEND_TRIGGER_HASH = Animator.StringToHash("MoveEnd (Wind)");
	public static readonly int FALL_START_TRIGGER_HASH = Animator.StringToHash("Fall (Start)");

	/// <summary>
	/// True once the node being moved to is the last tile of the blow path; a WindCheck entry that
	/// is not heading for that tile clears it.
	/// </summary>
	bool m_IsWindEnd = false;

	/// <summary>
	/// Last relative direction computed from a wind with a horizontal component.
	/// </summary>
	MathHelper.TargetRelativeDirection m_PreviousWindRelativeDirection;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateEnter(animator, stateInfo, layerIndex);
		animator.SetInteger(WIND_DIRECTION_INTEGER_HASH, 0);

		if (stateInfo.tagHash == 0)
		{
			return;
		}

		MoveableByWind mbw = animator.GetComponentInParent<MoveableByWind>();
		if (stateInfo.tagHash == WIND_CHECK_TAG_HASH)
		{
			// Already heading for the last tile at a check: the path is cleared without the
			// blew-end delegate and MoveEnd fires, skipping the node advance below.
			if (mbw.IsMovingTowardTheLastTileIgnoreBlocked())
			{
				mbw.ClearCurrentBlowPathAndDontCallBlewEndDelegate(null);
				animator.SetTrigger(WIND_MOVEEND_TRIGGER_HASH);
				return;
			}
			m_IsWindEnd = false;
		}
		else
		{
			// Non-check states cancel any running MatchTarget so the new root target set next
			// takes over.
			animator.InterruptMatchTarget(false);
			UpdateRootTarget(animator, stateInfo);
		}

		if (stateInfo.tagHash == WIND_CHECK_TAG_HASH || stateInfo.tagHash == WIND_START_TAG_HASH || stateInfo.tagHash == WIND_LOOP_TAG_HASH)
		{
			// While the end flag is clear, check, start and loop entries all advance a node; once
			// it is set, only a check entry advances.
			if (!m_IsWindEnd)
			{
				mbw.ToNextNode();
			}
			else if (stateInfo.tagHash == WIND_CHECK_TAG_HASH && stateInfo.tagHash != WIND_START_TAG_HASH)
			{
				mbw.ToNextNode();
			}

			if (stateInfo.tagHash == WIND_CHECK_TAG_HASH && mbw.IsMovingTowardTheLastTileIgnoreBlocked())
			{
				m_IsWindEnd = true;
			}

			MathHelper.TargetRelativeDirection windRelativeDirection = MathHelper.TargetRelativeDirection.FRONT;
			Vector3 wind = mbw.CurrentWindDirection;
			// When the wind has no horizontal component the relative direction is not recomputed
			// and the last stored one is reused.
			if (wind.x != 0.0f || wind.z != 0.0f)
			{
				// The relative direction is taken from the parent transform, the object holding
				// MoveableByWind above this animator.
				windRelativeDirection = MathHelper.ComputeRelativeDirectionToDirection(animator.transform.parent.transform, wind);
				m_PreviousWindRelativeDirection = windRelativeDirection;
			}
			else
			{
				windRelativeDirection = m_PreviousWindRelativeDirection;
			}

			switch (windRelativeDirection)
			{
				case MathHelper.TargetRelativeDirection.BACK:
				{
					animator.SetInteger(WIND_DIRECTION_INTEGER_HASH, 1);
				}
				break;
				case MathHelper.TargetRelativeDirection.RIGHT:
				{
					animator.SetInteger(WIND_DIRECTION_INTEGER_HASH, 2);
				}
				break;
				case MathHelper.TargetRelativeDirection.FRONT:
				{
					animator.SetInteger(WIND_DIRECTION_INTEGER_HASH, 3);
				}
				break;
				case MathHelper.TargetRelativeDirection.LEFT:
				{
					animator.SetInteger(WIND_DIRECTION_INTEGER_HASH, 4);
				}
				break;
			}

			// At a check, falling takes priority over any wind trigger.
			if (stateInfo.tagHash == WIND_CHECK_TAG_HASH && mbw.IsFalling())
			{
				animator.SetTrigger(FALL_START_TRIGGER_HASH);
			}
			else
			{
				// Check entries fire only when the push is ending; start and loop always fire one.
				// Example: a loop entry with the flag clear fires MoveLoop, and if the node is now
				// the last tile the flag is set so the next entry fires MoveEnd.
				if (stateInfo.tagHash != WIND_CHECK_TAG_HASH || m_IsWindEnd)
				{
					animator.SetTrigger(m_IsWindEnd ? WIND_MOVEEND_TRIGGER_HASH: WIND_MOVELOOP_TRIGGER_HASH);
					if (mbw.IsMovingTowardTheLastTileIgnoreBlocked())
					{
						m_IsWindEnd = true;
					}
				}
			}
		}
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateExit(animator, stateInfo, layerIndex);

		if (stateInfo.tagHash == WIND_STOP_TAG_HASH)
		{
			MoveableByWind mbw = animator.GetComponentInParent<MoveableByWind>();
			mbw.ToNextNode();
			// A blocked entity is advanced a second node.
			if (mbw.IsBlockedInTheWind())
			{
				mbw.ToNextNode();
			}
		}
	}

	/// <summary>
	/// The target is MoveableByWind's target position, pulled back one wind vector when needed.
	/// Example: wind (1,0,0) and target (5,0,2) give (4,0,2). The pull-back applies at the end of a
	/// push except in the stop state, and otherwise only when not falling and the tile ahead is not
	/// empty.
	/// </summary>
	void UpdateRootTarget(Animator animator, AnimatorStateInfo stateInfo)
	{
		MoveableByWind mbw = animator.GetComponentInParent<MoveableByWind>();
		RootMovementController rootMovementController = animator.GetComponent<RootMovementController>();

		bool isMovingTowardEmptyTile = mbw.IsMovingTowardAnEmptySpace();
		Vector3 targetPosition = mbw.GetTargetPosition();
		Vector3 currentWindDirection = mbw.CurrentWindDirection;
		Vector3 overMove = -currentWindDirection;

		if (m_IsWindEnd)
		{
			if (stateInfo.tagHash != WIND_STOP_TAG_HASH)
			{
				targetPosition += overMove;
			}
		}
		else
		{
			if (!mbw.IsFalling() && !isMovingTowardEmptyTile)
			{
				targetPosition += overMove;
			}
		}

		// Root motion moves to the target while keeping its action direction and using the
		// animation's rotation.
		rootMovementController.SetTargetDirectionAndPosition(rootMovementController.ActionDirection, targetPosition, true, 0, true);
		rootMovementController.SetMoveModes(RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION, RootMovementController.RotationMode.USE_ANIM_ROTATION);
	}
}
