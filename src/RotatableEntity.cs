using UnityEngine;


// The following requirements are to :
// - NavigationCubeConnector : Know when cube is selected
// - LaserMonitor : Update laser when plateform rotates

[RequireComponent(typeof(NavigationCubeConnector))]
[RequireComponent(typeof(LaserPathMonitor))]
[RequireComponent(typeof(EventListener))]
public class RotatableEntity : MonoBehaviour, ITapInteractable, LevelController.ILevelEntity
{
	[SerializeField]
	[Tooltip("Actor rotation speed in degrees per second.")]
	private float m_TurnSpeed = 90;

	// Helps designer for slider values, as we want to constrain this value :p
	[SerializeField]
	[Range(1, 3)]
	[Tooltip("Number of turns this entity will do when rotated.")]
	private int m_QuarterTurnCount = 1;

	[SerializeField]
	[Tooltip("Determines whether this entity will rotate clockwise or counter-clockwise.")]
	private bool m_DoesRotateClockwise = true;

	[SerializeField]
	[Tooltip("If this flag is set, the rotation direction will alternate every time it receive an event to rotate.")]
	private bool m_ToggleRotationDirectionEveryTime = true;

	private bool m_DoesRotateClockwiseCurrently = true;


	private int m_RotateCount;
	private float m_Angle;
	private float m_TargetAngle;
	private float m_InitialAngle;

	protected LaserPathMonitor m_LaserMonitor;

	private static RotatableEntity s_CurrentRotatingEntity = null;

	/// <summary>
	/// True while quarter turns remain to be played.
	/// </summary>
	public bool IsRotating
	{
		get { return m_RotateCount > 0; }
	}

	public float AbsoluteTargetAngle
	{
		get { return m_InitialAngle + m_TargetAngle; }
	}

	#region Monobehavior functions
	void Awake()
	{
		m_LaserMonitor = GetComponent<LaserPathMonitor>();

		m_InitialAngle = transform.eulerAngles.y;

		EventListener eventListener = GetComponent<EventListener>();
		if (eventListener != null)
			eventListener.Register(StartRotation, null);

		// This will force NavigationCubeConnector to revert to initial values when Load/Respawn
		// This is sort of a hack as Platform rotation will thus be reset on respawn
		// Should be used for rotation only (and other navigation related behavior like position/parenting and linking)
		GetComponent<NavigationCubeConnector>().WillResetMyTransformDuringLoading = true;
	}

	private void InitRotationValues()
	{
		m_RotateCount			= 0;
		m_Angle					= 0;
		m_TargetAngle			= 0;
		// Starts opposite when toggling, because StartRotation flips the direction before the first
		// turn.
		m_DoesRotateClockwiseCurrently = m_ToggleRotationDirectionEveryTime ? !m_DoesRotateClockwise : m_DoesRotateClockwise;
	}
	#endregion
	
	
	#region Interact function
	void Update()
	{
		if (m_RotateCount > 0)
		{
			// Clockwise adds to the angle and counter-clockwise subtracts, matching the sign of
			// the target steps.
			m_Angle += m_TurnSpeed * Time.deltaTime * (m_DoesRotateClockwiseCurrently ? 1 : -1);

			if (HasReachTarget())
			{
				// Snaps to the exact target so per-frame overshoot never builds up across
				// quarters.
				m_Angle = m_TargetAngle;
				m_RotateCount--;
				
				if (m_RotateCount > 0)
					AddAQuarterToTargetAngle();

				// Clears the tap lock after each quarter, so another tap can start while quarters
				// are still left.
				s_CurrentRotatingEntity = null;
			}

			transform.rotation = Quaternion.Euler(new Vector3(0, m_InitialAngle + m_Angle, 0));
		}
	}


	void StartRotation()
	{
		if (m_ToggleRotationDirectionEveryTime)
			m_DoesRotateClockwiseCurrently = !m_DoesRotateClockwiseCurrently;

		// Reversing mid-rotation plays back only the quarters already begun. Example: with 3
		// quarters and 2 remaining, 3 + 1 - 2 = 2 quarters go back.
		if (m_ToggleRotationDirectionEveryTime && (m_RotateCount != 0))
			m_RotateCount = m_QuarterTurnCount + 1 - m_RotateCount;
			
		else
			m_RotateCount = m_QuarterTurnCount;
			
		AddAQuarterToTargetAngle();
		
		m_LaserMonitor.UpdateLaser();
	}


	void AddAQuarterToTargetAngle()
	{
		if (m_DoesRotateClockwiseCurrently)
			m_TargetAngle += 90;
		
		else
			m_TargetAngle -= 90;
		
		// Keeps the target within one turn; m_Angle moves by the same amount so the gap between
		// them is kept.
		if (m_TargetAngle > 360)
		{
			m_TargetAngle -= 360;
			m_Angle		  -= 360;
		}

		else if (m_TargetAngle < -360)
		{
			m_TargetAngle += 360;
			m_Angle		  += 360;
		}
	}


	bool HasReachTarget()
	{
		if (m_DoesRotateClockwiseCurrently)
			return m_Angle > m_TargetAngle;

		else
			return m_Angle < m_TargetAngle;
	}

	public void OnTap()
	{
		// Only one tapped entity rotates at a time.
		if (s_CurrentRotatingEntity != null)
			return;

		s_CurrentRotatingEntity = this;
		StartRotation();
	}
	#endregion

#region ILevelEntity methods
	
	// ILevelEntity interface :

	public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
	{
		LevelController.StateData data = new LevelController.StateData();

		data.RecordTransformData("transform", transform);

		return data;
	}


	public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
	{
		stateData.ApplyToNativeTransform("transform", transform);

		// Angles are relative to m_InitialAngle, so they restart at zero after the transform is
		// restored.
		InitRotationValues();
	}
#endregion
}
