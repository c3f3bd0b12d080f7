/*
 * Drives the companion from player input and handles its checkpoints and death. Each frame, while
 * gameplay input is enabled, the turn manager is in its think phase but not its inner phase, and
 * the companion is alive, an operation from the detector ends the companion's thinking and makes
 * it follow the player link. On death it logs analytics, subscribes Respawn to the fade-in end
 * event and shows the curtain once the entity is ready. Respawn then unsubscribes, restarts the
 * section and hides the curtain.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(OperationContinuousDetector))]
public class CompanionController: MonoBehaviour
{
    //component references
    protected CompanionEntity m_CompanionEntity = null;
    protected FightAndDeathSkill m_FightAndDeathSkill = null;
    protected OperationContinuousDetector m_OperationDetector = null;

    void Awake()
    {
        m_CompanionEntity = GetComponent<CompanionEntity>();
        m_FightAndDeathSkill = GetComponent<FightAndDeathSkill>();
        // Runs in Awake, so a FightAndDeathSkill must be on the same object or this call throws.
        m_FightAndDeathSkill.RegisterDeathOrDisableNotificationDelegate(OnDeathNotification);
        m_OperationDetector = GetComponent<OperationContinuousDetector>();
        m_OperationDetector.Init(null, m_CompanionEntity);
    }

    void Update()
    {
        if (!MonoSingleton<InputManager>.Instance.IsGameplayInputEnabled)
        {
            // While input is off, the cached operation is dropped and the turn check below is
            // skipped.
            m_OperationDetector.ClearChachedOperation();
            return;
        }

        if (MonoSingleton<TurnManager>.Instance.IsThinkPhase
             && !MonoSingleton<TurnManager>.Instance.IsInnerPhase
             && m_FightAndDeathSkill.IsAlive)
        {
            UpdateInput();
        }

        
    }

    /// <summary>
    /// Check if we got any (S) input/operations and act accordingly
    /// </summary>
    private void UpdateInput()
    {
        OperationDetector.Operation op = m_OperationDetector.GetOperation();
        if(op == null)
        {
            return;
        }
        switch (op.m_Type)
        {
            // A NONE operation is ignored; any other type ends the think step before following the
            // link.
            case OperationDetector.Operation.Type.NONE:
                break;
            default:
                m_CompanionEntity.FinishThink();
                m_CompanionEntity.FollowPlayerLink(op);
                break;
        }
    }


    private void OnEntityAddedToFace(NavigationCube.AddRemoveFaceEntityMessageArgs args)
    {
        CheckpointTrigger trigCheckpoint = null;
        if (args.Face.IsValid)
        {
            trigCheckpoint = args.Face.Cube.GetComponent<CheckpointTrigger>();
        }
        if (trigCheckpoint != null)
        {
            // Only the checkpoint's own face counts, and setting HasBeenReached makes this fire
            // once; NONE checkpoints are never marked.
            if (trigCheckpoint.Face == args.Face.FaceID && !trigCheckpoint.HasBeenReached)
            {
                if (trigCheckpoint.Type != CheckpointTrigger.Sequence.NONE)
                {
                    trigCheckpoint.HasBeenReached = true;
                    if(trigCheckpoint.Type == CheckpointTrigger.Sequence.SECTION_END_FINISH_LEVEL)
                    {
                        StartCoroutine(WaitForEndOfAnimThenEndLevel());
                    }
                }
            }

        }
    }

    IEnumerator WaitForEndOfAnimThenEndLevel()
    {
        // Polls each frame until layer 0 plays the idle state, then waits that state's full
        // length; with a 1.5 second idle, the section completes 1.5 seconds after idle starts.
        while (m_CompanionEntity.SkinAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash != CompanionEntity.IDLE_HASH)
        {
            yield return null;
        }
        yield return new WaitForSeconds(m_CompanionEntity.SkinAnimator.GetCurrentAnimatorStateInfo(0).length);
        MonoSingleton<LevelController>.Instance.CompleteCurrentSection();
    }


    public void OnDeathNotification(GameObject deadObj, bool isDying)
    {
        if (!isDying)
        {
            return;
        }

        Singleton<AnalyticsManager>.Instance.LogPlayerDie();

        // Subscribing before the curtain is shown lets the fade-in end reach Respawn.
        Singleton<EventManager>.Instance.StartListening(MonoSingleton<GlobalParameters>.Instance.FadingInEndEvent, Respawn, null);

        StartCoroutine(WaitUntilIamReadyToRestart());
        
    }

    /// <summary>
    /// Wait for the player to be in a nice state to restart the level( if he's not still ragdolling for instance )
    /// then show the curtain; the level restarts once its fade in ends
    /// </summary>
    IEnumerator WaitUntilIamReadyToRestart()
    {
        while (!m_CompanionEntity.IsReadyToRestart)
        {
            yield return null;
        }

        HUD.Instance.ShowCurtain();
    }

    

    public void Respawn(string eventID)
    {
        // Respawn removes its own listener first, so the section restarts once per death.
        Singleton<EventManager>.Instance.StopListening(MonoSingleton<GlobalParameters>.Instance.FadingInEndEvent, Respawn, null);
        LevelController.Instance.RestartCurrentSection();
        HUD.Instance.HideCurtain();
    }

}
