/*
 * Drives the companion character through a turn-based puzzle grid of navigation cubes: it mirrors
 * the player's moves along path links, reacts to wind, fights and dies through FightAndDeathSkill,
 * uses usable entities, hacks control panels, glides to distant faces and teleports. Every move
 * first updates the logical face with AddEntity, then sets a target direction and position on the
 * skin's RootMovementController and fires an Animator trigger. Coroutines and callbacks end each
 * turn step through FinishAction, FinishThink or FinishInnerTurn, which report back to
 * TurnManager. Turn callbacks are registered in LoadStateData, not in Awake. m_PendingUsableTarget
 * and m_PreventEarlyEndOfAction are shared gates that decide whether a new command is accepted and
 * whether an action may end early.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Unity adds these four components automatically, so Awake reads them with GetComponent and no
/// null checks.
/// </summary>
[RequireComponent(typeof(FightAndDeathSkill), typeof(MoveableByWind))]
[RequireComponent(typeof(NavigationCubeConnector))]
[RequireComponent(typeof(MovingEntityMonitor))]
public class CompanionEntity : MonoBehaviour, LevelController.ILevelEntity
{
	#region Constants

	/* Animation states */
	public static readonly int IDLE_HASH 			= Animator.StringToHash("Idle");
	public static readonly int IDLE_LONG_HASH 		= Animator.StringToHash("Idle Long");
	public static readonly int STAY_HASH 			= Animator.StringToHash("Stay");
	public static readonly int RUN_HASH 			= Animator.StringToHash("Run");
	public static readonly int CLIMB_UP_HASH 		= Animator.StringToHash("Climb Up");
	public static readonly int CLIMB_DOWN_HASH 		= Animator.StringToHash("Climb Down");
	public static readonly int CLIMB_LEFT_HASH 		= Animator.StringToHash("Climb Left");
	public static readonly int CLIMB_RIGHT_HASH 	= Animator.StringToHash("Climb Right");
	public static readonly int CLIMB_EXIT_HASH 		= Animator.StringToHash("Climb Exit");
	public static readonly int JUMP_HASH 			= Animator.StringToHash("Jump");
	public static readonly int PICK_UP_MC_HASH 		= Animator.StringToHash("Pick Up MC");
	public static readonly int GLIDE_HASH 			= Animator.StringToHash("Glide");
	public static readonly int DROP_OFF_MC_HASH 	= Animator.StringToHash("Drop Off MC");
	public static readonly int PICKUP_HASH 			= Animator.StringToHash("Pickup");
	public static readonly int HACK_START_HASH 		= Animator.StringToHash("Hack (Start)");	
	public static readonly int ATTACK_HASH 			= Animator.StringToHash("Attack");	
	public static readonly int HIT_HASH 			= Animator.StringToHash("Hit");
	public static readonly int HIT_TYPE_HASH		= Animator.StringToHash("HitType");
	public static readonly int DIE_HASH				= Animator.StringToHash("Die");
	public static readonly int RESPAWN_HASH			= Animator.StringToHash("Respawn");
	public static readonly int PUSHED_BY_WIND_HASH	= Animator.StringToHash("Pushed by Wind");
	public static readonly int TELEPORT_HASH		= Animator.StringToHash("Teleport");
	public static readonly int STUCK_HASH			= Animator.StringToHash("Stuck");
	public static readonly int BOUNCE_BACK_HASH		= Animator.StringToHash("Bounce Back");
	public static readonly int CHARGE_HASH			= Animator.StringToHash("Charge");
	public static readonly int ABILITY_HASH			= Animator.StringToHash("Ability");
	public static readonly int ABILITY_TYPE_HASH	= Animator.StringToHash("AbilityType");
	public static readonly int CRAFT_HASH			= Animator.StringToHash("Craft");

	#endregion //Constants

	#region Enumerations
	/// <summary>
	/// FOLLOW is the first member, so a new component starts in FOLLOW. In WAIT, FollowPlayerLink
	/// ends the action without moving, and OnTurnAction ends it unless wind blows the companion.
	/// LoadStateData switches WAIT back to FOLLOW.
	/// </summary>
	public enum ModeType
	{
		FOLLOW,
		WAIT
	}
	#endregion //Enumerations

	#region Serialized fields
	[SerializeField]
	[Tooltip("VFX triggered whenever an ability is used.")]
	private ParticleSystem m_UseAbilityFx = null;

	[SerializeField]
	[Tooltip("Bullet VFX used for the void shoot. Will be shot at the target of the shoot.")]
	private VoidShootBullet m_VoidShootBullet = null;

	[SerializeField]
	[Tooltip("GameObjects used to show the charged elements.")]
	private StringParticleSystemDictionary m_ChargedElementParticleSystems = new StringParticleSystemDictionary() 
	{
		{ "void", null },
		{ "water", null },
		{ "fire", null },
		{ "wind", null },
		{ "earth", null }
	};

	[SerializeField]
	[Tooltip("Specific ability VFX triggered whenever an ability is used.")]
	private AbilityParticleSystemDictionary m_AbilityVFX = new AbilityParticleSystemDictionary()
	{
		{ CompanionAbilityController.Element.FIRE, null },
		{ CompanionAbilityController.Element.WATER, null },
		{ CompanionAbilityController.Element.EARTH, null },
		{ CompanionAbilityController.Element.VOID, null }
	};

	[SerializeField]
	[Tooltip("Specific VFX to trigger at each Glide step")]
	private IntParticleSystemDictionary m_GlideVFX = new IntParticleSystemDictionary() 
	{
		{ 0, null },
		{ 1, null },
		{ 2, null }
	};
	#endregion //Serialized fields

	#region Public properties
	/// <summary>
	/// The scene search runs on each access while the cache is null, and its result is kept in the
	/// static field. A hidden companion stays cached but is reported as null, so callers treat it
	/// as absent. OnDestroy clears the cache.
	/// </summary>
	public static CompanionEntity OptionnalInstance
	{
		get
		{
			if(m_OptionnalInstance == null)
			{
				m_OptionnalInstance = FindObjectOfType<CompanionEntity>();
			}

			if(m_OptionnalInstance != null && m_OptionnalInstance.IsHiddenDuringGameplay)
			{
				return null;
			}
			else
			{
				return m_OptionnalInstance;
			}
		}
	}

	public Animator SkinAnimator
	{
		get
		{
			// Returns null only when there is no SkinController. Most callers in this class
			// dereference the result directly.
			return m_SkinController != null ? m_SkinController.CurrentSkin.Animator : null;
		}
	}

	public MoveableByWind MoveByWind
	{
		get
		{
			return m_MoveByWind;
		}
	}

	/// <summary>
	/// Looks up DialogCharacter on every access. Without that component the companion counts as
	/// visible.
	/// </summary>
	public bool IsHiddenDuringGameplay
	{
		get
		{
			DialogCharacter dialogCharacter = GetComponent<DialogCharacter>();
			return dialogCharacter != null && dialogCharacter.HideDuringGameplay;
		}
	}
	#endregion //Public properties

	#region Private attributes
	private static CompanionEntity m_OptionnalInstance = null;

	/// <summary>
	/// Saved and restored with the state data, and cleared when the death animation starts.
	/// </summary>
	private bool m_HasBeenCalled = false;
	private ModeType m_Mode;
	private PlayerController m_PlayerController;
	private PlayerEntity m_PlayerEntity;
	/// <summary>
	/// Set by CommandUse only when the usable accepts the companion. It is consumed by OnUseUsable
	/// and cleared by ResetPendingUsable. While it is set, IsReadyForNextAction is false and
	/// OnInnerTurn does not report the inner turn finished.
	/// </summary>
	private UsableEntity m_PendingUsableTarget;
	private ControlPanel m_ControlPanel;
	/// <summary>
	/// Set during the think phase when the player's move goes against the wind. OnTurnAction ends
	/// the action once the companion is idle, and OnTurnThink clears the flag each turn.
	/// </summary>
	private bool m_IsMoveAgainstWind = false;

	private RootMovementController m_RootMovementController;
	private FightAndDeathSkill m_FightAndDeathSkill;
	private MoveableByWind m_MoveByWind;
	private SkinController m_SkinController;
	private MovingEntityMonitor m_MovingMonitor;
	
	/// <summary>
	/// Recorded in FinishThink before wind evaluation, and restored in FinishAction when the wind
	/// state says the blow will start from the reached position.
	/// </summary>
	private Transform m_ParentBeforeBeingBlown;
	
	/// <summary>
	/// Handle to the single StartMoveAnim coroutine that may drive movement. FollowPlayerLink stops
	/// the old one before starting a new one. The handle is nulled when the coroutine ends and when
	/// state is loaded.
	/// </summary>
	private Coroutine m_MoveCoroutine = null;
	/// <summary>
	/// True only while StartMoveAnim waits for the player to finish a push. OnPlayerDeath reads it
	/// to treat a laser death in that window as a shared death.
	/// </summary>
	private bool m_IsWaitingWhilePlayerIsPushing = false;
	/// <summary>
	/// This and the next two flags are set by the Notify methods and read-and-cleared by the
	/// matching properties, so one notification releases exactly one wait.
	/// </summary>
	private bool m_HasPlayerFinishedPushing = false;
	private bool m_HasPlayerFinishedPulling = false;
	private bool m_HasPlayerFinishedClimbing = false;

	/// <summary>
	/// Set by KeyAdded, OnPickup and CommandPrepareToTeleport. Cleared by FinishAction,
	/// ResetPendingUsable and the end of the teleport coroutine. While set, FinishActionIfYouCan
	/// does nothing and no new command is accepted.
	/// </summary>
	private bool m_PreventEarlyEndOfAction;

	/// <summary>
	/// Set when the death animation completes, and cleared on every state load.
	/// </summary>
	private bool m_IsReadyToRestart = false;
	#endregion //Private attributes

	#region Unity methods
	/// <summary>
	/// AdoptCurrentSkin runs before CurrentSkin is read, because the root movement controller is
	/// taken from the adopted skin. The fight and wind delegates registered here are how this class
	/// learns about attacks, deaths and wind blows.
	/// </summary>
	private void Awake()
	{
		m_SkinController = GetComponent<SkinController>();
		m_SkinController.AdoptCurrentSkin();

		m_RootMovementController = m_SkinController.CurrentSkin.RootMovementController;

		m_FightAndDeathSkill = GetComponent<FightAndDeathSkill>();
		m_FightAndDeathSkill.RegisterAttackingDelegate(OnPlayAttackAnim);
		m_FightAndDeathSkill.RegisterDyingDelegate(OnPlayDieAnim);

		m_MoveByWind = GetComponent<MoveableByWind>();
		m_MoveByWind.RegisterBlewCallbacks(OnBlewStart, OnBlewEnd);

		m_MovingMonitor = GetComponent<MovingEntityMonitor>();

		// The transform is restored explicitly in LoadStateData, which matches the connector being
		// told it will be reset during loading.
		GetComponent<NavigationCubeConnector>().WillResetMyTransformDuringLoading = true;

		// Starts with every effect hidden. The Trigger and OnUse methods turn each one on only
		// when it is played.
		DisableAllVFX();
	}

	/// <summary>
	/// The serialized dictionaries are prefilled with null entries, so each entry is null-checked
	/// before it is hidden.
	/// </summary>
	private void DisableAllVFX()
	{
		if(m_UseAbilityFx != null)
		{
			m_UseAbilityFx.gameObject.SetActive(false);
		}

		foreach(ParticleSystem abilityVFX in m_AbilityVFX.Values)
		{
			if(abilityVFX != null)
			{
				abilityVFX.gameObject.SetActive(false);
			}
		}

		foreach(ParticleSystem glideVFX in m_GlideVFX.Values)
		{
			if(glideVFX != null)
			{
				glideVFX.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// The player references are resolved here and may stay null. CommandHack and the pull handling
	/// in StartMoveAnim check m_PlayerController before using it.
	/// </summary>
	private void Start()
	{
		m_PlayerController = PlayerController.OptionnalInstance;
		m_PlayerEntity = FindObjectOfType<PlayerEntity>();
	}

	/// <summary>
	/// Clears the static cache so the next OptionnalInstance access searches the scene again.
	/// </summary>
	private void OnDestroy()
	{
		m_OptionnalInstance = null;
	}

	/// <summary>
	/// Only one element glow is shown at a time: all charged systems are stopped, then the added
	/// key's system plays. For example, KeyValue "fire" stops all five systems and plays the fire
	/// one. The charge animation then holds the action open through m_PreventEarlyEndOfAction.
	/// </summary>
	private void KeyAdded(LockKeysOwner.KeyMessageParameter keyMsgParam)
	{
		if(!m_ChargedElementParticleSystems.ContainsKey(keyMsgParam.KeyValue))
		{
			return;
		}

		foreach(KeyValuePair<string, ParticleSystem> particleSystemByKeyValue in m_ChargedElementParticleSystems)
		{
			particleSystemByKeyValue.Value.Stop();
		}

		m_ChargedElementParticleSystems[keyMsgParam.KeyValue].Play();

		SkinAnimator.SetTrigger(CHARGE_HASH);

		m_PreventEarlyEndOfAction = true;
	}

	/// <summary>
	/// Stops only the consumed element's glow and leaves the others as they are.
	/// </summary>
	private void KeyConsumed(LockKeysOwner.KeyMessageParameter keyMsgParam)
	{
		if(m_ChargedElementParticleSystems.ContainsKey(keyMsgParam.KeyValue))
		{
			m_ChargedElementParticleSystems[keyMsgParam.KeyValue].Stop();
		}
	}

	/// <summary>
	/// Reparents the companion under the cube of its current face so the wind push is carried with
	/// that cube. Any running match-target is interrupted so it does not fight the pushed
	/// animation.
	/// </summary>
	private void OnBlewStart()
	{
		NavigationCube.Face face = NavigationCube.GetCubeFaceOwningEntity(this.gameObject);
		if(face.IsValid)
		{
			transform.parent = face.Cube.transform;
		}

		SkinAnimator.InterruptMatchTarget(false);
		SkinAnimator.SetTrigger(PUSHED_BY_WIND_HASH);
	}

	/// <summary>
	/// Ending a blow ends the companion's turn action. This is how OnTurnAction's WAIT branch
	/// completes when the companion was blown.
	/// </summary>
	private void OnBlewEnd(MoveableByWind mbw)
	{
		FinishAction();
	}

	/// <summary>
	/// Prefers the current section's starting face and falls back to the face that owns the
	/// companion now. After the logical registration and the transform snap, the movement target is
	/// synced to the new pose so the companion does not walk back to its old target.
	/// </summary>
	private void InitPosition()
	{
		NavigationCube.Face currentFace = LevelController.Instance.GetCurrentSectionStartingFace();
		if (!currentFace.IsValid)
		{
			currentFace = NavigationCube.GetCubeFaceOwningEntity(this.gameObject);
		}
		currentFace.AddEntity(this.gameObject, true, false, true);
		
		Quaternion rotation = Quaternion.identity;
		transform.position = currentFace.Cube.GetComponent<InTilePositioning>().GetStartSectionPosition(this.gameObject, out rotation);
		transform.rotation = rotation;

		if (m_RootMovementController != null)
		{
			m_RootMovementController.SetTargetDirectionAndPosition(transform.forward, transform.position);
		}
	}

	/// <summary>
	/// An invalid face returns false and changes nothing. A valid face registers the companion
	/// there immediately, and the coroutine performs the visual jump and the follow-up inner turn.
	/// FinishAction is not called on this path.
	/// </summary>
	public bool Teleport(NavigationCube.Face teleportFace)
	{
		if(teleportFace.IsValid)
		{
			teleportFace.AddEntity(this.gameObject, true, false, true);
			
			SkinAnimator.SetTrigger(TELEPORT_HASH);
			
			Vector3 targetDirection = Vector3.forward;
			Vector3 targetPosition = teleportFace.Cube.GetComponent<InTilePositioning>().GetTeleportPosition(this.gameObject, transform.position, out targetDirection);
			m_RootMovementController.SetTargetDirectionAndPosition(targetDirection, targetPosition);
			
			StartCoroutine(StartInnerTurnAfterTeleport());
			
			return true;
		}

		return false;
	}

	/// <summary>
	/// Dissolves out from 0 to 1, snaps to the movement target, then dissolves back from 1 to 0.
	/// Without a DissolveEntity both wait loops are skipped and the jump is instant.
	/// </summary>
	private IEnumerator StartInnerTurnAfterTeleport()
	{
		DissolveEntity dissolve = this.GetComponentInChildren<DissolveEntity>();

		if(dissolve!=null)
		{
			dissolve.DissolveTo(0, 1, true);
		}
		while(dissolve != null && dissolve.IsDissolving)
		{
			yield return null;
		}
		
		//Move companion This if needed 1) new position and rotation, 2) navcube connection
		SetMode(ModeType.FOLLOW);
		// The teleport is not walked, so the transform is placed directly on the target computed
		// in Teleport.
		this.transform.position = this.SkinAnimator.GetComponent<RootMovementController>().TargetPosition;
		
		if(dissolve!=null)
		{
			dissolve.DissolveTo(1, 0, true);
		}
		while(dissolve != null && dissolve.IsDissolving)
		{
			yield return null;
		}

		m_PreventEarlyEndOfAction = false;
		//Force an inner turn so the reveal of slots can be done
		TurnManager.Instance.StartInnerTurn();
	}

	/// <summary>
	/// The checks run in a fixed order, and each early exit except the first two ends the action.
	/// Those two, an inactive object or a link to the same face, return without calling
	/// FinishAction. After that: waiting, an invalid or blocked link, being restrained, and moving
	/// against the wind. Only a link that passes all checks changes the logical face and starts
	/// StartMoveAnim.
	/// </summary>
	public void FollowPlayerLink(OperationDetector.Operation operation)
	{
		NavigationCube.PathLink followedLink = operation.m_Link;
		NavigationCube.Direction actionDir = operation.m_Direction;
		OperationDetector.Operation.Type operationType = operation.m_Type;

		//Return immediatly if game object is not active
		if (!this.gameObject.activeInHierarchy)
		{
			return;
		}

		//Do nothing if link is between the same origin and destination
		//ie : player stays on spot
		if (followedLink.OriginFace.Equals(followedLink.DestinationFace))
		{
			return;
		}

		//When waiting, finish action without moving
		if (IsWaiting())
		{
			FinishAction();
			return;
		}

		//When link is not valid a bounce back animation is triggered
		//if link go towards unknown face or if it is up link aded to concave corner
		//Bounce back always apply if player is pushing a block
		if (!followedLink.OriginFace.IsValid
			|| !followedLink.DestinationFace.IsValid
			|| followedLink.LinkTypeValue == NavigationCube.PathLink.LinkType.NONE 
			|| ((followedLink.LinkTypeValue == NavigationCube.PathLink.LinkType.BLOCKED) && 
			operationType != OperationDetector.Operation.Type.PUSH )
			)
		{
			// The bounce animation plays only when the companion stands on a top face. On other
			// faces the action just ends. The target position stays the current position, so only
			// the animation moves it while it turns toward the action direction.
			if (followedLink.OriginFace.FaceID == NavigationCube.Direction.UP)
			{
				m_RootMovementController.SetTargetDirectionAndPosition(NavigationCube.FACE_DIRECTIONS[actionDir], transform.position);

				m_RootMovementController.SetMoveModes(RootMovementController.TranslationMode.USE_ANIM_TRANSLATION, RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION);

				SkinAnimator.SetTrigger(BOUNCE_BACK_HASH);
			}
			FinishAction();
			return;
		}

		//Check if companion is trap in sludge
		if ( (GetComponent<MovementModifier>() != null && GetComponent<MovementModifier>().IsEntityRestrained()) || ( m_PlayerController != null && m_PlayerController.IsBlockedInMudTrap()) )
		{
			m_RootMovementController.SetTargetDirectionAndPosition(NavigationCube.FACE_DIRECTIONS[actionDir], transform.position);

			m_RootMovementController.SetMoveModes(RootMovementController.TranslationMode.USE_ANIM_TRANSLATION, RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION);

			SkinAnimator.SetTrigger(STUCK_HASH);

			FinishAction();
			return;
		}

		//Check if the player move against the wind
		if (m_MoveByWind != null && m_MoveByWind.IsLinkDirectionAgainstWind(followedLink) && operation.m_Type !=  OperationDetector.Operation.Type.PUSH )
		{
			//wind blows against the wind and anim moves on spot until next turn
			if ( TurnManager.Instance.IsThinkPhase )
			{
				m_IsMoveAgainstWind = true;
			}
			else
			{
				FinishAction();
			}
			
			return;
		}

		// Stays true until FinishAction clears it at the end of this move.
		m_MovingMonitor.LogicalMovingState = true;

		//Move logical position
		followedLink.DestinationFace.AddEntity(this.gameObject, true, false, true);

		Vector3 targetPosition = GetTargetPosition(followedLink.DestinationFace);
		m_RootMovementController.SetTargetDirectionAndPosition(NavigationCube.FACE_DIRECTIONS[actionDir], targetPosition);
		
		// Stopping the previous coroutine keeps two coroutines from driving the same root movement
		// controller.
		if(m_MoveCoroutine != null)
		{
			StopCoroutine(m_MoveCoroutine);
		}
		m_MoveCoroutine = StartCoroutine(StartMoveAnim(operation));
	}

	/// <summary>
	/// Uses the cube's InTilePositioning arrival slot when the face is valid and has one. Otherwise
	/// it uses the point away from the face.
	/// </summary>
	private Vector3 GetTargetPosition(NavigationCube.Face face)
	{
		InTilePositioning tilePositioning = face.IsValid ? face.Cube.GetComponent<InTilePositioning>() : null;

		if(tilePositioning != null)
		{
			return tilePositioning.GetMoveArrivalPosition(this.gameObject);
		}

		return face.GetWorldPositionAwayFromFace();
	}

	/// <summary>
	/// Stops any hack, waits out wind, and for a push waits for the player's notification. It then
	/// picks an animation from the link's faces, and for a pull turns to match the player after
	/// arriving. This coroutine never calls FinishAction itself.
	/// </summary>
	private IEnumerator StartMoveAnim(OperationDetector.Operation operation)
	{
		NavigationCube.PathLink followedLink = operation.m_Link;

		StopHacking();

		// The move animation starts only after any wind push has finished.
		while(m_MoveByWind.IsBeingBlew)
		{
			yield return null;
		}

		if (operation.m_Type == OperationDetector.Operation.Type.PUSH)
		{
			m_RootMovementController.SetMoveModes(RootMovementController.TranslationMode.USE_ANIM_TRANSLATION, RootMovementController.RotationMode.USE_ANIM_ROTATION);

			//Wait at position until player has reached target position
			m_IsWaitingWhilePlayerIsPushing = true;
			// A notification that arrived before this loop is still stored in the flag, so the
			// loop passes at once.
			while(!HasPlayerFinishedPushing)
			{
				yield return null;
			}
			m_IsWaitingWhilePlayerIsPushing = false;
		}

		//Play appropriate anim
		Vector3 direction = m_RootMovementController.ActionDirection;
		NavigationCube.Direction navDirection = NavigationCube.GetDirectionFromVector(direction);

		NavigationCube.Face originFace = followedLink.OriginFace;
		NavigationCube.Face destinationFace = followedLink.DestinationFace;

		//Player go towards destination face of link
		if (destinationFace.FaceID != NavigationCube.Direction.UP && destinationFace.FaceID != NavigationCube.Direction.STAIRS_ANCHOR)
		{
			SkinAnimator.SetBool(CLIMB_EXIT_HASH, false);
			//Climb on a vertical cube face
			Vector3 targetDirection = NavigationCube.FACE_DIRECTIONS[NavigationCube.GetOppositeDirection(destinationFace.FaceID)];

			if (navDirection == NavigationCube.Direction.UP || navDirection == NavigationCube.Direction.DOWN)
			{
				m_RootMovementController.SetMoveModes(RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION, RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION);
				m_RootMovementController.SetTargetDirectionAndPosition(targetDirection, m_RootMovementController.TargetPosition);

				SkinAnimator.SetTrigger((navDirection == NavigationCube.Direction.UP) ? CLIMB_UP_HASH : CLIMB_DOWN_HASH);
			}
			else
			{
				// For a sideways move on a wall, if another entity occupies the way, the companion
				// waits for NotifyPlayerFinishedToClimb. The flag is reset first so an earlier
				// notification cannot release this wait.
				bool isPlayerInTheWay = destinationFace.Cube.GetComponent<InTilePositioning>().IsOtherEntityBlockingTheWay(this.gameObject, NavigationCube.FACE_DIRECTIONS[navDirection]);

				//Wait until player has finished climbing
				if (isPlayerInTheWay)
				{
					m_RootMovementController.SetMoveModes(RootMovementController.TranslationMode.USE_ANIM_TRANSLATION, RootMovementController.RotationMode.USE_ANIM_ROTATION);
					
					m_HasPlayerFinishedClimbing = false;
					while (!HasPlayerFinishedClimbing)
					{
						yield return null;
					}
				}
				
				// The sign of the dot product with the companion's right vector picks the side.
				// With right (1,0,0), moving (1,0,0) gives 1 and Climb Right, while (-1,0,0) gives
				// -1 and Climb Left. Zero also falls to left.
				float dotProduct = Vector3.Dot(transform.right, NavigationCube.FACE_DIRECTIONS[navDirection]);

				m_RootMovementController.SetMoveModes(RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION, RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION);
				m_RootMovementController.SetTargetDirectionAndPosition(targetDirection, m_RootMovementController.TargetPosition);
				
				if (dotProduct > 0)
				{
					SkinAnimator.SetTrigger(CLIMB_RIGHT_HASH);
				}
				else
				{
					SkinAnimator.SetTrigger(CLIMB_LEFT_HASH);
				}
			}
		}

		//Player starts from origin face
		else if (originFace.FaceID != NavigationCube.Direction.UP && originFace.FaceID != NavigationCube.Direction.STAIRS_ANCHOR)
		{
			m_RootMovementController.SetMoveModes(RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION, RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION);
			
			Vector3 targetDirection = NavigationCube.FACE_DIRECTIONS[NavigationCube.GetOppositeDirection(originFace.FaceID)];
			m_RootMovementController.SetTargetDirectionAndPosition(targetDirection, m_RootMovementController.TargetPosition);
			
			//Climb up or down
			SkinAnimator.SetBool(CLIMB_EXIT_HASH, true);
			SkinAnimator.SetTrigger((navDirection == NavigationCube.Direction.UP) ? CLIMB_UP_HASH : CLIMB_DOWN_HASH);
		}
		else
		{
			m_RootMovementController.SetMoveModes(RootMovementController.TranslationMode.USE_ANIM_TRANSLATION, RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION);

			//Default case is run
			SkinAnimator.SetTrigger(RUN_HASH);
		}

		//wait until companion has reached position before rotating to player direction
		if (m_PlayerController != null && operation.m_Type == OperationDetector.Operation.Type.PULL)
		{
			while (!MathHelper.AreAlmostEqual(m_RootMovementController.TargetPosition, this.transform.position, 0.2f))
			{
				yield return null;
			}

			m_RootMovementController.SetTargetDirectionAndPosition(m_PlayerController.transform.forward, m_RootMovementController.TargetPosition);
		}

		// Clears the handle so later code can see that no move coroutine is running.
		m_MoveCoroutine = null;
	}

	/// <summary>
	/// The facing is the grid direction snapped from the vector that points from the target back to
	/// the companion. The 0.0001 tolerance means the action ends only on practically exact arrival.
	/// </summary>
	private IEnumerator StartBigJumpRidingCompanionAnim(Vector3 targetPosition)
	{
		m_RootMovementController.SetTargetDirectionAndPosition(NavigationCube.FACE_DIRECTIONS[NavigationCube.GetDirectionFromVector(transform.position - targetPosition)], targetPosition);
		m_RootMovementController.SetMoveModes(RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION, RootMovementController.RotationMode.USE_ANIM_ROTATION);

		SkinAnimator.SetTrigger(GLIDE_HASH);

		//Wait until end of move anim
		while(!MathHelper.AreAlmostEqual(m_RootMovementController.TargetPosition, this.transform.position, 0.0001f))
		{
			yield return null;
		}

		FinishAction();
	}

	/// <summary>
	/// Reading this property consumes the notification, so each call to NotifyPlayerFinishedToPush
	/// satisfies one check.
	/// </summary>
	private bool HasPlayerFinishedPushing
	{
		get
		{
			if (!m_HasPlayerFinishedPushing)
			{
				return false;
			}

			m_HasPlayerFinishedPushing = false;
			return true;
		}
	}

	public void NotifyPlayerFinishedToPush()
	{
		m_HasPlayerFinishedPushing = true;
	}

	/// <summary>
	/// Same read-and-clear behaviour, for pull notifications.
	/// </summary>
	private bool HasPlayerFinishedPulling
	{
		get
		{
			if (!m_HasPlayerFinishedPulling)
			{
				return false;
			}

			m_HasPlayerFinishedPulling = false;
			return true;
		}
	}

	public void NotifyPlayerFinishedToPull()
	{
		m_HasPlayerFinishedPulling = true;
	}

	/// <summary>
	/// Same read-and-clear behaviour, for climb notifications. StartMoveAnim clears the flag before
	/// it waits.
	/// </summary>
	private bool HasPlayerFinishedClimbing
	{
		get
		{
			if (!m_HasPlayerFinishedClimbing)
			{
				return false;
			}

			m_HasPlayerFinishedClimbing = false;
			return true;
		}
	}

	public void NotifyPlayerFinishedToClimb()
	{
		m_HasPlayerFinishedClimbing = true;
	}

	/// <summary>
	/// Only stores the mode. Its effects show up in FollowPlayerLink, OnTurnAction and
	/// LoadStateData.
	/// </summary>
	public void SetMode(ModeType mode)
	{
		m_Mode = mode;
	}

	public bool IsFollowing()
	{
		return m_Mode == ModeType.FOLLOW;
	}

	public bool IsWaiting()
	{
		return m_Mode == ModeType.WAIT;
	}

	/// <summary>
	/// Looks only at animator layer 0. OnTurnAction uses this to end an against-wind action.
	/// </summary>
	public bool IsIdle()
	{
		return SkinAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash == IDLE_HASH;
	}

	/// <summary>
	/// The hit type is set before the trigger so the hit transition already sees the right death
	/// variant. Movement is handed fully to the animation, and the player entity is told about the
	/// death.
	/// </summary>
	private void OnPlayDieAnim(FightAndDeathSkill.DeathType deathType, GameObject killer)
	{
		m_RootMovementController.SetMoveModes(RootMovementController.TranslationMode.USE_ANIM_TRANSLATION, RootMovementController.RotationMode.USE_ANIM_ROTATION);
		
		SkinAnimator.SetInteger(HIT_TYPE_HASH, (int)deathType);
		SkinAnimator.SetTrigger(HIT_HASH);

		m_HasBeenCalled = false;

		if(m_PlayerEntity != null)
		{
			m_PlayerEntity.OnCompanionDeath();
		}
	}

	/// <summary>
	/// Kills the companion when it is alive. It also does so when a laser killed it, before or
	/// after the move, while it was waiting for the player's push.
	/// </summary>
	public void OnPlayerDeath()
	{
		bool killByLaser = m_FightAndDeathSkill.ActionBeforeMove.DeathType == FightAndDeathSkill.DeathType.KILLED_BY_LASER || m_FightAndDeathSkill.ActionAfterMove.DeathType == FightAndDeathSkill.DeathType.KILLED_BY_LASER;

		if (m_FightAndDeathSkill.IsAlive || ( killByLaser && m_IsWaitingWhilePlayerIsPushing ) )
		{
			m_FightAndDeathSkill.OnKillMeImmediatelyEvent(FightAndDeathSkill.DeathType.KILLED_BY_SADNESS_BECAUSE_BUDDY_DIE, m_PlayerEntity.gameObject);
		}
	}

	public void OnDieAnimCompleted()
	{
		m_IsReadyToRestart = true;
	}

	/// <summary>
	/// Faces the first victim of the before-move action. With no victims, no attack animation
	/// plays.
	/// </summary>
	private void OnPlayAttackAnim(FightAndDeathSkill.AttackStep currentStep)
	{
		if (m_FightAndDeathSkill.ActionBeforeMove.Victims.Count > 0)
		{
			transform.LookAt(m_FightAndDeathSkill.ActionBeforeMove.Victims[0].transform.position);

			SkinAnimator.SetTrigger(ATTACK_HASH);
		}
	}
	
	/// <summary>
	/// Does nothing without a pending usable. A void shoot defers the Use call and the inner turn
	/// to the bullet's hit callback. Any other ability uses the target at once and starts an inner
	/// turn, except for crafting tables. The pending target is not cleared here; that is done by
	/// ResetPendingUsable.
	/// </summary>
	public void OnUseUsable()
	{
		if( m_PendingUsableTarget != null )
		{
			CompanionAbilityController.Ability ability = m_PendingUsableTarget.AbilityNeededToUse;
			if(ability != CompanionAbilityController.Ability.NONE)
			{
				//Post tutorial event
				EventManager.Instance.SendEvent(GlobalParameters.Instance.GetCompanionAbilityUsedEvent(m_PendingUsableTarget.AbilityNeededToUse.ToString()));
			}

			if(ability == CompanionAbilityController.Ability.VOID_SHOOT && m_VoidShootBullet != null)
			{
				//for void attack, pass the use call back to the player bullet
				m_VoidShootBullet.ShootBulletAt(m_PendingUsableTarget.transform, delegate(UsableEntity useable)
				{
					useable.Use(this.gameObject, true);
					TurnManager.Instance.StartInnerTurn();
				});
			}
			else
			{
				//for all other cases, set the use as a delegate for the inner turn
				m_PendingUsableTarget.Use(this.gameObject, true);

				if(m_PendingUsableTarget.GetComponent<CraftingTable>() == null)
				{
					TurnManager.Instance.StartInnerTurn();
				}
			}
		}
	}

	/// <summary>
	/// Every Command method except CommandAttack and CommandBigJump refuses to act unless this
	/// returns true.
	/// </summary>
	public bool IsReadyForNextAction()
	{
		return m_PendingUsableTarget == null && !m_PreventEarlyEndOfAction;
	}

	public void OnUseAbilityVFX()
	{
		if(m_UseAbilityFx != null)
		{
			m_UseAbilityFx.gameObject.SetActive(true);
			m_UseAbilityFx.Play();
		}
	}

	/// <summary>
	/// TryGetValue covers elements missing from the map, and the null check covers empty inspector
	/// slots.
	/// </summary>
	public void TriggerAbilityVFX(CompanionAbilityController.Element element)
	{
		ParticleSystem abilityVFX = null;
		if(m_AbilityVFX.TryGetValue(element, out abilityVFX) && abilityVFX != null)
		{
			abilityVFX.gameObject.SetActive(true);
			abilityVFX.Play();
		}
	}

	/// <summary>
	/// Steps outside 0 to 2 are rejected before the lookup. For example, step 3 returns at once.
	/// </summary>
	public void TriggerGlideVFX(int step)
	{
		if(step > 2 || step < 0)
		{
			return;
		}

		ParticleSystem glideVFX = null;
		if(m_GlideVFX.TryGetValue(step, out glideVFX) && glideVFX != null)
		{
			glideVFX.gameObject.SetActive(true);
			glideVFX.Play();
		}
	}

	/// <summary>
	/// Re-opens the companion for new commands by clearing both gates used by IsReadyForNextAction.
	/// </summary>
	public void ResetPendingUsable()
	{
		m_PendingUsableTarget = null;
		m_PreventEarlyEndOfAction = false;
	}

	/// <summary>
	/// The direction is flattened to the companion's height so it turns only horizontally. Example:
	/// target (2,5,0) and companion (0,1,0) give (2,1,0) minus (0,1,0), which is (2,0,0),
	/// normalized to (1,0,0). With a null pickup the animation plays without retargeting.
	/// </summary>
	private void OnPickup(GameObject pickupGameObject)
	{
		m_PreventEarlyEndOfAction = true;
		if(pickupGameObject != null)
		{
			Vector3 targetPosition = pickupGameObject.transform.position;
			Vector3 targetDirection = new Vector3(targetPosition.x, transform.position.y, targetPosition.z) - transform.position;
			targetDirection.Normalize();

			m_RootMovementController.SetTargetDirectionAndPosition(targetDirection, targetPosition);
		}

		SkinAnimator.SetTrigger(PICKUP_HASH);
	}

	#endregion //Unity methods

	#region TurnManager listening methods
	/// <summary>
	/// A dead companion skips thinking. Otherwise the against-wind flag is reset, wind is evaluated
	/// before the move, and the fight skill thinks as non-harmful toward the current facing.
	/// </summary>
	private void OnTurnThink()
	{
		if (!m_FightAndDeathSkill.IsAlive )
		{
			return;
		}

		m_IsMoveAgainstWind = false;
		m_MoveByWind.OnTurnThink(MoveableByWind.MBWStage.BEFORE_MOVE);
		m_FightAndDeathSkill.IsHarmfull = false;
		m_FightAndDeathSkill.OnTurnThink(FightAndDeathSkill.AttackStep.BEFORE_MOVE, transform.forward);
	}
	
	/// <summary>
	/// The before-move fight action runs even for a dead companion. A frontal attack clears any
	/// queued bounce trigger so it does not play afterwards.
	/// </summary>
	private void OnTurnAction()
	{
		m_FightAndDeathSkill.OnTurnAction(FightAndDeathSkill.AttackStep.BEFORE_MOVE);
		if (m_FightAndDeathSkill.ActionBeforeMove.ActionForThisTurn == FightAndDeathSkill.ActionType.ATTACK_IN_FRONT)
		{
			SkinAnimator.ResetTrigger(BOUNCE_BACK_HASH);
		}

		if (IsWaiting() )
		{
			// A waiting companion ends its action here unless wind blows it. A blown one ends
			// later through OnBlewEnd.
			bool isBlown = (m_MoveByWind.OnTurnAction(MoveableByWind.MBWStage.BEFORE_MOVE) != MoveableByWind.MBWActionState.NOT_BLOWN);

			//On start blow, always finish action
			if(!isBlown)
			{
				FinishAction();
			}
		}

		// The against-wind action ends only if the companion is already idle when this runs.
		if (m_IsMoveAgainstWind)
		{	
			//always finish action after idle when we do not move
			if (IsIdle())
			{
				m_IsMoveAgainstWind = false;
				FinishAction();
			}
		}
	}

	/// <summary>
	/// Runs think and action again so fights resolve inside the inner turn. The inner turn is
	/// reported finished only when no usable is pending and the pickup state is not playing.
	/// Otherwise FinishInnerTurn must report it later.
	/// </summary>
	private void OnInnerTurn()
	{
		//For example, when fighting an enemy, he should react immediately.
		m_FightAndDeathSkill.OnTurnThink(FightAndDeathSkill.AttackStep.BEFORE_MOVE, transform.forward);
		m_FightAndDeathSkill.OnTurnAction(FightAndDeathSkill.AttackStep.BEFORE_MOVE);
		if ( m_PendingUsableTarget == null && SkinAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash != PICKUP_HASH )
		{
			TurnManager.Instance.NotifyFinishedInnerTurn(OnInnerTurn);
		}
	}
	#endregion //TurnManager listening methods

	/// <summary>
	/// The parent is recorded before the after-move wind evaluation, so FinishAction can restore it
	/// if a blow is scheduled.
	/// </summary>
	public void FinishThink()
	{
		m_FightAndDeathSkill.OnTurnThink(FightAndDeathSkill.AttackStep.AFTER_MOVE, transform.forward);

		m_ParentBeforeBeingBlown = transform.parent;//transform.parent because we don't want to move if it's a pushable box.
		m_MoveByWind.OnTurnThink(MoveableByWind.MBWStage.AFTER_MOVE);

		TurnManager.Instance.NotifyFinishedThink(TurnManager.Faction.FACTION_PLAYER, OnTurnThink);
	}
	
	/// <summary>
	/// The common end of every companion action. It clears the moving state, evaluates after-move
	/// wind and fight steps, drops the early-end guard and reports to TurnManager.
	/// </summary>
	public void FinishAction()
	{
		m_MovingMonitor.LogicalMovingState = false;
		MoveableByWind.MBWActionState moveState = m_MoveByWind.OnTurnAction(MoveableByWind.MBWStage.AFTER_MOVE);

		//This is to make the companion emerge from the blow object properly
		if(moveState == MoveableByWind.MBWActionState.WILL_BE_BLOWN_ONCE_BLOWN_START_POSITION_IS_REACHED)
		{
			transform.parent = m_ParentBeforeBeingBlown;
			m_MovingMonitor.LogicalMovingState = false;
		}

		m_FightAndDeathSkill.OnTurnAction(FightAndDeathSkill.AttackStep.AFTER_MOVE);
		m_PreventEarlyEndOfAction = false;

		TurnManager.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_PLAYER, OnTurnAction);
	}

	public void FinishInnerTurn()
	{
		TurnManager.Instance.NotifyFinishedInnerTurn(OnInnerTurn);
	}

	public bool IsReadyToRestart
	{
		get
		{
			return m_IsReadyToRestart;
		}
	}

	/// <summary>
	/// Lets callers end the action unless a charge, pickup or teleport is holding it open.
	/// </summary>
	public void FinishActionIfYouCan()
	{
		if(!m_PreventEarlyEndOfAction)
		{
			FinishAction();
		}
	}

	/// <summary>
	/// Only attacks between two top faces are accepted. The fight skill is marked harmful only
	/// while it evaluates this link, then reset. A frontal attack moves the companion logically
	/// onto the target face at once, and the return value tells the caller whether that happened.
	/// </summary>
	public bool CommandAttack(NavigationCube.PathLink linkToAttackable)
	{
		//Check link is valid for companion (only horizontal are OK)
		if (linkToAttackable.OriginFace.FaceID != NavigationCube.Direction.UP || linkToAttackable.DestinationFace.FaceID != NavigationCube.Direction.UP)
		{
			return false;
		}

		// get the attack direction
		Vector3 actionDirection = linkToAttackable.DestinationFace.Cube.transform.position - linkToAttackable.OriginFace.Cube.transform.position;
		actionDirection.Normalize();

		m_FightAndDeathSkill.IsHarmfull = true;
		m_FightAndDeathSkill.OnTurnThink(FightAndDeathSkill.AttackStep.BEFORE_MOVE, linkToAttackable);
		m_FightAndDeathSkill.IsHarmfull = false;
		bool isFrontalAttack = m_FightAndDeathSkill.ActionBeforeMove.ActionForThisTurn == FightAndDeathSkill.ActionType.ATTACK_IN_FRONT;
		
		//Execute move if it is a frontal attack
		if ( isFrontalAttack )
		{
			linkToAttackable.DestinationFace.AddEntity(this.gameObject, true, false, true);	

			m_RootMovementController.SetMoveModes(RootMovementController.TranslationMode.USE_ANIM_TRANSLATION, RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION);
			m_RootMovementController.SetTargetDirectionAndPosition(actionDirection, GetTargetPosition(linkToAttackable.DestinationFace));
		}

		return isFrontalAttack;
	}

	/// <summary>
	/// Refused while busy. Otherwise the companion plays Stay with animation-driven motion, and the
	/// use icon is refreshed a frame later.
	/// </summary>
	public bool CommandWait()
	{
		if(!IsReadyForNextAction())
		{
			return false;
		}

		m_RootMovementController.SetMoveModes(RootMovementController.TranslationMode.USE_ANIM_TRANSLATION, RootMovementController.RotationMode.USE_ANIM_ROTATION);
		
		SkinAnimator.SetTrigger(STAY_HASH);

		StartCoroutine(UnsetUseIcon());
		
		return true;
	}

	private IEnumerator UnsetUseIcon()
	{
		//Wait a frame before unset the use icon to prevent companion tongue being clipped by the perspective camera turn
		yield return new WaitForEndOfFrame();

		UseIconButton.UpdateVisibilityOutsideTurn();
	}

	/// <summary>
	/// Holds the action open until the teleport coroutine clears the guard.
	/// </summary>
	public bool CommandPrepareToTeleport()
	{
		if(!IsReadyForNextAction())
		{
			return false;
		}

		m_PreventEarlyEndOfAction = true;

		return true;
	}

	/// <summary>
	/// The facing is the horizontal direction from the companion's face to the anchor, snapped to a
	/// grid direction. Example: anchor (3,0,1) and face point (1,0,1) give (2,0,0), which snaps to
	/// the +x direction. Turning happens even when CanBeUsed fails, and then the method returns
	/// false.
	/// </summary>
	public bool CommandUse(UsableEntity useable, NavigationCube.Face useableFace, Transform useableAnchorLocation)
	{
		if(!IsReadyForNextAction())
		{
			//Undo everything
			return false;
		}

		m_PendingUsableTarget = null;

		if(useableAnchorLocation == null)
		{
			useableAnchorLocation = useable.transform;
		}

		Vector3 anchorLocation = useableAnchorLocation.position;

		NavigationCube.Face companionFace = NavigationCube.GetCubeFaceOwningEntity(gameObject);
		Vector3 v = anchorLocation - companionFace.GetWorldPositionAwayFromFace();
		v.y = 0;
		v.Normalize();
		NavigationCube.Direction useDirection = NavigationCube.GetDirectionFromVector(v);

		m_RootMovementController.SetMoveModes(RootMovementController.TranslationMode.USE_ANIM_TRANSLATION, RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION);
		m_RootMovementController.SetTargetDirectionAndPosition(NavigationCube.FACE_DIRECTIONS[useDirection], anchorLocation);

		if(useable.CanBeUsed(this.gameObject, true))
		{
			m_PendingUsableTarget = useable;

			if(useable.GetComponent<CraftingTable>() != null)
			{
				SkinAnimator.SetTrigger(CRAFT_HASH);
			}
			else
			{
				//Post tutorial event
				EventManager.Instance.SendEvent(GlobalParameters.Instance.GetCompanionAbilityStartedEvent(useable.AbilityNeededToUse.ToString()));

				SkinAnimator.SetTrigger(ABILITY_HASH);
				// The ability type integer is derived from the element of the required ability.
				SkinAnimator.SetInteger(ABILITY_TYPE_HASH, (int)CompanionAbilityController.GetAbilityElement(useable.AbilityNeededToUse));
			}

			
			return true;
		}

		return false;
	}

	//Player uses the companion to open a ControlPanel with a direction to stipulate which side the hack should be performed
	public bool CommandHack(UsableEntity useable)
	{
		if(!IsReadyForNextAction())
		{
			//Undo everything
			return false;
		}

		m_ControlPanel = useable.GetComponent<ControlPanel>();
		
		if (useable.CanBeUsed(this.gameObject, true) || m_ControlPanel.State == ControlPanel.ControlPanelState.HACK_COMPLETE )
		{
			Animator companionAnimator = SkinAnimator;
			CompanionHackState behaviour = companionAnimator.GetBehaviour<CompanionHackState>();
			behaviour.SetControlPanelAndUseable(m_ControlPanel, useable);

			if (m_PlayerController != null)
			{
				m_PlayerController.WaitCompanionWhileHeIsHacking(useable.transform.position);
			}

			companionAnimator.SetTrigger(HACK_START_HASH);

			if (m_PlayerController == null)
			{
				FinishThink();
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// Called at the start of every StartMoveAnim, so a move interrupts an ongoing hack. With no
	/// stored panel it does nothing. Idle is triggered only if the hack animation state is playing.
	/// </summary>
	public void StopHacking()
	{
		if (m_ControlPanel == null)
		{
			return;
		}

		SetMode(ModeType.FOLLOW);

		//Change state to stop hack
		m_ControlPanel.InteruptHacknig();
		m_ControlPanel = null;
		
		Animator companionAnimator = SkinAnimator;
		CompanionHackState behaviour = SkinAnimator.GetBehaviour<CompanionHackState>();
		behaviour.SetControlPanelAndUseable(null, null);
		
		if(companionAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash == CompanionHackState.HACK_HASH)
		{
			companionAnimator.SetTrigger(IDLE_HASH);
		}
	}

	/// <summary>
	/// Ends the hack without interrupting the panel, and returns the companion to follow mode.
	/// </summary>
	public void FinishHacking()
	{
		SetMode(ModeType.FOLLOW);
		m_ControlPanel = null;
	}

	/// <summary>
	/// The direction is computed in grid space between the faces. The companion is registered on
	/// the end face at once but first moves to a hover start point beside the origin cube. The
	/// glide state behaviour is given the controller, destination and direction it needs before the
	/// animation starts.
	/// </summary>
	public bool CommandBigJump(NavigationCube.Face endFace)
	{
		//Check link is valid
		if (!endFace.IsValid)
		{
			return false;
		}

		NavigationCube.Face orgFace = NavigationCube.GetCubeFaceOwningEntity(this.gameObject);
		Vector3 direction = endFace.GetGridPositionAwayFromFace() - orgFace.GetGridPositionAwayFromFace();
		direction.Normalize();

		m_RootMovementController.SetMoveModes(RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION, RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION);

		endFace.AddEntity(this.gameObject, true, false, true);

		//Set move target position near orgin cube in the expected direction
		Vector3 targetPosition = orgFace.Cube.GetComponent<InTilePositioning>().GetStartStopPositionForHovering(true, direction);

		m_RootMovementController.SetTargetDirectionAndPosition(direction, targetPosition);
		
		//Set up hover state
		CompanionGlideState behaviour = SkinAnimator.GetBehaviour<CompanionGlideState>();
		behaviour.RootMovementController = m_RootMovementController;
		behaviour.DestinationFace = endFace;
		behaviour.Direction = direction;
		
		//Play start hover anim
		SkinAnimator.SetTrigger(PICK_UP_MC_HASH);

		return true;
	}

	/// <summary>
	/// Keeps the current facing and moves to the current cube's step-aside slot.
	/// </summary>
	public void StartToStepAside()
	{
		NavigationCube.Face companionFace = NavigationCube.GetCubeFaceOwningEntity(this.gameObject);

		InTilePositioning positionTileHelper = companionFace.Cube.GetComponent<InTilePositioning>();
		Vector3 targetPosition = positionTileHelper.GetStepAsidePosition(this.gameObject);

		m_RootMovementController.SetTargetDirectionAndPosition(m_RootMovementController.ActionDirection, targetPosition);
		m_RootMovementController.SetMoveModes(RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION, RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION);
	}

	/// <summary>
	/// Returns from the step-aside slot to the normal arrival position for the current direction on
	/// the same face.
	/// </summary>
	public void StopToStepAside()
	{
		NavigationCube.Face companionFace = NavigationCube.GetCubeFaceOwningEntity(this.gameObject);

		InTilePositioning positionTileHelper = companionFace.Cube.GetComponent<InTilePositioning>();
		Vector3 targetPosition = positionTileHelper.GetMoveArrivalPosition(this.gameObject, m_RootMovementController.ActionDirection, companionFace);

		m_RootMovementController.SetTargetDirectionAndPosition(m_RootMovementController.ActionDirection, targetPosition);
		m_RootMovementController.SetMoveModes(RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION, RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION);
	}

	#region ILevelEntity implementation
	/// <summary>
	/// On the first save after a section change, the companion is first moved to the section start,
	/// so the saved transform is that start pose.
	/// </summary>
	public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
	{
		if(isFirstSaveSinceSectionChange)
		{
			InitPosition();
		}

		LevelController.StateData stateData = new LevelController.StateData();
		stateData.RecordTransformData("transform", transform);
		stateData["m_HasBeenCalled"] = m_HasBeenCalled;

		return stateData;
	}

	/// <summary>
	/// Stops every coroutine (move, teleport, unset icon) before restoring state. Turn callbacks
	/// are registered here on each load unless the companion is hidden.
	/// </summary>
	public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
	{
		StopAllCoroutines();
		m_MoveCoroutine = null;

		if(!IsHiddenDuringGameplay)
		{
			TurnManager.Instance.Register(TurnManager.Faction.FACTION_PLAYER, OnTurnThink, OnTurnAction);
			TurnManager.Instance.RegisterInnerTurn(TurnManager.InnerFaction.FACTION_ACTOR, OnInnerTurn);
		}
		
		m_IsReadyToRestart = false;
		m_IsWaitingWhilePlayerIsPushing = false;

		if(m_RootMovementController != null)
		{
			// Movement parameters are reset before the saved transform is applied. The target is
			// then synced to the loaded pose so the companion does not walk back.
			m_RootMovementController.ResetAllParameters();
		}

		stateData.ApplyToNativeTransform("transform", transform);
		m_HasBeenCalled = (bool)stateData["m_HasBeenCalled"];

		if(m_RootMovementController != null)
		{
			m_RootMovementController.SetTargetDirectionAndPosition(transform.forward, transform.position);
		}
		
		DisableAllVFX();

		// A waiting companion is reattached to the current section's starting face and switched
		// back to follow.
		if (IsWaiting())
		{
			//Attach waiting companion to current section
			NavigationCube.Face face = LevelController.Instance.GetCurrentSectionStartingFace();
			if(face.IsValid)
			{
				face.AddEntity(this.gameObject, true, false, true);
			}
			SetMode(ModeType.FOLLOW);
		}

		if(SkinAnimator != null)
		{
			// Clears any queued hit so the respawn animation is not interrupted by a stale death
			// trigger.
			SkinAnimator.ResetTrigger(CompanionEntity.HIT_HASH);
			SkinAnimator.SetTrigger(CompanionEntity.RESPAWN_HASH);
		}
	}

	/// <summary>
	/// After all entities have loaded, the element glows stop and owned keys are cleared, so
	/// charges do not carry across a reload.
	/// </summary>
	private void OnLevelEntitiesStateDataLoaded(bool isCurrentSection)
	{
		foreach(KeyValuePair<string, ParticleSystem> particleSystemByKeyValue in m_ChargedElementParticleSystems)
		{
			particleSystemByKeyValue.Value.Stop();
		}

		GetComponent<LockKeysOwner>().ClearAllOwnedKeys();

		//We need to free the key ability in case we loaded states only important for the current section
		GetComponent<CompanionAbilityController>().LoadOwnedCubes();
	}
	#endregion //ILevelEntity implementation
}
