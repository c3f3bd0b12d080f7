/*
 * Handles the player's idle state. It writes the idle value to the any-state parameter and fires a
 * Wait trigger at random intervals of 8 to 16 seconds. On entry it checks the cube face owning the
 * player for an active checkpoint. Without one, the current action is finished during the action
 * phase; with one, the checkpoint is marked reached and may complete the section.
 */
using UnityEngine;

public class PlayerIdleState : StateMachineBehaviour
{
    static public readonly int WAIT_HASH = Animator.StringToHash("Wait");
    static public readonly int TRANSITION_FROM_ANY_STATE_HASH = Animator.StringToHash("TransitionFromAnyState");

    /// <summary>
    /// These are the integer values that the player state behaviours write to the
    /// TransitionFromAnyState parameter.
    /// </summary>
    public enum AnyStateTransitionType
    {
        NO_TRANSITION_ALLOWED = 0,
        ALLOW_TRANSITION_FROM_IDLE = 1,
        ALLOW_TRANSITION_FROM_INSTABLE_IDLE = 2,
        ALLOW_TRANSITION_FROM_RUN = 3,
        ALLOW_TRANSITION_FROM_IDLE_IN_STAIR = 4
    }

    private float m_WaitAnimStartTime;
    
    override public void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        animator.SetInteger(TRANSITION_FROM_ANY_STATE_HASH, (int)AnyStateTransitionType.ALLOW_TRANSITION_FROM_IDLE);
        ChooseNextWaitAnimStartTime();

        // Trigger gamedesign events
        PlayerController playerController = animator.GetComponentInParent<PlayerController>();
        if (playerController != null)
        {
            NavigationCube.Face cubeFace = NavigationCube.GetCubeFaceOwningEntity(playerController.gameObject);

            CheckpointTrigger checkpoint = null;
            if (cubeFace.IsValid)
                checkpoint = cubeFace.Cube.GetComponent<CheckpointTrigger>();

            // A missing, wrong-face, already reached or NONE checkpoint counts as none. An active
            // checkpoint skips finishing the action.
            if (checkpoint == null || checkpoint.Face != cubeFace.FaceID || (checkpoint.HasBeenReached || checkpoint.Type == CheckpointTrigger.Sequence.NONE))
            {
                if (MonoSingleton<TurnManager>.Instance.IsActionPhase)
                    playerController.FinishAction(true);
            }
            else
            {
                // Trigger a gamedesign sequence
                checkpoint.HasBeenReached = true;

                if (checkpoint.Type == CheckpointTrigger.Sequence.SECTION_END_FINISH_LEVEL)
                    MonoSingleton<LevelController>.Instance.CompleteCurrentSection();
            }
        }
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        // Example: entered at time 100 with a roll of 12, Wait fires at the first update after
        // 112, and a new time is rolled.
        if (Time.time > m_WaitAnimStartTime)
        {
            ChooseNextWaitAnimStartTime();
            animator.SetTrigger(WAIT_HASH);
        }
    }

    void ChooseNextWaitAnimStartTime()
    {
        m_WaitAnimStartTime = Time.time + Random.Range(8.0f, 16.0f);
    }
    
    override public void OnStateExit(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        // Resets the trigger whose name hash equals this state's short name hash.
        animator.ResetTrigger(animatorStateInfo.shortNameHash);
    }
}
