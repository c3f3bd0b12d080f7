/*
 * Turns touch input into movement and interaction Operations for the player, or for the companion
 * when it is alone. GetOperation is polled each frame. A finished swipe is tried, in a fixed
 * priority order, as push/pull, cancel, walk or climb. A tap becomes a cancel or a move along the
 * link to the tapped face, and a press held past a minimum time becomes a pre-push/pull. GetPath
 * runs beside it: holding a swipe on the character's own cube starts a path mode that grows a list
 * of steps under the finger and returns them on release. The pre-push flag ties a hold to the next
 * swipe or tap, which turns it into a cancel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class SwipeBasedDetector : OperationDetector {

	/// <summary>
	/// Set only when a hold produced a PRE_PUSH_PULL operation. The next swipe that reaches the
	/// cancel check, or the next tap, consumes it and yields a CANCEL_PRE_PUSH_PULL instead of a
	/// normal move.
	/// </summary>
	bool wasPrePushPullOperationDetectedBefore = false;
    private bool m_IsPathSwipingMode = false;
    /// <summary>
    /// Seconds the swipe has stayed over the character's own cube. It is reset whenever the finger
    /// leaves that cube and again when path mode starts.
    /// </summary>
    private float m_PathSwipingAccTime = 0.0f;

	/// <summary>
	/// A press must last at least 0.2 s before IsDown reports it and a pre-push/pull is looked for.
	/// </summary>
	private float m_InputMinimumDownTime = 0.2f;

	/// <summary>
	/// While path mode is on, the last entry is always a placeholder whose link only has an origin
	/// face: the cube the path currently ends on. Every earlier entry is a finished MOVE_USE step.
	/// </summary>
	List<Operation> m_Path = new List<Operation>();

	/// <summary>
	/// The continuous detector is stored in a static field of Operation, so every Operation shares
	/// it, and the last detector constructed replaces any earlier one.
	/// </summary>
	public SwipeBasedDetector(PlayerController player, CompanionEntity companion, OperationContinuousDetector ocd) : base(player, companion) {
		Operation.s_ContinousOperationDetector = ocd;
	}

	public override Operation GetOperation() {

        // The face that owns the companion is used when it is alone, otherwise the player's face.
        // Without a valid face, no input is interpreted this frame.
        NavigationCube.Face playerFace = NavigationCube.GetCubeFaceOwningEntity(m_IsCompanionAlone ? m_Companion.gameObject : m_Player.gameObject);
        if (playerFace.IsValid == false) {
            return null;
        }

        bool hasClimbUp = false;
        bool hasClimbDown = false;
        IEnumerable<NavigationCube.PathLink> playerLinks = Enumerable.Empty<NavigationCube.PathLink>();
        // Links are gathered only on the frame the swipe finishes; on other frames playerLinks
        // stays empty and both climb flags stay false. CLIMB counts for both flags because its
        // direction is only known from cube heights later.
        if (MonoSingleton<InputManager>.Instance.IsSwipeFinishedThisFrame()) {
            playerLinks = playerFace.GetPathLinks(default(NavigationCube.PathLinksSearchMask), m_BlockerExcludeList);
            foreach (var lk in playerLinks) {
                hasClimbUp = hasClimbUp
                            || lk.LinkTypeValue == NavigationCube.PathLink.LinkType.CLIMB
                            || lk.LinkTypeValue == NavigationCube.PathLink.LinkType.START_CLIMB_UP
                            || lk.LinkTypeValue == NavigationCube.PathLink.LinkType.END_CLIMB_UP;

                hasClimbDown = hasClimbDown
                            || lk.LinkTypeValue == NavigationCube.PathLink.LinkType.CLIMB
                            || lk.LinkTypeValue == NavigationCube.PathLink.LinkType.START_CLIMB_DOWN
                            || lk.LinkTypeValue == NavigationCube.PathLink.LinkType.END_CLIMB_DOWN;
            }
        }

        NavigationCube.Direction horizontalSwipeDirection;
        NavigationCube.Direction allSwipeDirection;
        Vector3 swipeStartPosition = Vector3.zero;

        if (MonoSingleton<InputManager>.Instance.GetSwipeDirection(out swipeStartPosition, out horizontalSwipeDirection, out allSwipeDirection, hasClimbUp, hasClimbDown)) {

            // Horizontal swipe: each detector runs only if the previous one returned null. When
            // all fail, a bare Operation carrying just the swipe direction is returned.
            if (allSwipeDirection != NavigationCube.Direction.UP && allSwipeDirection != NavigationCube.Direction.DOWN) {
                Operation tempOp = DetectPushPullOperation(swipeStartPosition, horizontalSwipeDirection, playerFace);
                if (tempOp == null) {
                    tempOp = DetectCancelPrePushPullOperation();
                    if (tempOp == null) {
                        tempOp = DetectWalkUseOperation(horizontalSwipeDirection, playerFace);
                        if (tempOp == null) {
                            tempOp = DetectClimbOperation(horizontalSwipeDirection, allSwipeDirection, playerLinks, playerFace);
                            if (tempOp == null) {
                                tempOp = new Operation();
                                tempOp.m_Direction = horizontalSwipeDirection;
                            }
                        }
                    }
                }
                return tempOp;
            }
            else {
                // Vertical swipe: only a pending cancel or a real climb can result, so this may
                // return null.
                Operation tempOp = DetectCancelPrePushPullOperation();
                if (tempOp == null) {
				    tempOp = DetectClimbOperation(horizontalSwipeDirection, allSwipeDirection, playerLinks, playerFace);
                }
                return tempOp;
            }
		}
		else if (MonoSingleton<InputManager>.Instance.IsTapped(0)) {
            // A tap right after a pre-push/pull cancels it instead of moving.
            Operation tempOp = DetectCancelPrePushPullOperation();
            if(tempOp != null) {
                return tempOp;
            }

            // A tap already used by an icon button or a god action is not also treated as a move.
            if (UseIconButton.HasAnIconBeenUsedThisTurn || GodActionInputController.WasClickedThisFrame) {
				return null;
			}

			Vector3 tapPosition = MonoSingleton<InputManager>.Instance.GetTapPosition(0);
			
			NavigationCube.PathLink link = GetLinkToTappedCubeFace(tapPosition, true);
			NavigationCube.Direction operationDirection = NavigationCube.Direction.NONE;
			// The direction comes from the link type. For CLIMB links the cube heights must differ
			// by more than one unit. For example, an origin at y 2 and a destination at y 3.5
			// gives UP, while a destination at y 2.5 gives NONE and falls through to the
			// screen-space direction below.
			if(link.OriginFace.IsValid && link.DestinationFace.IsValid) {
				if(link.LinkTypeValue == NavigationCube.PathLink.LinkType.START_CLIMB_DOWN || link.LinkTypeValue == NavigationCube.PathLink.LinkType.END_CLIMB_DOWN) {
					operationDirection = NavigationCube.Direction.DOWN;
				}
				else if(link.LinkTypeValue == NavigationCube.PathLink.LinkType.START_CLIMB_UP || link.LinkTypeValue == NavigationCube.PathLink.LinkType.END_CLIMB_UP) {
					operationDirection = NavigationCube.Direction.UP;
				}
                else if (link.LinkTypeValue == NavigationCube.PathLink.LinkType.CLIMB) {
                    Vector3 posOrigin = link.OriginFace.Cube.PositionUsedByLinkDetection;
                    Vector3 posDest = link.DestinationFace.Cube.PositionUsedByLinkDetection;

                    if (posOrigin.y + 1.0f < posDest.y) {
                        operationDirection = NavigationCube.Direction.UP;
                    }
                    else if (posOrigin.y - 1.0f > posDest.y) {
                        operationDirection = NavigationCube.Direction.DOWN;
                    }
                }

                if (operationDirection == NavigationCube.Direction.NONE) {
                    // Fallback: the normalized screen vector from the character's screen position
                    // to the tap is mapped to a direction.
                    Vector3 playerPos = Camera.main.WorldToScreenPoint(m_IsCompanionAlone ? m_Companion.transform.position : m_Player.transform.position);
                    operationDirection = MonoSingleton<InputManager>.Instance.GetDirectionFromSwipeVector((tapPosition - playerPos).normalized, false, false);
                }
			}

            // With allowInvalidLink set, a link whose type is NONE still becomes a MOVE_USE, as
            // long as both faces are valid.
            return ComputeMoveOperationFromLink(link, operationDirection, true);
		}
        else if (MonoSingleton<InputManager>.Instance.IsDown(m_InputMinimumDownTime, 0)) {
            if (UseIconButton.HasAnIconBeenUsedThisTurn || GodActionInputController.WasClickedThisFrame) {
                return null;
            }
            Vector3 tapPosition = MonoSingleton<InputManager>.Instance.GetTapPosition(0);
            // The hold is tested at the finger's position for a moveable item next to the
            // character.
            return DetectPrePushPullOperation(tapPosition, playerFace);
        }
        return null;
    }

    public override List<Operation> GetPath() {

        NavigationCube.Face playerFace = NavigationCube.GetCubeFaceOwningEntity(m_IsCompanionAlone ? m_Companion.gameObject : m_Player.gameObject);
        if (playerFace.IsValid == false) {
            return null;
        }

        Vector2 swipeStartPosition = new Vector2();
        Vector2 swipeEndPosition = new Vector2();

        // During a swipe, the cube under the finger's current end position drives the path.
        if (MonoSingleton<InputManager>.Instance.IsSwiping(out swipeStartPosition, out swipeEndPosition)) {
            NavigationCube cube = GetTappedCube(swipeEndPosition);

            if (cube == null) {
                return null;
            }

            if (m_IsPathSwipingMode) {
                // Moving back onto a cube already in the path, other than its last one, truncates
                // the path after that cube. For example, with [A→B, B→C, placeholder C], a finger
                // on A removes the entries from index 1 on and clears A's destination, so A
                // becomes the placeholder again. Removed steps lose their highlight first.
                if(m_Path[m_Path.Count - 1].m_Link.OriginFace.Cube != cube && m_Path.Any(arg => arg.m_Link.OriginFace.Cube == cube)) {
                    int indexOfCube = m_Path.FindIndex(arg => arg.m_Link.OriginFace.Cube == cube);
                    for (int i = indexOfCube + 1; i < m_Path.Count; ++i) {
                        m_Path[i].TogglePathColor(false);
                    }
                    m_Path.RemoveRange(indexOfCube + 1, m_Path.Count - indexOfCube - 1);
                    m_Path[m_Path.Count - 1].m_Link.DestinationFace = new NavigationCube.Face();
                }
                else {
                    // The finger is still on the cube the path ends on, so there is nothing to
                    // add.
                    if (cube == m_Path[m_Path.Count - 1].m_Link.OriginFace.Cube) {
                        return null;
                    }

			        NavigationCube.PathLink link = m_Path[m_Path.Count - 1].m_Link.OriginFace.GetPathLinkToTargetCube(cube);
                    // Only WALK or JUMP links extend the path. The placeholder is filled into a
                    // real step, and a new placeholder starts at that link's destination face. Any
                    // other link type leaves the path unchanged.
                    if(link.LinkTypeValue == NavigationCube.PathLink.LinkType.WALK || link.LinkTypeValue == NavigationCube.PathLink.LinkType.JUMP) {

                        int index = m_Path.Count - 1;

                        m_Path[index].m_Link = link;
                        m_Path[index].m_Type = Operation.Type.MOVE_USE;
                        m_Path[index].m_Direction = link.GetDirection();

                        Operation newOp = new Operation();
                        newOp.m_Link.OriginFace = link.DestinationFace;
                        newOp.TogglePathColor(true);

                        m_Path.Add(newOp);
                    }
                }
            } else {
                // Time accumulates only while the finger stays over the character's own cube.
                // Reaching the detector's PathThresholdTime switches to path mode, seeded with one
                // placeholder on the character's face, which keeps the list non-empty for the
                // indexing above.
                if (playerFace.Cube == cube) {
                    m_PathSwipingAccTime += Time.deltaTime;

                    if (m_PathSwipingAccTime >= Operation.s_ContinousOperationDetector.PathThresholdTime) {
                        m_IsPathSwipingMode = true;
                        m_PathSwipingAccTime = 0.0f;

                        Operation newOp = new Operation();
                        newOp.m_Link.OriginFace = playerFace;
                        newOp.TogglePathColor(true);
                        m_Path.Add(newOp);
                    }
                }
                else {
                    m_PathSwipingAccTime = 0.0f;
                }
            }
        }
        else if (m_IsPathSwipingMode) {
            m_IsPathSwipingMode = false;

            var returnedPath = m_Path;
            m_Path = new List<Operation>();
            foreach (var op in returnedPath) {
                op.TogglePathColor(false);
            }

            returnedPath.RemoveAt(returnedPath.Count - 1);
            if(returnedPath.Count == 0) {
                return null;
            }

            return returnedPath;
        }
        return null;
    }

    #region Private Functions

    private Operation DetectPrePushPullOperation(Vector3 tapPosition, NavigationCube.Face playerFace) {
        // When the companion is alone, this returns before the pending flag is cleared.
        if(m_IsCompanionAlone) {
            return null;
        }

        // Cleared on every check, so a hold that finds nothing leaves no pending cancel behind.
        wasPrePushPullOperationDetectedBefore = false;

        // Push and pull are only started from a top face.
        if (playerFace.FaceID != NavigationCube.Direction.UP) {
            return null;
        }

        List<MoveableEntity> movableItems = GetMoveableList(tapPosition);
        if (movableItems.Count > 0) {
            foreach (MoveableEntity movableItem in movableItems) {
                if (movableItem.enabled == false) {
                    continue;
                }

                Vector3 gridPos = NavigationCube.GetCubeFaceOwningEntity(movableItem.gameObject).Cube.GridPosition;
                // The four horizontal neighbours of the item's cube are checked. If the player
                // stands on one of them, the operation's direction is the opposite of that
                // neighbour's side, which points from the player toward the item. The first
                // enabled item that is adjacent and reports IsMoveable wins.
                NavigationCube.Direction[] directions = { NavigationCube.Direction.NORTH, NavigationCube.Direction.SOUTH, NavigationCube.Direction.WEST, NavigationCube.Direction.EAST };
                foreach (NavigationCube.Direction direction in directions) {
                    Vector3 nextGridPos = gridPos + NavigationCube.FACE_DIRECTIONS[direction];
                    NavigationCube nextCube = NavigationCube.GetCubeByGridPosition(nextGridPos);
                    if (playerFace.Cube == nextCube) {
                        NavigationCube.Direction oppositeDir = NavigationCube.GetOppositeDirection(direction);
                        if (movableItem.IsMoveable(m_Player.gameObject, playerFace, oppositeDir, m_BlockerExcludeList) == false) {
                            continue;
                        }

                        wasPrePushPullOperationDetectedBefore = true;
                        return new Operation { m_Type = Operation.Type.PRE_PUSH_PULL, m_InteractiveObject = movableItem, m_Direction = oppositeDir };
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// This acts as a one-shot: it yields a cancel at most once per detected pre-push/pull and
    /// clears the flag whether or not it did.
    /// </summary>
    private Operation DetectCancelPrePushPullOperation() {
        Operation op = null;
        if (wasPrePushPullOperationDetectedBefore) {
            op = new Operation();
            op.m_Type = Operation.Type.CANCEL_PRE_PUSH_PULL;
        }
        wasPrePushPullOperationDetectedBefore = false;
        return op;
    }

	private Operation DetectPushPullOperation(Vector3 swipeStartPosition, NavigationCube.Direction swipeDirection, NavigationCube.Face playerFace) {
        if (playerFace.FaceID != NavigationCube.Direction.UP) {
            return null;
        }

        // Only moveables under the swipe's start position are considered in this first pass.
        List<MoveableEntity> movableItems = GetMoveableList(swipeStartPosition);
		if(movableItems.Count > 0) {
            foreach (MoveableEntity movableItem in movableItems) {
                if (movableItem.enabled == false) {
                    continue;
                }

                Vector3 gridPos = NavigationCube.GetCubeFaceOwningEntity(movableItem.gameObject).Cube.GridPosition;
                // The cell after the item along the swipe and the cell before it decide the
                // action. For example, an item at (3,0,5) with a swipe offset of (1,0,0) gives
                // next (4,0,5) and prev (2,0,5). A player on next is swiping away from the item,
                // which means a pull. A player on prev is swiping toward it, which means a push.
                Vector3 nextGridPos = gridPos + NavigationCube.FACE_DIRECTIONS[swipeDirection];
                Vector3 prevGridPos = gridPos + NavigationCube.FACE_DIRECTIONS[NavigationCube.GetOppositeDirection(swipeDirection)];
                
                NavigationCube nextCube = NavigationCube.GetCubeByGridPosition(nextGridPos);
                NavigationCube prevCube = NavigationCube.GetCubeByGridPosition(prevGridPos);

                Operation.Type type = Operation.Type.NONE;
                NavigationCube.PathLink link = NavigationCube.PathLink.Empty;

                if (playerFace.Cube == nextCube) {
                    if (movableItem.IsPullable(m_Player.gameObject, playerFace, swipeDirection, m_BlockerExcludeList)) {
                        type = Operation.Type.PULL;
                        link = movableItem.GetLinkToFaceAfterAPull(playerFace, swipeDirection);
                    }
                    else {
                        continue;
                    }
                }
                else if (playerFace.Cube == prevCube) {
                    if (movableItem.IsPushable(playerFace, swipeDirection, m_BlockerExcludeList)) {
                        type = Operation.Type.PUSH;
                        // A push moves the player onto the top face of the item's current cube.
                        link = playerFace.GetPathLinkToTargetCubeFace(new NavigationCube.Face(NavigationCube.GetCubeByGridPosition(gridPos), NavigationCube.Direction.UP), default(NavigationCube.PathLinksSearchMask), m_BlockerExcludeList);
                    }
                    else {
                        continue;
                    }
                }
                else {
                    continue;
                }
                
                return new Operation { m_Type = type, m_InteractiveObject = movableItem, m_Direction = swipeDirection, m_Link = link };
            }
		}

        /**
         * Non interactive push
         */

        {
            // When no item under the finger matched, the cube next to the player in the swipe
            // direction is searched for a pushable entity on its top face, wherever the swipe
            // started.
            NavigationCube nextCube = NavigationCube.GetCubeByGridPosition(playerFace.Cube.GridPosition + NavigationCube.FACE_DIRECTIONS[swipeDirection]);
            if (nextCube != null) {
                IEnumerable<GameObject> pushableItems = nextCube.GetEntitiesByFace(NavigationCube.Direction.UP);

                foreach (GameObject item in pushableItems) {
                    MoveableEntity cmpt = item.GetComponent<MoveableEntity>();
                    if (cmpt != null && cmpt.enabled && cmpt.IsPushable(playerFace, swipeDirection, m_BlockerExcludeList)) {
                        return new Operation {
                            m_Type = Operation.Type.PUSH,
                            m_InteractiveObject = cmpt,
                            m_Direction = swipeDirection,
                            m_Link = playerFace.GetPathLinkToTargetCubeFace(new NavigationCube.Face(nextCube, NavigationCube.Direction.UP), default(NavigationCube.PathLinksSearchMask), m_BlockerExcludeList)
                        };
                    }
                }
            }
        }
        return null;
	}

	/// <summary>
	/// Three cubes in the swipe direction are tried: level, one up, then one down. The first with a
	/// walk, jump, stairs or BLOCKED link wins. BLOCKED is accepted so that a blocked move still
	/// yields a MOVE_USE operation carrying that link.
	/// </summary>
	private Operation DetectWalkUseOperation(NavigationCube.Direction swipeDirection, NavigationCube.Face playerFace) {
        // Horizontal
		Vector3 gridPos = playerFace.Cube.GridPosition + NavigationCube.FACE_DIRECTIONS[swipeDirection];
        Vector3[] heights = { Vector3.zero, Vector3.up, Vector3.down };
        foreach (Vector3 height in heights) {
            Vector3 heightGridPos = gridPos + height;
            NavigationCube nextCube = NavigationCube.GetCubeByGridPosition(heightGridPos);
            // A missing cube at that grid position fails this check and is skipped.
            if (nextCube) {
                NavigationCube.PathLink link = playerFace.GetPathLinkToTargetCube(nextCube, default(NavigationCube.PathLinksSearchMask), m_BlockerExcludeList);
                if(link.LinkTypeValue == NavigationCube.PathLink.LinkType.WALK || link.LinkTypeValue == NavigationCube.PathLink.LinkType.JUMP ||
                    link.LinkTypeValue == NavigationCube.PathLink.LinkType.WALK_DOWN_STAIRS || link.LinkTypeValue == NavigationCube.PathLink.LinkType.WALK_UP_STAIRS
                    || link.LinkTypeValue == NavigationCube.PathLink.LinkType.BLOCKED) {
                    return ComputeMoveOperationFromLink(link, swipeDirection);
                }
			}
		}
		return null;
	}

	private Operation DetectClimbOperation(NavigationCube.Direction horizontalSwipeDirection, NavigationCube.Direction allSwipeDirection, IEnumerable<NavigationCube.PathLink> links, NavigationCube.Face playerFace) {
        NavigationCube.Direction horizontalOppositeDirection = NavigationCube.GetOppositeDirection(horizontalSwipeDirection);
        NavigationCube.Direction performedClimbDirection = allSwipeDirection;

        // A horizontal swipe can only mean crossing an edge of the cube or moving along a wall,
        // decided by which face the character is on.
        if (allSwipeDirection != NavigationCube.Direction.UP && allSwipeDirection != NavigationCube.Direction.DOWN) {
            // Compute "slope" climbs
            if (playerFace.FaceID == NavigationCube.Direction.UP) {
                // From a top face, a link to the same cube's side face in the swipe direction
                // means going over the edge, which gives DOWN. Failing that, a link to the cube
                // one step forward and one up, on its face turned back toward the player, means
                // climbing onto it, which gives UP.
                NavigationCube.PathLink directHorizontalWalkLink = playerFace.GetPathLinkToTargetCubeFace(new NavigationCube.Face(playerFace.Cube, horizontalSwipeDirection), default(NavigationCube.PathLinksSearchMask), m_BlockerExcludeList);
                if (directHorizontalWalkLink.LinkTypeValue != NavigationCube.PathLink.LinkType.NONE) {
                    return ComputeMoveOperationFromLink(directHorizontalWalkLink, NavigationCube.Direction.DOWN);
                }

                Vector3 horizontalAndUpGridPos = playerFace.Cube.GridPosition + NavigationCube.FACE_DIRECTIONS[horizontalSwipeDirection] + NavigationCube.FACE_DIRECTIONS[NavigationCube.Direction.UP];
                NavigationCube horizontalAndUpCube = NavigationCube.GetCubeByGridPosition(horizontalAndUpGridPos);

                directHorizontalWalkLink = playerFace.GetPathLinkToTargetCubeFace(new NavigationCube.Face(horizontalAndUpCube, horizontalOppositeDirection), default(NavigationCube.PathLinksSearchMask), m_BlockerExcludeList);
                if (directHorizontalWalkLink.LinkTypeValue != NavigationCube.PathLink.LinkType.NONE) {
                    return ComputeMoveOperationFromLink(directHorizontalWalkLink, NavigationCube.Direction.UP);
                }
                return null;
            }
            else if (playerFace.FaceID == horizontalSwipeDirection) {
                // From a side face facing the swipe, the target is the top of the cube one step
                // out along that face and one down, which gives DOWN.
                Vector3 horizontalAndDownGridPos = playerFace.Cube.GridPosition + NavigationCube.FACE_DIRECTIONS[playerFace.FaceID] + NavigationCube.FACE_DIRECTIONS[NavigationCube.Direction.DOWN];
                NavigationCube horizontalAndDownCube = NavigationCube.GetCubeByGridPosition(horizontalAndDownGridPos);

                NavigationCube.PathLink directHorizontalWalkLink = playerFace.GetPathLinkToTargetCubeFace(new NavigationCube.Face(horizontalAndDownCube, NavigationCube.Direction.UP), default(NavigationCube.PathLinksSearchMask), m_BlockerExcludeList);
                if (directHorizontalWalkLink.LinkTypeValue != NavigationCube.PathLink.LinkType.NONE) {
                    return ComputeMoveOperationFromLink(directHorizontalWalkLink, NavigationCube.Direction.DOWN);
                }
                return null;
            }
            else if (playerFace.FaceID == horizontalOppositeDirection) {
                // From a side face facing away from the swipe, the target is the top of the
                // character's own cube, which gives UP.
                NavigationCube.PathLink directHorizontalWalkLink = playerFace.GetPathLinkToTargetCubeFace(new NavigationCube.Face(playerFace.Cube, NavigationCube.Direction.UP), default(NavigationCube.PathLinksSearchMask), m_BlockerExcludeList);
                if (directHorizontalWalkLink.LinkTypeValue != NavigationCube.PathLink.LinkType.NONE) {
                    return ComputeMoveOperationFromLink(directHorizontalWalkLink, NavigationCube.Direction.UP);
                }
                return null;
            }
            else {
                // From any other side face, the move stays on the same face of the horizontally
                // adjacent cube and keeps the swipe direction.
                Vector3 horizontalGridPos = playerFace.Cube.GridPosition + NavigationCube.FACE_DIRECTIONS[horizontalSwipeDirection];
                NavigationCube horizontalCube = NavigationCube.GetCubeByGridPosition(horizontalGridPos);

                NavigationCube.PathLink directHorizontalWalkLink = playerFace.GetPathLinkToTargetCubeFace(new NavigationCube.Face(horizontalCube, playerFace.FaceID), default(NavigationCube.PathLinksSearchMask), m_BlockerExcludeList);
                if (directHorizontalWalkLink.LinkTypeValue != NavigationCube.PathLink.LinkType.NONE) {
                    return ComputeMoveOperationFromLink(directHorizontalWalkLink, horizontalSwipeDirection);
                }
                return null;
            }
        }

        // Compute the real climbs
        List<NavigationCube.PathLink> climbLinks = new List<NavigationCube.PathLink>();
        // Links are kept only if they match the vertical swipe. A CLIMB link is matched by
        // comparing the grid heights of its two cubes. The links are only non-empty on the frame
        // the swipe finished.
        foreach (NavigationCube.PathLink link in links) {
            switch (link.LinkTypeValue) {
                case NavigationCube.PathLink.LinkType.START_CLIMB_UP:
                case NavigationCube.PathLink.LinkType.END_CLIMB_UP:
                    if (performedClimbDirection == NavigationCube.Direction.UP) {
                        climbLinks.Add(link);
                    }
                    break;
                case NavigationCube.PathLink.LinkType.START_CLIMB_DOWN:
                case NavigationCube.PathLink.LinkType.END_CLIMB_DOWN:
                    if (performedClimbDirection == NavigationCube.Direction.DOWN) {
                        climbLinks.Add(link);
                    }
                    break;
                case NavigationCube.PathLink.LinkType.CLIMB:
                    Vector3 originGridPos = link.OriginFace.Cube.GridPosition;
                    Vector3 destGridPos = link.DestinationFace.Cube.GridPosition;
                    if ((performedClimbDirection == NavigationCube.Direction.UP && originGridPos.y < destGridPos.y)
                        || (performedClimbDirection == NavigationCube.Direction.DOWN && originGridPos.y > destGridPos.y)) {
                        climbLinks.Add(link);
                    }
                    break;
                default:
                    break;
            }
        }

        if (climbLinks.Count == 1) {
            return ComputeMoveOperationFromLink(climbLinks[0], performedClimbDirection);
        }
        else if (climbLinks.Count > 1) {
            // When several climbs match, the one whose destination face is chosen is the one that
            // faces against the swipe when climbing up, or along it when climbing down. If none
            // fits, null is returned.
            NavigationCube.Direction desiredClimbDirection = performedClimbDirection == NavigationCube.Direction.UP ? horizontalOppositeDirection : horizontalSwipeDirection;
            foreach (NavigationCube.PathLink link in climbLinks) {
                if (link.DestinationFace.FaceID == desiredClimbDirection) {
                    return ComputeMoveOperationFromLink(link, performedClimbDirection);
                }
            }
        }
        return null;
	}

    /// <summary>
    /// This never returns null and always carries the direction. The type and link are set only
    /// when both faces are valid and the link type is not NONE, unless allowInvalidLink is set.
    /// Otherwise the operation keeps Operation's default type.
    /// </summary>
    private Operation ComputeMoveOperationFromLink(NavigationCube.PathLink link, NavigationCube.Direction operationDirection, bool allowInvalidLink = false) {
		Operation operation = new Operation();
		operation.m_Direction = operationDirection;
		if(link.OriginFace.IsValid && link.DestinationFace.IsValid) {
			if (link.LinkTypeValue != NavigationCube.PathLink.LinkType.NONE || allowInvalidLink) {
				operation.m_Type = Operation.Type.MOVE_USE;
				operation.m_Link = link;
			}
		}
		return operation;
	}

	#endregion
}
