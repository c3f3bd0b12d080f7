using UnityEngine;

/// <summary>
/// Lives on an entity's Animator object and, in OnAnimatorMove, moves and turns the entity (its
/// parent): by the animation's root motion, or toward a target position that is reached by the
/// end of a given animator state, after which the entity is free again (a moving support carries
/// it); and with the animation, toward the action direction, or toward the target position.
/// Animation states and events pick the modes; the entity scripts set the direction and the target.
/// </summary>
public class RootMovementController : MonoBehaviour
{
	/// <summary>
	/// Animation events cast ints to these values (OnRootTranslationMode): keep the order.
	/// </summary>
	public enum TranslationMode
	{
		USE_ANIM_TRANSLATION,
		MOVE_TO_TARGET_POSITION
	}

	/// <summary>
	/// Animation events cast ints to these values (OnRootRotationMode): keep the order.
	/// </summary>
	public enum RotationMode
	{
		USE_ANIM_ROTATION,
		ROTATE_TOWARD_ACTION_DIRECTION,
		ROTATE_TOWARD_TARGET_POSITION
	}

	/********************* Variables / Objects *********************/

	// Protected

	[SerializeField]
	[Tooltip("Degrees per second at which the entity turns toward its action direction or its target position.")]
	protected float m_TurnSpeed = 630.0f;

	// Runtime

	protected TranslationMode m_TranslationMode = TranslationMode.USE_ANIM_TRANSLATION;
	protected RotationMode m_RotationMode = RotationMode.USE_ANIM_ROTATION;
	protected Vector3 m_ActionDirection = Vector3.forward;

	/// <summary>
	/// In world space, or in the space of the entity's parent when m_IsTargetLocal is set, so a
	/// target taken on a moving support (a lift) moves with it.
	/// </summary>
	protected Vector3 m_TargetPosition;
	protected bool m_IsTargetLocal;

	/// <summary>
	/// Set once the target is reached: the entity is free again (a moving support carries it) until
	/// a new target is set.
	/// </summary>
	protected bool m_IsTargetReached;

	/********************* Getters & Setters *********************/

	public TranslationMode TranslationModeValue
	{
		get { return m_TranslationMode; }
		set { m_TranslationMode = value; }
	}

	public RotationMode RotationModeValue
	{
		get { return m_RotationMode; }
		set { m_RotationMode = value; }
	}

	public Vector3 ActionDirection
	{
		get { return m_ActionDirection; }
	}

	/// <summary>
	/// The target in world space.
	/// </summary>
	public Vector3 TargetPosition
	{
		get
		{
			Transform support = Entity.parent;
			return (m_IsTargetLocal && support != null) ? support.TransformPoint(m_TargetPosition) : m_TargetPosition;
		}
	}

	/// <summary>
	/// The entity moved and turned: the parent of the Animator's object.
	/// </summary>
	protected Transform Entity
	{
		get { return transform.parent != null ? transform.parent : transform; }
	}

	/********************* Methods *********************/

	private void Awake()
	{
		ResetAllParameters();
	}

	/// <summary>
	/// Back to the animation's own motion, with the target and direction on the entity's current
	/// pose.
	/// </summary>
	public void ResetAllParameters()
	{
		m_TranslationMode = TranslationMode.USE_ANIM_TRANSLATION;
		m_RotationMode = RotationMode.USE_ANIM_ROTATION;
		m_ActionDirection = Entity.forward;
		m_TargetPosition = Entity.position;
		m_IsTargetLocal = false;
		m_IsTargetReached = true;
	}

	public void SetMoveModes(TranslationMode translationMode, RotationMode rotationMode)
	{
		m_TranslationMode = translationMode;
		m_RotationMode = rotationMode;
	}

	/// <summary>
	/// forceUpdate: callers pass true when the new target replaces one already being reached. The
	/// move is recomputed every frame from the current pose, so a new target always takes over at
	/// once and both values behave the same here.
	/// animStateHash: the state by whose end the target must be reached (0: the current one).
	/// Callers set the target as they trigger that state, or from inside it, so the move is timed
	/// on the current state, which also keeps an entity from stalling when a hash names no state.
	/// isWorldPosition: false when targetPosition is in the space of the entity's parent.
	/// </summary>
	public void SetTargetDirectionAndPosition(Vector3 actionDirection, Vector3 targetPosition, bool forceUpdate = false, int animStateHash = 0, bool isWorldPosition = true)
	{
		m_ActionDirection = actionDirection;
		m_TargetPosition = targetPosition;
		m_IsTargetLocal = !isWorldPosition;
		m_IsTargetReached = false;
	}

	/// <summary>
	/// Called by the Animator after it has evaluated the frame; replaces the Animator's own root
	/// motion.
	/// </summary>
	private void OnAnimatorMove()
	{
		Animator animator = GetComponent<Animator>();
		Transform entity = Entity;
		float deltaTime = Time.deltaTime * animator.speed;

		if (m_TranslationMode == TranslationMode.USE_ANIM_TRANSLATION)
		{
			entity.position += animator.deltaPosition;
		}
		else if (!m_IsTargetReached)
		{
			Vector3 target = TargetPosition;
			entity.position = StepTowardTarget(entity.position, target, animator.GetCurrentAnimatorStateInfo(0), deltaTime);
			m_IsTargetReached = entity.position == target;
		}

		switch (m_RotationMode)
		{
			case RotationMode.USE_ANIM_ROTATION:
				entity.rotation = entity.rotation * animator.deltaRotation;
				break;
			case RotationMode.ROTATE_TOWARD_ACTION_DIRECTION:
				TurnToward(entity, m_ActionDirection, deltaTime);
				break;
			case RotationMode.ROTATE_TOWARD_TARGET_POSITION:
				if (!m_IsTargetReached)
				{
					TurnToward(entity, TargetPosition - entity.position, deltaTime);
				}
				break;
		}
	}

	/// <summary>
	/// Covers the share of the remaining way that this frame is of the time left in the state, so
	/// the target is reached exactly as the state (or the current loop of a looping state) ends.
	/// </summary>
	protected Vector3 StepTowardTarget(Vector3 position, Vector3 target, AnimatorStateInfo state, float deltaTime)
	{
		// The state's time already includes this frame, so the time left before it is this
		// frame plus what remains after it.
		float normalizedTime = state.loop ? state.normalizedTime - Mathf.Floor(state.normalizedTime) : state.normalizedTime;
		float timeLeft = Mathf.Max(0.0f, 1.0f - normalizedTime) * state.length + deltaTime;
		if (deltaTime >= timeLeft || timeLeft <= 0.0f)
		{
			return target;
		}
		return Vector3.Lerp(position, target, deltaTime / timeLeft);
	}

	/// <summary>
	/// Turns the entity about the vertical axis toward direction, at m_TurnSpeed. A direction with
	/// no horizontal part (a target reached) leaves it as it is.
	/// </summary>
	protected void TurnToward(Transform entity, Vector3 direction, float deltaTime)
	{
		direction.y = 0.0f;
		if (direction.sqrMagnitude < 1e-4f)
		{
			return;
		}
		Vector3 newForward = Vector3.RotateTowards(entity.forward, direction, m_TurnSpeed * Mathf.Deg2Rad * deltaTime, 0.0f);
		entity.rotation = Quaternion.LookRotation(newForward, Vector3.up);
	}
}
