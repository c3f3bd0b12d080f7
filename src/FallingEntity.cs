using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

// Falling Entity allow object to show slightly laggy falling motion.
// It can also provide falling event additionally if you need.
public class FallingEntity : MonoBehaviour, LevelController.ILevelEntity
{
	public delegate void FallDelegate(bool hasFallenToBottom);

	[SerializeField]
	[Tooltip("Gravity acceleration speed g")]
	protected float m_GravityG = 9.8f; // The gravity

	[Tooltip("The sound player used to play the drop landing sound (step sound is used).")]
	[SerializeField]
	AnimEventSoundPlayer m_DropLandingSoundPlayer;

	protected float m_Speed = 0; // The accumulated speed

	protected bool m_IsFalling = false; // Falling flag
	public bool IsFalling
	{
		get { return m_IsFalling; }
	}

	protected bool m_ShouldFallToBottom = false;
	private MovingEntityMonitor m_OptionnalMovingMonitor;

	// Remember start & end position, used for interpolating the motion
	protected Vector3 m_StartPosition = Vector3.zero;
	protected NavigationCube.Face m_TargetFace = NavigationCube.Face.Empty;
	protected Vector3 m_TargetPosition = Vector3.zero;

	// Event Delegate
	protected FallDelegate m_OnFallingEnd;
	// Awake
	void Awake()
	{
		m_OptionnalMovingMonitor = GetComponent<MovingEntityMonitor>();
	}
	
	// Update is called once per frame
	void Update ()
    {
		// Not Falling, omit
		if (!m_IsFalling) return;

		m_Speed += Time.deltaTime * m_GravityG;
		Vector3 normalPos = transform.position + m_Speed * Time.deltaTime * Vector3.down;
		// Falling to the bottom, or with no valid face, targets an absolute world position;
		// otherwise the target is relative to the top of the target face.
		Vector3 destination = m_ShouldFallToBottom || !m_TargetFace.IsValid ? m_TargetPosition : m_TargetFace.Cube.transform.position + NavigationCube.GetFaceOffsetInWorldPosition(NavigationCube.Direction.UP) + m_TargetPosition;

		// Horizontal progress follows vertical progress; with a 2 unit drop, after falling 0.5
		// units x and z are a quarter of the way across.
		float gravityPercent = Mathf.Clamp01(Mathf.Abs(m_StartPosition.y - normalPos.y) / Mathf.Abs(m_StartPosition.y - destination.y));
		normalPos.x = Mathf.Lerp(m_StartPosition.x, destination.x, gravityPercent);
		normalPos.z = Mathf.Lerp(m_StartPosition.z, destination.z, gravityPercent);

		transform.position = normalPos;
		// Landing is detected by going below the destination, then snapped exactly onto it.
		if (transform.position.y < destination.y)
		{
			transform.position = destination;
            if (m_OnFallingEnd != null)
            {
                m_OnFallingEnd(m_ShouldFallToBottom);
            }
			if(m_DropLandingSoundPlayer != null)
			{
				m_DropLandingSoundPlayer.OnStepSound();
			}
			// State is cleared after the callbacks, so handlers still see IsFalling as true.
			Reset();
		}
	}

	void OnTriggerEnter(Collider other)
    {
		if (!IsFalling) return;

        WaterGate gate = other.GetComponent<WaterGate>();

		if (gate != null)
        {
			MonoSingleton<WaterEffectManager>.Instance.TriggerWaterEffect(transform.position - Vector3.up, 1.0f);
        }
    }

	// Register Event To Delegated
	public void RegisterFallingDelegates(FallDelegate OnFallingEnd)
	{
		if (OnFallingEnd != null)
		{
			m_OnFallingEnd += OnFallingEnd;
		}
	}

	// Unregister Event to Delegated
	public void UnRegisterFallingDelegates(FallDelegate OnFallingEnd)
	{
		if (m_OnFallingEnd != null)
		{
			m_OnFallingEnd -= OnFallingEnd;
		}
	}


	// Start falling using the destination face
	public void StartFallToFace(NavigationCube.Face destFace, Vector3 localPositionOnFace)
	{
		StartFall(destFace, localPositionOnFace, false);
	}
	public void StartFallToBottom()
	{
		Vector3 bottomPosition = transform.position;

		// Falling to the bottom targets the kill altitude straight below the current position.
		bottomPosition.y = MonoSingleton<GlobalParameters>.Instance.DieIfLowerThanThisAltitude;
		StartFall(NavigationCube.Face.Empty, bottomPosition, true);
		WarnMyFADSThatIWasBlownOutOfTheMap();
	}

	// The most general function
	protected void StartFall(NavigationCube.Face destFace, Vector3 destPosition, bool shouldFallToBottom)
	{
		// Sent before the already-falling check, so listeners are told even when a repeated fall
		// order is ignored.
		SendMessage("OnAboutToFall", SendMessageOptions.DontRequireReceiver);
		
		// Case: Already falling, no need to perform this order
		if (m_IsFalling)
		{
			return;
		}

		if (m_OptionnalMovingMonitor != null)
		{
			m_OptionnalMovingMonitor.IsGoingToMove = true;
		}

		// Check if it does not need to fall at all
		if (destFace.IsValid)
		{
			// Calculate the height on the face by calculating the offset to cube center position
			float destFaceHeight = (destFace.Cube.transform.position + NavigationCube.GetFaceOffsetInWorldPosition(NavigationCube.Direction.UP)).y + destPosition.y;
			// A target level with the current height within 0.001 ends the fall at once without
			// any movement.
			if (Mathf.Abs(destFaceHeight - transform.position.y) < 0.001f)
			{
                if (m_OnFallingEnd != null)
                {
                    m_OnFallingEnd(m_ShouldFallToBottom);
                }
                return;
			}
		}

		m_IsFalling = true;
		m_TargetFace = destFace;
		m_StartPosition = transform.position;
		m_TargetPosition = destPosition;
		m_ShouldFallToBottom = shouldFallToBottom;
	}

	protected void Reset()
	{
		m_Speed = 0;
		m_IsFalling = false;
		m_TargetFace = NavigationCube.Face.Empty;
		m_StartPosition = Vector3.zero;
		m_TargetPosition = Vector3.zero;
		m_ShouldFallToBottom = false;
	}

	// Sometimes we allow a entity blown from the top to the bottom and then it is dead.
	// But if it is not handled by any mechanism to call the FADS kill, we will invoke the call in here.
	protected void WarnMyFADSThatIWasBlownOutOfTheMap()
	{
		// Generally there should be only one FADS, so we send it to all for safety.
		IEnumerable<FightAndDeathSkill> skills = GetComponentsInChildren<FightAndDeathSkill>();
		foreach (var skill in skills)
		{
			if (skill != null)
			{
				skill.OnKillMeImmediatelyEvent(FightAndDeathSkill.DeathType.BLOWN_OUT_OF_MAP, null);
			}
		}
	}

    #region ILevelEntity Interface
    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
		// no save load behaviors, it won't save state data on its own by returning null
		return null;
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
		// Need to abort falling if there is any
		Reset();
	}
	#endregion
}
