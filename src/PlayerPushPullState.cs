using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Handles the PushStart, Push and PushEnd animation states.
/// Moves the moveable while pushing.
/// </summary>
public class PlayerPushPullState : StateMachineBehaviour
{
    /// <summary>
    /// Trigger hashes used as keys in the shift tables, so a push or pull entered from these states
    /// picks its own target offset.
    /// </summary>
    public static readonly int AFTER_PUSH_FINISHED_HASH = Animator.StringToHash("AfterPushFinished");
    public static readonly int AFTER_PULL_FINISHED_HASH = Animator.StringToHash("AfterPullFinished");

    #region Internal
    private MoveableEntity m_Moveable = null;
    private Vector3 m_PlayerLastPosition = Vector3.zero;
    private int m_TriggerHashAfterPrePushPull = 0;
    private bool m_DoesNeedToTriggerPushPullAgain = false;
    /// <summary>
    /// <para>When stubbing against blocks to push them, the player ends up of by some fraction of the block.
    /// To adjust for that, we shift the target position depending on which push/pull animation we're playing.</para>
    /// </summary>
    private Dictionary<int, float> m_TargetPositionAdjustValueForPush = new Dictionary<int, float>()
    {
        { PlayerController.START_PUSH_PULL_HASH, 1.75f },
        { PlayerController.PUSH_PULL_IDLE_HASH , 1.75f },
        { PlayerController.PUSH_HASH           , 1.65f },
        { AFTER_PUSH_FINISHED_HASH                   , 1.65f }
    };

    /// <summary>
    /// <para>When stubbing against blocks to pull them, the player ends up of by some fraction of the block.
    /// To adjust for that, we shift the target position depending on which push/pull animation we're playing.</para>
    /// </summary>
    private Dictionary<int, float> m_TargetPositionAdjustValueForPull = new Dictionary<int, float>()
    {
        { PlayerController.START_PUSH_PULL_HASH, -2.28f },
        { PlayerController.PUSH_PULL_IDLE_HASH , -2.28f },
        { PlayerController.PULL_HASH           , -2.43f },
        { AFTER_PULL_FINISHED_HASH                   , -2.43f }
    };

    /// <summary>
    /// Starts true so that an END_PUSH_PULL_HASH2 exit with no push or pull exit before it does not
    /// finish the action a second time.
    /// </summary>
    private bool m_HasFinishedActionAtTheEndOfPushPull = true;
    #endregion Internal

    #region INTERFACE_FIELDS
    public MoveableEntity Moveable
    {
        get { return m_Moveable; }
        set { m_Moveable = value; }
    }

    public int TriggerHashAfterPrePushPull
    {
        get { return m_TriggerHashAfterPrePushPull; }
        set { m_TriggerHashAfterPrePushPull = value; }
    }
    #endregion
    #region INTERFACE_METHODS
    public override void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        // Force player out of state machine: set condition for ANY_STATE transitions leading out of the Usable state.
        animator.SetInteger(PlayerIdleState.TRANSITION_FROM_ANY_STATE_HASH, (int)PlayerIdleState.AnyStateTransitionType.ALLOW_TRANSITION_FROM_IDLE);

        PlayerController player = animator.GetComponentInParent<PlayerController>();
        RootMovementController rootController = animator.GetComponent<RootMovementController>();

        // Read before any changes on this layer, so during a transition this is the state being
        // left, which the shift tables are keyed on.
        int previousStateHash = animator.GetCurrentAnimatorStateInfo(layerIndex).shortNameHash;
        int stateHash = animatorStateInfo.shortNameHash;
        if (stateHash == PlayerController.START_PUSH_PULL_HASH)
        {
            ComputeTargetPositionInFrontOfMoveableToPushPull(player, rootController, stateHash, previousStateHash);
            rootController.SetMoveModes(
                RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION,
                RootMovementController.RotationMode.ROTATE_TOWARD_TARGET_POSITION);
            // Zero means no follow-up trigger was set, so the push or pull is not started on its
            // own.
            if (m_TriggerHashAfterPrePushPull != 0)
            {
                animator.SetTrigger(m_TriggerHashAfterPrePushPull);
            }
        }
        else if (stateHash == PlayerController.PUSH_PULL_IDLE_HASH)
        {
            // Only when coming back from END_PUSH_PULL_HASH1 is the push or pull re-triggered,
            // later in OnStateUpdate.
            m_DoesNeedToTriggerPushPullAgain = (previousStateHash == PlayerController.END_PUSH_PULL_HASH1);
            ComputeTargetPositionInFrontOfMoveableToPushPull(player, rootController, stateHash, previousStateHash);
            rootController.SetMoveModes(
                RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION,
                RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION);
        }
        else if (stateHash == PlayerController.PUSH_HASH
           || stateHash == PlayerController.PULL_HASH)
        {
            ComputeTargetPositionInFrontOfMoveableToPushPull(player, rootController, stateHash, previousStateHash);
            rootController.SetMoveModes(
                RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION,
                RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION);

            // Seeds the hand position so the first update moves the moveable by one frame's hand
            // motion and not by a jump from a stale value.
            m_PlayerLastPosition = GetHandPosition(animator);
        }
        else if (stateHash == PlayerController.END_PUSH_PULL_HASH2)
        {
            // The face is read from the player's cell; if it is not valid, no new target is set
            // and the previous move modes stay.
            NavigationCube.Face playerFace = NavigationCube.GetCubeFaceOwningEntity(player.gameObject);

            if (playerFace.IsValid)
            {
                Vector3 targetPosition = playerFace.Cube.GetComponent<InTilePositioning>().GetMoveArrivalPosition(player.gameObject);

                rootController.SetTargetDirectionAndPosition(rootController.ActionDirection, targetPosition, true, stateHash, true);
                rootController.SetMoveModes(
                    RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION,
                    RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION);
            }
        }
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        PlayerController player = animator.GetComponentInParent<PlayerController>();
        int stateHash = animatorStateInfo.shortNameHash;
        if (stateHash == PlayerController.PUSH_HASH
           || stateHash == PlayerController.PULL_HASH)
        {
            // Matching player hand movement to the moveable.
            // It's working well but it can been retouched at the very ends of the showcase because we cannot
            // match the hand movement and the moveable at the same time and the moveable stops a little early/late.
            if (m_Moveable.MoveableState == MoveableEntity.BlockState.STATE_MOVE)
            {
                // Using project to limit any vertical push & hack values coming from inconsistent motion curves.
                Vector3 moveableTravelStep = Vector3.Project(GetHandPosition(animator) - m_PlayerLastPosition, animator.transform.forward);
                // Applied every frame as the hand delta, so it depends on the OnStateUpdate below
                // refreshing m_PlayerLastPosition.
                m_Moveable.transform.position += moveableTravelStep;
            }
        }

        // Waits until 23.5% of the idle clip has played before re-triggering, so the idle pose
        // shows before the next push or pull.
        if (m_DoesNeedToTriggerPushPullAgain
                && animatorStateInfo.shortNameHash == PlayerController.PUSH_PULL_IDLE_HASH
                && animatorStateInfo.normalizedTime > 0.235f)
        {
            m_DoesNeedToTriggerPushPullAgain = false;
            if (m_TriggerHashAfterPrePushPull != 0)
            {
                animator.SetTrigger(m_TriggerHashAfterPrePushPull);
            }
        }

        // Refreshed every update in any state, so the next frame's delta covers exactly one frame.
        m_PlayerLastPosition = GetHandPosition(animator);
    }

    private void ComputeTargetPositionInFrontOfMoveableToPushPull(PlayerController player,
                                                                  RootMovementController rootController,
                                                                  int stateHash,
                                                                  int previousStateHash)
    {
        // Taking position from moveable, so it's resilient to world movement (eg: lift)
        Vector3 targetPos = NavigationCube.SnapPositionToGrid(m_Moveable.transform.position);
        // Keeps the player's own height so only the horizontal target follows the moveable.
        targetPos.y = player.transform.position.y;

        // Stays 0 for start, idle and unknown previous states, which leaves only the -0.61 base
        // offset.
        float targetShiftValue = default(float);
        if (stateHash == PlayerController.PUSH_HASH)
        {
            m_TargetPositionAdjustValueForPush.TryGetValue(previousStateHash, out targetShiftValue);
        }
        else if (stateHash == PlayerController.PULL_HASH)
        {
            m_TargetPositionAdjustValueForPull.TryGetValue(previousStateHash, out targetShiftValue);
        }

        // Example: a push entered from PUSH_PULL_IDLE_HASH shifts 1.75 - 0.61 = 1.14 along the
        // action direction; a pull from PULL_HASH shifts -2.43 - 0.61 = -3.04.
        targetPos += rootController.ActionDirection * (targetShiftValue - 0.61f);
        rootController.SetTargetDirectionAndPosition(rootController.ActionDirection, targetPos, true, 0, true);
    }

    private Vector3 GetHandPosition(Animator animator)
    {
        Skin skin = animator.GetComponent<Skin>();
        return skin.RightHandTransform.position;
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        PlayerController player = animator.GetComponentInParent<PlayerController>();
        int stateHash = animatorStateInfo.shortNameHash;
        if (stateHash == PlayerController.PUSH_HASH || stateHash == PlayerController.PULL_HASH)
        {
            FightAndDeathSkill fightAndDeathSkill = animator.GetComponentInParent<FightAndDeathSkill>();

            // End of push/pull. Stopping playback of audio
            m_Moveable.EndMoving();

            if (TurnManager.Instance.IsActionPhase)
            {
                // The result is also read on the END_PUSH_PULL_HASH2 exit, which finishes the
                // action with false only when it was not finished here.
                m_HasFinishedActionAtTheEndOfPushPull = fightAndDeathSkill.IsAlive; // in this section, it cannot be in any other state than awake and alive

                // The push anim was too long to call any Update on FadeToBlackMotion so EndAction was lost to it.
                if (m_HasFinishedActionAtTheEndOfPushPull)
                {
                    player.FinishAction(true);
                }
            }
        }
        else if (stateHash == PlayerController.END_PUSH_PULL_HASH2)
        {
            // Finishes the action only when the push or pull exit did not already do it, so
            // FinishAction runs once per push or pull.
            if (TurnManager.Instance.IsActionPhase && !m_HasFinishedActionAtTheEndOfPushPull)
            {
                player.FinishAction(false);
            }
        }
    }
    #endregion
}
