/*
 * Drives the player on a turn-based grid of navigation cube faces. While input is allowed, Update
 * reads an operation from the continuous detector and UpdateInput turns it into a push, pull,
 * attack, use, move or bounce-back. Each action sets a target direction and position on the
 * current skin's root movement controller and fires an animator trigger. Committing an action
 * calls FinishThink, which hands the think phase to the TurnManager and the optional companion.
 * FinishAction only arms a flag, and the next Update then resolves wind, after-move attacks and
 * the TurnManager's action notification. LoadStateData registers the turn callbacks and places the
 * player, so it must run before any turn is played.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A component that can be attached to a player.
/// </summary>
[RequireComponent( typeof( SkinController ) )]
[RequireComponent( typeof( FightAndDeathSkill ) )]
[RequireComponent( typeof( PlayerEntity ) )]
[RequireComponent( typeof( NavigationCubeConnector ) )]
[RequireComponent( typeof( MovementModifier ) )]
[RequireComponent( typeof( LockKeysOwner ) )]
[RequireComponent( typeof( MovingEntityMonitor ) )]
[RequireComponent( typeof( MoveableByWind ) )]
[RequireComponent( typeof( OperationContinuousDetector ) )]
public class PlayerController : MonoBehaviour, LevelController.ILevelEntity
{
	#region Singleton

	/// <summary>
	/// Cached lookup result. OnDestroy resets it to null so that a later access searches the scene
	/// again.
	/// </summary>
	private static PlayerController m_OptionnalInstance = null;
	public static PlayerController OptionnalInstance
	{
		get
		{
			if( m_OptionnalInstance == null )
			{
				// FindObjectOfType returns null when no PlayerController exists. In that case
				// every access repeats the scene search until one is found.
				m_OptionnalInstance = FindObjectOfType< PlayerController >();
			}

			return m_OptionnalInstance;
		}
	}

	#endregion

	#region Constant data

	/// <summary>
	/// The same hashes serve as animator parameter ids for SetTrigger, SetBool and GetBool, and as
	/// state short-name or tag ids in IsIdle, IsInPushPullState and IsPlayingABlockingAnimation.
	/// StringToHash yields one value per string, so a parameter and a state with the same name
	/// match.
	/// </summary>
	public static readonly int IDLE_HASH = Animator.StringToHash( "Idle" );
	public static readonly int WALK_HASH = Animator.StringToHash( "Walk" );
	public static readonly int RUN_HASH = Animator.StringToHash( "Run" );
	public static readonly int SURFACE_TYPE_HASH = Animator.StringToHash( "SurfaceType" );
	public static readonly int JUMP_HASH = Animator.StringToHash( "Jump" );
	public static readonly int BOUNCE_BACK_HASH = Animator.StringToHash( "BounceBack" );
	public static readonly int STUCK_IN_MUD_HASH = Animator.StringToHash( "StuckInMud" );

	public static readonly int START_PUSH_PULL_HASH = Animator.StringToHash( "StartPushPull" );
	public static readonly int PUSH_PULL_IDLE_HASH = Animator.StringToHash( "PushPullIdle" );
	public static readonly int PUSH_HASH = Animator.StringToHash( "Push" );
	public static readonly int PULL_HASH = Animator.StringToHash( "Pull" );
	public static readonly int END_PUSH_PULL_HASH1 = Animator.StringToHash( "EndPushPull1" );
	public static readonly int END_PUSH_PULL_HASH2 = Animator.StringToHash( "EndPushPull2" );
	public static readonly int CANCEL_PUSH_PULL_HASH = Animator.StringToHash( "CancelPushPull" );

	public static readonly int USE_SWITCH_HASH = Animator.StringToHash( "UseSwitch" );
	public static readonly int USE_BUTTON_HASH = Animator.StringToHash( "UseButton" );
	public static readonly int USE_TELEPORTER_HASH = Animator.StringToHash( "UseTeleporter" );
	public static readonly int PICKUP_ITEM_HASH = Animator.StringToHash( "PickupItem" );
	public static readonly int PICKUP_ITEM_IN_POCKET_HASH = Animator.StringToHash( "PickupItemInPocket" );
	public static readonly int SWAP_ITEM_HASH = Animator.StringToHash( "SwapItem" );
	public static readonly int GIVE_FUELROD_HASH = Animator.StringToHash( "GiveFuelRod" );
	public static readonly int GIVE_GATE_KEY_HASH = Animator.StringToHash( "GiveGateKey" );
	public static readonly int GIVE_BROKEN_LEVER_HASH = Animator.StringToHash( "GiveBrokenLever" );

	public static readonly int CLIMB_UP_HASH = Animator.StringToHash( "ClimbUp" );
	public static readonly int CLIMB_DOWN_HASH = Animator.StringToHash( "ClimbDown" );
	public static readonly int CLIMB_LEFT_HASH = Animator.StringToHash( "ClimbLeft" );
	public static readonly int CLIMB_RIGHT_HASH = Animator.StringToHash( "ClimbRight" );
	public static readonly int CLIMB_IDLE_HASH = Animator.StringToHash( "ClimbIdle" );
	public static readonly int CLIMB_REACH_HORIZONTAL_HASH = Animator.StringToHash( "ClimbReachHorizontal" );
	public static readonly int START_BEING_PUSHED_BY_WIND_HASH = Animator.StringToHash( "StartBeingPushedByWind" );
	public static readonly int WALK_DOWN_STAIRS_HASH = Animator.StringToHash( "WalkDownStair" );
	public static readonly int WALK_UP_STAIRS_HASH = Animator.StringToHash( "WalkUpStair" );
	public static readonly int DOWN_STAIRS_IDLE_HASH = Animator.StringToHash( "DownStairIdle" );
	public static readonly int UP_STAIRS_IDLE_HASH = Animator.StringToHash( "UpStairIdle" );

	public static readonly int ANIM_INDEX_HASH = Animator.StringToHash( "AnimIndex" );

	public static readonly int ASK_COMPANION_TO_STAY_HASH = Animator.StringToHash( "AskCompanionToStay" );
	public static readonly int CALL_COMPANION_WITH_TELEPORTER_HASH = Animator.StringToHash( "CallCompanionWithTeleporter" );
	public static readonly int WAIT_WHILE_COMPANION_HACK_HASH = Animator.StringToHash( "WaitWhileCompanionHack" );
	public static readonly int START_BEING_CARRIED_HASH = Animator.StringToHash( "StartBeingCarried" );
	public static readonly int STOP_BEING_CARRIED_HASH = Animator.StringToHash( "StopBeingCarried" );

	public static readonly int INITIALIZE_HASH = Animator.StringToHash( "Initialize" );

	#endregion

	#region Preallocated data

	/// <summary>
	/// FinishAction stores one of these values, and the next Update consumes it through
	/// FinishActionNow and resets it to DONT_FINISH_ACTION.
	/// </summary>
	private enum FinishActionMode
	{
		DONT_FINISH_ACTION,
		FINISH_ACTION,
		FINISH_ACTION_WITHOUT_CHECKING_WIND
	}

	/// <summary>
	/// Result of HandleUsableEntity. COMPANION_MAY_HANDLE means a companion icon was clicked, and
	/// UpdateInput calls the companion only if the player's own move then fails.
	/// </summary>
	private enum OperationHandleState
	{
		NOT_HANDLED,
		WAS_HANDLED,
		COMPANION_MAY_HANDLE
	}

	/// <summary>
	/// Move saved by HandleAttack so CompletePendingMoveAfterAction can replay it later.
	/// HandleUsableEntity resets it to Empty.
	/// </summary>
	private NavigationCube.PathLink m_PendingLinkToMove = default( NavigationCube.PathLink );

	#endregion

	#region Attributes

	private CompanionEntity m_OptionnalCompanion = null;
	private PlayerEntity m_Player;
	private FightAndDeathSkill m_DeathSkill;
	private MoveableByWind m_MoveByWind;
	private OperationContinuousDetector m_OperationDetector;
	private SkinController m_SkinController;
	private MovingEntityMonitor m_MovingMonitor;
	/// <summary>
	/// True from OnPlayerTurnThink until FinishThink, so the player commits at most one action per
	/// think phase.
	/// </summary>
	private bool m_CanHandleInput;
	private FinishActionMode m_FInishActionModeDuringNextUpdate;
	/// <summary>
	/// Trigger most recently fired by SetRootActionParamAndAnimTrigger. FinishAction reads it to
	/// see whether the animator has consumed the trigger yet.
	/// </summary>
	private int m_LastAnimTriggerSet;
	private PlayerPushPullState m_PushPullState;
	private PlayerUseItemState m_UseItemState;
	/// <summary>
	/// While non-null, UpdateInput ignores input and OnInnerTurn withholds its finished
	/// notification, leaving it to OnFinishUseUsable.
	/// </summary>
	private UsableEntity m_PendingUsableActionTarget;
	/// <summary>
	/// Parent captured in FinishThink before wind is evaluated, and restored in FinishActionNow
	/// when a blow is only scheduled.
	/// </summary>
	private Transform m_ParentBeforeBeingBlown;
	/// <summary>
	/// Set when an inner turn is requested outside the think phase, and consumed by
	/// OnPlayerTurnThink.
	/// </summary>
	private bool m_ShouldStartAnInnerTurnInNextThinkPhase;

	#endregion

	#region MonoBehaviour implementation

	/// <summary>
	/// Caches the required components and wires the death delegate and wind callbacks. OnEnable and
	/// Start depend on these fields, and Unity runs Awake before both.
	/// </summary>
	void Awake()
	{
		m_SkinController = GetComponent< SkinController >();
		m_Player = gameObject.GetComponent< PlayerEntity >();
		m_DeathSkill = GetComponent< FightAndDeathSkill >();
		m_DeathSkill.RegisterDyingDelegate( m_Player.Die );
		m_MoveByWind = GetComponent< MoveableByWind >();
		m_MoveByWind.RegisterBlewCallbacks( OnBlewStart, OnBlewEnd );
		m_OperationDetector = GetComponent< OperationContinuousDetector >();
		m_MovingMonitor = GetComponent<MovingEntityMonitor>();

		var connector = GetComponent< NavigationCubeConnector >();
		// This component places the player itself during loading through InitPosition, and the
		// flag tells the connector so.
		connector.WillResetMyTransformDuringLoading = true;
	}

	void Start()
	{
		// Resolved in Start rather than Awake so that every Awake has run before
		// CompanionEntity.OptionnalInstance is read. The result is null when the level has no
		// companion.
		m_OptionnalCompanion = CompanionEntity.OptionnalInstance;
		m_OperationDetector.Init( this, m_OptionnalCompanion );
	}

	void OnEnable()
	{
		// The state behaviours come from the skin active at enable time, so push-pull and use-item
		// callbacks target that skin's animator.
		Animator anim = m_SkinController.CurrentSkin.Animator;
		m_PushPullState = anim.GetBehaviour< PlayerPushPullState >();
		m_UseItemState = anim.GetBehaviour< PlayerUseItemState >();
	}

	void Update()
	{
		// With gameplay input off, the cached operation is dropped so that a stale input is not
		// replayed later. This early return also postpones any armed FinishActionNow until input
		// is back.
		if( !InputManager.Instance.IsGameplayInputEnabled )
		{
			m_OperationDetector.ClearChachedOperation();
			return;
		}

		// Input is read only in the player's think phase (m_CanHandleInput), outside an inner
		// turn, outside a teleporter-tagged animation, while alive, and once the companion is
		// ready.
		if( m_CanHandleInput &&
				!TurnManager.Instance.IsInnerPhase &&
				!IsPlayingABlockingAnimation() &&
				m_DeathSkill.IsAlive &&
				IsCompanionReadyForNextAction() )
		{
			UpdateInput();
		}

		// This runs even when input was not handled this frame, so an action armed by FinishAction
		// completes one frame later.
		if( m_FInishActionModeDuringNextUpdate != FinishActionMode.DONT_FINISH_ACTION )
		{
			FinishActionNow();
		}
	}

	private bool IsCompanionReadyForNextAction()
	{
		// With no companion there is nothing to wait for.
		if( m_OptionnalCompanion == null )
		{
			return true;
		}

		return m_OptionnalCompanion.IsReadyForNextAction();
	}

	private void OnDestroy()
	{
		m_OptionnalInstance = null;
	}

	/// <summary>
	/// Called from LoadStateData. It resets the root movement parameters, attaches the player to a
	/// face and snaps the transform to that face's start pose.
	/// </summary>
	private void InitPosition()
	{
		RootMovementController root = m_SkinController.CurrentSkin.RootMovementController;
		root.ResetAllParameters();

		NavigationCube.Face owner = LevelController.Instance.GetCurrentSectionStartingFace();
		// Falls back to whatever face currently owns the player when the section defines no valid
		// starting face.
		if( !owner.IsValid )
		{
			owner = NavigationCube.GetCubeFaceOwningEntity( gameObject );
		}

		owner.AddEntity( gameObject, true, false, true );

		// Placer le joueur au niveau de la face de départ de la zone.
		Quaternion rot = Quaternion.identity;
		Vector3 playerPos = owner.Cube.GetComponent< InTilePositioning >().GetStartSectionPosition( gameObject, out rot );
		transform.position = playerPos;
		transform.rotation = rot;

		// Aligning the root controller's target with the snapped transform keeps it from moving
		// the player back toward an older target.
		root.SetTargetDirectionAndPosition( transform.forward, playerPos );
	}

	/// <summary>
	/// Both icons are hidden first and then at most one is shown: "call" when the companion is
	/// waiting, otherwise "wait" when the player holds the teleporter key.
	/// </summary>
	public void ShowHideTeleporterIcons( bool shouldShow )
	{
		HUD.Instance.Hide( "wait" );
		HUD.Instance.Hide( "call" );

		if( shouldShow && m_OptionnalCompanion != null )
		{
			if( m_OptionnalCompanion.IsWaiting() )
			{
				HUD.Instance.Show( "call" );
			}
			else
			{
				LockKeysOwner keysOwner = GetComponent< LockKeysOwner >();
				if( keysOwner != null && keysOwner.HasKey( GlobalParameters.Instance.TeleporterKey ) )
				{
					HUD.Instance.Show( "wait" );
				}
			}
		}
	}

	#endregion

	#region Actions

	#region PrePush

	/// <summary>
	/// Starts the grab pose without moving anything. A zero TriggerHashAfterPrePushPull queues no
	/// follow-up push or pull, and keeping root.TargetPosition leaves the player in place.
	/// Returning true makes UpdateInput call the companion, but the think phase is not finished
	/// here.
	/// </summary>
	private bool HandlePrePushPush( MoveableEntity moveableEntity, NavigationCube.Direction potentialPushDirection )
	{
		if( !moveableEntity.gameObject.activeSelf )
		{
			return false;
		}

		m_PushPullState.Moveable = moveableEntity;
		m_PushPullState.TriggerHashAfterPrePushPull = 0;

		RootMovementController root = m_SkinController.CurrentSkin.RootMovementController;
		SetRootActionParamAndAnimTrigger(
				NavigationCube.FACE_DIRECTIONS[ potentialPushDirection ],
				root.TargetPosition,
				START_PUSH_PULL_HASH );

		return true;
	}

	private void HandleCancelPrePushPush()
	{
		RootMovementController root = m_SkinController.CurrentSkin.RootMovementController;
		// Keeps the current action direction and target position so that only the animation
		// changes.
		SetRootActionParamAndAnimTrigger( root.ActionDirection, root.TargetPosition, CANCEL_PUSH_PULL_HASH );
	}

	#endregion PrePush

	#region GridMove

	/// <summary>
	/// Paired with EndUpdatingFaceEntities around Move, so each TriggerController on the face
	/// evaluates its occupants as one batch around the change.
	/// </summary>
	private void StartUpdatingFaceEntities( NavigationCube.Face face )
	{
		var occupants = face.GetEntities< TriggerController >();
		foreach( var occupant in occupants )
		{
			occupant.StartUpdatingOccupants();
		}
	}

	private void EndUpdatingFaceEntities( NavigationCube.Face face )
	{
		var occupants = face.GetEntities< TriggerController >();
		foreach( var occupant in occupants )
		{
			occupant.EndUpdatingOccupants();
		}
	}

	/// <summary>
	/// The player is registered on the face the object is leaving, then the companion is told to
	/// follow and the object moves. If the animator is not yet in a push-pull state,
	/// START_PUSH_PULL plays first and TriggerHashAfterPrePushPull chains PUSH after it.
	/// UpdateInput calls FinishThink when this returns true.
	/// </summary>
	private bool HandlePush( OperationDetector.Operation operation )
	{
		// Move back to cube of object.
		MoveableEntity moveableEntity = operation.m_InteractiveObject;

		if( !moveableEntity.gameObject.activeSelf )
		{
			return false;
		}

		NavigationCube.Face initialFace = NavigationCube.GetCubeFaceOwningEntity( moveableEntity.gameObject );
		NavigationCube.Direction pushDirection = operation.m_Direction;
		
		StartUpdatingFaceEntities( initialFace );
		m_MovingMonitor.LogicalMovingState = true;

		// Still allow moving even if source face is not used as container anymore.
		initialFace.AddEntity( gameObject, true, false, true );

		CallCompanion( operation );
		moveableEntity.Move( pushDirection );

		EndUpdatingFaceEntities( initialFace );

		int animHash = IsInPushPullState() ? PUSH_HASH : START_PUSH_PULL_HASH;

		RootMovementController root = m_SkinController.CurrentSkin.RootMovementController;
		m_PushPullState.Moveable = moveableEntity;
		m_PushPullState.TriggerHashAfterPrePushPull = PUSH_HASH;
		SetRootActionParamAndAnimTrigger(
				NavigationCube.FACE_DIRECTIONS[ pushDirection ],
				root.TargetPosition,
				animHash );

		return true;
	}

	/// <summary>
	/// Unlike a push, the player's own face is bracketed and the player moves to the link's
	/// destination face. The animation direction is the opposite of the move so that the player
	/// keeps facing the object while backing away.
	/// </summary>
	private bool HandlePull( OperationDetector.Operation operation )
	{
		MoveableEntity moveableEntity = operation.m_InteractiveObject;

		if( !moveableEntity.gameObject.activeSelf )
		{
			return false;
		}

		m_MovingMonitor.LogicalMovingState = true;
		NavigationCube.Face initialFace = NavigationCube.GetCubeFaceOwningEntity( gameObject );
		StartUpdatingFaceEntities( initialFace );
		operation.m_Link.DestinationFace.AddEntity( gameObject, true, false, true );

		CallCompanion( operation );
		moveableEntity.Move( operation.m_Direction );

		EndUpdatingFaceEntities( initialFace );

		int animHash = IsInPushPullState() ? PULL_HASH : START_PUSH_PULL_HASH;

		NavigationCube.Direction direction = NavigationCube.GetOppositeDirection( operation.m_Direction );
		RootMovementController root = m_SkinController.CurrentSkin.RootMovementController;
		m_PushPullState.Moveable = moveableEntity;
		m_PushPullState.TriggerHashAfterPrePushPull = PULL_HASH;
		SetRootActionParamAndAnimTrigger(
				NavigationCube.FACE_DIRECTIONS[ direction ],
				root.TargetPosition,
				animHash );

		return true;
	}

	/// <summary>
	/// Attacks are delegated to the companion, so this needs a following companion and a player not
	/// stuck in mud. A false result lets UpdateInput try usables and plain moves next.
	/// </summary>
	private bool HandleAttack( NavigationCube.PathLink linkToAttackable )
	{
		if( !IsFollowedByCompanion )
		{
			return false;
		}

		if( IsBlockedInMudTrap() )
		{
			return false;
		}

		bool isCommandValid = m_OptionnalCompanion.CommandAttack( linkToAttackable );

		if( isCommandValid )
		{
			m_MovingMonitor.LogicalMovingState = true;

			// Marking the link WALK before saving it lets the later replay through HandleMove pass
			// its link-type check, which rejects NONE, BLOCKED and BIG_JUMP.
			linkToAttackable.LinkTypeValue = NavigationCube.PathLink.LinkType.WALK;
			SavePendingLinkToMoveIfNeeded(linkToAttackable);
			FinishThink();
		}

		return isCommandValid;
	}

	// Also handles teleporter case.
	private OperationHandleState HandleUsableEntity( NavigationCube.PathLink linkToReachUsable, UsableEntity useable = null )
	{
		// Both pending fields are reset first, so a NOT_HANDLED result leaves no stale target or
		// saved move.
		m_PendingUsableActionTarget = null;
        m_PendingLinkToMove = NavigationCube.PathLink.Empty;

        // Try and look for a valid usable anchored on the destination face
        if ( useable == null )
		{
			// Every entity on the destination face contributes the UsableEntity components on
			// itself and its parents. The player's usable wins, and the companion's usable is only
			// a fallback. The query is deferred, so the second FirstOrDefault evaluates it again.
			IEnumerable< UsableEntity > usables = linkToReachUsable.DestinationFace.GetEntities().SelectMany( arg => arg.GetComponentsInParent<UsableEntity>() );
			useable = usables.FirstOrDefault( arg => ( arg != null )&&arg.CanBeUsed( gameObject, true ) );

			if( useable == null && m_OptionnalCompanion != null )
			{
				// Companion may use the usable.
				useable = usables.FirstOrDefault( arg => ( arg != null )&&arg.CanBeUsed( m_OptionnalCompanion.gameObject, true ) );
			}
		}

		if( useable == null )
		{
			return OperationHandleState.NOT_HANDLED;
		}

        BlockerToggler blocker = useable.GetComponent< BlockerToggler >();
		/// The useable may be reachable only from an adjacent face
		NavigationCube.Face playerFace = NavigationCube.GetCubeFaceOwningEntity( gameObject );
		// A SAME_TILE usable requires the link to end on the player's own face. Any other location
		// accepts WALK or BLOCKED links, or any link when the usable carries a BlockerToggler.
		bool isValidLink = ( useable.UserLocation == UsableEntity.CallerLocation.SAME_TILE
				? linkToReachUsable.DestinationFace.Equals( playerFace )
				: linkToReachUsable.LinkTypeValue == NavigationCube.PathLink.LinkType.WALK
					|| linkToReachUsable.LinkTypeValue == NavigationCube.PathLink.LinkType.BLOCKED
                    || blocker != null);

		if( !isValidLink )
		{
			return OperationHandleState.NOT_HANDLED;
		}

        // A companion-type icon is clicked for the player instead of being used directly. The
        // player plays no animation in that case.
        UseIconButton iconButton = useable.GetComponent<UseIconButton>();
        if (iconButton != null && iconButton.IconTypeValue == UseIconButton.IconType.COMPANION)
        {
            if(m_OptionnalCompanion != null && m_OptionnalCompanion.IsFollowing())
            {
                iconButton.ClickMe();

                // allow companion to move
                return OperationHandleState.COMPANION_MAY_HANDLE;
            }
            return OperationHandleState.NOT_HANDLED;
        }
        else if ( useable.CanBeUsed( gameObject, true ) )
		{
			// The pose reference falls back from the explicit anchor to the first child
			// MeshRenderer, then to the usable's own transform.
			Transform useableTransform = useable.UseTransformAnchor;

			if( useableTransform == null )
			{
				var meshRenderer = useable.transform.GetComponentInChildren< MeshRenderer >();
				useableTransform = meshRenderer != null ? meshRenderer.transform : useable.transform;
			}

			// This is the flattened direction toward the anchor. By default the player turns
			// toward it on the spot, and the mode switch below can replace both direction and
			// position.
			Vector3 playerOrientation = ( useableTransform.position - transform.position );
			playerOrientation.y = 0.0f;
			playerOrientation.Normalize();

			Vector3 playerPosition = transform.position;

			// USE_SWITCH stays the animation for any mode the switch does not list.
			int animHash = USE_SWITCH_HASH;

			switch( useable.Mode )
			{
				case UsableEntity.UseableMode.USE:
				{
					playerOrientation = useableTransform.forward ;
					playerPosition = useableTransform.position ;

					SwitchEntity switchEntity = useable.GetComponent<SwitchEntity>();
					if( switchEntity != null )
					{
						if( switchEntity.ShapeValue == SwitchEntity.Shape.BUTTON )
						{
							animHash = USE_BUTTON_HASH;
						}

						switchEntity.PlaySwitchAnimation();
					}
					break;
				}
				case UsableEntity.UseableMode.PICKUP:
				{
					animHash = PICKUP_ITEM_HASH;
					LockKeyDispenser keyDispenser = useable.GetComponent<LockKeyDispenser>();
					if( keyDispenser != null )
					{
						// The first key that matches decides the animation. The teleporter key
						// gives the in-pocket pickup, and an exclusive key while an item is
						// already held gives the swap.
						foreach( var keyQuantityDispensed in keyDispenser.KeysDispensedOnUse )
						{
							if( keyQuantityDispensed.Key.Equals( GlobalParameters.Instance.TeleporterKey ) )
							{
								animHash = PICKUP_ITEM_IN_POCKET_HASH;
								break;
							}
							else if( keyQuantityDispensed.Value.IsExclusive && m_Player.PickedItem != null )
							{
								animHash = SWAP_ITEM_HASH;
								break;
							}
						}
					}
					break;
				}
				case UsableEntity.UseableMode.USE_PICKUP:
				{
					// Exception !
					if( useable.UserLocation == UsableEntity.CallerLocation.ADJACENT_TILE )
					{
						animHash = GIVE_FUELROD_HASH;
						// The player stands 1.25 units short of the usable's face along the link
						// direction. For example, with a face point of (5,0,3) and a link
						// direction of (1,0,0), the position is (3.75,0,3).
						playerPosition = linkToReachUsable.DestinationFace.GetWorldPositionAwayFromFace() - NavigationCube.FACE_DIRECTIONS[linkToReachUsable.GetDirection()] * 1.25f;
					}
					else if( useable.GetComponent<Gate>() != null )
					{
						// The player is placed on the gate side it already faces. If the
						// orientation has a positive component along the gate's right, ratio is -1
						// and the player faces +right from anchor −0.7·right −0.7·forward.
						// Otherwise the whole pose is mirrored.
						float ratio = Vector3.Dot( playerOrientation, useable.transform.right ) > 0.0f ? -1.0f : 1.0f;
						playerOrientation = useable.transform.right * -ratio;
						playerPosition = useableTransform.position + (useable.transform.right * ratio * 0.7f) + (useable.transform.forward * ratio * 0.7f);
						animHash = GIVE_GATE_KEY_HASH;
					}
					else
					{
						playerOrientation = useableTransform.forward;
						playerPosition = useableTransform.position;
						animHash = GIVE_BROKEN_LEVER_HASH;
					}
					break;
				}
			}

			SetRootActionParamAndAnimTrigger( playerOrientation, playerPosition, animHash );
			// Storing the target blocks further input until OnFinishUseUsable clears it. The
			// use-item state is asked to report when its animation ends.
			m_PendingUsableActionTarget = useable;
			m_UseItemState.WarnPlayerWhenUseStateIsFinished();
			return OperationHandleState.WAS_HANDLED;
		}

		return OperationHandleState.NOT_HANDLED;
	}

	/// <summary>
	/// Only accepted from an idle pose, where climb and stair idles also count. The link is
	/// searched with the NOT_REACHABLE mask. This path neither calls the companion nor finishes the
	/// think phase.
	/// </summary>
	public bool CommandUse( UsableEntity useable, NavigationCube.Face useableFace )
	{
		if( IsIdle() )
		{
			NavigationCube.Face face = NavigationCube.GetCubeFaceOwningEntity( gameObject );
			NavigationCube.PathLink link = face.GetPathLinkToTargetCubeFace( useableFace, NavigationCube.PathLinksSearchMask.NOT_REACHABLE );
			return HandleUsableEntity( link, useable ) == OperationHandleState.WAS_HANDLED;
		}

		return false;
	}

	public UsableEntity PendingUsableActionTarget
	{
		get
		{
            return m_PendingUsableActionTarget;
		}
	}

    private void SavePendingLinkToMoveIfNeeded(NavigationCube.PathLink linkToMove)
    {
        // A same-face link is not saved. A saved link registers the player on its destination face
        // at once, which is why the replay skips that step.
        if (!linkToMove.DestinationFace.Equals(linkToMove.OriginFace))
        {
            m_PendingLinkToMove = linkToMove;
            m_PendingLinkToMove.DestinationFace.AddEntity(gameObject, true, false, true);
        }
    }

    /// <summary>
    /// Requires a pending target. Applying the use then starts an inner turn, whose completion
    /// OnFinishUseUsable reports.
    /// </summary>
    public void OnUseUsable()
	{
        m_PendingUsableActionTarget.Use(gameObject, true);
		TurnManager.Instance.StartInnerTurn();
	}

	public void OnFinishUseUsable()
	{
		m_PendingUsableActionTarget = null;
		// This supplies the inner-turn notification that OnInnerTurn withheld while the usable was
		// pending.
		TurnManager.Instance.NotifyFinishedInnerTurn(OnInnerTurn);
    }

    public void CompletePendingMoveAfterAction()
    {
        // Rebuilds a MOVE_USE operation from the saved link. Passing false skips face
        // registration, the companion call and FinishThink, since those already happened when the
        // attack was committed.
        OperationDetector.Operation movementOP = new OperationDetector.Operation();
        movementOP.m_Type = OperationDetector.Operation.Type.MOVE_USE;
        movementOP.m_Link = m_PendingLinkToMove;
        movementOP.m_Direction = m_PendingLinkToMove.GetDirection();

        HandleMove(movementOP, false);
    }

    public void StartToAskCompanionToGiveWay()
	{
		// There is no null check, so callers must ensure a companion exists before calling this
		// method or the next.
		m_OptionnalCompanion.StartToStepAside();
	}

	public void StopToAskCompanionToGiveWay()
	{
		m_OptionnalCompanion.StopToStepAside();
	}


	/// <summary>
	/// The player turns toward the console and moves to the in-tile arrival position on its own
	/// face in that direction, then ends the think phase.
	/// </summary>
	public void WaitCompanionWhileHeIsHacking( Vector3 positionOfTheControlPanel )
	{
		Vector3 dirToConsole = ( positionOfTheControlPanel - transform.position ).normalized;

		NavigationCube.Face faceSelected = NavigationCube.GetCubeFaceOwningEntity( gameObject );
		Vector3 hackPosition = faceSelected.Cube.GetComponent<InTilePositioning>()
				.GetMoveArrivalPosition( gameObject, dirToConsole, faceSelected );

		SetRootActionParamAndAnimTrigger( dirToConsole,
			hackPosition,
			WAIT_WHILE_COMPANION_HACK_HASH );

		FinishThink();
	}

	/// <summary>
	/// The teleporter key is required, but it is consumed only if the companion accepts the wait.
	/// The player turns toward the companion without moving and without finishing the think phase.
	/// </summary>
	public bool CommandAskCompanionToWait()
	{
		if( m_OptionnalCompanion == null )
		{
			return false;
		}

		LockKeysOwner keysOwner = GetComponent< LockKeysOwner >();
		if( keysOwner != null && keysOwner.HasKey( GlobalParameters.Instance.TeleporterKey ) )
		{
			bool teleporterValid = m_OptionnalCompanion.CommandWait();
			if( teleporterValid )
			{
				keysOwner.ConsumeKey( GlobalParameters.Instance.TeleporterKey );

				Vector3 dirToCompanion = m_OptionnalCompanion.transform.position - transform.position;

				SetRootActionParamAndAnimTrigger(
						dirToCompanion.normalized,
						transform.position,
						ASK_COMPANION_TO_STAY_HASH );

				return true;
			}
		}

		return false;
	}

	public bool CommandTeleportCompanion()
	{
		if( m_OptionnalCompanion == null )
		{
			return false;
		}

		// A climb idle is not accepted, while a stair idle still counts as idle.
		if( !IsIdle( shouldIncludeClimbIdle : false ) )
		{
			return false;
		}

		NavigationCube.Face owner = NavigationCube.GetCubeFaceOwningEntity( gameObject );
		if( owner.IsValid )
		{
			bool teleporterValid = m_OptionnalCompanion.CommandPrepareToTeleport();
			if( teleporterValid )
			{
				Vector3 dirToTeleporter = Vector3.forward;
				// GetTeleportPosition supplies the facing through its out parameter, which
				// overwrites the forward default.
				Vector3 teleportPosition = owner.Cube.GetComponent< InTilePositioning >().GetTeleportPosition( gameObject, m_OptionnalCompanion.transform.position, out dirToTeleporter );

				SetRootActionParamAndAnimTrigger(
						dirToTeleporter,
						teleportPosition,
						CALL_COMPANION_WITH_TELEPORTER_HASH );

				return true;
			}
		}

		return false;
	}

	public void OnTeleportCompanion()
	{
		if( m_OptionnalCompanion != null )
		{
			// The companion is sent to the face that owns the player at this moment.
			m_OptionnalCompanion.Teleport( NavigationCube.GetCubeFaceOwningEntity( gameObject ) );
		}
	}

	public bool IsBlockedInMudTrap()
	{
		MovementModifier modifier = GetComponent< MovementModifier >();
		return modifier.IsEntityRestrained();
	}

	/// <summary>
	/// These checks decide whether the next walk may start as soon as the current one decelerates.
	/// It must be a real WALK between two faces, not against the wind, and not blocked by animation
	/// or mud.
	/// </summary>
	private bool CanDoChainedRun( NavigationCube.PathLink linkToFollow )
	{
		if( !InputManager.Instance.IsGameplayInputEnabled )
		{
			return false;
		}

		NavigationCube.PathLink.LinkType typeOfNextLink = linkToFollow.LinkTypeValue;
		if( typeOfNextLink != NavigationCube.PathLink.LinkType.WALK )
		{
			return false;
		}

		if( linkToFollow.DestinationFace.Equals( linkToFollow.OriginFace ) )
		{
			return false;
		}

		if( m_MoveByWind != null && m_MoveByWind.IsLinkDirectionAgainstWind( linkToFollow ) )
		{
			return false;
		}

		if( IsPlayingABlockingAnimation() )
		{
			return false;
		}

		if( IsBlockedInMudTrap() )
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Returns false only for unusable link types or a move against the wind, which makes
	/// UpdateInput try a bounce-back. A same-face link returns true with no action, so UpdateInput
	/// neither calls the companion nor ends the think phase. Mud plays the stuck animation but
	/// still uses up the turn.
	/// </summary>
	private bool HandleMove( OperationDetector.Operation operation, bool shoulCallCompanionAndFinishThink = true )
	{
		NavigationCube.PathLink link = operation.m_Link;

		// Check link is valid.
		NavigationCube.PathLink.LinkType linkType = link.LinkTypeValue;
		if( linkType == NavigationCube.PathLink.LinkType.NONE ||
				linkType == NavigationCube.PathLink.LinkType.BLOCKED ||
				linkType == NavigationCube.PathLink.LinkType.BIG_JUMP )
		{
			return false;
		}

		// Ignore moves to the same face.
		if( link.DestinationFace.Equals( link.OriginFace ) )
		{
			return true;
		}

		if( m_MoveByWind != null && m_MoveByWind.IsLinkDirectionAgainstWind( link ) )
		{
			// Bounce back.
			return false;
		}

		if( IsBlockedInMudTrap() )
		{
			RootMovementController root = m_SkinController.CurrentSkin.RootMovementController;
			SetRootActionParamAndAnimTrigger( root.ActionDirection, root.TargetPosition, STUCK_IN_MUD_HASH );

			if( shoulCallCompanionAndFinishThink )
			{
				CallCompanion( operation );
				FinishThink();
			}

			return true;
		}

		m_MovingMonitor.LogicalMovingState = true;

		NavigationCube.Face prevFace = link.OriginFace;

		if( shoulCallCompanionAndFinishThink )
		{
			link.DestinationFace.AddEntity( gameObject, true, false, true );
			CallCompanion( operation );
		}

		NavigationCube.Direction moveDirection = operation.m_Direction;

		NavigationCube cube = link.DestinationFace.Cube;
		Vector3 arrivalPosition = cube.GetComponent< InTilePositioning >().GetMoveArrivalPosition( gameObject );
		Vector3 actionDirection = NavigationCube.FACE_DIRECTIONS[ moveDirection ];

		if( linkType == NavigationCube.PathLink.LinkType.JUMP )
		{
			// AnimIndex is set before the trigger so that the jump transition reads it: 0 when the
			// destination is WALK_OR_CLIMB, −1 otherwise.
			m_SkinController.CurrentSkin.Animator.SetInteger( ANIM_INDEX_HASH, link.DestinationFace.GetReachability() == NavigationCube.ReachabilityType.WALK_OR_CLIMB ? 0 : -1 );
			SetRootActionParamAndAnimTrigger( actionDirection, arrivalPosition, JUMP_HASH );
		}
		else if( linkType == NavigationCube.PathLink.LinkType.WALK_DOWN_STAIRS )
		{
			SetRootActionParamAndAnimTrigger( actionDirection, arrivalPosition, WALK_DOWN_STAIRS_HASH );
		}
		else if( linkType == NavigationCube.PathLink.LinkType.WALK_UP_STAIRS )
		{
			SetRootActionParamAndAnimTrigger( actionDirection, arrivalPosition, WALK_UP_STAIRS_HASH );
		}
		else if( link.DestinationFace.FaceID != NavigationCube.Direction.UP &&
		         link.DestinationFace.FaceID != NavigationCube.Direction.STAIRS_ANCHOR )
		{
			int animHash = CLIMB_IDLE_HASH;

			actionDirection = NavigationCube.FACE_DIRECTIONS[ NavigationCube.GetOppositeDirection( link.DestinationFace.FaceID ) ];

			if( moveDirection == NavigationCube.Direction.UP ||
			    moveDirection == NavigationCube.Direction.DOWN )
			{
				// Vertical move.
				bool isGoingUp = ( arrivalPosition.y > transform.position.y );

				if( isGoingUp )
				{
					// The hang point sits one unit lower and 0.4 units off the wall. For example,
					// an arrival of (2,3,0) with an action direction of (0,0,1) becomes
					// (2,2,−0.4).
					arrivalPosition += Vector3.down - actionDirection * 0.4f;
				}
				else
				{
					arrivalPosition.y += 0.2f;
				}

				m_SkinController.CurrentSkin.Animator.SetBool( CLIMB_REACH_HORIZONTAL_HASH, false );
				animHash = isGoingUp ? CLIMB_UP_HASH : CLIMB_DOWN_HASH;
			}
			else
			{
				// Horizontal move.
				float userRightDotMoveDir = Vector3.Dot( transform.right, NavigationCube.FACE_DIRECTIONS[ moveDirection ] );
				animHash = userRightDotMoveDir > 0.0f ? CLIMB_RIGHT_HASH : CLIMB_LEFT_HASH;
			}

			SetRootActionParamAndAnimTrigger( actionDirection, arrivalPosition, animHash );
		}
		else if( prevFace.FaceID != NavigationCube.Direction.UP &&
				 prevFace.FaceID != NavigationCube.Direction.STAIRS_ANCHOR )
		{
			actionDirection = NavigationCube.FACE_DIRECTIONS[ NavigationCube.GetOppositeDirection( prevFace.FaceID ) ];
			
			m_SkinController.CurrentSkin.Animator.SetBool( CLIMB_REACH_HORIZONTAL_HASH, true );
			int animHash = arrivalPosition.y > transform.position.y ? CLIMB_UP_HASH : CLIMB_DOWN_HASH;
			SetRootActionParamAndAnimTrigger( actionDirection, arrivalPosition, animHash );
		}
		else
		{
			// The surface type feeds the run animation: 1 for a cracked tile, 2 for a vine face on
			// a VinesBridge, 0 otherwise.
			if( cube.GetComponent<CrackedTile>() != null )
			{
				m_SkinController.CurrentSkin.Animator.SetInteger( SURFACE_TYPE_HASH, 1 );
			}
			else if( cube.GetComponentInParent<VinesBridge>() != null 
				&& link.DestinationFace.GetMaterial() == NavigationCube.MaterialType.VINE )
			{
				m_SkinController.CurrentSkin.Animator.SetInteger( SURFACE_TYPE_HASH, 2 );
			}
			else
			{
				m_SkinController.CurrentSkin.Animator.SetInteger( SURFACE_TYPE_HASH, 0 );
			}

			SetRootActionParamAndAnimTrigger( actionDirection, arrivalPosition, RUN_HASH );
		}

		if( shoulCallCompanionAndFinishThink )
		{
			FinishThink();
		}

		return true;
	}

	private bool HandleBounceBack( NavigationCube.Direction operationDirection )
	{
		// Only horizontal directions can bounce.
		if( operationDirection == NavigationCube.Direction.NONE ||
				operationDirection == NavigationCube.Direction.UP || 
				operationDirection == NavigationCube.Direction.DOWN )
		{
			return false;
		}

		// The bounce only plays from a plain Idle; climb and stair idles are excluded. The player
		// stays in place and faces the blocked direction.
		if( IsIdle( shouldIncludeClimbIdle : false, shouldIncludeStairIdle : false ) )
		{
			SetRootActionParamAndAnimTrigger( NavigationCube.FACE_DIRECTIONS[ operationDirection ],
					transform.position,
					BOUNCE_BACK_HASH );

			return true;
		}

		return false;
	}

	public bool CommandBigJump( NavigationCube.Face goalFace )
	{
		// The jump only starts when the player is free of mud, the companion is following and the
		// goal is valid. The method reports true in every case.
		if( !IsBlockedInMudTrap() && IsFollowedByCompanion && goalFace.IsValid )
		{
			NavigationCube.Face faceSelected = NavigationCube.GetCubeFaceOwningEntity( gameObject );
			// The facing is the normalized grid offset between the two faces. The player is
			// registered on the goal face before the carry starts.
			Vector3 arrivaleDirection = ( goalFace.GetGridPositionAwayFromFace() -
				faceSelected.GetGridPositionAwayFromFace() ).normalized;

			Vector3 hoveringStartPosition = faceSelected.Cube.GetComponent<InTilePositioning>()
				.GetStartStopPositionForHovering( true, arrivaleDirection );

			goalFace.AddEntity( gameObject, true, false, true );

			SetRootActionParamAndAnimTrigger( arrivaleDirection, hoveringStartPosition, START_BEING_CARRIED_HASH );

			m_OptionnalCompanion.CommandBigJump( goalFace );

			FinishThink();
		}

		return true;
	}

	public void StartLanding( NavigationCube.Face destinationFace, Vector3 direction )
	{
		// The arrival position comes from the destination cube, and the STOP_BEING_CARRIED trigger
		// drives the player there. A companion is required.
		Vector3 arrivalPosition = destinationFace.Cube.GetComponent< InTilePositioning >().GetMoveArrivalPosition( gameObject );

		transform.parent = destinationFace.Cube.transform;
		transform.parent = m_OptionnalCompanion.transform;

		SetRootActionParamAndAnimTrigger( direction, arrivalPosition, STOP_BEING_CARRIED_HASH );
	}

	public void OnGrabbedByCompanion(int isGrabbed)
	{
		if (m_OptionnalCompanion == null)
		{
			return;
		}

		// A non-zero value parents the player to the companion. Zero parents it back to the cube
		// of the face that owns it.
		if (isGrabbed != 0)
		{
			transform.parent = m_OptionnalCompanion.transform;
		}
		else
		{
			NavigationCube.Face owner = NavigationCube.GetCubeFaceOwningEntity(gameObject);
			transform.parent = owner.Cube.transform;
		}
	}


	#endregion GridMove

	#region Input management

	private void UpdateInput()
	{
		// A usable in progress blocks every new operation until OnFinishUseUsable.
		if( m_PendingUsableActionTarget != null )
		{
			return;
		}

		OperationDetector.Operation operation = m_OperationDetector.GetOperation();
		if( operation == null )
		{
			return;
		}

		bool shouldCallCompanion = false;

		switch( operation.m_Type )
		{
			case OperationDetector.Operation.Type.PRE_PUSH_PULL:
			{
				// A pre-push does not end the think phase, so the player can still push or pull on
				// a later frame of the same phase.
				shouldCallCompanion = HandlePrePushPush( operation.m_InteractiveObject, operation.m_Direction );
				break;
			}
			case OperationDetector.Operation.Type.PUSH:
			{
				// The push and pull handlers call the companion themselves, so only FinishThink
				// remains here.
				if( HandlePush( operation ) )
				{
					FinishThink();
				}
				break;
			}
			case OperationDetector.Operation.Type.PULL:
			{
				if( HandlePull( operation ) )
				{
					FinishThink();
				}
				break;
			}
			case OperationDetector.Operation.Type.CANCEL_PRE_PUSH_PULL:
			{
				HandleCancelPrePushPush();
				shouldCallCompanion = true;
				break;
			}
			case OperationDetector.Operation.Type.MOVE_USE:
			{
                // The order of priority is attack, then usable, then plain move, then the
                // companion icon, then bounce-back. Each later handler runs only if the earlier
                // ones failed.
                if (!HandleAttack(operation.m_Link))
				{
                    OperationHandleState usableState = HandleUsableEntity(operation.m_Link);
                    shouldCallCompanion = usableState == OperationHandleState.WAS_HANDLED;
					if( !shouldCallCompanion )
					{
						if( !HandleMove( operation ) )
						{
							shouldCallCompanion = usableState == OperationHandleState.COMPANION_MAY_HANDLE;
							if( !shouldCallCompanion )
							{
								shouldCallCompanion = HandleBounceBack( operation.m_Direction );
							}
						}
					}
				}
				break;
			}
			default:
			{
				// Any other operation type only tries a bounce-back.
				shouldCallCompanion = HandleBounceBack( operation.m_Direction );
				break;
			}
		}
		
		// Reached for a pre-push, a cancel, a handled usable, a companion icon, or a successful
		// bounce-back. Moves, pushes, pulls and attacks are excluded because they call the
		// companion or finish the think phase on their own.
		if( shouldCallCompanion )
		{
			CallCompanion( operation );
		}
	}
	
	#endregion Input management

	#region Chained moves

	public void OnDecelerate()
	{
		// PreviewCachedOperation looks at the next input without consuming it. UpdateInput will
		// read it again once the turn returns to the player.
		OperationDetector.Operation operation = m_OperationDetector.PreviewCachedOperation();
		if( operation == null )
		{
			return;
		}
		
		switch( operation.m_Type )
		{
			case OperationDetector.Operation.Type.MOVE_USE:
			{
				if( CanDoChainedRun( operation.m_Link ) )
				{
					if( m_OptionnalCompanion != null )
					{
						// Both actions are finished early so that the chained walk can begin
						// without a stop in idle.
						m_OptionnalCompanion.FinishActionIfYouCan();
					}

					FinishAction();
				}
				break;
			}
		}
	}

	#endregion Chained moves
	
	#endregion Actions

	public bool IsFollowedByCompanion
	{
		get
		{
			// The companion must exist, be active and be in follow mode.
			return m_OptionnalCompanion != null && m_OptionnalCompanion.gameObject.activeSelf && m_OptionnalCompanion.IsFollowing();
		}
	}

	public void CallCompanion( OperationDetector.Operation operation )
	{
		if( m_OptionnalCompanion == null )
		{
			return;
		}

		m_OptionnalCompanion.FollowPlayerLink( operation );
	}

	private bool IsIdle( bool shouldIncludeClimbIdle = true, bool shouldIncludeStairIdle = true )
	{
		// Layer 0 counts as idle when its state name or tag is Idle. Climb and stair idles count
		// unless excluded by the parameters.
		AnimatorStateInfo stateInfo = m_SkinController.CurrentSkin.Animator.GetCurrentAnimatorStateInfo(0);
		int currentStateNameHash = stateInfo.shortNameHash;
		int currentStateTagHash = stateInfo.tagHash;
		return ( currentStateNameHash == IDLE_HASH || currentStateTagHash == IDLE_HASH ||
				( shouldIncludeClimbIdle && currentStateNameHash == CLIMB_IDLE_HASH ) ||
				( shouldIncludeStairIdle && ( currentStateNameHash == DOWN_STAIRS_IDLE_HASH || currentStateNameHash == UP_STAIRS_IDLE_HASH )));
	}

	private bool IsPlayingABlockingAnimation()
	{
		int tagHash = m_SkinController.CurrentSkin.Animator.GetCurrentAnimatorStateInfo(0).tagHash;
		// Only states tagged UseTeleporter block input and chained runs.
		return tagHash == USE_TELEPORTER_HASH;
	}

	private bool IsInPushPullState()
	{
		Animator anim = m_SkinController.CurrentSkin.Animator;

		int currentStateNameHash = anim.GetCurrentAnimatorStateInfo(0).shortNameHash;

		// GetBool on the StartPushPull trigger reports whether it is still pending, so a push-pull
		// that was just triggered counts before its state is entered.
		return anim.GetBool( START_PUSH_PULL_HASH ) ||
				currentStateNameHash == START_PUSH_PULL_HASH ||
				currentStateNameHash == PUSH_PULL_IDLE_HASH ||
				currentStateNameHash == PlayerPushPullState.AFTER_PUSH_FINISHED_HASH ||
				currentStateNameHash == PlayerPushPullState.AFTER_PULL_FINISHED_HASH ||
				currentStateNameHash == PULL_HASH ||
				currentStateNameHash == PUSH_HASH ||
				currentStateNameHash == END_PUSH_PULL_HASH1 ||
				currentStateNameHash == END_PUSH_PULL_HASH2;
	}

	private void SetRootActionParamAndAnimTrigger( Vector3 actionDirection, Vector3 actionPosition, int animTriggerHash )
	{
		Skin skin = m_SkinController.CurrentSkin;
		// This is recorded so that FinishAction can ignore calls while this trigger is still
		// unconsumed.
		m_LastAnimTriggerSet = animTriggerHash;
		
		// The root controller gets the same trigger hash, so target matching and the animation
		// stay tied to the same action.
		skin.RootMovementController.SetTargetDirectionAndPosition( actionDirection, actionPosition, true, animTriggerHash, true );
		skin.Animator.SetTrigger( animTriggerHash );
	}

	/// <summary>
	/// The player is parented to the cube of its face for the duration of the blow. If it is
	/// already in a pushed-and-blocked state, the blow path is dropped and OnBlewEnd will not fire.
	/// Otherwise the current target match is cut short and the wind animation starts.
	/// </summary>
	private void OnBlewStart()
	{
		NavigationCube.Face owner = NavigationCube.GetCubeFaceOwningEntity( gameObject );

		if( owner.IsValid )
		{
			transform.parent = owner.Cube.transform;
		}

		Animator anim = m_SkinController.CurrentSkin.Animator;
		AnimatorStateInfo animStateInfo = anim.GetCurrentAnimatorStateInfo(0);
		if( animStateInfo.shortNameHash != PlayerPushedByWindState.PUSHED_BY_WIND_AND_BLOCKED_HASH &&
				animStateInfo.shortNameHash != PlayerPushedByWindState.PUSHED_BY_WIND_AND_BLOCKED_START_HASH )
		{
			anim.InterruptMatchTarget( completeMatch : false );

			RootMovementController root = m_SkinController.CurrentSkin.RootMovementController;
			SetRootActionParamAndAnimTrigger( root.ActionDirection, root.TargetPosition, START_BEING_PUSHED_BY_WIND_HASH );
		}
		else
		{
			m_MoveByWind.ClearCurrentBlowPathAndDontCallBlewEndDelegate( OnBlewEnd );
		}
	}

	private void OnBlewEnd( MoveableByWind mbw )
	{
		// A finished blow closes the player's action the same way as a normal finish, which clears
		// the moving state and notifies the TurnManager.
		NotifyTurnManagerThatMyActionIsFinished();
	}

	/// <summary>
	/// During the player's think phase the inner turn starts immediately, unless one is already
	/// running. Otherwise the request waits for OnPlayerTurnThink.
	/// </summary>
	public void PleaseStartAnInnerTurnWhenPossible()
	{
		if( TurnManager.Instance.IsPlayerThinkingPhase )
		{
			m_ShouldStartAnInnerTurnInNextThinkPhase = false;

			if( !TurnManager.Instance.IsInnerPhase )
			{
				TurnManager.Instance.StartInnerTurn();
			}
		}
		else
		{
			m_ShouldStartAnInnerTurnInNextThinkPhase = true;
		}
	}

	#region TurnManager

	private void OnPlayerTurnThink()
	{
		// Reopens input for the new think phase, which FinishThink closes again.
		m_CanHandleInput = true;
		
		if( m_ShouldStartAnInnerTurnInNextThinkPhase )
		{
			m_ShouldStartAnInnerTurnInNextThinkPhase = false;

			if( !TurnManager.Instance.IsInnerPhase )
			{
				TurnManager.Instance.StartInnerTurn();
			}
		}
	}

	private void OnPlayerTurnAction()
	{
		m_DeathSkill.OnTurnAction( FightAndDeathSkill.AttackStep.BEFORE_MOVE );
	}

	private void OnInnerTurn()
	{
		// The before-move attack think and action run on each inner turn. The finished
		// notification is sent only when no usable is pending.
		m_DeathSkill.OnTurnThink( FightAndDeathSkill.AttackStep.BEFORE_MOVE, transform.forward );
		m_DeathSkill.OnTurnAction( FightAndDeathSkill.AttackStep.BEFORE_MOVE );
		if( m_PendingUsableActionTarget == null )
		{
			TurnManager.Instance.NotifyFinishedInnerTurn( OnInnerTurn );
		}
	}

	/// <summary>
	/// Input is closed first. The parent is saved before wind is evaluated so that FinishActionNow
	/// can restore it. The companion finishes its think phase after the player.
	/// </summary>
	private void FinishThink()
	{
		m_CanHandleInput = false;

		m_DeathSkill.OnTurnThink( FightAndDeathSkill.AttackStep.AFTER_MOVE, transform.forward );

		m_ParentBeforeBeingBlown = transform.parent;

		m_MoveByWind.OnTurnThink( MoveableByWind.MBWStage.AFTER_MOVE );
		TurnManager.Instance.NotifyFinishedThink( TurnManager.Faction.FACTION_PLAYER, OnPlayerTurnThink );

		if( m_OptionnalCompanion != null )
		{
			m_OptionnalCompanion.FinishThink();
		}
	}
	public void FinishAction( bool shouldCheckMoveByWind= true )
	{
		// The request is ignored while the last trigger is still set. For example, a call that
		// arrives in the same frame as SetTrigger(RUN) does nothing, while a call after the Run
		// transition consumed the trigger arms the deferred finish.
		if (!m_SkinController.CurrentSkin.Animator.GetBool(m_LastAnimTriggerSet))
		{
			m_FInishActionModeDuringNextUpdate = shouldCheckMoveByWind ? FinishActionMode.FINISH_ACTION : FinishActionMode.FINISH_ACTION_WITHOUT_CHECKING_WIND;
		}
	}

	private void FinishActionNow()
	{
		MoveableByWind.MBWActionState state = MoveableByWind.MBWActionState.NOT_BLOWN;

		// FINISH_ACTION_WITHOUT_CHECKING_WIND skips the wind query, so state stays NOT_BLOWN and
		// the action closes at once.
		if( m_FInishActionModeDuringNextUpdate == FinishActionMode.FINISH_ACTION )
		{
			state = m_MoveByWind.OnTurnAction( MoveableByWind.MBWStage.AFTER_MOVE );
		}

		if( state == MoveableByWind.MBWActionState.NOT_BLOWN )
		{
			m_DeathSkill.OnTurnAction( FightAndDeathSkill.AttackStep.AFTER_MOVE );
			NotifyTurnManagerThatMyActionIsFinished();
		}
		else if( state == MoveableByWind.MBWActionState.WILL_BE_BLOWN_ONCE_BLOWN_START_POSITION_IS_REACHED )
		{
			transform.parent = m_ParentBeforeBeingBlown;
			m_MovingMonitor.LogicalMovingState = false;
		}

		// The flag is reset for every wind state, so each FinishAction request is handled at most
		// once.
		m_FInishActionModeDuringNextUpdate = FinishActionMode.DONT_FINISH_ACTION;
	}

	private void NotifyTurnManagerThatMyActionIsFinished()
	{
		// The moving flag is cleared before notifying, so the monitor already reads not-moving
		// when the TurnManager reacts.
		m_MovingMonitor.LogicalMovingState = false;
		TurnManager.Instance.NotifyFinishedAction( TurnManager.Faction.FACTION_PLAYER, OnPlayerTurnAction );
	}

	#endregion TurnManager

	#region ILevelEntity

	// LevelController.ILevelEntity implementation
	public LevelController.StateData SaveStateData( bool isFirstSaveSinceSectionChange )
	{
		// The player stores no state of its own, and loading rebuilds it from the section start.
		return null;
	}

	public void LoadStateData( LevelController.StateData stateData, bool isCurrentSection )
	{
		// Turn callbacks are registered on each load along with the state reset. Input stays
		// closed until the first OnPlayerTurnThink.
		TurnManager.Instance.Register( TurnManager.Faction.FACTION_PLAYER, OnPlayerTurnThink, OnPlayerTurnAction );
		TurnManager.Instance.RegisterInnerTurn(TurnManager.InnerFaction.FACTION_ACTOR, OnInnerTurn);
		m_CanHandleInput = false;
		m_FInishActionModeDuringNextUpdate = FinishActionMode.DONT_FINISH_ACTION;
		m_LastAnimTriggerSet = 0;
		
		InitPosition();

		// Fires the animator's Initialize trigger after the transform has been placed.
		m_SkinController.CurrentSkin.Animator.SetTrigger( INITIALIZE_HASH );
	}

	#endregion ILevelEntity
}
