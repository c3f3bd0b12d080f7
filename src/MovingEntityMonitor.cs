/*
 * Detects motion by comparing the transform's position and facing each frame with those recorded
 * on the previous frame, playing a step sound, a particle effect and a water effect when motion
 * starts and stopping the particles when it ends. Motion still counts for a short idle window
 * after the last real change. Other components can also flag movement in advance through
 * IsGoingToMove or logically through LogicalMovingState.
 */
using UnityEngine;

public class MovingEntityMonitor : MonoBehaviour, LevelController.ILevelEntity
{
    protected Vector3 m_PrevPosition;
    protected Vector3 m_PrevForward;
    protected bool m_IsMoving;
    protected bool m_IsGoingToMove;
    protected bool m_LogicalMovingState;
    protected float m_IdleTimeSinceLastMoving;

	[Tooltip("The FX that will be played when start to move.")]
	[SerializeField]
	private ParticleSystem m_OnMoveFX;

	[SerializeField]
	[Tooltip("The sound player used to play the moving sound on different surface (step sound is used).")]
	private AnimEventSoundPlayer m_MovingSoundPlayer;

    [SerializeField]
    [Tooltip("How long this entity doesn't move is considered idle")]
    protected float m_HowLongConsideredToBeIdle = 0.3f;

    public bool IsMoving
    {
        // Any one of the three flags is enough, so a logical flag keeps this true while the
        // transform is still.
        get { return m_IsMoving || m_IsGoingToMove || m_LogicalMovingState; }
    }

    public bool IsGoingToMove
    {
        get { return m_IsGoingToMove; }
        set { m_IsGoingToMove = value; }
    }

    public bool LogicalMovingState
    {
        get { return m_LogicalMovingState; }
        set { m_LogicalMovingState = value; }
    }

    void Update()
    {
        m_IdleTimeSinceLastMoving += Time.deltaTime;
        bool isCurrentlyMoving = IsCurrentlyMoving();
        if (!m_IsMoving && isCurrentlyMoving)
        {
            PlayFXForStartingMove();
        }
        else if (m_IsMoving && !isCurrentlyMoving)
        {
            StopFXForBecomingIdle();
        }
        m_IsMoving = isCurrentlyMoving;

        // The advance flag clears itself once real motion is seen, so it only covers the gap
        // before the transform changes.
        if (m_IsGoingToMove && m_IsMoving)
        {
            m_IsGoingToMove = false;
        }

        // Recording after the comparison makes the next frame compare against this frame's
        // transform.
        RecordCurrentState();
    }
    
	private void PlayFXForStartingMove()
	{
		if (m_MovingSoundPlayer != null)
		{
			m_MovingSoundPlayer.OnStepSound();
		}

		if (m_OnMoveFX != null)
		{
			m_OnMoveFX.Play();
		}

		MonoSingleton<WaterEffectManager>.Instance.TriggerWaterEffect(transform.position, 0.5f);
	}

	private void StopFXForBecomingIdle()
	{
		if (m_OnMoveFX != null)
		{
			m_OnMoveFX.Stop(true, ParticleSystemStopBehavior.StopEmitting);
		}
	}

    protected void RecordCurrentState()
    {
        m_PrevPosition = transform.position;
        m_PrevForward = transform.forward;
    }

    protected bool IsCurrentlyMoving()
    {
        bool CurrentlyMoving = !MathHelper.AreAlmostEqual(m_PrevPosition, transform.position, 0.001f);
        CurrentlyMoving |= Mathf.Abs(Vector3.Angle(transform.forward, m_PrevForward)) > 2.0f;
        //Handle idle management
        if (CurrentlyMoving)
        {
            m_IdleTimeSinceLastMoving = 0.0f;
        }
        else
        {
            // With the default 0.3, a block that stops still reports moving until the accumulated
            // deltaTime reaches 0.3 seconds.
            CurrentlyMoving = (m_IdleTimeSinceLastMoving < m_HowLongConsideredToBeIdle);
        }
        return CurrentlyMoving;
    }

    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        return null;
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        m_IsMoving = false;
        m_IsGoingToMove = false;
        // A full idle timer makes the next still frame read as idle at once, because the check is
        // strictly less than.
        m_IdleTimeSinceLastMoving = m_HowLongConsideredToBeIdle;
        
		if (m_OnMoveFX != null)
		{
			m_OnMoveFX.Stop();
		}
    }

    //avoid "moving" to be true at the first frame
    private void OnLevelEntitiesStateDataLoaded(bool isCurrentSection)
    {
        // The post-load transform becomes the baseline, so the jump made by loading is not seen as
        // movement.
        RecordCurrentState();
    }
}
