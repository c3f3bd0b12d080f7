/*
 * One segment of a laser chain. Shoot walks the navigation grid cell by cell from a start cube,
 * registering each path cell with LaserManager and killing entities there. The walk stops at a
 * wall, a laser blocker or a manipulator, where ShootNextBeam spawns the following segment from
 * the owning LaserSource. Update then grows the visible line and collider toward a raycast end
 * point. On arrival it sends BeamArrived to the hit collider and either starts the next segment or
 * reports the owner's shot finished, while the static pair batches re-shooting of beams that cross
 * changed cells.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VolumetricLines;

public class LaserBeam : MonoBehaviour
{
	public delegate void LaserBeamDelegate( LaserBeam laserBeam );

	[SerializeField][Tooltip("The speed of laser beam")]
	protected float m_Speed = 20f;

	[SerializeField][Tooltip("The base width for a power level of 1")]
	protected float m_BaseWidth = 2f;

	/// <summary>
	/// Also bounds the raycast in GetEndPosition, where the ray is this count times
	/// GlobalParameters.CubeSize long.
	/// </summary>
	[SerializeField][Tooltip("Beam stops spreading when this number of cubes were searched")]
	int m_CubeSearchIterateCount = 32;

	[SerializeField]
	[Header("Laser")]
	[Tooltip( "Color of this object according to the required power level" )]
	protected Gradient m_LaserPowerLevelColorRamp = null;

	[SerializeField]
	[Tooltip( "The FX (VFX and/or Sound) played, when the laser touches an ennemy." )]
	protected GameObject m_AttackFX = null;

	protected LaserSource m_OwnerLaserSource = null;
	protected Vector3 m_StartWorldPos = Vector3.zero;
	protected Vector3 m_EndGridPos = Vector3.zero;
	protected Vector3 m_Direction = Vector3.zero;
	protected NavigationCube m_StartCube = null;
	protected LaserBeam m_NextBeam = null;
	/// <summary>
	/// The manipulator this segment leaves from; Update freezes the segment while it reports
	/// CanReflect as false.
	/// </summary>
	protected LaserManipulator m_MirrorOrCrystal = null;
	protected BoxCollider m_Collider = null;
	protected VolumetricLineBehavior m_Line = null;

	int m_PowerLevel = 1;
	/// <summary>
	/// m_IsShooting means the segment is still growing toward its end. m_IsShootingStarted gates
	/// Update entirely, so a segment created with forceShoot false sits idle until the previous
	/// segment arrives.
	/// </summary>
	protected bool m_IsShooting = true;
	protected bool m_IsShootingStarted = false;
	public LaserBeamDelegate m_OnDisable;
	public LaserBeamDelegate m_OnPowerLevelChanged;


	public LaserSource OwnerLaserSource
	{
		get { return m_OwnerLaserSource; }
	}

	public Color LaserColor
	{
		get
		{
			int maxPowerLevel = MonoSingleton<GlobalParameters>.Instance.LaserMaxPowerLevel;
			int powerLevel = Mathf.Clamp( PowerLevel, 0, maxPowerLevel );
			// Maps power 1..max onto the ramp 0..1: with a max of 4, power 3 samples 2/3, and
			// powers above the max are clamped to it.
			return m_LaserPowerLevelColorRamp.Evaluate( (float)( powerLevel - 1 ) / (float)( maxPowerLevel - 1 ) );
		}
	}

	public int PowerLevel
	{
		get { return m_PowerLevel; }
		set
		{
			bool powerLevelChanged = m_PowerLevel != value;
			m_PowerLevel = value;
			if( powerLevelChanged && m_OnPowerLevelChanged != null )
			{
				m_OnPowerLevelChanged( this );
			}

			// Temp - trying to display inner, invalid path lasers
			var line = GetComponentInChildren<VolumetricLineBehavior>();
			line.LineColor = LaserColor;
		}
	}

	public Vector3 StartWorldPosition
	{
		get { return m_StartWorldPos; }
	}

	public float Scale
	{
		get { return m_Collider.size.z; }
	}

	public Vector3 Direction
	{
		get { return m_Direction; }
	}

	void Start()
	{
		m_Collider = GetComponent<BoxCollider>();
		AdjustScale( 0 );
	}

	void Update()
	{
		if( m_MirrorOrCrystal != null && !m_MirrorOrCrystal.CanReflect )
		{
			return;
		}

		if( !m_IsShootingStarted )
		{
			return;
		}

		Collider collidedCollider = null;
		// The end is the position of the first blocking collider's transform, not the ray's hit
		// point.
		Vector3 endPos = GetEndPosition( m_StartWorldPos, m_Direction, out collidedCollider );
		float scaleZ = GetScale( m_StartWorldPos, endPos );

		// After arrival the length snaps to the target every frame, so it follows obstacles that
		// move or vanish.
		if( !m_IsShooting )
		{
			AdjustScale( scaleZ );
			return;
		}

		bool isEnlarging = Scale < scaleZ;
		if( ( isEnlarging && Scale < scaleZ )
			|| ( !isEnlarging && Scale > scaleZ ) )
		{
			// Growth is m_Speed per second, capped at the target: a speed of 20 over a 0.05 s
			// frame adds 1 unit. When the target is shorter, Min picks the target, so shrinking
			// happens in a single frame.
			float newZ = Mathf.Min( Scale + m_Speed * Time.deltaTime, scaleZ );
			AdjustScale( newZ );
		}
		else if( ( isEnlarging && Scale > scaleZ + 0.1f )
				 || ( !isEnlarging && Scale < scaleZ - 0.1f ) )
		{
			AdjustScale( scaleZ );
		}

		// Arrival runs once per shot because m_IsShooting is cleared here.
		if( Mathf.Approximately( Scale, scaleZ ) )
		{
			AdjustScale( scaleZ );

			if( collidedCollider != null )
			{
				collidedCollider.SendMessage( "BeamArrived", this, SendMessageOptions.DontRequireReceiver );
			}
			m_IsShooting = false;

			// Next beam
			if( m_NextBeam != null )
			{
				// Segments light up one after another: the next one starts growing only when this
				// one arrives.
				m_NextBeam.m_IsShooting = true;
				m_NextBeam.m_IsShootingStarted = true;
			}
			else if( OwnerLaserSource != null )
			{
				// This is the last segment of the chain, so the owner's shot is complete.
				OwnerLaserSource.EndInnerTurn();
				OwnerLaserSource.HasReachedTarget = true;
			}
		}
	}

	public void UpdateAndKill()
	{
		// Re-shoots in place with continueShoot, so the chain after this segment is kept rather
		// than reset. The attack FX is hidden first.
		ResetAttackFX();
		gameObject.SetActive( false );
		gameObject.SetActive( true );
		Shoot( true );
	}

	void OnTriggerEnter( Collider another )
	{
		if( m_OwnerLaserSource != null && m_OwnerLaserSource.IsLethal == false )
		{
			return;
		}

		FightAndDeathSkill laserTarget = another.GetComponent<FightAndDeathSkill>();
		if( laserTarget != null )
		{
			bool isInvincibleToLaser = laserTarget.CanBeKilledByAnotherEntity( FightAndDeathSkill.UnitType.LASER ) == false;
			// Only targets that were alive at the start of the turn are killed.
			bool wasAlive = laserTarget.WasAliveAtTheBeginingOfTurn;
			if( isInvincibleToLaser == false && wasAlive )
			{
				// During the inner or turn-end phase the kill is immediate. Otherwise the
				// action-phase kill is used, and after 0.5 s the coroutine frees the owner's
				// platform, but only if the shot has reached its target by then.
				if( MonoSingleton<TurnManager>.Instance.IsInnerPhase || MonoSingleton<TurnManager>.Instance.IsTurnEndPhase )
				{
					laserTarget.OnKillMeImmediatelyEvent( FightAndDeathSkill.DeathType.KILLED_BY_LASER, m_OwnerLaserSource.gameObject );
				}
				else
				{
					laserTarget.OnKillMeImmediatelyActionPhase( FightAndDeathSkill.DeathType.KILLED_BY_LASER, m_OwnerLaserSource.gameObject );
					StartCoroutine( WaitForSomeTimeAndLetPlatformMove( 0.5f ) );
				}


				if( laserTarget.IsAlive == false && laserTarget.WasAliveAtTheBeginingOfTurn
					&& m_AttackFX != null )
				{
					m_AttackFX.transform.position = new Vector3(
						another.transform.position.x,
						this.transform.position.y,
						another.transform.position.z );
					m_AttackFX.SetActive( true );
				}
			}
		}
	}

	IEnumerator WaitForSomeTimeAndLetPlatformMove( float sec )
	{
		yield return new WaitForSeconds( sec );

		if( m_OwnerLaserSource.HasReachedTarget )
		{
			m_OwnerLaserSource.PlatformCanMove = true;
		}
		yield return null;
	}

	public void Shoot( bool continueShoot = false )
	{
		Shoot( m_OwnerLaserSource, m_StartCube, m_StartWorldPos,
				Mirror.AdjustDirection( transform.forward, true, false ),
				continueShoot );
	}

	public LaserBeam ShootNextBeam( NavigationCube nextBeamStartCube, Vector3 nextBeamDirection,
		LaserManipulator mirrorOrCrystal, bool forceShoot = false, bool continueShoot = false )
	{
		// With continueShoot, an existing next segment is re-shot instead of spawning a new one.
		if( continueShoot && m_NextBeam )
		{
			m_NextBeam.Shoot( continueShoot );
			return m_NextBeam;
		}

		LaserBeam nextLaserBeam = null;
		// Spawn the next beam
		nextLaserBeam = m_OwnerLaserSource.GenerateLaserBeam();
		// The new segment starts one UP step above the manipulator's cube, at the owner's gunpoint
		// height.
		Vector3 nextGridPos = nextBeamStartCube.GridPosition + NavigationCube.FACE_DIRECTIONS[ NavigationCube.Direction.UP ];
		Vector3 nextWorldPos = NavigationCube.ConvertGridPositionToWorld( nextGridPos );
		nextWorldPos.y = m_OwnerLaserSource.GunpointHeight;
		// This call may itself reach another manipulator and call ShootNextBeam, so the whole
		// chain is built synchronously.
		nextLaserBeam.Shoot( m_OwnerLaserSource, nextBeamStartCube, nextWorldPos, nextBeamDirection, continueShoot );				

		int outputPowerLevel = mirrorOrCrystal.GetOutputPowerLevel( this );
		// Power falls back to 1 when the manipulator reports 0, as a crystal with no inputs does.
		nextLaserBeam.PowerLevel = outputPowerLevel > 0 ? outputPowerLevel : 1;

		m_NextBeam = nextLaserBeam;
		m_NextBeam.m_MirrorOrCrystal = mirrorOrCrystal;
		// These flags are set after Shoot, which turns them on, so a non-forced segment waits for
		// its predecessor's arrival.
		m_NextBeam.m_IsShooting = forceShoot;
		m_NextBeam.AdjustScale( 0 );
		m_NextBeam.m_IsShootingStarted = forceShoot;

		return m_NextBeam;
	}

	public void Shoot( LaserSource laserSource, NavigationCube cube, Vector3 startPos, Vector3 dir, bool continueShoot = false )
	{
		// A fresh shot first clears the owner's beams from this segment onward and then this
		// segment's own state; Reset raises m_OnDisable.
		if( !continueShoot )
		{
			laserSource.ResetFromOneBeam( this, true );
			Reset();
		}

		m_OwnerLaserSource = laserSource;
		m_StartWorldPos = startPos;
		m_StartCube = cube;
		m_Direction = dir.normalized;

		// The beam has the full length in order to fulfill the gap when going forward
		Vector3 currentGridPos = cube.GridPosition;
		Vector3 nextGridPos = currentGridPos + NavigationCube.FACE_DIRECTIONS[ NavigationCube.Direction.UP ];
		NavigationCube nextBeamNav = null;
		NavigationCube nextBeamNavForDir = null;

		dir.Normalize();
		for( int i = 0; i < m_CubeSearchIterateCount; i++ )
		{
			NavigationCube.Direction dirStep = NavigationCube.GetDirectionFromVector( dir );
			currentGridPos += NavigationCube.FACE_DIRECTIONS[ dirStep ];
			nextGridPos = currentGridPos + NavigationCube.FACE_DIRECTIONS[ NavigationCube.Direction.UP ];
			nextBeamNav = NavigationCube.GetCubeByGridPosition( nextGridPos );
			nextBeamNavForDir = NavigationCube.GetCubeByGridPosition( currentGridPos );
			Singleton<LaserManager>.Instance.AddLaserPathPosition( this, nextGridPos );

			m_EndGridPos = nextGridPos;

			// A grid-aligned cube occupying the beam's cell stops the walk before any kill or
			// manipulator check there, though that cell is already registered.
			if( nextBeamNav != null && nextBeamNav.PositionUsedByLinkDetection == NavigationCube.SnapPositionToGrid( nextBeamNav.PositionUsedByLinkDetection ) )
			{
				// The beam goes forward and the next beam starts on the same grid as the current beam
				break;
			}

			DoKill( nextGridPos );

			if( nextBeamNavForDir != null )
			{
				NavigationCube.Face nextNavFace = new NavigationCube.Face( nextBeamNavForDir, NavigationCube.Direction.UP );
				LaserManipulator mirrorOrCrystal = nextNavFace.GetFirstEntityComponentOnFace<LaserManipulator>();
				BlockingEntity blockingEntity = nextNavFace.GetFirstEntityComponentOnFace<BlockingEntity>();

				if( mirrorOrCrystal != null )
				{
					if( continueShoot && m_NextBeam != null )
					{
						// Don't re-calculate the next beam
						break;
					}

					Vector3 newDirection = mirrorOrCrystal.GetFacingDirection( dir );
					// A zero direction, as ConvergenceCrystal returns, cuts the chain at this
					// cell.
					if( newDirection == Vector3.zero )
					{
						m_OwnerLaserSource.ResetFromOneBeam( this, true );
					}
					else
					{
						ShootNextBeam( nextBeamNavForDir, newDirection, mirrorOrCrystal, false, continueShoot );
					}
					break;
				}
				else if( blockingEntity != null && blockingEntity.IsBlockingLaser( dir ) )
				{
					m_OwnerLaserSource.ResetFromOneBeam( this, true );
					break;
				}
			}
		}

		transform.position = startPos;
		transform.parent = m_OwnerLaserSource.transform;
		AdjustRotation( dir );
		m_IsShooting = true;
		m_IsShootingStarted = true;
		m_OwnerLaserSource.HasReachedTarget = false;
	}

	public void Reset()
	{
		LaserBeam deletedBeam = this;

		AdjustScale( 0 );
		m_IsShooting = true;
		m_IsShootingStarted = false;
		transform.rotation = Quaternion.identity;
		transform.parent = null;
		m_OwnerLaserSource = null;
		m_StartWorldPos = Vector3.zero;
		m_EndGridPos = Vector3.zero;
		m_StartCube = null;
		m_NextBeam = null;
		m_MirrorOrCrystal = null;
		Singleton<LaserManager>.Instance.RemoveLaserBeam( this );

		ResetAttackFX();

		// Raised last, after the path is unregistered and all links are cleared.
		if( m_OnDisable != null )
		{
			m_OnDisable( deletedBeam );
		}
	}

	void ResetAttackFX()
	{
		if( m_AttackFX != null )
		{
			m_AttackFX.transform.localPosition = Vector3.zero;
			m_AttackFX.SetActive( false );
		}
	}

	Vector3 GetEndPosition( Vector3 startPos, Vector3 dir, out Collider collidedCollider )
	{
		Ray ray = new Ray( startPos, dir );
		float defaultLength = m_CubeSearchIterateCount * GlobalParameters.CubeSize;
		// Hits are sorted nearest first, so the first navigation cube or laser-blocking entity
		// wins; other colliders are passed through.
		var hits = Physics.RaycastAll( ray, defaultLength ).OrderBy( arg => arg.distance );

		foreach( var hit in hits )
		{
			// The hit the first collider which is
			// a navigation cube or a blocking entity
			BlockingEntity blockingEntity = hit.transform.GetComponent<BlockingEntity>();
			bool isBlockingEntity = blockingEntity != null && blockingEntity.IsBlockingLaser( dir );
			bool isNavCube = hit.transform.GetComponent<NavigationCube>() != null;
			if( !isBlockingEntity && !isNavCube )
			{
				continue;
			}

			if( hit.collider )
			{
				collidedCollider = hit.collider;
				return collidedCollider.transform.position;
			}
		}

		collidedCollider = null;
		// With no qualifying hit, the end lies at the full search length along dir.
		Vector3 defaultEndPos = startPos + ( dir.normalized * defaultLength );
		return defaultEndPos;
	}

	void AdjustRotation( Vector3 dir )
	{
		// reset its rotation to the default using the forward direction toward the new direction
		Quaternion rot = Quaternion.FromToRotation( transform.forward, dir );
		// The rotation is relative: the turn from the current forward to dir is appended to the
		// current rotation.
		transform.rotation *= rot;
	}

	float GetScale( Vector3 startWorldPos, Vector3 endWorldPos )
	{
		return Vector3.Distance( startWorldPos, endWorldPos );
	}

	void AdjustScale( float scaleZ )
	{
		// move to the middle of the end and start positions
		BoxCollider col = transform.GetComponent<BoxCollider>();
		Vector3 center = Vector3.zero;
		// The collider extends forward from the local origin: a length of 6 gives center z 3 and
		// size z 6.
		center.z = scaleZ / 2.0f;
		col.center = center;
		// set scale to be along two points
		col.size = new Vector3( col.size.x, col.size.y, scaleZ );

		VolumetricLineBehavior volumetricLine = transform.GetComponentInChildren<VolumetricLineBehavior>();
		// Width grows with power: a base width of 2 and power 3 give a width of 6.
		volumetricLine.LineWidth = PowerLevel * m_BaseWidth;
		volumetricLine.EndPos = Vector3.forward * scaleZ;

		MeshRenderer lineMeshRenderer = volumetricLine.GetComponent<MeshRenderer>();
		lineMeshRenderer.enabled = scaleZ != 0;
	}

	static List<LaserBeam> m_LaserBeamNeededToUpdate = new List<LaserBeam>();
	/// <summary>
	/// Collects beams crossing changed cells until UpdateAllLaserBeams re-shoots them. A beam that
	/// crosses two collected cells is listed, and re-shot, twice.
	/// </summary>
	public static void UpdateLaserBeamFromGridPos( Vector3 gridPos )
	{
		List<LaserBeam> l = Singleton<LaserManager>.Instance.GetLaserBeamListAtPosition( gridPos );
		m_LaserBeamNeededToUpdate.AddRange( l.AsEnumerable() );
	}

	public static void UpdateAllLaserBeams()
	{
		foreach( var l in m_LaserBeamNeededToUpdate )
		{
			l.Shoot();
		}
		m_LaserBeamNeededToUpdate.Clear();
	}

	public bool HasForChild( LaserBeam laser )
	{
		LaserBeam lb = this;
		while( lb.m_NextBeam != null )
		{
			lb = lb.m_NextBeam;
			if( lb == laser )
			{
				return true;
			}
		}
		return false;
	}

	void DoKill( Vector3 gridPos )
	{
		if( m_OwnerLaserSource != null && m_OwnerLaserSource.IsLethal == false )
		{
			return;
		}

		List<GameObject> objs = NavigationCube.GetEntitiesInsideCubeSpace( gridPos );
		foreach( var o in objs )
		{
			FightAndDeathSkill skill = o.GetComponent<FightAndDeathSkill>();
			if( skill != null )
			{
				// Each entity with a FightAndDeathSkill in the cell decides for itself, given the
				// face it stands on.
				skill.CheckIfInsideLethalLaserBeam( NavigationCube.GetCubeFaceOwningEntity( o ) );
			}
		}
	}
}
